using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Networking.Web;
using Xunit;

namespace Foundation.Networking.Tests
{
    public class IPInformationServiceTests
    {
        [Fact]
        public async Task The_lookup_reads_the_public_address_details_from_the_quirk_endpoint()
        {
            using (var listener = new HttpListener())
            using (var registry = Compositor.Create("root").AddModule(new NetworkingModule()).Build())
            {
                listener.Prefixes.Add("http://127.0.0.1:47331/json/");
                listener.Start();
                var served = Task.Run(async () =>
                {
                    var context = await listener.GetContextAsync();
                    var body = Encoding.UTF8.GetBytes("{\"query\":\"198.51.100.7\",\"isp\":\"Example Net\",\"countryCode\":\"DE\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return context.Request.Url.AbsolutePath;
                });

                var information = await registry.GetInstance<IIPInformationService>().GetIPInformationAsync(CancellationToken.None);

                Assert.Equal("/json/", await served);
                Assert.Equal(IPAddress.Parse("198.51.100.7"), information.Address);
                Assert.Equal("Example Net", information.InternetServiceProvider);
                Assert.Equal("DE", information.CountryCode);
            }
        }
    }
}
