/*
 * Declares a contract for restoring defaults, either all at once or per property, by name or by
 * descriptor.
 */
using System.ComponentModel;

namespace Components.UI.Controls
{
    public interface IRestoresDefaults
    {
        void RestoreDefaults(bool isNewViewModel = false);
        bool SetDefault(string propertyName, object newDefault);
        bool RestoreDefault(string propertyName, bool isNewViewModel = false);
        bool RestoreDefault(PropertyDescriptor normalProp, bool isNewViewModel = false);
    }
}
