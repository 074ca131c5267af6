using System;
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities
{
    /// <summary>
    /// The product's settings: <c>key=value</c> lines in the file named by the environment
    /// variable EVVAVEX_WALL; a two-level key is written <c>key/subKey</c>.
    /// The file is read on each call, so a change applies at once.
    /// </summary>
    public static class Wall
    {
        /// <summary>
        /// Gets an integer setting, or the default when it is absent or no number.
        /// </summary>
        public static int RootGetInt(string key, string subKey, int defaultValue)
        {
            int value;
            return int.TryParse(RootGetString(key + "/" + subKey, null), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Gets a boolean setting (true/false, on/off or 1/0), or the default when it is absent.
        /// </summary>
        public static bool RootGetBoolean(string key, bool defaultValue)
        {
            string value = RootGetString(key, null);
            if (value == null)
            {
                return defaultValue;
            }
            value = value.ToLowerInvariant();
            return value == "true" || value == "on" || value == "1";
        }

        internal static string RootGetString(string key, string defaultValue)
        {
            string path = Environment.GetEnvironmentVariable("EVVAVEX_WALL");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return defaultValue;
            }

            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                if (separator > 0 && line.Substring(0, separator).Trim() == key)
                {
                    return line.Substring(separator + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}
