/*
 * Exposes localized UI text as bindable properties: each getter passes its own accessor name to
 * GetString, which removes the accessor prefix and reads the matching "Lang."-prefixed entry from
 * the application's resources. Raising PropertyChanged lets bindings read the values again.
 */
using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace GardeRo.Localization
{
    public class DynamicResource : INotifyPropertyChanged
    {
        public string UI_StatusForm_Settings
        {
            get { return GetString(MethodInfo.GetCurrentMethod().Name); }
        }

        public string UI_settingsForm_Version
        {
            get { return GetString(MethodInfo.GetCurrentMethod().Name); }
        }

        public string UI_Tray_Connect
        {
            get { return GetString(MethodInfo.GetCurrentMethod().Name); }
        }

        public string UI_Tray_Disconnect
        {
            get
            {
                string resource = GetString(MethodInfo.GetCurrentMethod().Name);
                return resource;
            }
        }

        public string UI_Tray_Show
        {
            get { return GetString(MethodInfo.GetCurrentMethod().Name); }
        }

        public string UI_Tray_Settings
        {
            get { return GetString(MethodInfo.GetCurrentMethod().Name); }
        }

        public string UI_Tray_Exit
        {
            get { return GetString(MethodInfo.GetCurrentMethod().Name); }
        }

        private string GetString(string methodName)
        {
            // Property getters are named like "get_UI_Tray_Exit", so removing the first four
            // characters leaves the property name "UI_Tray_Exit".
            string requiredMethodValue = methodName.Remove(0, 4);
            return this[requiredMethodValue];
        }

        public string ERROR_Connecting_API_FlushARP
        {
            get { return GetString(MethodInfo.GetCurrentMethod().Name); }
        }

        public string this[string resourceName]
        {
            // The lookup runs on every read, so the text follows whatever resources are loaded at
            // that moment; an entry that is not a string makes the cast throw.
            get { return (string) Application.Current.Resources["Lang." + resourceName]; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
