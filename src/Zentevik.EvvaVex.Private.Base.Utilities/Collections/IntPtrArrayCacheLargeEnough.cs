/*
 * A single shared Cache instance gives every caller one common, lock-guarded pool of IntPtr
 * arrays.
 */
using System;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>
    /// Cache of IntPtr arrays.
    /// </summary>
    public sealed class IntPtrArrayCacheLargeEnough : ArrayCacheLargeEnough<IntPtr>
    {
        public static readonly IntPtrArrayCacheLargeEnough Cache = new IntPtrArrayCacheLargeEnough();
    }
}
