using System;
using System.Xml;
using SolbeLor.SpectanoEngine.Data;
using SpectanoAnalyzerSuite.Common.Values;
using System.Diagnostics.CodeAnalysis;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    /// <summary>
    /// Describes a filled measurement of the Fds algorithm
    /// </summary>
    public class FdsMeasurementResult : MeasurementResultBase, ICloneable
    {
        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        public FdsValue Result { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FdsMeasurementResult"/> class.
        /// </summary>
        public FdsMeasurementResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FdsMeasurementResult"/> class.
        /// </summary>
        /// <param name="vacuumCapacitance">The vacuum capacitance.</param>
        /// <param name="globalDataManager">The global data manager.</param>
        /// <param name="result">The measured values.</param>
        [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
        public FdsMeasurementResult(double? vacuumCapacitance, GlobalDataManager globalDataManager, FdsCurveValue result) : base(globalDataManager)
        {
            // A missing vacuum capacitance falls back to 1.0 so the derived values can still be
            // computed; the result is then scaled as if the cell capacitance were unity.
            var capacitance = vacuumCapacitance ?? 1.0;
            Result = new FdsValue(result, capacitance);
        }

        /// <summary>
        /// Updates the specified vacuum capacitance.
        /// </summary>
        /// <param name="vacuumCapacitance">The vacuum capacitance.</param>
        public void Update(double? vacuumCapacitance)
        {
            // Unlike the constructor, a missing capacitance here is passed on as NaN rather than
            // 1.0, so values derived from it afterwards are not numbers.
            Result.Update(vacuumCapacitance ?? double.NaN);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FdsMeasurementResult"/> class.
        /// </summary>
        /// <param name="globalDataManager">The global data manager.</param>
        /// <param name="result">The result.</param>
        public FdsMeasurementResult(GlobalDataManager globalDataManager, FdsValue result) : base(globalDataManager)
        {
            Result = result;
        }

        /// <summary>
        /// Write results xml.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        public static void WriteResult(XmlWriter writer, FdsMeasurementResult value)
        {
            writer.WriteAttributeString("Real", ToFormattedString(value.Result.Real));
            writer.WriteAttributeString("Imaginary", ToFormattedString(value.Result.Imaginary));
        }

        /// <summary>
        /// Read results xml.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public static FdsMeasurementResult ReadResult(XmlReader reader)
        {
            // The frequency is read from the "key" attribute, which WriteResult never writes; the
            // caller is expected to write it on the same element.
            var frequency = reader.GetAttribute("key");
            var real = reader.GetAttribute("Real");
            var imaginary = reader.GetAttribute("Imaginary");

            // No GlobalDataManager is set and no vacuum capacitance is restored, so a read result
            // holds only frequency, real and imaginary parts.
            return new FdsMeasurementResult
                {
                    Result = new FdsValue
                        {
                            Frequency = Convert.ToDouble(frequency, ValueCulture),
                            Real = Convert.ToDouble(real, ValueCulture),
                            Imaginary = Convert.ToDouble(imaginary, ValueCulture)
                        }
                };
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public object Clone()
        {
            // Builds a new FdsValue from its four stored fields so the clone's value is separate
            // from this one, while the GlobalDataManager reference is shared.
            return new FdsMeasurementResult
            {
                GlobalDataManager = GlobalDataManager,
                Result = new FdsValue(Result.Frequency, Result.Real, Result.Imaginary, Result.VacuumCapacitance)
            };
        }

        /// <summary>
        /// Gets the result value.
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <param name="axisType">Type of the axis.</param>
        /// <returns></returns>
        public override double GetResultValue(ResultView resultView, int axisType)
        {
            // After conversion, 2 selects frequency, 0 the first quantity of a pair and any other
            // value the second quantity of a pair.
            var xAxisType = ConvertAxisType(resultView, axisType);

            if (xAxisType == 2)
            {
                return Result.Frequency;
            }

            switch (resultView)
            {
                case ResultView.BodeTangDelta:
                    return Result.TangentDelta;
                case ResultView.BodePowerFactor:
                    return Result.PowerFactor;
                case ResultView.BodeRx:
                    // Imaginary and second parts are negated so the usually negative quantities
                    // plot as positive values.
                    return xAxisType == 0 ? Result.Impedance.Real : Result.Impedance.Imaginary * -1;
                case ResultView.BodeCc:
                    return xAxisType == 0 ? Result.Capacitance1 : Result.Capacitance2 * -1;
                case ResultView.BodeEe:
                    return xAxisType == 0 ? Result.Epsilon1 : Result.Epsilon2 * -1;
                case ResultView.BodeZPhase:
                    return xAxisType == 0 ? Result.Impedance.Magnitude : Result.Impedance.Phase.ToDegree();
                case ResultView.BodeYPhase:
                    return xAxisType == 0 ? Result.Admittance.Magnitude : Result.Admittance.Phase.ToDegree();
                case ResultView.NyquistComplexZ:
                    return xAxisType == 0 ? Result.Impedance.Real : Result.Impedance.Imaginary * -1;
                case ResultView.NyquistComplexC:
                    return xAxisType == 0 ? Result.ComplexCapacitance.Real : Result.ComplexCapacitance.Imaginary * -1;
                case ResultView.NyquistComplexE:
                    return xAxisType == 0 ? Result.Epsilon.Real : Result.Epsilon.Imaginary * -1;
                case ResultView.ParallelEquivalentCircuit:
                    return xAxisType == 0 ? Result.ParallelResistance : Result.ParallelCapacitance;
                case ResultView.SerialEquivalentCircuit:
                    return xAxisType == 0 ? Result.SerialResistance : Result.SerialCapacitance;
                default:
                    // Any view not listed here has no defined value and raises an exception
                    // instead of returning a default.
                    throw new ArgumentOutOfRangeException(resultView.ToString());
            }
        }

        /// <summary>
        /// Converts the axis type.
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <param name="axisType">Type of the axis.</param>
        /// <returns></returns>
        private static int ConvertAxisType(ResultView resultView, int axisType)
        {
            var isNyquist = resultView.IsOfTypeNyquist();
            var result = axisType;

            // On Bode views axis 2 stays frequency; Nyquist views have no frequency axis, so 2
            // maps to the real part there.
            if (axisType == 2)
            {
                if (!isNyquist)
                {                    
                    return axisType;
                }

                result = 0;
            }

            // On Nyquist views the requested axis 0 maps to the imaginary part, so that 2 gives
            // the real part and 0 the imaginary part. Other values pass through unchanged.
            if (axisType == 0 & isNyquist)
            {
                result = 1;
            }

            return result;
        }
    }
}
