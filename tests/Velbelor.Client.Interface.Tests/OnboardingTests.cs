using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Resources;
using Prism.Regions;
using Velbelor.Client.Interface.Views;
using Xunit;

namespace Velbelor.Client.Interface.Tests
{
    public class OnboardingTests
    {
        [Fact]
        public void The_onboarding_first_slide_converts_to_a_picture_the_client_carries()
        {
            using (var host = new ClientHost())
            {
                var carousel = host.Resolve<TrialExpirationViewModel>();
                carousel.OnNavigatedTo(new NavigationContext(null, new Uri("TutorialView", UriKind.Relative), new NavigationParameters()));

                // Mono has no WPF: the converter runs in a domain of its own, handed the few WPF members it names.
                var domain = AppDomain.CreateDomain("Onboarding", null, AppDomain.CurrentDomain.SetupInformation);
                Uri image;
                try
                {
                    image = ((WpfLessDomain)domain.CreateInstanceAndUnwrap(typeof(WpfLessDomain).Assembly.FullName, typeof(WpfLessDomain).FullName)).Convert(carousel.SelectedIndex);
                }
                finally
                {
                    AppDomain.Unload(domain);
                }

                // WPF resolves it against the view's place among the assembly's resources.
                var path = new Uri(new Uri("http://component/src/views/trialexpirationview.xaml"), image).AbsolutePath.Substring(1).ToLowerInvariant();
                using (var resources = new ResourceReader(typeof(TrialExpirationViewModel).Assembly.GetManifestResourceStream("Velbelor.Client.Interface.g.resources")))
                    Assert.Contains(path, resources.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
            }
        }
    }

    public sealed class WpfLessDomain : MarshalByRefObject
    {
        /// <summary>
        /// Converts as the onboarding view's binding does, this assembly answering for PresentationFramework.
        /// </summary>
        public Uri Convert(int index)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => args.Name.StartsWith("PresentationFramework,") ? typeof(WpfLessDomain).Assembly : null;
            var converter = typeof(TrialExpirationViewModel).Assembly.GetType("Velbelor.Client.Interface.Converters.OnboardingIndexToImageSourceConverter");
            return (Uri)converter.GetMethod("Convert").Invoke(Activator.CreateInstance(converter), new object[] { index, typeof(object), null, CultureInfo.InvariantCulture });
        }
    }
}

namespace System.Windows.Data
{
    // The members of PresentationFramework the onboarding converter names, for WpfLessDomain.
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }

    public sealed class ValueConversionAttribute : Attribute
    {
        public ValueConversionAttribute(Type sourceType, Type targetType)
        {
        }
    }

    public static class Binding
    {
        public static readonly object DoNothing = new object();
    }
}
