/*
 * Holds the electrode geometry of a measurement's test cell and turns it into a vacuum
 * capacitance. Each Configure method sets the cell type and clears the sample data of the
 * measurement and of both reference measurements. It then stores the geometry through private
 * setters that range-check it, and returns the same object under the interface for that cell kind.
 * CalculateVacuumCapacity later picks a parallel-plate or coaxial-cylinder formula from the stored
 * type; TestCellSampleImplementation calls it when VacuumCapacitance is read. A cell starts as
 * OtherTestCell, which stores no geometry, so the sample's vacuum capacitance is set directly
 * instead.
 */
using System;
using JetBrains.Annotations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using SolbeLor.Spectano.Common;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    /// <summary>
    /// One instance implements every listed cell-kind interface, so each Configure method can
    /// return this under a narrower interface.
    /// </summary>
    [PublicAPI]
    internal class TestCellImplementation : TestCell, Dsh100, DiskElectrodesWithGuardRing, DiskElectrodesWithoutGuardRing, CylindricalElectrodesWithGuardRing, CylindricalElectrodesWithoutGuardRing, OtherTestCell
    {
        /// <summary>
        ///     Vacuum permittivity - Absolute dielectric constant
        /// </summary>
        protected const double Epsilon0 = 8.854E-12;

        // cell geometry variables
        private double testCellDiameter;
        /// <summary>
        /// Values from an earlier configuration are not cleared when the type changes. Each formula
        /// reads only the fields that its own Configure method sets, so leftover values never enter
        /// a calculation.
        /// </summary>
        private double testCellInnerDiameter;
        private double testCellOuterDiameter;
        private double testCellElectrodeLength;
        private double testCellGuardGap;

        /// <summary>
        /// Set only by the constructor and the Configure methods. TestCellSampleImplementation
        /// reads it to decide which sample values are required.
        /// </summary>
        public TestCellType TestCellType { get; private set; }

        public DiskElectrodesWithGuardRing ConfigureDiskElectrodeWithGuardRingTestCell(double diameter, double guardGap)
        {
            // The type must change before the resets below, because
            // TestCellSampleImplementation.Reset works out which values are still missing from the
            // current type. The type and the resets stay in effect even if a setter below throws
            // on an out-of-range argument.
            TestCellType = TestCellType.DiskElectrodesWithGuardRing;

            (Measurement.TestCellSample as TestCellSampleImplementation)?.Reset();
            // Both reference measurements hold their own sample objects, so they are cleared as
            // well.
            ResetTestCellSampleReference();

            Diameter = diameter;
            GuardGap = guardGap;

            return this;
        }

        public DiskElectrodesWithoutGuardRing ConfigureDiskElectrodeWithoutGuardRingTestCell(double diameter)
        {
            TestCellType = TestCellType.DiskElectrodesWithoutGuardRing;

            (Measurement.TestCellSample as TestCellSampleImplementation)?.Reset();
            ResetTestCellSampleReference();

            Diameter = diameter;

            return this;
        }

        public Dsh100 ConfigureDsh100TestCell()
        {
            TestCellType = TestCellType.DiskElectrodesWithGuardRing;

            (Measurement.TestCellSample as TestCellSampleImplementation)?.Reset();
            ResetTestCellSampleReference();

            // Fixed guard-ring disk geometry. The effective diameter is 0.049 + 0.001 = 0.05, so
            // the area is π/4 · 0.0025 ≈ 0.0019635.
            Diameter = 0.049;
            GuardGap = 0.001;

            return this;
        }

        public CylindricalElectrodesWithGuardRing ConfigureCylindricalElectrodeWithGuardRingTestCell(double innerDiameter, double outerDiameter, double guardGap, double electrodeLength)
        {
            TestCellType = TestCellType.CylindricalElectrodesWithGuardRing;

            (Measurement.TestCellSample as TestCellSampleImplementation)?.Reset();
            ResetTestCellSampleReference();

            InnerDiameter = innerDiameter;
            OuterDiameter = outerDiameter;
            GuardGap = guardGap;
            ElectrodeLength = electrodeLength;

            return this;
        }

        public CylindricalElectrodesWithoutGuardRing ConfigureCylindricalElectrodeWithoutGuardRingTestCell(double innerDiameter, double outerDiameter, double electrodeLength)
        {
            TestCellType = TestCellType.CylindricalElectrodesWithoutGuardRing;

            (Measurement.TestCellSample as TestCellSampleImplementation)?.Reset();
            ResetTestCellSampleReference();

            InnerDiameter = innerDiameter;
            OuterDiameter = outerDiameter;
            ElectrodeLength = electrodeLength;

            return this;
        }

        /// <summary>
        /// No geometry is stored; CalculateVacuumCapacity returns 0 for this type.
        /// </summary>
        public OtherTestCell ConfigureOtherTestCell()
        {
            TestCellType = TestCellType.OtherTestCell;

            (Measurement.TestCellSample as TestCellSampleImplementation)?.Reset();
            ResetTestCellSampleReference();

            return this;
        }

        /// <summary>
        /// Uses the diameter limits, the same as the three diameter properties; the gap has no
        /// bounds of its own.
        /// </summary>
        public double GuardGap
        {
            get => testCellGuardGap;
            private set
            {
                CheckDiameterRange(value);

                testCellGuardGap = value;
            }
        }

        public double InnerDiameter
        {
            get => testCellInnerDiameter;
            private set
            {
                CheckDiameterRange(value);

                testCellInnerDiameter = value;
            }
        }

        public double OuterDiameter
        {
            get => testCellOuterDiameter;
            private set
            {
                CheckDiameterRange(value);

                testCellOuterDiameter = value;
            }
        }

        /// <summary>
        /// Uses the electrode-length limits, not the diameter limits.
        /// </summary>
        public double ElectrodeLength
        {
            get => testCellElectrodeLength;
            private set
            {
                CheckElectrodeLength(value);

                testCellElectrodeLength = value;
            }
        }

        public double Diameter
        {
            get => testCellDiameter;
            private set
            {
                CheckDiameterRange(value);

                testCellDiameter = value;
            }
        }

        /// <summary>
        /// Dsh100 also counts as a disk cell, because it is stored as DiskElectrodesWithGuardRing.
        /// </summary>
        internal bool IsDiskTestCell => TestCellType == TestCellType.DiskElectrodesWithGuardRing || TestCellType == TestCellType.DiskElectrodesWithoutGuardRing;

        internal bool IsCylindricalTestCell => TestCellType == TestCellType.CylindricalElectrodesWithGuardRing || TestCellType == TestCellType.CylindricalElectrodesWithoutGuardRing;

        internal bool IsOthersTestCell => TestCellType == TestCellType.OtherTestCell;

        private ITestCell Measurement { get; }

        /// <summary>
        /// Measurement is the owner whose sample and reference samples are reset on every
        /// reconfiguration. All geometry starts at 0.
        /// </summary>
        public TestCellImplementation(ITestCell measurement)
        {
            Measurement = measurement;

            TestCellType = TestCellType.OtherTestCell;
        }

        /// <summary>
        /// sampleThickness is read only for disk cells. OtherTestCell matches no case and returns
        /// 0. The result is in farads when the lengths are in metres.
        /// </summary>
        internal double CalculateVacuumCapacity(double sampleThickness)
        {
            double vacuumCapacity = 0;

            switch (TestCellType)
            {
                case TestCellType.CylindricalElectrodesWithGuardRing:
                {
                    // Rejects only Outer < Inner, which would make the logarithm negative.
                    CheckInnerOuter();

                    // The guard gap is added to the electrode length. Example: inner 0.01, outer
                    // 0.02, length 0.1, gap 0 gives 2π·0.1 / ln 2 ≈ 0.9065, which times Epsilon0
                    // is ≈ 8.03e-12.
                    vacuumCapacity = 2.0 * Math.PI * (ElectrodeLength + GuardGap) / Math.Log(OuterDiameter / InnerDiameter);
                    vacuumCapacity *= Epsilon0;
                    break;
                }

                case TestCellType.CylindricalElectrodesWithoutGuardRing:
                {
                    CheckInnerOuter();

                    vacuumCapacity = 2.0 * Math.PI * ElectrodeLength / Math.Log(OuterDiameter / InnerDiameter);
                    vacuumCapacity *= Epsilon0;

                    break;
                }

                case TestCellType.DiskElectrodesWithGuardRing:
                case TestCellType.DiskElectrodesWithoutGuardRing:
                {
                    CheckSampleThickness(sampleThickness);

                    var cellArea = CalculateDiskCellArea();
                    // ε0·A/d. For DSH100 with d = 0.001: 8.854e-12 · 0.0019635 / 0.001 ≈ 1.74e-11.
                    vacuumCapacity = Epsilon0 * cellArea / sampleThickness;
                    break;
                }
            }

            return vacuumCapacity;
        }

        /// <summary>
        /// Uses diameter plus guard gap as the effective electrode diameter; cells without a
        /// guard ring use the diameter alone.
        /// </summary>
        internal double CalculateDiskCellArea()
        {
            var guardGap = TestCellType == TestCellType.DiskElectrodesWithGuardRing ? GuardGap : 0.0;
            return (Math.PI / 4.0) * Math.Pow(Diameter + guardGap, 2);
        }

        private static void CheckSampleThickness(double sampleThickness)
        {
            if (sampleThickness <= 0)
            {
                throw new ArgumentException(Resources.SampleThicknessMustNeitherBeNegativNorZero);
            }
        }

        /// <summary>
        /// Both bounds are inclusive; a value equal to a limit passes.
        /// </summary>
        private static void CheckDiameterRange(double cellDiameter)
        {
            if (cellDiameter < MaterialAnalyzerCommonDefinitions.MinDiameter)
            {
                throw new ArgumentException(string.Format(Resources.DiameterMustNotBeSmallerThanMin, MaterialAnalyzerCommonDefinitions.MinDiameter));
            }

            if (cellDiameter > MaterialAnalyzerCommonDefinitions.MaxDiameter)
            {
                throw new ArgumentException(string.Format(Resources.DiameterMustNotBeBiggerThan, MaterialAnalyzerCommonDefinitions.MaxDiameter));
            }
        }

        private static void CheckElectrodeLength(double electrode)
        {
            if (electrode < MaterialAnalyzerCommonDefinitions.MinElectrodeLength)
            {
                throw new ArgumentException(string.Format(Resources.ElectrodeLengthMustNotBeSmallerThan, MaterialAnalyzerCommonDefinitions.MinElectrodeLength));
            }

            if (electrode > MaterialAnalyzerCommonDefinitions.MaxElectrodeLength)
            {
                throw new ArgumentException(string.Format(Resources.ElectrodeLengthMustNotBeBiggerThan, MaterialAnalyzerCommonDefinitions.MaxElectrodeLength));
            }
        }

        private void CheckInnerOuter()
        {
            if (OuterDiameter < InnerDiameter)
            {
                throw new ArgumentException(Resources.InnerMustNotBeSmallerThanOuterDiameter);
            }
        }

        /// <summary>
        /// Only a MeasurementImplementation exposes reference measurements. For any other
        /// ITestCell, only the main sample is reset.
        /// </summary>
        private void ResetTestCellSampleReference()
        {
            if (Measurement is MeasurementImplementation measurement)
            {
                (measurement.ReferenceMeasurements.ReferenceMeasurement1.TestCellSampleReference as TestCellSampleReferenceImplementation)?.Reset();
                (measurement.ReferenceMeasurements.ReferenceMeasurement2.TestCellSampleReference as TestCellSampleReferenceImplementation)?.Reset();
            }
        }
    }
}
