/*
 * Internal contract pairing a test cell with its sample, not exposed to COM.
 */
namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    internal interface ITestCell
    {
        TestCell TestCell { get; }
        TestCellSample TestCellSample { get; }
    }
}
