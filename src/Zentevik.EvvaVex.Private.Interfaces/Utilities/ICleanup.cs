namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
    /// <summary>
    /// A class whose caches the garbage collector cleans.
    /// </summary>
    public interface ICleanup
    {
        /// <summary>
        /// Cleans the caches; returns the hints towards a garbage collection.
        /// </summary>
        int Cleanup(CleanupMode mode);
    }
}
