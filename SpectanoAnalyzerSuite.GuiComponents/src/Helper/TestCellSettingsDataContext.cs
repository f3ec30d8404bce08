using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.TestCells.Common;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SolbeLor.Tools.PluginManagement;
using SpectanoAnalyzerSuite.TestCells.Others;
using SpectanoAnalyzerSuite.TestCells.DiskElectrodes;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    /// <summary>
    /// View model of the <see cref="TestCellSettings"/> for the SettingsView
    /// </summary>
    public class TestCellSettingsDataContext : INotifyPropertyChanged
    {
        #region FIELDS

        /// <summary>
        /// Created here so the Clear calls in UpdateTestCellTypes and UpdateDataContext have a
        /// collection before any setter is used.
        /// </summary>
        private ObservableCollection<ITestCellPlugin> mAvailableTestCellTypes = new ObservableCollection<ITestCellPlugin>();
        private ObservableCollection<ITestCell<ITestCellSettings>> mAvailableTestCells = new ObservableCollection<ITestCell<ITestCellSettings>>();

        private ISpectanoApp mSpectanoApplication;
        private ITestCellPlugin mSelectedTestCellType;
        private bool mHasDiskGuardRing;
        private bool mHasDsh100GuardRing;
        private bool mIsDsh100Coated;
        private bool mIsDsh100GuardRingVisible;
        private bool mIsDsh100GuardRingEnabled;
        private bool mIsDsh100CoatingVisible;
        private bool mIsDiskCoated;
        private bool mIsDiskGuardRingVisible;
        private bool mIsDiskCoatingVisible;
        private bool mHasCylindricalGuardRing;
        private bool mIsCylindricalCoated;
        private bool mIsCylidricalGuardRingVisible;
        private bool mIsCylidricalCoatingVisible;
        private bool mHasOthersGuardRing;
        private bool mIsOthersCoated;
        private bool mIsOthersGuardRingVisible;
        private bool mIsOthersCoatingVisible;
        private ITestCell<ITestCellSettings> mSelectedTestCell;

        #endregion //FIELDS

        #region PROPERTIES

        /// <summary>
        /// Gets the bindable version of the <see cref="TestCellSettings"/>
        /// </summary>
        public TestCellSettings TestCellSettings { get; }

        /// <summary>
        /// Gets the application
        /// </summary>
        public ISpectanoApp SpectanoApplication
        {
            get { return mSpectanoApplication; }
            private set
            {
                if (Equals(mSpectanoApplication, value)) return;
                mSpectanoApplication = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected <see cref="ITestCellPlugin"/>
        /// </summary>
        public ITestCellPlugin SelectedTestCellType
        {
            get { return mSelectedTestCellType; }
            set
            {
                // Returning on an equal value keeps a repeated selection from starting another
                // lookup through HandlePropertyChanged.
                if (Equals(mSelectedTestCellType, value)) return;
                mSelectedTestCellType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.TestCells.DiskElectrodes.DiskElectrodes"/> test cell
        /// </summary>
        public bool HasDiskGuardRing
        {
            get { return mHasDiskGuardRing; }
            set
            {
                if (mHasDiskGuardRing == value) return;
                mHasDiskGuardRing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.Dsh100Electrodes.Dsh100Electrodes"/> test cell
        /// </summary>
        public bool HasDsh100GuardRing
        {
            get { return mHasDsh100GuardRing; }
            set
            {
                if (mHasDsh100GuardRing == value) return;
                mHasDsh100GuardRing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the Coating Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.Dsh100Electrodes.Dsh100Electrodes"/> test cell
        /// </summary>
        public bool IsDsh100Coated
        {
            get { return mIsDsh100Coated; }
            set
            {
                if (mIsDsh100Coated == value) return;
                mIsDsh100Coated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option is visible for the
        /// <see cref="SpectanoAnalyzerSuite.Dsh100Electrodes.Dsh100Electrodes"/> test cell
        /// </summary>
        public bool IsDsh100GuardRingVisible
        {
            get { return mIsDsh100GuardRingVisible; }
            set
            {
                if (mIsDsh100GuardRingVisible == value) return;
                mIsDsh100GuardRingVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option is enabled for the
        /// <see cref="SpectanoAnalyzerSuite.Dsh100Electrodes.Dsh100Electrodes"/> test cell
        /// </summary>
        public bool IsDsh100GuardRingEnabled
        {
            get { return mIsDsh100GuardRingEnabled; }
            set
            {
                if (mIsDsh100GuardRingEnabled == value) return;
                mIsDsh100GuardRingEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the Coating Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.Dsh100Electrodes.Dsh100Electrodes"/> test cell
        /// </summary>
        public bool IsDsh100CoatingVisible
        {
            get { return mIsDsh100CoatingVisible; }
            set
            {
                if (mIsDsh100CoatingVisible == value) return;
                mIsDsh100CoatingVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the Coating Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.TestCells.DiskElectrodes.DiskElectrodes"/> test cell
        /// </summary>
        public bool IsDiskCoated
        {
            get { return mIsDiskCoated; }
            set
            {
                if (mIsDiskCoated == value) return;
                mIsDiskCoated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.TestCells.DiskElectrodes.DiskElectrodes"/> test cell
        /// </summary>
        public bool IsDiskGuardRingVisible
        {
            get { return mIsDiskGuardRingVisible; }
            set
            {
                if (mIsDiskGuardRingVisible == value) return;
                mIsDiskGuardRingVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the Coating Option for the
        /// <see cref="SpectanoAnalyzerSuite.TestCells.DiskElectrodes.DiskElectrodes"/> test cell.
        /// </summary>
        public bool IsDiskCoatingVisible
        {
            get { return mIsDiskCoatingVisible; }
            set
            {
                if (mIsDiskCoatingVisible == value) return;
                mIsDiskCoatingVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.CylindricalElectrodes.CylindricalElectrodes"/> test cell
        /// </summary>
        public bool HasCylindricalGuardRing
        {
            get { return mHasCylindricalGuardRing; }
            set
            {
                if (mHasCylindricalGuardRing == value) return;
                mHasCylindricalGuardRing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the Coating Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.CylindricalElectrodes.CylindricalElectrodes"/> test cell
        /// </summary>
        public bool IsCylindricalCoated
        {
            get { return mIsCylindricalCoated; }
            set
            {
                if (mIsCylindricalCoated == value) return;
                mIsCylindricalCoated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.CylindricalElectrodes.CylindricalElectrodes"/> test cell.
        /// </summary>
        public bool IsCylidricalGuardRingVisible
        {
            get { return mIsCylidricalGuardRingVisible; }
            set
            {
                if (mIsCylidricalGuardRingVisible == value) return;
                mIsCylidricalGuardRingVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the Coating Option for the
        /// <see cref="SpectanoAnalyzerSuite.CylindricalElectrodes.CylindricalElectrodes"/> test cell.
        /// </summary>
        public bool IsCylidricalCoatingVisible
        {
            get { return mIsCylidricalCoatingVisible; }
            set
            {
                if (mIsCylidricalCoatingVisible == value) return;
                mIsCylidricalCoatingVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.TestCells.Others.Others"/> test cell
        /// </summary>
        public bool HasOthersGuardRing
        {
            get { return mHasOthersGuardRing; }
            set
            {
                if (mHasOthersGuardRing == value) return;
                mHasOthersGuardRing = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the Coating Option should be shown for the
        /// <see cref="SpectanoAnalyzerSuite.TestCells.Others.Others"/> test cell
        /// </summary>
        public bool IsOthersCoated
        {
            get { return mIsOthersCoated; }
            set
            {
                if (mIsOthersCoated == value) return;
                mIsOthersCoated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the GuardRing Option should be shown for the
        /// <see cref="Others"/> test cell.
        /// </summary>
        public bool IsOthersGuardRingVisible
        {
            get { return mIsOthersGuardRingVisible; }
            set
            {
                if (mIsOthersGuardRingVisible == value) return;
                mIsOthersGuardRingVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets an indicator if the Coating Option for the
        /// <see cref="Others"/> test cell.
        /// </summary>
        public bool IsOthersCoatingVisible
        {
            get { return mIsOthersCoatingVisible; }
            set
            {
                if (mIsOthersCoatingVisible == value) return;
                mIsOthersCoatingVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected <see cref="ITestCell{ITestCellSettings}"/>
        /// </summary>
        public ITestCell<ITestCellSettings> SelectedTestCell
        {
            get { return mSelectedTestCell; }
            set
            {
                // This equality check ends the reentrant call started when UpdateDataContext
                // assigns the same cell again.
                if (Equals(mSelectedTestCell, value)) return;
                mSelectedTestCell = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available <see cref="ITestCellPlugin"/>s
        /// </summary>
        public ObservableCollection<ITestCellPlugin> AvailableTestCellTypes
        {
            get { return mAvailableTestCellTypes; }
            set
            {
                // Replacing the collection raises PropertyChanged, but HandlePropertyChanged does
                // not handle that name, so no lookup follows.
                if (Equals(mAvailableTestCellTypes, value)) return;
                mAvailableTestCellTypes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the available <see cref="ITestCell{ITestCellSettings}"/>s
        /// </summary>
        public ObservableCollection<ITestCell<ITestCellSettings>> AvailableTestCells
        {
            get { return mAvailableTestCells; }
            set
            {
                if (Equals(mAvailableTestCells, value)) return;
                mAvailableTestCells = value;
                OnPropertyChanged();
            }
        }

        #endregion //PROPERTIES

        #region INotifyPropertyChanged

        /// <summary>
        /// Event to be fired if properties of this instance change 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires the PropertyChanged event if an observable variable has changed.
        /// </summary>
        /// <param name="propertyName"></param>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged.Raise(this, propertyName);
        }

        #endregion

        #region CtorHelpers

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="testCellSettings">Required <see cref="TestCellSettings"/></param>
        /// <param name="spectanoApp"></param>
        public TestCellSettingsDataContext(TestCellSettings testCellSettings, ISpectanoApp spectanoApp)
        {
            // Both values must be assigned before the updates below, which read the settings and
            // the application's TestCellsManager.
            this.TestCellSettings = testCellSettings;
            this.SpectanoApplication = spectanoApp;

            UpdateTestCellTypes();
            // Passes the persisted id so the screen opens on the stored cell instead of the first
            // cell of the type.
            UpdateTestCells(SelectedTestCellType, TestCellSettings.SelectedTestCellSettingsId);

            // Subscribed only after the initial load, so the property sets made by the two calls
            // above do not loop back into HandlePropertyChanged. If this moved earlier, every set
            // during construction would start another lookup.
            this.PropertyChanged += TestCellSettingsDataContext_PropertyChanged;
        }

        #endregion

        #region DataContext functions
        /// <summary>
        /// Helperfunction to handle property changed event for desired variables
        /// </summary>
        /// <param name="propertyName"></param>
        private void HandlePropertyChanged(string propertyName)
        {
            // Only the listed names start an update. Visibility, enabled and collection properties
            // are ignored, so setting them never triggers a lookup.
            switch (propertyName)
            {
                case nameof(HasDiskGuardRing):
                case nameof(IsDiskCoated):
                {
                    // Always passes SelectedTestCellType, not a type derived from the flags that
                    // changed.
                    UpdateTestCells(SelectedTestCellType, HasDiskGuardRing, IsDiskCoated);
                    break;
                }
                case nameof(HasDsh100GuardRing):
                case nameof(IsDsh100Coated):
                {
                    UpdateTestCells(SelectedTestCellType, HasDsh100GuardRing, IsDsh100Coated);
                    break;
                }
                case nameof(HasCylindricalGuardRing):
                case nameof(IsCylindricalCoated):
                {
                    UpdateTestCells(SelectedTestCellType, HasCylindricalGuardRing, IsCylindricalCoated);
                    break;
                }
                case nameof(HasOthersGuardRing):
                case nameof(IsOthersCoated):
                {
                    UpdateTestCells(SelectedTestCellType, HasOthersGuardRing, IsOthersCoated);
                    break;
                }
                case nameof(SelectedTestCellType):
                {
                    // Guid.Empty means "no particular cell". GetTestCellById then restores the
                    // cell last stored for the new type, or falls back to that type's first or
                    // default cell.
                    UpdateTestCells(SelectedTestCellType, (Guid?)Guid.Empty);
                    break;
                }
                case nameof(SelectedTestCell):
                {
                    UpdateTestCells(SelectedTestCell);
                    break;
                }
            }
        }

        /// <summary>
        /// Event handler for PropertyChanged event of <see cref="TestCellSettings"/>.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TestCellSettingsDataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This handler listens to this instance's own event, so every setter in the class
            // feeds back into HandlePropertyChanged. The early return on an equal value in each
            // setter is what ends these chains.
            HandlePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// Available TestCellTypes are updated and assigned to 
        /// <see cref="AvailableTestCellTypes"/>.
        /// </summary>
        private void UpdateTestCellTypes()
        {
            TestCellsManager manager = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();
            // Cleared and refilled instead of replaced, so controls bound to this collection
            // instance see the change through its collection notifications.
            AvailableTestCellTypes.Clear();
            manager.TestCells.Keys.ToList().ForEach(type => AvailableTestCellTypes?.Add(type));

            ITestCellPlugin testCellType = manager.GetTestCellType(TestCellSettings.SelectedTestCellSettingsId);
            // When the stored id belongs to no registered type, the default type is used. If no
            // registered type has the default id either, this stays null and the UpdateTestCells
            // call in the constructor returns early, leaving AvailableTestCells empty.
            this.SelectedTestCellType = testCellType ?? GetDefaultTestCellType();
        }

        /// <summary>
        /// Available <see cref="ITestCell{ITestCellSettings}"/>s are updated and assigned to
        /// <see cref="AvailableTestCells"/> based on the given <paramref name="testCellType"/>.
        /// </summary>
        /// <param name="testCellType">Type of the <see cref="ITestCellPlugin"/></param>
        /// <param name="testCellSettingsId">Id of the selected <see cref="ITestCell{ITestCellSettings}"/></param>
        private void UpdateTestCells(ITestCellPlugin testCellType, Guid? testCellSettingsId = default(Guid?))
        {
            // A null type, possible when no default type exists, leaves the view model unchanged.
            if (testCellType == null)
            {
                return;
            }

            var testCell = GetTestCellById(testCellType, testCellSettingsId);
            UpdateDataContext(testCellType, testCell);
        }
        
        /// <summary>
        /// Available <see cref="ITestCell{ITestCellSettings}"/>s are updated and assigned to
        /// <see cref="AvailableTestCells"/> for the <paramref name="testCell"/> plugin
        /// </summary>
        /// <param name="testCell">Required testCell</param>
        private void UpdateTestCells(ITestCell<ITestCellSettings> testCell)
        {
            if (testCell == null)
            {
                return;
            }
            // The type is taken from the cell's own settings id, not from SelectedTestCellType, so
            // the options shown follow the cell that was picked.
            var testCellType = SpectanoApplication.GlobalDataManager
                .Get<TestCellsManager>().GetTestCellType(testCell.Settings.Id);

            UpdateDataContext(testCellType, testCell);
        }

        /// <summary>
        /// Helperfunction to update DataContext based on testcell settings
        /// </summary>
        /// <param name="testCellType"></param>
        /// <param name="theTestCell"></param>
        private void UpdateDataContext(ITestCellPlugin testCellType,
            ITestCell<ITestCellSettings> theTestCell)
        {
            // With no type or no cell nothing is changed: the previous list, selection and stored
            // ids stay as they were.
            if (testCellType == null || theTestCell == null)
            {
                return;
            }

            TestCellsManager manager = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();
            // Refilled in place for the same reason as the type list. It holds only cells of this
            // type that share the chosen cell's guard ring and coating configuration.
            AvailableTestCells.Clear();
            manager.GetSpecificTestCells(testCellType.Id, theTestCell.HasGuardRing, theTestCell.IsCoated)
                .ToList().ForEach(c => AvailableTestCells.Add(c));

            // Setting this raises PropertyChanged, which reenters through HandlePropertyChanged
            // into UpdateTestCells(ITestCell) and runs this method again for the same cell before
            // the lines below execute. The nested run finds the value unchanged and does not
            // recurse further, but it rebuilds the list above a second time.
            this.SelectedTestCell = theTestCell;

            // Reads SelectedTestCell rather than theTestCell, so the stored id follows whichever
            // cell the nested updates started by the assignment above ended on.
            // GetTestCellByBehavior and GetTestCellById read this per-type entry later to restore
            // the last choice for the type.
            TestCellSettings.SelectedTestCellSettings[testCellType.Id] = SelectedTestCell.Settings.Id;
            // Written only when it differs, so an id that is already stored is not assigned again.
            if (TestCellSettings.SelectedTestCellSettingsId != SelectedTestCell.Settings.Id)
            {
                TestCellSettings.SelectedTestCellSettingsId = SelectedTestCell.Settings.Id;
            }

            UpdateCoatingAndGuardRing(testCellType, theTestCell);
        }

        /// <summary>
        /// Helperfunction to update HasGuardRing an IsCoated based on current selected 
        /// testCellType and testCell in DataContext
        /// </summary>
        /// <param name="testCellType"></param>
        /// <param name="theTestCell"></param>
        private void UpdateCoatingAndGuardRing(ITestCellPlugin testCellType,
            ITestCell<ITestCellSettings> theTestCell)
        {
            // Everything is hidden first so that only the options of the matching type are shown
            // afterwards. A type that matches none of the branches ends with all options hidden
            // and the Dsh100 guard ring disabled. The Has and Is flags of the other types are not
            // reset and keep their last values.
            HideCoatingAndGuardSettings();
            if (testCellType is Others)
            {
                // Each flag set that changes a value raises PropertyChanged and starts a lookup in
                // HandlePropertyChanged. That lookup uses both flags of the pair as they stand at
                // that moment.
                HasOthersGuardRing = theTestCell.HasGuardRing;
                IsOthersCoated = theTestCell.IsCoated;
                IsOthersGuardRingVisible = testCellType.SupportsGuardRings;
                IsOthersCoatingVisible = testCellType.SupportsCoating;
            }
            else if (testCellType is DiskElectrodes)
            {
                HasDiskGuardRing = theTestCell.HasGuardRing;
                IsDiskCoated = theTestCell.IsCoated;
                IsDiskGuardRingVisible = testCellType.SupportsGuardRings;
                IsDiskCoatingVisible = testCellType.SupportsCoating;
            }
            else if (testCellType is SpectanoAnalyzerSuite.Dsh100Electrodes.Dsh100Electrodes)
            {
                HasDsh100GuardRing = theTestCell.HasGuardRing;
                IsDsh100Coated = theTestCell.IsCoated;
                IsDsh100GuardRingVisible = testCellType.SupportsGuardRings;
                // Enabled is the inverse of the read-only flag, so a read-only guard ring option
                // stays visible but cannot be changed.
                IsDsh100GuardRingEnabled = !testCellType.SupportsGuardRingsReadOnly;
                IsDsh100CoatingVisible = testCellType.SupportsCoating;
            }
            else if (testCellType is SpectanoAnalyzerSuite.CylindricalElectrodes.CylindricalElectrodes)
            {
                HasCylindricalGuardRing = theTestCell.HasGuardRing;
                IsCylindricalCoated = theTestCell.IsCoated;
                IsCylidricalGuardRingVisible = testCellType.SupportsGuardRings;
                IsCylidricalCoatingVisible = testCellType.SupportsCoating;
            }
        }

        /// <summary>
        /// Helperfunction to hide all coating/guardring settings properties 
        /// </summary>
        private void HideCoatingAndGuardSettings()
        {
            IsCylidricalGuardRingVisible = false;
            IsCylidricalCoatingVisible = false;
            IsOthersGuardRingVisible = false;
            IsOthersCoatingVisible = false;
            IsDiskGuardRingVisible = false;
            IsDiskCoatingVisible = false;
            IsDsh100GuardRingVisible = false;
            // Reset together with the visibility flags, so the Dsh100 guard ring is only enabled
            // after its branch has run.
            IsDsh100GuardRingEnabled = false;
            IsDsh100CoatingVisible = false;
        }

        /// <summary>
        /// Available <see cref="ITestCell{ITestCellSettings}"/>s are updated and assigned to
        /// <see cref="AvailableTestCells"/> based on the given <paramref name="testCellType"/>,
        /// <paramref name="hasGuardRing"/> and <paramref name="isCoated"/>.
        /// </summary>
        /// <param name="testCellType">Type of the <see cref="ITestCellPlugin"/></param>
        /// <param name="hasGuardRing">Indicator if <see cref="ITestCell{ITestCellSettings}"/> has a GuardRing</param>
        /// <param name="isCoated">Indicator if <see cref="ITestCell{ITestCellSettings}"/> is coated</param>
        private void UpdateTestCells(ITestCellPlugin testCellType, bool hasGuardRing = false,
            bool isCoated = false)
        {
            if (testCellType == null)
            {
                return;
            }

            // Flag changes go through GetTestCellByBehavior, so the cell remembered for the type
            // is preferred when its configuration matches the requested one.
            var testCell = GetTestCellByBehavior(testCellType, hasGuardRing, isCoated);
            UpdateDataContext(testCellType, testCell);
        }

        /// <summary>
        /// Gets the appropriate TestCell based on the given parameters. If a <see cref="ITestCell{ITestCellSettings}"/>
        /// with the <paramref name="hasGuardRing"/> and <paramref name="isCoated"/> configuration was used before, it is
        /// returned. If not, the first one specified in the <see cref="TestCellsManager"/> will be returned.
        /// </summary>
        /// <param name="testCellType">Type of the <see cref="ITestCellPlugin"/></param>
        /// <param name="hasGuardRing">Indicator if <see cref="ITestCell{ITestCellSettings}"/> has a GuardRing</param>
        /// <param name="isCoated">Indicator if <see cref="ITestCell{ITestCellSettings}"/> is coated</param>
        /// <returns></returns>
        private ITestCell<ITestCellSettings> GetTestCellByBehavior(IPlugin testCellType,
            bool hasGuardRing = false, bool isCoated = false)
        {
            // The per-type entry holds the id last written by UpdateDataContext. When a flag is
            // toggled back, this returns the cell chosen before rather than the first cell of that
            // configuration.
            var manager = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();

            //Check if for the given plugin already some settings were configured
            if (TestCellSettings.SelectedTestCellSettings.ContainsKey(testCellType.Id))
            {
                //Check if already used configuration matches the requested configuration
                var alreadyUsed = manager.GetTestCell(TestCellSettings.SelectedTestCellSettings[testCellType.Id]);
                if (alreadyUsed != null && alreadyUsed.HasGuardRing == hasGuardRing && alreadyUsed.IsCoated == isCoated)
                {
                    return alreadyUsed;
                }
            }

            //If not, return just the first one of the specified plugin-type
            return manager.GetFirstTestCell(testCellType.Id, hasGuardRing, isCoated);
        }

        /// <summary>
        /// Gets the appropriate TestCell based on the given parameters. If no info given with the
        /// <paramref name="testCellSettingsId"/> it returns the first TestCell of the given 
        /// <paramref name="testCellType"/>
        /// </summary>
        /// <param name="testCellType"></param>
        /// <param name="testCellSettingsId">Id of the <see cref="ITestCell{ITestCellSettings}"/></param>
        /// <returns></returns>
        private ITestCell<ITestCellSettings> GetTestCellById(ITestCellPlugin testCellType,
            Guid? testCellSettingsId = default(Guid?))
        {
            var manager = SpectanoApplication.GlobalDataManager.Get<TestCellsManager>();

            // Null and Guid.Empty are treated alike as "no id given".
            if (!testCellSettingsId.HasValue || testCellSettingsId.Value.Equals(Guid.Empty))
            {
                //Check if for the given plugin already some settings were configured
                if (!TestCellSettings.SelectedTestCellSettings.ContainsKey(testCellType.Id))
                {
                    // The default type goes through GetDefaultTestCell. Any other type gets its
                    // first cell that matches the plugin's default guard ring and coating values.
                    return testCellType.Id != TestCellsManager.DefaultTestCellType
                        ? manager.GetFirstTestCell(
                            testCellType.Id,
                            testCellType.DefaultValueGuardRings,
                            testCellType.DefaultValueCoating)
                        : manager.GetDefaultTestCell();
                }

                //Use already configured TestCellSettings
                testCellSettingsId = TestCellSettings.SelectedTestCellSettings[testCellType.Id];
            }
            // A stored or passed id is looked up directly. If this gives null, UpdateDataContext
            // returns without touching the lists or the selection.
            return manager.GetTestCell(testCellSettingsId);
        }

        /// <summary>
        /// Returns null when no registered type carries TestCellsManager.DefaultTestCellType as its
        /// id.
        /// </summary>
        private ITestCellPlugin GetDefaultTestCellType()
        {
            return SpectanoApplication.GlobalDataManager
                .Get<TestCellsManager>().TestCells
                .Keys.FirstOrDefault(type => type.Id.Equals(TestCellsManager.DefaultTestCellType));
        }

        #endregion
    }
}
