namespace SolbeLor.SpectanoEngine.Common.Units
{
    /// <summary>
    /// The prefixes a unit may be shown with, by kind of unit.
    /// </summary>
    public static class UnitDefaults
    {
        public static readonly UnitPrefix[] Default =
        {
            UnitPrefix.f, UnitPrefix.p, UnitPrefix.n, UnitPrefix.µ, UnitPrefix.m, UnitPrefix.None,
            UnitPrefix.k, UnitPrefix.M, UnitPrefix.G, UnitPrefix.T
        };

        /// <summary>Binary units (bytes, bits, baud) have no fractions.</summary>
        public static readonly UnitPrefix[] Computer =
        {
            UnitPrefix.None, UnitPrefix.k, UnitPrefix.M, UnitPrefix.G, UnitPrefix.T, UnitPrefix.P, UnitPrefix.E
        };

        public static readonly UnitPrefix[] Temperatures = { UnitPrefix.None };

        public static readonly UnitPrefix[] Distances =
        {
            UnitPrefix.n, UnitPrefix.µ, UnitPrefix.m, UnitPrefix.c, UnitPrefix.None, UnitPrefix.k
        };

        public static readonly UnitPrefix[] Seconds =
        {
            UnitPrefix.p, UnitPrefix.n, UnitPrefix.µ, UnitPrefix.m, UnitPrefix.None
        };

        public static readonly UnitPrefix[] Percent = { UnitPrefix.None };
    }
}
