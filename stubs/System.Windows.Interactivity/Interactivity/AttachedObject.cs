// Stand-in for the attach/detach part Blend's Behavior, TriggerBase and TriggerAction have in common:
// an object attached to one element of a given type at a time.
using System.Windows.Media.Animation;

namespace System.Windows.Interactivity
{
    public abstract class AttachedObject : Animatable, IAttachedObject
    {
        private readonly Type _associatedType;
        private DependencyObject _associatedObject;

        internal AttachedObject(Type associatedType)
        {
            _associatedType = associatedType;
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

        /// <summary>
        /// Attached and detached together with this object (a trigger's actions); none by default.
        /// </summary>
        internal virtual IAttachedObject Parts => null;

        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
            {
                return;
            }

            if (AssociatedObject != null)
            {
                throw new InvalidOperationException($"{GetType().Name} can be attached to one object only.");
            }

            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException($"{GetType().Name} cannot be attached to a {dependencyObject.GetType().Name}.");
            }

            WritePreamble();
            _associatedObject = dependencyObject;
            WritePostscript();

            Parts?.Attach(dependencyObject);
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();

            WritePreamble();
            _associatedObject = null;
            WritePostscript();

            Parts?.Detach();
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }
}
