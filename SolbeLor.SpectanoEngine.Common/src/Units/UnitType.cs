/*
 * MultiplierType mirrors UnitType's metric and binary values, adding none at -1.
 */
namespace SolbeLor.SpectanoEngine.Common.Units
{
    public enum UnitType
    {
        metric,
        binary
    }
    public enum MultiplierType
    {
        none = -1,
        metric,
        binary
    }
}
