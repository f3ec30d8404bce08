using SolbeLor.MaterialAnalyzer.AutomationInterface.DataTypes;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording.Results;
using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    /// <summary>
    /// Represents a result in the frequency domain spectroscopy use case.
    /// </summary>
    [Guid("9BC78584-18A3-49F9-AB3C-9AF25F2BB84D")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class RecorderFdsResultImplementation : RecorderFdsResult
    {
        #region Class Properties

        /// <summary>
        /// Gets the dielectric power loss factor tangent delta with reference to the current frequency point of the sweep.
        /// </summary>
        public double TangentDelta { get; }

        /// <summary>
        /// Gets the current frequency stored in the result.
        /// </summary>
        public double Frequency { get; }

        #endregion

        /// <summary>
        /// Tangent delta is stored as given, with no calibration applied here.
        /// </summary>
        internal RecorderFdsResultImplementation(double frequency, double tangentDelta)
        {
            TangentDelta = tangentDelta;
            Frequency = frequency;
        }
    }
}
