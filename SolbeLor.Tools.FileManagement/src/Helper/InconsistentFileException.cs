using System;

namespace SolbeLor.Tools.FileManagement.Helper
{
    /// <summary>
    /// A saved file did not read back as it was written; the file on disk was left as it was.
    /// </summary>
    public class InconsistentFileException : Exception
    {
        public InconsistentFileException(string path, Exception innerException = null)
            : base($"The file written to '{path}' does not read back as written.", innerException)
        {
            FilePath = path;
        }

        public string FilePath { get; }
    }
}
