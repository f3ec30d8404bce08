//------------------------------------------------------------------------------
// The time definition MeasurementTimes estimates a run from (MeasurementTimesData.resx).
// Placeholders replaced before parsing: {CAL} calibration limit (Hz), {INT} integration time (s),
// {STB} stopband frequency (Hz), {LST} a hundredth of the stopband (Hz), {NTR} number of
// transient periods. Phases are MeasurementPhase numbers.
//------------------------------------------------------------------------------

namespace SolbeLor.SpectanoEngine.Data.MeasurementTimeCalculation {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MeasurementTimesData {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal MeasurementTimesData() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SolbeLor.SpectanoEngine.Data.MeasurementTimeCalculation.MeasurementTimesData", typeof(MeasurementTimesData).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   The time definition document (&lt;MeasurementTimes&gt;&lt;Firmware Version=""&gt;...).
        /// </summary>
        internal static string MeasurementTimes {
            get {
                return ResourceManager.GetString("MeasurementTimes", null);
            }
        }
    }
}
