using System.Windows;

namespace Components.UI.Controls.Utilities
{
    // This is used to tell an estimated value that it needs to hide itself because the actual value is known
    public interface IValueWrapper
    {
        object Value { get; set; }

        /// <summary>
        /// Both members are settable, so the actual value can be supplied after creation.
        /// </summary>
        bool HasValue { get; set; }
    }
}
