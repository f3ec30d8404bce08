using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Data.Properties;
namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Level limits, colours and their defaults live in application settings. Texts and colours are
    /// looked up by keys built from the MoistureLevel member names.
    /// </summary>
    public static class MoistureRanges
    {
        /// <summary>
        /// The member names form the resource key ("MoistureLevel_dry") and the settings key
        /// ("MoistureRangeColor_veryWet"), so renaming a member breaks those lookups.
        /// </summary>
        public enum MoistureLevel
        {
            unknown,
            dry,
            moderate,
            wet,
            veryWet
        }
        #region Properties
        /// <summary>
        /// Maximum moisture value in percent for the dry range.
        /// </summary>
        public static double MaximumMoistureDry
        {
            get { return Settings.Default.MoistureRangeLimit_dry; }
            set { Settings.Default.MoistureRangeLimit_dry = value; }
        }

        /// <summary>
        /// Maximum moisture value in percent for the moderate range.
        /// </summary>
        public static double MaximumMoistureModerate
        {
            get { return Settings.Default.MoistureRangeLimit_moderate; }
            set { Settings.Default.MoistureRangeLimit_moderate = value; }
        }

        /// <summary>
        /// Maximum moisture value in percent for the wet range.
        /// </summary>
        public static double MaximumMoistureWet
        {
            get { return Settings.Default.MoistureRangeLimit_wet; }
            set { Settings.Default.MoistureRangeLimit_wet = value; }
        }

        /// <summary>
        /// Default maximum moisture value in percent for the dry range.
        /// </summary>
        public static double DefaultMaximumMoistureDry
        {
            get { return Settings.Default.MoistureRangeLimit_dry_default; }
        }

        /// <summary>
        /// Default maximum moisture value in percent for the moderate range.
        /// </summary>
        public static double DefaultMaximumMoistureModerate
        {
            get { return Settings.Default.MoistureRangeLimit_moderate_default; }
        }

        /// <summary>
        /// Default maximum moisture value in percent for the wet range.
        /// </summary>
        public static double DefaultMaximumMoistureWet
        {
            get { return Settings.Default.MoistureRangeLimit_wet_default; }
        }


        /// <summary>
        /// Color of the "Dry" moisture level
        /// </summary>
        public static Color MoistureRangeColor_Dry
        {
            get { return Settings.Default.MoistureRangeColor_dry; }
            set { Settings.Default.MoistureRangeColor_dry = value; }
        }

        /// <summary>
        /// Color of the "Moderate" moisture level
        /// </summary>
        public static Color MoistureRangeColor_Moderate
        {
            get { return Settings.Default.MoistureRangeColor_moderate; }
            set { Settings.Default.MoistureRangeColor_moderate = value; }
        }

        /// <summary>
        /// Color of the "Wet" moisture level
        /// </summary>
        public static Color MoistureRangeColor_Wet
        {
            get { return Settings.Default.MoistureRangeColor_wet; }
            set { Settings.Default.MoistureRangeColor_wet = value; }
        }

        /// <summary>
        /// Color of the "VeryWet" moisture level
        /// </summary>
        public static Color MoistureRangeColor_VeryWet
        {
            get { return Settings.Default.MoistureRangeColor_veryWet; }
            set { Settings.Default.MoistureRangeColor_veryWet = value; }
        }


        /// <summary>
        /// Default color of the "Dry" moisture level
        /// </summary>
        public static Color DefaultMoistureRangeColor_Dry
        {
            get { return Settings.Default.MoistureRangeColor_dry_default; }
        }

        /// <summary>
        /// Default color of the "Moderate" moisture level
        /// </summary>
        public static Color DefaultMoistureRangeColor_Moderate
        {
            get { return Settings.Default.MoistureRangeColor_moderate_default; }
        }

        /// <summary>
        /// Default color of the "Wet" moisture level
        /// </summary>
        public static Color DefaultMoistureRangeColor_Wet
        {
            get { return Settings.Default.MoistureRangeColor_wet_default; }
        }

        /// <summary>
        /// Default color of the "VeryWet" moisture level
        /// </summary>
        public static Color DefaultMoistureRangeColor_VeryWet
        {
            get { return Settings.Default.MoistureRangeColor_veryWet_default; }
        }
        #endregion

        /// <summary>
        /// The value is compared against the limits unscaled.
        /// </summary>
        public static MoistureLevel GetMoistureLevel(double moisture)
        {
            return GetMoistureLevel(moisture, false);
        }
        /// <summary>
        /// Determines the moisture level for the specified value:
        /// - dry
        /// - moderate
        /// - wet
        /// </summary>
        /// <param name="moisture">moisture value in percent or per mille.</param>
        public static MoistureLevel GetMoistureLevel(double moisture, bool moistureInPercent)
        {
            // A flagged value is divided by 100 first, so 250 becomes 2.5.
            if (moistureInPercent)
                moisture /= 100;
            // Rounding to three decimals happens before the comparison: 1.23456 becomes 1.235.
            moisture = Math.Round(moisture, 3);
            // Any negative value gives unknown.
            if (moisture < 0)
                return MoistureLevel.unknown;
            // Limits are exclusive upper bounds, so a value equal to a limit falls into the next
            // level. The checks assume dry < moderate < wet, and nothing here enforces that order.
            if (moisture < MaximumMoistureDry)
                return MoistureLevel.dry;
            if (moisture < MaximumMoistureModerate)
                return MoistureLevel.moderate;
            if (moisture < MaximumMoistureWet)
                return MoistureLevel.wet;
            return MoistureLevel.veryWet;
        }
        /// <summary>
        /// Returns a sense of the moisture value of AssessmentData class object returned by the curve fitting function.
        /// </summary>
        public static string GetMoistureLevelText(this AssessmentData assessmentData)
        {
            // AssessmentData.Moisture is treated as percent and is scaled by 100 before the
            // comparison.
            return GetMoistureLevelText(assessmentData.Moisture, true);
        }
        /// <summary>
        /// Returns a sense of the moisture value of AssessmentData class object returned by the curve fitting function
        /// for a certain localization.
        /// </summary>
        public static string GetMoistureLevelText(this AssessmentData assessmentData, CultureInfo cultureInfo)
        {
            return GetMoistureLevelText(GetMoistureLevel(assessmentData.Moisture, true), cultureInfo);
        }
        public static Color GetMoistureLevelColor(this AssessmentData assessmentData)
        {
            return GetColor(assessmentData.Moisture, true);
        }
        /// <summary>
        /// Returns a sense of the moisture value ("Dry", "Moderate", "Wet").
        /// </summary>
        public static string GetMoistureLevelText(double moisture)
        {
            return GetMoistureLevelText(moisture, false);
        }
        /// <summary>
        /// Returns a sense of the moisture value ("Dry", "Moderate", "Wet").
        /// </summary>
        public static string GetMoistureLevelText(double moisture, bool moistureInPercent)
        {
            // Uses the current UI culture of the resource manager.
            return LocalizedTexts.ResourceManager.GetString("MoistureLevel_" + GetMoistureLevel(moisture, moistureInPercent).ToString());
        }
        public static string GetMoistureLevelText(MoistureLevel level, CultureInfo culture)
        {
            return LocalizedTexts.ResourceManager.GetString("MoistureLevel_" + level.ToString(), culture);
        }

        public static Color GetColor(double moisture)
        {
            return GetColor(moisture, false);
        }
        /// <summary>
        /// Returns color of the specified moisture range.
        /// </summary>
        public static Color GetColor(double moisture, bool moistureInPercent)
        {
            // Reads the setting by name rather than through the typed property, so the key must
            // match the setting name exactly.
            return (Color)Settings.Default["MoistureRangeColor_" + GetMoistureLevel(moisture, moistureInPercent).ToString()];
        }

        /// <summary>
        /// Restores the default moisture ranges
        /// </summary>
        public static void RestoreDefaultValues()
        {
            // Only the limits are reset. Colours are reset by RestoreDefaultColors.
            Settings.Default.MoistureRangeLimit_dry = Settings.Default.MoistureRangeLimit_dry_default;
            Settings.Default.MoistureRangeLimit_moderate = Settings.Default.MoistureRangeLimit_moderate_default;
            Settings.Default.MoistureRangeLimit_wet = Settings.Default.MoistureRangeLimit_wet_default;
        }
        /// <summary>
        /// Restores the default moisture range colors
        /// </summary>
        public static void RestoreDefaultColors()
        {
            Settings.Default.MoistureRangeColor_dry = Settings.Default.MoistureRangeColor_dry_default;
            Settings.Default.MoistureRangeColor_moderate = Settings.Default.MoistureRangeColor_moderate_default;
            Settings.Default.MoistureRangeColor_veryWet = Settings.Default.MoistureRangeColor_veryWet_default;
            Settings.Default.MoistureRangeColor_wet = Settings.Default.MoistureRangeColor_wet_default;
        }
    }
}
