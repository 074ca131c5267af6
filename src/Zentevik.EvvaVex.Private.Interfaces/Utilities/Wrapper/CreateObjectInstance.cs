namespace Zentevik.EvvaVex.Private.Interfaces.Utilities.Wrapper
{
    /// <summary>
    /// Creates a wrapper instance.
    /// </summary>
    public delegate object CreateObjectInstance();
}
