using System.Reflection;
using System.Windows;

// The updater compares an update description's Version with this.
[assembly: AssemblyVersion("1.0.0.0")]

// Themes/Generic.xaml holds the default styles of the app's own controls (ImageView).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
