using System;
using Arction.Wpf.Charting.SeriesXY;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.CommonGUI.Styling;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces {
    /// <summary>
    /// This class contains data of the trace of type spectrum.
    /// </summary>
    public class DataTrace : Trace {

        /// <summary>
        /// Set once the first dispose has run, so the corrected values are released only once even
        /// if Dispose is called again.
        /// </summary>
        private bool disposed;
        private TraceValues correctedValues;
        private MeasurementType measurementType;

        /// <summary>
        /// Gets or sets the type of the measurement.
        /// </summary>
        /// <value>
        /// The type of the measurement.
        /// </value>
        public MeasurementType MeasurementType {
            get {
                return this.measurementType;
            }
            set {
                // Returns early on an unchanged type so no PropertyChanged event is raised for a
                // no-op assignment.
                if ( this.measurementType == value ) {
                    return;
                }
                this.measurementType = value;

                this.OnPropertyChanged( "MeasurementType" );
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTrace"/> class.
        /// </summary>
        public DataTrace() {
            // Starts with an empty value set, so CorrectedValues is never null on a new trace
            // until Dispose clears it.
            this.correctedValues = new TraceValues();
        }

        /// <summary>
        /// Gets or sets the modified points.
        /// </summary>
        /// <value>
        /// The modified points.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public override TraceValues CorrectedValues {
            get { return this.correctedValues; }
            set {
                // Uses Equals rather than reference comparison, so a value that equals the current
                // one keeps the existing subscription and raises no change event.
                if ( Equals( this.correctedValues, value ) ) {
                    return;
                }

                // Hands over the subscription for change notifications from the old value set to
                // the new one through UpdateProperty.
                this.UpdateProperty( value, ref this.correctedValues, this.TraceValues_PropertyChanged );

                this.OnPropertyChanged( "CorrectedValues" );
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override Trace Clone() {
            // Raw and corrected values and the style are cloned, so editing the copy leaves this
            // trace's data untouched.
            return new DataTrace {
                                     TraceName = this.TraceName,
                                     IsActive = this.IsActive,
                                     Index = this.Index,
                                     MeasurementType = this.MeasurementType,
                                     HasCursor = this.HasCursor,
                                     RawValues = this.RawValues.Clone() as TraceValues,
                                     CorrectedValues = this.CorrectedValues.Clone() as TraceValues,
                                     Style = ( (LineStyleBase)this.Style ).Clone<LineStyle>()
                                 };
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose( bool disposing ) {
            // The flag guards only the release of corrected values; the base class is still called
            // on every Dispose.
            if ( !this.disposed ) {
                this.disposed = true;
                if ( disposing ) {
                    // Passing null detaches the change handler from the corrected values and drops
                    // the reference to them.
                    this.UpdateProperty( null, ref this.correctedValues, this.TraceValues_PropertyChanged );
                }
            }

            base.Dispose( disposing );
        }
    }
}
