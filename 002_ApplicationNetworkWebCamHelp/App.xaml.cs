using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using static Application_Network_WebCamHelp.WIN_API;

namespace Application_Network_WebCamHelp
{
    /// <summary>
    /// Starts the launcher, or hands the asked tutorial to the launcher that is already running.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The tutorials that a launcher can be asked for on its command line, as "/Name".
        /// </summary>
        public enum TutorialNames
        {
            AccessManagerLearnButton = 1
        }

        /// <summary>
        /// Registered by name, so that another process can send it to the running launcher.
        /// </summary>
        public static readonly uint HelpIdMessage = RegisterWindowMessage("TORRALIX Launcher Help");

        /// <summary>
        /// Held while this launcher runs, so that a second one knows it is not the first.
        /// </summary>
        private static Mutex m_runningMutex;

        /// <summary>
        /// True when a launcher is already running: this one then shuts down.
        /// </summary>
        public static bool HasToShutdown { get; private set; }

        /// <summary>
        /// The command-line argument that asks for the webcam app, or null.
        /// </summary>
        public string StartWebcamCmdArg { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            m_runningMutex = new Mutex(true, "TORRALIX Launcher", out bool isFirstLauncher);
            HasToShutdown = !isFirstLauncher;
            StartWebcamCmdArg = e.Args.FirstOrDefault(arg => arg.Equals("/StartWebcam", StringComparison.OrdinalIgnoreCase));

            if (HasToShutdown)
            {
                TutorialNames tutorial = e.Args
                    .Select(arg => Enum.TryParse(arg.TrimStart('/'), out TutorialNames name) ? name : 0)
                    .FirstOrDefault(name => name != 0);
                Process current = Process.GetCurrentProcess();
                Process running = Process.GetProcessesByName(current.ProcessName).FirstOrDefault(process => process.Id != current.Id);

                if (tutorial != 0 && running != null)
                    PostMessage(running.MainWindowHandle, HelpIdMessage, IntPtr.Zero, (IntPtr)(int)tutorial);

                Shutdown();
                return;
            }

            new MainWindow().Show();
        }
    }
}
