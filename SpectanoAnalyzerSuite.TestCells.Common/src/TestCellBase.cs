/*
 * Shared base for concrete test cells. Each instance starts with a default-constructed settings
 * object and reflects over that object's runtime type on first access. TestCellSettingsProperties
 * lists its public properties. TestCellParameters and TestCellParameterDescriptions keep only the
 * properties carrying a TestCellSettingParameterBaseAttribute subclass or a DescriptionAttribute,
 * each paired with that attribute. Subclasses supply identity, images, area and the vacuum
 * capacity formula, and may override CalculateSettings so UpdateSettings can swap in a new
 * settings object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public abstract class TestCellBase<TTestCellSettings> : ITestCell<TTestCellSettings> where TTestCellSettings : class, ITestCellSettings, new()
    {
        /// <summary>
        /// Vacuum permittivity in farads per metre, for subclasses' capacity formulas.
        /// </summary>
        protected const double Epsilon0 = 8.854e-12;
        public abstract Guid Id { get; }
        public Guid TestCellGroup { get; protected set; }
        public abstract bool HasGuardRing { get; }
        public abstract bool IsCoated { get; }
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract DrawingImage Image { get; }
        public abstract DrawingImage ImageInverted { get; }
        public abstract Uri ConnectionDiagram { get; }
        /// <summary>
        /// Created before the constructor body runs, so the lazy lists have a settings object to
        /// reflect over.
        /// </summary>
        public TTestCellSettings Settings { get; protected set; } = new TTestCellSettings();
        private readonly Lazy<List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>>> testCellParameter;
        public List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>> TestCellParameters => testCellParameter.Value;
        private readonly Lazy<List<PropertyInfo>> testCellSettingsProperties;
        public List<PropertyInfo> TestCellSettingsProperties => testCellSettingsProperties.Value;
        private readonly Lazy<List<Tuple<PropertyInfo, DescriptionAttribute>>> testCellDescription;
        public List<Tuple<PropertyInfo, DescriptionAttribute>> TestCellParameterDescriptions => testCellDescription.Value;
        public abstract double? Area { get; }
        public abstract bool InitializeFile(IFileContainer file);
        public abstract double? CalculateVacuumCapacity(double? sampleThickness);
        public virtual List<string> FormulaForCalculatingVacuumCapacitance => default;

        protected TestCellBase()
        {
            // Each list is built once, on first read, from Settings as it is at that moment.
            // Replacing Settings later through UpdateSettings does not rebuild them.
            testCellSettingsProperties = new Lazy<List<PropertyInfo>>(InitializeTestCellSettingsProperties);
            testCellParameter = new Lazy<List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>>>(InitializeTestCellParameters);
            testCellDescription = new Lazy<List<Tuple<PropertyInfo, DescriptionAttribute>>>(InitializeTestCellDescriptions);
        }

        /// <summary>
        /// Stores the group and returns the same instance, so the call can be chained after
        /// construction.
        /// </summary>
        public TestCellBase<TTestCellSettings> Initialize(Guid testCellGroup)
        {
            TestCellGroup = testCellGroup;
            return this;
        }

        public void UpdateSettings()
        {
            // The base CalculateSettings returns null, so without an override this throws
            // ArgumentNullException and Settings is left unchanged.
            Settings = CalculateSettings() ?? throw new ArgumentNullException(nameof(Settings));
        }


        protected virtual TTestCellSettings CalculateSettings()
        {
            return default;
        }

        protected virtual List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>> InitializeTestCellParameters()
        {
            return this.CalculateTestCellSettingsProperties<TestCellSettingParameterBaseAttribute>(Settings);
        }

        protected virtual List<PropertyInfo> InitializeTestCellSettingsProperties()
        {
            return CalculateTestCellSettingsProperties(Settings);
        }

        protected virtual List<Tuple<PropertyInfo, DescriptionAttribute>> InitializeTestCellDescriptions()
        {
            return this.CalculateTestCellSettingsProperties<DescriptionAttribute>(Settings);
        }

        /// <summary>
        /// Filters TestCellSettingsProperties, building it first if needed. It keeps properties
        /// that have a TAttribute or a subclass of it, searched with inheritance, and drops
        /// properties without one.
        /// </summary>
        protected List<Tuple<PropertyInfo, TAttribute>> CalculateTestCellSettingsProperties<TAttribute>(object settings)
            where TAttribute : Attribute
        {
            return TestCellSettingsProperties.Select(prop => new { prop, attribute = prop.GetCustomAttribute<TAttribute>(true) })
                .Where(e => e.attribute != null)
                .Select(e => new Tuple<PropertyInfo, TAttribute>(e.prop, e.attribute))
                .ToList();
        }

        protected List<PropertyInfo> CalculateTestCellSettingsProperties(object settings)
        {
            return settings.GetType().GetProperties().ToList();
        }
    }
}
