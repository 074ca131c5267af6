using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Public.Interfaces.Job.Queue;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// Pure .NET wrapper of a COM job.
    /// </summary>
    public class JobWrapper : PureDotnetBaseWrapper, IJob
    {
    }
}
