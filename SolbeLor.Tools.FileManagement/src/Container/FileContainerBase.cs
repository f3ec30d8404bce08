using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SolbeLor.Tools.FileManagement.Container
{
    /// <summary>
    /// A file container held in memory: parts are kept as the bytes read from the file until they
    /// are asked for, then as the live objects, which are written again on saving. Nested
    /// containers share the state (path, change flag, events, saving) of the outermost one.
    /// </summary>
    public abstract class FileContainerBase : IFileContainer
    {
        /// <summary>
        /// root and sync are shared by all nested containers, so one lock guards the whole tree.
        /// </summary>
        private readonly object sync;
        private readonly FileContainerBase root;
        /// <summary>
        /// Ordinal comparison, so part names that differ only in case are distinct parts.
        /// </summary>
        private readonly Dictionary<string, Part> files = new Dictionary<string, Part>(StringComparer.Ordinal);
        private readonly Dictionary<string, FileContainerBase> containers =
            new Dictionary<string, FileContainerBase>(StringComparer.Ordinal);

        private string path;
        private bool isReadOnly;
        private bool hasContentChanged;

        protected FileContainerBase()
        {
            root = this;
            sync = new object();
            CorruptFileContent = new GlobalEvent<string>(this, nameof(CorruptFileContent));
        }

        private protected FileContainerBase(FileContainerBase parent)
        {
            root = parent.root;
            sync = parent.sync;
            CorruptFileContent = root.CorruptFileContent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Path
        {
            // State lives on the root; PropertyChanged is raised on the root only, not on a nested
            // container.
            get => root.path;
            protected set
            {
                if (root.path == value) return;
                root.path = value;
                root.RaisePropertyChanged(nameof(Path));
            }
        }

        public bool IsReadOnly
        {
            get => root.isReadOnly;
            protected set
            {
                if (root.isReadOnly == value) return;
                root.isReadOnly = value;
                root.RaisePropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>True when a part changed since the file was opened or saved; settable by its owner.</summary>
        public bool HasContentChanged
        {
            get => root.hasContentChanged;
            set
            {
                if (root.hasContentChanged == value) return;
                root.hasContentChanged = value;
                root.RaisePropertyChanged(nameof(HasContentChanged));
            }
        }

        public GlobalEvent<string> CorruptFileContent { get; }

        public T GetOrCreateFile<T>() where T : class, IFileContent, new()
        {
            // The instance supplies the default name and becomes the part if none exists.
            var created = new T();
            return GetOrCreateFile(created.Name, created);
        }

        public T GetOrCreateFile<T>(string fileName) where T : class, IFileContent, new()
        {
            return GetOrCreateFile(fileName, new T());
        }

        public T GetFile<T>() where T : class, IFileContent, new()
        {
            return GetFile<T>(new T().Name);
        }

        public T GetFile<T>(string fileName) where T : class, IFileContent
        {
            Part part;
            lock (sync)
            {
                if (!files.TryGetValue(fileName, out part)) return null;
                if (part.Content is T content) return content;
            }

            // Deserializing runs outside the lock, so a slow read does not block other callers.
            T read;
            try
            {
                // Content held as another type is turned back into bytes so it can be read as T.
                var data = part.Content != null ? ContentSerializer.Serialize(part.Content) : part.Data;
                read = (T)ContentSerializer.Deserialize(typeof(T), data);
            }
            catch (Exception exp)
            {
                // Raises the event before throwing; GetOrCreateFile catches the IOException and
                // starts the part anew.
                CorruptFileContent.Raise(this, fileName);
                throw new IOException($"The part '{fileName}' can't be read as {typeof(T).Name}.", exp);
            }

            // The name follows the part name, not whatever name was stored in the data.
            if (read is RenameableFileContentBase renameable)
            {
                renameable.Name = fileName;
            }

            lock (sync)
            {
                // Another caller may have read it meanwhile; the first one read is kept.
                if (files.TryGetValue(fileName, out var current) && current.Content is T other) return other;
                // The handler is removed from the replaced content so it no longer marks the
                // container changed.
                Detach(current);
                files[fileName] = new Part { Content = read };
            }

            Attach(read);
            return read;
        }

        public IEnumerable<string> GetFiles()
        {
            lock (sync)
            {
                return files.Keys.ToList();
            }
        }

        public IFileContainer OpenContainer(string name)
        {
            lock (sync)
            {
                if (!containers.TryGetValue(name, out var container))
                {
                    // Created on first open and kept, so the same name always returns the same
                    // instance.
                    containers[name] = container = new NestedFileContainer(this);
                }

                return container;
            }
        }

        public void AddOrUpdate(IFileContent content)
        {
            lock (sync)
            {
                // Adding the same instance again does nothing, not even marking a change.
                if (files.TryGetValue(content.Name, out var current) && ReferenceEquals(current.Content, content)) return;
                Detach(current);
                files[content.Name] = new Part { Content = content };
            }

            Attach(content);
            HasContentChanged = true;
        }

        public void Remove(string fileName)
        {
            Part part;
            lock (sync)
            {
                if (!files.TryGetValue(fileName, out part)) return;
                files.Remove(fileName);
            }

            Detach(part);
            HasContentChanged = true;
        }

        public async Task<bool> SaveChangesAsync()
        {
            // A nested container forwards to the root, which holds the path and writes the whole
            // file.
            if (root != this) return await root.SaveChangesAsync().ConfigureAwait(false);

            // Throws before writing if the file has never been given a path.
            var target = Path ?? throw new InvalidOperationException("The file has no path yet.");
            await Task.Run(() => WriteCopy(target)).ConfigureAwait(false);
            // Cleared only after the write succeeds; if writing throws, the flag stays set.
            HasContentChanged = false;
            return true;
        }

        public async Task<bool> SaveChangesAsAsync(string path)
        {
            if (root != this) return await root.SaveChangesAsAsync(path).ConfigureAwait(false);

            await Task.Run(() => WriteCopy(path)).ConfigureAwait(false);
            // Path and the read-only flag change only after the write succeeded.
            Path = path;
            IsReadOnly = false;
            HasContentChanged = false;
            return true;
        }

        public async Task<bool> SaveCopyAsAsync(string path)
        {
            if (root != this) return await root.SaveCopyAsAsync(path).ConfigureAwait(false);

            // Unlike the other saves, no state changes, so the file stays bound to its old path.
            await Task.Run(() => WriteCopy(path)).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Writes the whole file to <paramref name="path"/>; the container's state stays as it is.
        /// </summary>
        internal void WriteCopy(string path)
        {
            root.Write(path, root.GetParts());
        }

        /// <summary>
        /// Writes the parts (by their full names, nested ones as "Container/Part") to a file.
        /// </summary>
        protected abstract void Write(string path, IList<KeyValuePair<string, byte[]>> parts);

        /// <summary>
        /// Adds a part as read from a file; <paramref name="fullName"/> is "Part" or "Container/Part".
        /// </summary>
        protected void AddStoredPart(string fullName, byte[] data)
        {
            // Only the first '/' splits, so "A/B/Part" opens A and passes "B/Part" on, nesting to
            // any depth.
            var separator = fullName.IndexOf('/');
            if (separator < 0)
            {
                lock (sync)
                {
                    // Stored bytes replace any part of that name without raising events or the
                    // change flag.
                    files[fullName] = new Part { Data = data };
                }

                return;
            }

            var container = (FileContainerBase)OpenContainer(fullName.Substring(0, separator));
            container.AddStoredPart(fullName.Substring(separator + 1), data);
        }

        private IList<KeyValuePair<string, byte[]>> GetParts()
        {
            List<KeyValuePair<string, Part>> parts;
            List<KeyValuePair<string, FileContainerBase>> nested;
            lock (sync)
            {
                parts = files.ToList();
                nested = containers.ToList();
            }

            // Serialization runs outside the lock. Live objects are written as they are now; parts
            // never asked for are written as their stored bytes.
            var result = parts
                .Select(p => new KeyValuePair<string, byte[]>(p.Key, p.Value.Content != null ? ContentSerializer.Serialize(p.Value.Content) : p.Value.Data))
                .ToList();
            foreach (var container in nested)
            {
                // Nested names are prefixed at each level; for example, part P in B inside A
                // becomes "A/B/P".
                result.AddRange(container.Value.GetParts()
                    .Select(p => new KeyValuePair<string, byte[]>(container.Key + "/" + p.Key, p.Value)));
            }

            return result;
        }

        private T GetOrCreateFile<T>(string fileName, T created) where T : class, IFileContent
        {
            try
            {
                var existing = GetFile<T>(fileName);
                if (existing != null) return existing;
            }
            catch (IOException)
            {
                // Reported through CorruptFileContent; the part starts anew.
            }

            if (created is RenameableFileContentBase renameable)
            {
                renameable.Name = fileName;
            }

            lock (sync)
            {
                // Another caller may have created it meanwhile; the first one stored is kept.
                if (files.TryGetValue(fileName, out var current) && current.Content is T other) return other;
                Detach(current);
                files[fileName] = new Part { Content = created };
            }

            Attach(created);
            return created;
        }

        private void Attach(IFileContent content)
        {
            if (content is NotifyDataErrorInfoBase tracked)
            {
                // The flag is reset so loading or creating a part does not count as an edit.
                tracked.HasContentChanged = false;
            }

            content.PropertyChanged += Content_PropertyChanged;
        }

        private void Detach(Part part)
        {
            if (part?.Content != null)
            {
                part.Content.PropertyChanged -= Content_PropertyChanged;
            }
        }

        private void Content_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Validation and resetting a change flag are no changes of the content.
            if (e.PropertyName == nameof(NotifyDataErrorInfoBase.HasErrors) ||
                (sender is NotifyDataErrorInfoBase tracked && !tracked.HasContentChanged))
            {
                return;
            }

            HasContentChanged = true;
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private sealed class Part
        {
            /// <summary>
            /// Only one of these is set; Content, once set, is what gets written.
            /// </summary>
            public byte[] Data;
            public IFileContent Content;
        }

        private sealed class NestedFileContainer : FileContainerBase
        {
            public NestedFileContainer(FileContainerBase parent)
                : base(parent)
            {
            }

            /// <summary>
            /// Never called, because WriteCopy always writes through the root.
            /// </summary>
            protected override void Write(string path, IList<KeyValuePair<string, byte[]>> parts)
            {
                throw new NotSupportedException();
            }
        }
    }
}
