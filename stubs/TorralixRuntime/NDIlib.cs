// Stand-in for the TORRALIX runtime's C# wrapper and its native library, which no package registry
// serves. It holds only the members that this project calls. Its finder reports the sources named
// in the TORRALIX_SOURCES environment variable, read at each call: entries such as
// "STUDIO-PC (Camera 1)" separated by ';'.
using System;
using System.Linq;

namespace NewTek
{
    public static class NDIlib
    {
        private static bool m_initialized;

        /// <summary>
        /// One source on the network. Its name reads "MACHINE (Source)".
        /// </summary>
        public struct source_t
        {
            public string name;
        }

        /// <summary>
        /// A finder made by find_create.
        /// </summary>
        public sealed class finder_t
        {
        }

        public static bool initialize()
        {
            m_initialized = true;
            return true;
        }

        /// <summary>
        /// Returns null until the runtime is initialized.
        /// </summary>
        public static finder_t find_create()
        {
            return m_initialized ? new finder_t() : null;
        }

        /// <summary>
        /// A missing finder finds nothing.
        /// </summary>
        public static source_t[] find_get_current_sources(finder_t finder)
        {
            if (finder == null)
                return new source_t[0];

            string sources = Environment.GetEnvironmentVariable("TORRALIX_SOURCES") ?? string.Empty;
            return sources.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(name => name.Trim())
                .Where(name => name.Length > 0)
                .Select(name => new source_t { name = name })
                .ToArray();
        }
    }
}
