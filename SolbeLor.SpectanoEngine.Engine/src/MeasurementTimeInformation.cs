/*
 * Holds a snapshot of measurement timing: start time, current stage, stage start time, current
 * time and an FDS frequency index. All properties have private setters, so values change only
 * through the constructors and the two internal update methods. The update methods overwrite all
 * five values at once and then raise one PropertyChanged per property. Data can come from explicit
 * arguments, a serializable message object, a received message or another instance.
 */
using System;
using System.ComponentModel;
using SolbeLor.SpectanoEngine.Engine.Messages;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Serializable and expandable in property grids. Its event field is excluded from
    /// serialization.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MeasurementTimeInformation: INotifyPropertyChanged
    {
        #region Public properties

        /// <summary>
        /// Gets the time stamp the measurement was started.
        /// </summary>
        public UInt32 StartTime {get; private set;}
        /// <summary>
        /// Gets the current measurement stage.
        /// </summary>
        public byte MeasurementStage { get; private set; }
        /// <summary>
        /// Gets the FDS frequency index.
        /// </summary>
        public byte FdsFrequencyIndex { get; private set; }
        /// <summary>
        /// Gets the measurement stage start time.
        /// </summary>
        public UInt32 MeasurementStageStartTime { get; private set; }
        /// <summary>
        /// Gets the current measurement time.
        /// </summary>
        public UInt32 CurrentTime { get; private set; }
        #endregion Public properties

        #region Constructors & destructors
        /// <summary>
        /// Initializes the MeasurementTimeInformation
        /// </summary>
        public MeasurementTimeInformation()
        {
        }

        /// <summary>
        /// Initializes the MeasurementTimeInformation
        /// </summary>
        /// <param name="currentTime">Current measurement time</param>
        /// <param name="startTime">Time stamp the measurement was started</param>
        /// <param name="currentStage">Current measurement stage</param>
        /// <param name="stageStartTime">Measurement stage start time</param>
        /// <param name="fdsFrequencyIndex">FDS frequency index</param>
        public MeasurementTimeInformation(UInt32 currentTime, UInt32 startTime = 0, byte currentStage = 0, UInt32 stageStartTime = 0, byte fdsFrequencyIndex = 255)
        {
            // When arguments are omitted, FdsFrequencyIndex defaults to 255 here, whereas the
            // parameterless constructor leaves it at 0. No events are raised during construction.
            this.CurrentTime = currentTime;
            this.StartTime = startTime;
            this.MeasurementStage = currentStage;
            this.MeasurementStageStartTime = stageStartTime;
            this.FdsFrequencyIndex = fdsFrequencyIndex;
        }

        /// <summary>
        /// Initializes the MeasurementTimeInformation with a message struct
        /// </summary>
        /// <param name="measurementTimeInformation"></param>
        public MeasurementTimeInformation(MeasurementTimeInformationSerializable measurementTimeInformation)
        {
            // A null argument leaves every property at its type default of 0.
            // MeasurementStageStartTime is not copied by this constructor and stays 0.
            if (measurementTimeInformation != null)
            {
                this.StartTime = measurementTimeInformation.StartTime;
                this.MeasurementStage = measurementTimeInformation.MeasurementStage;
                this.FdsFrequencyIndex = measurementTimeInformation.FdsFrequencyIndex;
                this.CurrentTime = measurementTimeInformation.CurrentTime;
            }
        }

        #endregion Constructors & destructors

        #region Other methods
        public override string ToString()
        {
            return GetType().Name;
        }

        internal void SetMeasurementTimeInfoFromMessage(MeasurementTimeInformationMessage timeInfoMessageData)
        {
            // Overwrites all five values before any event fires. A handler reacting to "StartTime"
            // already sees the new stage, index and times.
            this.StartTime = timeInfoMessageData.StartTime;
            this.MeasurementStage = timeInfoMessageData.MeasurementStage;
            this.FdsFrequencyIndex = timeInfoMessageData.FdsFrequencyIndex;
            this.MeasurementStageStartTime = timeInfoMessageData.MeasurementStageStartTime;
            this.CurrentTime = timeInfoMessageData.CurrentTime;

            // Raised for all five names even when a value did not change, in the fixed order
            // StartTime, MeasurementStage, FdsFrequencyIndex, MeasurementStageStartTime,
            // CurrentTime.
            this.NotifyPropertyChanged("StartTime");
            this.NotifyPropertyChanged("MeasurementStage");
            this.NotifyPropertyChanged("FdsFrequencyIndex");
            this.NotifyPropertyChanged("MeasurementStageStartTime");
            this.NotifyPropertyChanged("CurrentTime");
        }

        internal void SetMeasurementTimeInfo(MeasurementTimeInformation timeInfo)
        {
            // Copies every value from another instance, including MeasurementStageStartTime.
            // timeInfo must not be null.
            this.StartTime = timeInfo.StartTime;
            this.MeasurementStage = timeInfo.MeasurementStage;
            this.FdsFrequencyIndex = timeInfo.FdsFrequencyIndex;
            this.MeasurementStageStartTime = timeInfo.MeasurementStageStartTime;
            this.CurrentTime = timeInfo.CurrentTime;

            // Same five notifications in the same order as the message-based update, raised
            // unconditionally.
            this.NotifyPropertyChanged("StartTime");
            this.NotifyPropertyChanged("MeasurementStage");
            this.NotifyPropertyChanged("FdsFrequencyIndex");
            this.NotifyPropertyChanged("MeasurementStageStartTime");
            this.NotifyPropertyChanged("CurrentTime");
        }
        #endregion

        #region INotifyPropertyChanged members

        /// <summary>
        /// Not serialized, so listeners must subscribe again after deserialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion INotifyPropertyChanged members
    }
}
