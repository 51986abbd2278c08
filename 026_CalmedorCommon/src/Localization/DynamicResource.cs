/*
 * Looks up string resources in the running WPF application by key, through an indexer, and raises
 * change notifications for bindings.
 */
using System.ComponentModel;
using System.Windows;
using Licensing;

namespace Calmedor.Common.Localization
{
  public class DynamicResource : INotifyPropertyChanged
  {
    public string this[string key] => LookupResource(key);

    internal string GetResourceValue(ResourceName resourceName)
    {
      return LookupResource(resourceName.Name);
    }

    private static string LookupResource(string key)
    {
      if (Application.Current == null)
        return null;

      // The key gets a prefix string from SecureLoader before the lookup. The cast throws if the
      // stored resource is not a string.
      return (string)Application.Current.Resources[SecureLoader.DecryptStringAt(1998) + key];
    }

    public event PropertyChangedEventHandler PropertyChanged;

    internal void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
