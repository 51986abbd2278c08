/*
 * Wraps a WPF WebBrowser: the Source property passes each new Uri to the inner browser, and when a
 * page finishes loading, the progress ring is hidden and either the page or a failure message is
 * shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calmedor.Common.GUI.Controls
{
    public partial class EmbeddedBrowser : UserControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(EmbeddedBrowser), new PropertyMetadata(null, (o, args) => ((EmbeddedBrowser) o).Browser.Source = args.NewValue as Uri));

        public EmbeddedBrowser()
        {
            InitializeComponent();

            // In the designer, the browser is not configured and no load handler is attached.
            if (DesignModeDetector.IsDesignMode)
                return;

            WebBrowserHelper.Configure(Browser);

            Browser.LoadCompleted += (sender, args) =>
            {
                var url = ((dynamic) Browser.Document).URL as string;
                // Navigation errors leave the document at an "about:" address, so such a URL
                // counts as a failed load and the failure text replaces the browser.
                if (url != null && url.StartsWith("about:"))
                {
                    Browser.Visibility = Visibility.Collapsed;
                    failureText.Visibility = Visibility.Visible;
                }
                else
                {
                    Browser.Visibility = Visibility.Visible;
                }
                progressRing.Visibility = Visibility.Collapsed;
            };
        }

        public Uri Source
        {
            get => (Uri) GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}
