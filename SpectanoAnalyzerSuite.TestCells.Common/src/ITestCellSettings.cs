/*
 * Settings that are file content with an Id, validation of all properties or one named property,
 * and an execution-readiness flag.
 */
using System;
using SolbeLor.Tools.Common.Interfaces;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public interface ITestCellSettings : IFileContent
    {
        Guid Id { get; }
        void Validate();
        void Validate(string propertyName);
        bool IsValidForExecution { get; }
    }
}
