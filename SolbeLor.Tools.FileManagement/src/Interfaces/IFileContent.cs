using SolbeLor.Tools.Common.Interfaces;

namespace SolbeLor.Tools.FileManagement.Interfaces
{
    /// <summary>
    /// A part of a file container, stored under its <see cref="Name"/>.
    /// </summary>
    public interface IFileContent : IGlobalNotifyPropertyChanged
    {
        /// <summary>The name of the part in its container, e.g. "SweepSettings.xml".</summary>
        string Name { get; }
    }
}
