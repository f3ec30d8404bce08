/*
 * Read-only view for a PDC-only sweep. It holds a start frequency, a stop frequency, a
 * points-per-decade value and a SamplingPoints array. No member has a setter.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings
{
    [Guid("497F0208-FD5A-40A7-8E37-83F7B60ACB58")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    //Perform a sweep in the PDC frequency range only
    public interface PdcFrequencySweepSettings 
    {
        [DispId(1)]
        double StartFrequency { get; }

        [DispId(2)]
        double StopFrequency { get; }

        [DispId(3)]
        int PdcPointsPerDecade { get; }

        [DispId(4)]
        double[] SamplingPoints { get; }
    }
}
