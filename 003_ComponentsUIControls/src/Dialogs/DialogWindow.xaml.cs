using System;
using System.Windows;

namespace Framework.UI
{
    /// <summary>
    /// The window that DialogModel.OpenDialog shows: the model's view with OK and, unless the model
    /// is OK-only, Cancel.
    /// </summary>
    public partial class DialogWindow : Window
    {
        private readonly DialogModel m_model;

        public DialogWindow(DialogModel model)
        {
            InitializeComponent();

            m_model = model;
            DataContext = model;
            model.CloseRequested += OnCloseRequested;
            Closed += (sender, args) => model.CloseRequested -= OnCloseRequested;
        }

        private void OnCloseRequested(object sender, EventArgs e)
        {
            Close();
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            m_model.DialogResult = true;
            Close();
        }

        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            m_model.DialogResult = false;
            Close();
        }
    }
}
