using System.Windows.Controls;

namespace Components.UI.Styles
{
    /// <summary>
    /// The expander that groups the TORRALIX windows' settings.
    /// </summary>
    public class AdvancedExpander : Expander
    {
    }
}
