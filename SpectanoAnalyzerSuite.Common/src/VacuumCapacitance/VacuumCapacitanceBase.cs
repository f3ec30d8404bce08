/*
 * Provides the serialisable base for vacuum capacitance variants, linking each instance to a test
 * cell through RelatedTestCellSettingsId and a TestCellsManager. The test cell is resolved only
 * when both the manager and a non-empty id are known. The instance then listens to that cell's
 * settings as well as to its own PropertyChanged, and every change runs ValidateCustomAttributes
 * and then AdaptCustomAttributes. Reflected property and attribute lists are built lazily, but
 * only after the protected Initialize() has created the Lazy wrappers.
 */
using SolbeLor.Tools.FileManagement.FileContent;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace SpectanoAnalyzerSuite.Common.VacuumCapacitance {
  /// <summary>
  /// Lets XmlSerializer write and read the three concrete variants through a VacuumCapacitanceBase
  /// reference.
  /// </summary>
  [XmlInclude(typeof(OtherVacuumCapacitance))]
  [XmlInclude(typeof(DiskVacuumCapacitance))]
  [XmlInclude(typeof(CylindricalVacuumCapacitance))]
  public abstract class VacuumCapacitanceBase : FileContentBase, IVacuumCapacitance, ICloneable<VacuumCapacitanceBase> {

    /// <summary>
    /// Created in the protected Initialize(); until that runs both fields are null, so
    /// VacuumCapacitanceProperties throws while VacuumCapacitanceParameters returns null.
    /// </summary>
    private Lazy<List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>>> vacuumCapacitanceParameters;
    private Lazy<List<PropertyInfo>> vacuumCapacitanceProperties;

    public event EventHandler<EventArgs<TestCellSettingParameterBaseAttribute>> AttributeChanged;

    [XmlIgnore]
    public List<PropertyInfo> VacuumCapacitanceProperties {
      get {
        return vacuumCapacitanceProperties.Value;
      }
    }

    [XmlIgnore]
    public List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>> VacuumCapacitanceParameters {
      get {
        return (this.vacuumCapacitanceParameters?.Value);
      }
    }
    public abstract double? VacuumCapacity { get; set; }

    public abstract VacuumCapacitanceBase Clone();

    public virtual void AdaptCustomAttributes() {
    }

    public virtual void ValidateCustomAttributes() {
    }

    /// <summary>
    /// The manager is stored first because InitializeTestCell only resolves a cell when a manager
    /// is present; the current id is then used for the lookup.
    /// </summary>
    public virtual void Initialize(TestCellsManager testCellsManager) {
      TestCellsManager = testCellsManager;
      InitializeTestCell(testCellsManager, RelatedTestCellSettingsId);
    }

    protected VacuumCapacitanceBase() {
      // Routes the object's own property changes through validation and attribute adaptation, the
      // same handler that the linked settings use.
      PropertyChanged += Settings_PropertyChanged;
    }

    public override string Name { get; }
    private Guid relatedTestCellSettingsId;

    public Guid RelatedTestCellSettingsId {
      get => this.relatedTestCellSettingsId;
      set {

        if (relatedTestCellSettingsId != value) {

          // Runs before the field is updated: it unhooks the old cell's settings and, when a
          // manager exists and the new id is not empty, resolves and hooks the new cell. Without a
          // manager, only the id is stored.
          InitializeTestCell(TestCellsManager, value);

          relatedTestCellSettingsId = value;
          this.OnPropertyChanged("RelatedTestCellSettingsId");
        }
      }
    }

    protected bool HasTestCell => TestCell != null;


    private TestCells.Common.ITestCell<TestCells.Common.ITestCellSettings> _TestCell;
    protected TestCells.Common.ITestCell<TestCells.Common.ITestCellSettings> TestCell {
      get => this._TestCell;
      set {
        if (object.Equals(this._TestCell, value))
          return;

        this._TestCell = value;

        // HasTestCell is derived from TestCell, so it is announced alongside it for bindings.
        base.OnPropertyChanged(nameof(HasTestCell));
        base.OnPropertyChanged(nameof(TestCell));
      }
    }

    private TestCellsManager _TestCellsManager;
    protected TestCellsManager TestCellsManager {
      get => this._TestCellsManager;
      set {
        if (object.Equals(this._TestCellsManager, value))
          return;

        this._TestCellsManager = value;

        base.OnPropertyChanged(nameof(this.TestCellsManager));
      }
    }

    protected override void Initialize() {
      base.Initialize();

      // Lazy defers the reflection until first use; the parameters list reads
      // VacuumCapacitanceProperties, so it relies on the properties wrapper existing too.
      this.vacuumCapacitanceProperties = new Lazy<List<PropertyInfo>>(InitializeVacuumCapacitanceProperties);
      this.vacuumCapacitanceParameters = new Lazy<List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>>>(InitializeVacuumCapacitanceParameters);
    }

    protected virtual void LoadSettings()
    {
    }

    protected virtual List<PropertyInfo> InitializeVacuumCapacitanceProperties() {
      return CreateVacuumCapacitanceProperties();
    }

    protected List<PropertyInfo> CreateVacuumCapacitanceProperties() {
      // Reflects over the runtime type, so subclasses such as OtherVacuumCapacitance contribute
      // their own attributed properties.
      return GetType().GetProperties().ToList();
    }

    protected virtual List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>> InitializeVacuumCapacitanceParameters() {
      return CreateVacuumCapacitanceProperties<TestCellSettingParameterBaseAttribute>();
    }

    /// <summary>
    /// Keeps only properties carrying TAttribute, inherited attributes included. GetCustomAttribute
    /// throws AmbiguousMatchException if a property has more than one matching attribute.
    /// </summary>
    protected List<Tuple<PropertyInfo, TAttribute>> CreateVacuumCapacitanceProperties<TAttribute>() where TAttribute : Attribute {
      return this.VacuumCapacitanceProperties.Select(prop => new {
        prop,
        attribute = prop.GetCustomAttribute<TAttribute>(true)
      }).Where(a => a.attribute != null).Select(a => new Tuple<PropertyInfo, TAttribute>(a.prop, a.attribute)).ToList();
    }

    protected void OnAttributeChanged(TestCellSettingParameterBaseAttribute attribute) {
      this.AttributeChanged?.Invoke(this, new EventArgs<TestCellSettingParameterBaseAttribute>(attribute));
    }

    /// <summary>
    /// Serves both this object's PropertyChanged and the linked settings' PropertyChanged;
    /// validation runs before adaptation.
    /// </summary>
    private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      ValidateCustomAttributes();
      AdaptCustomAttributes();
    }

    private void InitializeTestCell(TestCellsManager testCellManager, Guid testCellSettingsId) {
      // Unsubscribes first so that re-linking never leaves two handlers on the same settings
      // object.
      if (TestCell?.Settings != null)
        TestCell.Settings.PropertyChanged -= this.Settings_PropertyChanged;

      if (testCellManager != null && testCellSettingsId != Guid.Empty) {
        TestCell = testCellManager.GetTestCell(testCellSettingsId);
        TestCell.Settings.PropertyChanged += this.Settings_PropertyChanged;
      }
    }
  }
}
