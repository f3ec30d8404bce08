using System.IO;
using System.Linq;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Extensions
{
    /// <summary>
    /// An extension class for string methods.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// Gets whether the path is absolute, all folders exits and no unvalid characters are used.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>True, if path is valid</returns>
        public static bool IsValidPath(this string path)
        {
            // Check if it is root
            var lastPath = string.Empty;
            // Only the platform's primary separator is used to split, so on Windows a path using
            // '/' produces fewer parts.
            var testedSeparatorChar = Path.DirectorySeparatorChar;
            var parts = path.Split(testedSeparatorChar);
            var index = 0;
            lastPath = path;
            // Throws for a null path or a path in an invalid format, even before the rooted check
            // below.
            var root = Directory.GetDirectoryRoot(path);
            // relative paths are not allowed
            if (!Path.IsPathRooted(path))
            {
                return false;
            }

            // Check for existence of folders
            foreach (var part in parts)
            {
                if (lastPath.Equals(root))
                {
                    index++;
                }
                else
                {
                    lastPath = Directory.GetParent(lastPath).FullName;
                    if (Directory.Exists(lastPath))
                    {
                        index++;
                    }
                }
            }
            // With index 0 no leading folder was found and the path is rejected.
            if (index > 0)
            {
                // Check for correct characters for file names
                foreach (var part in parts.Skip(index).Concat(new[] { Path.GetFileName(path) }).ToArray())
                {
                    // The parts after the counted folders and the final file name are checked for
                    // invalid file name characters.
                    if (Path.GetInvalidFileNameChars().Cast<char?>().FirstOrDefault(c => part.Contains(c.Value)) != null)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
