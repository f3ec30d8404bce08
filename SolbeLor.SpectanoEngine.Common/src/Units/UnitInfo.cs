using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
namespace SolbeLor.SpectanoEngine.Common.Units
{
    /// <summary>
    /// Provides methods to handel SI units
    /// </summary>
    [Serializable]
    public struct UnitInfo
    {
        #region Private Static Fields

        /// <summary>
        /// Regex object to validate entered text
        /// </summary>
        private static Regex validInputExpression = new Regex(@"^(" + CommonRegularExpressions.Number.ToString() + @")(.*)$");

        /// <summary>
        /// A list of known unit multipliers
        /// </summary>
        private static string[] defaultMultipliers = new string[]
        { "a", "f", "p", "n", "µ", "u", "m", "k", "M", "G", "T", "P" };

        /// <summary>
        /// A list of signs for multipliers bigger than 1
        /// </summary>
        private static string[] bigMultipliers = new string[]
        { "k", "M", "G", "T", "P" };

        /// <summary>
        /// A list of signs for multipliers smaller than 1
        /// </summary>
        private static string[] smallMultipliers = new string[]
        { "a", "f", "p", "n", "µ", "u", "m" };

        /// <summary>
        /// A list of signs for multipliers for length
        /// </summary>
        private static string[] lengthMultipliers = new string[]
        { "a", "f", "p", "n", "µ", "u", "m", "c", "k" };

        /// <summary>
        /// A list of signs for multipliers for weight
        /// </summary>
        private static string[] weightMultipliers = new string[]
        { "a", "f", "p", "n", "µ", "u", "m", "k" };


        /// <summary>
        /// Determines the factor of the multiplier in decimal and binary math operations
        /// </summary>
        private static Dictionary<string, double[]> multipliers = new Dictionary<string, double[]>()
        {
            { "a", new double[]{1e-18} } ,
            { "f", new double[]{1e-15} } ,
            { "p", new double[]{1e-12} } ,
            { "n", new double[]{1e-09} } ,
            { "µ", new double[]{1e-06} } ,
            { "u", new double[]{1e-06} } ,
            { "m", new double[]{1e-03} } ,
            { "c", new double[]{1e-02} } ,
            { "k", new double[]{1e+3 , 1024 } } ,
            { "M", new double[]{1e+6 , 1024*1024 } } ,
            { "G", new double[]{1e+9 , 1024*1024*1024 } } ,
            { "T", new double[]{1e+12 , 1024.0*1024*1024*1024 } } ,
            { "P", new double[]{1e+15 , 1024.0*1024*1024*1024*1024 } } ,
            { "E", new double[]{1e+18 , 1024.0*1024*1024*1024*1024*1024 } } ,
        };

        /// <summary>
        /// List of all known UnitInfo structures built by implicit operator or by
        /// manual call <see cref="GetUnitInfoBySymbol(string, string)"/>. 
        /// The newes are pushed on the end of the list
        /// </summary>
        private static List<UnitInfo> knownUnitsInfos = new List<UnitInfo>();

        #endregion Private Static Fields

        #region Private Fields

        private string unitName;

        private string dimension;

        private string[] symbols;

        /// <summary>
        /// The integer value of this field selects the column in the multiplier factor arrays.
        /// </summary>
        private MultiplierType multiplyerType;

        private string[] validMultipliers;
        #endregion Private Fields

        /// <summary>
        /// Gets/Sets the name of the unit
        /// </summary>
        public string UnitName
        {
            get => unitName; set
            {
                unitName = value;
                // Because UnitInfo is a struct, the list stores a copy taken at this moment,
                // holding only the fields set so far. The copy is registered only if no entry with
                // the same UnitName exists, because equality compares names alone. In an object
                // initializer UnitName must come first so that the later setters find this entry
                // and refresh it.
                if (!knownUnitsInfos.Contains(this))
                    knownUnitsInfos.Add(this);
            }
        }

        /// <summary>
        /// Gets/Sets the dimension of the unit
        /// </summary>
        public string Dimension
        {
            get => dimension; set
            {
                dimension = value;
                UpdateKnownInfos();
            }
        }

        /// <summary>
        /// Gets/Sets a list of symbols known for the unit
        /// </summary>
        public string[] Symbols
        {
            get => symbols; set
            {
                symbols = value;
                UpdateKnownInfos();
            }
        }

        /// <summary>
        /// Gets the prime symbol of the unit (first symbol of <see cref="Symbols"/>)
        /// </summary>
        public string PrimarySymbol => Symbols != null && Symbols.Length > 0 ? Symbols[0] : null;

        /// <summary>
        /// Gets/Sets the type of possible multipliers
        /// </summary>
        public MultiplierType MultiplierType
        {
            get => multiplyerType; set
            {
                multiplyerType = value;
                UpdateKnownInfos();
            }
        }

        /// <summary>
        /// Gets/Sets a list of valid multipliers for this unit
        /// </summary>
        public string[] ValidMultipliers
        {
            get => validMultipliers; set
            {
                validMultipliers = value;
                UpdateKnownInfos();
            }
        }

        /// <summary>
        /// Indicates whether the unit has no name
        /// </summary>
        public bool IsEmpty => String.IsNullOrEmpty(unitName);

        /// <summary>
        /// Gets the empty instance.
        /// </summary>
        public static UnitInfo Empty
        {
            // A default instance has no name, so IsEmpty is true, it is never put in the known
            // list, and converting it to string gives null.
            get { return new UnitInfo(); }
        }

        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for kelvin
        /// </summary>
        public static UnitInfo Kelvin
        {
            get
            {
                // With no valid multipliers and type none, parsing ignores any trailing text and
                // formatting never adds a prefix.
                return new UnitInfo() { UnitName = "Kelvin", Dimension = "Temperature", Symbols = new string[] { "K" }, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for degree celsius
        /// </summary>
        public static UnitInfo Celsius
        {
            get
            {
                return new UnitInfo() { UnitName = "Celsius", Dimension = "Temperature", Symbols = new string[] { "°C", "C" }, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for degree fahrenheit
        /// </summary>
        public static UnitInfo Fahrenheit
        {
            get
            {
                return new UnitInfo() { UnitName = "Fahrenheit", Dimension = "Temperature", Symbols = new string[] { "°F", "F" }, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for rankine
        /// </summary>
        public static UnitInfo Rankine
        {
            get
            {
                return new UnitInfo() { UnitName = "Rankine", Dimension = "Temperature", Symbols = new string[] { "°Ra", "°R", "Ra" }, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none };
            }
        }

        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for Electric current
        /// </summary>
        public static UnitInfo Ampere
        {
            get
            {
                // The shared static array is assigned, not copied, so every unit using
                // defaultMultipliers sees changes made to its elements.
                return new UnitInfo() { UnitName = "Ampere", Dimension = "Current", Symbols = new string[] { "A" }, ValidMultipliers = defaultMultipliers, MultiplierType = MultiplierType.metric };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for Electric voltage
        /// </summary>
        public static UnitInfo Volt
        {
            get
            {
                return new UnitInfo() { UnitName = "Volt", Dimension = "Voltage", Symbols = new string[] { "V" }, ValidMultipliers = defaultMultipliers, MultiplierType = MultiplierType.metric };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for Electric power
        /// </summary>
        public static UnitInfo Watt
        {
            get
            {
                // Watt has no Dimension, so a lookup by symbol that names a dimension never
                // returns it.
                return new UnitInfo() { UnitName = "Watt", Symbols = new string[] { "W", "VA"}, ValidMultipliers = defaultMultipliers, MultiplierType = MultiplierType.metric };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for Lenght metric
        /// </summary>
        public static UnitInfo Meter
        {
            get
            {
                // The symbol "m" is also the milli prefix; "5 m" gives 5 because an empty prefix
                // means factor 1.
                return new UnitInfo() { UnitName = "Meter", Dimension = "Length", Symbols = new string[] { "m" }, ValidMultipliers = lengthMultipliers, MultiplierType = MultiplierType.metric };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for Lenght in Miles
        /// </summary>
        public static UnitInfo Mile
        {
            get
            {
                // "M" is also the mega prefix symbol; Mile takes no prefixes, so this unit never
                // reads it as one.
                return new UnitInfo() { UnitName = "Mile", Dimension = "Length", Symbols = new string[] { "M", "mile", "miles", "Mile", "Miles"}, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none};
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for Lenght in Yards
        /// </summary>
        public static UnitInfo Yard
        {
            get
            {
                return new UnitInfo() { UnitName = "Yard", Dimension = "Length", Symbols = new string[] { "yd", "yard", "yards","Yard","Yards" }, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none };
            }
        }

        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for seconds
        /// </summary>
        public static UnitInfo Second
        {
            get
            {
                // Only prefixes below 1 are allowed, so "5 ms" gives 0.005.
                return new UnitInfo() { UnitName = "Second", Dimension = "Time", Symbols = new string[] { "s" ,"sec","sec." }, ValidMultipliers = smallMultipliers, MultiplierType = MultiplierType.metric };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for minutes
        /// </summary>
        public static UnitInfo Minute
        {
            get
            {
                // "m" is also Meter's symbol; which of the two a string conversion returns depends
                // on which was registered first.
                return new UnitInfo() { UnitName = "Minute", Dimension = "Time", Symbols = new string[] { "m", "min", "min." }, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for hours
        /// </summary>
        public static UnitInfo Hour
        {
            get
            {
                return new UnitInfo() { UnitName = "Hour", Dimension = "Time", Symbols = new string[] { "h","hour","hours" }, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none };
            }
        }
        /// <summary>
        /// Gets a <see cref="UnitInfo"/> instance for days
        /// </summary>
        public static UnitInfo Day
        {
            get
            {
                return new UnitInfo() { UnitName = "Day", Dimension = "Time", Symbols = new string[] { "d", "day", "days" }, ValidMultipliers = new string[0], MultiplierType = MultiplierType.none };
            }
        }

        #region Methods

        /// <summary>
        /// Gets the factor for the specified <paramref name="multiplier"/> context of
        /// <see cref="MultiplierType"/>
        /// </summary>
        /// <param name="multiplier">
        /// Symbol of the multiplier which shoild be used for calulation
        /// </param>
        /// <returns>
        /// The factor of the multiplier. 
        /// If the multiplier is not valid for this unit the factor is 0 
        /// </returns>
        public double GetFactor(string multiplier)
        {
            // With no multipliers allowed, any string, even an unknown one, gives 1. An unknown
            // multiplier under another type gives 0, and a null multiplier throws in ContainsKey.
            if (this.MultiplierType == MultiplierType.none) return 1.0;
            double factor;
            if (multipliers.ContainsKey(multiplier))
            {
                // The MultiplierType value is used as an index into the factor array: the first
                // column holds decimal factors, the second binary ones. Prefixes below "k" have
                // only one entry, so an index past it throws, the exception is caught and the
                // factor becomes 0.
                try { factor = multipliers[multiplier][(int)MultiplierType]; }
                catch { factor = 0.0; }   
            }
            else return 0.0;
            return factor;
        }

        /// <summary>
        /// Converts the string representation of value with unit to its double-precision
        /// floating-point number equivalent.
        /// </summary>
        /// <param name="text">
        /// A string containing a number to convert. 
        /// The string is interpreted using the CultureInfo.InvariantCulture format.
        /// </param>
        /// <returns>
        ///A double-precision floating-point number equivalent to the
        ///numeric value or symbol found in text.
        /// </returns>
        /// <exception cref="ArgumentException">Thrown,
        /// if <paramref name="text"/> does not represent a valid number with unit
        /// </exception>
        public double Parse(string text)
        {
            // Every comma becomes a dot before invariant parsing, so "1,5 mA" is read as 1.5 mA. A
            // null text throws in Replace.
            return Parse(text.Replace(",", "."), CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Converts the string representation of value with unit to its double-precision
        /// floating-point number equivalent.
        /// </summary>
        /// <param name="text">
        /// A string containing a number to convert. 
        /// </param>
        /// <param name="provider">
        /// An object that supplies culture-specific formatting information
        /// about s.
        /// </param>
        /// <returns>
        ///A double-precision floating-point number equivalent to the
        ///numeric value or symbol found in text.
        /// </returns>
        /// <exception cref="ArgumentException">Thrown,
        /// if <paramref name="text"/> does not represent a valid number with unit
        /// </exception>
        public double Parse(string text, IFormatProvider provider)
        {
            // On failure an ArgumentException without a message is thrown.
            if (TryParse(text, out double value, provider))
                return value;
            else
                throw new ArgumentException();
        }

        /// <summary>
        /// Converts the string representation of value with unit to its double-precision
        /// floating-point number equivalent.
        /// The return value indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="text">
        /// A string containing a number to convert. 
        /// </param>
        /// <param name="value">
        ///When this method returns, contains the double-precision floating-point
        ///number equivalent to the numeric value or symbol contained in text,
        ///if the conversion succeeded, or zero if the conversion failed. The
        ///conversion fails if
        ///the <paramref name="text"/> parameter is null, is an empty string (""), 
        ///or does not contain a valid string representation of a number.
        ///This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// true if s was converted successfully; otherwise, false.
        /// </returns>
        public bool TryParse(string text, out double value)
        {
            // Unlike Parse(string), commas are not rewritten here; the current thread culture
            // decides the decimal separator.
            return TryParse(text, out value, Thread.CurrentThread.CurrentCulture);
        }
        /// <summary>
        /// Converts the string representation of value with unit to its double-precision
        /// floating-point number equivalent using the specified format information. The return
        /// value indicates whether the conversion succeeded or failed.
        /// </summary>
        /// <param name="text">
        /// A string containing a number to convert.
        /// </param>
        /// <param name="value">
        ///         When this method returns, contains the double-precision floating-point
        ///number equivalent to the numeric value or symbol contained in text,
        ///if the conversion succeeded, or zero if the conversion failed. The
        ///conversion fails if the <paramref name="text"/> parameter is null, is an empty string (""), 
        ///or does not contain a valid string representation of a number with symbol.
        ///This parameter is passed uninitialized.
        /// </param>
        /// <param name="provider">
        /// An object that supplies culture-specific formatting information about s.
        /// </param>
        /// <returns>
        /// true if s was converted successfully; otherwise, false.
        /// </returns>
        public bool TryParse(string text, out double value, IFormatProvider provider)
        {
            // Group 4 holds the trailing text only if the Number pattern contains exactly two
            // capturing groups of its own. Adding or removing a group there shifts this index and
            // the one used in SplitIntoParts. The text must not be null, because Trim is called on
            // it.
            Match match = validInputExpression.Match(text.Trim());

            if (match.Success)
            {
                string valuePart = match.Groups[1].Value;
                string unitPart = match.Groups[4].Value.Trim();
                double factor = 1.0;
                // For units of type none, the trailing text is ignored entirely. "5 abc" parsed as
                // Kelvin gives 5.
                if (!String.IsNullOrEmpty(unitPart) && MultiplierType != MultiplierType.none)
                {
                    foreach (string symbol in Symbols)
                    {
                        if (unitPart.EndsWith(symbol))
                        {
                            // The symbol is known to sit at the end, so its last occurrence is
                            // that suffix. For Meter, "mm" gives index 1 and multiplier "m", so "5
                            // mm" gives 0.005 using the decimal column. For "5 cm" the result is
                            // 0.05.
                            int index = unitPart.LastIndexOf(symbol);

                            string multiplierPart = unitPart.Substring(0, index);

                            if (!String.IsNullOrEmpty(multiplierPart))
                            {
                                // Prefix matching is exact and case-sensitive: "m" and "M" differ,
                                // while "µ" and "u" both mean 1e-6. A prefix not allowed for this
                                // unit falls through to the next symbol.
                                if (ValidMultipliers.Contains(multiplierPart))
                                {
                                    factor = GetFactor(multiplierPart);
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // A bare symbol means factor 1, and break stops at the first
                                // symbol that fits. "5 A" gives 5.
                                factor = 1.0;
                                break;
                            }
                        }
                        else
                        {
                            // When the text does not end with this symbol, the first dictionary
                            // key it starts with that ValidMultipliers allows still sets the
                            // factor. A later symbol that does
                            // fit can replace it. For Watt, "2 kVA" first gets a factor from "k"
                            // while checking "W", then again from "VA".
                            string[] allowedMultipliers = ValidMultipliers;
                            var containsMultiplier = multipliers.Where(x => unitPart.StartsWith(x.Key) && allowedMultipliers != null && allowedMultipliers.Contains(x.Key)).FirstOrDefault();
                            if (containsMultiplier.Key != null)
                                factor = containsMultiplier.Value[(int)MultiplierType];
                        }
                    }
                }
                // The number is read with the given provider, so its decimal separator must match
                // that culture. The result is the number times the factor found above: "5 mA" for
                // Ampere gives 5 × 1e-3 = 0.005.
                value = Convert.ToDouble(valuePart, provider) * factor;
                return true;
            }
            // A failed match leaves NaN in value.
            value = Double.NaN;
            return false;
        }

        /// <summary>
        /// Indicates wether a string contains a value a unit which matches the definition
        /// of this unit
        /// </summary>
        /// <param name="text">
        /// A string containing a values with a unit to check.
        /// </param>
        /// <returns>
        /// true if text contains the symbol of this unit, false otherwise
        /// </returns>
        public bool HasThisUnit(string text)
        {
            // Only the end of the untrimmed text is compared, so trailing spaces prevent a match.
            // Any symbol of the unit counts, not only the primary one.
            if (validInputExpression.IsMatch(text.Trim()) && symbols != null)
                foreach (string symbol in symbols)
                    if (text.EndsWith(symbol))
                        return true;
            return false;
        }

        /// <summary>
        /// Formats the <paramref name="value"/> (including formatting of the <see cref="PrimarySymbol"/>)
        /// automatically according to the current system culture.
        /// Does not round the value
        /// </summary>
        /// <param name="value">
        /// The value which should be converted in text
        /// </param>
        public string Format(double value)
        {
            return Format(value, -1, Thread.CurrentThread.CurrentCulture);
        }
        /// <summary>
        /// Formats the <paramref name="value"/> (including formatting of the <see cref="PrimarySymbol"/>)
        /// automatically according to the current system culture.
        /// Rounds the value to the specified number of valid digits
        /// (valid means the meanigful decimal places after removing of multipliers)
        /// </summary>
        /// <param name="value">
        /// The value which should be converted in text
        /// </param>
        /// <param name="numberOfValidDigits">
        /// Indicates the number of meanigful decimal places
        /// (meanigful means after removing of multipliers)
        /// </param>
        public string Format(double value, int numberOfValidDigits)
        {
            return Format(value, numberOfValidDigits, Thread.CurrentThread.CurrentCulture);
        }
        /// <summary>
        /// Formats the <paramref name="value"/> (including formatting of the <see cref="PrimarySymbol"/>).
        /// Uses the language, country/region, characters, and formats used by
        /// the <paramref name="provider"/> parameter to format the value.
        /// Rounds the value to the specified number of valid digits
        /// (valid means the meanigful decimal places after removing of multipliers)
        /// </summary>
        /// <param name="value">
        /// The value which should be converted in text
        /// </param>
        /// <param name="numberOfValidDigits">
        /// Indicates the number of meanigful decimal places
        /// (meanigful means after removing of multipliers)
        /// </param>
        /// <param name="provider">
        /// An object that supplies culture-specific formatting information.
        /// </param>
        public string Format(double value, int numberOfValidDigits, IFormatProvider provider)
        {
            string factorSymbol;
            double factor;
            FindMultiplier(value, out factorSymbol, out factor);

            double formattedValue = value / factor;

            // Zero or negative digit counts mean no rounding; Format(double) passes -1. Math.Round
            // accepts 0 to 15 digits, so a larger count throws.
            if (numberOfValidDigits > 0)
                formattedValue = Math.Round(formattedValue, numberOfValidDigits);

            // Without a prefix the result is the value, a space and the primary symbol: Kelvin
            // with 300 gives "300 K". Celsius with 21.5 in the invariant culture gives "21.5 °C".
            if (String.IsNullOrEmpty(factorSymbol))
                return String.Format(provider, "{0} {1}", formattedValue, PrimarySymbol);
            else
                return String.Format(provider, "{0} {1}{2}", formattedValue, factorSymbol, PrimarySymbol);
        }

        /// <summary>
        /// Tries find the best matching multipler and sets <paramref name="multiplierString"/>
        /// to the correct value.
        /// </summary>
        /// <param name="value">
        /// The value for which the best multiplier has to be found
        /// </param>
        /// <param name="multiplierString">
        /// The string notation of the best multiplier value
        /// </param>
        /// <param name="factor">
        /// The best factor for the multiplier
        /// </param>
        /// <returns>
        /// true, if a multiplier could be found, false otherwise
        /// </returns>
        private bool FindMultiplier(double value, out string multiplierString, out double factor)
        {
            // Without allowed multipliers, the value is shown unscaled with no prefix.
            if (HasValidMultipliers)
            {
                string[] allValisMultipliers = ValidMultipliers;
                int index = (int)MultiplierType;

                var validMultipliers = multipliers.Where(m => allValisMultipliers.Contains(m.Key));
                // The largest allowed factor that is at most the magnitude of the value is chosen,
                // read from the column given by MultiplierType. If none fits, or a prefix below 1
                // would be used for a magnitude of at least 1, no prefix is used.
                double magnitude = Math.Abs(value);
                var multiplier = validMultipliers.Where(m => m.Value[index] <= magnitude).OrderByDescending(m => m.Value[index]).FirstOrDefault();
                if (multiplier.Key == null || (magnitude >= 1.0 && multiplier.Value[index] < 1.0))
                {
                    multiplierString = null;
                    factor = 1.0;
                }
                else
                {
                    multiplierString = multiplier.Key;
                    factor = multiplier.Value[index];
                }
                return true;
            }
            else
            {
                multiplierString = null;
                factor = 1.0;
                return false;
            }
        }

        /// <summary>
        /// Indicates whether a multiplier is valid for this unit
        /// </summary>
        private bool HasValidMultipliers
        {
            get
            {
                // An empty ValidMultipliers array counts as no multipliers even for a metric unit,
                // so Format adds no prefix.
                return MultiplierType != MultiplierType.none && validMultipliers != null && ValidMultipliers.Count() > 0;
            }
        }

        #region reloaded methods


        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // Only a UnitInfo can be equal; a string symbol never is, although == accepts strings.
            return obj != null && obj.GetType() == typeof(UnitInfo) && (UnitInfo)obj == this;
        }
        /// <summary>
        /// Serves as a hash function for a particular type. </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object" />.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the full name of the current instance.
        /// If name and symbols presents returns name and symbols together
        /// seperated by a space. If names is not presents returns only symbols.
        /// If no symbols present returns the base class implementation.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // With both a name and symbols, this gives "Celsius (°C, C)".
            if (!String.IsNullOrEmpty(unitName) && Symbols != null && Symbols.Length > 0)
                return unitName + " (" + String.Join(", ", Symbols) + ")";
            else if (!String.IsNullOrEmpty(unitName))
                return unitName;
            else return base.ToString();
        }

        /// <summary>
        /// If the unit is known unit it moves it to the end of the static known unit list,
        /// so the finding last used unit in this list is faster.
        /// </summary>
        private void UpdateKnownInfos()
        {
            // Only a unit already registered through the UnitName setter is moved. Setting Symbols
            // or Dimension on an unnamed instance never adds it to the list.
            if (knownUnitsInfos.Contains(this))
            {
                knownUnitsInfos.Remove(this);
                // Remove drops the entry with the same name and Add stores the current copy. The
                // stored entry therefore always carries the latest field values. For Meter, the
                // entry is replaced after Dimension, after Symbols, after ValidMultipliers and
                // after MultiplierType, so the last setter leaves the full state in the list.
                knownUnitsInfos.Add(this);
            }
        }
        #endregion reloaded methods

        #endregion Methods

        #region operators

        /// <summary>
        /// Indicates whether the units has the same name.
        /// </summary>
        /// <param name="unitInfo1">A <see cref="UnitInfo"/> structure.</param>
        /// <param name="unitInfo2">A <see cref="UnitInfo"/> structure.</param>
        public static bool operator ==(UnitInfo unitInfo1, UnitInfo unitInfo2)
        {
            // Units are equal when their names are equal, even if symbols or dimension differ. The
            // known-unit list relies on this to find and replace its stored copy.
            return ReferenceEquals(unitInfo1, unitInfo2)||
                (!ReferenceEquals(unitInfo1, null) && !ReferenceEquals(unitInfo2, null) && unitInfo1.UnitName == unitInfo2.UnitName);
        }

        /// <summary>
        /// Indicates whether the units has unlike names.
        /// </summary>
        /// <param name="unitInfo1">A <see cref="UnitInfo"/> structure.</param>
        /// <param name="unitInfo2">A <see cref="UnitInfo"/> structure.</param>
        public static bool operator !=(UnitInfo unitInfo1, UnitInfo unitInfo2) => !(unitInfo1 == unitInfo2);

        /// <summary>
        /// Indicates whether the symbols of specified unit matchs the <paramref name="unitSymbol"/>
        /// </summary>
        /// <param name="unitInfo">The broken symbol of an unit</param>
        /// <param name="unitSymbol">The symbol of an unit to compare</param>
        public static bool operator ==(UnitInfo unitInfo, string unitSymbol) => unitSymbol != null && unitInfo.Symbols.Contains(unitSymbol);

        /// <summary>
        /// Indicates whether the symbols of specified unit matchs the <paramref name="unitSymbol"/>
        /// </summary>
        /// <param name="unitSymbol">The symbol of an unit to compare</param>
        /// <param name="unitInfo">The broken symbol of an unit</param>
        public static bool operator ==(string unitSymbol, UnitInfo unitInfo) => unitInfo == unitSymbol;

        /// <summary>
        /// Indicates whether the symbols of specified unit NOT matchs the <paramref name="unitSymbol"/>
        /// </summary>
        /// <param name="unitInfo">The broken symbol of an unit</param>
        /// <param name="unitSymbol">The symbol of an unit to compare</param>
        public static bool operator !=(UnitInfo unitInfo, string unitSymbol) => !(unitInfo == unitSymbol);

        /// <summary>
        /// Indicates whether the symbols of specified unit NOT matchs the <paramref name="unitSymbol"/>
        /// </summary>
        /// <param name="unitSymbol">The symbol of an unit to compare</param>
        /// <param name="unitInfo">The broken symbol of an unit</param>
        public static bool operator !=(string unitSymbol, UnitInfo unitInfo) => !(unitInfo == unitSymbol);


        public static implicit operator UnitInfo(string unitSymbol)
        {
            // The search runs from the start of the list and returns the first unit holding the
            // symbol, using a case-sensitive match. For a symbol shared by several units, such as
            // "m" (Meter and Minute), the one registered earliest wins.
            foreach (UnitInfo knownUnit in knownUnitsInfos)
                if (knownUnit.symbols != null && knownUnit.symbols.Length > 0)
                    if (knownUnit.symbols.Contains(unitSymbol))
                        return knownUnit;
            // An unknown symbol becomes a unit named with underscores around it, so "xyz" gives
            // "_xyz_". The UnitName setter registers it, so the next conversion of the same symbol
            // finds it in the list.
            return new UnitInfo { UnitName = "_" + unitSymbol + "_", Symbols = new string[] { unitSymbol } };
        }

        /// <summary>
        /// Converting the unit structure to its primary symbol
        /// </summary>
        /// <param name="unit">UnitInfo instance</param>
        /// <returns> Returns the <see cref="PrimarySymbol"/> if the unit isn't empty</returns>
        public static implicit operator string(UnitInfo unit)
            => unit.IsEmpty ? null : unit.PrimarySymbol;

        #endregion operators

        #region Static methods

        /// <summary>
        /// Indicates if a text represents a valid value in the form `xxxU`
        /// where `xxx` is a number and `U` is a unit symbol. 
        /// Check if the unit is recognized is not done.
        /// </summary>
        /// <param name="text">
        /// Text which should be parsed
        /// </param>
        public static bool IsValueWithUnit(string text)
            => validInputExpression.IsMatch(text);

        /// <summary>
        /// Breaks a value with unit symbol into value and symbol part
        /// </summary>
        /// <param name="text">Text which should be splited</param>
        /// <param name="valuePart">Found value part, null if text is not valid</param>
        /// <param name="unitPart">Found unit part, null if text is not valid</param>
        /// <returns>true, of text is valid, false otherwise</returns>
        public static bool SplitIntoParts(string text, out string valuePart, out string unitPart)
        {
            Match match = validInputExpression.Match(text.Trim());

            if (match.Success)
            {
                valuePart = match.Groups[1].Value;
                // Same group layout as in TryParse, and the unit part is trimmed: "5 mA" gives "5"
                // and "mA".
                unitPart = match.Groups[4].Value.Trim();
                return true;
            }
            valuePart = null;
            unitPart = null;
            return false;
        }
        
        /// <summary>
        /// Checks if a string represents a known multiplier symbol
        /// </summary>
        /// <param name="text"> String which should be checked</param>
        /// <returns>
        /// true, if <paramref name="text"/> is a known multiplier, false otherwise
        /// </returns>
        public static bool IsMultiplier(string text)
            => multipliers.ContainsKey(text.Trim());

        /// <summary>
        /// A static version of the <see cref="GetFactor(string)"/> method
        /// </summary>
        /// <param name="multiplier">The multiplier ysmbol</param>
        /// <param name="type">The multiplier type</param>
        /// <returns>The factor of the specified <paramref name="type"/> or 0 if not exists</returns>
        public static double GetFactor(string multiplier, MultiplierType type)
        {
            // Unlike the instance method, type none gives 0 here, not 1. For any other type, an
            // empty or null multiplier gives 1, and the symbol is trimmed. Example: "k" with the
            // second column gives 1024.
            if (type != MultiplierType.none)
            {
                if (String.IsNullOrEmpty(multiplier))
                    return 1.0;
                if (multipliers.ContainsKey(multiplier.Trim()))
                {
                    try { return multipliers[multiplier.Trim()][(int)type]; }
                    catch { } 
                }
            }
            return 0.0;
        }

        /// <summary>
        /// Find the <see cref="UnitInfo"/> structure with the same symbol or empty structure.
        /// </summary>
        /// <param name="unitSymbol">Unit symbol whihc should be checked</param>
        public static UnitInfo GetUnitInfoBySymbol(string unitSymbol)
            => GetUnitInfoBySymbol(unitSymbol, null);

        /// <summary>
        /// Find the <see cref="UnitInfo"/> structure with the same symbol and <paramref name="dimension"/>
        /// or empty structure.
        /// </summary>
        /// <param name="unitSymbol">Unit symbol whihc should be checked</param>
        /// <param name="dimension">Dimension which the unit should match</param>
        public static UnitInfo GetUnitInfoBySymbol(string unitSymbol, string dimension)
        {
            Type unitInfoType = typeof(UnitInfo);
            bool ignoreDimension = String.IsNullOrEmpty(dimension);
            // Every public static UnitInfo property is read, and each getter builds a new
            // instance. Through the UnitName setter, that registers each predefined unit in the
            // known list. Empty sets no name and is never registered. The first property whose
            // symbol fits wins, which matters for shared symbols like "m".
            foreach (var property in unitInfoType.GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
            {
                if (property.PropertyType == typeof(UnitInfo))
                {
                    UnitInfo unitInfo = (UnitInfo)property.GetValue(null, null);
                    if (unitInfo.Symbols != null && unitInfo.Symbols.Contains(unitSymbol))
                    {
                        // The dimension match is exact and case-sensitive; an empty or null
                        // dimension accepts any unit.
                        if (ignoreDimension || unitInfo.Dimension == dimension)
                            return unitInfo;
                    }
                }
            }
            return Empty;
        }

        /// <summary>
        /// Find the <see cref="UnitInfo"/> structure with the same unit name or 
        /// empty structure.
        /// </summary>
        /// <param name="unitName">Unit name whihc should be checked</param>
        public static UnitInfo GetUnitInfoByName(string unitName)
        {
            Type unitInfoType = typeof(UnitInfo);
            // The name must match a static property name exactly, such as "Kelvin" or "Meter", not
            // a symbol. "kelvin" finds nothing, and "Empty" returns the empty instance.
            var property = unitInfoType.GetProperty(unitName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
            if (property == null) return Empty;
            else return (UnitInfo)property.GetValue(null, null);
        }
        #endregion Static methods
    }
}
