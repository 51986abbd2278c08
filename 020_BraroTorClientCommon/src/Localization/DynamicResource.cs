using System.ComponentModel;
using System.Windows;

namespace BraroTor.Localization
{
    /// <summary>
    /// The texts of the current language by key. "{AppName}" in a text is replaced by the provider
    /// name the provider sets in AppNameToReplace.
    /// </summary>
    public class DynamicResource : INotifyPropertyChanged
    {
        private const string AppNamePlaceholder = "{AppName}";

        public string AppNameToReplace { get; set; }

        public string ERROR_Connecting_API_FlushARP
        {
            get { return this["ERROR_Connecting_API_FlushARP"]; }
        }

        /// <summary>
        /// A missing key gives null.
        /// </summary>
        public string this[string resourceName]
        {
            get
            {
                var text = (string)Application.Current.Resources["Lang." + resourceName];
                if (text != null && AppNameToReplace != null)
                    text = text.Replace(AppNamePlaceholder, AppNameToReplace);
                return text;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
