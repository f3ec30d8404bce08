/*
 * Contract for a test cell: its identity and group, names, images, connection diagram and a typed
 * settings object. It also exposes reflection-built lists that pair setting properties with their
 * parameter and description attributes. Callers read the electrode area, compute vacuum capacity
 * from a sample thickness (both nullable) and call InitializeFile with a file container. The out
 * type parameter lets a cell with derived settings be used as ITestCell<ITestCellSettings>.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using SolbeLor.Tools.FileManagement.Interfaces;

namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public interface ITestCell<out TTestCellSettings> where TTestCellSettings : ITestCellSettings
    {
        Guid Id { get; }
        Guid TestCellGroup { get; }
        string Name { get; }
        string Description { get; }
        bool HasGuardRing { get; }
        bool IsCoated { get; }
        DrawingImage Image { get; }
        DrawingImage ImageInverted { get; }
        Uri ConnectionDiagram { get; }
        List<string> FormulaForCalculatingVacuumCapacitance { get; }
        TTestCellSettings Settings { get; }
        List<Tuple<PropertyInfo, TestCellSettingParameterBaseAttribute>> TestCellParameters { get; }
        List<Tuple<PropertyInfo, DescriptionAttribute>> TestCellParameterDescriptions { get; }
        List<PropertyInfo> TestCellSettingsProperties { get; }
        double? Area { get; }
        double? CalculateVacuumCapacity(double? sampleThickness);
        bool InitializeFile(IFileContainer file);
    }
}
