using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Data.Properties;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Aggregates parameters for insulation assessment.
    /// </summary>
    [Serializable]
    public class AssessmentData : ICloneable
    {
        /// <summary>
        /// Reference instance for IsEmpty. Defaults hands out this same object, so changing it
        /// through Defaults changes what IsEmpty treats as default.
        /// </summary>
        private static AssessmentData defaultValues = new AssessmentData();

        #region constructor & initialisation

        /// <summary>
        /// Creates new instance and sets all properties to initial values.
        /// </summary>
        public AssessmentData()
        {
        }

        /// <summary>
        /// Creates new instance and assigns given values to properties.
        /// Given values should represent the actual temperature,
        /// the spacer immersion displayed in Spectano, the barrier immersion
        /// displayed in Spectano and the system moisture content.
        /// Given values are rounded according to resolution.
        /// </summary>
        /// <param name="temperature">System temperature</param>
        /// <param name="spacers">Spacer immersion</param>
        /// <param name="barriers">Barrier immersion</param>
        /// <param name="moisture">Current system moisture</param>
        /// <param name="oilConductivity">Oil conductivity of the oil as derived from the moisture.</param>
        public AssessmentData(double temperature, double spacers, double barriers, double moisture, double oilConductivity)
            : this()
        {
            // Assigning through the properties applies rounding: temperature and moisture to 0.1,
            // spacers and barriers to 0.001. Oil conductivity is stored unrounded.
            this.Temperature = temperature;
            this.Spacers = spacers;
            this.Barriers = barriers;
            this.CalculatedMoisture = moisture;
            this.OilConductivity = oilConductivity;

        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        public AssessmentData(AssessmentData copyFrom)
            : this(copyFrom.temperature, copyFrom.spacers, copyFrom.barriers, copyFrom.moisture, copyFrom.oilConductivity)
        {
            // These fields are copied raw. Fields not listed here, such as userLimits,
            // permittivityOil, geometricalCapacitance, moistureCalculated and the reference
            // database, keep their initial values.
            this.calculatedError = copyFrom.calculatedError;
            this.spacersMax = copyFrom.spacersMax;
            this.spacersMin = copyFrom.spacersMin;
            this.barriersMax = copyFrom.barriersMax;
            this.barriersMin = copyFrom.barriersMin;
            this.moistureMax = copyFrom.moistureMax;
            this.moistureMin = copyFrom.moistureMin;
            this.autoBarriers = copyFrom.autoBarriers;
            this.autoConductivity = copyFrom.autoConductivity;
            this.autoMoisture = copyFrom.autoMoisture;
            this.autoSpacers = copyFrom.autoSpacers;
            this.hasExtendedParameters = copyFrom.hasExtendedParameters;
        }

        /// <summary>
        /// Multiple source constructor. returns object that has values
        /// from the first non-empty source.
        /// </summary>
        /// <param name="parameterSources">Ordered set of AssessmentData objects. The return object
        /// has data from the first non-empty object. Non-empty object has a non-empty temperature and moisture values.
        /// Values from a non-empty objects from the sources that follow are completely ignored.</param>
        /// <param name="autoValuesDefault">Value used for the automatic flags when no source provides one.</param>
        public AssessmentData(IEnumerable<AssessmentData> parameterSources, bool autoValuesDefault)
        {
            // Lookup names equal the private field names, except "permittivity", which fills
            // permittivityOil.
            autoBarriers = parameterSources.GetSingleValue<bool, AssessmentData>("autoBarriers", autoValuesDefault);
            autoConductivity = parameterSources.GetSingleValue<bool, AssessmentData>("autoConductivity", autoValuesDefault);
            autoMoisture = parameterSources.GetSingleValue<bool, AssessmentData>("autoMoisture", autoValuesDefault);
            autoSpacers = parameterSources.GetSingleValue<bool, AssessmentData>("autoSpacers", autoValuesDefault);
            // Doubles missing in every source become NaN, so DataMissing reports them and
            // RestoreMissingValuesToDefault can fill them.
            barriers = parameterSources.GetSingleValue<double, AssessmentData>("barriers", double.NaN);
            barriersMax = parameterSources.GetSingleValue<double, AssessmentData>("barriersMax", double.NaN);
            barriersMin = parameterSources.GetSingleValue<double, AssessmentData>("barriersMin", double.NaN);
            moisture = parameterSources.GetSingleValue<double, AssessmentData>("moisture", double.NaN);
            // The combined result is never marked as calculated, whatever the sources held.
            moistureCalculated = false;
            moistureMax = parameterSources.GetSingleValue<double, AssessmentData>("moistureMax", double.NaN);
            moistureMin = parameterSources.GetSingleValue<double, AssessmentData>("moistureMin", double.NaN);
            oilConductivity = parameterSources.GetSingleValue<double, AssessmentData>("oilConductivity", double.NaN);
            permittivityOil = parameterSources.GetSingleValue<double, AssessmentData>("permittivity", double.NaN);
            spacers = parameterSources.GetSingleValue<double, AssessmentData>("spacers", double.NaN);
            spacersMax = parameterSources.GetSingleValue<double, AssessmentData>("spacersMax", double.NaN);
            spacersMin = parameterSources.GetSingleValue<double, AssessmentData>("spacersMin", double.NaN);
            temperature = parameterSources.GetSingleValue<double, AssessmentData>("temperature", double.NaN);
            hasExtendedParameters = true;
        }

        /// <summary>
        /// Default data.
        /// </summary>
        public static AssessmentData Defaults
        {
            get
            {
                return defaultValues;
            }
        }

        #endregion

        #region limit restoring

        /// <summary>
        /// Saves current limit values into settings database as defaults.
        /// </summary>
        public void SaveCurrentLimits()
        {
            Settings.Default.SpacersMin = spacersMin;
            Settings.Default.SpacersMax = spacersMax;
            Settings.Default.BarriersMin = barriersMin;
            Settings.Default.BarriersMax = barriersMax;
            Settings.Default.MoistureMin = moistureMin;
            Settings.Default.MoistureMax = MoistureMax;
            Settings.Default.Save();
        }

        /// <summary>
        /// Retrieves current limits from setting database and applyes them.
        /// </summary>
        public void RestoreSavedLimits()
        {
            // Fields are written directly, so saved values bypass the 0..1 clamp of the limit
            // properties.
            spacersMin = Settings.Default.SpacersMin;
            spacersMax = Settings.Default.SpacersMax;
            barriersMin = Settings.Default.BarriersMin;
            barriersMax = Settings.Default.BarriersMax;
            moistureMin = Settings.Default.MoistureMin;
            MoistureMax = Settings.Default.MoistureMax;
        }

        /// <summary>
        /// Resets limit values to default and saves them into settings database.
        /// </summary>
        public static void ResetLimitsToDefault()
        {
            // Only the settings change. An instance picks the values up through
            // RestoreSavedLimits, or at construction, because the field initializers read
            // Settings.Default.
            Settings.Default.SpacersMin = Settings.Default.SpacersMinDefault;
            Settings.Default.SpacersMax = Settings.Default.SpacersMaxDefault;
            Settings.Default.BarriersMin = Settings.Default.BarriersMinDefault;
            Settings.Default.BarriersMax = Settings.Default.BarriersMaxDefault;
            Settings.Default.MoistureMin = Settings.Default.MoistureMinDefault;
            Settings.Default.MoistureMax = Settings.Default.MoistureMaxDefault;
            Settings.Default.Save();
        }
        #endregion

        #region restoring parameters

        /// <summary>
        /// Sets missing insulation parameters to their initial values.
        /// </summary>
        public void RestoreMissingValuesToDefault()
        {
            // Same values as the field initializers. Limits and permittivity are left alone.
            if (double.IsNaN(temperature)) temperature = 20;
            if (double.IsNaN(spacers)) spacers = 0.2;
            if (double.IsNaN(barriers)) barriers = 0.2;
            if (double.IsNaN(moisture)) moisture = 1;
            if (double.IsNaN(oilConductivity)) oilConductivity = 0;
        }

        /// <summary>
        /// Restores limit values to default values.
        /// </summary>
        public void RestoreDefaultLimits()
        {
            // Assigning through the properties clamps the barrier and spacer defaults to 0..1.
            this.SpacersMin = Settings.Default.SpacersMinDefault;
            this.SpacersMax = Settings.Default.SpacersMaxDefault;
            this.BarriersMin = Settings.Default.BarriersMinDefault;
            this.BarriersMax = Settings.Default.BarriersMaxDefault;
            this.MoistureMin = Settings.Default.MoistureMinDefault;
            this.MoistureMax = Settings.Default.MoistureMaxDefault;
        }

        /// <summary>
        /// Resets to automatic mode.
        /// </summary>
        public void RestoreDefaultPermittivity()
        {
            // NaN makes Permittivity fall back to Settings.Default.Permittivity.
            permittivityOil = double.NaN;
        }
        #endregion

        #region properties

        private double temperature = 20;

        /// <summary>
        /// Oil temperature in °C
        /// </summary>
        public double Temperature
        {
            get { return temperature; }
            // Math.Round defaults to banker's rounding, so 20.25 becomes 20.2 and 20.35 becomes
            // 20.4. NaN passes through unchanged.
            set { temperature = System.Math.Round(value, 1); }
        }

        private double spacers = 0.2; // spacer immersion in the interval 0 min to 1 max

        /// <summary>
        /// Spacer immersion
        /// </summary>
        public double Spacers
        {
            get { return spacers; }
            set { spacers = System.Math.Round(value, 3); }
        }

        private double barriers = 0.2;// barrier immersion in the interval 0 min to 1 max

        /// <summary>
        /// Barrier immersion
        /// </summary>
        public double Barriers
        {
            get { return barriers; }
            set { barriers = Math.Round(value, 3); }
        }

        private double moisture = 1; // moisture in solid insulation in percent saturation
        /// <summary>
        /// MaxValue stands until a calculation assigns an error. The multi-source constructor
        /// leaves it there.
        /// </summary>
        private double calculatedError = double.MaxValue;
        /// <summary>
        /// The calculated moisture.
        /// </summary>
        public double CalculatedMoisture
        {
            get { return moisture; }
            set { moisture = Math.Round(value, 1); }
        }

        /// <summary>
        /// Calculates corrected moisture.
        /// </summary>
        public double CorrectedMoisture
        {
            get
            {
                // Correction is skipped when either immersion is exactly 1. The exact comparison
                // works because the setters round to three decimals and 1.0 is exactly
                // representable.
                if (barriers == 1 || spacers == 1)
                    return CalculatedMoisture;
                else return System.Math.Max(0, Math.Round(moisture - MoistureCorrectionValue, 1));
            }

            set
            {
                // This inverts the getter. With either immersion at 1 the value is stored
                // unrounded. A value read back as 0 because of the clamp does not return the
                // original moisture when written again.
                if (barriers == 1 || spacers == 1)
                    moisture = value;
                else
                    moisture = Math.Round(value + MoistureCorrectionValue, 1);
            }
        }

        /// <summary>
        /// Reads and writes either the raw or the corrected moisture, depending on
        /// ShowCalculatedMoistureValue. MoistureSaturation and BubbleInceptionTemperature follow
        /// this choice.
        /// </summary>
        public double Moisture
        {
            get
            {
                return showCalculatedMoistureValue ? CalculatedMoisture : CorrectedMoisture;
            }

            set
            {
                if(showCalculatedMoistureValue)
                {
                    CalculatedMoisture = value;
                }
                else
                {
                    CorrectedMoisture = value;
                }

            }
        }

        private double oilConductivity;

        /// <summary>
        /// Oil conductivity in S/m
        /// </summary>
        public double OilConductivity
        {
            get
            {
                return oilConductivity;
            }

            set
            {
                oilConductivity = value;
            }
        }

        /// <summary>
        /// Oil temperature in Kelvin.
        /// </summary>
        public double AbsoluteTemperature
        {
            get
            {
                return SolbeLor.SpectanoEngine.Common.Units.UnitSet.TemperatureUnits.ConvertValue(temperature, "°C", "K");
            }
        }

        private static double defaultTemperatureInKelvin = SolbeLor.SpectanoEngine.Common.Units.UnitSet.TemperatureUnits.ConvertValue(20, "°C", "K");

        /// <summary>
        /// Oil conductivity at 20 °C.
        /// </summary>
        public double OilConductivityAt20Degrees
        {
            get { return DataModels.CalculateConductivity(OilConductivity, AbsoluteTemperature, defaultTemperatureInKelvin, 0.4); }
        }

        /// <summary>
        /// Saturation in oil in percent.
        /// </summary>
        public double MoistureSaturation
        {
            // Uses the displayed moisture, rounded to 0.1.
            get { return Math.Round(RelativeHumidityCalculation.GetRelativeHumidity(this.Moisture, this.Temperature), 1);}
        }

        /// <summary>
        /// The temperature at which bubbling starts for given moisture content.
        /// </summary>
        public double BubbleInceptionTemperature
        {
            // Not rounded. Example: moisture 0 gives 195.5 °C, 2 gives about 156.3 °C, 4 gives
            // about 125.0 °C.
            get { return 195.5 * Math.Exp(-0.11186 * this.Moisture); }
        }

        /// <summary>
        /// Data saved without these optional fields deserializes them as false, not as the
        /// initializer value true. Deserialization runs no constructor or field initializer.
        /// </summary>
        [OptionalField]
        private bool autoSpacers = true;

        /// <summary>
        /// Determines automatic limits are active for spacers.
        /// </summary>
        public bool AutoSpacers
        {
            get
            {
                return autoSpacers;
            }

            set
            {
                autoSpacers = value;
            }
        }

        [OptionalField]
        private bool autoBarriers = true;

        /// <summary>
        /// Determines automatic limits are active for barriers.
        /// </summary>
        public bool AutoBarriers
        {
            get
            {
                return autoBarriers;
            }

            set
            {
                autoBarriers = value;
            }
        }
        [OptionalField]
        private bool autoMoisture = true;

        /// <summary>
        /// Determines automatic limits are active for moisture.
        /// </summary>
        public bool AutoMoisture
        {
            get
            {
                return autoMoisture;
            }

            set
            {
                autoMoisture = value;
            }
        }
        [OptionalField]
        private bool autoConductivity = true;

        /// <summary>
        /// Determines automatic limits are active for conductivity.
        /// </summary>
        public bool AutoConductivity
        {
            get
            {
                return autoConductivity;
            }

            set
            {
                autoConductivity = value;
            }
        }

        /// <summary>
        /// Gets and sets Spacers Limits as interval.
        /// </summary>
        public Interval SpacersInterval
        {
            get
            {
                return new Interval(spacersMin, spacersMax);
            }

            set
            {
                spacersMin = value.LowerBoundary;
                spacersMax = value.UpperBoundary;
            }
        }

        /// <summary>
        /// Gets and sets Barriers Limits as interval.
        /// </summary>
        public Interval BarriersInterval
        {
            get
            {
                return new Interval(barriersMin, barriersMax);
            }

            set
            {
                barriersMin = value.LowerBoundary;
                barriersMax = value.UpperBoundary;
            }
        }

        /// <summary>
        /// Gets and sets Moisture Limits as interval.
        /// </summary>
        public Interval MoistureInterval
        {
            get
            {
                return new Interval(moistureMin, moistureMax);
            }

            set
            {
                moistureMin = value.LowerBoundary;
                moistureMax = value.UpperBoundary;
            }
        }
        [OptionalField]
        private double barriersMin = Settings.Default.BarriersMin;

        /// <summary>
        /// Lower limit for barriers, in the interval 0 to 1.
        /// </summary>
        public double BarriersMin
        {
            get { return barriersMin; }
            // Clamped to 0..1, for example 1.2 becomes 1 and -0.1 becomes 0. NaN stays NaN,
            // because Math.Max and Math.Min return NaN for a NaN argument. Min and max are not
            // checked against each other.
            set { barriersMin = Math.Min(1, Math.Max(0, value)); }
        }
        [OptionalField]
        private double barriersMax = Settings.Default.BarriersMax;

        /// <summary>
        /// Upper limit for barriers, in the interval 0 to 1.
        /// </summary>
        public double BarriersMax
        {
            get { return barriersMax; }
            set { barriersMax = Math.Min(1, Math.Max(0, value)); }
        }
        [OptionalField]
        private double spacersMin = Settings.Default.SpacersMin;
        /// <summary>
        /// Lower limit for spacers, in the interval 0 to 1.
        /// </summary>
        public double SpacersMin
        {
            get { return spacersMin; }
            set { spacersMin = Math.Min(1, Math.Max(0, value)); }
        }

        [OptionalField]
        private double spacersMax = Settings.Default.SpacersMax;
        /// <summary>
        /// Upper limit for spacers, in the interval 0 to 1.
        /// </summary>
        public double SpacersMax
        {
            get { return spacersMax; }
            set { spacersMax = Math.Min(1, Math.Max(0, value)); }
        }

        [OptionalField]
        private double moistureMin = Settings.Default.MoistureMin;
        /// <summary>
        /// Minimum moisture that can be calculated.
        /// </summary>
        public double MoistureMin
        {
            get { return moistureMin; }
            // Moisture limits are not clamped.
            set { moistureMin = value; }
        }

        [OptionalField]
        private double moistureMax = Settings.Default.MoistureMax;
        /// <summary>
        /// Upper limit for moisture.
        /// </summary>
        public double MoistureMax
        {
            get { return moistureMax; }
            set { moistureMax = value; }
        }


        /// <summary>
        /// Single flag behind both AutoLimits and UserLimits; one always reads as the negation of
        /// the other.
        /// </summary>
        [OptionalField]
        private bool userLimits = false;

        /// <summary>
        /// Gets or sets whether automatic calculations are enabled.
        /// </summary>
        public bool AutoLimits
        {
            get { return !userLimits; }
            set { userLimits = !value; }
        }

        /// <summary>
        /// Gets or sets whether user limits have been active.
        /// </summary>
        public bool UserLimits
        {
            get { return userLimits; }
            set { userLimits = value; }
        }

        /// <summary>
        /// Sets limits to user defined values.
        /// </summary>
        /// <param name="barriersMin">Minimum barriers.</param>
        /// <param name="barriersMax">Maximum barriers.</param>
        /// <param name="spacersMin">Minimum spacers.</param>
        /// <param name="spacersMax">Maximum spacers.</param>
        public void SetLimits(double barriersMin, double barriersMax, double spacersMin, double spacersMax)
        {
            // Values are stored without clamping, and the user/auto limit flag is not touched. The
            // automatic callers set it afterwards.
            this.barriersMin = barriersMin;
            this.barriersMax = barriersMax;
            this.spacersMin = spacersMin;
            this.spacersMax = spacersMax;
        }
        #endregion

        #region misc

        /// <summary>
        /// Gets whether any insulation parameter is missing.
        /// </summary>
        public bool DataMissing
        {
            get
            {
                // Only the five insulation parameters count. Limits and permittivity are not
                // checked.
                return double.IsNaN(temperature) || double.IsNaN(spacers) || double.IsNaN(barriers) || double.IsNaN(moisture) || double.IsNaN(oilConductivity);
            }
        }

        [OptionalField]
        private bool hasExtendedParameters = true;

        /// <summary>
        /// Gets whether profile contains extended parameters.
        /// </summary>
        public bool HasExtendedParameters
        {
            get
            {
                return hasExtendedParameters;
            }
        }

        [OptionalField]
        private bool showCalculatedMoistureValue;

        /// <summary>
        /// False by default, so Moisture shows the corrected value.
        /// </summary>
        public bool ShowCalculatedMoistureValue
        {
            get
            {
                return showCalculatedMoistureValue;
            }

            set
            {
                showCalculatedMoistureValue = value;
            }
        }
        /// <summary>
        /// Gets the geometrical Capacitance value.
        /// </summary>
        public double GeometricalCapacitance
        {
            get
            {
                return geometricalCapacitance;
            }

            set
            {
                geometricalCapacitance = value;
            }
        }

        public double CalculatedError
        {
            get
            {
                return calculatedError;
            }

            set
            {
                calculatedError = value;
            }
        }

        private bool moistureCalculated = false;

        public bool MoistureCalculated
        {
            get
            {
                return moistureCalculated;
            }

            set
            {
                moistureCalculated = value;
            }
        }

        /// <summary>
        /// Derives the necessary correction to measured moisture content from the conductivity.
        /// </summary>
        public double MoistureCorrectionValue
        {
            get
            {
                // Converts S/m to pS/m, since the constants below are in pS/m. Example: 1e-10 S/m
                // gives 100 pS/m, e1 ≈ 0.088, e2 ≈ 0.879 and a correction of about 0.78. The
                // correction grows with conductivity and never exceeds 1.305 + 0.757 = 2.062.
                var conductivityInPS = this.oilConductivity * 1e12;

                var e1 = 1 - Math.Exp(-conductivityInPS / 1088); // 1088 pS/m value taken from Paper IEEE P.93 Fig. 16 Insulation ESS 
                var e2 = 1 - Math.Exp(-conductivityInPS / 47.4); // 47.4 pS/m value taken from Paper IEEE P.93 Fig. 16 Insulation ESS 
                return 1.305 * e1 + 0.757 * e2;// value taken from Paper IEEE P.93 Fig. 16 Insulation	ESS 
            }
        }
        private double geometricalCapacitance;

        /// <summary>
        /// Gets and sets permittivity value of the oil actual system oil.
        /// Initial vlaue is set from ApplicationSettings, but if PD measurement is loaded it should be set 
        /// to value used in the presented data.
        /// </summary>
        public double Permittivity
        {
            get
            {
                // Both NaN and 0 mean no explicit value, so setting 0 behaves like
                // RestoreDefaultPermittivity.
                if(double.IsNaN(permittivityOil)||permittivityOil==0)
                {
                    return Settings.Default.Permittivity;
                }
                return permittivityOil;
            }

            set
            {
                permittivityOil = value;
            }
        }

        [OptionalField]
        private string referenceCurveDatabase;

        /// <summary>
        /// Gets or sets the name of the database of reference curves.
        /// </summary>
        public string ReferenceCurvesDatabase
        {
            get
            {
                // A null or empty name selects the first available database. First() throws
                // InvalidOperationException if no database names exist.
                return string.IsNullOrEmpty(referenceCurveDatabase) ? ReferenceCurves.GetDatabaseNames().First() : referenceCurveDatabase;
            }

            set
            {
                // Null is not found by Contains unless the list holds null, so the stored name
                // cannot be cleared through this setter.
                if (ReferenceCurves.GetDatabaseNames().Contains(value))
                    referenceCurveDatabase = value;
                else
                    throw new InvalidOperationException("ReferenceCurvesDatabase can only be set to valid reference curves database names.");
            }
        }

        public void SetReferenceCurveDatabaseLocal(string localizedName)
        {
            // An unknown localized name yields a default pair whose Key is null, and that null is
            // passed on to the setter.
            KeyValuePair<string, string> key = ReferenceCurves.GetAllDatabaseNames().ToList().FirstOrDefault(k => k.Value == localizedName);
            ReferenceCurvesDatabase = key.Key;
        }
        /// <summary>
        /// Determines an AssessmentData object is default.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Exact comparison against the shared default instance. Limits, auto flags,
                // permittivity and the reference database are ignored, so a new instance counts as
                // empty, and so does one filled by RestoreMissingValuesToDefault.
                return moistureCalculated == false
                    && temperature == defaultValues.temperature
                       && barriers == defaultValues.barriers
                          && spacers == defaultValues.spacers
                             && oilConductivity == defaultValues.oilConductivity
                                && moisture == defaultValues.moisture;
            }
        }
        #endregion

        #region copy and clone

        /// <summary>
        /// Sets all insulation parameters according to parameters in data parameter.
        /// </summary>
        /// <param name="parameters">Source of result parameters</param>
        public void SetResultParametersFrom(AssessmentData parameters)
        {
            // Fields are copied raw, without rounding. Temperature, limits, flags and
            // moistureCalculated stay as they are.
            barriers = parameters.barriers;
            spacers = parameters.spacers;
            oilConductivity = parameters.oilConductivity;
            moisture = parameters.moisture;
        }

        public void RemoveMoistureCalculationResult()
        {
            // Only a calculated result is discarded. Moisture returns to its initial value 1 and
            // automatic moisture limits are re-enabled.
            if (moistureCalculated)
            {
                moistureCalculated = false;
                autoMoisture = true;
                moisture = 1;
            }
        }

        public bool AutoLimitsPossible(Measurement measurement)
        {
            return measurement != null && AutoLimitsPossible(measurement.MeasurementSetup.MeasurementObjectType);
        }

        public bool AutoLimitsPossible(MeasurementSpecimen testObjectType)
        {
            // These cases must match the explicit cases in SetLimitsAutomatically. Any other type
            // falls into its default branch.
            switch(testObjectType)
            {
                case MeasurementSpecimen.Unknown:
                case MeasurementSpecimen.Transformer2W:
                case MeasurementSpecimen.Transformer3W:
                case MeasurementSpecimen.AutoTransformer:
                case MeasurementSpecimen.AutoTransformerTertiary:
                case MeasurementSpecimen.Bushing:
                case MeasurementSpecimen.CurrentTransformer:
                case MeasurementSpecimen.CurrentTransformerScreenElectrode:
                case MeasurementSpecimen.VoltageTransformer:
                case MeasurementSpecimen.VoltageTransformerTank:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Applies automatic limits based on testobject type.
        /// </summary>
        /// <param name="measurement">Measurement whose test object type and channel insulation are used</param>
        public void SetLimitsAutomatically(Measurement measurement)
        {
            // Channel index 2 selects Channel2. Any other index selects Channel1.
            if (measurement.MeasurementChannelIndex == 2)
                SetLimitsAutomatically(measurement.MeasurementSetup.MeasurementObjectType, measurement.MeasurementSetup.Channel2.Capacitance);
            else
                SetLimitsAutomatically(measurement.MeasurementSetup.MeasurementObjectType, measurement.MeasurementSetup.Channel1.Capacitance);
        }
        /// <summary>
        /// Applies automatic limits based on testobject type.
        /// </summary>
        /// <param name="testObjectType">Test object type</param>
        /// <param name="insulation">Measured insulation</param>
        public void SetLimitsAutomatically(MeasurementSpecimen testObjectType, MeasurementCapacitance insulation)
        {
            switch (testObjectType)
            {
                case MeasurementSpecimen.Unknown:
                case MeasurementSpecimen.Transformer2W:
                case MeasurementSpecimen.Transformer3W:
                case MeasurementSpecimen.AutoTransformer:
                case MeasurementSpecimen.AutoTransformerTertiary:
                    // CH gets the smaller immersion limits. Every other insulation gets the wider
                    // ones. Unknown is treated as a transformer.
                    if (insulation == MeasurementCapacitance.CH)
                    {
                        this.SetLimits(barriersMin: 0.05, barriersMax: 0.2, spacersMin: 0.05, spacersMax: 0.15);
                    }
                    else
                        this.SetLimits(barriersMin: 0.15, barriersMax: 0.45, spacersMin: 0.14, spacersMax: 0.25);
                    // Marks these limits as automatic, so AutoLimits reads true.
                    this.userLimits = false;
                    break;

                case MeasurementSpecimen.Bushing:
                    this.SetLimits(barriersMin: 0.7, barriersMax: 1, spacersMin: 0.3, spacersMax: 1);
                    this.userLimits = false;
                    break;

                case MeasurementSpecimen.CurrentTransformer:
                case MeasurementSpecimen.CurrentTransformerScreenElectrode:
                case MeasurementSpecimen.VoltageTransformer:
                case MeasurementSpecimen.VoltageTransformerTank:
                    this.SetLimits(barriersMin: 0.7, barriersMax: 1, spacersMin: 0, spacersMax: 1);
                    this.userLimits = false;
                    break;

                default:
                    // Test object types without automatic limits only receive the transformer
                    // non-CH limits while automatic limits are active. The flag is then set to
                    // user limits, so a second call keeps whatever limits are present.
                    if(AutoLimits)
                        this.SetLimits(barriersMin: 0.15, barriersMax: 0.45, spacersMin: 0.14, spacersMax: 0.25);
                    this.userLimits = true;
                    break;
            }
        }

        /// <summary>
        /// Clone the instance.
        /// </summary>
        /// <returns>A clone of the original object instance.</returns>
        public object Clone()
        {
            var result = ObjectCloner.Clone(this);
            return result;
        }

        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Data saved without hasExtendedParameters deserializes it as false. The limits are
            // then taken from the current settings, and the flag is set so later copies skip this
            // step.
            if (!hasExtendedParameters)
            {
                RestoreSavedLimits();
                hasExtendedParameters = true;
            }
        }
        #endregion

        [OptionalField]
        private double permittivityOil = double.NaN;
    }
}
