/*
 * Stores the sample thickness and vacuum capacitance entered for a measurement and tracks whether
 * the values the current cell type needs have been given. The measurement's TestCellImplementation
 * decides what is required: thickness for disk cells, capacitance for OtherTestCell, and neither
 * for cylindrical cells. Reset marks values that are not required as already configured.
 */
using System;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using SolbeLor.Spectano.Common;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    [PublicAPI]
    internal class TestCellSampleImplementation : TestCellSample
    {

        private double vacuumCapacitance;

        private bool isSampleThicknessConfigured;
        private bool isVacuumCapacitanceConfigured;

        private double sampleThickness;

        /// <summary>
        /// Example: after Reset on a disk cell, only the thickness flag is false, so setting
        /// SampleThickness makes this true. A cylindrical cell is configured right after Reset.
        /// </summary>
        public bool IsConfigured => isSampleThicknessConfigured && isVacuumCapacitanceConfigured;

        public ITestCell Measurement { get; }

        public double SampleThickness
        {
            get => sampleThickness;
            set
            {
                ValidateInput(value);

                // Reached only after validation passes, so a rejected value keeps the previous
                // thickness and flag.
                sampleThickness = value;
                isSampleThicknessConfigured = true;
            }
        }

        public double VacuumCapacitance
        {
            // Only OtherTestCell returns the stored value; other types compute it from the
            // geometry. A disk cell therefore throws here until SampleThickness is set, because a
            // thickness of 0 fails CalculateVacuumCapacity's check.
            get => ((TestCellImplementation)Measurement.TestCell).TestCellType == Enumerations.TestCellType.OtherTestCell ? vacuumCapacitance : ((TestCellImplementation)Measurement.TestCell)?.CalculateVacuumCapacity(SampleThickness) ?? 1;
            set
            {
                ValidateInput(value);

                vacuumCapacitance = value;
                isVacuumCapacitanceConfigured = true;
            }
        }

        public TestCellSampleImplementation(ITestCell measurement)
        {
            Measurement = measurement;
            // Reset reads Measurement.TestCell, so the measurement must already have its test
            // cell.
            Reset();
        }

        public void Reset()
        {
            vacuumCapacitance = 0;
            sampleThickness = 0;

            // Derived from the cell type at the time of the call.
            isVacuumCapacitanceConfigured = !RequiresVacuumCapacitance;
            isSampleThicknessConfigured = !RequiresSampleThickness;
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, which selects the checks; any other
        /// name passes unchecked.
        /// </summary>
        private void ValidateInput(double value, [CallerMemberName] string propertyName = null)
        {
            var cell = (TestCellImplementation) Measurement.TestCell;

            if (propertyName == nameof(SampleThickness))
            {
                if (!RequiresSampleThickness)
                {
                    throw Resources.NoSampleThicknessRequired.ToArgumentException(cell.TestCellType);
                }

                // Thickness is held to the diameter limits, both inclusive.
                if (value < MaterialAnalyzerCommonDefinitions.MinDiameter || value > MaterialAnalyzerCommonDefinitions.MaxDiameter)
                {
                    throw new ArgumentException(string.Format(Resources.SampleThicknessMustBeInRange, MaterialAnalyzerCommonDefinitions.MinDiameter, MaterialAnalyzerCommonDefinitions.MaxDiameter));
                }
            }
            else if (propertyName == nameof(VacuumCapacitance))
            {
                if (!RequiresVacuumCapacitance)
                {
                    throw Resources.NoVacuumCapacitanceRequired.ToArgumentException(cell.TestCellType);
                }

                if (value <= 0)
                {
                    throw Resources.VacuumCapacitanceMustNeitherBeNegativNorZero.ToArgumentException();
                }
            }
        }

        private bool RequiresSampleThickness
        {
            get
            {
                if (((TestCellImplementation)Measurement.TestCell).IsDiskTestCell)
                {
                    return true;
                }

                return false;
            }
        }

        private bool RequiresVacuumCapacitance
        {
            get
            {
                if (((TestCellImplementation)Measurement.TestCell).IsOthersTestCell)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
