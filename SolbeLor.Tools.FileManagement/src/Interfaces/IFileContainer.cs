using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using SolbeLor.Tools.Common.EventManagement;

namespace SolbeLor.Tools.FileManagement.Interfaces
{
    /// <summary>
    /// A file made of named parts (<see cref="IFileContent"/>) and nested containers. It raises
    /// PropertyChanged for <see cref="HasContentChanged"/>, <see cref="Path"/> and <see cref="IsReadOnly"/>.
    /// </summary>
    public interface IFileContainer : INotifyPropertyChanged
    {
        /// <summary>The file on disk; null for a new file or a restored backup.</summary>
        string Path { get; }

        /// <summary>True when the file on disk could not be opened for writing.</summary>
        bool IsReadOnly { get; }

        /// <summary>True when a part changed since the file was opened or saved.</summary>
        bool HasContentChanged { get; }

        /// <summary>Raised with the name of a part that could not be read.</summary>
        GlobalEvent<string> CorruptFileContent { get; }

        /// <summary>The part under the default name of <typeparamref name="T"/>; created when missing.</summary>
        T GetOrCreateFile<T>() where T : class, IFileContent, new();

        /// <summary>The part under <paramref name="fileName"/>; created when missing.</summary>
        T GetOrCreateFile<T>(string fileName) where T : class, IFileContent, new();

        /// <summary>The part under the default name of <typeparamref name="T"/>, or null.</summary>
        T GetFile<T>() where T : class, IFileContent, new();

        /// <summary>
        /// The part under <paramref name="fileName"/>, or null when there is none.
        /// </summary>
        /// <exception cref="System.IO.IOException">The part can't be read as <typeparamref name="T"/>.</exception>
        T GetFile<T>(string fileName) where T : class, IFileContent;

        /// <summary>The names of the parts (not of nested containers).</summary>
        IEnumerable<string> GetFiles();

        /// <summary>The nested container <paramref name="name"/>; created when missing.</summary>
        IFileContainer OpenContainer(string name);

        /// <summary>Stores <paramref name="content"/> under its name, replacing a part of that name.</summary>
        void AddOrUpdate(IFileContent content);

        /// <summary>Removes the part <paramref name="fileName"/>.</summary>
        void Remove(string fileName);

        /// <summary>Writes the file to <see cref="Path"/>.</summary>
        Task<bool> SaveChangesAsync();

        /// <summary>Writes the file to <paramref name="path"/>, which becomes <see cref="Path"/>.</summary>
        Task<bool> SaveChangesAsAsync(string path);

        /// <summary>Writes a copy to <paramref name="path"/>; the file itself stays as it is.</summary>
        Task<bool> SaveCopyAsAsync(string path);
    }
}
