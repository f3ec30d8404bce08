using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
   /// <summary>
   /// Contains possible result types. 
   /// These are extracted in <see cref="IFrequencySweepMeasurement.GetMeasurementData""/> when new data is available
   /// that in other words means that the result can be extracted.
   /// <para>
   /// Use <see cref="DeviceStatus"/> to request current state of device; do not poll this method
   /// in a high frequency since this can lead to performance issues.
   /// You should handle <see cref="Interfaces.MeasurementModes.Sweep.FrequencySweep.FrequencySweepEvents.NewFdsResultAvailable"/> and <see cref="Interfaces.MeasurementModes.Sweep.FrequencySweep.FrequencySweepEvents.NewFdsResultAvailable"/> for indication of new data.
   /// </para>
   /// Note that this interfaces does not provide access to the enum for <see cref="MaterialAnalyzer.MidLayer.DataTypes.FrequencyDomain.FDSResult"/>.
   /// The underlying data that can be extracted by these interfaces are always <see cref="MaterialAnalyzer.MidLayer.DataTypes.FrequencyDomain.FDSResult"/>s.
   /// </summary>
   [ComVisible(true)]
	[Guid("F937552E-87AF-4015-BE5A-7D9CC9EFBFBD")]
	public enum ResultType
   {
      /// <summary>
		/// <see cref="MaterialAnalyzer.MidLayer.DataTypes.FrequencyDomain.FDSResult"/> from polarization current (fast results)
		/// from a running DC stress (measurement being paused or running). This is currently only supported for <see cref="MaterialAnalyzer.MidLayer.Measurements.FrequencyDomain"/>
      /// </summary>
		Fds,
      /// <summary>
      /// <see cref="MaterialAnalyzer.MidLayer.DataTypes.FrequencyDomain.FDSResult"/> from polarization current
      /// </summary>
		Polarization,
      /// <summary>
      /// <see cref="MaterialAnalyzer.MidLayer.DataTypes.FrequencyDomain.FDSResult"/> from depolarization current
      /// </summary>
		Depolarization
   }
}
