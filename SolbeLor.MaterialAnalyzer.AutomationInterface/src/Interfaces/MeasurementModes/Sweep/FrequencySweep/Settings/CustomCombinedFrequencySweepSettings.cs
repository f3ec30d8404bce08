using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings
{
    /// <summary>
    /// Same mode switching as the combined sweep, but SamplingPoints are exactly the client's
    /// array.
    /// </summary>
    [Guid("E20EE86C-98E8-4859-8901-662E82EF7F05")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    //Perform a sweep from PDC to FDS frequency range with a custom defined array of frequencies
    public interface CustomCombinedFrequencySweepSettings 
    {
        [DispId(1)]
        double[] SamplingPoints { get; }

        [DispId(2)]
        double PdcModeSwitchFrequency { get; }

        [DispId(3)]
        bool ReCalculateStablePdcData { get; set; }

        [DispId(4)]
        FdsPdcConversionTime ConvertFdsFromPdcDataUntil { get; set; }
    }
}
