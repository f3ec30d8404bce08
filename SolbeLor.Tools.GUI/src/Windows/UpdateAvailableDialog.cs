using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.SolbeLorService;
using SolbeLor.Tools.GUI.Properties;
using SolbeLor.Tools.ResourceLibrary;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using Orientation = System.Windows.Controls.Orientation;
using StackPanel = System.Windows.Controls.StackPanel;

namespace SolbeLor.Tools.GUI.Windows
{
    /// <summary>
    ///     Open a Dialog to show the available updates
    /// </summary>
    public class UpdateAvailableDialog : DialogWindow
    {
        /// <summary>
        ///     Initializes all component in the <see cref="UpdateAvailableDialog"/> class.
        /// </summary>
        /// <param name="availableVersions">List of available versions from Update service</param>
        public UpdateAvailableDialog(VersionInformation[] availableVersions)
        {
            // setup the window
            MinWidth = 400;
            MaxWidth = 600;
            MaxHeight = 450;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = true;

            Icon = BitmapFrame.Create(
            new Uri(@"pack://application:,,,/SolbeLor.Tools.GUI;component/Images/SolbeLorLogo.ico"));

            Title = ControlLabels.NewVersionAvailable;

            var mainControl = new UpdateAvailableControl();
            Content = mainControl;

            var version = CommonExtensions.GetAssemblyVersion();
            mainControl.CurrentVersion =
                $"{version.Major}.{version.Minor:00}.{version.Build}.{version.Revision}";

            // Sorting by parsed Version rather than string keeps "1.10" above "1.9"; new Version
            // throws on a malformed entry, and First below throws on an empty array.
            var sortedList = (from v in availableVersions
                             orderby new Version(v.Version) descending
                             select v).ToList();

            mainControl.NewestVersion = sortedList.First();
            mainControl.UpdateInformation = sortedList.ToList();

            var sp = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Orientation = Orientation.Horizontal
            };

            // Button Download
            var button = new System.Windows.Controls.Button()
            {
                Content = ControlLabels.Download,
                MinWidth = 75,
                Margin = new Thickness(0,0,10,0)
            };
            button.Click += (s, e) => Close(VersionResult.Download, mainControl.NewestVersion) ;
            sp.Children.Add(button);

            // Button Skip
            button = new System.Windows.Controls.Button()
            {
                Content = ControlLabels.SkipVersion,
                MinWidth = 75,
                Margin = new Thickness(0, 0, 10, 0)
            };
            button.Click += (s, e) => Close(VersionResult.Skip, mainControl.NewestVersion);
            sp.Children.Add(button);

            // Button Remind
            button = new System.Windows.Controls.Button()
            {
                Content = ControlLabels.RemindInOneWeek,
                MinWidth = 75,
                Margin = new Thickness(0, 0, 10, 0)
            };
            button.Click += (s, e) => Close(VersionResult.RemindeLater, mainControl.NewestVersion);
            sp.Children.Add(button);

            // Button Later
            button = new System.Windows.Controls.Button()
            {
                Content = ControlLabels.Later,
                MinWidth = 75,
                Margin = new Thickness(0, 0, 10, 0)
            };
            button.Click += (s, e) => Close(VersionResult.Cancel, mainControl.NewestVersion);
            sp.Children.Add(button);

            BottomBar = sp;
        }

        /// <summary>
        ///     Holds the user's selcted response
        /// </summary>
        private enum VersionResult
        {
            Download,
            Skip,
            RemindeLater,
            Cancel
        }

        /// <summary>
        ///     Shows the window as a modal dialog.
        /// </summary>
        /// <param name="owner">The parent window for the modal dialog box.</param>
        /// <returns></returns>
        public override bool? ShowModalDialog(Window owner)
        {
            // Respects the stored skip version and reminder date, so the dialog may close without
            // showing.
            return ShowModalDialog(owner, false);
        }

        /// <summary>
        ///     Shows the window as a modal dialog.
        ///     If <paramref name="forceDisplay" /> not set, the updates are showen only if the reminder time has passed.
        /// </summary>
        /// <param name="owner">The parent window for the modal dialog box.</param>
        /// <param name="forceDisplay"><c>true</c> force display the dialog, otherwise <c>false</c></param>
        /// <returns>
        ///     A System.Nullable`1 value of type System.Boolean that signifies how a window
        ///     was closed by the user.
        /// </returns>
        public bool? ShowModalDialog(Window owner, bool forceDisplay)
        {
            // Null when Content is not an UpdateAvailableControl; the comparison against
            // UpdateSkipVersion then treats it as not skipped.
            var versionInformation = (Content as UpdateAvailableControl)?.NewestVersion;

            // check if the dialog must be shown
            if (forceDisplay ||
                (DateTime.UtcNow > Settings.Default.UpdateReminderDate &&
                 versionInformation?.Version != Settings.Default.UpdateSkipVersion))
            {
                return base.ShowModalDialog(owner);
            }
            else
            {
                // close the dialog without showing
                Close();
                return null;
            }
        }

        /// <summary>
        ///     Close the dialog and handle the different results
        /// </summary>
        private void Close(VersionResult result, VersionInformation newVersion)
        {
            switch (result)
            {
                case VersionResult.Download:
                    Uri downloadUri;
                    // Only absolute http or https links are opened, so a download URL from the
                    // service can never start a local file or another handler.
                    if (Uri.TryCreate(newVersion.DownloadUrl, UriKind.Absolute, out downloadUri) &&
                        (downloadUri.Scheme == Uri.UriSchemeHttp || downloadUri.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(downloadUri.AbsoluteUri);
                    }
                    break;
                case VersionResult.Skip:
                    // The raw version string is stored and later compared by string equality, not
                    // as a parsed Version.
                    Settings.Default.UpdateSkipVersion = newVersion.Version;
                    break;
                case VersionResult.RemindeLater:
                    // UTC is used here and in the check above so the week does not shift with time
                    // zone or daylight saving changes.
                    Settings.Default.UpdateReminderDate = DateTime.UtcNow.AddDays(7);
                    break;

            }

            // Saved for every button, including Download and Later, which change no settings.
            Settings.Default.Save();

            // Download gives true, Later gives false, and Skip and Remind give null, so callers
            // cannot tell those two apart.
            DialogResult = result == VersionResult.Cancel ? (bool?) false : result == VersionResult.Download ? (bool?) true : null;
            Close();
        }
    }
}
