/*
 * Lists the application's own assemblies with their versions in a two-column list.
 * InitializeReferencedAssembliesAsync has CollectAssemblies walk the entry assembly's reference
 * graph on a worker thread. Back on the calling thread, it renames each assembly through
 * AssemblyNameReplacements and sorts the list by name. The replacements are static, shared by
 * every instance and read only when the list is built, so they must be filled in before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Controls.About
{
    /// <summary>
    ///     The details page of the about screen: the assemblies the application consists of, with their versions.
    /// </summary>
    public class AboutDetails : UserControl
    {
        private readonly ListView listView;

        public AboutDetails()
        {
            var gridView = new GridView();
            // The columns bind to Key and Value of the KeyValuePair items that
            // InitializeReferencedAssembliesAsync sets as ItemsSource.
            gridView.Columns.Add(new GridViewColumn { Header = "Assembly", DisplayMemberBinding = new System.Windows.Data.Binding("Key") });
            gridView.Columns.Add(new GridViewColumn { Header = "Version", DisplayMemberBinding = new System.Windows.Data.Binding("Value") });
            this.listView = new ListView { View = gridView, BorderThickness = new Thickness(0) };
            this.Content = this.listView;
        }

        /// <summary>
        ///     Parts of assembly names replaced in the list (key by value).
        /// </summary>
        public static IDictionary<string, string> AssemblyNameReplacements { get; } = new Dictionary<string, string>();

        /// <summary>
        ///     Lists the entry assembly and every assembly it references, directly or further down, by name.
        /// </summary>
        public async Task InitializeReferencedAssembliesAsync()
        {
            var entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            // ConfigureAwait(true) resumes on the captured UI context, which setting ItemsSource
            // on the ListView requires.
            var names = await Task.Run(() => CollectAssemblies(entry)).ConfigureAwait(true);
            this.listView.ItemsSource = names
                .Select(n => new KeyValuePair<string, string>(ReplaceNames(n.Name), n.Version?.ToString()))
                .OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        private static List<AssemblyName> CollectAssemblies(Assembly entry)
        {
            // Names compare case-insensitively, so an assembly reached through several references
            // is listed once, with the version of the reference popped first.
            var found = new Dictionary<string, AssemblyName>(StringComparer.OrdinalIgnoreCase);
            var pending = new Stack<AssemblyName>();
            pending.Push(entry.GetName());
            while (pending.Count > 0)
            {
                var name = pending.Pop();
                // Framework assemblies are skipped and their references are not followed; the
                // System and Presentation prefixes match case-sensitively.
                if (found.ContainsKey(name.Name) || name.Name.StartsWith("System", StringComparison.Ordinal) ||
                    name.Name == "mscorlib" || name.Name.StartsWith("Presentation", StringComparison.Ordinal) || name.Name == "WindowsBase")
                {
                    continue;
                }

                // Recorded before loading, so an assembly that fails to load is still listed, and
                // a reference cycle stops here.
                found[name.Name] = name;
                try
                {
                    foreach (var reference in Assembly.Load(name).GetReferencedAssemblies())
                    {
                        pending.Push(reference);
                    }
                }
                catch (Exception)
                {
                    // An assembly that cannot be loaded is listed without its references.
                }
            }

            return found.Values.ToList();
        }

        private static string ReplaceNames(string name)
        {
            // Each replacement works on the result of the previous one; e.g. {"SolbeLor.Tools":
            // "Tools"} turns "SolbeLor.Tools.GUI" into "Tools.GUI".
            return AssemblyNameReplacements.Aggregate(name, (current, pair) => current.Replace(pair.Key, pair.Value));
        }
    }
}
