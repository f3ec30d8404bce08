/*
 * Wraps one boolean validity flag in a Tag subtype, fixed at construction.
 */
namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class HasValidDataTag : Tag<bool>
    {
        public HasValidDataTag(bool isValid) : base(isValid)
        {
        }
    }
}
