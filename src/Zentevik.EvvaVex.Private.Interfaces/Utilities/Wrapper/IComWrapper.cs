namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
    /// <summary>
    /// A COM wrapper of a pure .NET object.
    /// </summary>
    public interface IComWrapper : IDecorator
    {
        object PureDotnetObject { get; set; }
    }
}
