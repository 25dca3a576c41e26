using NewTek;
using System.Collections.Generic;
using System.Linq;

namespace Components.UI.Controls.TorralixSourceControl
{
    /// <summary>
    /// Finds the TORRALIX sources on the network for SourceCombo, grouped under the machine that
    /// sends them.
    /// </summary>
    public static class TorralixSourceController
    {
        private static NDIlib.finder_t m_finder;

        /// <summary>
        /// The sources found by the last refresh, one entry per path. Empty before the first one.
        /// </summary>
        public static List<KeyValuePair<string, List<SourceItem>>> GetCurrentSources { get; private set; } =
            new List<KeyValuePair<string, List<SourceItem>>>();

        /// <summary>
        /// Starts the runtime and its finder. Only the first call does anything.
        /// </summary>
        public static void Init()
        {
            if (m_finder != null)
                return;

            NDIlib.initialize();
            m_finder = NDIlib.find_create();
        }

        public static void RefreshSourceList()
        {
            GetCurrentSources = NDIlib.find_get_current_sources(m_finder)
                .Select(CreateSourceItem)
                .GroupBy(item => item.Path)
                .Select(group => new KeyValuePair<string, List<SourceItem>>(group.Key, group.ToList()))
                .ToList();
        }

        /// <summary>
        /// "STUDIO-PC (Camera 1)" gives the path "STUDIO-PC" and the short name "Camera 1". A name
        /// without a machine part is used whole for both.
        /// </summary>
        private static SourceItem CreateSourceItem(NDIlib.source_t source)
        {
            string fullName = source.name;
            int open = fullName.IndexOf(" (");
            bool hasMachine = open > 0 && fullName.EndsWith(")");

            return new SourceItem
            {
                Source = source,
                FullName = fullName,
                ShortName = hasMachine ? fullName.Substring(open + 2, fullName.Length - open - 3) : fullName,
                Path = hasMachine ? fullName.Substring(0, open) : fullName
            };
        }
    }
}
