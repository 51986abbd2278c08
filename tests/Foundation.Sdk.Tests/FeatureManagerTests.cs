using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Composition;
using Foundation.Sdk.Features;
using Foundation.Sdk.Features.Toggling;
using Xunit;
using static Foundation.Sdk.Features.Fluent.ConditionFactory;
using FeatureToggle = Foundation.Sdk.Features.Fluent.FeatureToggle;

public class FeatureManagerTests
{
    [Fact]
    public void AnswersFromTogglesAndRaisesFeatureChangedWhenAWatchedConditionChanges()
    {
        var product = new FeatureSystem.ProductInstance();
        var watched = new FeatureSystem.SwitchCondition();
        var registry = FeatureSystem.Compose(product,
            FeatureToggle.Enable("Switched").When(new Foundation.Sdk.Features.Fluent.FeatureAvailability(watched)),
            FeatureToggle.Enable("Derived").When(FeatureAvailable("Switched") & Always()),
            FeatureToggle.Enable("Grandchild").When(FeatureAvailable("Derived")),
            FeatureToggle.Enable("Beta").When(ChannelIs("beta") & !BrandIs("other")));
        var manager = registry.GetInstance<IFeatureManager>();
        var changes = new List<string>();
        manager.FeatureChanged += (sender, e) => changes.Add($"{e.FeatureKey}={e.IsFeatureEnabled}");

        Assert.False(manager.IsFeatureEnabled("Switched"));
        Assert.False(manager.IsFeatureEnabled("Derived"));
        Assert.True(manager.IsFeatureEnabled("Beta"));
        Assert.False(manager.IsFeatureEnabled("Unknown"));

        ((Valuable<string>)product.Channel).Value = "stable";
        Assert.False(manager.IsFeatureEnabled("Beta"));

        var resolver = registry.GetInstance<FeatureSystem.SwitchResolver>();
        watched.IsOn = true;
        resolver.RaiseConditionsChanged();
        Assert.Equal(new[] { "Grandchild=True", "Derived=True", "Switched=True" }, changes);
        Assert.True(manager.IsFeatureEnabled("Derived"));

        resolver.RaiseConditionsChanged();
        Assert.Equal(3, changes.Count);

        watched.IsOn = false;
        resolver.RaiseConditionsChanged();
        Assert.Equal(new[] { "Grandchild=False", "Derived=False", "Switched=False" }, changes.Skip(3));

        registry.Dispose();
        watched.IsOn = true;
        resolver.RaiseConditionsChanged();
        Assert.Equal(6, changes.Count);
    }

    private sealed class UnhandledCondition : IFeatureCondition
    {
    }

    public static IEnumerable<object[]> Rules()
    {
        yield return new object[] { "or", Never() | Always(), true };
        yield return new object[] { "inherits an unknown toggle", FeatureAvailable("unknown"), false };
        yield return new object[] { "brand", BrandIs("acme"), true };
        yield return new object[] { "no resolver", new Foundation.Sdk.Features.Fluent.FeatureAvailability(new UnhandledCondition()), false };
    }

    [Theory]
    [MemberData(nameof(Rules))]
    public void ConditionRules(string name, Foundation.Sdk.Features.Fluent.FeatureAvailability availability, bool expected)
    {
        var registry = FeatureSystem.Compose(FeatureToggle.Enable(name).When(availability));

        Assert.Equal(expected, registry.GetInstance<IFeatureManager>().IsFeatureEnabled(name));
    }

    [Fact]
    public void QuirkConditionsReadTheQuirksFile()
    {
        var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quirks.json");
        File.WriteAllText(path, "{ \"top\": true, \"debug\": { \"on\": true } }");
        try
        {
            var manager = FeatureSystem.Compose(
                FeatureToggle.Enable("top").When(QuirkIsTrue("top")),
                FeatureToggle.Enable("on").When(QuirkIsTrue("debug", "on")),
                FeatureToggle.Enable("missing").When(QuirkIsTrue("debug", "missing"))).GetInstance<IFeatureManager>();

            Assert.True(manager.IsFeatureEnabled("top"));
            Assert.True(manager.IsFeatureEnabled("on"));
            Assert.False(manager.IsFeatureEnabled("missing"));
        }
        finally
        {
            File.Delete(path);
        }
    }

    // Toggle lists: "A" is always on, "A>B" inherits B.
    [Theory]
    [InlineData("A;A", "Duplicated feature `A`")]
    [InlineData("A>B;B>A", "Feature `A` depends on itself\r\nFeature `B` depends on itself")]
    [InlineData("A>B;B>C;C>A", "Feature `A` depends on itself\r\nFeature `B` depends on itself\r\nFeature `C` depends on itself")]
    [InlineData("A>B;B>A;A>B", "Feature `A` depends on itself\r\nFeature `B` depends on itself\r\n\r\nDuplicated feature `A`")]
    public void CatalogValidationRejectsDuplicateAndRecursiveToggles(string toggles, string expected)
    {
        var list = toggles.Split(';').Select(t => t.Split('>')).Select(t => t.Length == 1
            ? FeatureToggle.Enable(t[0]).When(Always())
            : FeatureToggle.Enable(t[0]).When(FeatureAvailable(t[1]))).ToArray();

        var exception = Assert.Throws<InvalidOperationException>(() => FeatureSystem.Compose(list));

        Assert.Equal(expected.Replace("\r\n", Environment.NewLine), exception.Message.TrimEnd());
    }
}
