using System;
using System.ComponentModel;
using System.Linq.Expressions;
using JaldaLin.Common.Data.Extensions;

namespace JaldaLin.OnionFruit.Windows.Components.Interface
{
    /// <summary>
    /// Change notification for the windows' binding properties, and the bind(…).To(…) helper
    /// </summary>
    public abstract partial class OnionFruitWindow : INotifyPropertyChanged
    {
        /// <summary>
        /// Forwards reports the target as changed when the source changes; Backwards writes the source's value into the target
        /// </summary>
        public enum BindingDirection
        {
            Forwards,
            Backwards
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts a binding from <paramref name="source"/>; finish it with To(…)
        /// </summary>
        protected PropertyBinding<T> bind<T>(Expression<Func<T>> source, BindingDirection direction = BindingDirection.Forwards)
        {
            return new PropertyBinding<T>(source, direction == BindingDirection.Backwards, OnPropertyChanged);
        }
    }
}
