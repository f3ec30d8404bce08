using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Engine;
using System;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Provides real-time information about the status of current measurement.
    /// </summary>
    public class MeasurementStatusInfo
    {
        private MeasurementTimes measurementTimes;
        private IDiranaDevice diranaDevice;
        private DateTime syncTime;

        /// <summary>
        /// Create an object for providing real-time status information about the measurement setup file used in the "diranaDevice".
        /// </summary>
        /// <param name="diranaDevice" type="SolbeLor.SpectanoEngine.Engine.IDiranaDevice"></param>
        public MeasurementStatusInfo(IDiranaDevice diranaDevice) : this(new MeasurementTimes(diranaDevice), diranaDevice)
        {
        }

        /// <summary>
        /// Create an object for providing real-time status information about the "setup" file passed, instead of the one used in the "diranaDevice".
        /// </summary>
        /// <param name="setup" type="SolbeLor.SpectanoEngine.Data.MeasurementSetup"></param>
        /// <param name="diranaDevice" type="SolbeLor.SpectanoEngine.Engine.IDiranaDevice"></param>
        public MeasurementStatusInfo(MeasurementSetup setup, IDiranaDevice diranaDevice): this(new MeasurementTimes(setup), diranaDevice)
        {
        }

        /// <summary>
        /// Create an object helps to keep track of the measurement status.
        /// </summary>
        /// <param name="measurementTimes" type="SolbeLor.SpectanoEngine.Data.MeasurementTimes"></param>
        /// <param name="diranaDevice" type="SolbeLor.SpectanoEngine.Engine.IDiranaDevice"></param>
        public MeasurementStatusInfo(MeasurementTimes measurementTimes, IDiranaDevice diranaDevice)
        {
            this.measurementTimes = measurementTimes;
            this.diranaDevice = diranaDevice;
            // Polls once at construction so every property has device data without an explicit
            // update call.
            UpdateStatusInfo();
        }

        /// <summary>
        /// This method get the lastest status info from the device and sync the info to the local clock.
        /// </summary>
        public void UpdateStatusInfo()
        {
            // The sync stamp is taken before the upload, so the time the upload takes counts
            // toward the local offset added to device times.
            syncTime = DateTime.Now;
            diranaDevice.UploadMeasurementTimeInformation();
        }

        /// <summary>
        /// Get the percentage of completed work in the current measurement.
        /// </summary>
        /// <value>Will be between 0.0 and 1.0</value>
        public double MeasurementCompleted
        {
            get
            {
                // This ratio is not clamped. For example, 90 s running over a 360 s total gives
                // 0.25.
                return MeasurementRunningTime.TotalSeconds / TotalTime.TotalSeconds;
            }
        }

        /// <summary>
        /// Get the percentage of completed work in the current measurement in integer.
        /// </summary>
        /// <value>Will be between 0 and 100</value>
        public int MeasurementCompletedPercent
        {
            get
            {
                // Clamps to 0..100 because the raw ratio is unbounded. The cast truncates, so
                // 0.257 becomes 25.
                return Math.Min(100, Math.Max(0, (int)(MeasurementCompleted * 100)));
            }
        }

        /// <summary>
        /// Get whether the measurement is still running or not
        /// </summary>
        public bool MeasurementRunning
        {
            get { return diranaDevice.Status.Runtime.MeasurementRunning; }
        }

        /// <summary>
        /// Get the current measurement phase.
        /// </summary>
        public MeasurementPhase CurrentPhase
        {
            get
            {
                // NotStarted and any stage code outside the enum fall to the default and read as
                // Finished.
                switch (CurrentStage)
                {
                    case MeasurementStage.Starting:
                        return MeasurementPhase.Initialization;
                    case MeasurementStage.FdsMeasurementCh1:
                    case MeasurementStage.FdsMeasurementCh2:
                        return MeasurementPhase.FDSMeasurement;
                    case MeasurementStage.PreparingPdcMeasurement:
                        return MeasurementPhase.PauseBetweenModes;
                    case MeasurementStage.PolMeasurement:
                        return MeasurementPhase.Polarization;
                    case MeasurementStage.DepolMeasurement:
                        return MeasurementPhase.Depolarization;
                    case MeasurementStage.Stopping:
                        return MeasurementPhase.Finalization;
                    case MeasurementStage.AbortingMeasurement:
                        return MeasurementPhase.Aborted;
                    default:
                        return MeasurementPhase.Finished;
                }
            }
        }

        /// <summary>
        /// Get the current measurement stage.
        /// </summary>
        public MeasurementStage CurrentStage
        {
            get
            {
                // Casts the raw device code as is, so unknown codes reach the default branches of
                // the switches.
                return (MeasurementStage)diranaDevice.MeasurementTimeInformation.MeasurementStage;
            }
        }

        /// <summary>
        /// Get the commanded FDS measurement frequency if the current stage is FDS measurement.
        /// </summary>
        public ValueWithUnit CurrentFrequency
        {
            get
            {
                if (CurrentStage == MeasurementStage.FdsMeasurementCh1 || CurrentStage == MeasurementStage.FdsMeasurementCh2)
                {
                    // A negative index means no frequency is commanded yet. The property then
                    // gives null.
                    if (diranaDevice.MeasurementTimeInformation.FdsFrequencyIndex >= 0)
                        return new ValueWithUnit(measurementTimes.FrequencyList[diranaDevice.MeasurementTimeInformation.FdsFrequencyIndex], "Hz");
                }
                // Also gives null in every non-FDS stage.
                return null;
            }
        }

        /// <summary>
        /// Get the time when the measurement began
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                // The running time grows with the local clock, so this value stays constant
                // between polls and only shifts when new device times arrive.
                return DateTime.Now - MeasurementRunningTime;
            }
        }

        /// <summary>
        /// Get the estimated time when the measurement would end
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                // Adds the planned total to the start, so the estimate does not track stages that
                // run long or short.
                return StartTime + measurementTimes.TotalTime;
            }
        }

        /// <summary>
        /// Get how much time is elapsed in the current measurement stage
        /// </summary>
        public TimeSpan CurrentStageElapsedTime
        {
            get 
            { 
                // Device-reported stage time at the last poll, plus local time passed since that
                // poll.
                return GetTimeSpanBetweenCurrentTimeAndStage() + GetTimeSpanBetweenNowAndSync();
            }
        }

        /// <summary>
        /// Get how much time is remaining in the current measurement stage
        /// </summary>
        public TimeSpan CurrentStageRemainingTime
        {
            // Goes negative once a stage runs past its planned length.
            get { return CurrentStageTotalTime - CurrentStageElapsedTime; }
        }

        /// <summary>
        /// Get how much time would spend in the current measurement stage in total.
        /// </summary>
        public TimeSpan CurrentStageTotalTime
        {
            get
            {
                switch (CurrentStage)
                {
                    case MeasurementStage.FdsMeasurementCh1:
                    case MeasurementStage.FdsMeasurementCh2:
                        // CurrentFrequency is null here when the device reports a negative
                        // frequency index.
                        return measurementTimes.GetTimeForFrequency(CurrentFrequency);
                    case MeasurementStage.PolMeasurement:
                        return measurementTimes.GetTimeForPhase(MeasurementPhase.Polarization);
                    case MeasurementStage.DepolMeasurement:
                        return measurementTimes.GetTimeForPhase(MeasurementPhase.Depolarization);
                    case MeasurementStage.PreparingPdcMeasurement:
                        return measurementTimes.GetTimeForPhase(MeasurementPhase.PauseBetweenModes);
                    case MeasurementStage.Starting:
                        return measurementTimes.GetTimeForPhase(MeasurementPhase.Initialization);
                    case MeasurementStage.Stopping:
                        return measurementTimes.GetTimeForPhase(MeasurementPhase.Finalization);
                    default:
                        // NotStarted, AbortingMeasurement and unknown codes have no planned
                        // duration.
                        return TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Get how much time has elapsed since the measurement began
        /// </summary>
        public TimeSpan MeasurementRunningTime
        {
            get 
            { return GetTimeSpanBetweenCurrentTimeAndStart() + GetTimeSpanBetweenNowAndSync(); }
        }

        /// <summary>
        /// Get how much time is remaining before the measuremnet ends.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get { return measurementTimes.TotalTime - MeasurementRunningTime; }
        }

        /// <summary>
        /// Get how much time the measurement would spend in total.
        /// </summary>
        public TimeSpan TotalTime
        {
            get { return measurementTimes.TotalTime; }
        }

        /// <summary>
        /// Values must match the raw stage codes reported by the device, because CurrentStage casts
        /// them directly.
        /// </summary>
        public enum MeasurementStage
        {
            NotStarted = 0,
            Starting = 1,
            FdsMeasurementCh1 = 2,
            FdsMeasurementCh2 = 3,
            PreparingPdcMeasurement = 4,
            PolMeasurement = 5,
            DepolMeasurement = 6,
            AbortingMeasurement = 7,
            Stopping = 8,
            InputStableCheck = 9,
            CountdownFds = 10,
            CountdownPol = 11,
            CountdownDepol = 12
        }

        /// <summary>
        /// Bridges the gap between device polls using the local clock.
        /// </summary>
        private TimeSpan GetTimeSpanBetweenNowAndSync()
        {
            return DateTime.Now - syncTime;
        }

        private TimeSpan GetTimeSpanBetweenCurrentTimeAndStart()
        {
            // The device time difference is used as milliseconds. The int cast bounds it to about
            // 24.8 days.
            return new TimeSpan(0, 0, 0, 0, (int)(diranaDevice.MeasurementTimeInformation.CurrentTime - diranaDevice.MeasurementTimeInformation.StartTime));
        }

        private TimeSpan GetTimeSpanBetweenCurrentTimeAndStage()
        {
            // Same millisecond and int range rule as the start-time span, measured from the stage
            // start.
            return new TimeSpan(0, 0, 0, 0, (int)(diranaDevice.MeasurementTimeInformation.CurrentTime - diranaDevice.MeasurementTimeInformation.MeasurementStageStartTime));
        }
    }
}
