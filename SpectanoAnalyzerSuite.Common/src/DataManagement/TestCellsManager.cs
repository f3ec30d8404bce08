#region

using System;
using System.Collections.Generic;

using System.Linq;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement.Helper;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.TestCells.Common;
#endregion

namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    /// <summary>
    /// Manages the test cell plugins and settings
    /// </summary>
    public class TestCellsManager : DataManagerBase<GlobalDataManager>
    {
        #region Fields
        /// <summary>
        /// The handler is kept in a field so Dispose can unsubscribe the same instance it
        /// registered.
        /// </summary>
        private GlobalEventHandler globalDataManagerReadyHandler;
        private IFileContainer _testCellsContainer;
        private Dictionary<ITestCellPlugin, List<ITestCell<ITestCellSettings>>> _testCells;
        #endregion
        #region Properties

        /// <summary>
        /// The file container for all test cell related settings
        /// </summary>
        public IFileContainer TestCellsContainer
        {
            get { return _testCellsContainer; }
           private set
            {
                // The property change notification is raised only when the reference actually
                // changes.
                if (Equals(_testCellsContainer, value)) return;
                _testCellsContainer = value;
                OnPropertyChanged("TestCellsContainer");
            }
        }

        /// <summary>
        /// The list of test cell plugins
        /// </summary>
        public Dictionary<ITestCellPlugin, List<ITestCell<ITestCellSettings>>> TestCells
        {
            get { return _testCells; }
            private set
            {
                if (Equals(_testCells, value)) return;
                _testCells = value;
                OnPropertyChanged("TestCells");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the TestCellsManager
        /// </summary>
        public override void Initialize(GlobalDataManagerBase globalDataManager)
        {
            // The base initialization runs first so that the manager is set up before the event
            // handler that depends on it is registered.
            base.Initialize(globalDataManager);

            // init test cell list
            TestCells = new Dictionary<ITestCellPlugin, List<ITestCell<ITestCellSettings>>>();

            // init file container after file manager available
            globalDataManagerReadyHandler = new GlobalEventHandler(this, s =>
            {
                // open container
                TestCellsContainer = SpectanoApp.Current.GlobalDataManager.File.OpenContainer("TestCells");

                // init settings
                foreach (var c in TestCells)
                    c.Value.ForEach(t=>t.InitializeFile(TestCellsContainer));

            }, EventPriorities.TestCellsInitialized, false);

            // register initialization
            SpectanoApp.Current.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);

            // end the initialization
            EndInitialization();
        }

        /// <summary>
        /// Gets the test cell type plugin that belongs to the settings identified by its guid or null if none was found
        /// </summary>
        public ITestCellPlugin GetTestCellType(Guid? testCellSettingsId)
        {
            // A null or empty id is answered with null here, before any search. Without this
            // check, an empty Guid could match cells whose settings Id is empty.
            if (testCellSettingsId == null || testCellSettingsId == Guid.Empty)
                return null;

            // search for test cell settings
            return TestCells.FirstOrDefault(
                c => c.Value.Any(
                    s => s.Settings.Id == testCellSettingsId)).Key;
        }

        /// <summary>
        /// Returns True, if current electrode plugin type of disk electrodes is plugged.
        /// </summary>
        public bool IsDiskType(Guid? testCellSettingsId)
        {
            if (testCellSettingsId == null || testCellSettingsId == Guid.Empty)
                return false;

            // A settings id that matches no cell makes GetTestCellType return null, which is
            // answered with false; the same holds for the other type checks. DSH100 cells count
            // as disk type, so IsDiskType is true for both kinds.
            var type = GetTestCellType(testCellSettingsId);
            return type != null && (type.Id == CommonDefinitions.DiskElectrodesPluginId || type.Id == CommonDefinitions.Dsh100ElectrodesPluginId);
        }

        /// <summary>
        /// Returns True, if current electrode plugin type of DSH100 electrodes is plugged.
        /// </summary>
        public bool IsDsh100Type(Guid? testCellSettingsId)
        {
            // The same guard is used for IsDsh100Type, IsOthersType and IsCylindricalType: an
            // unset id returns false without a lookup.
            if (testCellSettingsId == null || testCellSettingsId == Guid.Empty)
                return false;

            var type = GetTestCellType(testCellSettingsId);
            return type != null && type.Id == CommonDefinitions.Dsh100ElectrodesPluginId;
        }

        /// <summary>
        /// Returns True, if current electrode plugin type is others.
        /// </summary>
        public bool IsOthersType(Guid? testCellSettingsId)
        {
            if (testCellSettingsId == null || testCellSettingsId == Guid.Empty)
                return false;

            var type = GetTestCellType(testCellSettingsId);
            return type != null && type.Id == CommonDefinitions.OthersPluginId;
        }

        /// <summary>
        /// Returns True, if current electrode plugin type is cylindrical electrodes.
        /// </summary>
        public bool IsCylindricalType(Guid? testCellSettingsId)
        {
            if (testCellSettingsId == null || testCellSettingsId == Guid.Empty)
                return false;

            var type = GetTestCellType(testCellSettingsId);
            return type != null && type.Id == CommonDefinitions.CylindricalElectrodesPluginId;
        }

        /// <summary>
        /// Gets the test cell that belongs to the settings identified by its guid or null if none was found
        /// </summary>
        public ITestCell<ITestCellSettings> GetTestCell(Guid? testCellSettingsId)
        {
            if (testCellSettingsId == null || testCellSettingsId == Guid.Empty)
                return null;

            // search for test cell settings            
            return TestCells.SelectMany(cells => cells.Value)
                .FirstOrDefault(cell => cell.Settings.Id == testCellSettingsId);
        }
      
        /// <summary>
        /// Gets the test cell that belongs to the settings identified by its guid or the default test cell
        /// </summary>
        public ITestCell<ITestCellSettings> GetTestCellOrDefault(Guid? testCellSettingsId)
        {
            // An unknown, null or empty id falls back to the default cell.
            var cell = GetTestCell(testCellSettingsId);

            // if possible get default
            if (cell == null)
                cell = GetDefaultTestCell();

            return cell;
        }

        /// <summary>
        /// Gets the test cells of the specific test cell type
        /// </summary>
        public IEnumerable<ITestCell<ITestCellSettings>> GetSpecificTestCells(Guid? testCellTypeId, bool hasGuardRing, bool isCoated)
        {
            if (testCellTypeId == null || testCellTypeId == Guid.Empty)
                return Enumerable.Empty<ITestCell<ITestCellSettings>>();

            // search for test cell settings
            var cells = TestCells.FirstOrDefault(t => t.Key.Id.Equals(testCellTypeId)).Value;
            if (cells == null)
                return Enumerable.Empty<ITestCell<ITestCellSettings>>();
            return
                cells
                    .Where(c => c.IsCoated == isCoated && c.HasGuardRing == hasGuardRing);

        }

        /// <summary>
        /// Gets the first test cell of the specific test cell type or null in case none was found
        /// </summary>
        public ITestCell<ITestCellSettings> GetFirstTestCell(Guid? testCellTypeId, bool hasGuardRing, bool isCoated)
        {
            // Cells are returned in the order they appear in the plugin's list, so the first match
            // depends on that order.
            return
                GetSpecificTestCells(testCellTypeId, hasGuardRing, isCoated)
                    .FirstOrDefault();

        }
        /// <summary>
        /// Gets the default test cell
        /// </summary>
        public ITestCell<ITestCellSettings> GetDefaultTestCell()
        {
            // The default is the first DSH100 cell that has a guard ring and is coated; it is null
            // when no such cell is registered, so GetTestCellOrDefault can still return null.
            return GetFirstTestCell(DefaultTestCellType, true, true);
        }

        /// <summary>
        /// Static readonly and initialized from CommonDefinitions when the type is first used, so
        /// every manager shares the same default cell type.
        /// </summary>
        public static readonly Guid DefaultTestCellType = CommonDefinitions.Dsh100ElectrodesPluginId;
        #endregion

        #region Destructors
        protected override void Dispose(bool disposing)
        {
            // The handler is removed only when disposing explicitly, not from a finalizer, because
            // SpectanoApp.Current may already be gone by then.
            if (disposing)
                // remove initialization handler
                SpectanoApp.Current.GlobalDataManagerReady.Remove(globalDataManagerReadyHandler);


            // The base dispose always runs, whether disposing is true or false.
            base.Dispose(disposing);
        }
        #endregion
    }
}
