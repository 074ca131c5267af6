using System;
using System.Reflection;

namespace Zentevik.EvvaVex.Private.Base.Utilities
{
    /// <summary>
    /// Finds types by name in the loaded assemblies.
    /// </summary>
    public static class AssemblyUtil
    {
        /// <summary>
        /// Type.GetType, else a search of the assemblies loaded in the AppDomain; null when not found.
        /// </summary>
        public static Type GetType(string typeName)
        {
            Type type = Type.GetType(typeName);
            if (type == null)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(typeName);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            return type;
        }
    }
}
