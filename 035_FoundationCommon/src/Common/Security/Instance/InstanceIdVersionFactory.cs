using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;

namespace Foundation.Common.Security.Instance
{
    /// <summary>
    /// The version of the hash algorithm that the instance (device) id was made with, as recorded in
    /// a data container.
    /// </summary>
    public static class InstanceIdVersionFactory
    {
        /// <summary>
        /// The key under which the version is recorded.
        /// </summary>
        public const string VersionKey = "InstanceIdVersion";

        /// <summary>
        /// Reads the recorded version on each access; 0 when none is recorded.
        /// </summary>
        public static IValueProvider<byte> CreateVersionProvider([NotNull] IDataContainer dataContainer)
        {
            Check.NotNull(dataContainer, nameof(dataContainer));

            return new VersionProvider(dataContainer);
        }

        private sealed class VersionProvider : IValueProvider<byte>
        {
            private readonly IDataContainer _dataContainer;

            public VersionProvider(IDataContainer dataContainer)
            {
                _dataContainer = dataContainer;
            }

            public byte Value => _dataContainer.TryRead(VersionKey, out byte version) ? version : (byte)0;
        }
    }
}
