/*
 * Hosts a WebView2 page in a WPF user control and bridges that page to the registry, local files,
 * processes and window messages. The constructor reads settings and registry values, measures the
 * display scale and starts the asynchronous WebView2 setup. That setup maps a virtual host to the
 * app folder, and CheckRegistration then picks either the registration form or the main page. Each
 * DOMContentLoaded attaches HandleMessage, and after each document load the first
 * NavigationCompleted runs ReadySignalHandler, which pushes saved state into the page and calls
 * StartExecution last. Page messages return through HandleMessage to open files or links, start
 * apps, rewrite the shared group config file, set the screensaver and post registration data, with
 * an optional five-minute retry timer. A window hook starts tutorials when a registered message
 * arrives, and closing the main window saves its size and the autorun flags.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;
using static Application_Network_WebCamHelp.App;
using static Application_Network_WebCamHelp.TorralixApp;
using static Application_Network_WebCamHelp.WIN_API;
using IDataObject = System.Windows.IDataObject;
using Window = System.Windows.Window;

namespace Application_Network_WebCamHelp
{
    /// <summary>
    /// Interaction logic for WebcamHelpControl.xaml
    /// </summary>
    public partial class WebcamHelpControl : UserControl
    {
        /// <summary>
        /// Shared by all instances. It becomes true once a registration POST returns 202, or when a
        /// stored registration date younger than 365 days is found. Every send path checks it
        /// first, so no new send starts once it is set.
        /// </summary>
        static public bool SubmittedRegForm { get; set; } = false;
        /// <summary>
        /// Endpoint for every registration POST, both the immediate send and the timer retries.
        /// </summary>
        static public string RegFormURL { get; set; } = "https://leads-api.example/leads/save-formleads";

        /// <summary>
        /// Set from the WebView's Handle each time DOMContentLoaded fires, so it reflects the
        /// control after its latest page load.
        /// </summary>
        public static IntPtr BrowserHandle { get; set; }

        /// <summary>
        /// HKCU subkey whose LastBuild value LoadTheMainWebPage compares with the assembly build
        /// number to decide FirstLaunch.
        /// </summary>
        const string SHOW_CHOICE_SCREEN = @"SOFTWARE\TORRALIX\ShowChoiceScreen";

        App m_App = System.Windows.Application.Current as App;
        /// <summary>
        /// A device capability reading divided by 96, fixed in the constructor. OnLoaded and
        /// ResizeWindow divide pixel sizes by it to get WPF units.
        /// </summary>
        readonly float m_dpiScalar;
        readonly Window m_mainWindow;

        string m_rootConfigFolder = Environment.GetEnvironmentVariable("AllUsersProfile");
        /// <summary>
        /// Shared config file under the all-users profile folder. It holds the send and recv group
        /// strings, is read and rewritten whole by the group-name code, and is created by
        /// CreateConfigFileIfNeeded.
        /// </summary>
        string m_configFilePath = Environment.GetEnvironmentVariable("AllUsersProfile") + @"\TORRALIX\torralix-config.v1.json";

        const int PROCESS_DELAY = 5000;

        bool m_disableRegistration = false;
        /// <summary>
        /// Reset to false on each DOMContentLoaded and set by ReadySignalHandler. This lets the
        /// page setup run once per loaded document, even though NavigationCompleted may have
        /// several subscribers.
        /// </summary>
        bool m_readySignalHandled = false;
        bool m_isScreenSaverActive = false;
        /// <summary>
        /// The autorun flags are loaded from settings in the constructor and changed only in memory
        /// by page messages. OnClosing writes them back to settings.
        /// </summary>
        bool m_isBridgeAutoRun = false;
        bool m_isScreenCaptureAutoRun = false;
        bool m_isWebcamAutoRun = false;
        bool m_isStudioMonitorAutoRun = false;
        bool m_isRouterAutoRun = false;

        /// <summary>
        /// Guards the check-and-set of m_readySignalHandled.
        /// </summary>
        object m_readySignalLock = new object();
        /// <summary>
        /// Null until a retry timer is made. The null check in RegistrationResubmit stops a second
        /// timer from being created while one exists.
        /// </summary>
        DispatcherTimer m_registrationResubmitTimer = null;
        /// <summary>
        /// Kept so OnClosing can remove the same delegate that OnLoaded added.
        /// </summary>
        HwndSourceHook m_hwndSourceHook = null;

        /// <summary>
        /// Holds the FormSuggest value read before the constructor overwrites it with "yes".
        /// </summary>
        string m_previousFormSuggestValue = "yes";
        string m_currentWorkingDirectory = "";

        /// <summary>
        /// Posts data as text/plain with the extra headers and returns true only when the reply
        /// status is 202 Accepted. A different success code, a status that can't be read (0) or a
        /// WebException all give false. The WebClient is disposed on every path.
        /// </summary>
        public async Task<bool> SendPostRequest(string reqURL, string data)
        {
            using (WebClient wc = new WebClient())
            {
                try
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "text/plain";
                    wc.Headers["TorralixFormLeads"] = "<FORM_LEADS_SUBSCRIPTION_KEY>";
                    wc.Headers["X-Sas-Token"] = "<SAS_TOKEN>";
                    await wc.UploadStringTaskAsync(reqURL, data);
                    // UploadStringTaskAsync does not expose the status, so GetResponseStatusCode
                    // reads it from the client. For example, a 200 reply still counts as a failure
                    // here.
                    if (GetResponseStatusCode(wc) != (int)System.Net.HttpStatusCode.Accepted)
                        return false;
                    return true;
                }
                catch (WebException e)
                {
                    string errorResponse = e.Message + " ";
                    // Any error body is read and the response is disposed before false is
                    // returned.
                    if (e.Response != null)
                    {
                        using (WebResponse r = e.Response)
                        {
                            using (StreamReader sr = new StreamReader(r.GetResponseStream()))
                            {
                                errorResponse += sr.ReadToEnd();
                            }
                        }
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Brings the window to the foreground, then places it in the topmost band. SWP_NOSIZE and
        /// SWP_NOMOVE make the zero position and size arguments ignored, so only z-order and
        /// visibility change.
        /// </summary>
        public static void SetWindowTopmost(IntPtr windowHwnd)
        {
            SetForegroundWindow(windowHwnd);
            SetWindowPos(windowHwnd,
                (IntPtr)SpecialWindowHandles.HWND_TOPMOST, 0, 0, 0, 0,
                SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW
                );
        }

        public WebcamHelpControl()
        {
            // When the app is shutting down the constructor stops here, so InitializeComponent and
            // the WebView2 setup never run for this instance.
            if (App.HasToShutdown)
                return;

            //=========

            if (Properties.Settings.Default.NeedToRestoreSettings)
            {
                // Upgrade copies values from the prior version's settings store. The flag is then
                // cleared and saved, so this runs once.
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.NeedToRestoreSettings = false;
                Properties.Settings.Default.Save();
            }

            //=========

            try
            {
                // Folder of the entry assembly. It becomes the root of the virtual host mapping
                // and the base folder for OpenLocalFile, and it stays empty if the lookup fails.
                m_currentWorkingDirectory = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }
            catch { }

            if (!m_disableRegistration)
            {
                try
                {
                    using (RegistryKey torralixSoft = Registry.CurrentUser.OpenSubKey(
                        @"Software\TORRALIX",
                        RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (torralixSoft != null)
                        {
                            // RegDate is written by WriteRegistrationDateToRegistry as a long date
                            // string. If parsing fails, control jumps to the empty catch and
                            // SubmittedRegForm stays false.
                            string regDate = torralixSoft.GetValue("RegDate", "") as string;
                            if (!string.IsNullOrEmpty(regDate))
                            {
                                TimeSpan timeDiff = DateTime.Now.Subtract(DateTime.Parse(regDate));

                                // Example: a date 400 days old clears the cached RegistrationData,
                                // so the form shows again. A date 30 days old marks registration
                                // as done and skips the form.
                                if (timeDiff >= TimeSpan.FromDays(365))
                                {
                                    Properties.Settings.Default.RegistrationData = null;
                                    Properties.Settings.Default.Save();
                                }
                                else
                                {
                                    SubmittedRegForm = true;
                                    m_previousFormSuggestValue = "yes";
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // Runs whenever registration is enabled, or when nothing has been submitted or cached.
            if ((!m_disableRegistration)
            || (!SubmittedRegForm && String.IsNullOrEmpty(Properties.Settings.Default.RegistrationData)))
            {
                try
                {
                    using (RegistryKey ieMain = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main",
                        RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        if (ieMain != null)
                        {
                            // Remembers the previous value, then forces FormSuggest to "yes" when
                            // it is missing or different; the key is opened writable for that.
                            string useFormSuggest = ieMain.GetValue("Use FormSuggest", null) as string;
                            m_previousFormSuggestValue = useFormSuggest;
                            if (String.IsNullOrEmpty(useFormSuggest) || useFormSuggest != "yes")
                            {
                                ieMain.SetValue("Use FormSuggest", "yes");
                            }
                        }
                    }
                }
                catch { }
            }

            InitializeComponent();

            // The main window must exist here, because its Closing event saves settings and its
            // handle is used for the DPI reading and the message hook.
            m_mainWindow = System.Windows.Application.Current.MainWindow;
            m_mainWindow.Closing += OnClosing;
            this.Loaded += OnLoaded;

            // Determine the Windows DPI scalar for sizing the main window
            using (Graphics graphics = Graphics.FromHwnd(new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle))
            {
                IntPtr hdc = graphics.GetHdc();
                // For example, a reading of 144 gives a scalar of 1.5, and a reading of 96 gives
                // 1.0.
                m_dpiScalar = GetDeviceCaps(hdc, 88) / 96F;
                graphics.ReleaseHdc(hdc);
            }

            // A preview handler, so browser shortcuts are swallowed before the WebView receives
            // them.
            WebBrowser.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(WebBrowserPreviewKeyEventHandler);

            // Fire-and-forget async call. It returns at its first await, so the rest of the
            // constructor runs before any page is chosen.
            InitCoreWebView2();

            // Get the saved autorun values
            m_isBridgeAutoRun = Properties.Settings.Default.BridgeAutoRun;
            m_isScreenCaptureAutoRun = Properties.Settings.Default.ScreenCaptureAutoRun;
            m_isWebcamAutoRun = Properties.Settings.Default.WebcamAutoRun;
            m_isStudioMonitorAutoRun = Properties.Settings.Default.StudioMonitorAutoRun;
            m_isRouterAutoRun = Properties.Settings.Default.RouterAutoRun;
        }

        /// <summary>
        /// Picks the first page. When registration is disabled or already done, the main page
        /// loads. When a previous submit failed, the cached data is resent at once without a retry
        /// timer and the main page loads. Otherwise the registration form is shown. The main page
        /// loads only when loadMainWebPage is true.
        /// </summary>
        public void CheckRegistration(bool loadMainWebPage = false, string contentArg = null)
        {
            if (loadMainWebPage && m_disableRegistration)
            {
                LoadTheMainWebPage();
                return;
            }

            bool loadMainPage = false;
            if (!SubmittedRegForm)
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.RegistrationData))
                {
                    RegistrationResubmit(Properties.Settings.Default.RegistrationData,
                        submitImmediately: true,
                        useTimer: false);
                    loadMainPage = true;
                }
                else
                {
                    // Load the registration form
                    try
                    {
                        // A path under the virtual host, served from the app folder. If building
                        // the Uri or starting navigation throws, the main page is loaded instead.
                        WebBrowser.Source = new Uri("https://ndilauncher.host/TORRALIX Launcher/src/reg_form.html");
                    }
                    catch (Exception)
                    {
                        loadMainPage = true;
                    }
                }
            }
            else
            {
                loadMainPage = true;
            }

            if (loadMainWebPage && loadMainPage)
            {
                LoadTheMainWebPage();
            }
        }

        /// <summary>
        /// Creates the WebView2 environment with its user data folder in the temp path, waits for
        /// the control, then configures it. CheckRegistration must come last, because setting
        /// Source needs CoreWebView2 to exist.
        /// </summary>
        private async void InitCoreWebView2() 
        {
            var env = await CoreWebView2Environment.CreateAsync(null, System.IO.Path.GetTempPath(), null);
            await WebBrowser.EnsureCoreWebView2Async(env);

            // Maps the virtual host to the app folder, with forward slashes and a trailing slash
            // added, so the https page URLs resolve to local files. DenyCors blocks cross-origin
            // fetches of these files.
            WebBrowser.CoreWebView2.SetVirtualHostNameToFolderMapping(
                "ndilauncher.host", m_currentWorkingDirectory.Replace('\\', '/') + "/",
                CoreWebView2HostResourceAccessKind.DenyCors);

            // Accelerator keys, the default context menu, dev tools and the status bar are all
            // turned off; the WPF key handler blocks further shortcuts.
            WebBrowser.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            WebBrowser.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            WebBrowser.CoreWebView2.Settings.AreDevToolsEnabled = false;
            WebBrowser.CoreWebView2.Settings.IsStatusBarEnabled = false;

            // Each finished DOM load reattaches the message handler and resets the ready flag.
            WebBrowser.CoreWebView2.DOMContentLoaded += WebBrowserLoadCompleted;

            CheckRegistration(true);
        }

        /// <summary>
        /// Reads WebClient's non-public m_WebResponse field by reflection and returns its status
        /// code. It returns 0 when the field is missing or doesn't hold an HttpWebResponse.
        /// </summary>
        private int GetResponseStatusCode(WebClient client)
        {
            FieldInfo responseField = client.GetType().GetField("m_WebResponse", BindingFlags.Instance | BindingFlags.NonPublic);
            if (responseField != null)
            {
                HttpWebResponse response = responseField.GetValue(client) as HttpWebResponse;
                if (response != null)
                {
                    return (int)response.StatusCode;
                }
            }
            return 0;
        }

        void WebBrowserPreviewKeyEventHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Swallows F5, and Ctrl plus R, O, N, T, L, P, F or Zoom. Modifiers must equal Control
            // exactly, so Ctrl+Shift+R, for example, still passes through.
            if ((e.Key == System.Windows.Input.Key.F5) ||
                ((e.Key == System.Windows.Input.Key.R ||
                  e.Key == System.Windows.Input.Key.O ||
                  e.Key == System.Windows.Input.Key.N ||
                  e.Key == System.Windows.Input.Key.T ||
                  e.Key == System.Windows.Input.Key.L ||
                  e.Key == System.Windows.Input.Key.Zoom ||
                  e.Key == System.Windows.Input.Key.P ||
                  e.Key == System.Windows.Input.Key.F) &&
                System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control))
                e.Handled = true;
        }

        /// <summary>
        /// Window hook on the main window. For the app's registered help message it brings the
        /// window forward and runs the page's startHelp with the tutorial name. handled stays false
        /// and zero is returned, so other handlers still see every message.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)App.HelpIdMessage)
            {
                // Show this window if it's not shown
                IntPtr mainWindowHwnd = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                // ShowWindow is called only when the window style has the minimize bit set.
                if ((GetWindowLong(mainWindowHwnd, -16) & WIN_API.WS_MINIMIZE) == WIN_API.WS_MINIMIZE)
                    ShowWindow(mainWindowHwnd, 9);
                SetForegroundWindow(mainWindowHwnd);

                // lParam carries the tutorial as the enum's numeric value. A value matching no
                // member is ignored, and a defined one is passed by name inside double quotes.
                App.TutorialNames tutorialName = (App.TutorialNames)lParam.ToInt64();
                if (Enum.IsDefined(typeof(App.TutorialNames), tutorialName))
                    WebBrowser.ExecuteScriptAsync("startHelp(\"" + Enum.GetName(typeof(App.TutorialNames), tutorialName) + "\")");
            }
            return IntPtr.Zero;
        }        

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Install the hook after the Window object has been initialzied.
            // Since WndProc depends on the Window object.
            HwndSource hwnd_source = HwndSource.FromHwnd(
                new WindowInteropHelper(m_mainWindow).Handle);
            // The hook is added on Loaded because HwndSource needs the window handle, which exists
            // only once the window is up.
            m_hwndSourceHook = new HwndSourceHook(WndProc);
            if (hwnd_source != null)
                hwnd_source.AddHook(m_hwndSourceHook);

            // Default sizing runs only when neither a saved height nor a saved width is positive.
            // Saved sizes are applied later by LoadTheMainWebPage.
            if (Properties.Settings.Default.MainWindowHeight <= 0 && Properties.Settings.Default.MainWindowWidth <= 0)
            {
                // Get the active screen's width at 70% its size, then set the main window size to
                // 70% the height and width respecting a 16:9 aspect ratio
                // NOTE: Using "SystemParameters.FullPrimaryScreenSize" to get the main screen size doesn't take in
                // to account the Windows DPI scaling factor. GetDeviceCaps also gives the full primary screen size
                // but instead multiplies that by the Windows DPI scaling factor
                try
                {
                    IntPtr windowsHandle = (new WindowInteropHelper(m_mainWindow)).Handle;

                    if (windowsHandle != IntPtr.Zero)
                    {
                        // Falls back to the primary monitor when the window is on none.
                        IntPtr currMonitor = MonitorFromWindow(windowsHandle, (uint)MonitorOptions.MONITOR_DEFAULTTOPRIMARY);

                        if (windowsHandle != IntPtr.Zero)
                        {
                            MonitorInfoEx monitorInfo = new MonitorInfoEx();
                            monitorInfo.cbSize = (uint)Marshal.SizeOf(monitorInfo);
                            WIN_API.GetMonitorInfo(currMonitor, ref monitorInfo);

                            // The monitor's Right and Bottom pixel values are taken as the screen
                            // size and converted to WPF units with the scalar.
                            double screenWidth = monitorInfo.Monitor.Right / m_dpiScalar;
                            double screenHeight = monitorInfo.Monitor.Bottom / m_dpiScalar;

                            double heightBy70PercentScreen = screenHeight * 0.7;
                            double widthBy70PercentScreen = screenWidth * 0.7;
                            double HW_RATIO = 16.0 / 9.0;

                            // Fits a 16:9 box inside 70% of the screen. On 1920x1080 at scalar 1,
                            // 70% is 756 high and 1344 wide, and 756*16/9 = 1344 fits, so the
                            // window is 1344x756. On a portrait 1080x1920, 1344*16/9 ≈ 2389
                            // exceeds 756, so the second branch gives 756 wide by 425.25 high.
                            if (heightBy70PercentScreen * HW_RATIO <= widthBy70PercentScreen)
                            {
                                m_mainWindow.Height = heightBy70PercentScreen;
                                m_mainWindow.Width = heightBy70PercentScreen * HW_RATIO;
                            }
                            else if (widthBy70PercentScreen / HW_RATIO <= heightBy70PercentScreen)
                            {
                                m_mainWindow.Height = widthBy70PercentScreen / HW_RATIO;
                                m_mainWindow.Width = widthBy70PercentScreen;
                            }

                            // Centres the window using the computed size; for example (1080 -
                            // 756)/2 = 162 from the top.
                            m_mainWindow.Top = screenHeight / 2 - m_mainWindow.Height / 2;
                            m_mainWindow.Left = screenWidth / 2 - m_mainWindow.Width / 2;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Accepts page messages only from https on the virtual host, then dispatches on the JSON
        /// "type" with the payload in "data".
        /// </summary>
        private void HandleMessage(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            if (!Uri.TryCreate(args.Source, UriKind.Absolute, out Uri messageSource)
                || messageSource.Scheme != Uri.UriSchemeHttps
                || !string.Equals(messageSource.Host, "ndilauncher.host", StringComparison.OrdinalIgnoreCase))
                return;

            // WebMessageAsJson holds the message as JSON text, so a posted object parses directly
            // into a JObject.
            JObject json = JObject.Parse(args.WebMessageAsJson);

            switch ((string)json["type"])
            {
                case "open file":
                    {
                        OpenLocalFile((string)json["data"]);
                        break;
                    }
                case "open link":
                    {
                        OpenLink((string)json["data"]);
                        break;
                    }
                case "start app":
                    {
                        StartApp((string)json["data"]);
                        break;
                    }
                case "group name change":
                    {
                        TORRALIXGroupNameEventHandler((string)json["data"]);
                        break;
                    }
                case "screensaver ischecked":
                    {
                        ChangeScreenSaverHandler((bool)json["data"]);
                        break;
                    }
                case "torralix bridge autorun":
                    {
                        // The five autorun cases only update fields; the values reach settings in
                        // OnClosing.
                        m_isBridgeAutoRun = (bool)json["data"];
                        break;
                    }
                case "screen capture autorun":
                    {
                        m_isScreenCaptureAutoRun = (bool)json["data"];
                        break;
                    }
                case "webcam autorun":
                    {
                        m_isWebcamAutoRun = (bool)json["data"];
                        break;
                    }
                case "studio monitor autorun":
                    {
                        m_isStudioMonitorAutoRun = (bool)json["data"];
                        break;
                    }
                case "router autorun":
                    {
                        m_isRouterAutoRun = (bool)json["data"];
                        break;
                    }
                case "registration data":
                    {
                        RegistrationEventHandler((string)json["data"]);
                        break;
                    }
                case "screen capture toggle":
                    {
                        // Unlike the autorun flags, this value is saved at once.
                        Properties.Settings.Default.ScreenCaptureToggle = (bool)json["data"];
                        Properties.Settings.Default.Save();
                        break;
                    }

                default:
                    Console.WriteLine("Nothing");
                    break;
            }
        }

        private void StartApp(string id)
        {
            // Looks up the app by id in the shared dictionary and starts it.
            TorralixApp app = TorralixApp.IdToAppDict[id];
            if (app == null)
                return;

            app.Start();
        }

        /// <summary>
        /// Unless a webcam start argument was given, sets FirstLaunch from the stored build number.
        /// Then saves settings, restores a saved size and navigates to the main page. Each call
        /// adds another NavigationCompleted subscription; ReadySignalHandler's flag limits its
        /// setup to once per page.
        /// </summary>
        private void LoadTheMainWebPage()
        {
            try
            {
                // If the command line request to start the Webcam app then don't
                // show the choice screen.
                if (String.IsNullOrEmpty(m_App.StartWebcamCmdArg))
                {
                    // The following checks the first time the user launches the program
                    // for this release. It launches as a single app window and the user
                    // has to close it before launching apps and seeing the choice page.
                    using (RegistryKey choiceScreenKey = Registry.CurrentUser.OpenSubKey(
                        SHOW_CHOICE_SCREEN,
                        RegistryKeyPermissionCheck.ReadWriteSubTree))
                    {
                        // When the key is missing, FirstLaunch is set and the key is created with
                        // the current build number.
                        if (choiceScreenKey == null)
                        {
                            // Assume version mismatch and update the value
                            Properties.Settings.Default.FirstLaunch = true;
                            using (RegistryKey newDirKey = Registry.CurrentUser.CreateSubKey(
                                SHOW_CHOICE_SCREEN,
                                RegistryKeyPermissionCheck.ReadWriteSubTree))
                            {
                                newDirKey?.SetValue("LastBuild", GetBuildNumber());
                            }
                        }
                        else
                        {
                            // Example: a stored 120 against build 121 sets FirstLaunch to true,
                            // clears RestoreLocationName and stores 121; a stored 121 sets
                            // FirstLaunch to false. The "0" default makes a missing value count as
                            // older.
                            if (Convert.ToInt32(choiceScreenKey.GetValue("LastBuild", "0")) < GetBuildNumber())
                            {
                                // Assume version mismatch and update the value
                                Properties.Settings.Default.FirstLaunch = true;
                                Properties.Settings.Default.RestoreLocationName = string.Empty;
                                choiceScreenKey.SetValue("LastBuild", GetBuildNumber());
                            }
                            else
                            {
                                Properties.Settings.Default.FirstLaunch = false;
                            }
                        }
                    }
                }

                // Save runs even when the webcam argument skipped the build check.
                Properties.Settings.Default.Save();

                // Restore the previous app size and location. Note that they could be negative.
                if (Properties.Settings.Default.MainWindowHeight > 0 && Properties.Settings.Default.MainWindowWidth > 0)
                {
                    // Only the size saved by OnClosing is reused; the window position is not
                    // restored here.
                    m_mainWindow.Height = Properties.Settings.Default.MainWindowHeight;
                    m_mainWindow.Width = Properties.Settings.Default.MainWindowWidth;
                }
            }
            catch { }

            // Shares the browser through the app class's static WebBrowser property before
            // navigating.
            TorralixApp.WebBrowser = WebBrowser;
            // ReadySignalHandler sends the startup state once the main page has finished
            // navigating.
            WebBrowser.NavigationCompleted += ReadySignalHandler;
            WebBrowser.Source = new Uri("https://ndilauncher.host/TORRALIX Launcher/src/index_win.html");            
        }

        /// <summary>
        /// Saves the window size and the autorun flags, then removes the window hook if the window
        /// still has a handle. Exceptions while saving are swallowed so closing goes ahead.
        /// </summary>
        private void OnClosing(object sender, EventArgs e)
        {
            // Save the main window width and height to registry
            try
            {
                Properties.Settings.Default.MainWindowHeight = m_mainWindow.Height;
                Properties.Settings.Default.MainWindowWidth = m_mainWindow.Width;
                Properties.Settings.Default.BridgeAutoRun = m_isBridgeAutoRun;
                Properties.Settings.Default.ScreenCaptureAutoRun = m_isScreenCaptureAutoRun;
                Properties.Settings.Default.WebcamAutoRun = m_isWebcamAutoRun;
                Properties.Settings.Default.StudioMonitorAutoRun = m_isStudioMonitorAutoRun;
                Properties.Settings.Default.RouterAutoRun = m_isRouterAutoRun;
                Properties.Settings.Default.Save();
            }
            catch { }

            if (new WindowInteropHelper(m_mainWindow).Handle != IntPtr.Zero)
            {
                HwndSource hwnd_source = HwndSource.FromHwnd(
                    new WindowInteropHelper(m_mainWindow).Handle);
                if (m_hwndSourceHook != null)
                    if (hwnd_source != null)
                        hwnd_source.RemoveHook(m_hwndSourceHook);
            }
        }

        // Returns the current version in the form "win5_4_3"
        private string GetCurrentVersion()
        {
            return "win" + Assembly.GetEntryAssembly().GetName().Version.ToString().Replace('.', '_');
        }

        private void ResizeWindow()
        {
            // Converts the current size from pixels to WPF units and adds 4; for example, 1500x900
            // at scalar 1.5 becomes 1004x604.
            m_mainWindow.Width /= m_dpiScalar;
            m_mainWindow.Height /= m_dpiScalar;

            // Order of UI reinitialization is not obvisous so give an arbitrary
            // buffer to allow any cut off rendering to extend into the margins.
            m_mainWindow.Width += 4;
            m_mainWindow.Height += 4;
        }

        /// <summary>
        /// The date is stored only when the Software\TORRALIX key already exists. The cached
        /// RegistrationData is cleared only then, so it stays for a later resubmit otherwise.
        /// </summary>
        private void WriteRegistrationDateToRegistry()
        {
            try
            {
                using (RegistryKey torralixSoft = Registry.CurrentUser.OpenSubKey(
                    @"Software\TORRALIX",
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (torralixSoft != null)
                    {
                        // Stores the UTC date as a long date string. The constructor parses it
                        // back with DateTime.Parse and compares it with local now.
                        torralixSoft.SetValue("RegDate", DateTime.UtcNow.Date.ToLongDateString());
                        Properties.Settings.Default.RegistrationData = null;
                        Properties.Settings.Default.Save();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends cached registration data now, schedules retries, or both. Empty data, "none" in
        /// any case and an already submitted form stop here. With useTimer, a Background-priority
        /// timer retries every 5 minutes until a send succeeds. A failed immediate send falls
        /// through to the timer setup.
        /// </summary>
        private async void RegistrationResubmit(string regData, bool submitImmediately = false, bool useTimer = false)
        {
            if (string.IsNullOrEmpty(regData) || regData.ToLower() == "none")
                return;
            if (SubmittedRegForm)
                return;

            if (submitImmediately)
            {
                try
                {
                    if (await SendPostRequest(RegFormURL, regData))
                    {
                        // On success this sets the shared flag, stops any running timer and
                        // records the date, which also clears the cached data.
                        SubmittedRegForm = true;
                        if (m_registrationResubmitTimer != null)
                            m_registrationResubmitTimer.Stop();
                        WriteRegistrationDateToRegistry();
                    }
                }
                catch { }
            }

            // The timer is created only once, and only if the immediate send did not succeed.
            if (!SubmittedRegForm && m_registrationResubmitTimer == null && useTimer)
            {
                m_registrationResubmitTimer = new DispatcherTimer(DispatcherPriority.Background);
                m_registrationResubmitTimer.Interval = TimeSpan.FromMinutes(5);
                // Each tick uses the captured regData. On success it stops both the timer that
                // fired and the stored one, then drops the reference. If another path has set
                // SubmittedRegForm, the second block tears the timer down the same way.
                m_registrationResubmitTimer.Tick += async (registrationResubmitSender, args) =>
                {
                    if (!SubmittedRegForm)
                    {
                        try
                        {
                            if (await SendPostRequest(RegFormURL, regData))
                            {
                                SubmittedRegForm = true;
                                WriteRegistrationDateToRegistry();

                                (registrationResubmitSender as DispatcherTimer).Stop();
                                if (m_registrationResubmitTimer != null && m_registrationResubmitTimer.IsEnabled)
                                    m_registrationResubmitTimer.Stop();
                                m_registrationResubmitTimer = null;
                                return;
                            }
                        }
                        catch { }
                    }

                    if (SubmittedRegForm)
                    {
                        (registrationResubmitSender as DispatcherTimer).Stop();
                        if (m_registrationResubmitTimer != null && m_registrationResubmitTimer.IsEnabled)
                            m_registrationResubmitTimer.Stop();
                        m_registrationResubmitTimer = null;
                    }

                };
                m_registrationResubmitTimer.Start();
            }
        }

        private void RegistrationEventHandler(string regData)
        {
            // Order matters here. The data is cached and saved before the main page loads and the
            // POST starts, so a failed send leaves it for CheckRegistration to resend on a later
            // start.
            if (string.IsNullOrEmpty(regData) || regData.ToLower() == "none")
                return;

            Properties.Settings.Default.RegistrationData = regData;
            Properties.Settings.Default.Save();

            LoadTheMainWebPage();

            RegistrationResubmit(regData, submitImmediately: true);
        }

        private void TORRALIXGroupNameEventHandler(string groupName)
        {
            if (string.IsNullOrEmpty(groupName))
                return;

            // Normalises the name to end with a comma, so "Studio" becomes "Studio,", then
            // rewrites the config.
            if (!groupName.EndsWith(","))
                groupName += ",";

            WriteGroupNameToConfig(groupName);
        }

        /// <summary>
        /// Splits a group string into names. An unquoted name runs to the next comma and keeps
        /// inner or trailing spaces. A quoted name runs to the closing quote and may hold commas.
        /// Commas and spaces between names are skipped. Example: Public, "My Group",Team gives
        /// Public, My Group and Team. Null or empty input gives an empty list.
        /// </summary>
        private List<string> ParseReceiveSendGroupNames(string groupNameStr)
        {
            List<string> splittedNames = new List<string>();
            if (string.IsNullOrEmpty(groupNameStr))
                return splittedNames;

            string currName = "";
            char currentBracket = '\0';

            for (int i = 0; i < groupNameStr.Length; i++)
            {
                char c = groupNameStr[i];
                // Inside a name, or right after an opening quote, every character is kept until
                // the closing delimiter; an empty pair "" adds nothing.
                if (!string.IsNullOrEmpty(currName) || currentBracket != '\0')
                {
                    if (c == currentBracket)
                    {
                        if (!string.IsNullOrEmpty(currName))
                        {
                            splittedNames.Add(currName);
                            currName = "";
                        }
                        currentBracket = '\0';
                        continue;
                    }

                    currName += c;
                    continue;
                }

                // Outside a name, a quote opens a quoted name, and any other character that is not
                // a comma or space starts a plain name that ends at a comma.
                if (c != ',' && c != ' ')
                {
                    if (c == '"')
                    {
                        currentBracket = '"';
                        continue;
                    }

                    currName += c;
                    currentBracket = ',';
                    continue;
                }
            }

            // A final name without a closing delimiter is still kept, such as "Team" with no
            // trailing comma.
            if (!string.IsNullOrEmpty(currName))
                splittedNames.Add(currName);

            return splittedNames;
        }

        private List<string> SubtractList(List<string> minuend, List<string> subtrahend)
        {
            // Keeps each minuend entry that has no exact, case-sensitive match in the subtrahend.
            // The minuend's order and duplicates are preserved.
            return minuend.Where(minuendElem => !subtrahend.Any(subtrahendElem => (subtrahendElem == minuendElem))).ToList();
        }

        /// <summary>
        /// Returns null when the file is missing, unparsable, or has no torralix.groups. The parser
        /// turns null into an empty list.
        /// </summary>
        private string ReadGroupNamesFromJSONConfig(bool sendGroup = true)
        {
            try
            {
                if (File.Exists(m_configFilePath))
                {
                    JObject receivedSendingGroups = JObject.Parse(File.ReadAllText(m_configFilePath));
                    if (receivedSendingGroups["torralix"] == null || receivedSendingGroups["torralix"]["groups"] == null)
                        return null;
                    // sendGroup selects the "send" string, otherwise "recv". A value that isn't a
                    // string makes the cast throw, and the catch returns null.
                    if (sendGroup)
                        return (string)receivedSendingGroups["torralix"]["groups"]["send"];
                    else
                        return (string)receivedSendingGroups["torralix"]["groups"]["recv"];
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Rewrites the config so send equals the new names and recv follows it. Recv becomes the
        /// old recv minus the groups dropped from send, plus the new names, with Public added when
        /// absent. Example: with send "Public,A,C,", recv "Public,C,D," and new "A,B,", the dropped
        /// groups are Public and C, the kept recv group is D, and recv becomes Public followed by
        /// D, A and B in set order.
        /// </summary>
        private void WriteGroupNameToConfig(string groupName)
        {
            bool configFileExist = File.Exists(m_configFilePath);
            try
            {
                if (!configFileExist)
                {
                    // Creates the folder and default file when missing. Failures are ignored, and
                    // the read below decides what happens next.
                    CreateConfigFileIfNeeded();
                    configFileExist = File.Exists(m_configFilePath);
                }
            }
            catch { }

            JObject receivedSendingGroups;

            try
            {
                // An unreadable or invalid file is deleted and recreated with defaults by
                // ResetConfig.
                receivedSendingGroups = JObject.Parse(File.ReadAllText(m_configFilePath));
            }
            catch
            {
                ResetConfig();
            }
            string sendGroupName = groupName;
            string recvGroupName = groupName;

            List<string> names2Set = ParseReceiveSendGroupNames(groupName);
            // The old send list is read before the file is written, so diff holds the groups being
            // removed from send.
            List<string> groupsSet = ParseReceiveSendGroupNames(ReadGroupNamesFromJSONConfig());

            List<string> diff = SubtractList(groupsSet, names2Set);

            recvGroupName = ReadGroupNamesFromJSONConfig(false);
            List<string> existRecvGroups = ParseReceiveSendGroupNames(recvGroupName);

            List<string> recvDiff = SubtractList(existRecvGroups, diff);

            // The HashSet drops duplicates, and its order decides the joined string, which uses ",
            // " as the separator.
            var result = new HashSet<string>(recvDiff);
            result.UnionWith(names2Set);
            recvGroupName = string.Join(", ", result);
            // The Public check trims spaces and commas and ignores case.
            if (!result.Any(name => ( name.Trim().Trim(',').Trim().ToLower()==("public") ) ))
                recvGroupName = "Public, " + recvGroupName;

            try
            {
                // The file is parsed again, and missing top-level or groups objects are created so
                // both strings can be set. The whole file is then written back, keeping its other
                // keys.
                configFileExist = File.Exists(m_configFilePath);
                if (configFileExist)
                {
                    receivedSendingGroups = JObject.Parse(File.ReadAllText(m_configFilePath));
                    if (receivedSendingGroups["torralix"] == null)
                        receivedSendingGroups["torralix"] = JObject.Parse("{\"groups\": {} }");
                    if (receivedSendingGroups["torralix"]["groups"] == null)
                        receivedSendingGroups["torralix"]["groups"] = JObject.Parse("{}");
                    receivedSendingGroups["torralix"]["groups"]["send"] = sendGroupName;
                    receivedSendingGroups["torralix"]["groups"]["recv"] = recvGroupName;
                    File.WriteAllText(m_configFilePath, receivedSendingGroups.ToString());
                }
            }
            catch { }

        }

        /// <summary>
        /// Opens a file under the app folder. path is joined to the folder and normalised by
        /// GetFullPath, so "docs/a.pdf" resolves inside the folder while "../x.exe" resolves
        /// outside and fails the prefix check. A missing file or a failed start does nothing.
        /// </summary>
        private void OpenLocalFile(string path)
        {
            // The file hierarchy starting from the parent should be part of the provided path variable
            string filePath;
            try
            {
                string baseDir = System.IO.Path.GetFullPath(m_currentWorkingDirectory.Replace('\\', '/') + "/");
                filePath = System.IO.Path.GetFullPath(baseDir + path);
                if (!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            catch
            {
                return;
            }
            if (!File.Exists(filePath))
                return;

            try
            {
                Process.Start(filePath);
            }
            catch { }
        }

        private void OpenLink(string url)
        {
            // Only absolute http, https or mailto URIs reach Process.Start; anything else,
            // including relative text, is ignored.
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri link)
                || (link.Scheme != Uri.UriSchemeHttp
                    && link.Scheme != Uri.UriSchemeHttps
                    && link.Scheme != Uri.UriSchemeMailto))
                return;

            try
            {
                Process.Start(link.AbsoluteUri);
            }
            catch { }
        }

        /// <summary>
        /// Returns false when TORRALIX.scr is not in the system folder or the registry write fails.
        /// Turning it off removes any screensaver value, not just this one.
        /// </summary>
        private bool SetScreenSaver(bool active)
        {
            try
            {
                // Check if the screensaver is installed
                if (!File.Exists(Environment.SystemDirectory + "\\TORRALIX.scr"))
                    return false;

                using (RegistryKey desktopReg = Registry.CurrentUser.OpenSubKey(
                    @"Control Panel\Desktop",
                    RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (desktopReg != null)
                    {
                        string currentScrnsave = desktopReg.GetValue("SCRNSAVE.EXE", null) as string;
                        if (active)
                        {
                            // Writes the system-folder path unless the current value already ends
                            // with the screensaver's file name.
                            if (string.IsNullOrEmpty(currentScrnsave) || !currentScrnsave.EndsWith("\\TORRALIX.scr"))
                                desktopReg.SetValue("SCRNSAVE.EXE", Environment.SystemDirectory + "\\TORRALIX.scr");
                        }
                        else
                        {
                            // Turning off deletes whatever screensaver value is set.
                            if (currentScrnsave != null)
                                desktopReg.DeleteValue("SCRNSAVE.EXE");
                        }
                    }
                }
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Stores the choice and tries to apply it. When turning on fails, the flag is reset and
        /// the page checkbox is cleared. When turning off fails, nothing is sent back to the page.
        /// </summary>
        private void ChangeScreenSaverHandler(bool isActive)
        {
            m_isScreenSaverActive = isActive;

            if (!SetScreenSaver(m_isScreenSaverActive))
            {
                // Something went wrong while activating the screen saver
                if (m_isScreenSaverActive)
                {
                    m_isScreenSaverActive = false;
                    // Send a response to untoggle the screen saver check box
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setScreenSaverCheckbox(false)");
                }
            }
        }

        /// <summary>
        /// Runs once per loaded page after navigation completes and pushes startup state into the
        /// page. It sends a setVarState message, the screen capture toggle, the send group name,
        /// the screensaver checkbox and the autorun checkboxes. StartExecution comes last, so the
        /// page starts with all of them set. The lock makes the check-and-set of the flag atomic.
        /// </summary>
        private void ReadySignalHandler(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Make sure the ready signal is handled only once
            lock (m_readySignalLock)
            {
                if (m_readySignalHandled)
                    return;
                m_readySignalHandled = true;

                // Check the version so that when a new program version is installed
                // launching the TORRALIX welcome page occurs only the next time the user starts it.
                string startCommand = string.Empty;
                if (!String.IsNullOrEmpty(m_App.StartWebcamCmdArg))
                {
                    // The webcam argument is serialised with JsonConvert, so quotes and
                    // backslashes in it stay valid JSON. showChoice is false in every branch.
                    startCommand = @"{
                        ""type"": ""setVarState"",
                        ""data"": {
                            ""showChoice"": false,
                            ""startWebcam"": " + JsonConvert.SerializeObject(m_App.StartWebcamCmdArg) + @",
                            ""showTORRALIXMessage"": false,
                            ""installedVersion"": """ + GetCurrentVersion() + @"""
                        }
                    }";
                }
                else if (!Properties.Settings.Default.FirstLaunch && !string.IsNullOrEmpty(Properties.Settings.Default.RestoreLocationName))
                {
                    // The saved location is sent as a JSON string literal, which is also valid
                    // JavaScript.
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setStartLocation(" + JsonConvert.SerializeObject(Properties.Settings.Default.RestoreLocationName) + ")");

                    startCommand = @"{
                        ""type"": ""setVarState"",
                        ""data"": {
                            ""showChoice"": false,
                            ""startWebcam"": null,
                            ""showTORRALIXMessage"": false,
                            ""installedVersion"": """ + GetCurrentVersion() + @"""
                        }
                    }";
                }
                else
                {
                    startCommand = @"{
                        ""type"": ""setVarState"",
                        ""data"": {
                            ""showChoice"": false,
                            ""startWebcam"": null,
                            ""showTORRALIXMessage"": false,
                            ""installedVersion"": """ + GetCurrentVersion() + @"""
                        }
                    }";
                }

                WebBrowser.CoreWebView2.PostWebMessageAsJson(startCommand);

                // bool.ToString gives "True" or "False", and lowering it makes a JSON literal.
                string toggleCommand = 
                        @"{
                            ""type"": ""setScreenCaptureToggle"",
                            ""data"": {
                                ""toggle"": " + Properties.Settings.Default.ScreenCaptureToggle.ToString().ToLower() + @"
                            }
                        }";

                WebBrowser.CoreWebView2.PostWebMessageAsJson(toggleCommand);

                bool createConfigFile = false;
                // A newly created file holds send "Public,", so reading it is skipped and the
                // default name is used.
                if (!File.Exists(m_configFilePath))
                {
                    CreateConfigFileIfNeeded();
                    createConfigFile = true;
                }
                string sendGroupNameStr = "Public";
                if (!createConfigFile)
                {
                    try
                    {
                        if (File.Exists(m_configFilePath))
                        {
                            JObject receivedSendingGroups = JObject.Parse(File.ReadAllText(m_configFilePath));
                            if (receivedSendingGroups["torralix"] != null && receivedSendingGroups["torralix"]["groups"] != null && receivedSendingGroups["torralix"]["groups"]["send"] != null)
                            {
                                string groupNameStrFromFile = receivedSendingGroups["torralix"]["groups"]["send"].ToString();
                                if (!string.IsNullOrEmpty(groupNameStrFromFile))
                                    sendGroupNameStr = groupNameStrFromFile;
                            }
                        }
                    }
                    catch { }
                }

                // Commas are trimmed before comparing, so "Public," counts as public. Any other
                // group is sent to the page without its leading and trailing commas.
                if (sendGroupNameStr.Trim(',').ToLower() != "public")
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setTORRALIXPrivacyGroupNameAndUpdateCheckmark(" + JsonConvert.SerializeObject(sendGroupNameStr.Trim(',')) + ")");

                // Get and check registry for screen saver
                try
                {
                    // Only enable if it is registered and its config is enabled
                    if (File.Exists(Environment.SystemDirectory + "\\TORRALIX.scr"))
                    {
                        // Opened read-only, because this only detects the current screensaver;
                        // SetScreenSaver does the writing.
                        using (RegistryKey desktopReg = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop",
                            RegistryKeyPermissionCheck.ReadSubTree))
                        {
                            if (desktopReg != null)
                            {
                                string currentScrnsave = desktopReg.GetValue("SCRNSAVE.EXE", "") as string;
                                if (!string.IsNullOrEmpty(currentScrnsave) && currentScrnsave.EndsWith("\\TORRALIX.scr"))
                                {
                                    m_isScreenSaverActive = true;
                                }
                            }
                        }
                    }
                }
                catch { }

                // Mark the screen checkbook true if the TORRALIX screensaver is active
                if (m_isScreenSaverActive)
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setScreenSaverCheckbox(true)");

                if (m_isBridgeAutoRun)
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setBridgeAutoRunCheckbox(true)");

                if (m_isScreenCaptureAutoRun)
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setScreenCaptureAutoRunCheckbox(true)");

                if (m_isWebcamAutoRun)
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setWebcamAutoRunCheckbox(true)");

                if (m_isStudioMonitorAutoRun)
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setStudioMonitorAutoRunCheckbox(true)");

                if (m_isRouterAutoRun)
                    WebBrowser.CoreWebView2.ExecuteScriptAsync("setRouterAutoRunCheckbox(true)");

                // Finally begin execution of the program
                WebBrowser.CoreWebView2.ExecuteScriptAsync("StartExecution()");
            }
        }

        /// <summary>
        /// Makes sure the folder and the TORRALIX subfolder exist. Writes the default file with
        /// send and recv both "Public," only when the file or the TORRALIX folder was missing, so
        /// an existing file is never overwritten.
        /// </summary>
        private void CreateConfigFileIfNeeded()
        {
            // If the root folder is missing, it is created, the subfolder check is skipped because
            // dirExist stays false, the subfolder is created and the file is written. If both
            // folders exist, the file is written only when it is missing.
            bool dirExist = Directory.Exists(m_rootConfigFolder);
            if (!dirExist)
                Directory.CreateDirectory(m_rootConfigFolder);
            if(dirExist)
                dirExist = Directory.Exists(m_rootConfigFolder + @"\TORRALIX");
            if (!dirExist)
                Directory.CreateDirectory(m_rootConfigFolder + @"\TORRALIX");

            if (!dirExist || !File.Exists(m_configFilePath))
            {
                try
                {
                    using (StreamWriter sw = File.CreateText(m_configFilePath))
                    {
                        sw.Write(@"{
  ""torralix"": {
    ""groups"": {
      ""send"": ""Public,"",
      ""recv"": ""Public,""
    }
  }
}");
                        // Flushes the text before the using block disposes the writer.
                        sw.Flush();
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Deletes and recreates the config with defaults, dropping any group names stored in it.
        /// </summary>
        private void ResetConfig()
        {
            try
            {
                if (File.Exists(m_configFilePath))
                    File.Delete(m_configFilePath);
                CreateConfigFileIfNeeded();
            }
            catch { }
        }

        /// <summary>
        /// Runs on every DOMContentLoaded. Removing before adding keeps a single HandleMessage
        /// subscription however many pages load. Clearing the ready flag lets the next main-page
        /// navigation run its setup again.
        /// </summary>
        private void WebBrowserLoadCompleted(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            WebBrowser.CoreWebView2.WebMessageReceived -= HandleMessage;
            WebBrowser.CoreWebView2.WebMessageReceived += HandleMessage;
            m_readySignalHandled = false;

            BrowserHandle = WebBrowser.Handle;

            // The browser reports its address percent-encoded, so the space in the folder name reads as %20.
            if (Uri.UnescapeDataString(WebBrowser.CoreWebView2.Source).StartsWith("https://ndilauncher.host/TORRALIX Launcher/src/index_win.html"))
            {
                // Only the main page registers this control with the app class; the registration
                // form leaves the previous value in place.
                TorralixApp.WebcamHelpControlInstance = this;
            }
        }

        /// <summary>
        /// Reads the build number from the AssemblyBuildNumber attribute on this assembly,
        /// returning 0 when the attribute is absent. LoadTheMainWebPage compares this value with
        /// the stored LastBuild.
        /// </summary>
        private static int GetBuildNumber()
        {
            int Version = 0;
            // Read the version set in assembly via pre-build script:
            object[] versionAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyBuildNumber), false);
            if (versionAttributes.Length > 0)
            {
                AssemblyBuildNumber version = versionAttributes.First() as AssemblyBuildNumber;
                if (version != null)
                {
                    Version = version.Value;
                }
            }
            return Version;
        }

    }
}
