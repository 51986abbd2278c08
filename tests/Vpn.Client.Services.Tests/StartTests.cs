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
                // Install tracking, user IP information, settings synchronization, global properties.
                Assert.True(host.Tracker.Calls.TryTake(out var install, TimeSpan.FromSeconds(5)));
                Assert.Contains("\"kochava_app_id\":\"app-1\"", install);
                Assert.Contains("\"custom\":\"hash-1\"", install);
                Assert.True(ServicesHost.Eventually(() => host.IPInformation.Queries > 0));
                Assert.Single(host.Vpn.Settings);
                Assert.Equal("free", host.GlobalProperties.GetGlobalProperty("user_type"));
            }
        }

        [Fact]
        public void The_install_is_reported_only_once()
        {
            using (var first = new ServicesHost())
            {
                Assert.True(first.Tracker.Calls.TryTake(out _, TimeSpan.FromSeconds(5)));
                Assert.True(ServicesHost.Eventually(() => first.Data.TryRead("KochavaTrack", out bool tracked) && tracked));

                using (var second = new ServicesHost(first.Data))
                {
                    Assert.False(second.Tracker.Calls.TryTake(out _, TimeSpan.FromSeconds(1)));
                }
            }
        }
    }
}
