namespace GarraBex
{
    internal partial class RegistryObject
    {
        /// <inheritdoc />
        public void Dispose()
        {
            _registry?.Dispose();
        }
    }
}
