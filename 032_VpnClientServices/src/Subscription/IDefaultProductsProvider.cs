/*
 * Supplies a read-only collection of default ProductInfo entries.
 */
using System.Collections.Generic;

namespace Vpn.Client.Services.Subscription
{
    public interface IDefaultProductsProvider
    {
        IReadOnlyCollection<ProductInfo> GetDefaultProducts();
    }
}
