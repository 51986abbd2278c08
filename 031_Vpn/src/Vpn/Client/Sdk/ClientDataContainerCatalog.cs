/*
 * Opens two registry-backed data containers for the product, both named after its primary
 * canonical name: one under the current-user Software key and one under the local-machine Software
 * key. Both are opened in the constructor and kept for the catalog's lifetime. Dispose disposes
 * both, the user container first.
 */
using System.Globalization;
using Foundation.Annotations;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Sdk;

namespace Vpn.Client.Sdk;

internal sealed class ClientDataContainerCatalog : IDataContainerCatalog
{
    private readonly IRegistryDataContainer _userDataContainer;
    private readonly IRegistryDataContainer _systemDataContainer;

    public ClientDataContainerCatalog([NotNull] IRegistryDataContainerFactory registryDataContainerFactory, 
        [NotNull] IStaticProductInfo productInfo)
    {
        Check.NotNull(registryDataContainerFactory, nameof(registryDataContainerFactory));
        Check.NotNull(productInfo, nameof(productInfo));

        _userDataContainer = CreateUserDataContainer(registryDataContainerFactory, productInfo);
        _systemDataContainer = CreateSystemDataContainer(registryDataContainerFactory, productInfo);
    }

    public Foundation.Common.Data.Persistence.IDataContainer UserDataContainer => _userDataContainer;

    public Foundation.Common.Data.Persistence.IDataContainer SystemDataContainer => _systemDataContainer;

    public void Dispose()
    {
        _userDataContainer.Dispose();
        _systemDataContainer.Dispose();
    }

    private static IRegistryDataContainer CreateUserDataContainer(IRegistryDataContainerFactory registryDataContainerFactory,
        IStaticProductInfo productInfo)
    {
        // With a canonical name of "Example" this yields "HKCU:Software\Example"; the invariant
        // culture keeps the formatting independent of the user's locale.
        var name = string.Format(CultureInfo.InvariantCulture, "HKCU:Software\\{0}", productInfo.PrimaryCanonicalName);

        return registryDataContainerFactory.Open(name);
    }

    private static IRegistryDataContainer CreateSystemDataContainer(IRegistryDataContainerFactory registryDataContainerFactory,
        IStaticProductInfo productInfo)
    {
        var name = string.Format(CultureInfo.InvariantCulture, "HKLM32:Software\\{0}", productInfo.PrimaryCanonicalName);

        // Unlike the user container, the system container is opened through SafeOpen with a true
        // flag rather than through Open.
        return registryDataContainerFactory.SafeOpen(name, true);
    }
}
