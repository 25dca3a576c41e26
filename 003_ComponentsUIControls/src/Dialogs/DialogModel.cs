using System;
using System.Windows;

namespace Framework.UI
{
    /// <summary>
    /// A model that is shown in a modal DialogWindow, whose view is the DataTemplate for the model's
    /// type. It keeps no WPF object: the window listens to CloseRequested.
    /// </summary>
    public class DialogModel
    {
        public event EventHandler CloseRequested;

        public string Title { get; protected set; }

        /// <summary>
        /// OK-only dialogs turn this off.
        /// </summary>
        public bool CanCancel { get; protected set; } = true;

        /// <summary>
        /// True after OK, false after Cancel, and null when the window was closed otherwise.
        /// </summary>
        public bool? DialogResult { get; set; }

        /// <summary>
        /// Shows the model modally over owner and returns it once the dialog is closed.
        /// </summary>
        public static DialogModel OpenDialog(DialogModel model, Window owner)
        {
            new DialogWindow(model) { Owner = owner }.ShowDialog();
            return model;
        }

        /// <summary>
        /// Closes the model's dialog, if one is open.
        /// </summary>
        public void Close()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
