/*
 * Holds a measurement's timing values (start time, stage, FDS frequency index, stage start time
 * and current time) in a serializable form, filled from a MeasurementTimeInformation.
 */
using System;

namespace SolbeLor.SpectanoEngine.Engine
{
    [Serializable]
    public class MeasurementTimeInformationSerializable
    {
        public MeasurementTimeInformationSerializable() {  }

        public MeasurementTimeInformationSerializable(MeasurementTimeInformation measurementTimeInformation)
        {
            // MeasurementStageStartTime is not copied here, so it stays 0 unless set afterwards.
            StartTime = measurementTimeInformation.StartTime;
            MeasurementStage = measurementTimeInformation.MeasurementStage;
            FdsFrequencyIndex = measurementTimeInformation.FdsFrequencyIndex;
            CurrentTime = measurementTimeInformation.CurrentTime;
        }

        public uint StartTime { get; set; }
        public byte MeasurementStage { get; set; }
        public byte FdsFrequencyIndex { get; set; }
        public uint MeasurementStageStartTime { get; set; }
        public uint CurrentTime { get; set; }

        public override string ToString()
        {
            // Returns only the type name, without any field values.
            return GetType().Name;
        }
    }
}
