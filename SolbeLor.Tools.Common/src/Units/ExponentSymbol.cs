namespace SolbeLor.Tools.Common.Units
{
    /// <summary>
    /// SI prefixes; the value of each is its power of ten.
    /// </summary>
    public enum ExponentSymbol
    {
        Femto = -15,
        Pico = -12,
        Nano = -9,
        Micro = -6,
        Milli = -3,
        None = 0,
        Kilo = 3,
        Mega = 6,
        Giga = 9,
        Tera = 12,
    }
}
