using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Foundation.Common.Networking;
using Foundation.Common.Runtime;
using Foundation.Common.Vpn;
using Foundation.Firewall.Modules;
using Foundation.Firewall.Rules;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundation.Vpn.Hydra.Tests
{
    public class HydraProtocolTests : IDisposable
    {
        private const string Template = @"{
            ""modules"": {
                ""tranceport"": { ""ssl"": ""#ssl"", ""hash"": ""$device_hash"", ""auth_string"": ""$auth_string"", ""version"": ""$app_version"", ""unknown"": ""$nothing"" },
                ""viper"": { ""dns-proxy"": { ""proxy-rules"": [ { ""type"": ""proxy_peer"", ""default"": 1 } ] } }
            },
            ""sd"": { ""SNIs"": ""#SNIs"", ""extra"": ""#extra"" }
        }";

        private readonly string _directory = Path.Combine(Path.GetTempPath(), "hydra-tests-" + Guid.NewGuid().ToString("N"));

        static HydraProtocolTests()
        {
            // The adapter class keys below go to a registry of this test run, not the machine's.
            var registry = Path.Combine(Path.GetTempPath(), "hydra-tests-registry");
            if (Directory.Exists(registry))
            {
                Directory.Delete(registry, true);
            }

            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        public HydraProtocolTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            Directory.Delete(_directory, true);
        }

        private HydraComposition Composition(string template = Template) => new HydraComposition(_directory,
            HydraComposition.Section("template", template),
            HydraComposition.Section("ssl", @"{ ""alpn_on"": 1 }"),
            HydraComposition.Section("SNIs", @"{ ""default"": [ ""one.example"" ] }"));

        private static IVpnProtocol Protocol(Foundation.Composition.IServiceRegistry registry) => registry.GetAllInstances(typeof(IVpnProtocol)).Cast<IVpnProtocol>().Single();

        [Fact]
        public async Task Attempt_populates_the_engine_configuration_from_the_template_sections_and_options()
        {
            var composition = Composition();
            var protocol = Protocol(composition.Build());
            var options = new VpnOptions { VirtualLocation = new VpnLocation("de"), EnableBypassDomains = true, BypassDomains = new[] { "bank.example" } };
            var adapter = new NetworkAdapter("TAP-Windows Adapter V9", "tap0901");

            var attempt = await protocol.CreateConnectionAttemptAsync(options, new ConnectionReportProperties(), new[] { adapter });
            var configuration = ((HydraConnectionAttemptInfo) attempt).HydraConfiguration;
            var output = JObject.Parse(configuration.ToString(false));

            Assert.Equal("hydra", attempt.Protocol);
            Assert.Equal(new[] { adapter }, attempt.NetworkAdapters);
            Assert.All(composition.Source.Locations, location => Assert.Equal("de", location.Code));
            var transport = output["modules"]["tranceport"];
            Assert.Equal(1, (int) transport["ssl"]["alpn_on"]);
            Assert.Equal("device-hash", (string) transport["hash"]);
            Assert.Equal("1.2.3.4", (string) transport["version"]);
            Assert.Equal("Hydra|0.0.0.0:443|", (string) transport["auth_string"]);
            Assert.Equal(JTokenType.Null, transport["unknown"].Type);
            Assert.Equal("one.example", (string) output["sd"]["SNIs"]["default"][0]);
            Assert.Empty((JObject) output["sd"]["extra"]);
            Assert.Equal(new[] { "bypass", "proxy_peer" }, output["modules"]["viper"]["dns-proxy"]["proxy-rules"].Select(x => (string) x["type"]));
            Assert.Equal("bank.example", (string) output["modules"]["viper"]["dns-proxy"]["proxy-rules"][0]["domains"][0]);
            Assert.Equal(new[] { "template", "ssl", "SNIs" }, attempt.Configuration.Keys);
            Assert.Equal(TimeSpan.FromSeconds(2), configuration.RpcTimeout);
        }

        [Fact]
        public async Task Template_without_transport_module_fails_validation()
        {
            var protocol = Protocol(Composition(@"{ ""modules"": { } }").Build());

            var attempt = await protocol.CreateConnectionAttemptAsync(new VpnOptions { AuthorizationString = "token" }, new ConnectionReportProperties(), new NetworkAdapter[0]);

            Assert.Throws<InvalidApplicationException>(() => ((HydraConnectionAttemptInfo) attempt).HydraConfiguration.Validate());
        }

        [Fact]
        public async Task Supported_adapters_are_those_whose_driver_service_the_engine_drives()
        {
            const string classKey = @"SYSTEM\CurrentControlSet\Control\Class\{4D36E972-E325-11CE-BFC1-08002BE10318}";
            Write(classKey + @"\0000", "Ethernet Adapter", "e1000");
            Write(classKey + @"\0001", "TAP-Windows Adapter V9", "tap0901");
            Registry.LocalMachine.CreateSubKey(classKey + @"\Properties").Dispose();

            var adapters = await Protocol(Composition().Build()).GetSupportedNetworkAdaptersAsync();

            Assert.Equal(new[] { new NetworkAdapter("TAP-Windows Adapter V9", "tap0901") }, adapters);
        }

        private static void Write(string key, string description, string service)
        {
            using (var adapterKey = Registry.LocalMachine.CreateSubKey(key))
            using (var ndiKey = adapterKey.CreateSubKey("Ndi"))
            {
                adapterKey.SetValue("DriverDesc", description);
                ndiKey.SetValue("Service", service);
            }
        }

        [Fact]
        public async Task Launcher_starts_the_engine_from_the_tools_folder_with_its_ready_event()
        {
            var tools = Directory.CreateDirectory(Path.Combine(_directory, "x86")).FullName;
            var arguments = Path.Combine(_directory, "arguments.txt");
            var engine = Path.Combine(tools, "hydra.exe");
            File.WriteAllText(engine, "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\"; done > '" + arguments + "'\n");
            Process.Start("chmod", "+x " + engine).WaitForExit();
            var launcher = new DefaultHydraLauncher(new HydraExecutablePathProvider(new ToolsFolders(_directory)));

            var parameters = await launcher.Launch();
            parameters.Process.WaitForExit(10000);

            Assert.Equal(engine, parameters.Executable);
            Assert.Matches("^[0-9A-F]{16}$", parameters.ReadyEventName);
            Assert.Equal(new[] { "--rdy", parameters.ReadyEventName }, File.ReadAllLines(arguments));
            Assert.True(Directory.Exists(Path.Combine(_directory, "data", "melrador")));
        }

        [Fact]
        public void Socket_permits_reach_the_module_instance_that_the_firewall_reads()
        {
            var registry = Composition().Build();
            var module = registry.GetAllInstances(typeof(IFirewallModule)).OfType<HydraFirewallModule>().Single();
            var consumer = (IHydraConsumeFirewallRules) registry.GetInstance(typeof(IHydraConsumeFirewallRules));
            var context = new FirewallContext();
            var socket = new SocketInfo(new IPEndPoint(IPAddress.Parse("10.0.0.2"), 50000), new IPEndPoint(IPAddress.Parse("203.0.113.1"), 443), ProtocolType.Tcp);

            consumer.PermitSocket(socket);
            Assert.Empty(module.FilteringRules);

            module.Initialize(context);
            consumer.PermitSocket(socket);
            Assert.Same(module, consumer);
            var rule = Assert.Single(module.FilteringRules);
            Assert.Equal(new[] { 443 }, rule.RemotePorts);

            consumer.ForbidSocket(socket);
            Assert.Empty(module.FilteringRules);
            Assert.Equal(2, context.Updates);
        }

        [Fact]
        public void Revoking_the_adapter_and_process_permits_republishes_the_rules_without_them()
        {
            var module = Composition().Build().GetAllInstances(typeof(IFirewallModule)).OfType<HydraFirewallModule>().Single();
            module.Initialize(new FirewallContext());
            var loopback = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .First(x => x.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback);

            var adapter = module.PermitNetworkAdapter((NetworkInterfaceIndex) loopback.GetIPProperties().GetIPv4Properties().Index);
            var process = module.PermitProcess("hydra.exe");
            Assert.True(module.FilteringRules.Count > 1);

            adapter.Dispose();
            Assert.Single(module.FilteringRules);
            process.Dispose();
            Assert.Empty(module.FilteringRules);
        }

        /// <summary>
        /// Names a storage folder that does not exist yet, so the path provider creates it
        /// (re-applying access rights to an existing folder is Windows-only).
        /// </summary>
        private sealed class ToolsFolders : IExtProcConfiguration
        {
            private readonly string _directory;

            public ToolsFolders(string directory)
            {
                _directory = directory;
            }

            public string Tools32Directory => Path.Combine(_directory, "x86");

            public string Tools64Directory => Path.Combine(_directory, "x64");

            public string GetOrCreateIsolatedStorageDirectory(string key) => Path.Combine(_directory, "data", key);
        }

        private sealed class FirewallContext : IFirewallModuleContext
        {
            public int Updates { get; private set; }

            public FilteringRuleBuilder CreateFilteringRule(string name) => new FilteringRuleBuilder(name);

            public BindingRuleBuilder CreateBindingRule() => throw new NotSupportedException();

            public void UpdateRules() => Updates++;
        }
    }
}
