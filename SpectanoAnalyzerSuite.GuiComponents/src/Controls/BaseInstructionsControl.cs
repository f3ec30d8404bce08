/*
 * Base control for instruction pages that shows a connection diagram for the currently selected
 * test cell and rebuilds its instruction list when that selection changes. The app constructor
 * gets GeneralSettingsManager from the global data manager, subscribes to its test-cell settings
 * and sets ImageUriSource from the selected cell's diagram. Derived controls override
 * InitializeInstructionList to fill in their content, and that content is rebuilt on each
 * selection change.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    public class BaseInstructionsControl : UserControl
    {
        /// <summary>
        /// Order matters: GeneralSettingsManager must be assigned before the subscription and
        /// SetupConnectionDiagram, because both of them read it.
        /// </summary>
        public BaseInstructionsControl(ISpectanoApp spectanoApp)
        {
            SpectanoApp = spectanoApp;
            GeneralSettingsManager = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>();
            GeneralSettingsManager.TestCellSettings.PropertyChanged += TestCellSettings_PropertyChanged;
            SetupConnectionDiagram();
        }

        /// <summary>
        /// Leaves SpectanoApp and GeneralSettingsManager null, so no subscription or diagram is set
        /// up and IsDsh100TestCell cannot be evaluated.
        /// </summary>
        public BaseInstructionsControl()
        {
        }

        #region Dependency Properties

        public static readonly DependencyProperty ImageUriSourceProperty =
            DependencyProperty.Register("ImageUriSource", typeof(Uri), typeof(BaseInstructionsControl),
                new PropertyMetadata(null));

        public Uri ImageUriSource
        {
            get => (Uri) GetValue(ImageUriSourceProperty);
            set => SetValue(ImageUriSourceProperty, value);
        }

        #endregion

        #region Properties

        protected ISpectanoApp SpectanoApp { get; }

        protected bool IsDsh100TestCell =>
            SpectanoApp.GlobalDataManager.Get<TestCellsManager>().IsDsh100Type(
                GeneralSettingsManager.TestCellSettings.SelectedTestCellSettingsId);

        protected GeneralSettingsManager GeneralSettingsManager { get; }

        #endregion

        #region Events

        protected void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link target through the shell; marking the event handled stops the
            // hyperlink's own navigation from also running.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        #endregion

        #region Helper

        protected virtual void SetupInstructionList()
        {
            InitializeInstructionList();
        }

        protected virtual void InitializeInstructionList()
        {
        }

        #endregion

        #region Special Methods

        private void SetupConnectionDiagram()
        {
            var testCell =
                SpectanoApp.GlobalDataManager.Get<TestCellsManager>().GetTestCell(
                    GeneralSettingsManager.TestCellSettings.SelectedTestCellSettingsId);
            ImageUriSource = testCell.ConnectionDiagram;
        }

        #endregion

        #region Event Handler

        private void TestCellSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the selected cell triggers a refresh, and the instruction list is
            // rebuilt before the diagram URI is swapped.
            if (e.PropertyName == "SelectedTestCellSettingsId")
            {
                SetupInstructionList();
                SetupConnectionDiagram();
            }
        }

        #endregion
    }
}
