/*
 * Maps a vacuum capacitance model to the WPF control that displays it. The base-typed method
 * checks the runtime subtype and forwards to the typed overload. Each overload builds the same
 * VacuumCapacitance control from the concrete instance, the sample thickness and the test cell.
 */
using System.Windows.Controls;
using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuite.Common.VacuumCapacitance;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    public static class VacuumCapacitanceExtensions
    {
        /// <summary>
        /// The explicit "as" casts make the compiler pick the typed overloads. Without them each
        /// call would bind back to this base method and recurse. Any other subtype returns null.
        /// </summary>
        public static Control GetVisualRepresentation(this VacuumCapacitanceBase vacuumCapacitance, SampleThicknessBase sampleThickness, ITestCell<ITestCellSettings> testCell)
        {          
            if (vacuumCapacitance is OtherVacuumCapacitance)
            {
                return (vacuumCapacitance as OtherVacuumCapacitance).GetVisualRepresentation(sampleThickness, testCell);
            }
            else if (vacuumCapacitance is CylindricalVacuumCapacitance)
            {
                return (vacuumCapacitance as CylindricalVacuumCapacitance).GetVisualRepresentation(sampleThickness, testCell);
            }
            else if (vacuumCapacitance is DiskVacuumCapacitance)
            {
                return (vacuumCapacitance as DiskVacuumCapacitance).GetVisualRepresentation(sampleThickness, testCell);
            }
            
            return null;
        }

        /// <summary>
        /// Disk, cylindrical and other capacitances all produce the same control type; only the
        /// constructor argument differs.
        /// </summary>
        public static Control GetVisualRepresentation(this DiskVacuumCapacitance vacuumCapacitance,
            SampleThicknessBase sampleThickness,
            ITestCell<ITestCellSettings> testCell)
        {
            return new Controls.VacuumCapacitance.VacuumCapacitance(vacuumCapacitance, sampleThickness, testCell);
        }

        public static Control GetVisualRepresentation(this CylindricalVacuumCapacitance vacuumCapacitance,
             SampleThicknessBase sampleThickness,
             ITestCell<ITestCellSettings> testCell)
        {
            return new Controls.VacuumCapacitance.VacuumCapacitance(vacuumCapacitance, sampleThickness, testCell);
        }

        public static Control GetVisualRepresentation(this OtherVacuumCapacitance vacuumCapacitance,
             SampleThicknessBase sampleThickness,
             ITestCell<ITestCellSettings> testCell)
        {
            return new Controls.VacuumCapacitance.VacuumCapacitance(vacuumCapacitance, sampleThickness, testCell);
        }
    }
}
