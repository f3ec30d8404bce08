using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SolbeLor.Tools.Common.Helper;

namespace SolbeLor.Tools.GUI.Startup
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen
    {

        #region Dependency Properties

        /// <summary>
        ///     Message which is currently displayed on the splashscreen
        /// </summary>
        private static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof (string), typeof (SplashScreen),
                new UIPropertyMetadata(null));

        /// <summary>
        ///     Copyright information which should be displayed
        /// </summary>
        private static readonly DependencyProperty CopyRightInformationProperty =
            DependencyProperty.Register("CopyRightInformation", typeof (string), typeof (SplashScreen),
                new UIPropertyMetadata("© Northwind Devices"));

        /// <summary>
        ///     Current progress which should be displayed on the splash-screen
        /// </summary>
        private static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof (int), typeof (SplashScreen),
                new UIPropertyMetadata(0));

        #endregion

        #region Public Properties

        public string Message
        {
            get { return (string) GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string CopyRightInformation
        {
            get { return (string) GetValue(CopyRightInformationProperty); }
            set { SetValue(CopyRightInformationProperty, value); }
        }

        public int Progress
        {
            get { return (int) GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        #endregion

        /// <summary>
        ///     Default Constructor for <see cref="SplashScreen" />
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();

            // Get versions
            var version = CommonExtensions.GetAssemblyVersion();
            // Only major and minor go here; the revision digits are appended as suffixes by
            // UpdateRevisionDisplay.
            textBlockVersion.Text = $"{version.Major}.{version.Minor:00}";
            UpdateRevisionDisplay(version);

            // Splits at the first space only: "Tool Pro Edition" gives product "Tool" and type
            // "Pro Edition". With no space both blocks show the whole title.
            var splittedAssemblyTitle = CommonExtensions.GetAssemblyTitle().Split(new [] {' '}, 2);
            textBlockProduct.Text = splittedAssemblyTitle.First();
            textBlockType.Text = splittedAssemblyTitle.Last();
        }

        /// <summary>
        ///     Display the splashscreen containing an image and optional the display for the progress
        /// </summary>
        /// <param name="image">Image to display on the splashscreen</param>
        /// <param name="showProgressBar">True if the progress-bar should be displayed on the splashscreen</param>
        /// <param name="product">The Product which is loaded</param>
        /// <param name="programType">The type of the product like Preview or SolutionKit</param>
        public SplashScreen(ImageSource image, bool showProgressBar = true, string product = null,
            string programType = null) : this()
        {
            imageMain.Source = image;
            // Passing false only hides the bar at first; a later ShowProgress makes it visible
            // again.
            progressBar.Visibility = showProgressBar ? Visibility.Visible : Visibility.Collapsed;

            // Blank arguments keep the product and type taken from the assembly title in the
            // parameterless constructor.
            if (!string.IsNullOrWhiteSpace(product))
            {
                textBlockProduct.Text = product;
            }
            if (!string.IsNullOrWhiteSpace(programType))
            {
                textBlockType.Text = programType;
            }
        }

        /// <summary>
        ///     Set the displayed message to the splashscreen
        /// </summary>
        /// <param name="message">New message to display</param>
        public void ShowMessage(string message)
        {
            Message = message;
        }

        /// <summary>
        ///     Update the displayed copyright information on the splashscreen
        /// </summary>
        /// <param name="copyright">New copyright information</param>
        public void ShowCopyright(string copyright)
        {
            CopyRightInformation = copyright;
        }

        /// <summary>
        ///     Define the new value for the progressbar and resets the Visibility of the progressbar on the splashscreen
        /// </summary>
        /// <param name="progress">New progress in percentage</param>
        public void ShowProgress(uint progress)
        {
            // The cast cannot overflow for percentages; the bar's range is 0 to 100, so larger
            // values show as full.
            Progress = (int) progress;
            progressBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        ///     Hide the progressbar
        /// </summary>
        public void HideProgress()
        {
            progressBar.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        ///     Sets the Textblocks for fix and major revisions
        /// </summary>
        private void UpdateRevisionDisplay(Version version)
        {
            // The revision's decimal digits are pushed least significant first, then padded with
            // zeros to five, so popping them back reads the number left to right as a five-digit
            // value.
            var stackOfRevision = new Stack<int>(5);

            var revision = version.Revision;
            do
            {
                stackOfRevision.Push(revision%10);
                revision /= 10;
            } while (revision != 0);

            // A revision of 120 becomes 00120, giving quickfix 0, beta 0, mainversion 1,
            // buildversion 2, apprelease 0. Digits beyond five are kept but never read.
            while (stackOfRevision.Count < 5)
            {
                stackOfRevision.Push(0);
            }

            // ToArray returns items in pop order, so index 0 is the most significant of the five
            // digits.
            var revisionArray = stackOfRevision.ToArray();
            var quickfix = revisionArray[0];
            var beta = revisionArray[1];
            var mainversion = revisionArray[2];
            var buildversion = revisionArray[3];
            var apprelease = revisionArray[4];

            // Fix release
            if (beta > 0)
                textBlockRelease.Text = "PREVIEW";
            else if (buildversion > 0)
                textBlockRelease.Text = "BETA";
            else
                textBlockRelease.Text = string.Empty;

            // create Version string
            if (apprelease > 0)
                textBlockVersion.Text += $" SR{apprelease}";
            // Suffixes are appended in the order SR, RC, QF, so 3.05 with revision 10203 reads
            // "3.05 RC2 QF1".
            if (mainversion > 0)
                textBlockVersion.Text += $" RC{mainversion}";
            if (quickfix > 0)
                textBlockVersion.Text += $" QF{quickfix}";
        }

        /// <summary>
        ///     Allows moving the splash screen window by dragging it with the mouse
        /// </summary>
        private void SplashScreen_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
