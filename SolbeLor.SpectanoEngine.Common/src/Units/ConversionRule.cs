using System;

namespace SolbeLor.SpectanoEngine.Common.Units
{
    /// <summary>
    /// The pair of formulas that converts between a unit set's base unit and one other unit.
    /// </summary>
    [Serializable]
    public class ConversionRule
    {
        private readonly Func<double, double> fromBaseUnit;
        private readonly Func<double, double> toBaseUnit;

        /// <param name="fromBaseUnit">Base unit value to this unit, e.g. kelvin to Celsius: k => k - 273.15.</param>
        /// <param name="toBaseUnit">This unit to the base unit, e.g. Celsius to kelvin: c => c + 273.15.</param>
        public ConversionRule(Func<double, double> fromBaseUnit, Func<double, double> toBaseUnit)
        {
            this.fromBaseUnit = fromBaseUnit;
            this.toBaseUnit = toBaseUnit;
        }

        public double FromBaseUnit(double value)
        {
            return fromBaseUnit(value);
        }

        public double ToBaseUnit(double value)
        {
            return toBaseUnit(value);
        }
    }
}
