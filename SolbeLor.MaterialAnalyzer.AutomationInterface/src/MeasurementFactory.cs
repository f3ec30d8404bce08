/*
 * Builds measurement objects for one Spectano100 device. Each frequency sweep request gets a new
 * measurement, but only one recorder is ever created per factory. The factory keeps that recorder
 * and disposes it when the factory itself is disposed.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using System;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    internal class MeasurementFactory : Sweep, Recording, IDisposable
    {
        private readonly Spectano100 spectanoDevice;
        /// <summary>
        /// Serializes the check and assignment of recorder, so two concurrent callers cannot both
        /// get a recorder.
        /// </summary>
        private readonly object creationLock = new object();
        private RecorderImplementation recorder;

        public MeasurementFactory(Spectano100 device) => spectanoDevice = device;

        public FrequencySweepMeasurement CreateFrequencySweepMeasurement() => new MeasurementImplementation(spectanoDevice);

        public Recorder CreateRecorder()
        {
            lock (creationLock)
            {
                // The field is never cleared, so any second call throws, even after Dispose.
                if (recorder != null)
                {
                    throw Resources.OnlyOneRecorderAllowed.ToArgumentException();
                }
                else
                {
                    recorder = new RecorderImplementation(spectanoDevice);
                    return recorder;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup is already done, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                recorder?.Dispose();
            }
        }

        /// <summary>
        /// Passing false skips disposing the recorder.
        /// </summary>
        ~MeasurementFactory() => Dispose(false);
    }
}
