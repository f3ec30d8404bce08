using SolbeLor.SpectanoEngine.Common.Data;

namespace SolbeLor.SpectanoEngine.Common.Units
{
    public static class UnitPrefixExtensions
    {
        /// <summary>
        /// The symbol of the prefix ("k", "µ"; "" for None), taken from its Description.
        /// </summary>
        public static string Get(this UnitPrefix prefix)
        {
            return EnumDescription.Get(prefix);
        }
    }
}
