/*
 * Bracket styles for a short name; their order indexes EnumerationExtensions' table.
 */
namespace SpectanoAnalyzerSuite.TestCells.Common.Enumerations
{
    public enum Enclosures
    {
        RoundBrackets, CurlyBrackets, SquareBrackets, None
    }
}
