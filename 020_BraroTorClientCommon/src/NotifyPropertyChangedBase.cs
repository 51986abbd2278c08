/*
 * Base for objects that notify listeners, by property name, that a property changed.
 */
using System;
using System.ComponentModel;

namespace BraroTor.Client.Common
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            // The local copy stops a concurrent unsubscribe from nulling the handler between the
            // check and the call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
