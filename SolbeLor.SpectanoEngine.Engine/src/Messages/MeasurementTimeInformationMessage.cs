namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Timing of the running measurement ('H'), times in device milliseconds.
    /// </summary>
    internal class MeasurementTimeInformationMessage : MessageBase<MeasurementTimeInformationMessageStructure>
    {
        public uint StartTime => structure.StartTime;

        public byte MeasurementStage => structure.MeasurementStage;

        public byte FdsFrequencyIndex => structure.FdsFrequencyIndex;

        public uint MeasurementStageStartTime => structure.MeasurementStageStartTime;

        public uint CurrentTime => structure.CurrentTime;
    }
}
