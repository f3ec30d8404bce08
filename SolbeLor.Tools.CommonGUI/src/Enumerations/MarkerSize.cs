namespace SolbeLor.Tools.CommonGUI.Enumerations
{
	/// <summary>
	/// Describes the size of the point marker.
	/// </summary>
	public enum MarkerSize
	{
		/// <summary>
		/// The micro size.
		/// </summary>
		Micro = 5,
		/// <summary>
		/// The small size.
		/// </summary>
		Small = 10,
		/// <summary>
		/// The medium size.
		/// </summary>
		Medium = 15,
		/// <summary>
		/// The large size.
		/// </summary>
		Large = 20,
	}
}
