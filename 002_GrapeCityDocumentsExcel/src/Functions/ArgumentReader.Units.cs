/*
 * Holds the unit tables CONVERT looks units up in and converts a value between two units of one
 * table. ConvertUnit finds each unit's size in the table's base unit through TryGetUnitSize, then
 * scales the value by the ratio of the two sizes. A unit is first looked up exactly and only then
 * as a prefix followed by a unit of the same table, so a table entry always wins over a prefixed
 * reading of the same text. Names match case-sensitively, as the tables use the default string
 * comparer.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The units CONVERT knows, one table a measure, each unit by its size in the table's base unit
    /// (mass in grams, distance in metres, time in seconds, pressure in pascals, force in newtons,
    /// energy in joules, power in watts, magnetism in teslas, volume in litres, area in square
    /// metres, information in bits, speed in metres a second). Units convert only within a table.
    /// </summary>
    internal static partial class ArgumentReader
    {
        /// <summary>0 degrees Celsius in kelvins.</summary>
        public const double KelvinOffset = 273.15;

        /// <summary>The metric prefixes (da for ten) and the binary ones (ki, Mi, ...) a unit name may start with.</summary>
        public static readonly Dictionary<string, double> Prefixes = new Dictionary<string, double>
        {
            { "Y", 1e24 }, { "Z", 1e21 }, { "E", 1e18 }, { "P", 1e15 }, { "T", 1e12 }, { "G", 1e9 }, { "M", 1e6 },
            { "k", 1e3 }, { "h", 1e2 }, { "da", 1e1 }, { "e", 1e1 }, { "d", 1e-1 }, { "c", 1e-2 }, { "m", 1e-3 },
            { "u", 1e-6 }, { "n", 1e-9 }, { "p", 1e-12 }, { "f", 1e-15 }, { "a", 1e-18 }, { "z", 1e-21 }, { "y", 1e-24 },
            { "ki", 1024.0 }, { "Mi", 1048576.0 }, { "Gi", 1073741824.0 }, { "Ti", 1099511627776.0 },
            { "Pi", 1125899906842624.0 }, { "Ei", 1152921504606846976.0 }, { "Zi", 1180591620717411303424.0 }, { "Yi", 1208925819614629174706176.0 }
        };

        /// <summary>
        /// Here "u" is a unit of its own, so "u" alone is never read as a prefix, while "ug" is
        /// 1e-6 grams and "kg" 1000 grams.
        /// </summary>
        public static readonly Dictionary<string, double> UnitTable1 = new Dictionary<string, double>
        {
            { "g", 1.0 }, { "sg", 14593.9029372064 }, { "lbm", 453.59237 }, { "u", 1.660538782e-24 }, { "ozm", 28.349523125 },
            { "grain", 0.06479891 }, { "cwt", 45359.237 }, { "shweight", 45359.237 }, { "uk_cwt", 50802.34544 }, { "lcwt", 50802.34544 },
            { "hweight", 50802.34544 }, { "stone", 6350.29318 }, { "ton", 907184.74 }, { "uk_ton", 1016046.9088 }, { "LTON", 1016046.9088 },
            { "brton", 1016046.9088 }
        };

        /// <summary>
        /// Names differing only by case are distinct: "Pica" is 1/72 inch, "pica" 1/6 inch.
        /// Example: "ft" to "in" gives 0.3048 / 0.0254 = 12.
        /// </summary>
        public static readonly Dictionary<string, double> UnitTable2 = new Dictionary<string, double>
        {
            { "m", 1.0 }, { "mi", 1609.344 }, { "Nmi", 1852.0 }, { "in", 0.0254 }, { "ft", 0.3048 }, { "yd", 0.9144 },
            { "ang", 1e-10 }, { "ell", 1.143 }, { "ly", 9460730472580800.0 }, { "parsec", 30856775812815500.0 }, { "pc", 30856775812815500.0 },
            { "Picapt", 0.0254 / 72 }, { "Pica", 0.0254 / 72 }, { "pica", 0.0254 / 6 }, { "survey_mi", 1609.34721869444 }
        };

        /// <summary>
        /// Because "d" is in this table, "d" means a day here and not a deci prefix; "ms" is found
        /// only through the prefix loop, as 1e-3 seconds.
        /// </summary>
        public static readonly Dictionary<string, double> UnitTable3 = new Dictionary<string, double>
        {
            { "yr", 31557600.0 }, { "day", 86400.0 }, { "d", 86400.0 }, { "hr", 3600.0 }, { "mn", 60.0 }, { "min", 60.0 },
            { "sec", 1.0 }, { "s", 1.0 }
        };

        public static readonly Dictionary<string, double> UnitTable4 = new Dictionary<string, double>
        {
            { "Pa", 1.0 }, { "p", 1.0 }, { "atm", 101325.0 }, { "at", 101325.0 }, { "mmHg", 133.322 }, { "psi", 6894.75729316836 },
            { "Torr", 133.322368421053 }
        };

        public static readonly Dictionary<string, double> UnitTable5 = new Dictionary<string, double>
        {
            { "N", 1.0 }, { "dyn", 1e-5 }, { "dy", 1e-5 }, { "lbf", 4.4482216152605 }, { "pond", 0.00980665 }
        };

        /// <summary>
        /// The single letters "e" and "c" are units here (1e-7 and 4.184 joules), so they match
        /// exactly before any prefix of the same spelling; "kcal" is 4186.8 joules.
        /// </summary>
        public static readonly Dictionary<string, double> UnitTable6 = new Dictionary<string, double>
        {
            { "J", 1.0 }, { "e", 1e-7 }, { "c", 4.184 }, { "cal", 4.1868 }, { "eV", 1.602176487e-19 }, { "ev", 1.602176487e-19 },
            { "HPh", 2684519.53769617 }, { "hh", 2684519.53769617 }, { "Wh", 3600.0 }, { "wh", 3600.0 }, { "flb", 1.3558179483314 },
            { "BTU", 1055.05585262 }, { "btu", 1055.05585262 }
        };

        /// <summary>
        /// "h" is a unit here, so it is taken as 745.69987158227 watts; "kW" reaches 1000 watts
        /// only through the prefix "k".
        /// </summary>
        public static readonly Dictionary<string, double> UnitTable7 = new Dictionary<string, double>
        {
            { "HP", 745.69987158227 }, { "h", 745.69987158227 }, { "PS", 735.49875 }, { "W", 1.0 }, { "w", 1.0 }
        };

        /// <summary>
        /// "T" alone is the base unit here, not the tera prefix; "mT" is 0.001.
        /// </summary>
        public static readonly Dictionary<string, double> UnitTable8 = new Dictionary<string, double>
        {
            { "T", 1.0 }, { "ga", 1e-4 }
        };

        public static readonly Dictionary<string, double> UnitTable9 = new Dictionary<string, double>
        {
            { "tsp", 0.00492892159375 }, { "tspm", 0.005 }, { "tbs", 0.01478676478125 }, { "oz", 0.0295735295625 },
            { "cup", 0.2365882365 }, { "pt", 0.473176473 }, { "us_pt", 0.473176473 }, { "uk_pt", 0.56826125 }, { "qt", 0.946352946 },
            { "uk_qt", 1.1365225 }, { "gal", 3.785411784 }, { "uk_gal", 4.54609 }, { "l", 1.0 }, { "L", 1.0 }, { "lt", 1.0 },
            { "ang3", 1e-27 }, { "ang^3", 1e-27 }, { "barrel", 158.987294928 }, { "bushel", 35.23907016688 }, { "ft3", 28.316846592 },
            { "ft^3", 28.316846592 }, { "in3", 0.016387064 }, { "in^3", 0.016387064 }, { "ly3", 8.46786664623715e50 },
            { "ly^3", 8.46786664623715e50 }, { "m3", 1000.0 }, { "m^3", 1000.0 }, { "mi3", 4168181825440.58 }, { "mi^3", 4168181825440.58 },
            { "yd3", 764.554857984 }, { "yd^3", 764.554857984 }, { "Nmi3", 6352182208000.0 }, { "Nmi^3", 6352182208000.0 },
            { "GRT", 2831.6846592 }, { "regton", 2831.6846592 }, { "MTON", 1132.6738636 }
        };

        public static readonly Dictionary<string, double> UnitTable10 = new Dictionary<string, double>
        {
            { "uk_acre", 4046.8564224 }, { "us_acre", 4046.87260987425 }, { "ang2", 1e-20 }, { "ang^2", 1e-20 }, { "ar", 100.0 },
            { "ft2", 0.09290304 }, { "ft^2", 0.09290304 }, { "ha", 10000.0 }, { "in2", 0.00064516 }, { "in^2", 0.00064516 },
            { "ly2", 8.95054210748189e31 }, { "ly^2", 8.95054210748189e31 }, { "m2", 1.0 }, { "m^2", 1.0 }, { "Morgen", 2500.0 },
            { "mi2", 2589988.110336 }, { "mi^2", 2589988.110336 }, { "Nmi2", 3429904.0 }, { "Nmi^2", 3429904.0 },
            { "yd2", 0.83612736 }, { "yd^2", 0.83612736 }
        };

        /// <summary>
        /// Binary prefixes apply like metric ones: "kibyte" fails with "k" ("ibyte" is not here)
        /// and matches with "ki", giving 1024 * 8 = 8192 bits.
        /// </summary>
        public static readonly Dictionary<string, double> UnitTable11 = new Dictionary<string, double>
        {
            { "bit", 1.0 }, { "byte", 8.0 }
        };

        /// <summary>
        /// Prefixes reach units with slashes too: "km/h" is 1000 * (1 / 3600), about 0.2778 metres
        /// a second.
        /// </summary>
        public static readonly Dictionary<string, double> UnitTable12 = new Dictionary<string, double>
        {
            { "admkn", 0.514773333333333 }, { "kn", 0.514444444444444 }, { "m/h", 1.0 / 3600 }, { "m/hr", 1.0 / 3600 },
            { "m/s", 1.0 }, { "m/sec", 1.0 }, { "mph", 0.44704 }
        };

        /// <summary>
        /// Converts value from one unit to the other when the table knows both (a unit may carry one
        /// of the prefixes when they are given); false when either is not in the table.
        /// </summary>
        public static bool ConvertUnit(Dictionary<string, double> table, Dictionary<string, double> prefixes, string from, string to, double value, ref double result, FormatContext culture)
        {
            double fromSize;
            double toSize;
            // The second lookup runs only when the first succeeds; on false, result keeps whatever
            // the caller passed in.
            if (!TryGetUnitSize(table, prefixes, from, out fromSize) || !TryGetUnitSize(table, prefixes, to, out toSize))
            {
                return false;
            }
            // Both sizes are in the table's base unit, so their ratio converts directly: 1 "mi" to
            // "km" is 1 * 1609.344 / 1000 = 1.609344. With these tables and prefixes no size is
            // zero.
            result = value * fromSize / toSize;
            return true;
        }

        private static bool TryGetUnitSize(Dictionary<string, double> table, Dictionary<string, double> prefixes, string unit, out double size)
        {
            // unit must not be null, as Dictionary.TryGetValue throws on a null key.
            if (table.TryGetValue(unit, out size))
            {
                return true;
            }
            if (prefixes != null)
            {
                // Prefixes are tried in the dictionary's enumeration order and the first whose
                // remainder is a unit of the table is used; the remainder must not be empty, so a
                // bare prefix such as "k" never matches. Example: "dam" fails with "d" ("am" is no
                // distance unit) and matches "da", giving 10 metres.
                foreach (KeyValuePair<string, double> prefix in prefixes)
                {
                    double baseSize;
                    if (unit.Length > prefix.Key.Length && unit.StartsWith(prefix.Key, System.StringComparison.Ordinal)
                        && table.TryGetValue(unit.Substring(prefix.Key.Length), out baseSize))
                    {
                        size = prefix.Value * baseSize;
                        return true;
                    }
                }
            }
            // An out parameter must be assigned on every path; callers read size only when true is
            // returned.
            size = 0.0;
            return false;
        }
    }
}
