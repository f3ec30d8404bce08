/*
 * Defines an exception type whose constructors add no state of their own and pass the message,
 * inner exception or serialized data straight to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SolbeLor.MaterialAnalyzer.MidLayer
{
    public class MeasurementTaskNotAvaiableException : Exception
    {
        internal MeasurementTaskNotAvaiableException(string message) : base(message) { }

        internal MeasurementTaskNotAvaiableException() { }

        /// <summary>
        /// Rebuilds the exception from serialized data, letting the base class restore the message
        /// and other stored fields.
        /// </summary>
        internal MeasurementTaskNotAvaiableException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        internal MeasurementTaskNotAvaiableException(string message, Exception innerException) : base(message, innerException) { }
    }
}
