/*
 * Flat binding source that resolves GeneralSettingsManager from the app's global data manager and
 * keeps the GeneralTestSettings reference it finds at construction. If the manager later replaces
 * that object, the change is not seen until a new instance is created.
 */
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    ///     Datacontext of type GeneralTestSettings
    /// </summary>
    public class GeneralTestSettingsDataContext
    {
        #region Constructors

        public GeneralTestSettingsDataContext(ISpectanoApp spectanoApp)
        {
            SpectanoApplication = spectanoApp;
            GeneralSettingsManager = SpectanoApplication.GlobalDataManager.Get<GeneralSettingsManager>();
            GeneralTestSettings = GeneralSettingsManager.GeneralTestSettings;
        }

        #endregion Constructors

        #region Properties

        public ISpectanoApp SpectanoApplication { get; }
        public Common.Settings.GeneralTestSettings GeneralTestSettings { get; set; }
        public GeneralSettingsManager GeneralSettingsManager { get; }

        /// <summary>
        /// Read through the manager on each access, unlike GeneralTestSettings, and yields null if
        /// the manager is null.
        /// </summary>
        public MeasurementInformationGrid MeasurementInformationGrid => GeneralSettingsManager?.MeasurementInformationGrid;

        #endregion Properties
    }
}
