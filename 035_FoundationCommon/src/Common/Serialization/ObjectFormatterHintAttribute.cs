using System;

namespace Foundation.Common.Serialization
{
    public enum MarkupCompression
    {
        None
    }

    /// <summary>
    /// Tells how instances of the type are meant to be stored: the markup, its compression, and
    /// whether the stored form is to be kept protected.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false)]
    public sealed class ObjectFormatterHintAttribute : Attribute
    {
        public ObjectFormatterHintAttribute(MarkupType markupType)
        {
            MarkupType = markupType;
        }

        public MarkupType MarkupType { get; }

        public MarkupCompression Compression { get; set; }

        public bool Secure { get; set; }
    }
}
