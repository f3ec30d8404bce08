// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:fluent-ribbon", "Fluent")]
[assembly: XmlnsPrefix("urn:fluent-ribbon", "fluent")]
