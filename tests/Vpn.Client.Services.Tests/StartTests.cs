using System;
using System.Linq;
using Xunit;

namespace Vpn.Client.Services.Tests
{
    public class StartTests
    {
        [Fact]
        public void Loading_the_module_starts_the_start_up_services()
        {
            using (var host = new ServicesHost())
            {
                // User IP information, settings synchronization, global properties.
                Assert.True(ServicesHost.Eventually(() => host.IPInformation.Queries > 0));
                Assert.Single(host.Vpn.Settings);
                Assert.Equal("free", host.GlobalProperties.GetGlobalProperty("user_type"));
            }
        }
    }
}
