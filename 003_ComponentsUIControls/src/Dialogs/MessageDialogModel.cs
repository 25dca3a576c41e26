using Framework.UI;

namespace Components.UI.WindowedControls
{
    /// <summary>
    /// A message with an OK button.
    /// </summary>
    public class MessageDialogModel : DialogModel
    {
        public MessageDialogModel(string title, string message)
        {
            Title = title;
            Message = message;
            CanCancel = false;
        }

        public string Message { get; }
    }

    /// <summary>
    /// A warning with an OK button.
    /// </summary>
    public class DisplayWarningDialogNoCancel : MessageDialogModel
    {
        public DisplayWarningDialogNoCancel(string title, string message)
            : base(title, message)
        {
        }
    }

    /// <summary>
    /// A message with OK and Cancel. The message comes first.
    /// </summary>
    public class OkCancelDialog : MessageDialogModel
    {
        public OkCancelDialog(string message, string title)
            : base(title, message)
        {
            CanCancel = true;
        }
    }
}
