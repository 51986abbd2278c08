// Stand-in for Blend's Behavior and Behavior<T>: code attached to an element; OnAttached runs
// when it is attached, OnDetaching before it is detached.
namespace System.Windows.Interactivity
{
    public abstract class Behavior : AttachedObject
    {
        internal Behavior(Type associatedType)
            : base(associatedType)
        {
        }
    }

    public abstract class Behavior<T> : Behavior
        where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
