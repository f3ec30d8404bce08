/*
 * Holds one optional frequency, which is null when unset.
 */
namespace SpectanoAnalyzerSuite.Common.Values {
  public class FrequencyPoint {

    public double? Frequency{get;set;}

    public FrequencyPoint()
    {
    }

    public FrequencyPoint(double? frequency)
    {
      this.Frequency = frequency;
    }
  }
}
