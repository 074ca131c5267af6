using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Ipms.Job.Performer;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// COM wrapper of a pure .NET performer.
    /// </summary>
    public class ComPerformerWrapper : ComBaseWrapper, IPMSPerformer
    {
    }
}
