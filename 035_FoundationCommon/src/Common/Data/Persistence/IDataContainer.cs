namespace Foundation.Common.Data.Persistence
{
    /// <summary>
    /// Reads named values.
    /// </summary>
    public interface IDataContainerReader
    {
        /// <summary>
        /// Reads the value stored under <paramref name="key"/> as <typeparamref name="T"/>; false when
        /// it is missing or cannot be converted.
        /// </summary>
        bool TryRead<T>(string key, out T value);
    }

    /// <summary>
    /// A store of named values.
    /// </summary>
    public interface IDataContainer : IDataContainerReader
    {
        /// <summary>
        /// Stores <paramref name="value"/> under <paramref name="key"/>; false when the container
        /// cannot write.
        /// </summary>
        bool TryWrite<T>(string key, T value);

        /// <summary>
        /// The container nested under <paramref name="name"/>; it is created when missing.
        /// </summary>
        IDataContainer Open(string name);
    }
}
