using System;

namespace Foundation.Common.Data.Declarative
{
    /// <summary>
    /// The name under which the property is written.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyMetadataAttribute : Attribute
    {
        public PropertyMetadataAttribute(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }
    }
}
