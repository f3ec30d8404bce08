/*
 * Keeps a static registry of two-way linear unit conversions, each turning a value x in the first
 * unit into x*factor+offset in the second, plus an undirected graph of base-unit names that have a
 * direct conversion. Convert searches that graph depth-first for a chain of base units from source
 * to target, then applies the matching direct conversion for each hop in turn. The conversion list
 * and the graph are shared static state that must agree: adding updates both, while removals
 * rebuild the graph from the remaining list. A static constructor preloads temperature, time,
 * angle, data and power pairs flagged as defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolbeLor.SpectanoEngine.Common.Units
{
    public static class UnitConverter
    {
        internal class UnitConversion
        {
            private Unit unit1;
            private Unit unit2;

            private double factor = 1;
            private double offset;

            /// <summary>
            /// Set only through the internal constructor; lets RemoveAllDefaultConversions separate
            /// the built-in pairs from ones added through the public overloads.
            /// </summary>
            internal readonly bool IsDefaultConversion;

            internal Unit Unit1 { get { return unit1; } }
            internal Unit Unit2 { get { return unit2; } }

            public UnitConversion(Unit unit1, Unit unit2, double factor)
            {
                this.unit1 = unit1;
                this.unit2 = unit2;
                this.factor = factor;
            }
            public UnitConversion(Unit unit1, Unit unit2, double factor, double offset) : this(unit1, unit2, factor)
            {
                this.offset = offset;
            }

            internal UnitConversion(Unit unit1, Unit unit2, double factor, double offset, bool isDefaultConversion) : this(unit1, unit2, factor, offset)
            {
                this.IsDefaultConversion = isDefaultConversion;
            }
            /// <summary>
            /// Forward applies value*factor+offset and backward undoes it, so with °C/°F (1.8, 32)
            /// 100 °C gives 212 °F and 212 °F gives (212-32)/1.8 = 100 °C. Precision is carried
            /// over unchanged; null comes back when the value's unit matches neither side.
            /// </summary>
            public ValueWithUnit Convert(ValueWithUnit valueWithUnit)
            {
                if (valueWithUnit.Unit == unit1)
                {
                    return new ValueWithUnit(valueWithUnit.Value * factor + offset, unit2, valueWithUnit.Precision);
                }
                else if (valueWithUnit.Unit == unit2)
                {
                    return new ValueWithUnit((valueWithUnit.Value - offset) / factor, unit1, valueWithUnit.Precision);
                }
                return null;
            }

            public bool CanConvert(Unit a, Unit b)
            {
                // Order-insensitive, so one entry serves both directions and RemoveUnitConversion
                // matches either argument order.
                return (unit1 == a && unit2 == b) || (unit2 == a && unit1 == b);
            }

            public double GetConversionFactor(Unit fromUnit)
            {
                if (fromUnit == unit1)
                {
                    return factor;
                }
                else if (fromUnit == unit2)
                {
                    return 1 / factor;
                }
                // A unit on neither side yields 0 rather than an error.
                return 0;
            }

            public double GetConversionOffset(Unit fromUnit)
            {
                if (fromUnit == unit1)
                {
                    return offset;
                }
                else if (fromUnit == unit2)
                {
                    return -offset;
                }
                return 0;
            }
        }

        /// <summary>
        /// Searched in insertion order, so for duplicate pairs the earliest entry wins.
        /// </summary>
        static List<UnitConversion> conversions;
        /// <summary>
        /// Adjacency list keyed by base-unit name; every edge is stored in both directions.
        /// </summary>
        static Dictionary<string, List<string>> convDict;

        static UnitConverter()
        {
            conversions = new List<UnitConversion>();
            convDict = new Dictionary<string, List<string>>();
            // Flagged true so RemoveAllDefaultConversions can strip these while leaving user-added
            // pairs.
            AddUnitConversion(new Unit("°C"), new Unit("°F"), 1.8, 32.0, true);
            AddUnitConversion(new Unit("°C"), new Unit("K"), 1, 273.15, true);
            AddUnitConversion(new Unit("K"), new Unit("°R"), 1.8, 0, true);
            AddUnitConversion(new Unit("min"), new Unit("s"), 60, true);
            AddUnitConversion(new Unit("'"), new Unit("\""), 60, true);
            AddUnitConversion(new Unit("h"), new Unit("s"), 3600, true);
            AddUnitConversion(new Unit("B"), new Unit("b"), 8, true);
            AddUnitConversion(new Unit("VA"), new Unit("W"), 1, true);
        }

        public static void AddUnitConversion(Unit unit1, Unit unit2, double factor)
        {
            // The public overloads always register non-default entries.
            AddUnitConversion(unit1, unit2, factor, 0, false);
        }

        public static void AddUnitConversion(Unit unit1, Unit unit2, double factor, double offset)
        {
            AddUnitConversion(unit1, unit2, factor, offset, false);
        }

        internal static void AddUnitConversion(Unit unit1, Unit unit2, double factor, bool isDefaultConversion)
        {
            AddUnitConversion(unit1, unit2, factor, 0, isDefaultConversion);
        }

        internal static void AddUnitConversion(Unit unit1, Unit unit2, double factor, double offset, bool isDefaultConversion)
        {
            // No duplicate check here; a second entry for the same pair is kept alongside the
            // first.
            conversions.Add(new UnitConversion(unit1, unit2, factor, offset, isDefaultConversion));
            // Both endpoints get an entry and an edge to each other, keeping the graph symmetric
            // for the path search.
            if (!convDict.ContainsKey(unit1.BaseUnit))
            {
                convDict.Add(unit1.BaseUnit, new List<string>());
            }
            if (!convDict.ContainsKey(unit2.BaseUnit))
            {
                convDict.Add(unit2.BaseUnit, new List<string>());
            }
            if (!convDict[unit1.BaseUnit].Contains(unit2.BaseUnit))
            {
                convDict[unit1.BaseUnit].Add(unit2.BaseUnit);
            }
            if (!convDict[unit2.BaseUnit].Contains(unit1.BaseUnit))
            {
                convDict[unit2.BaseUnit].Add(unit1.BaseUnit);
            }
        }
        public static void RemoveUnitConversion(Unit unit1, Unit unit2)
        {
            // Matches are collected first because removing from a List while enumerating it throws
            // InvalidOperationException.
            List<UnitConversion> toBeRemoved = new List<UnitConversion>();
            foreach (UnitConversion conv in conversions)
            {
                if (conv.CanConvert(unit1, unit2))
                {
                    toBeRemoved.Add(conv);
                }
            }
            foreach (UnitConversion item in toBeRemoved)
            {
                conversions.Remove(item);
            }
            // The graph is rebuilt rather than edited because another remaining conversion may
            // still link the same base units.
            RebuildConversionGraph();
        }
        public static void RemoveAllDefaultConversions()
        {
            List<UnitConversion> toBeRemoved = new List<UnitConversion>();
            foreach (UnitConversion conv in conversions)
            {
                if (conv.IsDefaultConversion)
                {
                    toBeRemoved.Add(conv);
                }
            }
            foreach (UnitConversion item in toBeRemoved)
            {
                conversions.Remove(item);
            }
            RebuildConversionGraph();
        }

        private static void RebuildConversionGraph()
        {
            // Clearing and relinking from every remaining conversion, in both directions,
            // reproduces what the AddUnitConversion calls would have built.
            convDict.Clear();
            foreach (UnitConversion conv in conversions)
            {
                LinkBaseUnits(conv.Unit1.BaseUnit, conv.Unit2.BaseUnit);
                LinkBaseUnits(conv.Unit2.BaseUnit, conv.Unit1.BaseUnit);
            }
        }

        private static void LinkBaseUnits(string from, string to)
        {
            if (!convDict.ContainsKey(from))
            {
                convDict.Add(from, new List<string>());
            }
            if (!convDict[from].Contains(to))
            {
                convDict[from].Add(to);
            }
        }

        public static ValueWithUnit Convert(ValueWithUnit value, Unit targetUnit)
        {
            if (value.Unit == targetUnit)
            {
                // Returns the same instance, not a copy.
                return value;
            }
            // If either side has no unit, the number is only relabelled with the target unit, with
            // no scaling.
            if (value.Unit.NoUnit || targetUnit.NoUnit)
            {
                return new ValueWithUnit(value.Value, targetUnit, value.Precision);
            }
            // The path lists the base units after the source, ending with the target.
            List<string> conversionPath = ConversionPath(value.Unit.BaseUnit, targetUnit.BaseUnit, new List<string>());
            if (conversionPath.Count == 0)
            {
                return null;
            }

            // Intermediate values carry precision -1; the input's precision is written back onto
            // the final result below.
            ValueWithUnit result = new ValueWithUnit(value.Value, value.Unit, -1);
            // For 100 °C to °R the path is [K, °R]: 100*1+273.15 = 373.15 K, then 373.15*1.8 =
            // 671.67 °R.
            foreach (string to in conversionPath)
            {
                result = FindDirectConversion(result.Unit, (Unit)to).Convert(result);
            }

            result.Precision = value.Precision;
            return result;

        }

        public static bool ConversionExists(Unit unit1, Unit unit2)
        {
            // Uses the same search as Convert; a unit tested against itself gives true when its
            // base unit has any registered edge, since the search leaves and comes straight back.
            return ConversionPath(unit1.BaseUnit, unit2.BaseUnit, new List<string>()).Count > 0;
        }

        private static UnitConversion FindDirectConversion(Unit unit1, Unit unit2)
        {
            foreach (UnitConversion conv in conversions)
            {
                if (conv.CanConvert(unit1, unit2))
                {
                    return conv;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first search; alreadyChecked is shared by all recursive calls, so each base unit
        /// is expanded at most once and cycles end. The first route found in neighbour insertion
        /// order is returned, which need not be the shortest; an empty list means the source is
        /// unknown or the target unreachable.
        /// </summary>
        private static List<string> ConversionPath(string fromUnit, string toUnit, List<string> alreadyChecked)
        {
            List<string> result = new List<string>();
            if (!convDict.ContainsKey(fromUnit))
            {
                return result;
            }

            // Marked before its neighbours are visited so the symmetric back-edges do not recurse
            // into it again.
            alreadyChecked.Add(fromUnit);

            foreach (string conv in convDict[fromUnit])
            {
                // The target test comes before the visited test, so a target already visited (as
                // when source equals target) is still reached.
                if (conv == toUnit)
                {
                    return new List<string>() { toUnit };
                }
                else if (!alreadyChecked.Contains(conv))
                {
                    List<string> path = ConversionPath(conv, toUnit, alreadyChecked);
                    if (path.Count > 0)
                    {
                        // Prepends this hop to the sub-path found below it, building the path from
                        // the source outward.
                        result.Add(conv);
                        foreach (string item in path)
                        {
                            result.Add(item);
                        }
                        return result;
                    }
                }
            }
            return result;
        }
    }
}
