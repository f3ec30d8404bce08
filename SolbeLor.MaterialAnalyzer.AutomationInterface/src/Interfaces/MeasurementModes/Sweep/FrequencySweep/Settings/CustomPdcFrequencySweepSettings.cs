using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings
{
    /// <summary>
    /// Read-only result of ConfigureCustomPdcFrequencyRange; all points are measured in PDC mode.
    /// </summary>
    [Guid("27531547-D8E4-43D0-85CC-33746CA9C942")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    //Perform a sweep in the PDC frequency range only with a custom defined array of frequencies
    public interface CustomPdcFrequencySweepSettings
    {
        [DispId(1)]
        double[] SamplingPoints { get; }
    }
}
