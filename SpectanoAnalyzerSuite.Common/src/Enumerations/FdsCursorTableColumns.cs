using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for columns in <see cref="Controls.CursorTable" />.
    /// </summary>
    public enum FdsCursorTableColumns
    {
        /// <summary>
        /// The tan delta column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeTangDelta, 0)]
        [Display(
            Name = "EnumCursorTableTanDelta",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            7,
            3,
            "",
            "%",
            GridMultiplierFormat.Off,
            CursorGridCellUpdateProvider.Default
        )]
        TanDelta = 0,

        /// <summary>
        /// The power factor column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodePowerFactor, 0)]
        [Display(
            Name = "EnumCursorTablePowerFactor",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            7,
            3,
            "",
            "%",
            GridMultiplierFormat.Off,
            CursorGridCellUpdateProvider.Default
        )]
        PowerFactor = 1,

        /// <summary>
        /// The epsilon 1 column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeEe, 0)]
        [Display(
            Name = "EnumCursorTableEpsilon1",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            5,
            5,
            "",
            "",
            GridMultiplierFormat.Scientific,
            CursorGridCellUpdateProvider.Default
        )]
        Epsilon1 = 2,

        /// <summary>
        /// The negative epsilon 2 column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeEe, 1)]
        [Display(
            Name = "EnumCursorTableNegativeEpsilon2",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            5,
            5,
            "",
            "",
            GridMultiplierFormat.Scientific,
            CursorGridCellUpdateProvider.Default
        )]
        Epsilon2 = 3,

        /// <summary>
        /// The absolut z column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeZPhase, 0)]
        [Display(
            Name = "EnumCursorTableAbsolutZ",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            3,
            3,
            "Ω",
            "Ω",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        AbsolutZ = 4,

        /// <summary>
        /// The phase z column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeZPhase, 1)]
        [Display(
            Name = "EnumCursorTablePhaseZ",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            3,
            3,
            "°",
            "°",
            GridMultiplierFormat.Off,
            CursorGridCellUpdateProvider.Default
        )]
        PhaseZ = 5,

        /// <summary>
        /// The absolut y column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeYPhase, 0)]
        [Display(
            Name = "EnumCursorTableAbsolutY",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            3,
            3,
            "S",
            "S",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        AbsolutY = 6,

        /// <summary>
        /// The phase y column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeYPhase, 1)]
        [Display(
            Name = "EnumCursorTablePhaseY",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            3,
            3,
            "°",
            "°",
            GridMultiplierFormat.Off,
            CursorGridCellUpdateProvider.Default
        )]
        PhaseY = 7,

        /// <summary>
        /// The cp column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.ParallelEquivalentCircuit, 1)]
        [Display(
            Name = "EnumCursorTableCp",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.ParallelCircuit,
            4,
            4,
            "F",
            "F",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        Cp = 8,

        /// <summary>
        /// The rp column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.ParallelEquivalentCircuit, 0)]
        [Display(
            Name = "EnumCursorTableRp",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.ParallelCircuit,
            3,
            3,
            "Ω",
            "Ω",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        Rp = 9,

        /// <summary>
        /// The cs column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.SerialEquivalentCircuit, 1)]
        [Display(
            Name = "EnumCursorTableCs",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.SerialCircuit,
            4,
            4,
            "F",
            "F",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        Cs = 10,

        /// <summary>
        /// The rs column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.SerialEquivalentCircuit, 0)]
        [Display(
            Name = "EnumCursorTableRs",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.SerialCircuit,
            3,
            3,
            "Ω",
            "Ω",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        Rs = 11,

        /// <summary>
        /// The c1 column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeCc, 0)]
        [Display(
            Name = "EnumCursorTableC1",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "F",
            "F",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        C1 = 12,

        /// <summary>
        /// The negative c2 column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeCc, 1)]
        [Display(
            Name = "EnumCursorTableNegativeC2",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            4,
            4,
            "F",
            "F",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        C2 = 13,

        /// <summary>
        /// The r column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeRx, 0)]
        [Display(
            Name = "EnumCursorTableR",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            3,
            3,
            "Ω",
            "Ω",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        R = 14,

        /// <summary>
        /// The negative x column.
        /// </summary>
        [Common.Helper.ResultViewAxis(ResultView.BodeRx, 1)]
        [Display(
            Name = "EnumCursorTableNegativeX",
            ResourceType = typeof(ResourceLibrary.ControlLabels)
        )]
        [Common.Helper.GridFormatInfo(
            ImpedanceCalculationType.None,
            3,
            3,
            "Ω",
            "Ω",
            GridMultiplierFormat.Normal,
            CursorGridCellUpdateProvider.Default
        )]
        X = 15
    }
}
