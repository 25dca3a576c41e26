using System.Windows.Controls;

namespace Components.UI.Styles
{
    /// <summary>
    /// The button that the TORRALIX windows use.
    /// </summary>
    public class OnyxButton : Button
    {
    }
}
