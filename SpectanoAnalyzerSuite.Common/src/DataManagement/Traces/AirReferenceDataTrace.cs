using System.Xml.Serialization;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    /// <summary>
    /// <para>References dielectric spectroscopy traces for ZG trace pairs.</para>
    /// </summary>
    public class AirReferenceDataTrace : DataTrace
    {
        /// <summary>
        /// Always returns the raw values as there are not corrections to apply to air references.
        /// </summary>
        [XmlIgnore]
        public override TraceValues CorrectedValues => rawValues;

    }
}
