// Stand-in for Blend's IAttachedObject: an object attached to one DependencyObject at a time.
namespace System.Windows.Interactivity
{
    public interface IAttachedObject
    {
        DependencyObject AssociatedObject { get; }

        void Attach(DependencyObject dependencyObject);

        void Detach();
    }
}
