using System.Windows;

namespace Application_Network_WebCamHelp
{
    /// <summary>
    /// The launcher's window, filled by the WebcamHelpControl.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
