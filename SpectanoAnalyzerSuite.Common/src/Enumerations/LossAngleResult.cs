using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for which possible result is used for impedance calculation when exporting data.
    /// </summary>
    public enum LossAngleResult
    {
        /// <summary>
        /// Tan delta values shall be taken for calculation.
        /// </summary>
        [Display(
            Name = "EnumLossAngleResultTanDelta",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        TanDelta = 0,

        /// <summary>
        /// Power factor values shall be taken for calculation.
        /// </summary>
        [Display(
            Name = "EnumLossAngleResultPowerFactor",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        PowerFactor = 1
    }
}
