namespace SolbeLor.Tools.Common.Data
{
    /// <summary>
    /// Marks a dictionary type that nests as an inner level of another easy dictionary.
    /// </summary>
    public interface IEasyDictionary
    {
    }
}
