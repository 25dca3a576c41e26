using Components.UI.Controls.Extensions;
using Components.UI.Controls.TorralixSourceControl;
using System.Windows;

namespace Components.UI.Controls.Example
{
    /// <summary>
    /// Shows a SourceCombo's choice, and a control's EditModeChanged as the check box toggles edit mode.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            SourceCombo.SelectedItemChangedEvent += (sender, item) =>
                SelectedSourceText.Text = "Selected: " + (item ?? SourceCombo._DEFAULT);

            EditableTextBox.AddHandler(EditModeExtensions.EditModeChangedEvent, new RoutedEventHandler((sender, e) =>
                EditModeText.Text = "EditModeChanged: edit mode is " + (EditModeExtensions.GetEditModeEnabled(EditableTextBox) ? "on" : "off")));
        }

        private void OnEditModeToggled(object sender, RoutedEventArgs e)
        {
            EditModeExtensions.SetEditModeEnabled(EditableTextBox, EditModeCheckBox.IsChecked == true);
        }
    }
}
