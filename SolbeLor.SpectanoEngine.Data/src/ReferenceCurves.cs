namespace SolbeLor.SpectanoEngine.Data {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Linq;
    using System.Reflection;
    using SolbeLor.SpectanoEngine.Common.Conversion;
    using SolbeLor.SpectanoEngine.Common.Cryptography;

    public static class ReferenceCurves {
        private static readonly string defaultDatabaseName = "standard";
        private static string alternativeDataSource = null;
        private static string currentDatabase;
        private static string password = null;
        private static double? moistureMin;
        private static double? moistureMax;
        private static double? temperatureMin;
        private static double? temperatureMax;
        private static FdsCurves referenceCurves;

        /// <summary>
        /// Locks the data source
        /// </summary>
        public static void Lock() { password = null; }

        /// <summary>
        /// Unlocks the datasource for use. 
        /// </summary>
        /// <param name="password">The password; null locks the data source again</param>
        public static void Unlock(string password) { ReferenceCurves.password = password; }

        /// <summary>
        /// Internal function. Unlocks the datasource. Can only be called by Dirana dlls
        /// </summary>
        internal static void Unlock() {
            if (DiranaComponentAttribute.HasAttribute(Assembly.GetCallingAssembly()))
                Unlock(Encoding.UTF8.GetString(Convert.FromBase64String(CurvesDatabase.ResourceManager.GetString(Encoding.UTF8.GetString(Convert.FromBase64String("UGFzc3dvcmRIYXNoQ29kZQ=="))))));
            else
                throw new InvalidOperationException("This function can only be called from a DIRANA dll. Use Unlock(string password) instead.");
        }

        /// <summary>
        /// The name of the default database
        /// </summary>
        public static string DefaultDatabaseName { get { return ReferenceCurves.defaultDatabaseName; } }

        /// <summary>
        /// The name of the currently active database
        /// </summary>
        public static string ActiveDatabaseName {
            get { return currentDatabase ?? defaultDatabaseName; }
            set { if (GetDatabaseNames().Contains(value)) Get(value); }
        }

        /// <summary>
        /// True, if the datasource is locked, false otherwise
        /// </summary>
        public static bool Locked { get { return string.IsNullOrEmpty(password); } }

        /// <summary>
        /// Gets the minimum moisture, that is the minimum x-value of a reference curve
        /// </summary>
        public static double MoistureMin {
            get {
                if (!moistureMin.HasValue)
                    moistureMin = Get().Min(c => c.Value.Moisture);
                return moistureMin.Value;
            }
        }

        /// <summary>
        /// Gets the maximum moisture, that is the maximum x-value of a reference curve
        /// </summary>
        public static double MoistureMax {
            get {
                if (!moistureMax.HasValue)
                    moistureMax = Get().Max(c => c.Value.Moisture);
                return moistureMax.Value;
            }
        }

        /// <summary>
        /// Gets the maximum temperature, i.e. the highest x-value of a reference model
        /// </summary>
        public static double TemperatureMax {
            get { return temperatureMax ?? (double)(temperatureMax = Get().Max(c => c.Value.Temperature)); }
        }

        /// <summary>
        /// Gets the minimum temperature, i.e. the lowest x-value of a reference curve
        /// </summary>
        public static double TemperatureMin {
            get { return temperatureMin ?? (double)(temperatureMin = Get().Min(c => c.Value.Temperature)); }
        }

        /// <summary>
        /// Gets a database containing all FDS curves
        /// </summary>
        /// <returns></returns>
        public static FdsCurves Get() { return Get(currentDatabase ?? defaultDatabaseName); }

        /// <summary>
        /// Gets a database containing all FDS curves
        /// </summary>
        /// <param name="database">The name of the database</param>
        /// <param name="password">The password for encryption (may be null), this OVERWRITES the 'states password' for the whole assembly</param>
        /// <returns></returns>
        public static FdsCurves Get(string database, string password) {
            ReferenceCurves.Unlock(password);
            return Get(database);
        }

        /// <summary>
        /// Gets a database containing all FDS curves
        /// </summary>
        /// <param name="database">The name of the database</param>
        /// <returns></returns>
        public static FdsCurves Get(string database) {
            if (database != currentDatabase) {
                XElement data = GetXmlData(database);
                referenceCurves = new FdsCurves();
                foreach (XElement tempXml in data.Elements()) {
                    FdsCurve tempCurve = new FdsCurve {
                        IsReferenceCurve = true,
                        Temperature = (double)tempXml.Attribute("temperature"),
                        Moisture = (double)tempXml.Attribute("moisture")
                    };
                    tempCurve.AddRange(tempXml.Elements().Select(x => FromDataPoint(x)));
                    referenceCurves.Add(tempCurve.GetIdentificationKey(), tempCurve);
                }
                ReferenceCurves.currentDatabase = database;
                moistureMax = null;
                moistureMin = null;
                temperatureMin = null;
                temperatureMax = null;
            }
            return referenceCurves;
        }

        /// <summary>
        /// Does the interpolation for the temperature and moisture steps
        /// </summary>
        /// <param name="database">Name of the curve database</param>
        /// <param name="temperature">Temperature</param>
        /// <param name="moistureSteps">Number of steps</param>
        /// <returns>An interpolated dataset</returns>
        public static FdsCurves GetInterpolated(string database, double temperature, int moistureSteps) {
            FdsCurves curves = GetInterpolated(Get(database), temperature, moistureSteps);
            return curves;
        }

        /// <summary>
        /// Does the interpolation for the temperature and moisture steps
        /// </summary>
        /// <param name="original">A copy of the original is created and then interpolated</param>
        /// <param name="temperature">Temperature</param>
        /// <param name="moistureSteps">Number of steps</param>
        /// <returns>An interpolated dataset</returns>
        public static FdsCurves GetInterpolated(FdsCurves original, double temperature, int moistureSteps) {
            FdsCurves curves = original.Clone() as FdsCurves;
            curves.TemperatureInterpolation(temperature);
            curves.MoistureInterpolation(temperature, (short)moistureSteps);
            return curves;
        }

        #region File-/Data handling
        /// <summary>
        /// Changes the Datasource from the internal resource to another file
        /// </summary>
        /// <param name="fileName">The filename of the new datasource</param>
        public static void ChangeDatasource(string fileName) { alternativeDataSource = fileName; }

        /// <summary>
        /// Resets the datasource to the internal xml
        /// </summary>
        public static void ResetDatasource() { ChangeDatasource(null); }

        /// <summary>
        /// Gets the decrypted raw xml data of the datasource
        /// </summary>
        /// <returns></returns>
        public static string GetXmlDatabase(string password) {
            byte[] xmlBytes;
            if (string.IsNullOrEmpty(alternativeDataSource)) {
                if (password == null)
                    throw new InvalidOperationException("Datset is encrypted. You must either unlock the database or provide the correct password when calling GetXmlData().");
                xmlBytes = CurvesDatabase.ResourceManager.GetObject("ReferenceCurves_xml") as byte[];
            } else
                xmlBytes = File.ReadAllBytes(alternativeDataSource);
            try {
                return SimpleCrypt.DecryptToString(xmlBytes, password);
            } catch (Exception innerException) {
                throw new InvalidOperationException("Datset is encrypted. You must either unlock the database or provide the correct password when calling GetXmlData().", innerException);
            }
        }

        /// <summary>
        /// A convenience function for fetching the unencrypted xml FdsCurves from the database file
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public static XElement GetXmlData(string database) { return GetXmlData(database, password); }

        /// <summary>
        /// A convenience function for fetching the unencrypted xml FdsCurves from the database file
        /// </summary>
        /// <param name="database"></param>
        /// <param name="password">The password for encryption (may be null), this OVERWRITES the 'states password' for the whole assembly</param>
        /// <returns></returns>
        public static XElement GetXmlData(string database, string password) {
            XDocument document = XDocument.Parse(GetXmlDatabase(password).Trim());
            return document.Descendants("Database").Where(d => d.Attribute("name").Value == database).Single();
        }

        /// <summary>
        /// Convenience function. Returns the database as an xml-String
        /// </summary>
        /// <param name="database"></param>
        /// <param name="password">The password for encryption (may be null), this OVERWRITES the 'states password' for the whole assembly</param>
        /// <returns></returns>
        public static string GetXmlDataString(string database, string password) { return GetXmlData(database, password).ToString(); }

        /// <summary>
        /// Gets all names of all available databases -- this is *internal*, it has no localization
        /// </summary>
        /// <returns>A string arrays containing the name of all databases.</returns>
        public static IEnumerable<string> GetDatabaseNames() { return GetDatabaseNames(password); }

        /// <summary>
        /// Gets all names of all available databases -- this is *internal*, it has no localization
        /// </summary>
        /// <param name="password">The password for encryption (may be null), this OVERWRITES the 'states password' for the whole assembly</param>
        /// <returns>A string arrays containing the names of all databases.</returns>
        public static IEnumerable<string> GetDatabaseNames(string password) {
            XDocument document = XDocument.Parse(GetXmlDatabase(password).Trim());
            return from e in document.Root.Elements("Database")
                   select e.Attribute("name").Value;
        }

        /// <summary>
        /// Gets all names of all available databases, ready for displaying
        /// </summary>
        /// <returns>A string arrays containing the name of all databases.</returns>
        public static IEnumerable<string> GetDatabaseNamesLocalized() { return GetDatabaseNamesLocalized(password); }

        /// <summary>
        /// Gets all names of all available databases, ready for displaying
        /// </summary>
        /// <param name="password">The password for encryption (may be null), this OVERWRITES the 'states password' for the whole assembly</param>
        /// <returns>A string arrays containing the names of all databases.</returns>
        public static IEnumerable<string> GetDatabaseNamesLocalized(string password) {
            foreach (string name in GetDatabaseNames(password)) {
                yield return LocalizedTexts.ResourceManager.GetString("DataBaseName_" + name) ?? name;
            }
        }

        /// <summary>
        /// Gets all names of all available databases, ready for displaying
        /// </summary>
        /// <returns>A dictionary containing the name (as key) and the localized name (value) of all databases.</returns>
        public static Dictionary<string, string> GetAllDatabaseNames() { return GetAllDatabaseNames(password); }

        /// <summary>
        /// Gets all names of all available databases, ready for displaying
        /// </summary>
        /// <param name="password">The password for encryption (may be null), this OVERWRITES the 'states password' for the whole assembly</param>
        /// <returns>A dictionary containing the name (as key) and the localized name (value) of all databases.</returns>
        public static Dictionary<string, string> GetAllDatabaseNames(string password) {
            Dictionary<string, string> names = new Dictionary<string, string>();
            foreach (string name in GetDatabaseNames(password)) {
                string localized = LocalizedTexts.ResourceManager.GetString("DataBaseName_" + name);
                if (localized == null)
                    names.Add(name, name);
                else
                    names.Add(name, localized);
            }
            return names;
        }
        #endregion File-/Data handling

        /// <summary>
        /// Helper function for creating a FDS curve data set
        /// </summary>
        /// <param name="dataPoint"></param>
        /// <returns></returns>
        public static FdsCurveValue FromDataPoint(XElement dataPoint) { return new FdsCurveValue(dataPoint.Attribute("frequency").Value.ToDouble(), dataPoint.Attribute("epsilon1").Value.ToDouble(), dataPoint.Attribute("epsilon2").Value.ToDouble()); }
    }
}
