using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Engine.Messages;
using System;

namespace SolbeLor.MaterialAnalyzer.DeviceMonitor
{
    /// <summary>
    /// Provides the monitoring result value of <see cref="IDirana.NewMonitorFdsCurve"/> event.
    /// </summary>
    public class MonitorFdsResultEventArgs : EventArgs
    {
        /// <summary>
        /// The monitored frequency.
        /// </summary>
        public double Frequency { get; private set; }

        /// <summary>
        /// The monitored amplitude in Volt.
        /// </summary>
        public double Amplitude { get; private set; }

        /// <summary>
        /// The monitored tangent delta.
        /// </summary>
        public double TanDelta { get; private set; }

        /// <summary>
        /// The monitored capacitance in Farad per meter.
        /// </summary>
        public double Capacitance { get; private set; }

        /// <summary>
        /// The monitored impedance in Ohm.
        /// </summary>
        public Complex Impedance { get; private set; }

        /// <summary>
        /// The monitored power factor.
        /// </summary>
        public double PowerFactor { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorFdsResultEventArgs"/> class.
        /// </summary>
        /// <param name="frequency">The monitored frequency.</param>
        /// <param name="amplitude">The monitored amplitude in Volt.</param>
        /// <param name="tanDelta">The monitored tangent delta.</param>
        /// <param name="capacitance">The monitored capacitance in Farad per meter.</param>
        /// <param name="impedance">The monitored impedance in Ohm.</param>
        /// <param name="powerFactor">The monitored power factor.</param>
        internal MonitorFdsResultEventArgs(double frequency, double amplitude, double tanDelta, double capacitance, Complex impedance, double powerFactor)
        {
            this.Frequency = frequency;
            this.Amplitude = amplitude;
            this.TanDelta = tanDelta;
            this.Capacitance = capacitance;
            this.Impedance = impedance;
            this.PowerFactor = powerFactor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorFdsResultEventArgs"/> class.
        /// </summary>
        /// <param name="amplitude">The monitored amplitude in Volt.</param>
        /// <param name="curveValue"> The FDS curve value.</param>
        internal MonitorFdsResultEventArgs(double amplitude, FdsCurveValue curveValue)
        {
            // The amplitude is passed in separately because the curve value does not carry it.
            this.Frequency = curveValue.Frequency;
            this.Amplitude = amplitude;
            this.TanDelta = curveValue.TangentDelta;
            // Capacitance is taken from C1 of the curve value.
            this.Capacitance = curveValue.C1;
            this.Impedance = curveValue.Impedance;
            this.PowerFactor = curveValue.PowerFactor;
        }
    }
}
