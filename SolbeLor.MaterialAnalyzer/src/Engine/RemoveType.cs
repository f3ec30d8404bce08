/*
 * Two stages of a removal: in progress or finished.
 */
namespace SolbeLor.MaterialAnalyzer.Engine
{
    public enum RemoveType
    {
        Removing,
        Removed
    };
}
