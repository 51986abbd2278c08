using System;

namespace Foundation.Common.Data.Coding
{
    public enum UnixTimeKind
    {
        Seconds,
        Milliseconds
    }

    /// <summary>
    /// The property's time is written as Unix time of the given kind.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ToUnixTimeAttribute : Attribute
    {
        public UnixTimeKind Kind { get; set; }
    }

    /// <summary>
    /// The property's value is written as its string form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ToStringAttribute : Attribute
    {
    }
}
