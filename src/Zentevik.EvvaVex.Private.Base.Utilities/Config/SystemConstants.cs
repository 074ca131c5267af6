using System;
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Config
{
    /// <summary>
    /// Platform constants and the folders where flag files are looked for.
    /// </summary>
    public static class SystemConstants
    {
        public static readonly string eol = Environment.NewLine;

        public static readonly string fileSeparator = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// Folder of the <c>&lt;interface&gt;_ison</c> / <c>_isoff</c> call tracing flags (Wall: DebugOnOffPath).
        /// </summary>
        public static readonly string debugOnOffPath =
            Wall.RootGetString("DebugOnOffPath", Path.Combine(Path.GetTempPath(), "EvvaVex", "debug"));

        /// <summary>
        /// Folder of the in-proc creation flags such as <c>all_inproc</c> (Wall: InProcFlagPath).
        /// </summary>
        public static readonly string inProcFlagPath =
            Wall.RootGetString("InProcFlagPath", Path.Combine(Path.GetTempPath(), "EvvaVex", "inproc"));
    }
}
