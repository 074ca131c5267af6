using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Scheduler;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// COM wrapper of a pure .NET job scheduler.
    /// </summary>
    public class ComJobSchedulerWrapper : ComBaseWrapper, IPMSJobScheduler
    {
    }
}
