/*
 * Read-back view for a combined sweep. The start and stop frequencies, the switch frequency, both
 * per-decade densities and SamplingPoints are get-only. Only ReCalculateStablePdcData and
 * ConvertFdsFromPdcDataUntil have setters, so those two are all a client can still change through
 * this view.
 */
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings
{
    [Guid("16FEF7A5-7647-48B3-A8F7-BB460E4B0426")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    //Handle a combined sweep from PDC to FDS frequency range
    public interface CombinedFrequencySweepSettings 
    {
        [DispId(1)]
        double StartFrequency { get; }

        [DispId(2)]
        double StopFrequency { get; }

        [DispId(3)]
        int PdcPointsPerDecade { get; }

        [DispId(4)]
        int FdsPointsPerDecade { get; }

        [DispId(5)]
        double PdcModeSwitchFrequency { get; }

        [DispId(6)]
        bool ReCalculateStablePdcData { get; set; }

        [DispId(7)]
        FdsPdcConversionTime ConvertFdsFromPdcDataUntil { get; set; }

        [DispId(8)]
        double[] SamplingPoints { get; }
    }
}
