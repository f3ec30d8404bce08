namespace SpectanoAnalyzerSuite.Common.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Celsius")]
        public global::SpectanoAnalyzerSuite.Common.Enumerations.TemperatureUnit ConfigTemperatureUnit {
            get {
                return ((global::SpectanoAnalyzerSuite.Common.Enumerations.TemperatureUnit)(this["ConfigTemperatureUnit"]));
            }
            set {
                this["ConfigTemperatureUnit"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("TanDelta")]
        public global::SpectanoAnalyzerSuite.Common.Enumerations.LossAngleResult ConfigLossAngleResult {
            get {
                return ((global::SpectanoAnalyzerSuite.Common.Enumerations.LossAngleResult)(this["ConfigLossAngleResult"]));
            }
            set {
                this["ConfigLossAngleResult"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ConfigCursorResultInpercent {
            get {
                return ((bool)(this["ConfigCursorResultInpercent"]));
            }
            set {
                this["ConfigCursorResultInpercent"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".spt")]
        public string SpectanoFileExtension {
            get {
                return ((string)(this["SpectanoFileExtension"]));
            }
            set {
                this["SpectanoFileExtension"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20000")]
        public int StartupDeviceConnenctionTimeout {
            get {
                return ((int)(this["StartupDeviceConnenctionTimeout"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::SpectanoAnalyzerSuite.Common.Enumerations.ChartRenderMode ChartRenderMode {
            get {
                return ((global::SpectanoAnalyzerSuite.Common.Enumerations.ChartRenderMode)(this["ChartRenderMode"]));
            }
            set {
                this["ChartRenderMode"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public uint ChartAntiAliasLevel {
            get {
                return ((uint)(this["ChartAntiAliasLevel"]));
            }
            set {
                this["ChartAntiAliasLevel"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ALAA")]
        public global::SpectanoAnalyzerSuite.Common.Enumerations.LineAntiAliasing ChartLineAntiAliasing {
            get {
                return ((global::SpectanoAnalyzerSuite.Common.Enumerations.LineAntiAliasing)(this["ChartLineAntiAliasing"]));
            }
            set {
                this["ChartLineAntiAliasing"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Off")]
        public global::SpectanoAnalyzerSuite.Common.Enumerations.EnhancedAntiAlias ChartEnhancedAntiAlias {
            get {
                return ((global::SpectanoAnalyzerSuite.Common.Enumerations.EnhancedAntiAlias)(this["ChartEnhancedAntiAlias"]));
            }
            set {
                this["ChartEnhancedAntiAlias"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AutoPreferD11")]
        public global::Arction.Wpf.Charting.RendererDeviceType ChartRendererDeviceType {
            get {
                return ((global::Arction.Wpf.Charting.RendererDeviceType)(this["ChartRendererDeviceType"]));
            }
            set {
                this["ChartRendererDeviceType"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DisableHibernateMode {
            get {
                return ((bool)(this["DisableHibernateMode"]));
            }
            set {
                this["DisableHibernateMode"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%APPDATA%\\Contoso Instruments\\SPECTANO Analyzer Suite\\Demo Files\\")]
        public string SpectanoDemoFilesDirectory {
            get {
                return ((string)(this["SpectanoDemoFilesDirectory"]));
            }
            set {
                this["SpectanoDemoFilesDirectory"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("65")]
        public int MaximumMeasurementNameLength {
            get {
                return ((int)(this["MaximumMeasurementNameLength"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableAdvancedDeviceAccess {
            get {
                return ((bool)(this["EnableAdvancedDeviceAccess"]));
            }
            set {
                this["EnableAdvancedDeviceAccess"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("9992")]
        public int LoggingUdpPort {
            get {
                return ((int)(this["LoggingUdpPort"]));
            }
            set {
                this["LoggingUdpPort"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Info")]
        public global::SolbeLor.Tools.Common.Logging.LogLevel LoggingLevel {
            get {
                return ((global::SolbeLor.Tools.Common.Logging.LogLevel)(this["LoggingLevel"]));
            }
            set {
                this["LoggingLevel"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoggingFileName {
            get {
                return ((string)(this["LoggingFileName"]));
            }
            set {
                this["LoggingFileName"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("%ALLUSERSPROFILE%\\Contoso Instruments\\Spectano Analyzer\\Logs\\Spectano Analyzer Suite.log")]
        public string LoggingFileNameDefault {
            get {
                return ((string)(this["LoggingFileNameDefault"]));
            }
            set {
                this["LoggingFileNameDefault"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Semicolon")]
        public global::SpectanoAnalyzerSuite.Common.Enumerations.FieldSeparator FieldSeparator {
            get {
                return ((global::SpectanoAnalyzerSuite.Common.Enumerations.FieldSeparator)(this["FieldSeparator"]));
            }
            set {
                this["FieldSeparator"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::SpectanoAnalyzerSuite.Common.Enumerations.DecimalSeparator DecimalSeparator {
            get {
                return ((global::SpectanoAnalyzerSuite.Common.Enumerations.DecimalSeparator)(this["DecimalSeparator"]));
            }
            set {
                this["DecimalSeparator"] = value;
            }
        }

[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentlyProcessedMeasurementsList {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentlyProcessedMeasurementsList"]));
            }
            set {
                this["RecentlyProcessedMeasurementsList"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        public int RecentlyProcessedMeasurementsListLength {
            get {
                return ((int)(this["RecentlyProcessedMeasurementsListLength"]));
            }
            set {
                this["RecentlyProcessedMeasurementsListLength"] = value;
            }
        }
    }
}
