using System;
using System.Globalization;

namespace SolbeLor.Tools.Common.Units
{
    /// <summary>
    /// A number with a unit, split into a mantissa and an SI prefix. A normed representation picks
    /// the prefix that brings the mantissa into [1, 1000) (within femto to tera); otherwise the
    /// mantissa is the value itself, without prefix.
    /// </summary>
    public class DoubleRepresentation
    {
        public DoubleRepresentation(double? value, string unit, bool isNormed = false)
        {
            Unit = unit ?? string.Empty;
            Mantissa = value;
            ExponentSymbol = ExponentSymbol.None;

            if (!isNormed || !value.HasValue || value.Value == 0 || double.IsNaN(value.Value) || double.IsInfinity(value.Value))
                return;

            int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value.Value)) / 3) * 3;
            exponent = Math.Max((int)ExponentSymbol.Femto, Math.Min((int)ExponentSymbol.Tera, exponent));
            ExponentSymbol = (ExponentSymbol)exponent;
            Mantissa = value.Value / Math.Pow(10, exponent);
        }

        public double? Mantissa { get; }

        public ExponentSymbol ExponentSymbol { get; }

        public string Unit { get; }

        /// <summary>
        /// The SI symbol of the prefix: "k" for kilo, "µ" for micro, empty without prefix.
        /// </summary>
        public string Symbol
        {
            get
            {
                switch (ExponentSymbol)
                {
                    case ExponentSymbol.Femto: return "f";
                    case ExponentSymbol.Pico: return "p";
                    case ExponentSymbol.Nano: return "n";
                    case ExponentSymbol.Micro: return "µ";
                    case ExponentSymbol.Milli: return "m";
                    case ExponentSymbol.Kilo: return "k";
                    case ExponentSymbol.Mega: return "M";
                    case ExponentSymbol.Giga: return "G";
                    case ExponentSymbol.Tera: return "T";
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// The mantissa in <paramref name="format"/>, a space, the prefix symbol and the unit, e.g.
        /// "1.50 kHz"; empty without a value.
        /// </summary>
        public string ToString(string format)
        {
            if (!Mantissa.HasValue)
                return string.Empty;

            return $"{Mantissa.Value.ToString(format, CultureInfo.CurrentCulture)} {Symbol}{Unit}".TrimEnd();
        }

        public override string ToString()
        {
            return ToString("G");
        }
    }
}
