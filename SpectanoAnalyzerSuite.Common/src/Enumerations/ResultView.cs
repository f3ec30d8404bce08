using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Enum for the different kind of result views.(Bode, PDC, Nyquist)
    /// </summary>
    public enum ResultView
    {
        /// <summary>
        /// The bode tanδ view.
        /// </summary>
        [Display(
            Name = "EnumResultViewBodeTangDelta",
            ResourceType = typeof(ControlLabels)
        )]
        BodeTangDelta = 0,

        /// <summary>
        /// The bode power factor view.
        /// </summary>
        [Display(
            Name = "EnumResultViewBodePowerFactor",
            ResourceType = typeof(ControlLabels)
        )]
        BodePowerFactor = 1,

        /// <summary>
        /// The bode RX view.
        /// </summary>
        [Display(
            Name = "EnumResultViewBodeRX",
            ResourceType = typeof(ControlLabels)
        )]
        BodeRx = 2,

        /// <summary>
        /// The bode CC view.
        /// </summary>
        [Display(
            Name = "EnumResultViewBodeCC",
            ResourceType = typeof(ControlLabels)
        )]
        BodeCc = 3,

        /// <summary>
        /// The bode εε view.
        /// </summary>
        [Display(
            Name = "EnumResultViewBodeEE",
            ResourceType = typeof(ControlLabels)
        )]
        BodeEe = 4,

        /// <summary>
        /// The bode ZPhase view.
        /// </summary>
        [Display(
             Name = "EnumResultViewBodeZPhase",
             ResourceType = typeof(ControlLabels)
         )]
        BodeZPhase = 5,

        /// <summary>
        /// The bode YPhase view.
        /// </summary>
        [Display(
             Name = "EnumResultViewBodeYPhase",
             ResourceType = typeof(ControlLabels)
         )]
        BodeYPhase = 6,

        /// <summary>
        /// The polarization decay current view.
        /// </summary>
        [Display(
            Name = "EnumResultViewPdcIpol",
            ResourceType = typeof(ControlLabels)
        )]
        PdcIpol = 7,

        /// <summary>
        /// The nyquist ZRX, ZIM view.
        /// </summary>
        [Display(
             Name = "EnumResultViewNyquistComplexZ",
             ResourceType = typeof(ControlLabels)
         )]
        NyquistComplexZ = 8,

        /// <summary>
        /// The nyquist CRE, CIM view.
        /// </summary>
        [Display(
             Name = "EnumResultViewNyquistComplexC",
             ResourceType = typeof(ControlLabels)
         )]
        NyquistComplexC = 9,

        /// <summary>
        /// The nyquist εRE, εIM view.
        /// </summary>
        [Display(
             Name = "EnumResultViewNyquistComplexE",
             ResourceType = typeof(ControlLabels)
         )]
        NyquistComplexE = 10,

        /// <summary>
        /// The parallel equivalent circuit view.
        /// </summary>
        [Display(
          Name = "EnumResultViewParallelEquivalentCircuit",
          ResourceType = typeof(ControlLabels)
        )]
        ParallelEquivalentCircuit = 11,

        /// <summary>
        /// The serial equivalent circuit view.
        /// </summary>
        [Display(
          Name = "EnumResultViewSerialEquivalentCircuit",
          ResourceType = typeof(ControlLabels)
        )]
        SerialEquivalentCircuit = 12
    }
}
