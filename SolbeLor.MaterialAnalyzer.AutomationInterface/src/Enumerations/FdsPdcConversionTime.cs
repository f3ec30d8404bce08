using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
   /// <summary>
   /// Contains possible look ahead values for FDS/PDC conversion 
   /// </summary>
	[ComVisible(true)]
	[Guid("2B89701E-9CB7-4E29-B570-7206A3103AB6")]
   public enum FdsPdcConversionTime
   {
      /// <summary>
      /// C(f) is interpolated at the point f = 1/t
      /// </summary>
      One_Divided_t,
      /// <summary>
      /// C(f) is interpolated at the point 10·(1/t) (Exception: for streaming, the function One_Divided_t is used)
      /// </summary>
      OneTenth_Divided_t,
      /// <summary>
      /// C(f) is interpolated at the point f = 10*(1/t_min), where t_min is the smallest time stamp sampled
      /// </summary>
      LastFrequencyPoint
   }
}
