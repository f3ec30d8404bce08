/*
 * Dual COM interface for the data of one sweep. Each quantity is exposed as a plain array that COM
 * clients can read. The FdsResults, PolarizationResults and DepolarizationResults dictionaries,
 * keyed by a double, give .NET callers per-point objects instead. Count takes a ResultType, so a
 * client can ask how many entries one kind of result holds.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.DataTypes;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep
{
    [Guid("2FAA1291-A0D1-4DA1-BA98-DD4F69F44614")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface Results
    {
        /// <summary>
        /// Double arrays reach COM clients as SAFEARRAYs, which late-bound callers can index
        /// directly.
        /// </summary>
        [DispId(1)]
        double[] FrequencyPoints { get; }

        [DispId(2)]
        Complex[] ComplexCapacitance { get; }

        [DispId(3)]
        double[] Omega { get; }

        [DispId(4)]
        double[] TangentDelta { get; }

        [DispId(5)]
        Complex[] Impedance { get; }
        [DispId(6)]
        Complex[] Admittance { get; }

        [DispId(7)]
        Complex[] EpsilonRelative { get; }

        [DispId(8)]
        double[] PowerFactor { get; }

        [DispId(9)]
        double[] SerialResistance { get; }

        [DispId(10)]
        double[] SerialCapacitance { get; }

        [DispId(11)] 
        double[] ParallelResistance { get; }

        [DispId(12)]
        double[] ParallelCapacitance { get; }

        //COM Interoperability does not support generic types
        [ComVisible(false)]
        Dictionary<double, BaseFdsResult> FdsResults { get; }

        /// <summary>
        /// From here on the members cover polarization and depolarization currents, their times and
        /// the resistance and conductivity values. DispIds continue at 13 because the dictionary
        /// above has none.
        /// </summary>
        [DispId(13)]
        double[] PolarizationCurrent { get; }

        [DispId(14)]
        double[] DepolarizationCurrent { get; }

        [DispId(15)]
        double[] PolarizationTime { get; }

        [DispId(16)]
        double[] DepolarizationTime { get; }

        [DispId(17)]
        double[] Resistance { get; }

        [DispId(18)]
        double[] Conductivity { get; }

        [DispId(19)]
        double[] SpecificResistance { get; }

        [DispId(20)]
        double[] SpecificConductivity { get; }

        //COM Interoperability does not support generic types
        [ComVisible(false)]
        Dictionary<double, BasePdcResult> PolarizationResults { get; }

        //COM Interoperability does not support generic types
        [ComVisible(false)]
        Dictionary<double, BasePdcResult> DepolarizationResults { get; }

        /// <summary>
        /// A method rather than a property because it needs the ResultType to count; it is the only
        /// member here that takes a parameter.
        /// </summary>
        [DispId(21)]
        int Count(ResultType resultType);
    }
}
