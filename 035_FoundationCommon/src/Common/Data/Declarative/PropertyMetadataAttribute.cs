using System;
using Foundation.Annotations;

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
            Name = Check.NotNull(name, nameof(name));
        }

        public string Name { get; }
    }
}
