//------------------------------------------------------------------------------
// Settings of the engine data library (analysis limits, converter options, moisture ranges).
// Written in the style of a Visual Studio Settings.Designer.cs; the defaults are the plain
// values the code and its comments imply. The *_default / *Default settings are read-only by
// use: the code copies them into the editable setting when the user resets.
//------------------------------------------------------------------------------

namespace SolbeLor.SpectanoEngine.Data.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.4.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        public double SpacersMin {
            get {
                return ((double)(this["SpacersMin"]));
            }
            set {
                this["SpacersMin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.3")]
        public double SpacersMax {
            get {
                return ((double)(this["SpacersMax"]));
            }
            set {
                this["SpacersMax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        public double SpacersMinDefault {
            get {
                return ((double)(this["SpacersMinDefault"]));
            }
            set {
                this["SpacersMinDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.3")]
        public double SpacersMaxDefault {
            get {
                return ((double)(this["SpacersMaxDefault"]));
            }
            set {
                this["SpacersMaxDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        public double BarriersMin {
            get {
                return ((double)(this["BarriersMin"]));
            }
            set {
                this["BarriersMin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double BarriersMax {
            get {
                return ((double)(this["BarriersMax"]));
            }
            set {
                this["BarriersMax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.1")]
        public double BarriersMinDefault {
            get {
                return ((double)(this["BarriersMinDefault"]));
            }
            set {
                this["BarriersMinDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double BarriersMaxDefault {
            get {
                return ((double)(this["BarriersMaxDefault"]));
            }
            set {
                this["BarriersMaxDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.2")]
        public double MoistureMin {
            get {
                return ((double)(this["MoistureMin"]));
            }
            set {
                this["MoistureMin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public double MoistureMax {
            get {
                return ((double)(this["MoistureMax"]));
            }
            set {
                this["MoistureMax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.2")]
        public double MoistureMinDefault {
            get {
                return ((double)(this["MoistureMinDefault"]));
            }
            set {
                this["MoistureMinDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public double MoistureMaxDefault {
            get {
                return ((double)(this["MoistureMaxDefault"]));
            }
            set {
                this["MoistureMaxDefault"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4.4")]
        public double Permittivity {
            get {
                return ((double)(this["Permittivity"]));
            }
            set {
                this["Permittivity"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.9")]
        public double ActivationEnergyPressboard {
            get {
                return ((double)(this["ActivationEnergyPressboard"]));
            }
            set {
                this["ActivationEnergyPressboard"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4")]
        public double ActivationEnergyOil {
            get {
                return ((double)(this["ActivationEnergyOil"]));
            }
            set {
                this["ActivationEnergyOil"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("parallel")]
        public string EquivalentCircuit {
            get {
                return ((string)(this["EquivalentCircuit"]));
            }
            set {
                this["EquivalentCircuit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("OneDecade")]
        public string ConverterLookAhead {
            get {
                return ((string)(this["ConverterLookAhead"]));
            }
            set {
                this["ConverterLookAhead"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public byte ConversionAlgorithmIndex {
            get {
                return ((byte)(this["ConversionAlgorithmIndex"]));
            }
            set {
                this["ConversionAlgorithmIndex"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte ApplyAveragingFilter {
            get {
                return ((byte)(this["ApplyAveragingFilter"]));
            }
            set {
                this["ApplyAveragingFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RecalculateOnlyPartially {
            get {
                return ((bool)(this["RecalculateOnlyPartially"]));
            }
            set {
                this["RecalculateOnlyPartially"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public byte ApplyFdsFilter {
            get {
                return ((byte)(this["ApplyFdsFilter"]));
            }
            set {
                this["ApplyFdsFilter"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public string ConverterAlgorithm {
            get {
                return ((string)(this["ConverterAlgorithm"]));
            }
            set {
                this["ConverterAlgorithm"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ConverterIgnoreSeconds {
            get {
                return ((int)(this["ConverterIgnoreSeconds"]));
            }
            set {
                this["ConverterIgnoreSeconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ConverterCreateModelCurve {
            get {
                return ((bool)(this["ConverterCreateModelCurve"]));
            }
            set {
                this["ConverterCreateModelCurve"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public string ConverterTimeConstantsOptimization {
            get {
                return ((string)(this["ConverterTimeConstantsOptimization"]));
            }
            set {
                this["ConverterTimeConstantsOptimization"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int ConverterRestartDelayFactor {
            get {
                return ((int)(this["ConverterRestartDelayFactor"]));
            }
            set {
                this["ConverterRestartDelayFactor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        public int ConverterRestartDelayMaximumInSeconds {
            get {
                return ((int)(this["ConverterRestartDelayMaximumInSeconds"]));
            }
            set {
                this["ConverterRestartDelayMaximumInSeconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1E-09")]
        public double DefaultC50 {
            get {
                return ((double)(this["DefaultC50"]));
            }
            set {
                this["DefaultC50"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public double DefaultU0 {
            get {
                return ((double)(this["DefaultU0"]));
            }
            set {
                this["DefaultU0"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public float CalibrationLimit {
            get {
                return ((float)(this["CalibrationLimit"]));
            }
            set {
                this["CalibrationLimit"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int NumberTransients {
            get {
                return ((int)(this["NumberTransients"]));
            }
            set {
                this["NumberTransients"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int DefaultPauseBetweenModes {
            get {
                return ((int)(this["DefaultPauseBetweenModes"]));
            }
            set {
                this["DefaultPauseBetweenModes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public double MoistureRangeLimit_dry {
            get {
                return ((double)(this["MoistureRangeLimit_dry"]));
            }
            set {
                this["MoistureRangeLimit_dry"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public double MoistureRangeLimit_moderate {
            get {
                return ((double)(this["MoistureRangeLimit_moderate"]));
            }
            set {
                this["MoistureRangeLimit_moderate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double MoistureRangeLimit_wet {
            get {
                return ((double)(this["MoistureRangeLimit_wet"]));
            }
            set {
                this["MoistureRangeLimit_wet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public double MoistureRangeLimit_dry_default {
            get {
                return ((double)(this["MoistureRangeLimit_dry_default"]));
            }
            set {
                this["MoistureRangeLimit_dry_default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public double MoistureRangeLimit_moderate_default {
            get {
                return ((double)(this["MoistureRangeLimit_moderate_default"]));
            }
            set {
                this["MoistureRangeLimit_moderate_default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public double MoistureRangeLimit_wet_default {
            get {
                return ((double)(this["MoistureRangeLimit_wet_default"]));
            }
            set {
                this["MoistureRangeLimit_wet_default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Drawing.Color MoistureRangeColor_dry {
            get {
                return ((global::System.Drawing.Color)(this["MoistureRangeColor_dry"]));
            }
            set {
                this["MoistureRangeColor_dry"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gold")]
        public global::System.Drawing.Color MoistureRangeColor_moderate {
            get {
                return ((global::System.Drawing.Color)(this["MoistureRangeColor_moderate"]));
            }
            set {
                this["MoistureRangeColor_moderate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Orange")]
        public global::System.Drawing.Color MoistureRangeColor_wet {
            get {
                return ((global::System.Drawing.Color)(this["MoistureRangeColor_wet"]));
            }
            set {
                this["MoistureRangeColor_wet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color MoistureRangeColor_veryWet {
            get {
                return ((global::System.Drawing.Color)(this["MoistureRangeColor_veryWet"]));
            }
            set {
                this["MoistureRangeColor_veryWet"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Drawing.Color MoistureRangeColor_dry_default {
            get {
                return ((global::System.Drawing.Color)(this["MoistureRangeColor_dry_default"]));
            }
            set {
                this["MoistureRangeColor_dry_default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Gold")]
        public global::System.Drawing.Color MoistureRangeColor_moderate_default {
            get {
                return ((global::System.Drawing.Color)(this["MoistureRangeColor_moderate_default"]));
            }
            set {
                this["MoistureRangeColor_moderate_default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Orange")]
        public global::System.Drawing.Color MoistureRangeColor_wet_default {
            get {
                return ((global::System.Drawing.Color)(this["MoistureRangeColor_wet_default"]));
            }
            set {
                this["MoistureRangeColor_wet_default"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color MoistureRangeColor_veryWet_default {
            get {
                return ((global::System.Drawing.Color)(this["MoistureRangeColor_veryWet_default"]));
            }
            set {
                this["MoistureRangeColor_veryWet_default"] = value;
            }
        }
    }
}
