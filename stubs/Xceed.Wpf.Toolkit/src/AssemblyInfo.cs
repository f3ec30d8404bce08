// Stand-in for the outside library Xceed.Wpf.Toolkit, written from its callers: the XAML of the
// options view names the toolkit by this xmlns URI.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
