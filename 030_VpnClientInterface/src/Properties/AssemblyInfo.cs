using System.Windows;

// The default style of ToggleSwitch (its DefaultStyleKey) is in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
