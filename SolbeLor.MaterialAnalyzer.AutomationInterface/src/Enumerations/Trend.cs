using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
   /// <summary>
   /// Contains the possible trends that are returned by
   /// <see
   ///    cref="SolbeLor.MaterialAnalyzer.AutomationInterface.Results.TrendAnalysisResult.ConductivityTrend" />
   ///  or <see cref="SolbeLor.MaterialAnalyzer.AutomationInterface.Results.TrendAnalysisResult.EpsilonInfTrend" />
   /// </summary>
	[ComVisible(true)]
	[Guid("2BEF65A8-06AA-4E6F-9397-4593B6C8ECF5")]
   public enum Trend
   {
      /// <summary>
      /// Steadily ascending trend resulting in <see cref="SolbeLor.MaterialAnalyzer.AutomationInterface.Results.TransientCurveAcceptance.AcceptedWithWarning" />
      /// </summary>
      SteadilyAscending,
      /// <summary>
      /// Steadily descending trend resulting in <see cref="SolbeLor.MaterialAnalyzer.AutomationInterface.Results.TransientCurveAcceptance.AcceptedWithWarning" />
      /// </summary>
      SteadilyDescending,
      /// <summary>
      /// Unsteady trend with difference between start and end value below 10% of mean value or above 10% of mean value resulting in 
      /// <see cref="SolbeLor.MaterialAnalyzer.AutomationInterface.Results.TransientCurveAcceptance.NotAccepted" /> or <see cref="SolbeLor.MaterialAnalyzer.AutomationInterface.Results.TransientCurveAcceptance.NotAcceptedWithFatalFailure" />
      /// </summary>
       Unsteady,
      /// <summary>
      /// Trend with formally ascending or descending characteristic but falls within a 5% difference of the mean value and results in 
      /// <see cref="SolbeLor.MaterialAnalyzer.AutomationInterface.Results.TransientCurveAcceptance.Accepted" />
      ///  </summary>
      Constant,
      /// <summary>
      /// Trend anylsis was not performed
      /// </summary>
      Unknown,

      /// <summary>
      /// Trend was not available but expected
      /// </summary>
      NotAvailable
   }
}
