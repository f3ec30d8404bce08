using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings
{
    /// <summary>
    /// Read-only result of ConfigureCustomFdsFrequencyRange; all points are measured in FDS mode.
    /// </summary>
    [Guid("F3113199-B046-47DB-92B5-6945A5D8D7BF")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    //Perform a sweep in the FDS frequency range only with a custom defined array of frequencies
    public interface CustomFdsFrequencySweepSettings
    {
        [DispId(1)]
        double[] SamplingPoints { get; }
    }
}
