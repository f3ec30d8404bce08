/*
 * Loads a table of moisture, temperature and relative-humidity points once, when the class is
 * first used, and answers humidity queries by interpolating inside that table. GetRelativeHumidity
 * is the only public entry: it calls CalculateRelativeHumidity, which finds the table grid points
 * on either side of the requested moisture and temperature and blends their humidity values. Any
 * failure during the lookup comes back as NaN rather than an exception.
 */
namespace SolbeLor.SpectanoEngine.Data {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using SolbeLor.SpectanoEngine.Common.Calculation;

    public static class RelativeHumidityCalculation {
        #region Fields
        /// <summary>
        /// Grid points parsed from the RHTable resource. The lookup needs every
        /// moisture/temperature pair of the grid to be present, because each corner is fetched with
        /// First.
        /// </summary>
        private static List<TableEntry> data;
        #endregion Fields

        #region .ctor
        /// <summary>
        /// Runs once, before the first call. Each Data element under the root supplies the m, t and
        /// rh attributes. A document without a root leaves the table empty, and every later lookup
        /// then returns NaN.
        /// </summary>
        static RelativeHumidityCalculation() {
            data = new List<TableEntry>();
            XDocument document = XDocument.Parse(Properties.Resources.RHTable);
            if (document.Root != null)
                foreach (XElement item in document.Root.Elements("Data")) {
                    data.Add(new TableEntry(item.Attribute("m").Value, item.Attribute("t").Value, item.Attribute("rh").Value));
                }
        }
        #endregion .ctor

        public static double GetRelativeHumidity(double moisture, double temperature) {
            try {
                // The result is rounded to two decimals. An exception from the lookup turns into
                // NaN. For example, a temperature above every table temperature leaves the set for
                // tMax empty, so Min throws.
                return Math.Round(CalculateRelativeHumidity(moisture, temperature), 2);
            } catch {
                return double.NaN;
            }
        }

        private static double CalculateRelativeHumidity(double moisture, double temperature) {
            // A moisture of zero or below gives 0 without touching the table, even if the table is
            // empty or the temperature is out of range.
            if (moisture <= 0)
                return 0;
            // tMin is the largest table temperature not above the request and tMax the smallest
            // not below it. mMin and mMax are found the same way for moisture. On an exact table
            // value both bounds are equal.
            double tMin = (from t in data.Select(e => e.Temperature) where t <= temperature select t).Max();
            double tMax = (from t in data.Select(e => e.Temperature) where t >= temperature select t).Min();
            double mMin = (from m in data.Select(e => e.Moisture) where m <= moisture select m).Max();
            double mMax = (from m in data.Select(e => e.Moisture) where m >= moisture select m).Min();
            TableEntry p00 = data.First(e => e.Moisture == mMin && e.Temperature == tMin);
            TableEntry p01 = data.First(e => e.Moisture == mMin && e.Temperature == tMax);
            TableEntry p10 = data.First(e => e.Moisture == mMax && e.Temperature == tMin);
            TableEntry p11 = data.First(e => e.Moisture == mMax && e.Temperature == tMax);

            // Equal bounds reduce the interpolation. For a temperature that is exactly in the
            // table, tMin == tMax, so only the moisture axis is interpolated, between p00 and p10.
            if (tMin == tMax && mMin == mMax)
                return p00.RelativeHumdity;
            else if (tMin == tMax)
                return Averaging.WeightedAverage(mMin, p00.RelativeHumdity, mMax, p10.RelativeHumdity, moisture);
            else if (mMin == mMax)
                return Averaging.WeightedAverage(tMin, p00.RelativeHumdity, tMax, p01.RelativeHumdity, temperature);
            else {
                // Full two-axis case: first interpolate along moisture at tMin and at tMax, then
                // interpolate those two results along temperature.
                double moistureX0Y0 = Averaging.WeightedAverage(mMin, p00.RelativeHumdity, mMax, p10.RelativeHumdity, moisture);
                double moistureX1Y0 = Averaging.WeightedAverage(mMin, p01.RelativeHumdity, mMax, p11.RelativeHumdity, moisture);
                return Averaging.WeightedAverage(tMin, moistureX0Y0, tMax, moistureX1Y0, temperature);
            }
        }

        private class TableEntry {
            #region Fields
            public readonly double Moisture;
            public readonly double Temperature;
            public readonly double RelativeHumdity;
            #endregion

            /// <summary>
            /// Values are parsed with the invariant culture, so the resource must use '.' as the
            /// decimal separator whatever the machine's locale.
            /// </summary>
            public TableEntry(string m, string t, string rh) {
                this.Moisture = double.Parse(m, System.Globalization.CultureInfo.InvariantCulture);
                this.Temperature = double.Parse(t, System.Globalization.CultureInfo.InvariantCulture);
                this.RelativeHumdity = double.Parse(rh, System.Globalization.CultureInfo.InvariantCulture);
            }

            public TableEntry(double m, double t, double rh) {
                this.Moisture = m;
                this.RelativeHumdity = rh;
                this.Temperature=t;
            }
        }
    }
}
