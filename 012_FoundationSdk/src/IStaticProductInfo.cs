namespace Foundation.Sdk
{
    /// <summary>
    /// `<see cref="IStaticProductInfo"/>` interface provides basic information about product and
    /// split most static CanonicalName from configurable Brand used in UI.
    /// CanonicalName is especially used for UI localization and Brand for branding images. Branding
    /// respects Channel. Use `<see cref="IProductInstance"/>` interface for full info.
    /// </summary>
    public interface IStaticProductInfo
    {
        /// <summary>
        /// Canonical name of the product.
        /// </summary>
        string PrimaryCanonicalName
        {
            // Differs from IProductInstance.Brand: this name stays fixed, while brand is
            // configurable.
            get;
        }
    }
}
