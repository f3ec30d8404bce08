using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shell;
using SolbeLor.Tools.FileManagement.Properties;

namespace SolbeLor.Tools.FileManagement
{
    /// <summary>
    /// The list of recently opened and saved files, latest first, kept in the settings.
    /// </summary>
    public class RecentFilesManager
    {
        private readonly object sync = new object();
        private int? jumplistCount;

        /// <param name="recentFilesIcons">The icon resource key for each file extension (".spt").</param>
        public RecentFilesManager(Dictionary<string, string> recentFilesIcons)
        {
            RecentFilesIcons = recentFilesIcons ?? new Dictionary<string, string>();
        }

        /// <summary>The icon resource key for each file extension.</summary>
        public IDictionary<string, string> RecentFilesIcons { get; }

        /// <summary>The recent files, latest first.</summary>
        public ICollection<string> RecentFiles
        {
            get
            {
                lock (sync)
                {
                    return (Settings.Default.RecentFiles ?? new StringCollection()).Cast<string>().ToList();
                }
            }
        }

        /// <summary>Raised after a file was added.</summary>
        public event EventHandler FileAdded;

        /// <summary>Puts <paramref name="path"/> first in the list and saves it.</summary>
        public Task AddFileAsync(string path)
        {
            lock (sync)
            {
                var files = RecentFiles.Where(f => !string.Equals(f, path, StringComparison.OrdinalIgnoreCase)).ToList();
                files.Insert(0, path);

                var recentFiles = new StringCollection();
                recentFiles.AddRange(files.Take(Math.Max(1, Settings.Default.RecentFilesMaximum)).ToArray());
                Settings.Default.RecentFiles = recentFiles;
                Settings.Default.Save();
            }

            FileAdded?.Invoke(this, EventArgs.Empty);
            if (jumplistCount.HasValue)
            {
                UpdateJumplist(jumplistCount.Value);
            }

            return Task.FromResult(true);
        }

        /// <summary>The <paramref name="count"/> latest files.</summary>
        public List<string> GetRecentFiles(int count)
        {
            return RecentFiles.Take(Math.Max(0, count)).ToList();
        }

        /// <summary>
        /// Lists the <paramref name="count"/> latest files in the program's Windows jump list, each
        /// starting the program with the file; kept up to date as files are added.
        /// </summary>
        public void UpdateJumplist(int count)
        {
            jumplistCount = count;
            var application = Application.Current;
            var program = Assembly.GetEntryAssembly()?.Location;
            if (application == null || program == null)
            {
                return;
            }

            var files = GetRecentFiles(count);
            application.Dispatcher.Invoke(() =>
            {
                var jumpList = new JumpList { ShowFrequentCategory = false, ShowRecentCategory = false };
                foreach (var file in files)
                {
                    jumpList.JumpItems.Add(new JumpTask
                    {
                        Title = Path.GetFileName(file),
                        Description = file,
                        ApplicationPath = program,
                        Arguments = "\"" + file + "\"",
                        IconResourcePath = program
                    });
                }

                JumpList.SetJumpList(application, jumpList);
                jumpList.Apply();
            });
        }
    }
}
