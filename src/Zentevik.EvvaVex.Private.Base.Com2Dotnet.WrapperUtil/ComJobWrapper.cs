using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Queue;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// COM wrapper of a pure .NET job.
    /// </summary>
    public class ComJobWrapper : ComBaseWrapper, IPMSJob
    {
    }
}
