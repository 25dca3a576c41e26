/*
 * Menu entry used by SourceCombo, built from a SourceItem, any object or a plain header.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Components.UI.Controls.TorralixSourceControl
{
    public sealed class SourceItemControl : MenuItem
    {
        public object Value { get; set; }

        public SourceItemControl(SourceItem value)
        {
            Value = value;

            // Bound rather than copied, so a later ShortName change on the SourceItem updates the
            // header.
            Binding bind = new Binding("ShortName") { Source = Value };
            this.SetBinding(HeaderProperty, bind);

            Style menuStyle = this.FindResource("MenuComboBox_MenuItem_Style") as Style;
            this.Style = menuStyle;
        }

        public SourceItemControl(object value)
        {
            Value = value;

            // Header is taken once from ToString, so value must not be null, and later changes are
            // not shown.
            Header = value.ToString();

            Style menuStyle = this.FindResource("MenuComboBox_MenuItem_Style") as Style;
            this.Style = menuStyle;
        }

        public SourceItemControl(string header)
        {
            // Value stays null here.
            Header = header;

            Style menuStyle = this.FindResource("MenuComboBox_MenuItem_Style") as Style;
            this.Style = menuStyle;
        }
    }
}
