using System;
using Foundation.Annotations;

namespace Foundation.Tracking.Declarative
{
    /// <summary>
    /// Names the analytics custom dimension that an event property is reported under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class CustomDimensionAttribute : Attribute
    {
        public CustomDimensionAttribute(string key)
            : this(key, false)
        {
        }

        /// <param name="key">The dimension key the backend receives.</param>
        /// <param name="flag">Set on the dimensions the event declarations mark with true; nothing in the
        /// parts reads it.</param>
        public CustomDimensionAttribute(string key, bool flag)
        {
            Key = Check.NotNull(key, nameof(key));
            Flag = flag;
        }

        public string Key { get; }

        public bool Flag { get; }
    }
}
