/*
 * Read-only view for an FDS-only sweep. It holds a start frequency, a stop frequency, a
 * points-per-decade value and a SamplingPoints array. No member has a setter.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings
{
    [Guid("2B4334F4-404F-46EF-8B5E-7E3D0592D6CE")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    //Perform a sweep in the FDS frequency range only
    public interface FdsFrequencySweepSettings 
    {
        [DispId(1)]
        double StartFrequency { get; }

        [DispId(2)]
        double StopFrequency { get; }

        [DispId(3)]
        int FdsPointsPerDecade { get; }

        [DispId(4)]
        double[] SamplingPoints { get; }
    }
}
