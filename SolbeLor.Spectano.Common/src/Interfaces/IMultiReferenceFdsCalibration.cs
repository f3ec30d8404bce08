/*
 * Supplies the inputs for calibrating against two references measured at AirGap1 and AirGap2 for a
 * given sample thickness. Nullable reference capacitances may be absent, which skips the
 * correction.
 */
namespace SolbeLor.Spectano.Common.Interfaces
{
    public interface IMultiReferenceFdsCalibration
    {
        double AirGap1 { get; }
        double AirGap2 { get; }
        double SampleThickness { get; }
        double RawCapacitance1 { get; }
        double RawCapacitance2 { get; }
        double FirstRefVacuumCapacitance { get; }
        double SecondRefVacuumCapacitance { get; }
        double? FirstReferenceCapacitance1 { get; }
        double? FirstReferenceCapacitance2 { get; }
        double? SecondReferenceCapacitance1 { get; }
        double? SecondReferenceCapacitance2 { get; }
    }
}
