// Stand-in for Prism's XAML namespace mapping: prism:RegionManager.RegionName in views.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]
[assembly: XmlnsPrefix("http://prismlibrary.com/", "prism")]
