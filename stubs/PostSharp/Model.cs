// Stand-in for PostSharp.Patterns.Model: marker attributes only; JaldaLin's change notification is woven by PropertyChanged.Fody.
using System;

namespace PostSharp.Patterns.Model
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class NotifyPropertyChangedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Event)]
    public sealed class WeakEventAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class SafeForDependencyAnalysisAttribute : Attribute
    {
    }
}
