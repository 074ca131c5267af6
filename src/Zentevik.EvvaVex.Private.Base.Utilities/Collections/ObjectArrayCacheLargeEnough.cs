namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>
    /// Cache of object arrays.
    /// </summary>
    public sealed class ObjectArrayCacheLargeEnough : ArrayCacheLargeEnough<object>
    {
        public static readonly ObjectArrayCacheLargeEnough Cache = new ObjectArrayCacheLargeEnough();
    }
}
