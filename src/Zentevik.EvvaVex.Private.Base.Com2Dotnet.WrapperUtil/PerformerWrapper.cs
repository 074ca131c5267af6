using Zentevik.EvvaVex.Private.Base.Com2Dotnet.Framework;
using Zentevik.EvvaVex.Public.Interfaces.Job.Performer;

namespace Zentevik.EvvaVex.Private.Base.Com2Dotnet.WrapperUtil
{
    /// <summary>
    /// Pure .NET wrapper of a COM performer.
    /// </summary>
    public class PerformerWrapper : PureDotnetBaseWrapper, IPerformer
    {
    }
}
