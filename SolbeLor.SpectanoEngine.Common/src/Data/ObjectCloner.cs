namespace SolbeLor.SpectanoEngine.Common.Data
{
    using System.Runtime.Serialization.Formatters.Binary;
    using System.IO;

    #region Static Types

    /// <summary>
    /// Allows you to deep copy an object in .NET with minimal extra coding.
    /// </summary>
    public static class ObjectCloner
    {
        /// <summary>
        /// Returns a copy of the object passed to this method
        /// </summary>
        /// <typeparam name="T"> The generic object type to be copied </typeparam>
        /// <param name="original"> The object to clone </param>
        /// <returns> The cloned object </returns>
        public static T Clone<T>(this T original)
        {
            // Null is returned unchanged; boxed or reference non-null values are serialized.
            if(ReferenceEquals(original, null))
            {
                return original;
            }

            T copy;

            // Every object in the graph must be [Serializable] or Serialize throws. Fields marked
            // [NonSerialized] come back at their default values in the copy.
            var bf = new BinaryFormatter();
            {
                using(var ms = new MemoryStream())
                {
                    bf.Serialize(ms, original);
                    ms.Position = 0;
                    copy = (T)bf.Deserialize(ms);
                    ms.Close();
                }
            }

            return copy;
        }
    }

    #endregion
}
