/*
 * Holds one value of any type, set in the constructor and never changed afterwards.
 */
namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class Tag<T>
    {
        public Tag(T value)
        {
            this.Value = value;
        }

        public T Value { get; }
    }
}
