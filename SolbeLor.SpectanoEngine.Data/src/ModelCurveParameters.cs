/*
 * Holds a model curve as coefficient and tau vectors plus a scalar I0, copying each input into a
 * new vector when constructed.
 */
using System;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common.Data;
namespace SolbeLor.SpectanoEngine.Data
{
    public struct ModelCurveParameters
    {
        public readonly Vector Coefficients;
        public readonly Vector Taus;
        public double I0;
        public ModelCurveParameters(Vector coefficients,
            Vector taus, double i0)
        {
            Coefficients = new Vector(coefficients);
            Taus = new Vector(taus);
            I0 = i0;
        }
        public ModelCurveParameters(Vector coefficients,
            OneBasedList<double> taus, double i0)
        {
            Coefficients = new Vector(coefficients);
            Taus = new Vector(taus.Count);
            // The list is read at indices 1 through Count and the new Vector is written at the
            // same indices.
            for (int i = 1; i <= taus.Count; i++)
                Taus[i] = taus[i];
            I0 = i0;
        }
        public bool IsEmpty
        {
            get
            {
                // A default-constructed struct leaves both vectors null, which this check detects.
                return Coefficients == null || Taus == null;
            }
        }
    }
}
