/*
 * Dual COM interface for the checks attached to a sweep or to its reference runs. It holds
 * settable switches and limits for a noise and connectivity check, a current threshold and a delay
 * time. It also offers an abort method and two events that report check progress.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.PreMeasurements
{
    [Guid("AF02078C-C2D0-415B-8E4F-7C616BD4F946")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface PreMeasurement
    {
        [DispId(1)]
        bool CheckNoiseAndConnectivityProblems { get; set; }

        /// <summary>
        /// Each limit pairs with its own Enable flag, and the two are set independently.
        /// </summary>
        [DispId(2)]
        double DelayCurrentThreshold { get; set; }

        [DispId(3)]
        bool EnableCurrentThreshold { get; set; }

        [DispId(4)]
        int DelayTime { get; set; }

        [DispId(5)]
        bool EnableDelayTime { get; set; }

        [DispId(6)]
        void AbortPreMeasurement();

        [ComVisible(false)]
        Task AbortPreMeasurementAsync();

        [DispId(7)]
        event PreMeasurementEventDelegates.QualityCheckStateDelegate QualityCheckerState;

        [DispId(8)]
        event PreMeasurementEventDelegates.TimeDelayAndCurrentCheckerStateDelegate TimeDelayAndCurrentCheckerState;
    }
}
