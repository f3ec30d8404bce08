using System.Text.RegularExpressions;

namespace SolbeLor.SpectanoEngine.Common.Units
{
    /// <summary>
    /// Number patterns shared by the unit and interval parsers.
    /// </summary>
    public static class CommonRegularExpressions
    {
        /// <summary>
        /// A decimal number with optional sign and exponent ("-1,5", ".5", "2e-3"). It holds two
        /// groups, the digits and the exponent, which the callers count on when numbering theirs.
        /// </summary>
        public const string NumberPattern = @"[-+]?(\d*[.,]?\d+)([eE][-+]?\d+)?";

        /// <summary>
        /// The same number without capturing groups.
        /// </summary>
        public const string NumberPatternNoGrp = @"[-+]?(?:\d*[.,]?\d+)(?:[eE][-+]?\d+)?";

        public static readonly Regex Number = new Regex(NumberPattern);
    }
}
