/*
 * Describes a numeric settings property for display. On top of the base label data it holds a
 * value range, an optional unit and format string, and whether exponential symbols are shown. Both
 * constructors resolve labels from ControlLabels. They differ only in whether display widths are
 * given or left at the 150 default.
 */
using System;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class TestCellSettingNumericalParameterAttribute : TestCellSettingParameterBaseAttribute
    {
        /// <summary>
        /// Set only through Initialize, once per constructor, after the base constructor has
        /// resolved the labels.
        /// </summary>
        public double MinimumValue { get; protected set; }
        public double MaximumValue { get; protected set; }
        public string Unit { get; protected set; }
        public string FormatString { get; protected set; }
        public bool ShowExponentialSymbols { get; protected set; }

        #region Constructors

        /// <summary>
        /// Defaults are editable, no unit or format string, category None, exponential symbols
        /// shown and the short name in round brackets.
        /// </summary>
        public TestCellSettingNumericalParameterAttribute(string nameKey, string shortNameKey, double minimumValue, double maximumValue, uint displayPosition, bool isReadOnly = false, string unit = null, DisplayCategories displayCategory = DisplayCategories.None, string formatString = null, bool showExponentialSymbols = true, Enumerations.Enclosures shortNameEnclosure = Enumerations.Enclosures.RoundBrackets)
            : base(nameKey, shortNameKey, displayPosition, isReadOnly, displayCategory, shortNameEnclosure)
        {
            Initialize(minimumValue, maximumValue, unit, formatString, showExponentialSymbols);
        }

        /// <summary>
        /// Same as the constructor above but passes explicit minimum and maximum display widths to
        /// the base.
        /// </summary>
        public TestCellSettingNumericalParameterAttribute(string nameKey, string shortNameKey, double minimumValue, double maximumValue, uint displayPosition, double minimumDisplayWidth, double maximumDisplayWidth, bool isReadOnly = false, string unit = null, DisplayCategories displayCategory = DisplayCategories.None, string formatString = null, bool showExponentialSymbols = true, Enumerations.Enclosures shortNameEnclosure = Enumerations.Enclosures.RoundBrackets)
            : base(nameKey, shortNameKey, displayPosition, minimumDisplayWidth, maximumDisplayWidth, isReadOnly, displayCategory, shortNameEnclosure)
        {
            Initialize(minimumValue, maximumValue, unit, formatString, showExponentialSymbols);
        }
        #endregion

        private void Initialize(double minimumValue, double maximumValue, string unit, string formatString, bool showExponentialSymbols)
        {
            MinimumValue = minimumValue;
            MaximumValue = maximumValue;
            Unit = unit;
            FormatString = formatString;
            ShowExponentialSymbols = showExponentialSymbols;
        }
    }
}
