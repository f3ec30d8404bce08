/*
 * Labels an editable text settings property. Both constructors throw NotSupportedException when
 * isReadOnly leaves IsReadOnly true. That exception surfaces when the attribute is constructed,
 * for example when it is read through reflection.
 */
using System;
using SpectanoAnalyzerSuite.TestCells.Common.Enumerations;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class TestCellSettingTextualParameterAttribute : TestCellSettingParameterBaseAttribute
    {
        public string FormatString { get; }
        public bool ShowExponentialSymbols { get; }

        #region Constructors

        /// <summary>
        /// Uses the given resource type and, by default, no brackets around the short name.
        /// </summary>
        public TestCellSettingTextualParameterAttribute(Type resourceLocation, string nameKey, string shortNameKey, uint displayPosition, bool isReadOnly = false, DisplayCategories displayCategory = DisplayCategories.None, Enclosures shortNameEnclosures = Enclosures.None)
            : base(resourceLocation, nameKey, shortNameKey, displayPosition, isReadOnly, displayCategory, shortNameEnclosures)
        {
            if (IsReadOnly) { throw new NotSupportedException(nameof(IsReadOnly)); }
        }

        /// <summary>
        /// Uses ControlLabels and the base's default round brackets.
        /// </summary>
        public TestCellSettingTextualParameterAttribute(string nameKey, string shortNameKey, uint displayPosition, bool isReadOnly = false, DisplayCategories displayCategory = DisplayCategories.None)
            : base(nameKey, shortNameKey, displayPosition, isReadOnly, displayCategory)
        {
            if (IsReadOnly) { throw new NotSupportedException(nameof(IsReadOnly)); }
        }

        #endregion

    }
}
