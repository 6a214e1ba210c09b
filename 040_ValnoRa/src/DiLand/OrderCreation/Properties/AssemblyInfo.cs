using System.Runtime.CompilerServices;
using System.Windows;

// The tests call the internal view steps as the view tasks do.
[assembly: InternalsVisibleTo("OrderCreation.Tests")]
// The templated views and controls find their default styles in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
