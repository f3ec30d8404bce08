/*
 * Groups the parameters of one measurement run: a sequence ID, a bindable list of FDS measurement
 * points, FDS settings (amplitude, stopband frequency, integration time, end frequency, FDS-to-PDC
 * pause) and PDC settings (amplitude, polarization and depolarization times). Most numeric setters
 * clamp their input into fixed or EngineCommonDefs limits and raise PropertyChanged when the
 * incoming value differs from the stored one. Changes to the point list, including edits inside
 * its items, surface as PropertyChanged events whose name starts with "MeasurementPoints: ". One
 * object can therefore be bound to a UI and observed through a single event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Serializable and expandable in property grids. Its MeasurementPoint items are serialized
    /// along with it when the list is.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class MeasurementSettings : INotifyPropertyChanged
    {
        #region Private members
        /// <summary>
        /// Backing variable of property <see cref="SequenceID"/>.
        /// </summary>
        private int sequenceID;
        /// <summary>
        /// Backing variable of property <see cref="MeasurementPoints"/>.
        /// </summary>
        private BindingList<MeasurementPoint> measurementPoints;
        /// <summary>
        /// Backing variable of property <see cref="FDS_Amplitude"/>.
        /// </summary>
        private float fdsAmplitude;
        /// <summary>
        /// Backing variable of property <see cref="FDS_StopbandFrequency"/>.
        /// </summary>
        private float fdsStopbandFrequency;
        /// <summary>
        /// Backing variable of property <see cref="FDS_IntegrationTime"/>.
        /// </summary>
        private float fdsIntegrationTime;
        /// <summary>
        /// Backing variable of property <see cref="FDS_EndFrequency"/>.
        /// </summary>
        private float fdsEndFrequency;
        /// <summary>
        /// Backing variable of property <see cref="FDS_PDC_Pause"/>.
        /// </summary>
        private int fdsPdcPause;
        /// <summary>
        /// Backing variable of property <see cref="PDC_Amplitude"/>.
        /// </summary>
        private float pdcAmplitude;
        /// <summary>
        /// Backing variable of property <see cref="PolarizationTime"/>.
        /// </summary>
        private int polarizationTime;
        /// <summary>
        /// Backing variable of property <see cref="DepolarizationTime"/>.
        /// </summary>
        private int depolarizationTime;
        #endregion Private members

        #region Constructors & destructors
        /// <summary>
        /// Initializes the MeasurementSettings with its default values.
        /// </summary>
        public MeasurementSettings()
        {
            // Initial values come from the engine limits where one exists. The amplitudes start at
            // 0 without passing through their clamping setters.
            sequenceID = 0;
            measurementPoints = new BindingList<MeasurementPoint>();
            // Hooks the list's change event so that additions, removals and item edits are
            // reported to this object's listeners.
            measurementPoints.ListChanged += measurementPoints_ListChanged;
            fdsAmplitude = 0.0f;
            fdsEndFrequency = EngineCommonDefs.MinFrequency;
            fdsPdcPause = EngineCommonDefs.MinFDS_PDC_Pause;
            pdcAmplitude = 0.0f;
            polarizationTime = EngineCommonDefs.MinOutputTimePDC;
            depolarizationTime = EngineCommonDefs.MinOutputTimePDC;
        }
        #endregion Constructors & destructors

        #region Object event handling

        /// <summary>
        /// Forwards list changes as "MeasurementPoints: " plus the change kind, e.g.
        /// "MeasurementPoints: ItemAdded". MeasurementPoint implements INotifyPropertyChanged, so
        /// BindingList reports an edit such as a frequency change on a point as "MeasurementPoints:
        /// ItemChanged".
        /// </summary>
        private void measurementPoints_ListChanged(object sender, ListChangedEventArgs e)
        {
            NotifyPropertyChanged("MeasurementPoints: " + e.ListChangedType.ToString());
        }

        #endregion Object event handling

        #region Commmon internal constants

        /// <summary>
        /// Sequence length for SPI communication
        /// </summary>
        internal static readonly int MeasurementSequenceLength = 252;

        #endregion Commmon internal constants

        #region Common public properties

        /// <summary>
        /// Gets/sets the measurement sequence ID
        /// </summary>
        [Description("Identifier of the measurement sequence ID given by the DIRANA SW.")]
        public int SequenceID
        {
            get
            {
                return sequenceID;
            }

            set
            {
                // The ID is stored as given with no range check; any int is accepted.
                if (sequenceID != value)
                {
                    sequenceID = value;
                    NotifyPropertyChanged("SequenceID");
                }
            }
        }

        /// <summary>
        /// Gets/sets the list of measurement points
        /// </summary>
        [Description("List of measurement points.")]
        public BindingList<MeasurementPoint> MeasurementPoints
        {
            get
            {
                return measurementPoints;
            }

            set
            {
                // Unlike the other setters, this one has no equality check and always raises the
                // event. The new list is hooked so its changes are forwarded. value must not be
                // null, since the handler is attached to it immediately.
                measurementPoints = value;
                measurementPoints.ListChanged += measurementPoints_ListChanged;
                NotifyPropertyChanged("MeasurementPoints");
            }
        }
        #endregion Common public properties

        #region FDS specific public properties

        /// <summary>
        /// Gets/sets the FDS amplitude
        /// </summary>
        [Description("FDS amplitude in [V peak].")]
        public float FDS_Amplitude
        {
            get
            {
                return fdsAmplitude;
            }

            set
            {
                // Clamps into the engine's amplitude limits. For example, with a maximum of M, an
                // input above M stores M, and the event is raised because the input differed from
                // the old value.
                if (value != fdsAmplitude)
                {
                    if (value < EngineCommonDefs.MinAmplitude)
                        fdsAmplitude = EngineCommonDefs.MinAmplitude;
                    else if (value > EngineCommonDefs.MaxAmplitude)
                        fdsAmplitude = EngineCommonDefs.MaxAmplitude;
                    else
                    fdsAmplitude = value;

                    NotifyPropertyChanged("FDS_Amplitude");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS stopband frequency
        /// </summary>
        [Description("FDS stopband frequency (in [Hz]) used for the FDS filter method.")]
        public float FDS_StopbandFrequency
        {
            get
            {
                return fdsStopbandFrequency;
            }

            set
            {
                if (value != fdsStopbandFrequency)
                {
                    // Limits are fixed here rather than taken from EngineCommonDefs. For example,
                    // 0.0005 is stored as 0.001, 25 as 10.0 and 2.5 as 2.5.
                    if (value < 0.001f)
                        fdsStopbandFrequency = 0.001f;
                    else if (value > 10.0f)
                        fdsStopbandFrequency = 10.0f;
                    else
                        fdsStopbandFrequency = value;

                    NotifyPropertyChanged("FDS_StopbandFrequency");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS integration time in seconds
        /// </summary>
        [Description("FDS integration time (in [s]) used for the FDS integration method.")]
        public float FDS_IntegrationTime
        {
            get
            {
                return fdsIntegrationTime;
            }

            set
            {
                if (value != fdsIntegrationTime)
                {
                    // Integration time is kept within 1 to 5000 seconds; 0.5 becomes 1.0 and 6000
                    // becomes 5000.0.
                    if (value < 1.0f)
                        fdsIntegrationTime = 1.0f;
                    else if (value > 5000.0f)
                        fdsIntegrationTime = 5000.0f;
                    else
                        fdsIntegrationTime = value;

                    NotifyPropertyChanged("FDS_IntegrationTime");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS end frequency in [Hz]
        /// </summary>
        [Description("FDS end frequency in [Hz]. At lower frequencies a PDC measurement will be performed.")]
        public float FDS_EndFrequency
        {
            get
            {
                return fdsEndFrequency;
            }

            set
            {
                if (value != fdsEndFrequency)
                {
                    // Uses the same frequency limits as MeasurementPoint, so the end frequency can
                    // be compared directly with point frequencies.
                    if (value < EngineCommonDefs.MinFrequency)
                        fdsEndFrequency = EngineCommonDefs.MinFrequency;
                    else if (value > EngineCommonDefs.MaxFrequency)
                        fdsEndFrequency = EngineCommonDefs.MaxFrequency;
                    else
                        fdsEndFrequency = value;

                    NotifyPropertyChanged("FDS_EndFrequency");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS-PDC pause time in seconds.
        /// </summary>
        [Description("Pause between FDS and PDC measurements in [s].")]
        public int FDS_PDC_Pause
        {
            get
            {
                return fdsPdcPause;
            }

            set
            {
                if (value != fdsPdcPause)
                {
                    // The pause is kept within the engine's FDS-to-PDC pause limits, in whole
                    // seconds.
                    if (value < EngineCommonDefs.MinFDS_PDC_Pause)
                        fdsPdcPause = EngineCommonDefs.MinFDS_PDC_Pause;
                    else if (value > EngineCommonDefs.MaxFDS_PDC_Pause)
                        fdsPdcPause = EngineCommonDefs.MaxFDS_PDC_Pause;
                    else
                        fdsPdcPause = value;

                    NotifyPropertyChanged("FDS_PDC_Pause");
                }
            }
        }

        #endregion FDS specific public properties

        #region PDC specific public properties

        /// <summary>
        /// Gets/sets the PDC amplitude
        /// </summary>
        [Description("PDC amplitude in [V peak].")]
        public float PDC_Amplitude
        {
            get
            {
                return pdcAmplitude;
            }

            set
            {
                if (value != pdcAmplitude)
                {
                    // Same amplitude limits and clamping as FDS_Amplitude.
                    if (value < EngineCommonDefs.MinAmplitude)
                        pdcAmplitude = EngineCommonDefs.MinAmplitude;
                    else if (value > EngineCommonDefs.MaxAmplitude)
                        pdcAmplitude = EngineCommonDefs.MaxAmplitude;
                    else
                        pdcAmplitude = value;

                    NotifyPropertyChanged("PDC_Amplitude");
                }
            }
        }

        /// <summary>
        /// Gets/sets the PDC polarization time in seconds
        /// </summary>
        [Description("Polarization time in [s].")]
        public int PolarizationTime
        {
            get
            {
                return polarizationTime;
            }

            set
            {
                if (value != polarizationTime)
                {
                    // Polarization time is kept within the PDC output time limits, which the
                    // depolarization time shares.
                    if (value < EngineCommonDefs.MinOutputTimePDC)
                        polarizationTime = EngineCommonDefs.MinOutputTimePDC;
                    else if (value > EngineCommonDefs.MaxOutputTimePDC)
                        polarizationTime = EngineCommonDefs.MaxOutputTimePDC;
                    else if (value != polarizationTime)
                        polarizationTime = value;

                    NotifyPropertyChanged("PolarizationTime");
                }
            }
        }

        /// <summary>
        /// Gets/sets the PDC depolarization time in seconds
        /// </summary>
        [Description("Depolarization time in [s].")]
        public int DepolarizationTime
        {
            get
            {
                return depolarizationTime;
            }

            set
            {
                if (value != depolarizationTime)
                {
                    // Same PDC output time limits as PolarizationTime.
                    if (value < EngineCommonDefs.MinOutputTimePDC)
                        depolarizationTime = EngineCommonDefs.MinOutputTimePDC;
                    else if (value > EngineCommonDefs.MaxOutputTimePDC)
                        depolarizationTime = EngineCommonDefs.MaxOutputTimePDC;
                    else
                        depolarizationTime = value;

                    NotifyPropertyChanged("DepolarizationTime");
                }
            }
        }

        #endregion PDC specific public properties

        #region Other methods

        /// <summary>
        /// Returns only the type name, so property grids show "MeasurementSettings" instead of the
        /// values.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name;
        }

        #endregion Other methods

        #region INotifyPropertyChanged members

        /// <summary>
        /// Listeners are not serialized with the settings. A deserialized copy must be
        /// re-subscribed before it reports changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoked synchronously for both direct property changes and forwarded list changes.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion INotifyPropertyChanged members
    }
}
