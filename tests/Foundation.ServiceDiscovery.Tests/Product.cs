using System;
using System.Collections.Generic;
using Foundation.Common.Data;
using Foundation.Sdk;

/// <summary>
/// The product as the tests register it; a test that keeps its own registry key and service name gives its own name.
/// </summary>
public sealed class Product : IProductInstance
{
    public Product(string name = "Velbelor") => PrimaryCanonicalName = name;
    public string PrimaryCanonicalName { get; }
    public string FullImageName => "velbelor.exe";
    public string DisplayName => "Velbelor";
    public ICollection<string> AlternativeCanonicalNames { get; } = new string[0];
    public string Brand => "Velbelor";
    public Version Version => new Version(2, 3, 4, 5);
    public int Release => 5;
    public string PackageId => "2.3.4-velbelor-5";
    public IValueProvider<string> Channel { get; } = ValueProvider.Create("stable");
    public IValueProvider<string> ServiceDiscoveryChannel { get; } = ValueProvider.Create("sd-stable");
    public IValueProvider<string> Tag { get; } = ValueProvider.Create("tag");
    public IValueProvider<string> DeviceHash { get; } = ValueProvider.Create("hash-1");
}
