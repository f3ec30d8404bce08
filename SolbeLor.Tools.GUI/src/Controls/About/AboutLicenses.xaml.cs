/*
 * Fills an accordion with the license notices of third-party libraries, one collapsible section
 * per library. A static list holds each library's name, license name and license text, and
 * InitializeLicensesAsync sorts it by name and builds the accordion items from it. The constructor
 * must run first, because it creates the accordionLicenses element that the method fills.
 */
using SolbeLor.Tools.GUI.Controls.Accordion;
using SolbeLor.Tools.GUI.Helper;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static SolbeLor.Tools.ResourceLibrary.Common;

namespace SolbeLor.Tools.GUI.Controls.About
{
    /// <summary>
    /// Interaction logic for AboutLicenses.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class AboutLicenses : UserControl
    {
        /// <summary>
        /// Static, so every instance shares the same list. Several entries reuse one text, such as
        /// MsPL. The order here does not affect the display, since entries are sorted when shown.
        /// </summary>
        public static List<LicenseInfo> LicenseInfos
        { get; } = new List<LicenseInfo>
        {
            new LicenseInfo("ControlzEx", "The MIT License (MIT)", ControlzExLicense),
            new LicenseInfo("CsvHelper", "Dual licensing under MS-PL and Apache 2.0", CsvHelperLicense),
            new LicenseInfo("DotNetZip Library", "Microsoft Public License (Ms-PL)", DotNetZipLicense),
            new LicenseInfo("Extended WPF Toolkit™ Community Edition", "Microsoft Public License (Ms-PL)", MsPL),
            new LicenseInfo("Fluent Ribbon Control Suite", "The MIT License (MIT)", FluentRibbonLicense),
            new LicenseInfo("FontAwesome.WPF", "The MIT License (MIT)", FontAwesomeWpfLicense),
            new LicenseInfo("WPF NotifyIcon", "The Code Project Open License (CPOL)", CPOL),
            new LicenseInfo("MahApps.Metro", "The MIT License (MIT)", MathAppsMetroLicense),
            new LicenseInfo("Math.NET Numerics", "Math.NET Numerics License (MIT/X11)", MathNetNumericsLicense),
            new LicenseInfo("Microsoft.ApplicationInsights", "The MIT License (MIT)", MicrosoftMITLicense),
            new LicenseInfo("NLog", "NLog License (BSD)", NLogLicense),
            new LicenseInfo("Rx.NET", "Apache License", ApacheLicense),
            new LicenseInfo("Toggle Switch Control Library", "Microsoft Public License (Ms-PL)", MsPL),
            new LicenseInfo("TransientFaultHandling.Core", "Microsoft Public License (Ms-PL)", MsPL),
            new LicenseInfo("Wintellect's Power Collections for .NET", "Eclipse Public License (EPL)", EPL),
            new LicenseInfo("WPF Localization Extension", "Microsoft Public License (Ms-PL)", MsPL),
            new LicenseInfo("XAML Markup Extensions", "Microsoft Public License (Ms-PL)", MsPL)
        };
        public AboutLicenses()
        {
            // Creates the named elements from the XAML, including accordionLicenses, which
            // InitializeLicensesAsync uses.
            InitializeComponent();
        }

        public Task InitializeLicensesAsync()
        {
            // A new collection on each call replaces the old items, so calling twice shows no
            // duplicates.
            ObservableCollection<AccordionItem> items = new ObservableCollection<AccordionItem>();
            // Uses the default culture-aware string order, so "WPF NotifyIcon", declared seventh,
            // is shown just before "XAML Markup Extensions".
            foreach (LicenseInfo info in LicenseInfos.OrderBy(i => i.Name))
            {
                TextBlock header = new TextBlock { Text = $"{info.Name}: {info.LicenseName}", Margin = new Thickness(5) };
                // A read-only TextBox with no background or border looks like plain text but lets
                // the user select it; the left margin of 21 indents it under its header.
                TextBox content = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, IsReadOnly = true, Background = Brushes.Transparent, BorderThickness = new Thickness(0), Text = info.LicenseText, Margin = new Thickness(21, 0, 0, 20), BorderBrush = Brushes.Transparent };
                items.Add(new AccordionItem { Header = header, Content = content });
            }
            accordionLicenses.Items = items;
            // All work runs at once on the calling thread, which must be the UI thread because WPF
            // controls are created; the returned task is already complete.
            return Task.FromResult(0);
        }
    }
}
