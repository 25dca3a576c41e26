using NewTek;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Components.UI.Controls.TorralixSourceControl
{
    /// <summary>
    /// A bindable wrapper for one TORRALIX source. Path is its slash-separated group, ShortName is shown
    /// in the menu, and FullName identifies it when matching and in ToString.
    /// </summary>
    public sealed class SourceItem : INotifyPropertyChanged
    {
        private string m_path;

        // source structure.  contains a name and url entry.
        NDIlib.source_t m_source;

        private string m_shortName;
        private string m_fullName;

        public event PropertyChangedEventHandler PropertyChanged;

        public String Path
        {
            get { return m_path; }
            set { SetAndRaiseIfChanged(ref m_path, value); }
        }

        public NDIlib.source_t Source
        {
            get { return m_source; }
            set { SetAndRaiseIfChanged(ref m_source, value); }
        }

        public String ShortName
        {
            get { return m_shortName; }
            set { SetAndRaiseIfChanged(ref m_shortName, value); }
        }

        public String FullName
        {
            get { return m_fullName; }
            set { SetAndRaiseIfChanged(ref m_fullName, value); }
        }

        /// <summary>
        /// A null old value is always replaced and raises the event, even when the new value is
        /// also null. A non-null old value is kept when it equals the new one, or when no property
        /// name is given.
        /// </summary>
        private void SetAndRaiseIfChanged<T>(ref T backingValue, T value, [CallerMemberName] string propertyName = null)
        {
            if (backingValue != null)
            {
                if (backingValue.Equals(value))
                    return;
                else if (string.IsNullOrEmpty(propertyName))
                    return;
            }

            backingValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Supplies the root header text when this source is selected.
        /// </summary>
        public override string ToString()
        {
            return FullName;
        }
    }
}
