/*
 * Holds one polarisation/depolarisation current sample as a time and current pair.
 */
using SolbeLor.SpectanoEngine.Data;

namespace SpectanoAnalyzerSuite.Common.Values {

  public class PdcValue {
    public double Time {get;set;}

    public double Current {get;set;}

    public PdcValue() {
    }

    /// <summary>
    /// Copies Time and Current from an engine curve value.
    /// </summary>
    public PdcValue(PdcCurveValue curveValue)
    {
      this.Current = curveValue.Current;
      this.Time = curveValue.Time;
    }

    public PdcValue(double time, double current) {
      this.Current = current;
      this.Time = time;
    }
  }
}
