// Stand-in for PostSharp.Patterns.Xaml: marker attributes only; JaldaLin registers its dependency properties itself.
using System;

namespace PostSharp.Patterns.Xaml
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DependencyObjectAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DependencyPropertyAttribute : Attribute
    {
    }
}
