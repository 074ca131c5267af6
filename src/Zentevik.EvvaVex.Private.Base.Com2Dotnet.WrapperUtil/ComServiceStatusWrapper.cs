using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Service;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// COM wrapper of a pure .NET service status.
    /// </summary>
    public class ComServiceStatusWrapper : ComBaseWrapper, IPMSServiceStatus
    {
    }
}
