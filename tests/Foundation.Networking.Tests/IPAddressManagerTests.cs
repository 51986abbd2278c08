using System.Collections.Generic;
using System.Net;
using Xunit;

namespace Foundation.Networking.Tests
{
    public class IPAddressManagerTests
    {
        [Fact]
        public void Widens_the_prefix_until_a_free_address_that_is_not_the_gateway_is_found()
        {
            // In 10.0.0.0/30 the host .1 is taken and .2 is the gateway, so /29 is used.
            var taken = new HashSet<IPAddress> { IPAddress.Parse("10.0.0.1") };

            var found = IPAddressManager.TryGetFirstAvailableLocalAddress(IPAddress.Parse("10.0.0.0"), 30, taken, out var result);

            Assert.True(found);
            Assert.Equal(IPAddress.Parse("10.0.0.2"), result.localAddress);
            Assert.Equal(IPAddress.Parse("10.0.0.6"), result.gateway);
            Assert.Equal(IPAddress.Parse("255.255.255.248"), result.netMask);
        }

        [Fact]
        public void A_mask_that_is_not_a_prefix_gives_false()
        {
            var found = IPAddressManager.TryGetFirstAvailableLocalAddress(IPAddress.Parse("10.0.0.0"), IPAddress.Parse("255.0.255.0"),
                new HashSet<IPAddress>(), out var result);

            Assert.False(found);
            Assert.Null(result.localAddress);
        }
    }
}
