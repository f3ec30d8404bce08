using System.Windows.Media;
using SolbeLor.Tools.CommonGUI.Enumerations;

namespace SolbeLor.Tools.CommonGUI.Styling
{
	/// <summary>
	/// The look of a trace or cursor line: colour, pattern, weight and point shape.
	/// </summary>
	public class LineStyle : LineStyleBase
	{
		private LineStyleType type = LineStyleType.Trace;
		private Color color = Colors.Black;
		private LinePattern pattern = LinePattern.Solid;
		private int weight = 1;
		private int pointShapeNumber;

		/// <summary>
		/// Gets or sets the kind of line the style is for.
		/// </summary>
		public LineStyleType Type
		{
			get => this.type;
			set => this.Set(ref this.type, value);
		}

		/// <summary>
		/// Gets or sets the line and point colour.
		/// </summary>
		public Color Color
		{
			get => this.color;
			set => this.Set(ref this.color, value);
		}

		/// <summary>
		/// Gets or sets the line pattern.
		/// </summary>
		public LinePattern Pattern
		{
			get => this.pattern;
			set => this.Set(ref this.pattern, value);
		}

		/// <summary>
		/// Gets or sets the line width in pixels.
		/// </summary>
		public int Weight
		{
			get => this.weight;
			set => this.Set(ref this.weight, value);
		}

		/// <summary>
		/// Gets or sets the number of the point shape (0 is the first shape).
		/// </summary>
		public int PointShapeNumber
		{
			get => this.pointShapeNumber;
			set => this.Set(ref this.pointShapeNumber, value);
		}

		/// <summary>
		/// Gets the style as it was generated, saved by <see cref="SaveDefault"/>. It has a setter so that it is
		/// serialised with the style.
		/// </summary>
		public LineStyle Default { get; set; }

		/// <summary>
		/// Saves a copy of the current values as <see cref="Default"/>.
		/// </summary>
		public void SaveDefault()
		{
			this.Default = new LineStyle
			{
				Type = this.Type,
				Color = this.Color,
				Pattern = this.Pattern,
				Weight = this.Weight,
				PointShapeNumber = this.PointShapeNumber,
			};
		}

		/// <inheritdoc />
		protected override void OnCloned()
		{
			this.Default = this.Default?.Clone<LineStyle>();
		}
	}
}
