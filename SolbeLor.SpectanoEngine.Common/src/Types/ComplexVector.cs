/*
 * Complex-valued vector that adds only constructors to the generic Vector base: by size, from
 * entries, or from another vector.
 */
namespace SolbeLor.SpectanoEngine.Common.Types
{
    public class ComplexVector : Vector<Complex>
    {
        public ComplexVector(int n)
            : base(n)
        {
        }

        public ComplexVector(params Complex[] c)
            : base(c)
        {
        }

        public ComplexVector(ComplexVector a)
            : base(a)
        {
        }
    }
}
