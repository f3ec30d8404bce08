/*
 * Delegate types for pre-measurement progress: one reports a time delay or current check with its
 * measured value and threshold, the other reports one quality check task's state.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.PreMeasurements
{
	public class PreMeasurementEventDelegates
	{

		/// <summary>
		/// The type argument tells whether value and valueThreshold belong to a time delay or a
		/// current check.
		/// </summary>
		public delegate void TimeDelayAndCurrentCheckerStateDelegate(PreMeasurementState preMeasurementState,
			double value, double valueThreshold, PreMeasurementDelayType type);


		public delegate void QualityCheckStateDelegate(string qualityCheckTask,
			QualityCheckState qualityCheckTaskState, int numberOfChecksToBePerformed);

	}
}
