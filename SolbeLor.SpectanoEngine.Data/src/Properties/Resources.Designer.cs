//------------------------------------------------------------------------------
// Resources of the engine data library: the relative-humidity table (RelativeHumidityCalculation)
// and the time-constant sets of the PDC to FDS conversion (TimeConstants). Written in the style
// of a StronglyTypedResourceBuilder class; the data is in Resources.resx beside it.
//------------------------------------------------------------------------------

namespace SolbeLor.SpectanoEngine.Data.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SolbeLor.SpectanoEngine.Data.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Relative humidity (rh, %) in equilibrium with a moisture (m, % by weight) in cellulose
        ///   at a temperature (t, °C): &lt;RHTable&gt;&lt;Data m="" t="" rh="" /&gt;...&lt;/RHTable&gt;, a full m x t grid.
        /// </summary>
        internal static string RHTable {
            get {
                return ResourceManager.GetString("RHTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sets of time constants (s): &lt;TimeConstants&gt;&lt;TauValues&gt;&lt;range from="" to="" step="" /&gt;...&lt;/TauValues&gt;...&lt;/TimeConstants&gt;.
        /// </summary>
        internal static string TimeConstants {
            get {
                return ResourceManager.GetString("TimeConstants", resourceCulture);
            }
        }
    }
}
