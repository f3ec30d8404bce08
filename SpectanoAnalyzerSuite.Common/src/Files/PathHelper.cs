using System;
using System.IO;

namespace SpectanoAnalyzerSuite.Common.Files
{
    public static class PathHelper
    {
        /// <summary>
        /// Substitutes:
        /// %SAS% -> AppDomain.CurrentDomain.BaseDirectory
        /// Other environment variables, i.e. %TEMP%
        /// This method is impure because of possibly created directories through the "createDir" Flag.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="createDir"></param>
        /// <returns></returns>
        public static string ResolvePath(this string path, bool createDir = false )
        {
            // A null path becomes empty; the trailing backslash is trimmed so "%SAS%\file" does
            // not end up with a doubled separator.
            path = (path ?? string.Empty).Replace("%SAS%", AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'));
            path = Environment.ExpandEnvironmentVariables(path);

            if (createDir && !string.IsNullOrWhiteSpace(path))
            {
                // Paths with an extension are treated as files and only their parent folder is
                // created, so a folder name containing a dot is treated as a file.
                Directory.CreateDirectory(Path.HasExtension(path) ? Path.GetDirectoryName(path) : path);
            }

            return path;
        }
    }
}
