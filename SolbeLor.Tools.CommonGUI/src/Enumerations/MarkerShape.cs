namespace SolbeLor.Tools.CommonGUI.Enumerations
{
	/// <summary>
	/// Describes the shape of the point marker.
	/// </summary>
	public enum MarkerShape
	{
		/// <summary>
		/// The plus sign (+) shape.
		/// </summary>
		Plus = 10,
		/// <summary>
		/// The multiplication sign (×) shape.
		/// </summary>
		Cross = 20,
		/// <summary>
		/// A hollow circle shape.
		/// </summary>
		Circle = 30,
		/// <summary>
		/// A filled/solid circle shape.
		/// </summary>
		SolidCircle = 35,
		/// <summary>
		/// A hollow square shape.
		/// </summary>
		Square = 40,
		/// <summary>
		/// A filled/solid square shape.
		/// </summary>
		SolidSquare = 45,
		/// <summary>
		/// A hollow up triangle shape.
		/// </summary>
		UpTriangle = 50,
		/// <summary>
		/// A filled/solid up triangle shape.
		/// </summary>
		SolidUpTriangle = 55,
		/// <summary>
		/// A hollow down triangle shape.
		/// </summary>
		DownTriangle = 60,
		/// <summary>
		/// A filled/solid down triangle shape.
		/// </summary>
		SolidDownTriangle = 65,
		/// <summary>
		/// A hollow diamond shape.
		/// </summary>
		Diamond = 70,
		/// <summary>
		/// A filled/solid diamond shape.
		/// </summary>
		SolidDiamond = 75,
		/// <summary>
		/// A preset vertical line shape.
		/// </summary>
		VerticalLine = 80,
		/// <summary>
		/// A preset horizontal line shape.
		/// </summary>
		HorizontalLine = 90,
	}
}
