/*
 * Dual COM entry point for sweep mode; its factory method returns a FrequencySweepMeasurement to
 * configure and run.
 */
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep
{
    [Guid("7B7D7BBA-CB3B-4D02-8133-D15BB394F01C")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface Sweep
    {
        [DispId(1)]
        FrequencySweepMeasurement CreateFrequencySweepMeasurement();
    }
}
