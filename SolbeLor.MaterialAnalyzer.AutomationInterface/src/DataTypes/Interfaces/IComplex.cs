using System.Runtime.InteropServices;
using SolbeLor.SpectanoEngine.Common.Calculation;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.DataTypes.Interfaces
{
   /// <summary>
   /// Interface for Complex
   /// </summary>
   [ComVisible(true)]
   [Guid("47B9EFD1-CA8C-42A0-9930-2698476D8B98")]
   [InterfaceType(ComInterfaceType.InterfaceIsDual)]
   public interface IComplex
   {
      /// <summary>
      /// The imaginary part of this complex number.
      /// </summary>
      double Imaginary { get; }

      /// <summary>
      /// The Real part of this complex number.
      /// </summary>
      double Real { get; }

      /// <summary>
      /// The absolute value of this complex number.
      /// The magnitude is 'z' for real numbers or 'determinant(z*z') for complex numbers
      /// </summary>
      double Magnitude { get; }

      /// <summary>
      /// The absolute value of this complex number in dB.
      /// </summary>
      double MagnitudeDB { get; }

      /// <summary>
      /// The phase of this complex number.
      /// </summary>
      double Phase { get; }
   }
}
