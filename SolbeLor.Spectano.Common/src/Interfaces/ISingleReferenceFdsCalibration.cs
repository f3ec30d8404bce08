/*
 * Supplies the inputs for calibrating against one reference; a missing reference capacitance
 * yields a null result.
 */
namespace SolbeLor.Spectano.Common.Interfaces
{
    public interface ISingleReferenceFdsCalibration
    {
        double RefVacuumCapacitance { get; }
        double RawCapacitance1 { get; }
        double RawCapacitance2 { get; }
        double? ReferenceCapacitance1 { get; }
        double? ReferenceCapacitance2 { get; }
    }
}
