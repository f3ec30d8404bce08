/*
 * Holds shared limits for test-cell lengths, area lengths and vacuum capacitance, plus cell
 * dimensions and the vendor web address.
 */
namespace SolbeLor.Spectano.Common
{
    /// <summary>
    /// Describes the common definitions of all analyzer test cells
    /// </summary>
    public static class CommonTestCellDefinitions
    {
        /// <summary>
        /// Lengths and area lengths share the same lower limit, but the area length allows a far
        /// larger upper limit.
        /// </summary>
        public const double MinimumLength = 1e-15;
        public const double MaximumLength = 1e3;
        public const double MinimumAreaLength = 1e-15;
        public const double MaximumAreaLength = 1.13e24;
        public const double MaximumVacuumCapacitance = 1e10;
        public const double MinimumVacuumCapacitance = 0;
        public const double MinimumVacuumCapacitanceResolution = 1e-18;
        public const double Dsh100ElectrodeCoatingDiameter = 0.049;
        public const double Dsh100GuardGap = 0.001;
        public const string Url = "http://www.vendor.example";
        public const string UrlShort = "www.vendor.example";
    }
}
