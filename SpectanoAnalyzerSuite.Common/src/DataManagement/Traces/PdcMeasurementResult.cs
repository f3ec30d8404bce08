using System;
using System.Xml;
using SolbeLor.SpectanoEngine.Data;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Values;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces {
    /// <summary>
    /// PDC measurement result.
    /// </summary>
    public class PdcMeasurementResult : MeasurementResultBase, ICloneable {

        /// <summary>
        /// Gets or sets the PDC value.
        /// </summary>
        /// <value>
        /// The PDC value.
        /// </value>
        public PdcValue Result { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdcMeasurementResult"/> class.
        /// </summary>
        /// <param name="globalDataManager">The global data manager.</param>
        /// <param name="result">The result.</param>
        public PdcMeasurementResult( GlobalDataManager globalDataManager, PdcCurveValue result )
            : base(globalDataManager){
                // Wraps the engine curve value in a PdcValue, which is what Result holds.
                this.Result = new PdcValue( result );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdcMeasurementResult"/> class.
        /// </summary>
        public PdcMeasurementResult() {
        }

        /// <summary>
        /// Writes the result.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        public static void WriteResult( XmlWriter writer, PdcMeasurementResult value ) {
            // Only the current is written here; ReadResult expects the time in the "key"
            // attribute, which this method does not write.
            writer.WriteAttributeString( "Current", ToFormattedString( value.Result.Current ) );
        }

        /// <summary>
        /// Reads the result.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        public static PdcMeasurementResult ReadResult( XmlReader reader ) {
            // The time is read from the "key" attribute, and the current from "Current".
            var timeString = reader.GetAttribute( "key" );
            var currentString = reader.GetAttribute( "Current" );

            // A result read from XML has no GlobalDataManager until Initialize is called on it.
            return new PdcMeasurementResult {
                                             Result = new PdcValue {
                                                                Time = Convert.ToDouble( timeString, ValueCulture ),
                                                                Current = Convert.ToDouble( currentString, ValueCulture )
                                                             }
                                         };
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone() {
            // Time and current are copied into a new PdcValue while the manager reference is
            // shared, so the clone's values can change without touching the original.
            return new PdcMeasurementResult {
                                             GlobalDataManager = this.GlobalDataManager,
                                             Result = new PdcValue( this.Result.Time, this.Result.Current)
                                         };
        }

        /// <summary>
        /// Gets the result value.
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <param name="axisType">0 for the polarisation current's Y axis, 1 for the depolarisation current's.</param>
        /// <returns></returns>
        public override double GetResultValue( ResultView resultView, int axisType) {
            switch ( axisType ) {
                // The polarisation axis shows the current as stored; X is the time.
                case 0:
                    return this.Result.Current;
                default:
                    // Any axisType other than 0 shows the current negated. For example, a current
                    // of -1e-9 is plotted as 1e-9, so it stays visible on a logarithmic Y axis.
                    return this.Result.Current * -1;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            // No culture is given, so the decimal separator follows the current culture; use
            // ToFormattedString when the text has to be parsed back.
            return string.Format( "{0}, {1}", this.Result.Time, this.Result.Current);
        }
    }
}
