using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for modifying the presentation of numbers in the grid.
    /// </summary>
    public enum GridMultiplierFormat
    {
        /// <summary>
        /// The normal presentation.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// The scientific presentation.
        /// </summary>
        Scientific = 1,

        /// <summary>
        /// The off state.
        /// </summary>
        Off = 2
    }
}
