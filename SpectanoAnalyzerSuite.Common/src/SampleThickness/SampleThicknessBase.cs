/*
 * Models a sample thickness that is tied to one test cell's settings, and provides a factory that
 * builds the matching subclass from those settings. The protected Initialize override creates
 * lazy, reflection-built lists of the runtime type's public properties and their attributes. The
 * numerical attribute found on the SampleThickness property supplies the format that Compare uses
 * to treat values that format alike as equal. Initialize(manager) stores the manager, and setting
 * RelatedTestCellSettingsId then resolves the test cell and listens to its settings. Changes to
 * those settings, and to this object itself, run ValidateCustomAttributes and then
 * AdaptCustomAttributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.TestCells.Common;
using DescriptionAttribute = SpectanoAnalyzerSuite.TestCells.Common.DescriptionAttribute;

namespace SpectanoAnalyzerSuite.Common.SampleThickness
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read these three subclasses wherever the declared
    /// type is this base class.
    /// </summary>
    [XmlInclude(typeof(DiskSampleThickness))]
    [XmlInclude(typeof(CylindricalSampleThickness))]
    [XmlInclude(typeof(OtherSampleThickness))]
    public abstract class SampleThicknessBase : FileContentBase, ISampleThickness, ICloneable<SampleThicknessBase>
    {
        #region FIELDS

        /// <summary>
        /// Holds each public property that carries a TestCellSettingParameterBaseAttribute, found
        /// with inherited attribute lookup and built on first access.
        /// </summary>
        private Lazy<List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>>> sampleThicknessParameters;

        private Lazy<List<PropertyInfo>> sampleThicknessProperties;

        private Lazy<List<Tuple<PropertyInfo, DescriptionAttribute>>> sampleThicknessDescription;

        /// <summary>
        /// Holds the numerical parameter attribute of the SampleThickness property, or null;
        /// FormatString and ShowExponentialSymbols read it.
        /// </summary>
        private Lazy<TestCellSettingNumericalParameterAttribute> sampleThicknessNumericalParameterAttribute;

        /// <summary>
        /// Guid.Empty means not linked; InitializeTestCell skips the lookup for it.
        /// </summary>
        private Guid relatedTestCellSettingsId;

        private ITestCell<ITestCellSettings> testCell;

        private TestCellsManager testCellsManager;

        #endregion

        #region PROPERTIES

        public abstract double? SampleThickness { get; set; }

        public abstract double? SampleThicknessCount { get; set; }

        public Guid RelatedTestCellSettingsId
        {
            get { return relatedTestCellSettingsId; }
            set
            {
                // Returning early on the same id avoids a repeated lookup and a repeated event
                // subscription.
                if (value == relatedTestCellSettingsId) return;

                // The lookup uses the new value before the field is stored, and needs
                // TestCellsManager from Initialize(manager). Without a manager, or with an empty
                // id, only the old settings subscription is removed.
                InitializeTestCell(TestCellsManager, value);

                relatedTestCellSettingsId = value;
                OnPropertyChanged("RelatedTestCellSettingsId");
            }
        }

        [XmlIgnore]
        public List<PropertyInfo> SampleThicknessProperties => sampleThicknessProperties.Value;

        [XmlIgnore]
        public List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>> SampleThicknessParameters => sampleThicknessParameters.Value;

        [XmlIgnore]
        public List<Tuple<PropertyInfo, DescriptionAttribute>> SampleThicknessDescriptions => sampleThicknessDescription.Value;

        public override string Name { get; }

        #endregion

        #region METHODS

        /// <summary>
        /// Calls the per-name Validate for every public property of the runtime type, including
        /// those without parameter attributes.
        /// </summary>
        public override void Validate()
        {
            SampleThicknessProperties.ForEach(p => Validate(p.Name));
        }

        /// <summary>
        /// True, if a format string is defined for the sample thickness.
        /// </summary>
        public bool IsFormatted => !string.IsNullOrEmpty(FormatString);

        public abstract SampleThicknessBase Clone();

        public bool EqualsTo(double? valueToCompare)
        {
            return IsEqual(SampleThickness, valueToCompare);
        }

        /// <summary>
        /// Turns the ArgumentException that Compare throws for one null and one non-null value into
        /// false; two nulls compare equal.
        /// </summary>
        public bool IsEqual(double? firstValue, double? secondValue)
        {
            try
            {
                return Compare(firstValue, secondValue) == 0;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public virtual void AdaptCustomAttributes() { }

        public virtual void ValidateCustomAttributes() { }

        /// <summary>
        /// The manager must be stored first, because InitializeTestCell and the
        /// RelatedTestCellSettingsId setter both depend on it.
        /// </summary>
        public virtual void Initialize(TestCellsManager testCellsManager)
        {
            TestCellsManager = testCellsManager;
            InitializeTestCell(testCellsManager, RelatedTestCellSettingsId);
        }

        public int Compare(double? x, double? y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null && y != null)
            {
                throw new ArgumentException("Cannot compare null against NOT null values.");
            }
            if (x != null && y == null)
            {
                throw new ArgumentException("Cannot compare null against NOT null values.");
            }
            // Both values are non-null here, since the two-null case has already returned 0.
            // Without a format the raw doubles are compared.
            if (!(IsFormatted))
            {
                return ((double)x).CompareTo(y);
            }
            // Both values are rendered with the same format in invariant culture. If the format
            // showed two decimals, for example, 1.234 and 1.2349 would both render as 1.23 and
            // count as equal.
            var dwuConv = new DoubleWithUnitStringConverter(string.Empty, FormatString, ShowExponentialSymbols);
            var firstValue = dwuConv.Convert(x, null, null, System.Globalization.CultureInfo.InvariantCulture);
            var secondValue = dwuConv.Convert(y, null, null, System.Globalization.CultureInfo.InvariantCulture);

            // If the texts differ, or the converter returns null, the comparison falls back to the
            // raw numeric comparison, so 1.23 against 1.24 gives -1.
            if (firstValue != null && firstValue.Equals(secondValue))
            {
                return 0; // the differnce is smaller than the preparation precision - consider them equal
            }
            return ((double)x).CompareTo(y);
        }


        #endregion

        /// <summary>
        /// Contains all additional TestCell settings, needed for formatting and validaton.
        /// </summary>
        protected ITestCell<ITestCellSettings> TestCell
        {
            get { return testCell; }
            set
            {
                if (Equals(testCell, value)) return;
                testCell = value;
                // HasTestCell is derived from TestCell, so listeners are told that it changed as
                // well.
                OnPropertyChanged("HasTestCell");
                OnPropertyChanged("TestCell");
            }
        }

        protected string FormatString
        {
            get
            {
                // Without a numerical attribute there is no format, which makes IsFormatted false
                // and Compare purely numeric.
                if(SampleThicknessNumericalParameterAttribute == null)
                    return null;

                return SampleThicknessNumericalParameterAttribute.FormatString;
            }
        }

        protected bool ShowExponentialSymbols { get
            {
                if (SampleThicknessNumericalParameterAttribute == null)
                    return false;

                return SampleThicknessNumericalParameterAttribute.ShowExponentialSymbols;
            }
            }



        /// <summary>
        /// True if a test cell does exist.
        /// </summary>
        protected bool HasTestCell => TestCell != null;

        private TestCellSettingNumericalParameterAttribute SampleThicknessNumericalParameterAttribute => sampleThicknessNumericalParameterAttribute.Value;

        /// <summary>
        /// The lazies are chained: the numerical attribute reads the parameters, which read the
        /// properties. They must all exist before any of the list properties is accessed.
        /// </summary>
        protected override void Initialize()
        {
            sampleThicknessProperties = new Lazy<List<PropertyInfo>>(CreateSampleThicknessProperties);
            sampleThicknessParameters = new Lazy<List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>>>(InitializeSampleThicknessParameters);
            sampleThicknessDescription = new Lazy<List<Tuple<PropertyInfo, DescriptionAttribute>>>(InitializeSampleThicknessDescriptions);
            sampleThicknessNumericalParameterAttribute = new Lazy<TestCellSettingNumericalParameterAttribute>(InitializeSampleThicknessNumericalParameterAttribute);
            base.Initialize();
        }

        protected TestCellsManager TestCellsManager
        {
            get { return testCellsManager; }
            set
            {
                if (Equals(testCellsManager, value)) return;
                testCellsManager = value;
                OnPropertyChanged("TestCellsManager");
            }
        }

        protected virtual void LoadSettings()
        {
        }

        /// <summary>
        /// Serves both this object's PropertyChanged and the linked settings' PropertyChanged.
        /// Validation always runs before adaptation.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ValidateCustomAttributes();
            AdaptCustomAttributes();
        }

        protected List<PropertyInfo> CreateSampleThicknessProperties()
        {
            // GetType() returns the runtime subclass, so properties declared on the subclass are
            // included.
            return GetType().GetProperties().ToList();
        }

        protected virtual List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>> InitializeSampleThicknessParameters()
        {
            return FindSampleThicknessProperties<TestCellSettingParameterBaseAttribute>();
        }

        protected virtual List<Tuple<PropertyInfo, DescriptionAttribute>> InitializeSampleThicknessDescriptions()
        {
            return FindSampleThicknessProperties<DescriptionAttribute>();
        }

        /// <summary>
        /// Matches the property by the literal name "SampleThickness" and takes the first parameter
        /// attribute on it that is numerical; returns null if there is none.
        /// </summary>
        protected TestCellSettingNumericalParameterAttribute InitializeSampleThicknessNumericalParameterAttribute()
        {
            return
                SampleThicknessParameters.Where(s => s.Item1.Name == "SampleThickness")
                    .Select(kv => kv.Item2)
                    .OfType<TestCellSettingNumericalParameterAttribute>()
                    .FirstOrDefault();
        }

        protected List<Tuple<PropertyInfo, TAttribute>> FindSampleThicknessProperties<TAttribute>()
            where TAttribute : Attribute
        {
            // Pairs each property with its attribute of type TAttribute, inherited ones included,
            // and drops properties that have none.
            return SampleThicknessProperties
                .Select(prop => new { prop, attribute = prop.GetCustomAttribute<TAttribute>(true) })
                .Where(a => a.attribute != null)
                .Select(a => new Tuple<PropertyInfo, TAttribute>(a.prop, a.attribute))
                .ToList();
        }

        protected SampleThicknessBase()
        {
            // Because of this subscription, any change to this object's properties also reruns
            // validation and adaptation.
            PropertyChanged += Settings_PropertyChanged;
        }

        protected void OnAttributeChanged(TestCellSettingParameterBaseAttribute attribute)
        {
            // Lets derived classes report an attribute change to subscribers of AttributeChanged.
            AttributeChanged?.Invoke(this, new EventArgs<TestCellSettingParameterBaseAttribute>(attribute));
        }

        private void InitializeTestCell(TestCellsManager testCellManager, Guid testCellSettingsId)
        {
            // The handler is detached from the previous settings before switching cells, so the
            // old cell no longer triggers validation and handlers are not attached twice.
            if (TestCell?.Settings != null)
            {
                TestCell.Settings.PropertyChanged -= Settings_PropertyChanged;
            }

            if (testCellManager != null && testCellSettingsId != Guid.Empty)
            {
                TestCell = testCellManager.GetTestCell(testCellSettingsId);
                // The settings of the returned test cell are dereferenced directly to attach the
                // handler.
                TestCell.Settings.PropertyChanged += Settings_PropertyChanged;
            }
        }

        public event EventHandler<EventArgs<TestCellSettingParameterBaseAttribute>> AttributeChanged;
    }

    public static class SampleThicknessExtensions
    {
        /// <summary>
        /// Picks the subclass from SampleThicknessType. Initialize runs before the id is set, so
        /// that the id setter can resolve the test cell through the manager.
        /// </summary>
        public static SampleThicknessBase CreateSampleThickness(this TestCellSettingsBase testCellSettings, TestCellsManager testCellManager)
        {
            if (testCellSettings.SampleThicknessType == SpectanoAnalyzerSuite.TestCells.Common.Enumerations.SampleThicknessType.Disk)
            {
                var sampleThickness = new DiskSampleThickness();
                sampleThickness.Initialize(testCellManager);
                sampleThickness.RelatedTestCellSettingsId = testCellSettings.Id;
                return sampleThickness;
            }

            if (testCellSettings.SampleThicknessType == SpectanoAnalyzerSuite.TestCells.Common.Enumerations.SampleThicknessType.Others)
            {
                var plain = new OtherSampleThickness();
                plain.Initialize(testCellManager);
                plain.RelatedTestCellSettingsId = testCellSettings.Id;
                return plain;
            }

            if (testCellSettings.SampleThicknessType == SpectanoAnalyzerSuite.TestCells.Common.Enumerations.SampleThicknessType.Cylindrical)
            {
                var cylindrical = new CylindricalSampleThickness();
                cylindrical.Initialize(testCellManager);
                cylindrical.RelatedTestCellSettingsId = testCellSettings.Id;
                return cylindrical;
            }

            // Any SampleThicknessType other than Disk, Others or Cylindrical produces null, so
            // callers must handle a missing result.
            return null;
        }
    }
}
