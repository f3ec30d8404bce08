/*
 * Turns an Enclosures value into its opening or closing bracket text. It indexes a string table
 * with the enum's integer value and takes the first or second character of the entry.
 */
using System.Collections.Generic;

namespace SpectanoAnalyzerSuite.TestCells.Common.Enumerations
{
    public static class EnumerationExtensions
    {
        public static string Open(this Enclosures enclosures)
        {
            return GetStringRepresentation(enclosures, true);
        }

        public static string Close(this Enclosures enclosures)
        {
            return GetStringRepresentation(enclosures, false);
        }

        private static string GetStringRepresentation(Enclosures enclosures, bool isOpener)
        {
            string enclosureTypesNormalized = EnclosureTypes[(int)enclosures];
            if (string.IsNullOrEmpty(enclosureTypesNormalized))
            {
                return string.Empty;
            }
            else if (isOpener)
            {
                return enclosureTypesNormalized.Substring(0, 1);
            }
            else
            {
                return enclosureTypesNormalized.Substring(1, 1);
            }
        }

        /// <summary>
        /// Order must match the Enclosures declaration. CurlyBrackets (1) picks "{}", so Open gives
        /// "{" and Close gives "}". None maps to the empty entry, for which both return an empty
        /// string.
        /// </summary>
        private static readonly List<string> EnclosureTypes = new List<string>
        {
            "()",
            "{}",
            "[]",
            string.Empty
        };
    }
}
