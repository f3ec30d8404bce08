using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Contains possible values for the noise suppression
	/// </summary>
	[ComVisible(true)]
	[Guid("34F7AEAA-0B17-49AD-9C89-2DC3B0682D45")]
	public enum NoiseSuppression
	{
		/// <summary>
		/// Standard noise suppression for <see cref="MaterialAnalyzer.MidLayer.Measurements.FrequencyDomain"/> and <see cref="MaterialAnalyzer.MidLayer.Measurements.TimeDomain"/>.
		/// That means it uses 
		/// for FDS
		/// <para>- 25mHz and 1mHz bandpass</para>
		/// <para>- PSR (power spectral ratio)</para>
		/// <para>- CLS (combined level and phase shift)</para> 
		/// <para>and for PDC</para>
		/// <para>- Average smoothing</para>
		/// <para>- Trend anylsis</para>
		/// <para>with repetitions</para>
		/// </summary>
		Standard = 0,
		/// <summary>
		/// advanced noise suppression for <see cref="MaterialAnalyzer.MidLayer.Measurements.FrequencyDomain"/> and <see cref="MaterialAnalyzer.MidLayer.Measurements.TimeDomain"/>, and the
		/// resulting estimation of an RC-parallel circuit model.It uses 
		/// for FDS
		/// <para>- 25mHz and 1mHz bandpass</para>
		/// <para>- PSR (power spectral ratio)</para>
		/// <para>- Simplex iterations (exp-fit) or Levenberg-Marquardt (C(f)) that will use for</para>
		/// <para>and for PDC</para>
		/// <para>- Average smoothing</para>
		/// <para>- Trend anylsis</para>
		/// <para>with repetitions</para>
		/// <para>You have to set an initial guess for each current type including the dielectric property 
		/// <see cref="TrendAnalysisConfiguration.DielectricPropertyModelDescription"/></para>
		/// 
		/// </summary>
		Improved = 1,
	}
}
