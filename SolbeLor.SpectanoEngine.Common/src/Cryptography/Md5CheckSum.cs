using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

namespace SolbeLor.SpectanoEngine.Common.Cryptography
{
    /// <summary>
    /// MD5 over the binary serialized form of an object graph, to tell whether data changed.
    /// </summary>
    public static class Md5CheckSum
    {
        /// <summary>
        /// The checksum as a lower-case hex string; the graph must be serializable.
        /// </summary>
        public static string Get(object value)
        {
            using (var stream = new MemoryStream())
            using (var md5 = MD5.Create())
            {
                new BinaryFormatter().Serialize(stream, value);
                stream.Position = 0;
                byte[] hash = md5.ComputeHash(stream);
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
