/*
 * Holds one immutable step of a measurement sequence: its label, duration, phase, and the
 * frequency and channel it belongs to. Frequency and channel are -1 when not given. The duration
 * is either passed in directly or taken from a MeasurementTimes.TimeCalculationInfo rule, which is
 * evaluated once in the constructor.
 */
namespace SolbeLor.SpectanoEngine.Data
{
    using System;

    public class TimeInfo
    {
        /// <summary>
        /// TimeSpan(0, 0, s) normalizes large values, e.g. 90 gives 1 min 30 s.
        /// </summary>
        internal TimeInfo(string id, int timeInSeconds, MeasurementPhase phase) : this(id, new TimeSpan(0, 0, timeInSeconds), phase)
        {
        }

        internal TimeInfo(string id, TimeSpan timeSpan, MeasurementPhase phase)
        {
            this.ID = id;
            this.Time = timeSpan;
            this.Phase = phase;
        }

        internal TimeInfo(string id, TimeSpan timeSpan, MeasurementPhase phase, double frequency, int channel) : this(id, timeSpan, phase)
        {
            this.Frequency = frequency;
            this.Channel = channel;
        }

        internal TimeInfo(MeasurementTimes.TimeCalculationInfo timeCalculationInfo) : this(timeCalculationInfo, -1)
        {
        }

        /// <summary>
        /// Rejects frequency-dependent rules. A non-negative configured time goes through
        /// GetActualTime, while the -1 passed by the one-argument overload uses the rule's fixed
        /// Time.
        /// </summary>
        internal TimeInfo(MeasurementTimes.TimeCalculationInfo timeCalculationInfo, double timeFromConfiguration)
        {
            this.ID = timeCalculationInfo.ID;
            this.Phase = timeCalculationInfo.Phase;

            if (timeCalculationInfo.DependsOnFrequency)
                throw new Exception("For frequency dependent time calculation information, a frequency must be provided!");

            if (timeFromConfiguration >= 0)
            {
                this.Time = timeCalculationInfo.GetActualTime(timeFromConfiguration);
            }
            else
            {
                this.Time = timeCalculationInfo.Time;
            }
        }

        internal TimeInfo(MeasurementTimes.TimeCalculationInfo timeCalculationInfo, double frequency, int channel)
        {
            if (channel > 0)
            {
                // A positive channel is prefixed to the ID, e.g. "2: " plus the rule ID; otherwise
                // Channel stays -1.
                this.ID = channel + ": " + timeCalculationInfo.ID;
                this.Channel = channel;
            }
            else
            {
                this.ID = timeCalculationInfo.ID;
            }

            this.Phase = timeCalculationInfo.Phase;            
            this.Frequency = frequency;

            // A dependent rule needs a non-negative frequency, or this constructor throws; an
            // independent rule ignores the frequency for timing but still stores it.
            if (timeCalculationInfo.DependsOnFrequency && frequency >= 0)
            {
                this.Time = timeCalculationInfo.CalculateTime(frequency);
            }
            else
            {
                if (!timeCalculationInfo.DependsOnFrequency)
                {
                    this.Time = timeCalculationInfo.Time;
                }
                else
                {
                    throw new Exception("For frequency dependent time calculation information, a frequency must be provided!");
                }
            }
        }

        public override string ToString()
        {
            return this.ID + " (Phase " + this.Phase.ToString() + "): " + this.Time.ToString();
        }

        public readonly TimeSpan Time;

        public readonly MeasurementPhase Phase;

        public readonly string ID;

        public readonly double Frequency = -1;

        public readonly int Channel = -1;
    }
}
