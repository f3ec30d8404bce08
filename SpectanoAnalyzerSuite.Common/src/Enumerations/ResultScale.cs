using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for the different result scales (Linear, Logarithmic)
    /// </summary>
    public enum ResultScale
    {
        /// <summary>
        /// The linear scale.
        /// </summary>
        Linear,

        /// <summary>
        /// The logarithmic scale.
        /// </summary>
        Logarithmic
    }
}
