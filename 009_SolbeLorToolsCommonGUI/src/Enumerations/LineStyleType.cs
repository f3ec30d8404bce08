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
	}
}
