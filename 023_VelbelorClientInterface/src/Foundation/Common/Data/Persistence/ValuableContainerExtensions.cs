using System;

namespace Foundation.Common.Data.Persistence
{
    internal static class ValuableContainerExtensions
    {
        /// <summary>
        /// A valuable kept under <paramref name="key"/>: it starts with the stored value, or
        /// <paramref name="defaultValue"/> when none is stored, and each change is stored.
        /// </summary>
        public static Valuable<T> CreateValuable<T>(this IDataContainer container, string key, T defaultValue)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            var valuable = Valuable.Create(container.TryRead(key, out T stored) ? stored : defaultValue);
            valuable.ValueChanged += (sender, args) => container.TryWrite(key, args.Value);
            return valuable;
        }
    }
}
