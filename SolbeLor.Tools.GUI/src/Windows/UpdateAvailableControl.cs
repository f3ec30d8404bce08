/*
 * Shows, top to bottom, the installed version, the newest version in bold and a list of version
 * strings capped at 250 high. The properties push values into these controls; only NewestVersion
 * keeps its object and can be read back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolbeLor.Tools.Common.SolbeLorService;

namespace SolbeLor.Tools.GUI.Windows
{
    /// <summary>
    ///     The body of the <see cref="UpdateAvailableDialog"/>: the version installed, the newest one and the list
    ///     of versions available.
    /// </summary>
    public class UpdateAvailableControl : UserControl
    {
        private readonly TextBlock currentVersion = new TextBlock();
        private readonly TextBlock newestVersion = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(0, 4, 0, 8) };
        private readonly ListBox versions = new ListBox { MaxHeight = 250 };
        private VersionInformation newest;

        public UpdateAvailableControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(this.currentVersion);
            panel.Children.Add(this.newestVersion);
            panel.Children.Add(this.versions);
            this.Content = panel;
        }

        public string CurrentVersion
        {
            set => this.currentVersion.Text = value;
        }

        public VersionInformation NewestVersion
        {
            get => this.newest;
            set
            {
                this.newest = value;
                // A null value clears the bold line instead of leaving the earlier text.
                this.newestVersion.Text = value?.Version ?? string.Empty;
            }
        }

        public List<VersionInformation> UpdateInformation
        {
            // Only each entry's Version string is listed, from a copy made by ToList, so later
            // changes to the passed list do not show.
            set => this.versions.ItemsSource = value?.Select(v => v.Version).ToList();
        }
    }
}
