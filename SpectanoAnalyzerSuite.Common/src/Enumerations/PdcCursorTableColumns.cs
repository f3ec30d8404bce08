using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for columns in <see cref="Controls.CursorTable"/>.
    /// </summary>
    public enum PdcCursorTableColumns
    {
        /// <summary>
        /// The polarization current column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.PdcIpol, 0)]
        [Display(
            Name = "EnumPolarizationCurrent",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "A",
            "A",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        PolarizationCurrent = 0,

        /// <summary>
        /// The resistance column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.PdcIpol, 0)]
        [Display(
            Name = "EnumCursorTableResistance",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "Ω",
            "Ω",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        Resistance = 1,

        /// <summary>
        /// The electrical conductivity column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.PdcIpol, 0)]
        [Display(
            Name = "EnumCursorTableConductivity",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "S",
            "S",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        ElectricalConductivity = 2,

        /// <summary>
        /// The specific resistance column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.PdcIpol, 0)]
        [Display(
            Name = "EnumCursorTableSpecificResistance",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "Ωm",
            "Ωm",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        SpecificResistance = 3,

        /// <summary>
        /// The specific conductivity column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.PdcIpol, 0)]
        [Display(
            Name = "EnumCursorTableSpecificConductivity",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "S/m",
            "S/m",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        SpecificConductivity = 4,

        /// <summary>
        /// The depolarization current column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.PdcIpol, 1)]
        [Display(
            Name = "EnumDePolarizationCurrent",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "A",
            "A",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        DePolarizationCurrent = 5,

        /// <summary>
        /// The polarization index column.
        /// </summary>
        [Display(
            Name = "EnumPolarizationIndex",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "",
            "",
            GridMultiplierFormat.Off,
            CursorGridCellUpdateProvider.PropertyChanged
        )]
        PolarizationIndex = 6
    }
}
