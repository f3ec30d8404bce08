using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for the different measurement types
    /// </summary>
    public enum MeasurementType
    {
        /// <summary>
        /// The frequency domain spectroscopy (FDS) measurement type.
        /// </summary>
        Fds = 0,

        /// <summary>
        /// The polarization decay current (PDC) measurement type.
        /// </summary>
        Pdc = 1
    }
}
