/*
 * Read-only dual COM shape of the value passed with PdcResultAvailable. IsPolarizationCurrent
 * tells a polarization reading from a depolarization one, and Trend adds an enumerated value
 * alongside the current.
 */
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording.Results
{
    [Guid("4323A661-DA63-4F2A-8D26-DAFE56C62DF6")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface RecorderPdcResult
    {
        [DispId(1)]
        double Current { get; }

        [DispId(2)]
        bool IsPolarizationCurrent { get; }

        [DispId(3)]
        Trend Trend { get; }
    }
}
