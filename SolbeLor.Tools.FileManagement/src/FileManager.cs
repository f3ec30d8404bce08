using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.FileManagement.Container;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SolbeLor.Tools.FileManagement
{
    /// <summary>
    /// Creates, opens and closes file containers, and while backups are on writes every open file
    /// with unsaved changes to the backup directory at each backup interval. A file's backup is
    /// deleted when it is saved or closed, so the backups left at a start are those of files whose
    /// changes were lost.
    /// </summary>
    public class FileManager
    {
        private readonly Dictionary<FileContainerBase, string> backupFiles = new Dictionary<FileContainerBase, string>();
        private readonly HashSet<FileContainerBase> restoredFiles = new HashSet<FileContainerBase>();
        private readonly TimeSpan backupInterval;
        private Timer backupTimer;

        /// <param name="backupDirectory">The backup directory; null turns backups off.</param>
        /// <param name="backupInterval">The minutes between backups; 0 or less turns backups off.</param>
        public FileManager(string backupDirectory, int backupInterval)
        {
            BackupPath = new BackupPath(backupDirectory);
            this.backupInterval = TimeSpan.FromMinutes(backupInterval);
            BackupPath.Cleared += BackupPath_Cleared;
        }

        public BackupPath BackupPath { get; }

        private bool IsBackupOn => !string.IsNullOrEmpty(BackupPath.DirectoryPath) && backupInterval > TimeSpan.Zero;

        /// <summary>A new, empty file without a path.</summary>
        public IFileContainer CreateFile()
        {
            var file = new ZipFileContainer();
            Register(file, null);
            return file;
        }

        /// <summary>Opens the file at <paramref name="path"/>.</summary>
        public async Task<IFileContainer> OpenFileAsync(string path)
        {
            var fullPath = Path.GetFullPath(path);
            var file = await Task.Run(() => ZipFileContainer.Open(fullPath, fullPath, !CanWrite(fullPath))).ConfigureAwait(false);
            Register(file, null);
            return file;
        }

        /// <summary>Stops backing up <paramref name="file"/> and deletes its backup.</summary>
        public Task CloseFileAsync(IFileContainer file)
        {
            if (file is FileContainerBase container)
            {
                string backupFile;
                lock (backupFiles)
                {
                    backupFiles.TryGetValue(container, out backupFile);
                    backupFiles.Remove(container);
                }

                container.PropertyChanged -= File_PropertyChanged;
                DeleteBackup(backupFile);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// The latest backup, as a file without a path whose content is unsaved; null when there
        /// is none. Its backup is kept up to date from then on.
        /// </summary>
        public async Task<IFileContainer> GetLastBackupFileAsync()
        {
            var backup = BackupPath.GetLastFile();
            if (backup == null)
            {
                return null;
            }

            var file = await Task.Run(() => ZipFileContainer.Open(backup.FullName, null, false)).ConfigureAwait(false);
            file.HasContentChanged = true;
            Register(file, backup.FullName);
            lock (backupFiles)
                restoredFiles.Add(file);
            return file;
        }

        /// <summary>
        /// A restored backup that is cleared away was not taken into use: it is backed up no more.
        /// </summary>
        private void BackupPath_Cleared(object sender, EventArgs e)
        {
            List<FileContainerBase> dropped;
            lock (backupFiles)
            {
                dropped = restoredFiles.ToList();
                restoredFiles.Clear();
                foreach (var file in dropped)
                    backupFiles.Remove(file);
            }

            foreach (var file in dropped)
                file.PropertyChanged -= File_PropertyChanged;
        }

        private void Register(FileContainerBase file, string backupFile)
        {
            if (!IsBackupOn)
            {
                return;
            }

            lock (backupFiles)
            {
                backupFiles[file] = backupFile ?? BackupPath.CreateFileName();
                if (backupTimer == null)
                {
                    backupTimer = new Timer(_ => WriteBackups(), null, backupInterval, backupInterval);
                }
            }

            file.PropertyChanged += File_PropertyChanged;
        }

        private void File_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A saved file needs no backup any more.
            if (e.PropertyName == nameof(IFileContainer.HasContentChanged) &&
                sender is FileContainerBase file && !file.HasContentChanged)
            {
                string backupFile;
                lock (backupFiles)
                {
                    backupFiles.TryGetValue(file, out backupFile);
                }

                DeleteBackup(backupFile);
            }
        }

        private void WriteBackups()
        {
            List<KeyValuePair<FileContainerBase, string>> files;
            lock (backupFiles)
            {
                files = backupFiles.Where(f => f.Key.HasContentChanged).ToList();
            }

            foreach (var file in files)
            {
                try
                {
                    file.Key.WriteCopy(file.Value);
                }
                catch (Exception exp)
                {
                    Log.Write(() => $"Backup of '{file.Key.Path}' to '{file.Value}' failed: {exp.Message}", "FileManagement",
                        LogLevel.Warning, this, exp);
                }
            }
        }

        private static void DeleteBackup(string backupFile)
        {
            try
            {
                if (backupFile != null && File.Exists(backupFile))
                {
                    File.Delete(backupFile);
                }
            }
            catch (IOException)
            {
                // Deleted at the next clear or close.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static bool CanWrite(string path)
        {
            if ((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
            {
                return false;
            }

            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
