using SolbeLor.Tools.FileManagement.Interfaces;
using System;

namespace SpectanoAnalyzerSuite.FileComponents.Interfaces
{
    /// <summary>
    /// Represents an interface for converting previous SPT files into the current file format.
    /// </summary>
    public interface ISpectanoSptConverter
    {
        /// <summary>
        /// Gets the target file version. The file version which is supported by this instance.
        /// </summary>
        /// <value>
        /// The target file version.
        /// </value>
        Version TargetFileVersion { get; }

        /// <summary>
        /// Converts the specified <paramref name="file"/> .
        /// </summary>
        /// <param name="file">The file to be converted.</param>
        /// <returns>Returns <c>true</c> if convertion was successful; otherwise, <c>false</c>.</returns>
        bool Convert(IFileContainer file);
    }
}
