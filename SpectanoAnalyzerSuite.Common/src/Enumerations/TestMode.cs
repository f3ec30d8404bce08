using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for the different measurement modes (Fds Only, Pdc Only, Combined)
    /// </summary>
    public enum TestMode
    {
        /// <summary>
        /// The frequency domain spectroscopy (FDS) measurement mode Only.
        /// </summary>
        FdsOnly = 0,

        /// <summary>
        /// The polarization decay current (PDC) measurement mode Only.
        /// </summary>
        PdcOnly = 1,

        /// <summary>
        /// The combined measurement.
        /// </summary>
        Combined = 2
    }
}
