// Stand-in for Blend's AttachableCollection: a collection attached to an element whose items are
// attached to that element as they are added and detached as they are removed.
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.Windows.Interactivity
{
    public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
        where T : DependencyObject, IAttachedObject
    {
        private readonly List<T> _snapshot = new List<T>();
        private DependencyObject _associatedObject;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        protected DependencyObject AssociatedObject
        {
            get
            {
                ReadPreamble();
                return _associatedObject;
            }
        }

        DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
            {
                return;
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException("A collection can be attached to one object only.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();

            foreach (var item in this)
            {
                item.Attach(dependencyObject);
            }
        }

        public void Detach()
        {
            foreach (var item in this)
            {
                item.Detach();
            }

            WritePreamble();
            _associatedObject = null;
            WritePostscript();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    if (e.OldItems != null)
                    {
                        foreach (T item in e.OldItems)
                        {
                            ItemRemoved(item);
                        }
                    }

                    if (e.NewItems != null)
                    {
                        foreach (T item in e.NewItems)
                        {
                            ItemAdded(item);
                        }
                    }

                    break;

                case NotifyCollectionChangedAction.Reset:
                    foreach (var item in _snapshot.ToArray())
                    {
                        ItemRemoved(item);
                    }

                    foreach (var item in this)
                    {
                        ItemAdded(item);
                    }

                    break;
            }
        }

        private void ItemAdded(T item)
        {
            if (_snapshot.Contains(item))
            {
                throw new InvalidOperationException("The same object cannot be added to the collection twice.");
            }

            _snapshot.Add(item);
            if (AssociatedObject != null)
            {
                item.Attach(AssociatedObject);
            }
        }

        private void ItemRemoved(T item)
        {
            _snapshot.Remove(item);
            if (item.AssociatedObject != null)
            {
                item.Detach();
            }
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        internal BehaviorCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }
    }

    public sealed class TriggerCollection : AttachableCollection<TriggerBase>
    {
        internal TriggerCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }
    }

    public class TriggerActionCollection : AttachableCollection<TriggerAction>
    {
        internal TriggerActionCollection()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }
}
