namespace Zentevik.EvvaVex.Private.Interfaces.Utilities
{
    /// <summary>
    /// Mode of a cleanup pass.
    /// </summary>
    public enum CleanupMode
    {
        /// <summary>No cleanup.</summary>
        NONE,
        /// <summary>Cleanup switched off.</summary>
        OFF,
        /// <summary>A real cleanup pass.</summary>
        NORMAL
    }
}
