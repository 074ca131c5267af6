using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Public.Interfaces.Job.Scheduler;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// Pure .NET wrapper of a COM job scheduler.
    /// </summary>
    public class JobSchedulerWrapper : PureDotnetBaseWrapper, IJobScheduler
    {
    }
}
