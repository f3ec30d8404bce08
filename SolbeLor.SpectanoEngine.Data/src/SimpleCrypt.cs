using System;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Decryption of the embedded reference-curve database. The database, its password and its
    /// cipher are not part of this source tree, so this class only refuses: every call throws.
    /// ReferenceCurves turns that into its own "Dataset is encrypted" error.
    /// </summary>
    internal static class SimpleCrypt
    {
        public static string DecryptToString(byte[] data, string password)
        {
            throw new NotSupportedException("The encrypted reference curve database cannot be decrypted: its cipher is not supplied with this build.");
        }
    }
}
