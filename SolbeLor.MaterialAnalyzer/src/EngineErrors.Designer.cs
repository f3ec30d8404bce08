namespace SolbeLor.MaterialAnalyzer {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class EngineErrors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal EngineErrors() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SolbeLor.MaterialAnalyzer.EngineErrors", typeof(EngineErrors).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CommunicationError {
            get {
                return ResourceManager.GetString("CommunicationError", resourceCulture);
            }
        }
        
        internal static string CommunicationErrorShort {
            get {
                return ResourceManager.GetString("CommunicationErrorShort", resourceCulture);
            }
        }
        
        internal static string InputOverflowError {
            get {
                return ResourceManager.GetString("InputOverflowError", resourceCulture);
            }
        }
        
        internal static string InputOverflowErrorShort {
            get {
                return ResourceManager.GetString("InputOverflowErrorShort", resourceCulture);
            }
        }
        
        internal static string OverloadError {
            get {
                return ResourceManager.GetString("OverloadError", resourceCulture);
            }
        }
        
        internal static string OverloadErrorShort {
            get {
                return ResourceManager.GetString("OverloadErrorShort", resourceCulture);
            }
        }
        
        internal static string OverTemperatureError {
            get {
                return ResourceManager.GetString("OverTemperatureError", resourceCulture);
            }
        }
        
        internal static string OverTemperatureShort {
            get {
                return ResourceManager.GetString("OverTemperatureShort", resourceCulture);
            }
        }
        
        internal static string PowerFailError {
            get {
                return ResourceManager.GetString("PowerFailError", resourceCulture);
            }
        }
        
        internal static string PowerFailErrorShort {
            get {
                return ResourceManager.GetString("PowerFailErrorShort", resourceCulture);
            }
        }
        
        internal static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
        
        internal static string UnknownErrorShort {
            get {
                return ResourceManager.GetString("UnknownErrorShort", resourceCulture);
            }
        }
    }
}
