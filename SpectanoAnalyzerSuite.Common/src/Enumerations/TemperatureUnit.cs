using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for which temperature should be shown.
    /// </summary>
    public enum TemperatureUnit
    {
        /// <summary>
        /// Shows the temperature in degree Celsius.
        /// </summary>
        [Display(
            Name = "EnumTemperaturUnitCelsius",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        Celsius = 0,

        /// <summary>
        /// Shows the temperature in degree Fahrenheit.
        /// </summary>
        [Display(
            Name = "EnumTemperaturUnitFahrenheit",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        Fahrenheit = 1
    }
}
