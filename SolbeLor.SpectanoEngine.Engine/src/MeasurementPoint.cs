/*
 * A single frequency step of an FDS sweep: a frequency in Hz and a count of transient
 * oscillations. Both constructors and both setters clamp their input into the EngineCommonDefs
 * limits, so stored values stay inside those bounds. Setters raise PropertyChanged when the
 * incoming value differs from the stored one. The internal copy methods move values between
 * instances without raising events.
 */
using System;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Engine
{
    [Serializable]
    public class MeasurementPoint: INotifyPropertyChanged
    {
        #region Constructors & destructors

        /// <summary>
        /// Initializes the MeasurementPoint with its default values.
        /// </summary>
        public MeasurementPoint()
        {
            // Defaults to the lowest allowed frequency and zero oscillations, without passing
            // through the clamping logic.
            frequency = EngineCommonDefs.MinFrequency;
            transientOscillations = 0;
        }

        /// <summary>
        /// Initializes the MeasurementPoint with the given data
        /// </summary>
        /// <param name="frequency">Frequency in [Hz]</param>
        /// <param name="transOszillations">Transient oszillations</param>
        public MeasurementPoint(float frequency, ushort transOszillations)
        {
            // Out-of-range input is clamped rather than rejected. For example, a frequency below
            // MinFrequency is stored as MinFrequency and one above MaxFrequency as MaxFrequency.
            if (frequency < EngineCommonDefs.MinFrequency)
                this.frequency = EngineCommonDefs.MinFrequency;
            else if (frequency > EngineCommonDefs.MaxFrequency)
                this.frequency = EngineCommonDefs.MaxFrequency;
            else
                this.frequency = frequency;

            // The oscillation count arrives as ushort but is clamped to the engine's min and max
            // before being stored as int.
            if (transOszillations < EngineCommonDefs.MinNumberOfTransientOscillations)
                transientOscillations = EngineCommonDefs.MinNumberOfTransientOscillations;
            else if (transOszillations > EngineCommonDefs.MaxNumberOfTransientOscillations)
                transientOscillations = EngineCommonDefs.MaxNumberOfTransientOscillations;
            else
                transientOscillations = transOszillations;
        }

        #endregion Constructors & destructors

        #region Public properties
        /// <summary>
        /// Backing variable of property <see cref="Frequency"/>.
        /// </summary>
        private float frequency;
        /// <summary>
        /// Backing variable of property <see cref="TransientOscillations"/>.
        /// </summary>
        private int transientOscillations;

        /// <summary>
        /// Gets/sets the FDS frequency in [Hz]
        /// </summary>
        [Description("FDS frequency in [Hz].")]
        public float Frequency
        {
            get
            {
                return frequency;
            }

            set
            {
                // The test compares the raw input with the stored value before clamping. A second
                // out-of-range assignment can still raise the event even though the stored value
                // stays at the limit.
                if (value != frequency)
                {
                    if (value < EngineCommonDefs.MinFrequency)
                        frequency = EngineCommonDefs.MinFrequency;
                    else if (value > EngineCommonDefs.MaxFrequency)
                        frequency = EngineCommonDefs.MaxFrequency;
                    else
                        frequency = value;

                    NotifyPropertyChanged("Frequency");
                }
            }
        }

        /// <summary>
        /// Gets/sets the number of transient oscillations
        /// </summary>
        [Description("Number of transient oscillations made during the measurement.")]
        public int TransientOscillations
        {
            get
            {
                return transientOscillations;
            }

            set
            {
                if (value != transientOscillations)
                {
                    // Clamps to the oscillation limits. The event name is raised whether the input
                    // was kept or replaced by a limit.
                    if (value < EngineCommonDefs.MinNumberOfTransientOscillations)
                        transientOscillations = EngineCommonDefs.MinNumberOfTransientOscillations;
                    else if (value > EngineCommonDefs.MaxNumberOfTransientOscillations)
                        transientOscillations = EngineCommonDefs.MaxNumberOfTransientOscillations;
                    else
                        transientOscillations = value;

                    NotifyPropertyChanged("TransientOscillations");
                }
            }
        }

        #endregion Public properties

        #region Other methods

        public override string ToString()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Produces a separate instance through the clamping constructor. Later changes to the copy
        /// do not affect this point.
        /// </summary>
        internal MeasurementPoint GetStruct()
        {
            return new MeasurementPoint(frequency, (ushort)transientOscillations);
        }

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged is raised; listeners are not
        /// told of the new values. measPoint must not be null.
        /// </summary>
        internal void SetFromStruct(MeasurementPoint measPoint)
        {
            frequency = measPoint.Frequency;
            transientOscillations = measPoint.TransientOscillations;
        }

        #endregion Other methods

        #region INotifyPropertyChanged members

        /// <summary>
        /// Raised by the Frequency and TransientOscillations setters only; the constructors and
        /// SetFromStruct do not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion INotifyPropertyChanged members
    }
}
