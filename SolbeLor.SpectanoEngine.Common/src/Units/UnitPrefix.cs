/*
 * Unit prefix symbols in a fixed order, with None placed between c and k; each Description holds
 * the symbol text for display.
 */
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Common.Units
{
    public enum UnitPrefix
    {
        [Description( "a" )]
        a,
        [Description( "f" )]
        f,
        [Description( "p" )]
        p,
        [Description( "n" )]
        n,

        [Description( "µ" )]
        µ,
        [Description( "m" )]
        m,
        [Description( "c" )]
        c,

        [Description( "" )]
        None,
        [Description( "k" )]
        k,
        [Description( "M" )]
        M,
        [Description( "G" )]
        G,
        [Description( "T" )]
        T,
        [Description( "P" )]
        P,
        [Description( "E" )]
        E
    }

}
