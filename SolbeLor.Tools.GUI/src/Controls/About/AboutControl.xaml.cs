using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.ResourceLibrary;

namespace SolbeLor.Tools.GUI.Controls.About;

[ExcludeFromCodeCoverage]
public partial class AboutControl
{
    public object? DetailsControl
    {
        get => GetValue(DetailsControlProperty);
        set => SetValue(DetailsControlProperty, value);
    }

    public static readonly DependencyProperty DetailsControlProperty = DependencyProperty.Register(nameof(DetailsControl), typeof(object), typeof(AboutControl));

    public AboutControl(DateTime copyRightStartDate, DateTime buildDateTime)
    {
        InitializeComponent();
        var version = CommonExtensions.GetAssemblyVersion();
        string formattedVersion = $"{version.Major}.{version.Minor:00}.{version.Build:0000}.{version.Revision:0000}";
        textBlockProduct.Text = CommonExtensions.GetAssemblyTitle();
        // The "u" format gives the universal sortable pattern, e.g. "2001-02-03 04:05:06Z".
        textBlockVersion.Text = string.Format(ControlLabels.AboutVersion, formattedVersion, buildDateTime.ToString("u"));
        textBlockCopyright.Text = string.Format(ControlLabels.AboutCopyright, copyRightStartDate.Year, buildDateTime.Year);
    }

    private async void BackstageContentTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Tab index 1 holds the referenced-assembly details and index 2 the licenses. Selecting
        // index 0 or any other tab loads nothing.
        if (tabControlAbout.SelectedIndex == 1)
        {
            await aboutDetails.InitializeReferencedAssembliesAsync().ConfigureAwait(true);
        }
        else if (tabControlAbout.SelectedIndex == 2)
        {
            await aboutLicenses.InitializeLicensesAsync().ConfigureAwait(true);
        }
    }
}
