/*
 * Copies demo files stored as byte-array resources into the configured demo directory, and removes
 * them again. CheckAndSetDemoFiles writes every resource entry when the directory holds no file
 * with the configured extension, then seeds the recent-files list; otherwise it only writes the
 * entries whose file is missing. CleanUp deletes files with that extension. Both get the directory
 * from GetDemoFilesDirectory and do nothing when it returns an empty string.
 */
using SolbeLor.Tools.GUI.Windows;
using SpectanoAnalyzerSuite.Common.Files;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System.Globalization;
using System.IO;

namespace SpectanoAnalyzerSuite.FileComponents.Helper
{
    /// <summary>
    /// Provides a helper for handling demo files.
    /// </summary>
    public static class DemoFiles
    {
        /// <summary>
        /// Search pattern for GetFiles; an extension ".ext" gives "*.ext".
        /// </summary>
        private static string FileExtensionStar => "*" + Common.Properties.Settings.Default.SpectanoFileExtension;

        private static string FileExtension => Common.Properties.Settings.Default.SpectanoFileExtension;

        /// <summary>
        /// Checks if the default demo files are in place and loads them if required.
        /// </summary>
        /// <param name="spectanoApp">The <see cref="ISpectanoApp"/>.</param>
        public static void CheckAndSetDemoFiles(ISpectanoApp spectanoApp)
        {
            var workingDir = GetDemoFilesDirectory();
            var suffix = FileExtension;
            var pattern = FileExtensionStar;
            // An empty string means resolving the directory threw, so nothing is written.
            if (string.IsNullOrEmpty(workingDir))
            {
                return;
            }

            var dirInfo = new DirectoryInfo(workingDir);
            if (dirInfo.GetFiles(pattern).Length == 0)
            {
                // The resource set is loaded for the current UI culture, falling back to parent
                // cultures; each entry becomes a file named "<key><extension>", and its value must
                // be a byte array.
                foreach (System.Collections.DictionaryEntry d in DemoFileResources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
                {
                    File.WriteAllBytes(Path.Combine(workingDir, $"{d.Key}{suffix}"), (byte[])d.Value);
                }

                // The directory is listed again so the newly written files are included; only this
                // first-fill branch touches the recent-files list.
                AddToRecentFiles(((MainWindowManager)spectanoApp.MainWindowManager).RecentFiles, dirInfo.GetFiles(pattern));
            }
            else
            {
                foreach (System.Collections.DictionaryEntry d in DemoFileResources.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true))
                {
                    var dFilename = Path.Combine(workingDir, $"{d.Key}{suffix}");
                    // Existing files are kept, so their content is never overwritten by the
                    // resource bytes.
                    if (File.Exists(dFilename))
                    {
                        continue;
                    }

                    File.WriteAllBytes(dFilename, (byte[])d.Value);
                }
            }
        }

        /// <summary>
        /// Cleans up.
        /// </summary>
        public static void CleanUp()
        {
            var workingDir = GetDemoFilesDirectory();
            if (string.IsNullOrEmpty(workingDir))
            {
                return;
            }

            var dirInfo = new DirectoryInfo(workingDir);

            // This removes every file with the extension in the directory, including ones not
            // written from the resources.
            foreach (var f in dirInfo.GetFiles(FileExtensionStar))
            {
                File.Delete(f.FullName);
            }
        }


        /// <summary>
        /// Gets the demo files directory.
        /// </summary>
        /// <returns>Return the demo files directory.</returns>
        private static string GetDemoFilesDirectory()
        {
            try
            {
                return PathHelper.ResolvePath(Common.Properties.Settings.Default.SpectanoDemoFilesDirectory, true);
            }
            catch
            {
                // Any failure while resolving the path is swallowed and turned into an empty
                // string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Adds files to recent files, if it is not already done.
        /// </summary>
        /// <param name="recentFiles">The recent files.</param>
        /// <param name="files">The files.</param>
        private static void AddToRecentFiles(SolbeLor.Tools.FileManagement.RecentFilesManager recentFiles, FileInfo[] files)
        {
            // A null manager makes this comparison false, so nothing is added; files are added
            // only when the recent list is empty.
            if (recentFiles?.RecentFiles.Count == 0)
            {
                foreach (var f in files)
                {
                    recentFiles.AddFileAsync(f.FullName);
                }
            }
        }
    }
}
