namespace SolbeLor.Tools.CommonGUI.Enumerations
{
	/// <summary>
	/// Defined the type of the line, trace or cursor.
	/// </summary>
	public enum LineStyleType
	{
		/// <summary>
		/// Trace type
		/// </summary>
		Trace,
		/// <summary>
		/// Cursor type
		/// </summary>
		Cursor,
		/// <summary>
		/// Solid trace of a measurement
		/// </summary>
		Solid,
		/// <summary>
		/// Reference trace type
		/// </summary>
		NotStippled,
		/// <summary>
		/// Default type, used when nothing else fits
		/// </summary>
		Default,
	}
}
