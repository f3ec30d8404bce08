namespace SpectanoAnalyzerSuite.Common.Interfaces
{
   /// <summary>
   /// Supports a clone method.
   /// </summary>
   /// <typeparam name="T">The object that should be cloned</typeparam>
   public interface ICloneable<out T>
   {
      /// <summary>
      /// Creates a new object that is a copy of this instance.
      /// </summary>
      /// <returns>The clone object.</returns>
      T Clone();
   }
}
