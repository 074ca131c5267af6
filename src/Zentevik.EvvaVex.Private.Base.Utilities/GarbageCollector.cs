using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

namespace Zentevik.EvvaVex.Private.Base.Utilities
{
    /// <summary>
    /// Keeps the registered cleanup classes and runs their cleanup passes.
    /// </summary>
    public static class GarbageCollector
    {
        /// <summary>
        /// Number of removed wrappers that makes one hint towards a garbage collection.
        /// </summary>
        public static readonly int WrapperToGcHintRatio = 100;

        /// <summary>
        /// Sum of hints from one pass at which a garbage collection is made.
        /// </summary>
        public static readonly int GcSuggestThreshold = 1;

        private static readonly List<ICleanup> cleanupClasses = new List<ICleanup>();

        /// <summary>
        /// Registers a class whose cache is cleaned by each pass.
        /// </summary>
        public static void AddCleanupClass(ICleanup cleanup)
        {
            lock (cleanupClasses)
            {
                cleanupClasses.Add(cleanup);
            }
        }

        /// <summary>
        /// Runs one cleanup pass over the registered classes; collects garbage when their hints reach the threshold.
        /// </summary>
        public static void SuggestCleanup()
        {
            ICleanup[] classes;
            lock (cleanupClasses)
            {
                classes = cleanupClasses.ToArray();
            }

            int hints = 0;
            foreach (ICleanup cleanup in classes)
            {
                hints += cleanup.Cleanup(CleanupMode.NORMAL);
            }
            if (hints >= GcSuggestThreshold)
            {
                GC.Collect();
            }
        }
    }
}
