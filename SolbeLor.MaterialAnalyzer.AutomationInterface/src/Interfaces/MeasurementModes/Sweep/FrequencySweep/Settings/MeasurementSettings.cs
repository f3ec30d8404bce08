/*
 * Dual COM interface of settable run parameters. It holds separate output voltages for the FDS and
 * PDC parts, a depolarization time as an int and a NoiseSuppression choice.
 */
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings
{
    [Guid("59D341D5-A129-451A-B9D5-7202A1B78483")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface MeasurementSettings
    {
        [DispId(1)]
        double FdsOutputVoltage { get; set; }

        [DispId(2)]
        double PdcOutputVoltage { get; set; }

        [DispId(3)]
        int DepolarizationTime { get; set; }

        [DispId(4)]
        NoiseSuppression NoiseSuppression { get; set; }
    }
}
