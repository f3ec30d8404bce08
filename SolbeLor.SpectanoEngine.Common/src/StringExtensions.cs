using System.Text.RegularExpressions;

namespace SolbeLor.SpectanoEngine.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text with the device's internal name (DIRANA) replaced by the product name the
        /// user knows (SPECTANO), keeping upper or mixed case: "DIRANA" gives "SPECTANO", "Dirana"
        /// gives "Spectano".
        /// </summary>
        public static string ToSpectano(this string text)
        {
            if (text == null)
            {
                return null;
            }
            return Regex.Replace(text, "dirana", m => m.Value == "DIRANA" ? "SPECTANO" : "Spectano", RegexOptions.IgnoreCase);
        }
    }
}
