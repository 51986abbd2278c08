/*
 * Supplies a certificate hash string through Value, which is never null.
 */
using JetBrains.Annotations;

namespace Foundation.Update.Validation
{
    internal interface ICertificateHashProvider
    {
        [NotNull]
        string Value { get; }
    }
}
