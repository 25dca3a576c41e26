using Microsoft.Web.WebView2.Wpf;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Application_Network_WebCamHelp
{
    /// <summary>
    /// A TORRALIX app that the launcher starts. Each lies in its own folder inside the launcher's.
    /// </summary>
    public class TorralixApp
    {
        /// <summary>
        /// The ids that the main page sends with "start app".
        /// </summary>
        public static readonly Dictionary<string, TorralixApp> IdToAppDict = new Dictionary<string, TorralixApp>
        {
            { "bridge", new TorralixApp(@"Bridge\TORRALIX Bridge.exe") },
            { "screen capture", new TorralixApp(@"Screen Capture\TORRALIX Screen Capture.exe") },
            { "webcam", new TorralixApp(@"Webcam\TORRALIX Webcam.exe") },
            { "studio monitor", new TorralixApp(@"Studio Monitor\TORRALIX Studio Monitor.exe") },
            { "router", new TorralixApp(@"Router\TORRALIX Router.exe") },
            { "group editor", new TorralixApp(@"GroupEditor\TORRALIX Group Editor.exe") }
        };

        private readonly string m_exePath;

        public TorralixApp(string exePathInLauncherFolder)
        {
            m_exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), exePathInLauncherFolder);
        }

        public static WebView2 WebBrowser { get; set; }

        public static WebcamHelpControl WebcamHelpControlInstance { get; set; }

        /// <summary>
        /// Starts the app; does nothing when its exe is not there.
        /// </summary>
        public void Start()
        {
            if (File.Exists(m_exePath))
                Process.Start(m_exePath);
        }
    }
}
