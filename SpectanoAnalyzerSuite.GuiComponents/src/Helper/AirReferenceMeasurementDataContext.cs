/*
 * Keeps the air reference measurement settings in step with the test cell selected in the test
 * cell settings. Values per test cell type (material kind and the two air gap heights) live in
 * dictionaries on AirReferenceMeasurements keyed by the type's Id. The Selected* properties show
 * the entry for the current type and are written back through AddOrChange when they are edited.
 * Vacuum capacitances are recalculated through the selected cell's CalculateVacuumCapacity, except
 * where the cell is an others type or has no area, in which case manual values are kept or
 * restored. The constructor hooks change listeners on the measurements, on every test cell's
 * settings, on the test cell settings, on this object and on the selected cell's priority event,
 * and Dispose removes them.
 */
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Interfaces;
using SolbeLor.Tools.FileManagement.Interfaces;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.CylindricalElectrodes;
using SpectanoAnalyzerSuite.CylindricalElectrodes.Cells;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.Others.Cells;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    /// <summary>
    /// The base receives measurements.Measurements.First(), so constructing with an empty
    /// measurement list throws InvalidOperationException.
    /// </summary>
    public class AirReferenceMeasurementDataContext : MeasurementDataContextBase<Measurement>
    {
        #region Variables

	    /// <summary>
	    /// One handler instance is created and reused, so it can be removed from whichever selected
	    /// settings object it was subscribed to before the selection changes.
	    /// </summary>
	    private readonly GlobalEventHandler<PropertyChangedEventArgs> selectedTestCellSettingsPropertyChanged;
        /// <summary>
        /// The same lists are walked in the constructor and in Dispose, so every test cell
        /// subscribed to is also unsubscribed, provided the manager's lists are unchanged in
        /// between.
        /// </summary>
        private readonly Dictionary<ITestCellPlugin, List<ITestCell<ITestCellSettings>>> testCells;
        /// <summary>
        /// Guards Dispose so listeners are removed at most once, even when Dispose runs repeatedly.
        /// </summary>
        private bool disposed = false;

        #endregion // Variables
        #region Properties

        public AirReferenceMeasurements Measurements { get; }
        /// <summary>
        /// Settings object currently carrying the priority handler. It is set by the first
        /// UpdateCellType call in the constructor and replaced whenever the selected test cell id
        /// changes.
        /// </summary>
        private ITestCellSettings selectedTestCellSettings;

        #endregion // Properties
        #region Constructor

        public AirReferenceMeasurementDataContext(
            SweepSettings sweepSettings, 
            AirReferenceMeasurements measurements,
            TestCellSettings testCellSettings, 
            IFileContainer file, 
            ISpectanoApp spectanoApp)
            : base(sweepSettings, measurements.Measurements.First(), testCellSettings, file, spectanoApp, true)
        {
            this.Measurements = measurements;
            this.selectedTestCellSettingsPropertyChanged = new GlobalEventHandler<PropertyChangedEventArgs>(
                this,
                this.SelectedTestCellSettings_PropertyChanged,
                100,
                false);
            // priority: low, so the parent is already updated

            // Update measurement settings from testcell settings preset
            this.UpdateMaterialKind();
            // Each thickness update also sets its vacuum capacitance directly.
            // UpdateAirReferenceC0 runs next and overwrites both for disk cells, cells with an
            // area, cells without an area and cylindrical types.
            this.UpdateReference1SampleThickness();
            this.UpdateReference2SampleThickness();
            this.UpdateAirReferenceC0();
            // Also subscribes the priority handler to the selected cell's settings. The updates
            // above run before Measurements.PropertyChanged is hooked, so their assignments are
            // not written back into the dictionaries.
            this.UpdateCellType();

            // Validate measurement settings
            this.Measurements.Measurements.First().Validate();

            // Add listeners
            this.Measurements.PropertyChanged += this.ReferenceSettings_PropertyChanged;
            this.testCells = spectanoApp.GlobalDataManager
                .Get<TestCellsManager>()
                .TestCells;
            foreach (var kvp in this.testCells)
            {
                // Every test cell's settings are watched, not only the selected one's, so editing
                // any cell re-reads both air gap heights.
                kvp.Value.ForEach(t => t.Settings.PropertyChanged += this.TestCell_PropertyChanged);
            }
            this.TestCellSettings.PropertyChanged += this.TestCellSettings_PropertyChanged;
            // Copies the vacuum capacitances into C0OtherReference1/2 whenever this object raises
            // a change for those property names.
            this.PropertyChanged += this.AirReferenceMeasurementDataContext_PropertyChanged;
        }

        #endregion // Constructor

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // The flag is set before unsubscribing, but base.Dispose is called on every
            // invocation, including repeated ones.
            if (!this.disposed)
            {
                // set disposed flag
                this.disposed = true;

                // Listeners are removed only for an explicit dispose, not from a finalizer path.
                if (disposing)
                {
                    // Remove listeners
                    this.Measurements.PropertyChanged -= this.ReferenceSettings_PropertyChanged;
                    this.TestCellSettings.PropertyChanged -= this.TestCellSettings_PropertyChanged;
                    this.PropertyChanged -= this.AirReferenceMeasurementDataContext_PropertyChanged;
                    foreach (var kvp in this.testCells)
                    {
                        kvp.Value.ForEach(t => t.Settings.PropertyChanged -= this.TestCell_PropertyChanged);
                    }
                    this.selectedTestCellSettings?.PropertyChangedWithPriority.Remove(this.selectedTestCellSettingsPropertyChanged);
                }
            }

            // Call Dispose on base class
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Methods

        /// <summary>
        /// Inserts the key when it is absent and overwrites it when present, so storing a value for
        /// an already known type never throws a duplicate key exception.
        /// </summary>
        private static void AddOrChange<TKey, TValue>(IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            if (!dict.ContainsKey(key))
                dict.Add(key, value);
            else
                dict[key] = value;
        }

        private void TestCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // HasContentChanged is ignored so that this flag alone does not trigger a
            // recalculation. Any other property change re-reads both heights.
            if (e.PropertyName == "HasContentChanged")
                return;

            this.UpdateReference1SampleThickness();
            this.UpdateReference2SampleThickness();
        }

        /// <summary>
        /// The null check covers the case where no settings object has been subscribed yet.
        /// </summary>
        private void DetachSelectedTestCellSettingsListeners()
        {
            this.selectedTestCellSettings?.PropertyChangedWithPriority.Remove(this.selectedTestCellSettingsPropertyChanged);
        }

        private void ApplySelectedTestCellSettingsListeners()
        {
            // Detaching first ensures the previously selected cell stops calling back once the
            // selection moves.
            this.DetachSelectedTestCellSettingsListeners();
            this.selectedTestCellSettings = SpectanoApplication
                .GlobalDataManager
                .Get<TestCellsManager>()
                .GetTestCell(TestCellSettings.SelectedTestCellSettingsId)
                .Settings;
            // GetTestCell is dereferenced without a check, so a selected id that matches no test
            // cell throws here.
            this.selectedTestCellSettings
                .PropertyChangedWithPriority
                .Subscribe(this.selectedTestCellSettingsPropertyChanged);
        }

        /// <summary>
        /// The manager's type checks for the selected id decide the indicators. An others type wins
        /// over cylindrical, and anything else counts as a disk cell.
        /// </summary>
        private void UpdateCellType()
        {
            this.ApplySelectedTestCellSettingsListeners();
            var t = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();
            this.ApplyTestCellIndicators(
                t.IsOthersType(TestCellSettings.SelectedTestCellSettingsId),
                t.IsCylindricalType(TestCellSettings.SelectedTestCellSettingsId));
        }

        private void UpdateMaterialKind()
        {
            var testCellType = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>().GetTestCellType(TestCellSettings.SelectedTestCellSettingsId);
            var materialKind = string.Empty;
            // A type with no stored entry leaves the material kind as an empty string.
            if (this.Measurements.MaterialKinds.ContainsKey(testCellType.Id))
            {
                materialKind = this.Measurements.MaterialKinds[testCellType.Id];
            }

            this.Measurements.SelectedMaterialKind = materialKind;
        }

        private void UpdateReference1SampleThickness()
        {
            var tcm = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();
            var testCellType = tcm.GetTestCellType(TestCellSettings.SelectedTestCellSettingsId);
            double? sampleThickness = null;
            // A type with no stored height yields null.
            if (this.Measurements.AirGapHeight1.ContainsKey(testCellType.Id))
            {
                sampleThickness = this.Measurements.AirGapHeight1[testCellType.Id];
            }

            this.Measurements.SelectedAirGapHeight1 = sampleThickness;
            var testCell = tcm.GetTestCell(TestCellSettings.SelectedTestCellSettingsId);
            var isOthersTestCell = tcm.IsOthersType(TestCellSettings.SelectedTestCellSettingsId);
            // For an others cell the capacitance is cleared. Otherwise it is computed from the
            // height just selected, which may be null.
            this.Measurements.SelectedVacuumCapacitance1 =
                    isOthersTestCell ? // Capacitance for others is manual input
                        (double?)null :
                        testCell.CalculateVacuumCapacity(this.Measurements.SelectedAirGapHeight1);

        }

        /// <summary>
        /// Mirrors UpdateReference1SampleThickness for the second reference, using AirGapHeight2
        /// and SelectedVacuumCapacitance2.
        /// </summary>
        private void UpdateReference2SampleThickness()
        {
            var tcm = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();
            var testCellType = tcm.GetTestCellType(TestCellSettings.SelectedTestCellSettingsId);
            double? sampleThickness = null;
            if (this.Measurements.AirGapHeight2.ContainsKey(testCellType.Id))
            {
                sampleThickness = this.Measurements.AirGapHeight2[testCellType.Id];
            }

            this.Measurements.SelectedAirGapHeight2 = sampleThickness;
            var testCell = tcm.GetTestCell(TestCellSettings.SelectedTestCellSettingsId);
            var isOthersTestCell = tcm.IsOthersType(TestCellSettings.SelectedTestCellSettingsId);
            this.Measurements.SelectedVacuumCapacitance2 =
                    isOthersTestCell ? // Capacitance for others is manual input
                        (double?)null :
                        testCell.CalculateVacuumCapacity(this.Measurements.SelectedAirGapHeight2);
        }

        /// <summary>
        /// The type is looked up through the file's TestCellSettings, while the cell comes from the
        /// TestCellSettings property. Three branches set the capacitances; a cell that matches none
        /// of them leaves both unchanged.
        /// </summary>
        private void UpdateAirReferenceC0()
        {
            var testcellSettings = SpectanoApplication.GlobalDataManager.File.GetFile<TestCellSettings>();
            var tcm = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();
            var testCellType = tcm.GetTestCellType(testcellSettings.SelectedTestCellSettingsId);
            var testCell = tcm.GetTestCell(TestCellSettings.SelectedTestCellSettingsId);
            // `&&` binds tighter than `||`. The first branch is taken for disk types, or for any
            // cell whose settings expose a non-null Area.
            if (tcm.IsDiskType(testCell.Settings.Id) || testCell.Settings is ITestCellSettingsWithArea twa && twa.Area != null)
            {
                // Each capacitance stays null when no height is stored for the current type, for
                // example when a type is selected for the first time.
                double? air1 = null;
                double? air2 = null;
                if (this.Measurements.AirGapHeight1.ContainsKey(testCellType.Id))
                {
                    air1 = testCell.CalculateVacuumCapacity(this.Measurements.AirGapHeight1[testCellType.Id]);
                }
                if (this.Measurements.AirGapHeight2.ContainsKey(testCellType.Id))
                {
                    air2 = testCell.CalculateVacuumCapacity(this.Measurements.AirGapHeight2[testCellType.Id]);
                }
                this.Measurements.SelectedVacuumCapacitance1 = air1;
                this.Measurements.SelectedVacuumCapacitance2 = air2;
            }
            else
            {
                // A cell with an area property but no area restores the manually entered C0
                // values, and returns before the cylindrical check.
                if (testCell.Settings is ITestCellSettingsWithArea test && test.Area == null)
                {
                    this.Measurements.SelectedVacuumCapacitance1 = this.Measurements.C0OtherReference1;
                    this.Measurements.SelectedVacuumCapacitance2 = this.Measurements.C0OtherReference2;
                    return;
                }
                // cyllindrical
                if (testCellType is CylindricalElectrodes.CylindricalElectrodes)
                {
                    // A cylindrical cell computes its capacitance without a gap height, and the
                    // second reference gets none.
                    this.Measurements.SelectedVacuumCapacitance1 = testCell.CalculateVacuumCapacity(null);
                    this.Measurements.SelectedVacuumCapacitance2 = null;
                }
            }
        }

        private void AirReferenceMeasurementDataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeping C0OtherReference1/2 in step lets UpdateAirReferenceC0 restore these values
            // later for cells without an area.
            if(e.PropertyName == nameof(AirReferenceMeasurements.SelectedVacuumCapacitance1))
            {
                this.Measurements.C0OtherReference1 = this.Measurements.SelectedVacuumCapacitance1;
            }
            if (e.PropertyName == nameof(AirReferenceMeasurements.SelectedVacuumCapacitance2))
            {
                this.Measurements.C0OtherReference2 = this.Measurements.SelectedVacuumCapacitance2;
            }
        }

        private void TestCellSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the test cell changes, we need to set the new material kind, sample thickness, capacitance and respectively update also the C0 container
            if (e.PropertyName == nameof(this.TestCellSettings.SelectedTestCellSettingsId))
            {
                // UpdateCellType runs first to move the priority subscription and set the
                // indicators. UpdateAirReferenceC0 runs last, so its result decides the final
                // capacitances.
                this.UpdateCellType();
                this.UpdateMaterialKind();
                this.UpdateReference1SampleThickness();
                this.UpdateReference2SampleThickness();
                this.UpdateAirReferenceC0();
            }
        }

        private void ReferenceSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If the selected material kind changes, we need to persist it in the measurements dictionary
            if (e.PropertyName == nameof(this.Measurements.SelectedMaterialKind))
            {
                // The kind is stored under the type of the currently selected cell, so each type
                // keeps its own kind.
                var testCellType = SpectanoApplication.GlobalDataManager
                    .Get<TestCellsManager>()
                    .GetTestCellType(TestCellSettings.SelectedTestCellSettingsId);
                AddOrChange(this.Measurements.MaterialKinds, testCellType.Id, this.Measurements.SelectedMaterialKind);
            }

            // If the selected air gap height changes, we need to persist it in the measurements dictionary and recalculate the vacuum capacitance
            if (e.PropertyName == nameof(this.Measurements.SelectedAirGapHeight1))
            {
                var testCellType = SpectanoApplication.GlobalDataManager
                .Get<TestCellsManager>()
                .GetTestCellType(TestCellSettings.SelectedTestCellSettingsId);
                // A null height is stored as null, not removed, so the key stays present for this
                // type.
                AddOrChange(this.Measurements.AirGapHeight1, testCellType.Id, this.Measurements.SelectedAirGapHeight1);
                // UpdateAirReferenceC0 may set both capacitances. Capacitance 1 is then computed
                // again directly from the new height, so that assignment wins for this reference.
                this.UpdateAirReferenceC0();
                var tcm = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();
                var testCell = tcm.GetTestCell(TestCellSettings.SelectedTestCellSettingsId);
                var isOthersTestCell = tcm.IsOthersType(TestCellSettings.SelectedTestCellSettingsId);
                this.Measurements.SelectedVacuumCapacitance1 =
                    isOthersTestCell ? // Capacitance for others is manual input
                        (double?)null :
                        testCell.CalculateVacuumCapacity(this.Measurements.SelectedAirGapHeight1);
            }
            // Same steps as the first air gap height, applied to AirGapHeight2 and
            // SelectedVacuumCapacitance2.
            if (e.PropertyName == nameof(this.Measurements.SelectedAirGapHeight2))
            {
                var testCellType = SpectanoApplication.GlobalDataManager
               .Get<TestCellsManager>()
               .GetTestCellType(TestCellSettings.SelectedTestCellSettingsId);
                AddOrChange(this.Measurements.AirGapHeight2, testCellType.Id, this.Measurements.SelectedAirGapHeight2);
                this.UpdateAirReferenceC0();
                var tcm = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();
                var testCell = tcm.GetTestCell(TestCellSettings.SelectedTestCellSettingsId);
                var isOthersTestCell = tcm.IsOthersType(TestCellSettings.SelectedTestCellSettingsId);
                this.Measurements.SelectedVacuumCapacitance2 =
                    isOthersTestCell ? // Capacitance for others is manual input
                        (double?)null :
                        testCell.CalculateVacuumCapacity(this.Measurements.SelectedAirGapHeight2);
            }
        }

        private void SelectedTestCellSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cell kind is read from the sender's runtime type instead of asking the manager.
            // For example, a CylindicalSettingsBase sender that is not OtherTestCellSettings marks
            // the cell as cylindrical.
            var isOthersTestCell = sender is OtherTestCellSettings;
            var isCyllindricalTestCell = sender is CylindicalSettingsBase;

            this.ApplyTestCellIndicators(isOthersTestCell, isCyllindricalTestCell);
            // Runs after the indicators are set, so C0 is recalculated for the cell's current area
            // and type whenever its settings change.
            this.UpdateAirReferenceC0();
        }

        private void ResetTestCellIndicators()
        {
            // All flags are cleared first so that exactly one of them ends up true after
            // ApplyTestCellIndicators.
            this.Measurements.IsCylindricalTestCell = false;
            this.Measurements.IsDiskTestCell = false;
            this.Measurements.IsOthersTestCell = false;
        }

        private void ApplyTestCellIndicators(bool isOthersTestCell, bool isCyllindricalTestCell)
        {
            this.ResetTestCellIndicators();

            // Others takes precedence. If both arguments are true, only IsOthersTestCell is set.
            if (isOthersTestCell)
            {
                this.Measurements.IsOthersTestCell = true;
                return;
            }

            if (isCyllindricalTestCell)
            {
                this.Measurements.IsCylindricalTestCell = true;
                return;
            }

            // Disk is the fallback whenever neither others nor cylindrical applies.
            this.Measurements.IsDiskTestCell = true;
        }

        #endregion

    }
}
