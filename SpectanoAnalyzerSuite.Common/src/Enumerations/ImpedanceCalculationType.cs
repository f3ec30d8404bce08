using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for the two different kind of equivalent circuit diagram presentations when exporting data.
    /// </summary>
    public enum ImpedanceCalculationType
    {
        /// <summary>
        /// No equivalent circuit diagram data is calculated.
        /// </summary>
        None = 0,

        /// <summary>
        /// Calculates equivalent circuit data in parallel mode.
        /// </summary>
        ParallelCircuit = 1,

        /// <summary>
        /// Calculates equivalent circuit data in serial mode.
        /// </summary>
        SerialCircuit = 2
    }
}
