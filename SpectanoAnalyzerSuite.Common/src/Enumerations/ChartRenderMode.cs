using System.ComponentModel.DataAnnotations;
using ResLib = SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Chart render modes.
    /// </summary>
    public enum ChartRenderMode
    {
        /// <summary>
        /// Automatically detect the suitable render mode.
        /// </summary>
        [Display(Name = nameof(ResLib.General.Auto), ResourceType = typeof(ResLib.General))]
        Auto,

        /// <summary>
        /// Use the hardware render mode.
        /// </summary>
        [Display(Name = nameof(ResLib.General.Hardware), ResourceType = typeof(ResLib.General))]
        Hardware,

        /// <summary>
        /// Use the hardware DX9 render mode.
        /// </summary>
        [Display(Name = nameof(ResLib.General.HardwareDx9), ResourceType = typeof(ResLib.General))]
        HardwareDx9,

        /// <summary>
        /// Use the gdi render mode.
        /// </summary>
        [Display(Name = nameof(ResLib.General.Software), ResourceType = typeof(ResLib.General))]
        Software
    }
}
