/*
 * IDispatch-only COM interface whose two methods mirror the delegates in
 * PreMeasurementEventDelegates parameter for parameter. Late-bound clients match calls by DispId,
 * so these numbers must keep their values.
 */
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper
{
    [Guid("1B9CD680-008C-43E7-9945-226DC630C9BC")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface PreMeasurementEvents
    {
        [DispId(1)]
        void QualityCheckerState(string qualityCheckTask, QualityCheckState qualityCheckTaskState, int numberOfChecksToBePerformed);

        [DispId(2)]
        void TimeDelayAndCurrentCheckerState(PreMeasurementState preMeasurementState, double value, double valueThreshold, SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations.PreMeasurementDelayType type);

    }
}
