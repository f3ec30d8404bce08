using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SolbeLor.SpectanoEngine.Common.Units
{
    /// <summary>
    /// A collection of convertible units
    /// </summary>
    [Serializable]
    public sealed class UnitSet
    {
        //A dictionary containing conversion rules between the unit (key) and base unit (value)
        private Dictionary<UnitInfo, ConversionRule> conversionRules;
        
        /// <summary>
        /// Get a set of units of an specific dimension
        /// </summary>
        /// <param name="dimension">Dimension name</param>
        /// <param name="symbol">Short symbol of the dimension</param>
        /// <param name="otherUnits">A set of {<see cref="UnitInfo"/>, <see cref="ConversionRule"/>} items</param>
        public UnitSet(string dimension, string symbol, Dictionary<UnitInfo, ConversionRule> otherUnits)
            :this(dimension,symbol)
        {
            // The caller's dictionary is stored by reference, not copied, so AddConvertibleUnit
            // and RemoveConvertibleUnit also change the dictionary the caller passed in.
            conversionRules = otherUnits;
        }

        /// <summary>
        /// Creates an empty <see cref="UnitSet"/>
        /// </summary>
        public UnitSet(string dimensions, string symbol)
        {
            DimensionName = dimensions;
            DimensionSymbol = symbol;
            conversionRules = new Dictionary<UnitInfo, ConversionRule>();
        }

        public string DimensionName { get; internal set; }
        public string DimensionSymbol { get; internal set; }
        public UnitInfo BaseUnit { get; set; }

        /// <summary>
        /// Use this property to store additional information
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Add new convertion rule/unit to this set
        /// </summary>
        /// <param name="unit">Convertible unit</param>
        /// <param name="conversionRule">Conversion rule</param>
        public void AddConvertibleUnit(UnitInfo unit, ConversionRule conversionRule)
        {
            conversionRules.Add(unit, conversionRule);
        }

        /// <summary>
        /// Remove an unit and its conversion rule from this set
        /// </summary>
        /// <param name="unit">Unit name</param>
        /// <returns><see langword="true" /> if item exists and was removed</returns>
        public bool RemoveConvertibleUnit(string unit)
        {
            return RemoveConvertibleUnit(GetUnitInfo(unit));
        }

        /// <summary>
        /// Remove an unit and its conversion rule from this set
        /// </summary>
        /// <param name="unit">A valid <see cref="UnitInfo"/></param>
        /// <returns><see langword="true" /> if item exists and was removed</returns>
        public bool RemoveConvertibleUnit(UnitInfo unit)
        {
            if (conversionRules.ContainsKey(unit))
                return conversionRules.Remove(unit);
            else
                return false;
        }

        /// <summary>
        /// Get all <see cref="UnitInfo"/> objects from this set (BaseUnit + rule based units)
        /// </summary>
        public UnitInfo[] Units
        {
            get
            {
                List<UnitInfo> units = new List<UnitInfo>(conversionRules.Keys);
                // The base unit always comes first. On a shared symbol, GetUnitInfo and
                // ParseUnitString therefore pick it over rule-based units.
                units.Insert(0, BaseUnit);
                return units.ToArray();
            }
        }

        /// <summary>
        /// Set of conversion rules used for value conversions
        /// </summary>
        public ConversionRule[] ConversionRules
        {
            get
            {
                List<ConversionRule> rule = new List<ConversionRule>(conversionRules.Values);
                //Insert base unit conversion rule
                rule.Insert(0, new ConversionRule((double a) => a, (double b) => b));
                return rule.ToArray();
            }
        }

        /// <summary>
        /// Convert a value between units of this set
        /// </summary>
        public double ConvertValue(double value, string fromUnit, string toUnit)
        {
            UnitInfo ufrom, uto;
            double factor1, factor2;

            ParseUnitString(fromUnit, out ufrom, out factor1);
            ParseUnitString(toUnit, out uto, out factor2);

            // ParseUnitString returns UnitInfo.Empty when no symbol matches, so an unknown unit
            // fails here instead of at the dictionary lookup.
            if (ufrom == UnitInfo.Empty)
                throw new ArgumentException($"\"{fromUnit}\" is not a valid unit for this unit set.");
            if (uto == UnitInfo.Empty)
                throw new ArgumentException($"\"{toUnit}\" is not a valid unit for this unit set.");

            //If units are equal on both ends, just remove factors
            if (ufrom == uto)
            {
                // Only the prefixes differ. With factor1 = 1000 and factor2 = 1, a value of 5
                // gives 5 * 1000 / 1 = 5000.
                return value * factor1 / factor2;
            }
            //If conversion from base unit, use Fw(x) of ufrom
            else if (ufrom == BaseUnit)
            {
                // The prefix factor is applied before the rule and the target factor after it.
                // This keeps offset rules such as Celsius correct.
                return conversionRules[uto].FromBaseUnit(value * factor1) / factor2;
            }
            //If conversion to base unit, use Iw(x) of uto
            else if (uto == BaseUnit)
            {
                return conversionRules[ufrom].ToBaseUnit(value * factor1) / factor2;
            }
            //If conversion is between two regular units, use unit1 => Base unit and Base => unit2
            else
            {
                // Goes through the base unit. 212 Fahrenheit becomes (212 + 459.67) / 1.8 = 373.15
                // Kelvin, and then 373.15 - 273.15 = 100 Celsius.
                return conversionRules[uto].FromBaseUnit(conversionRules[ufrom].ToBaseUnit(value * factor1)) / factor2;
            }
        }

        /// <summary>
        /// Try to get <see cref="UnitInfo"/> based on symbol
        /// </summary>
        /// <param name="unitSymbol">Unit symbol</param>
        public UnitInfo GetUnitInfo(string unitSymbol)
        {
            // Needs an exact symbol match. With no match the result is the default value, not an
            // exception.
            return Units.Where(unit => unit.Symbols.Contains(unitSymbol)).FirstOrDefault();
        }

        public override string ToString()
        {
            if (DimensionName != null && Units.Length > 0)
                return $"{DimensionName} ({String.Join(", ", Units.Select(u => u.PrimarySymbol).ToArray())})";
            else if (DimensionName != null)
                return DimensionName;
            else return base.ToString();
        }

        public bool Parse(string text, out UnitInfo unitInfo, out double value)
        {
            // First tries to read the whole text with each unit, in the order of Units.
            unitInfo = Units.Where(ui => ui.HasThisUnit(text)).FirstOrDefault();
            if (unitInfo.IsEmpty)
            {
                string valueStr;
                string unitStr;
                //If base unit has been omited
                if (UnitInfo.SplitIntoParts(text, out valueStr, out unitStr))
                {
                    value = Convert.ToDouble(valueStr.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
                    // A bare metric prefix scales the number. Even so, unitInfo stays empty while
                    // the method returns true.
                    if (UnitInfo.IsMultiplier(unitStr)) value *= UnitInfo.GetFactor(unitStr, MultiplierType.metric);
                    return true;
                }
                // Text that cannot be split yields NaN and false.
                value = double.NaN;
            }
            else
            {
                value = unitInfo.Parse(text);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parses an unit string from the units of this set
        /// </summary>
        public bool ParseUnitString(string unitString, out UnitInfo unitInfo, out double factor)
        {
            // The first unit that matches wins, and the base unit is checked first.
            foreach (UnitInfo unit in Units)
            {
                // Units that take no prefixes must match a symbol exactly.
                if (unit.MultiplierType == MultiplierType.none || unit.ValidMultipliers.Length == 0)
                {
                    if (unit.Symbols.Contains(unitString))
                    {
                        unitInfo = unit;
                        factor = 1;
                        return true;
                    }
                }
                else
                {
                    foreach (string sym in unit.Symbols)
                    {
                        if (unitString.EndsWith(sym))
                        {
                            // Because the text ends with sym, the last occurrence is that suffix.
                            // Everything before it is the prefix.
                            int si = unitString.LastIndexOf(sym);
                            string ms = unitString.Substring(0, si);
                            // A prefix that is not listed does not fail the search. The loop goes
                            // on to the next symbol and unit.
                            if (!string.IsNullOrEmpty(ms) && unit.ValidMultipliers.Contains(ms))
                            {
                                unitInfo = unit;
                                factor = unit.GetFactor(ms);
                                return true;
                            }
                            else if (string.IsNullOrEmpty(ms))
                            {
                                unitInfo = unit;
                                factor = 1;
                                return true;
                            }
                        }
                    }
                }
            }
            // On failure the unit is Empty and the factor is a neutral 1.
            unitInfo = UnitInfo.Empty;
            factor = 1;
            return false;
        }

        #region Predefined Unit sets

        /// <summary>
        /// Temperature units: Kelvin (base), Celsius, Fahrenheit, Rankine
        /// </summary>
        public static UnitSet TemperatureUnits
        {
            // Each read builds a new set and a new dictionary, so changing one instance never
            // affects later reads.
            get
            {
                //Conversion formulae (Celsius) - https://en.wikipedia.org/wiki/Template:Conversion_of_units_of_temperature
                return new UnitSet("Temperature", "T", new Dictionary<UnitInfo, ConversionRule>() {
                    { UnitInfo.Celsius, new ConversionRule( (k) => k-273.15, (c) => c+273.15 ) },
                    //Conversion formulae (Fahrenheit) - http://formulas.tutorvista.com/physics/fahrenheit-kelvin-conversion-formula.html
                    { UnitInfo.Fahrenheit, new ConversionRule( (k) => k*1.8-459.67, (f) => (f+459.67)/1.8 ) },
                    //Conversion formulae (Rankine)
                    { UnitInfo.Rankine, new ConversionRule( (k) => (k*1.8), (ra) => ra / 1.8 ) }
                })
                { BaseUnit = UnitInfo.Kelvin };
            }
        }

        /// <summary>
        /// Length units: Meter (base), Mile, Yard
        /// </summary>
        public static UnitSet LengthUnits
        {
            get
            {
                return new UnitSet("Length", "l", new Dictionary<UnitInfo, ConversionRule>(){
                    { UnitInfo.Mile, new ConversionRule( (m) => m/1609.344, (mile) => mile * 1609.344) },
                    { UnitInfo.Yard, new ConversionRule( (m) => m / 0.9144, (yard) => yard * 0.9144) },
                })
                { BaseUnit = UnitInfo.Meter };
            }
        }

        public static UnitSet TimeUnits
        {
            get
            {
                // Second is the base unit. One day is 24 * 3600 = 86400 s.
                return new UnitSet("Time", "t", new Dictionary<UnitInfo, ConversionRule>(){
                    { UnitInfo.Minute, new ConversionRule((s)=>s/60.0, (m)=>m*60.0) },
                    { UnitInfo.Hour, new ConversionRule((s)=>s/3600.0, (m)=>m*3600.0) },
                    { UnitInfo.Day, new ConversionRule((s)=>s/86400.0, (d)=>d*86400.0) },
                })
                { BaseUnit = UnitInfo.Second, DimensionName = "Time", DimensionSymbol = "t" };
            }
        }

        /// <summary>
        /// Returns an unit set from its name (case sensitive)
        /// </summary>
        public static UnitSet GetPredefinedSet(string name)
        {
            // Lookup is by property name and is case sensitive. An unknown name returns null, and
            // so does a public static property of another type.
            PropertyInfo field = typeof(UnitSet).GetProperty(name, BindingFlags.Static | BindingFlags.Public);
            if (field == null)
                return null;
            else return field.GetValue(null, null) as UnitSet;
        }

        /// <summary>
        /// Gets a list of all predefined unit sets defined in this class
        /// </summary>
        public static string[] PredefindedSetsNames
        {
            get
            {
                // Only public static properties of type UnitSet are listed. A new set of that kind
                // shows up here and can be fetched through GetPredefinedSet.
                return typeof(UnitSet).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(pi => pi.PropertyType == typeof(UnitSet)).Select(pi => pi.Name).ToArray();
            }
        }

        #endregion
    }
}
