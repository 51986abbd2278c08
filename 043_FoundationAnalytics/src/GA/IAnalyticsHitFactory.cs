using Foundation.Analytics.GA.Builder;
using Foundation.Annotations;
using Foundation.Sdk;

namespace Foundation.Analytics.GA
{
    public interface IAnalyticsHitFactory
    {
        ScreenViewHitBuilder ScreenView(string screenName);
    }

    /// <summary>
    /// Starts each hit with the application's name ("an") and version ("av").
    /// </summary>
    internal sealed class AnalyticsHitFactory : IAnalyticsHitFactory
    {
        private readonly IProductInstance _product;

        public AnalyticsHitFactory([NotNull] IProductInstance product)
        {
            _product = Check.NotNull(product, nameof(product));
        }

        public ScreenViewHitBuilder ScreenView(string screenName)
        {
            var builder = new ScreenViewHitBuilder(screenName);
            builder.Set("an", _product.DisplayName);
            builder.Set("av", _product.Version.ToString(3));
            return builder;
        }
    }
}
