using System;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Origin of a curve point. Flags, so filters combine sources with | (FdsCurve.GetPoints,
    /// GetValuesFiltered); a point carries a single source.
    /// </summary>
    [Flags]
    public enum CurvePointSource
    {
        Unknown = 0,
        Measurement = 1,
        Import = 2,
        CreatedFromDevice = 4,
        Calculation = 8,
        CalculationFiltered = 16,
        CalculationUnstable = 32,
        CalculationUnstableFiltered = 64,
        CalculationExtrapolation = 128,
        PdcConversion = 256,
        ShortTimeConversion = 512,
        All = Measurement | Import | CreatedFromDevice | Calculation | CalculationFiltered | CalculationUnstable
            | CalculationUnstableFiltered | CalculationExtrapolation | PdcConversion | ShortTimeConversion
    }

    public static class CurvePointSourceExtensions
    {
        /// <summary>
        /// True when the source equals one of the given sources.
        /// </summary>
        public static bool IsOneOf(this CurvePointSource source, params CurvePointSource[] sources)
        {
            return sources.Contains(source);
        }
    }
}
