using System;
using SpectanoAnalyzerSuite.Common.Interfaces;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Helper
{
    /// <summary>
    /// Testcellhelper
    /// </summary>
    public class TestCellHelper
    {
        /// <summary>
        /// The general settings manager
        /// </summary>
        private readonly GeneralSettingsManager generalSettingsManager;

        /// <summary>
        /// The test cells manager
        /// </summary>
        private readonly TestCellsManager testCellsManager;

        /// <summary>
        /// Gets the spectano application.
        /// </summary>
        /// <value>The spectano application.</value>
        public ISpectanoApp SpectanoApp { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is cylindrical selected.
        /// </summary>
        /// <value><c>true</c> if this instance is cylindrical selected; otherwise, <c>false</c>.</value>
        public bool IsCylindricalSelected
        {
            // Each of these type checks resolves the selected id again on every read, so it
            // follows the current settings.
            get { return testCellsManager.IsCylindricalType(SelectedTestCellSettingsId); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disk selected.
        /// </summary>
        /// <value><c>true</c> if this instance is disk selected; otherwise, <c>false</c>.</value>
        public bool IsDiskSelected
        {
            get { return testCellsManager.IsDiskType(SelectedTestCellSettingsId); }
        }

        /// <summary>
        /// Gets if the selected testcell type is of DSH100
        /// </summary>
        /// <value>True if the DSH100 type is selected.</value>
        public bool IsDsh100Selected
        {
            get { return testCellsManager.IsDsh100Type(SelectedTestCellSettingsId); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is others selected.
        /// </summary>
        /// <value><c>true</c> if this instance is others selected; otherwise, <c>false</c>.</value>
        public bool IsOthersSelected
        {
            get { return testCellsManager.IsOthersType(SelectedTestCellSettingsId); }
        }

        /// <summary>
        /// Gets the selected testcellsettings id.
        /// </summary>
        /// <value>The id.</value>
        public Guid SelectedTestCellSettingsId
        {
            get
            {
                // The stored selection is resolved through the test cells manager, and the id of
                // the returned cell is used instead of the stored id. This keeps the result tied
                // to a cell that the manager actually holds.
                var testCellId = generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId;
                return testCellsManager.GetTestCell(testCellId).Settings.Id;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestCellHelper"/> class.
        /// </summary>
        /// <param name="spectanoApp">The spectano application.</param>
        public TestCellHelper(ISpectanoApp spectanoApp)
        {
            SpectanoApp = spectanoApp;
            // Both managers are fetched once at construction, so the GlobalDataManager must
            // already provide them when the helper is created.
            testCellsManager = spectanoApp.GlobalDataManager.Get<TestCellsManager>(true);
            generalSettingsManager = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true);
        }
    }
}
