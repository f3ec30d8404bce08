/*
 * Converts MeasurementSettings to and from the 'P'/'R' wire structure. The constructor copies the
 * settings' points into a fixed array of MaxNumberOfFrequencyValues slots, leaving unused slots
 * zero, and copies the FDS/PDC values into their fields. CopyTo reverses this, using the first
 * zero-frequency slot as the end of the list.
 */
using System.Linq;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// The measurement sequence (FDS points and FDS/PDC settings): sent as 'P', read back as 'R'.
    /// </summary>
    internal class MeasurementSequenceMessage : MessageBase<MeasurementSequenceMessageStructure>
    {
        /// <summary>
        /// Does not pass the 'P' ID to the base, unlike the constructor below.
        /// </summary>
        public MeasurementSequenceMessage()
        {
        }

        public MeasurementSequenceMessage(MeasurementSettings settings)
            : base(EngineCommonDefs.MeasurementSequenceID)
        {
            structure.SequenceID = settings.SequenceID;
            // The array always has the full slot count; points beyond it are dropped by Take.
            structure.MeasurementPoints = new MeasurementPointStruct[EngineCommonDefs.MaxNumberOfFrequencyValues];
            int i = 0;
            foreach (var point in settings.MeasurementPoints.Take(EngineCommonDefs.MaxNumberOfFrequencyValues))
            {
                structure.MeasurementPoints[i++] = new MeasurementPointStruct
                {
                    Frequency = point.Frequency,
                    TransientOscillations = (ushort)point.TransientOscillations
                };
            }
            structure.FDS_Amplitude = settings.FDS_Amplitude;
            structure.FDS_StopbandFrequency = settings.FDS_StopbandFrequency;
            structure.FDS_IntegrationTime = settings.FDS_IntegrationTime;
            structure.FDS_EndFrequency = settings.FDS_EndFrequency;
            // The pause and the two times are narrowed to ushort here.
            structure.FDS_PDC_Pause = (ushort)settings.FDS_PDC_Pause;
            structure.PDC_Amplitude = settings.PDC_Amplitude;
            structure.PolarizationTime = (ushort)settings.PolarizationTime;
            structure.DepolarizationTime = (ushort)settings.DepolarizationTime;
        }

        /// <summary>
        /// Writes the sequence into the settings; the points up to the first empty slot (frequency 0).
        /// </summary>
        public void CopyTo(MeasurementSettings settings)
        {
            settings.SequenceID = structure.SequenceID;
            // The settings' old points are cleared first, so the result holds only the points read
            // back.
            settings.MeasurementPoints.Clear();
            // TakeWhile stops at the first frequency that is not above zero. With three points
            // sent, slots 0 to 2 are read and the zero slot 3 ends the list, even if later slots
            // were set.
            foreach (var point in structure.MeasurementPoints.TakeWhile(p => p.Frequency > 0))
            {
                settings.MeasurementPoints.Add(new MeasurementPoint(point.Frequency, point.TransientOscillations));
            }
            settings.FDS_Amplitude = structure.FDS_Amplitude;
            settings.FDS_StopbandFrequency = structure.FDS_StopbandFrequency;
            settings.FDS_IntegrationTime = structure.FDS_IntegrationTime;
            settings.FDS_EndFrequency = structure.FDS_EndFrequency;
            settings.FDS_PDC_Pause = structure.FDS_PDC_Pause;
            settings.PDC_Amplitude = structure.PDC_Amplitude;
            settings.PolarizationTime = structure.PolarizationTime;
            settings.DepolarizationTime = structure.DepolarizationTime;
        }
    }
}
