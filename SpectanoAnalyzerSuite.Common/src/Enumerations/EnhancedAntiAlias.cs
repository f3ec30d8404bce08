using System.ComponentModel.DataAnnotations;
using ResLib = SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enhanced anti alias
    /// </summary>
    public enum EnhancedAntiAlias
    {
        /// <summary>
        /// Always on.
        /// </summary>
        [Display(Name = nameof(ResLib.General.On), ResourceType = typeof(ResLib.General))]
        On,

        /// <summary>
        /// On if not supported by hardware.
        /// </summary>
        [Display(Name = nameof(ResLib.General.IfNotSupportedByHardware), ResourceType = typeof(ResLib.General))]
        IfNotSupportedByHardware,

        /// <summary>
        /// Always off.
        /// </summary>
        [Display(Name = nameof(ResLib.General.Off), ResourceType = typeof(ResLib.General))]
        Off
    }
}
