using System;
using System.Globalization;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces {
    /// <summary>
    /// Represents a measured value.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(FdsMeasurementResult))]
    public abstract class MeasurementResultBase : IMeasurementResult {
        /// <summary>
        /// Value culture.
        /// </summary>
        public static readonly CultureInfo ValueCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Helpers the get Result Value interface.
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <param name="axisType">0 for XAxis, 1 for YAxis.</param>
        /// <returns></returns>
        public abstract double GetResultValue( ResultView resultView, int axisType);

        /// <summary>
        /// Gets the result value.
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <param name="axisType">0 for XAxis, 1 for YAxis.</param>
        /// <param name="yAxisScaleType">Type of the Y axis scale.</param>
        /// <returns></returns>
        public double GetResultValue( ResultView resultView, int axisType, ResultScale yAxisScaleType ) {
            // The axis value comes from the derived type; only the Logarithmic scale changes it
            // afterwards.
            var value = this.GetResultValue( resultView, axisType);
            return ConvertForChart(value, yAxisScaleType);
        }

        /// <summary>
        /// Initializes from the given globalDataManager.
        /// </summary>
        /// <param name="globalDataManager">The global data manager.</param>
        /// <returns></returns>
        public IMeasurementResult Initialize( GlobalDataManager globalDataManager ) {
            this.GlobalDataManager = globalDataManager;
            return this;
        }

        /// <summary>
        /// Converts result value for chart.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="yAxisScaleType">Type of the y axis scale.</param>
        /// <returns></returns>
        protected static double ConvertForChart( double value, ResultScale yAxisScaleType ) {
            switch ( yAxisScaleType ) {
                case ResultScale.Logarithmic:
                    // A logarithmic axis cannot show zero or negative values, so these become NaN.
                    // For example, -2.5 gives NaN and 3.0 stays 3.0.
                    return value > 0 ? value : double.NaN;
                default:
                // Every scale other than Logarithmic passes the value through unchanged, negatives
                // included.
                return value;
            }
        }

        #region Serialization

        /// <summary>
        /// To the formatted string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string ToFormattedString(double value) {
            // The "r" round-trip format with the invariant culture lets the string parse back to
            // the same double on any machine locale.
            return string.Format(ValueCulture, "{0:r}", value);
        }

        /// <summary>
        /// Gets or sets the global data manager.
        /// </summary>
        /// <value>
        /// The global data manager.
        /// </value>
        [System.Xml.Serialization.XmlIgnore]
        public GlobalDataManager GlobalDataManager { get; set; }

        /// <summary>
        /// Lets derived results carry the manager from construction, without a separate call to
        /// Initialize.
        /// </summary>
        protected MeasurementResultBase( GlobalDataManager globalDataManager ) {
            this.GlobalDataManager = globalDataManager;
        }

        /// <summary>
        /// The parameterless constructor leaves GlobalDataManager null; XML reading and cloning
        /// build results this way.
        /// </summary>
        protected MeasurementResultBase() {
        }
        #endregion
    }
}
