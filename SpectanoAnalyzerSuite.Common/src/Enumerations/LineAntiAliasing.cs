using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for the modified AA modes.
    /// </summary>
    public enum LineAntiAliasing
    {
        /// <summary>
        /// The QLAA mode.
        /// </summary>
        [Display(
            Name = "QLAA",
            ResourceType = typeof(ResourceLibrary.General)
        )]
        QLAA = 0,

        /// <summary>
        /// The ALAA mode.
        /// </summary>
        [Display(
            Name = "ALAA",
            ResourceType = typeof(ResourceLibrary.General)
        )]
        ALAA = 1
    }
}
