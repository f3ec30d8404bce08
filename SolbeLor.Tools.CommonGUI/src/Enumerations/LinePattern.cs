using SolbeLor.Tools.ResourceLibrary;
using System.ComponentModel.DataAnnotations;

namespace SolbeLor.Tools.CommonGUI.Enumerations
{
	/// <summary>
	/// describe the line pattern used in some <see cref="System.Windows.Shapes.Line"/>.
	/// </summary>
	public enum LinePattern
	{
		/// <summary>
		/// The line with solid pattern.
		/// </summary>
		[Display(ResourceType = typeof(ControlLabels), Name = nameof(ControlLabels.Solid))]
		Solid = -1,
		/// <summary>
		/// The line with dash pattern.
		/// </summary>
		[Display(ResourceType = typeof(ControlLabels), Name = nameof(ControlLabels.Dash))]
		Dash = 65535,
		/// <summary>
		/// The line with dot-dash pattern.
		/// </summary>
		[Display(ResourceType = typeof(ControlLabels), Name = nameof(ControlLabels.DashDot))]
		DashDot = 67092528,
		/// <summary>
		/// The line with dot pattern.
		/// </summary>
		[Display(ResourceType = typeof(ControlLabels), Name = nameof(ControlLabels.Dot))]
		Dot = 252645135,

		/// <summary>
		/// The line with small dot pattern.
		/// </summary>
		[Display(ResourceType = typeof(ControlLabels), Name = nameof(ControlLabels.SmallDot))]
		SmallDot = 1431655765,

		/// <summary>
		/// The line with dash-dot-dot-dash-dot pattern: 7px on, 7px off, 2px on, 1px off, 2px on, 1px off, 7px on, rest off.
		/// </summary>
		Dash_Dot_Dot_Dash_Dot_7px_7px_2px_1px_2px_1px_7px = 133611647
	}
}
