/*
 * Base class for objects that report property changes to bindings. Handlers are stored in one
 * delegate field that is updated without locks. A subclass setter calls SetProperty, which stores
 * the new value, runs an optional callback and raises PropertyChanged only when the value actually
 * differs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using PropertyChangedEventHandler = System.ComponentModel.PropertyChangedEventHandler;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;
using INotifyPropertyChanged = System.ComponentModel.INotifyPropertyChanged;

namespace Calmedor.Common.GUI
{
    public abstract class NpcObject : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler m_propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // If another thread replaces the delegate between the read and the exchange,
                // CompareExchange returns a different value and the loop retries with the fresh
                // list, so no subscription is lost.
                PropertyChangedEventHandler original, comparand;
                do
                {
                    original = this.m_propertyChanged;
                    comparand = (PropertyChangedEventHandler)Delegate.Combine(original, value);
                } while (Interlocked.CompareExchange(ref this.m_propertyChanged, comparand, original) !=
                         original);
            }
            remove
            {
                // Uses the same retry loop as add. Removing a handler that was never added leaves
                // the list unchanged.
                PropertyChangedEventHandler original, comparand;
                do
                {
                    original = this.m_propertyChanged;
                    comparand = (PropertyChangedEventHandler)Delegate.Remove(original, value);
                } while (Interlocked.CompareExchange(ref this.m_propertyChanged, comparand, original) !=
                         original);
            }
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The field is read once, so a handler removed on another thread during this call
            // cannot leave a null delegate to invoke.
            this.m_propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <param name="storedValue">Will be set to <code>newValue</code> if <code>storedValue</code> differs .</param>
        protected bool SetProperty<T>(ref T storedValue, T newValue, 
            [CallerMemberName] string propertyName = "", System.Action action = null)
        {
            // For example, a stored value of 5 and a new value of 5 return false here, and no
            // event is raised.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(storedValue, newValue))
            {
                return false;
            }

            storedValue = newValue;

            // The callback runs after the field is updated but before listeners are notified, so
            // any state it derives is current when they react.
            action?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }
    }
}
