/*
 * Defines two serializable value types that each hold one measured point: a frequency with real
 * and imaginary parts, or an integer time with a current value.
 */
using System;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Result point of an FDS measurement.
    /// </summary>
    [Serializable]
    public struct FDSResultPoint
    {
        double frequency;
        double real;
        double imag;

        public FDSResultPoint(double freq, double real, double imag)
        {
            this.frequency = freq;
            this.real = real;
            this.imag = imag;
        }

        public double Frequency { get => frequency; set => frequency = value; }
        public double Real { get => real; set => real = value; }
        public double Imag { get => imag; set => imag = value; }

        /// <summary>
        /// Returns only the type name, so logs and property grids show no point values.
        /// </summary>
        public override string ToString() => GetType().Name;
    }


    /// <summary>
    /// Result point of a polarization or depolarization current measurement.
    /// </summary>
    [Serializable]
    public struct PDCResultPoint
    {
        /// <summary>
        /// Time is an integer; point lists built from result messages assign it as a count plus a
        /// multiple of a fixed step.
        /// </summary>
        int time;
        double current;

        public PDCResultPoint(int time, double current)
        {
            this.time = time;
            this.current = current;
        }

        public int Time { get => time; set => time = value; }
        public double Current { get => current; set => current = value; }


        public override string ToString() => GetType().Name;
    }
}
