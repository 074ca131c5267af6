using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Public.Interfaces.Job.Service;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// Pure .NET wrapper of a COM service status.
    /// </summary>
    public class ServiceStatusWrapper : PureDotnetBaseWrapper, IServiceStatus
    {
    }
}
