using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using SpectanoAnalyzerSuite.ResourceLibrary;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for which taken frequency range for FDS to PDC conversion should be used.
    /// </summary>
    public enum FdsToPdcConversionPeriod
    {
        /// <summary>
        /// Uses the whole frequency range.
        /// </summary>
        [Display(
            Name = "Frequency",
            ResourceType = typeof(ControlLabels)
        )]
        Frequency = 0,

        /// <summary>
        /// Uses one tenth of the frequency range.
        /// </summary>
        [Display(
            Name = "TenthOfFrequency",
            ResourceType = typeof(ControlLabels)
        )]
        TenthOfFrequency = 1,

        /// <summary>
        /// Uses only the last frequency point.
        /// </summary>
        [Display(
            Name = "LastFrequencyPoint",
            ResourceType = typeof(ControlLabels)
        )]
        LastFrequencyPoint = 2
    }
}
