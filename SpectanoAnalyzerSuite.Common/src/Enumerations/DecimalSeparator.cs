using System.ComponentModel.DataAnnotations;
using ResLib = SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Decimal separator
    /// </summary>
    public enum DecimalSeparator
    {
        /// <summary>
        /// Automatically separator selection
        /// </summary>
        [Display(Name = nameof(ResLib.ControlLabels.AutoDecimalSeparator), ResourceType = typeof(ResLib.ControlLabels))]
        Auto,

        /// <summary>
        /// The dot
        /// </summary>
        [Display(Name = nameof(ResLib.ControlLabels.Dot), ResourceType = typeof(ResLib.ControlLabels))]
        Dot,

        /// <summary>
        /// The comma
        /// </summary>
        [Display(Name = nameof(ResLib.ControlLabels.Comma), ResourceType = typeof(ResLib.ControlLabels))]
        Comma
    }
}
