using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for possible field separators when exporting data.
    /// </summary>
    public enum FieldSeparator
    {
        /// <summary>
        /// The ';' is used as separator.
        /// </summary>
        [Display(
            Name = "Semicolon",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        Semicolon,

        /// <summary>
        /// The ',' is used as separator.
        /// </summary>
        [Display(
            Name = "Comma",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        Comma,

        /// <summary>
        /// The tabulator(\t) is used as separator.
        /// </summary>
        [Display(
            Name = "Tab",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        Tab
    }
}
