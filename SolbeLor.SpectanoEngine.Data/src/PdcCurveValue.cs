using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Represents a single PDC result (a time-current pair).
    /// </summary>
    [Serializable]
    [DataContract]
    public class PdcCurveValue
    {
        /// <summary>
        /// The Name values form the serialized contract. Changing them stops stored data from
        /// matching, while the field names themselves can change freely.
        /// </summary>
        [DataMember(Name = "Time")]
        private double time;

        [DataMember(Name = "Current")]
        private double current;

        /// <summary>
        /// Creates a new <see cref="PdcCurveValue" />.
        /// </summary>
        /// <param name="time">
        /// The time.
        /// </param>
        /// <param name="current">
        /// The electric current.
        /// </param>
        public PdcCurveValue(double time, double current)
        {
            this.time = time;
            this.current = current;
        }

        /// <summary>
        /// Creates a new <see cref="PdcCurveValue" />.
        /// </summary>
        /// <param name="pdcResultPoint">
        /// Contains time and electric current.
        /// </param>
        public PdcCurveValue(PDCResultPoint pdcResultPoint)
        {
            this.time = pdcResultPoint.Time;
            this.current = pdcResultPoint.Current;
        }

        /// <summary>
        /// Gets or sets the time of this value.
        /// </summary>
        [XmlAttribute]
        public double Time
        {
            get { return this.time; }
            set { this.time = value; }
        }

        /// <summary>
        /// Gets or sets the measured electric current of this value.
        /// </summary>
        [XmlAttribute]
        public double Current
        {
            get { return this.current; }
            set { this.current = value; }
        }

        /// <summary>
        /// Casts a PDCResultPoint to a PdcCurveValue.
        /// </summary>
        /// <param name="pdcResultPoint"></param>
        /// <returns></returns>
        public static implicit operator PdcCurveValue(PDCResultPoint pdcResultPoint)
        {
            // Each conversion creates a new object.
            return new PdcCurveValue(pdcResultPoint);
        }

        /// <summary>
        /// Casts a PdcCurveValue to a PDCResulPoint.
        /// </summary>
        /// <param name="dataValue"></param>
        /// <returns></returns>
        public static explicit operator PDCResultPoint(PdcCurveValue dataValue)
        {
            // The cast truncates the time toward zero, so 2.9 s becomes 2 s and fractional times
            // are lost on the way back.
            return new PDCResultPoint((int)dataValue.time, dataValue.current);
        }
    }
}
