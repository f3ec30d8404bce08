/*
 * Base for attributes that label a settings property in the test cell UI. A constructor resolves
 * name and short-name resource keys to strings through GetResourceLookup on a resources type,
 * ControlLabels unless one is given. It records read-only state, display position and category,
 * and for single keys also display widths and the short-name bracket style. The single-key path
 * fills Name and ShortName, which Description turns into WPF runs; the multi-key path fills Names,
 * ShortNames and Descriptions. Lookup failures are caught, leaving Name and ShortName set to
 * "Error".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common.Enumerations;
using SpectanoAnalyzerSuite.TestCells.Common.Helper;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    [AttributeUsage(AttributeTargets.Class)]
    public abstract class TestCellSettingParameterBaseAttribute : Attribute
    {
        /// <summary>
        /// IsVisible and IsReadOnly have public setters, so they can also be set as named arguments
        /// where the attribute is applied.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public double MinDisplayWidth { get; protected set; } = CommonDefinitions.MinimumTestCellControlWidth;
        public double MaxDisplayWidth { get; protected set; } = CommonDefinitions.MaximumTestCellControlWidth;
        public string Name { get; protected set; }
        public string[] Names { get; protected set; }
        public string ShortName { get; protected set; }
        public Enumerations.Enclosures ShortNameEnclosures { get; protected set; }
        public string[] ShortNames { get; protected set; }
        public uint DisplayPosition { get; protected set; }
        /// <summary>
        /// Builds new Run objects on every read. It returns the name, then, if ShortName is
        /// non-empty, the short name in its brackets with a trailing digit set as a subscript.
        /// Example: ShortName "C0" with RoundBrackets gives the runs name, " (C", subscript "0" and
        /// ")"; "Cx" gives name and " (Cx)".
        /// </summary>
        public IEnumerable<Run> Description
        {
            get
            {
                List<Run> runs = new List<Run> { new Run { Text = Name } };
                if (string.IsNullOrEmpty(ShortName)) { return runs; }

                string openingBracket = ShortNameEnclosures.Open();
                string closingBracket = ShortNameEnclosures.Close();
                // Only the last character is tested, so a single decimal digit becomes the
                // subscript. With Enclosures.None both bracket strings are empty.
                if (int.TryParse(ShortName.Substring(ShortName.Length - 1), out int subscriptChar))
                {
                    string shortName = ShortName.Substring(0, ShortName.Length - 1);
                    runs.Add(new Run { Text = $" {openingBracket}{shortName}" });
                    runs.Add(new Run { Text = subscriptChar.ToString(), Typography = { Variants = FontVariants.Subscript } });
                    runs.Add(new Run { Text = $"{closingBracket}" });
                }
                else
                {
                    runs.Add(new Run { Text = $" {openingBracket}{ShortName}{closingBracket}" });
                }
                return runs;
            }
        }
        /// <summary>
        /// Descriptions, Names and ShortNames are set only by the multi-key path; Name and
        /// ShortName only by the single-key path or the error fallback.
        /// </summary>
        public string[] Descriptions { get; protected set; }
        public DisplayCategories DisplayCategory { get; protected set; } = DisplayCategories.None;
        public Type ResourceLocation { get; protected set; } = typeof(ControlLabels);
        protected TestCellSettingParameterBaseAttribute(Type resourceLocation, string nameKey, string shortNameKey, uint displayPosition, bool isReadOnly, DisplayCategories displayCategory, Enclosures shortNameEnclosures)
        {
            Initialize(resourceLocation, nameKey, shortNameKey, displayPosition, CommonDefinitions.MinimumTestCellControlWidth, CommonDefinitions.MaximumTestCellControlWidth, isReadOnly, displayCategory, shortNameEnclosures);
        }
        protected TestCellSettingParameterBaseAttribute(Type resourceLocation, IEnumerable<string> nameKeys, IEnumerable<string> shortNameKeys, uint displayPosition, bool isReadOnly, DisplayCategories displayCategory)
        {
            Initialize(resourceLocation, nameKeys, shortNameKeys, displayPosition, isReadOnly, displayCategory);
        }

        protected TestCellSettingParameterBaseAttribute(string nameKey, string shortNameKey, uint displayPosition, bool isReadOnly, DisplayCategories displayCategory, Enclosures shortNameEnclosure = Enclosures.RoundBrackets)
        {
            ResourceLocation = typeof(ControlLabels);
            Initialize(typeof(ControlLabels), nameKey, shortNameKey, displayPosition, CommonDefinitions.MinimumTestCellControlWidth, CommonDefinitions.MaximumTestCellControlWidth, isReadOnly, displayCategory, shortNameEnclosure);
        }

        protected TestCellSettingParameterBaseAttribute(string nameKey, string shortNameKey, uint displayPosition, double minimumDisplayWidth, double maximumDisplayWidth, bool isReadOnly, DisplayCategories displayCategory, Enclosures shortNameEnclosure = Enclosures.RoundBrackets)
        {
            ResourceLocation = typeof(ControlLabels);
            Initialize(typeof(ControlLabels), nameKey, shortNameKey, displayPosition, minimumDisplayWidth, maximumDisplayWidth, isReadOnly, displayCategory, shortNameEnclosure);
        }

        protected TestCellSettingParameterBaseAttribute(IEnumerable<string> nameKeys, IEnumerable<string> shortNameKeys, uint displayPosition, bool isReadOnly, DisplayCategories displayCategory)
        {
            ResourceLocation = typeof(ControlLabels);
            Initialize(typeof(ControlLabels), nameKeys, shortNameKeys, displayPosition, isReadOnly, displayCategory);
        }

        /// <summary>
        /// Lookups run first, so if either throws, the catch sets Name and ShortName to "Error" and
        /// the other fields keep their defaults. Those defaults are not read-only, position 0,
        /// category None, width 150 and round brackets, so Description reads "Error (Error)". A
        /// null key or null resource type does not throw; it gives a null name or short name.
        /// </summary>
        private void Initialize(Type resourceLocation, string nameKey, string shortNameKey, uint displayPosition, double minimumDisplayWidth, double maximumDisplayWidth, bool isReadOnly, DisplayCategories displayCategory, Enclosures shortNameEnclosure = Enclosures.RoundBrackets)
        {
            try
            {
                ResourceLocation = resourceLocation;
                Name = ResourceLocation.GetResourceLookup(nameKey);
                ShortName = ResourceLocation.GetResourceLookup(shortNameKey);
                IsReadOnly = isReadOnly;
                DisplayPosition = displayPosition;
                DisplayCategory = displayCategory;
                MinDisplayWidth = minimumDisplayWidth;
                MaxDisplayWidth = maximumDisplayWidth;
                ShortNameEnclosures = shortNameEnclosure;
            }
            catch
            {
                Name = "Error";
                ShortName = Name;
            }
        }

        /// <summary>
        /// Both key lists must have the same length, else ArgumentException is thrown; a null list
        /// also throws. Any exception is caught, which sets Name and ShortName to "Error" and
        /// leaves Names, ShortNames or Descriptions null if they were not yet assigned. Example:
        /// two name keys with one short-name key fail the count check.
        /// </summary>
        private void Initialize(Type resourceLocation, IEnumerable<string> nameKeys, IEnumerable<string> shortNameKeys, uint displayPosition, bool isReadOnly, DisplayCategories displayCategory)
        {
            try
            {
                string[] nameList = nameKeys as string[] ?? nameKeys.ToArray();
                string[] shortNameList = shortNameKeys as string[] ?? shortNameKeys.ToArray();
                if (nameList.Count() != shortNameList.Count()) { throw new ArgumentException("Wrong keys"); }
                ResourceLocation = resourceLocation;
                List<string> names = new List<string>();
                List<string> shortNames = new List<string>();
                nameList.ToList().ForEach(n =>
                {
                    names.Add(ResourceLocation.GetResourceLookup(n));
                });
                shortNameList.ToList().ForEach(n =>
                {
                    shortNames.Add(ResourceLocation.GetResourceLookup(n));
                });
                Names = names.ToArray();
                ShortNames = shortNames.ToArray();
                List<string> descriptions = new List<string>();
                for (int i = 0; i < nameList.Count(); i++)
                {
                    // Round brackets are used here whatever ShortNameEnclosures holds. An empty or
                    // null short name leaves just the name; names "Length" with short name "l"
                    // give "Length (l)".
                    string description = string.IsNullOrEmpty(ShortNames[i]) ? Names[i] : Names[i] + " (" + ShortNames[i] + ")";
                    descriptions.Add(description);
                }

                Descriptions = descriptions.ToArray();
                // This path leaves display widths and ShortNameEnclosures at their defaults.
                IsReadOnly = isReadOnly;
                DisplayPosition = displayPosition;
                DisplayCategory = displayCategory;
            }
            catch
            {
                Name = "Error";
                ShortName = Name;
            }
        }
    }
}
