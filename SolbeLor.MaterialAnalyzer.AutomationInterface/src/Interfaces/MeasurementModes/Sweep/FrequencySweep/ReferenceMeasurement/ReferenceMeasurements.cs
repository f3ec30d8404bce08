/*
 * Dual COM interface that groups two reference runs, ReferenceMeasurement1 and
 * ReferenceMeasurement2. MeasurementSettings, PreMeasurement and a time estimate are held at group
 * level rather than per run.
 */
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.PreMeasurements;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.ReferenceMeasurement
{
    [Guid("7A3B2BBE-C759-46F6-994E-CFC827694A06")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ReferenceMeasurements
    {
        [DispId(1)]
        MeasurementSettings MeasurementSettings { get; }

        /// <summary>
        /// The two runs are separate numbered properties rather than a collection, so each keeps
        /// its own DispId.
        /// </summary>
        [DispId(2)]
        SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.ReferenceMeasurement.ReferenceMeasurement ReferenceMeasurement1 { get; }
        [DispId(3)]
        SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.ReferenceMeasurement.ReferenceMeasurement ReferenceMeasurement2 { get; }

        [DispId(4)]
        PreMeasurement PreMeasurement { get; }

        [DispId(5)]
        bool AllowOneMeasurementCorrection { get; set; }

        /// <summary>
        /// Returns a double, like FrequencySweepMeasurement.EstimateMeasurementTime, but covers the
        /// whole group rather than a single run.
        /// </summary>
        [DispId(6)]
        double EstimateMeasurementTime();
    }
}
