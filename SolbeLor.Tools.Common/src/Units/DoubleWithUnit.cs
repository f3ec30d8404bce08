namespace SolbeLor.Tools.Common.Units
{
    /// <summary>
    /// A value and its unit for display, e.g. "5000 Hz", or, normed with an SI prefix, "1.20 nA".
    /// </summary>
    public class DoubleWithUnit
    {
        private readonly int? resolution;

        public DoubleWithUnit(double? value, string unit)
        {
            Value = value;
            Unit = unit;
        }

        /// <param name="resolution">Decimals shown by <see cref="ToString()"/>.</param>
        /// <param name="isNormed">Whether the value is shown with an SI prefix.</param>
        public DoubleWithUnit(double? value, string unit, int resolution, bool isNormed)
            : this(value, unit)
        {
            this.resolution = resolution;
            IsNormed = isNormed;
        }

        public double? Value { get; }

        public string Unit { get; }

        public bool IsNormed { get; }

        public string ToString(string format)
        {
            return new DoubleRepresentation(Value, Unit, IsNormed).ToString(format);
        }

        public override string ToString()
        {
            return ToString(resolution.HasValue ? "F" + resolution.Value : "G");
        }
    }
}
