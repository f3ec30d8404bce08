using System;
using System.IO;
using System.Linq;

namespace SolbeLor.Tools.FileManagement
{
    /// <summary>
    /// The directory where the <see cref="FileManager"/> keeps backups of files with unsaved changes.
    /// </summary>
    public class BackupPath
    {
        internal const string Extension = ".backup";

        public BackupPath(string directoryPath)
        {
            DirectoryPath = directoryPath;
        }

        /// <summary>The directory; null when backups are off.</summary>
        public string DirectoryPath { get; }

        /// <summary>Raised when every backup file has been deleted.</summary>
        internal event EventHandler Cleared;

        /// <summary>Deletes every backup file.</summary>
        public void ClearFiles()
        {
            foreach (var file in GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (IOException)
                {
                    // A backup still being written is left for the next clear.
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            Cleared?.Invoke(this, EventArgs.Empty);
        }

        internal string CreateFileName()
        {
            return Path.Combine(DirectoryPath, Guid.NewGuid().ToString("N") + Extension);
        }

        internal FileInfo GetLastFile()
        {
            return GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
        }

        private FileInfo[] GetFiles()
        {
            if (string.IsNullOrEmpty(DirectoryPath) || !Directory.Exists(DirectoryPath))
            {
                return new FileInfo[0];
            }

            return new DirectoryInfo(DirectoryPath).GetFiles("*" + Extension);
        }
    }
}
