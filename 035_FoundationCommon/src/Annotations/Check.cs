using System;
using System.Collections.Generic;

namespace Foundation.Annotations
{
    /// <summary>
    /// Argument guards that return the checked value, so they can be used inside expressions.
    /// </summary>
    public static class Check
    {
        [NotNull]
        public static T NotNull<T>([NoEnumeration] this T value, [InvokerParameterName] string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            return value;
        }

        [NotNull]
        public static string NotEmpty(string value, [InvokerParameterName] string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            if (value.Length == 0)
            {
                throw new ArgumentException("Value cannot be empty.", name);
            }

            return value;
        }

        [NotNull]
        public static IReadOnlyCollection<T> NotEmpty<T>(IReadOnlyCollection<T> value, [InvokerParameterName] string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            if (value.Count == 0)
            {
                throw new ArgumentException("Collection cannot be empty.", name);
            }

            return value;
        }

        [NotNull]
        public static TOut OfType<TIn, TOut>(TIn value, [InvokerParameterName] string name)
            where TOut : TIn
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }

            if (!(value is TOut result))
            {
                throw new ArgumentException($"Expected a value of type {typeof(TOut)}, got {value.GetType()}.", name);
            }

            return result;
        }
    }
}
