namespace SolbeLor.SpectanoEngine.Engine.Properties {
    /// <summary>
    ///   A strongly-typed resource class for the texts of the engine errors.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class EningeErrorMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal EningeErrorMessages() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SolbeLor.SpectanoEngine.Engine.Properties.EningeErrorMessages", typeof(EningeErrorMessages).Assembly);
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

        internal static string NotConnected {
            get {
                return ResourceManager.GetString("NotConnected", resourceCulture);
            }
        }

        internal static string Write {
            get {
                return ResourceManager.GetString("Write", resourceCulture);
            }
        }

        internal static string Read {
            get {
                return ResourceManager.GetString("Read", resourceCulture);
            }
        }

        internal static string CRC {
            get {
                return ResourceManager.GetString("CRC", resourceCulture);
            }
        }

        internal static string WrongMessageLength {
            get {
                return ResourceManager.GetString("WrongMessageLength", resourceCulture);
            }
        }

        internal static string WrongFrame {
            get {
                return ResourceManager.GetString("WrongFrame", resourceCulture);
            }
        }

        internal static string WrongDevice {
            get {
                return ResourceManager.GetString("WrongDevice", resourceCulture);
            }
        }

        internal static string LoggingNotSupported {
            get {
                return ResourceManager.GetString("LoggingNotSupported", resourceCulture);
            }
        }
    }
}
