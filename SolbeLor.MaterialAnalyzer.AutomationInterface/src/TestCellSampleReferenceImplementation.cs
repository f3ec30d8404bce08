/*
 * Gives a reference measurement its own sample settings by wrapping a private
 * TestCellSampleImplementation that is bound to the same measurement; reads and writes pass
 * through to it. Before a write, extra checks limit what a reference may set, and the wrapped
 * sample then applies its own range and cell-type checks. TestCellImplementation resets both
 * references whenever the cell is reconfigured.
 */
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    [PublicAPI]
    internal class TestCellSampleReferenceImplementation : TestCellSampleReference
    {
        public ITestCell Measurement { get; }

        public double SampleThickness
        {
            get => TestCellSample.SampleThickness;
            set
            {
                ValidateInput();

                TestCellSample.SampleThickness = value;
            }
        }

        public double VacuumCapacitance
        {
            get => TestCellSample.VacuumCapacitance;
            set
            {
                ValidateInput();

                TestCellSample.VacuumCapacitance = value;
            }
        }

        /// <summary>
        /// Delegates, so which values are required follows the shared measurement's current cell
        /// type.
        /// </summary>
        public bool IsConfigured => ((TestCellSampleImplementation) TestCellSample).IsConfigured;

        public TestCellSampleReferenceImplementation(ITestCell measurement, ReferenceMeasurementImplementation referenceMeasurement)
        {
            ReferenceMeasurement = referenceMeasurement;
            Measurement = measurement;
            // Its constructor reads measurement.TestCell, so the test cell must exist first.
            TestCellSample = new TestCellSampleImplementation(measurement);
        }

        public void Reset()
        {
            ((TestCellSampleImplementation) TestCellSample)?.Reset();
        }

        private ReferenceMeasurementImplementation ReferenceMeasurement { get; }

        private TestCellSample TestCellSample { get; }

        /// <summary>
        /// Runs only when the measurement is a MeasurementImplementation. In that case, setting
        /// VacuumCapacitance always throws, and SampleThickness passes only for disk cells.
        /// </summary>
        private void ValidateInput([CallerMemberName] string propertyName = null)
        {
            if (Measurement is MeasurementImplementation measurement)
            {
                var cell = (TestCellImplementation) measurement.TestCell;

                if (propertyName == nameof(VacuumCapacitance))
                {
                    throw Resources.NoVacuumCapacitanceRequired.ToArgumentException(cell.TestCellType);
                }

                // For a non-disk cell, the second reference gets this message first, before the
                // disk-only check below.
                if (!cell.IsDiskTestCell && ReferenceMeasurement == measurement.ReferenceMeasurements.ReferenceMeasurement2)
                {
                    throw Resources.ConfigurationOfPropertyIsOnlyAllowedFor1stReferenceMeasurement.ToArgumentException(propertyName);
                }

                if (propertyName == nameof(SampleThickness) && !cell.IsDiskTestCell)
                {
                    throw Resources.ConfigurationOfPropertyIsOnlyAllowedForDiskTestCells.ToArgumentException(propertyName);
                }
            }
        }
    }
}
