using System;
using System.Collections.Generic;
using System.Reflection;

namespace DRANOVAN.XNA.Reflection
{
    /// <summary>
    /// The assemblies whose types the engine looks through (the engine's own, the game's, the libraries').
    /// </summary>
    public static class ReflectionTools
    {
        #region Fields

        private static readonly object _lock = new object();
        /// <summary>
        /// The engine's own assembly is present from the start, without raising Version.
        /// </summary>
        private static readonly List<Assembly> _assemblies = new List<Assembly> { typeof(ReflectionTools).Assembly };

        #endregion

        #region Registration

        public static void RegisterAssembly(Assembly callingAssembly, Assembly executingAssembly)
        {
            RegisterAssembly(callingAssembly);
            RegisterAssembly(executingAssembly);
        }

        internal static void RegisterAssembly(Assembly assembly)
        {
            lock (_lock)
            {
                // Duplicates are ignored, so Version changes only when the set grows and type ids
                // are not rebuilt needlessly.
                if (!_assemblies.Contains(assembly))
                {
                    _assemblies.Add(assembly);
                    Version++;
                }
            }
        }

        /// <summary>
        /// Changes whenever an assembly is added.
        /// </summary>
        internal static int Version { get; private set; }

        #endregion

        #region Type Search

        /// <summary>
        /// The concrete classes derived from baseType in the registered assemblies, ordered by full name.
        /// </summary>
        internal static List<Type> FindSubClasses(Type baseType)
        {
            List<Type> found = new List<Type>();
            lock (_lock)
            {
                foreach (Assembly assembly in _assemblies)
                {
                    foreach (Type type in assembly.GetTypes())
                    {
                        if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && baseType.IsAssignableFrom(type))
                        {
                            found.Add(type);
                        }
                    }
                }
            }

            // Ordinal order by full name ignores registration order and culture, so every peer
            // lists the types the same way.
            found.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
            return found;
        }

        #endregion
    }
}
