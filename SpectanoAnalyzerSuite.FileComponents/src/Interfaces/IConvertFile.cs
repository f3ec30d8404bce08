using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.FileComponents.Interfaces
{
    /// <summary>
    /// Represents an interface for converting files.
    /// </summary>
    public interface IConvertFile
    {
        /// <summary>
        /// Converts the specified <paramref name="file"/>.
        /// </summary>
        /// <param name="file">The file to be converted.</param>
        /// <param name="parameter">The optional parameter.</param>
        /// <returns>Returns the converted file content.</returns>
        IFileContent Convert(IFileContainer file, object parameter = null);
    }
}
