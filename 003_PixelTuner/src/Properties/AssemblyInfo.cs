using System.Windows;

// Themes/Generic.xaml holds the default styles of the app's own controls (ImageView).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
