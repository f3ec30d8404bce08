/*
 * Holds the measurement list behind a settings file and derives unique names for new and copied
 * measurements from the numbers that follow a shared text in existing names. The collection is
 * left out of XML serialization.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.CommonGUI.Styling;
using SolbeLor.Tools.FileManagement.FileContent;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Settings
{
  public class Measurements : FileContentBase
  {
    #region Properties

    public static string FileName { get; } = "Measurements.xml";

    [XmlIgnore]
    public ObservableCollectionExtended<Measurement> MeasurementCollection { get; private set; }

    #endregion // Properties

    public override string Name => FileName;

    #region Constructor

    public Measurements() : base()
    {
      MeasurementCollection = new ObservableCollectionExtended<Measurement>();
    }

    #endregion // Constructor

    #region Methods

    /// <summary>
    /// Removes the placeholder from the default-name format to get the shared text, then returns
    /// that format filled with the highest parsed number plus one, or 1 when nothing parses; parsed
    /// 1 and 4 give 5.
    /// </summary>
    public string CalculateNextFreeMeasurementName()
    {
      var names = MeasurementCollection.Select(m => m.MeasurementName);
      var numbers = ConvertToInt(names as string[] ?? names.ToArray(), General.DefaultMeasurementName.Replace("{0}", string.Empty));

      var max = 1;
      var numbersArray = numbers as int[] ?? numbers.ToArray();
      if (numbersArray.Any())
        max = numbersArray.Max() + 1;

      return string.Format(General.DefaultMeasurementName, max);
    }

    public string CalculateNextFreeMeasurementCopyName(string originalName)
    {
      var copySuffix = originalName + " " + ControlLabels.MarkedAsCopiedShort;

      // A name equal to the bare copy text counts as copy 1, so with that copy and copy 2 present
      // the next is 3; with no copies the short marker alone is used.
      var names = MeasurementCollection.Select(m => m.MeasurementName.Equals(copySuffix) ? m.MeasurementName + " 1" : m.MeasurementName);
      var numbers = ConvertToInt(names as string[] ?? names.ToArray(), copySuffix);

      var max = 0;
      var numbersArray = numbers as int[] ?? numbers.ToArray();
      if (numbersArray.Any())
        max = numbersArray.Max() + 1;

      string nr = max == 0 ? ControlLabels.MarkedAsCopiedShort : string.Format(ControlLabels.MarkedAsCopied, max);

      return originalName + " " + nr;
    }

    public void ClearResults() => MeasurementCollection.ToList().ForEach(m => { m.ClearResults(); });

    public LineStyle CalculateNextStyle() => MeasurementCollection.CalculateNextStyle();

    private static IEnumerable<int> ConvertToInt(IEnumerable<string> source, string stringToReplace)
    {
      int x = 0;
      // Where and Select run element by element, so Select reads the x that TryParse just wrote
      // for the same string; names whose remainder does not parse are dropped.
      return source.Where(str => int.TryParse(str.Replace(stringToReplace, string.Empty), out x)).Select(str => x);
    }

    #endregion // Methods
  }
}
