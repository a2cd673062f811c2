/*
 * Converts between a list of OOModels.ItemFilter items and an OOModels.DataLabelBlock. In the
 * list, one item carries a color-variation index and another carries color name strings. In the
 * block, the colors are held as parsed scheme colors or RGB byte triples. ToSettings walks the
 * items, turns the index into a variation name and parses each name into ColorSpecs or
 * ColorGroups, then looks up a scheme name for the whole list. ToModels goes the other way and
 * always emits two items, index first and names second, which is the shape
 * ColorSchemeKey.LookupName requires. Theme names are rebuilt by ColorNameBuilder and
 * ColorStringFormatter as a label plus an optional whole percentage, such as "accent 1 -25", the
 * same form used by the ColorSchemeKey tables.
 */
namespace GrapeCity.Documents.Excel
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using OOModels = Drawing.OOModels;

    #endregion Using Directives

    /// <summary>
    /// Exposes only static entry points; the nested helpers keep no shared mutable state, only
    /// read-only lookup tables and per-color objects created during a call.
    /// </summary>
    internal class ThemeColorConverter
    {
        #region Public methods

        /// <summary>
        /// Builds a resolved block from filter items. An item with Index sets Method, and a later
        /// Index item overwrites an earlier one; an index outside the five known variations sets
        /// Method to null. Items with neither Index nor Names are skipped. content must be non-null
        /// because it is enumerated directly.
        /// </summary>
        public static OOModels.DataLabelBlock ToSettings(
            IReadOnlyList<OOModels.ItemFilter> content)
        {
            var colorTheme = new OOModels.DataLabelBlock();
            foreach (var o in content)
            {
                // Index is checked first, so an item carrying both Index and Names contributes
                // only its Index.
                if (o.Index != null)
                {
                    colorTheme.Method = ColorVariation.ToName(
                        o.Index.Value);
                }
                else if (o.Names != null)
                {
                    foreach (var name in o.Names)
                        DeserializeColorName(colorTheme, name);
                }
            }

            // Language comes from the whole list, not from single items, so it differs from the
            // default only when the list has the exact two-item shape that ToModels produces.
            colorTheme.Language = ColorSchemeKey.LookupName(content);

            // IsResolved is set before BuildLabelPairs, and BuildLabelPairs runs last, once
            // Method, Language and both color lists are filled. ColorNameBuilder later reads
            // IsResolved, so a block built here is serialized with reverseOrder false.
            colorTheme.IsResolved = true;
            colorTheme.BuildLabelPairs();

            return colorTheme;
        }

        /// <summary>
        /// Returns null for a null block; otherwise it always returns exactly two items in a fixed
        /// order. Index is null when Method is not one of the five names known to FromName, and
        /// LookupName then yields its default for such a list.
        /// </summary>
        public static IReadOnlyList<OOModels.ItemFilter> ToModels(
            OOModels.DataLabelBlock colorTheme)
        {
            if (colorTheme == null)
            {
                return null;
            }

            return new List<OOModels.ItemFilter>()
            {
                new OOModels.ItemFilter()
                {
                    Index = ColorVariation.FromName(colorTheme.Method),
                },
                new OOModels.ItemFilter()
                {
                    Names = ColorNameBuilder.ToColorNames(colorTheme),
                },
            };
        }

        /// <summary>
        /// Parses one color name and appends the result to target. Theme colors go to ColorSpecs
        /// and RGB colors go to ColorGroups. Any other kind returned by ParseColor is dropped
        /// without an error.
        /// </summary>
        private static void DeserializeColorName(
            OOModels.DataLabelBlock target,
            string colorName)
        {
            var e = StyleConverter3.ParseColor(colorName);

            if (e.Kind == ColorKind.Theme)
            {
                var c = new OOModels.SchemeColor();
                // An index with no entry in ThemeColorIndexLookup becomes bg1 instead of failing.
                c.bf = GetThemeColor(e.Value);

                // Modifiers are added only for a non-zero tint; a tint of zero leaves the
                // SchemeColor without @as or at.
                ColorEntry.ApplyTint(c, e);
                target.ColorSpecs.Add(c);
            }
            else if (e.Kind == ColorKind.RGB)
            {
                // Only bits 16–23, 8–15 and 0–7 are kept, in that order; the top byte is dropped.
                // Example: 0xFF336699 yields the bytes 0x33, 0x66 and 0x99, which
                // GetColorsToSerialize writes back as "#336699".
                var argb = e.Value;
                target.ColorGroups.Add(new OOModels.OoRgbColor()
                {
                    bj = new byte[]
                {
                    (byte)((argb >> 16) & 0xFF),
                    (byte)((argb >> 8) & 0xFF),
                    (byte)((argb >> 0) & 0xFF),
                },
                });
            }
        }

        /// <summary>
        /// Maps a theme index 0–11 to its kind. Any other value, negative or above 11, falls back
        /// to bg1, the kind stored for index 0.
        /// </summary>
        private static OOModels.OoThemeColorKind GetThemeColor(
            int value) =>
                ThemeColorIndexLookup.TryGetValue(value,
                    out OOModels.OoThemeColorKind o) ? o : OOModels.OoThemeColorKind.bg1;

        #endregion Public methods

        #region Fields

        /// <summary>
        /// Uses the same twelve keys, 0 through 11, as ThemeColorLabel.Labels.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, OOModels.OoThemeColorKind>
            ThemeColorIndexLookup =
                new Dictionary<int, OOModels.OoThemeColorKind>()
                {
                    { 0, OOModels.OoThemeColorKind.bg1 },
                    { 1, OOModels.OoThemeColorKind.tx1 },
                    { 2, OOModels.OoThemeColorKind.bg2 },
                    { 3, OOModels.OoThemeColorKind.tx2 },
                    { 4, OOModels.OoThemeColorKind.accent1 },
                    { 5, OOModels.OoThemeColorKind.accent2 },
                    { 6, OOModels.OoThemeColorKind.accent3 },
                    { 7, OOModels.OoThemeColorKind.accent4 },
                    { 8, OOModels.OoThemeColorKind.accent5 },
                    { 9, OOModels.OoThemeColorKind.accent6 },
                    { 10, OOModels.OoThemeColorKind.hlink },
                    { 11, OOModels.OoThemeColorKind.folHlink },
                };

        #endregion Fields

        #region Nested type: ColorVariation

        /// <summary>
        /// Wraps OOModels.OoColorVariation with value equality, so instances built separately
        /// compare equal and hash alike inside ColorSchemeKey. The five static instances are the
        /// variations used by the key tables.
        /// </summary>
        private class ColorVariation : IEquatable<ColorVariation>
        {
            #region Public methods

            /// <summary>
            /// Uses the same numbering as the int constructor: "cycle" maps to 0 and
            /// "acrossLinearReversed" maps to 4. Any other string, null included, gives null.
            /// </summary>
            public static int? FromName(string value)
            {
                switch (value)
                {
                    case "cycle": return 0;
                    case "withinLinear": return 1;
                    case "acrossLinear": return 2;
                    case "withinLinearReversed": return 3;
                    case "acrossLinearReversed": return 4;
                }

                return null;
            }

            /// <summary>
            /// Casts the index straight to the enum, so the result depends on the enum's own
            /// numbering. A value that matches none of the five members returns null.
            /// </summary>
            public static string ToName(int value)
            {
                var type = (OOModels.OoColorVariation)value;
                switch (type)
                {
                    case OOModels.OoColorVariation.cycle: return "cycle";
                    case OOModels.OoColorVariation.withinLinear: return "withinLinear";
                    case OOModels.OoColorVariation.acrossLinear: return "acrossLinear";
                    case OOModels.OoColorVariation.withinLinearReversed: return "withinLinearReversed";
                    case OOModels.OoColorVariation.acrossLinearReversed: return "acrossLinearReversed";
                }

                return null;
            }

            #endregion Public methods

            #region Fields

            private readonly OOModels.OoColorVariation value;

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Used only by the static instances below, which already hold an enum value.
            /// </summary>
            private ColorVariation(OOModels.OoColorVariation value)
            {
                this.value = value;
            }

            /// <summary>
            /// Uses the 0–4 numbering shared with FromName. A value outside 0–4 matches no case and
            /// leaves value at default(OoColorVariation), which is then what Equals and GetHashCode
            /// see.
            /// </summary>
            public ColorVariation(int value)
            {
                switch (value)
                {
                    case 0:
                        this.value = OOModels.OoColorVariation.cycle;
                        break;
                    case 1:
                        this.value = OOModels.OoColorVariation.withinLinear;
                        break;
                    case 2:
                        this.value = OOModels.OoColorVariation.acrossLinear;
                        break;
                    case 3:
                        this.value = OOModels.OoColorVariation.withinLinearReversed;
                        break;
                    case 4:
                        this.value = OOModels.OoColorVariation.acrossLinearReversed;
                        break;
                }
            }

            #endregion Constructors

            #region Public properties

            /// <summary>
            /// These properties return fields declared lower in the class. The type's static
            /// initialization has set those fields before any property is first read.
            /// </summary>
            public static ColorVariation Cycle =>
                cycle;

            public static ColorVariation WithinLinear =>
                withinLinear;

            public static ColorVariation AcrossLinear =>
                acrossLinear;

            public static ColorVariation WithinLinearReversed =>
                withinLinearReversed;

            public static ColorVariation AcrossLinearReversed =>
                acrossLinearReversed;

            #endregion Public properties

            #region Public methods

            public override bool Equals(object obj)
            {
                return Equals(obj as ColorVariation);
            }

            /// <summary>
            /// Compares only the wrapped enum value; a null other gives false.
            /// </summary>
            public bool Equals(ColorVariation other)
            {
                return other != null && value == other.value;
            }

            /// <summary>
            /// The hash is the enum's numeric value, which keeps it consistent with Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return (int)value;
            }

            #endregion Public methods

            #region Fields

            private static readonly
                ColorVariation cycle = new
                    ColorVariation(OOModels.OoColorVariation.cycle);

            private static readonly
                ColorVariation withinLinear = new
                    ColorVariation(OOModels.OoColorVariation.withinLinear);

            private static readonly
                ColorVariation acrossLinear = new
                    ColorVariation(OOModels.OoColorVariation.acrossLinear);

            private static readonly
                ColorVariation withinLinearReversed = new
                    ColorVariation(OOModels.OoColorVariation.withinLinearReversed);

            private static readonly
                ColorVariation acrossLinearReversed = new
                    ColorVariation(OOModels.OoColorVariation.acrossLinearReversed);

            #endregion Fields
        }

        #endregion Nested type: ColorVariation

        #region Nested type: ColorNameBuilder

        /// <summary>
        /// Rebuilds the color name strings that ToModels places in its second item.
        /// </summary>
        private class ColorNameBuilder
        {
            #region Public methods

            /// <summary>
            /// A block without ColorSpecs yields an empty array. When ColorGroups has any entry,
            /// only the RGB colors are written and the theme specs are ignored. Otherwise each
            /// theme spec becomes a label string, and when LabelPairs is non-empty every pair is
            /// combined with every spec.
            /// </summary>
            public static IReadOnlyList<string> ToColorNames(
                OOModels.DataLabelBlock colorTheme)
            {
                if (colorTheme.ColorSpecs == null)
                {
                    return Array.Empty<string>();
                }

                // Passed on to ToCssString as reverseTransform, where it only decides whether a
                // zero tint is dropped from the label.
                var reverseOrder = !colorTheme.IsResolved;

                if (colorTheme.ColorGroups.Count > 0)
                {
                    return GetColorsToSerialize(colorTheme);
                }
                else
                {
                    // Built once here and reused unchanged for every label pair in
                    // AppendSerializedColors.
                    var colors = GetValueTuples(colorTheme);

                    var list = new List<string>();
                    // A null LabelPairs and an empty LabelPairs both take the plain path below.
                    if (colorTheme.LabelPairs != null && colorTheme.LabelPairs.Count > 0)
                    {
                        AppendSerializedColors(colorTheme, reverseOrder, colors, list);
                    }
                    else
                    {
                        // The arguments, in order, are: document theme labels on, rgba off, an
                        // empty string for None, no "auto", and reverseOrder as reverseTransform.
                        foreach (var color in colors)
                            list.Add(
                                ColorStringFormatter.ToCssString(
                                    color,
                                    true,
                                    false,
                                    true,
                                    false,
                                    reverseOrder));
                    }

                    return list;
                }
            }

            #endregion Public methods

            #region Private methods

            private static List<ColorEntry> GetValueTuples(
                OOModels.DataLabelBlock colorTheme)
            {
                var colors = new List<ColorEntry>();
                foreach (var fill in colorTheme.ColorSpecs)
                {
                    var c = new ColorEntry();
                    var settings = c.Settings;

                    settings.ColorType = Drawing.SolidColorType.Theme;
                    // LumMod and LumOff hold b divided by 100, while Tint is computed from the raw
                    // b values with ColorEntry.ScaleFactor, so they are on different scales.
                    // Example: a single @as entry with b 75000 gives LumMod 750, LumOff null and
                    // Tint -0.25.
                    settings.LumMod = fill.@as?.FirstOrDefault()?.b / 100.0;
                    settings.LumOff = fill.at?.FirstOrDefault()?.b / 100.0;
                    var lumMod = (double?)fill.@as?.FirstOrDefault()?.b;
                    var lumOff = (double?)fill.at?.FirstOrDefault()?.b;
                    settings.Tint = ColorEntry.CombineLuminance(lumMod, lumOff);
                    // The enum value of bf is cast straight to int and later used as a key into
                    // ThemeColorLabel.Labels.
                    settings.ThemeIndex = (int)fill.bf;

                    colors.Add(c);
                }

                return colors;
            }

            /// <summary>
            /// Writes each RGB entry as "#" followed by two lowercase hex digits per byte, in
            /// stored order. A null entry, or an entry whose bj is null, is skipped, so the result
            /// can be shorter than ColorGroups.
            /// </summary>
            private static IReadOnlyList<string> GetColorsToSerialize(
                OOModels.DataLabelBlock colorTheme)
            {
                var serializedColors = new List<string>();
                foreach (var color in colorTheme.ColorGroups)
                {
                    var c = color?.bj;
                    if (c != null)
                        serializedColors.Add(string.Concat(
                            new[] { "#" }.Concat(c.Select(
                                x => x.ToString("x2")))));
                }

                return serializedColors;
            }

            /// <summary>
            /// Writes one string per pair and color combination, with pairs in the outer loop.
            /// Example: two pairs and three colors give six strings, grouped pair by pair.
            /// previousColors is left unchanged, because each combination works on a fresh copy of
            /// the settings and one pair's tint cannot carry over into the next.
            /// </summary>
            private static void AppendSerializedColors(
                OOModels.DataLabelBlock target,
                bool reverseOrder,
                List<ColorEntry> previousColors,
                List<string> colors)
            {
                foreach (var v in target.LabelPairs)
                    foreach (var c in previousColors)
                    {
                        var p = c.Settings;
                        var c2 = new ColorEntry();
                        var s = c2.Settings;
                        s.ColorType = p.ColorType;
                        s.LumMod = p.LumMod;
                        s.LumOff = p.LumOff;
                        s.Tint = p.Tint;
                        s.ThemeIndex = p.ThemeIndex;

                        // Only Tint may be replaced here; ColorType, LumMod, LumOff and ThemeIndex
                        // stay as copied.
                        ApplyColorToColorMod(s, v);
                        colors.Add(
                            ColorStringFormatter.ToCssString(
                                c2,
                                true,
                                false,
                                true,
                                false,
                                reverseOrder));
                    }
            }

            /// <summary>
            /// Reads the b values of the source's LumMod and LumOff. If neither is present, the
            /// copied tint is kept. Otherwise the tint is recomputed by CombineLuminance; for
            /// example, LumMod 75000 alone gives -0.25.
            /// </summary>
            private static void ApplyColorToColorMod(
                ColorSettings target,
                OOModels.LuminanceModifier source)
            {
                var tint = source.LumMod?.b;
                var shade = source.LumOff?.b;
                if (tint.HasValue || shade.HasValue)
                    target.Tint = ColorEntry.CombineLuminance(
                        tint, shade);
            }

            #endregion Private methods
        }

        #endregion Nested type: ColorNameBuilder

        #region Nested type: ThemeColorLabel

        /// <summary>
        /// Produces theme color labels in the form used by the ColorSchemeKey tables.
        /// </summary>
        private class ThemeColorLabel
        {
            #region Public methods

            /// <summary>
            /// Looks up the label for a theme index and, when a variation is given, appends it as a
            /// whole percentage after a space. Example: index 4 with -0.25 gives "accent 1 -25";
            /// with 0.0 it gives "accent 1 0"; with null it gives the bare "accent 1".
            /// </summary>
            public static string FormatLabel(
                int value,
                double? variation)
            {
                if (!Labels.TryGetValue(value,
                        out string str))
                {
                    // An index outside 0–11 throws here rather than falling back, unlike
                    // GetThemeColor.
                    throw new ArgumentException("No theme color found for index " + value + ".");
                }

                if (variation.HasValue)
                {
                    // The value is truncated toward zero, not rounded: 0.199 becomes 19 and -0.199
                    // becomes -19.
                    var variationRounded = Math.Truncate(
                        variation.Value * 100.0);

                    return str + " " + variationRounded;
                }

                return str;
            }

            #endregion Public methods

            #region Fields

            /// <summary>
            /// FormatLabel is the only reader of this table in the shown code.
            /// </summary>
            public static readonly IReadOnlyDictionary<int, string>
                Labels =
                    new Dictionary<int, string>()
                    {
                        { 0, "background 1" },
                        { 1, "text 1" },
                        { 2, "background 2" },
                        { 3, "text 2" },
                        { 4, "accent 1" },
                        { 5, "accent 2" },
                        { 6, "accent 3" },
                        { 7, "accent 4" },
                        { 8, "accent 5" },
                        { 9, "accent 6" },
                        { 10, "hyperlink" },
                        { 11, "followedhyperlink" },
                    };

            #endregion Fields
        }

        #endregion Nested type: ThemeColorLabel

        #region Nested type: ColorEntry

        /// <summary>
        /// Holds one color during serialization: a Settings object created with the entry and a
        /// Color value used by the rgb path. Its static helpers convert between a signed tint and
        /// the scaled modifier values stored on SchemeColor.
        /// </summary>
        private class ColorEntry
        {
            #region Constants

            /// <summary>
            /// Modifier b values are scaled by this factor, so a fraction of 0.5 is stored as
            /// 50000.
            /// </summary>
            public const double ScaleFactor = 100000;

            #endregion Constants

            #region Public properties

            public ColorValue Color
            {
                get;
                set;
            }

            /// <summary>
            /// Reads through to Settings, so writing Settings.ColorType changes what ToCssString
            /// sees.
            /// </summary>
            public Drawing.SolidColorType ColorType =>
                Settings.ColorType;

            public ColorSettings Settings =>
                settings;

            #endregion Public properties

            #region Public methods

            /// <summary>
            /// Reduces two scaled modifier values to one signed tint. With both present, only
            /// lumOff counts: 50000 and 50000 give 0.5. With only lumMod, the result is its signed
            /// distance from the scale: 75000 gives -0.25. Whenever lumMod is missing the result is
            /// 0.0, even if lumOff is set.
            /// </summary>
            public static double CombineLuminance(
                double? lumMod,
                double? lumOff)
            {
                if (lumMod.HasValue && lumOff.HasValue)
                {
                    return lumOff.Value / ScaleFactor;
                }
                else if (lumMod.HasValue)
                {
                    return ((lumMod.Value - ScaleFactor)
                        / ScaleFactor);
                }
                else
                {
                    return 0.0;
                }
            }

            public static void ApplyTint(
                OOModels.SchemeColor target,
                ThemeColor2 value)
            {
                double formatLevel = value.Tint;

                if (formatLevel > 0)
                {
                    target.@as = new List<OOModels.ColorModifierModel>()
                    {
                        new OOModels.ColorModifierModel()
                        {
                            // Math.Floor is applied after scaling, so any fraction of one unit is
                            // dropped.
                            b = (int)Math.Floor((1.0 - formatLevel) * ScaleFactor),
                        },
                    };
                    target.at = new List<OOModels.ColorModifierModel>()
                    {
                        new OOModels.ColorModifierModel()
                        {
                            b = (int)Math.Floor(formatLevel * ScaleFactor),
                        },
                    };
                }
                else if (formatLevel < 0)
                {
                    target.@as = new List<OOModels.ColorModifierModel>()
                    {
                        new OOModels.ColorModifierModel()
                        {
                            b = (int)Math.Floor((1.0 + formatLevel) * ScaleFactor),
                        },
                    };
                }
            }

            #endregion Public methods

            #region Fields

            /// <summary>
            /// Created once per entry and returned by Settings, so callers fill it in place through
            /// that property.
            /// </summary>
            private readonly ColorSettings settings = new ColorSettings();

            #endregion Fields
        }

        #endregion Nested type: ColorEntry

        #region Nested type: ColorSettings

        /// <summary>
        /// A mutable bag read by ToCssString. The nullable values take part there in lifted
        /// comparisons, where null counts as not equal to 0.0.
        /// </summary>
        private class ColorSettings
        {
            #region Public properties

            public Drawing.SolidColorType ColorType
            {
                set;
                get;
            }

            public double? LumMod
            {
                set;
                get;
            }

            public double? LumOff
            {
                set;
                get;
            }

            public int ThemeIndex
            {
                set;
                get;
            }

            public double? Tint
            {
                set;
                get;
            }

            #endregion Public properties
        }

        #endregion Nested type: ColorSettings

        #region Nested type: ColorStringFormatter

        private class ColorStringFormatter
        {
            #region Public methods

            /// <summary>
            /// Picks the output by type. It returns "auto" only when useAuto is set and the type is
            /// Automatic. A Theme type with useDocumentTheme set gives a theme label. Any other
            /// type except None gives an rgb or rgba string. None gives an empty string when
            /// useEmptyForNone is set; otherwise, and for a null value, the result is
            /// "transparent".
            /// </summary>
            public static string ToCssString(
                ColorEntry value,
                bool useDocumentTheme = true,
                bool useRbgaSyntax = false,
                bool useEmptyForNone = true,
                bool useAuto = false,
                bool reverseTransform = false)
            {
                if (useAuto &&
                    value != null &&
                    value.ColorType == Drawing.SolidColorType.Automatic)
                {
                    return "auto";
                }
                else if (value != null &&
                    value.ColorType != Drawing.SolidColorType.None)
                {
                    if (useDocumentTheme)
                    {
                        var settings = value.Settings;
                        if (settings.ColorType == Drawing.SolidColorType.Theme)
                        {
                            double? tintFactor = null;
                            // In this lifted comparison a null LumMod counts as not equal to 0.0,
                            // so this branch is taken and 1.0 minus null leaves tintFactor null.
                            // The LumOff branch is reached only when LumMod is exactly 0.0.
                            if (settings.LumMod != 0.0)
                            {
                                tintFactor = 1.0 - settings.LumMod;
                            }
                            else if (settings.LumOff != 0.0)
                            {
                                tintFactor = settings.LumOff - 1.0;
                            }

                            var themeIndex = settings.ThemeIndex;
                            double? tintFactor3;
                            // A value derived from the modifiers takes precedence. Otherwise, with
                            // reverseTransform set, a zero Tint is dropped, giving "accent 1"
                            // instead of "accent 1 0". Without reverseTransform the Tint is used
                            // as it is, and a null Tint also yields the bare label.
                            if (tintFactor.HasValue)
                            {
                                tintFactor3 = tintFactor;
                            }
                            else if (reverseTransform && settings.Tint == 0.0)
                            {
                                tintFactor3 = null;
                            }
                            else
                            {
                                tintFactor3 = settings.Tint;
                            }

                            var color2 = ThemeColorLabel.FormatLabel(
                                themeIndex,
                                tintFactor3);

                            return color2;
                        }
                    }

                    // Reached for non-theme types and also when useDocumentTheme is false. The fc,
                    // fd and fe values are written as stored; ff appears only in the rgba form,
                    // divided by 255.0.
                    var rgba = value.Color;
                    if (useRbgaSyntax)
                    {
                        return $"rgba({rgba.fc}" +
                            $",{rgba.fd}" +
                            $",{rgba.fe}" +
                            $",{rgba.ff / 255.0})";
                    }
                    else
                    {
                        return $"rgb({rgba.fc}" +
                            $",{rgba.fd}" +
                            $",{rgba.fe})";
                    }
                }
                else if (
                    (value != null && value.ColorType == Drawing.SolidColorType.None) &&
                    useEmptyForNone)
                {
                    return String.Empty;
                }

                return "transparent";
            }

            #endregion Public methods
        }

        #endregion Nested type: ColorStringFormatter

        #region Nested type: ColorSchemeKey

        /// <summary>
        /// Pairs a variation with an ordered list of color names and compares both by value, so a
        /// key built from incoming filters can match one of the fixed table entries below.
        /// </summary>
        private class ColorSchemeKey
            : IEquatable<ColorSchemeKey>
        {
            public ColorSchemeKey(
                ColorVariation scheme,
                IReadOnlyList<string> names)
            {
                this.scheme = scheme;
                this.names = names;
            }

            public ColorVariation Scheme =>
                scheme;

            public IReadOnlyList<string> Names =>
                names;

            /// <summary>
            /// Needs exactly two items, Index in item 0 and Names in item 1. A null list, any other
            /// count, a missing Index or Names, or no match gives DefaultName. Example: Index 1
            /// with Names ["accent 1"] builds WithinLinear plus that name, matches
            /// MonochromaticPurple and returns "14".
            /// </summary>
            public static string LookupName(
                IReadOnlyList<OOModels.ItemFilter>
                    colorTheme)
            {
                if (colorTheme == null || colorTheme.Count != 2)
                {
                    return DefaultName;
                }

                if (colorTheme[0].Index == null ||
                    colorTheme[1].Names == null)
                {
                    return DefaultName;
                }

                var key = new ColorSchemeKey(
                    new ColorVariation(colorTheme[0].Index.Value),
                    colorTheme[1].Names);
                // A match needs the same variation and the same names in the same order; a
                // reordered list falls back to DefaultName.
                return TypeLookupByName.TryGetValue(key,
                    out var value) ? value : DefaultName;
            }

            /// <inheritdoc />
            public override bool Equals(object obj)
            {
                return Equals(obj as ColorSchemeKey);
            }

            /// <inheritdoc />
            public bool Equals(ColorSchemeKey other)
            {
                if (object.ReferenceEquals(this, other))
                {
                    return true;
                }

                // Scheme is compared through ColorVariation's value equality, and Names through
                // AreEqual.
                return other != null &&
                    EqualityComparer<ColorVariation>.Default.Equals(Scheme, other.Scheme) &&
                    AreEqual(Names, other.Names);
            }

            /// <inheritdoc />
            public override int GetHashCode()
            {
                // Combines the scheme hash with the names hash; unchecked lets the products wrap
                // instead of throwing in a checked build.
                return unchecked((-1283806379 * -1521134295 +
                    EqualityComparer<ColorVariation>
                        .Default.GetHashCode(Scheme)) * -1521134295 +
                        GetHashCodeForVariationNames(Names));
            }

            #region Private methods

            /// <summary>
            /// The same instance, or two nulls, are equal. A null a equals only a null b. Otherwise
            /// the lists must match element by element, in order.
            /// </summary>
            private static bool
                AreEqual(
                    IReadOnlyList<string> a,
                    IReadOnlyList<string> b)
            {
                if (object.ReferenceEquals(a, b))
                {
                    return true;
                }

                return a == null ? b == null : a.SequenceEqual(b);
            }

            /// <summary>
            /// Hashes only the count and the first name, so lists that differ further along share a
            /// hash and are told apart by AreEqual. A null or empty list hashes to 0, and so does a
            /// null first name, through GetValueOrDefault. Example: ["accent 1"] gives 1 plus that
            /// string's hash.
            /// </summary>
            private static int
                GetHashCodeForVariationNames(
                    IReadOnlyList<string> value)
            {
                if (value == null || value.Count == 0)
                {
                    return 0;
                }
                else
                {
                    var count = value.Count;
                    var first = value[0]?.GetHashCode();
                    return (count + first).GetValueOrDefault();
                }
            }

            #endregion Private methods

            #region Fields

            private readonly ColorVariation scheme;

            /// <summary>
            /// The list is stored by reference, so changing it after a key is built changes that
            /// key's equality and hash.
            /// </summary>
            private readonly IReadOnlyList<string> names;

            /// <summary>
            /// Static initializers run in textual order, so every key must be declared above
            /// TypeLookupByName; a key placed below it would still be null when the dictionary is
            /// built. This key cycles through all six accents in nine blocks of six names each, one
            /// block per percentage, for 54 names.
            /// </summary>
            private static readonly ColorSchemeKey Full = new ColorSchemeKey(
                ColorVariation.Cycle,
                new[]
                {
                    "accent 1 0", "accent 2 0", "accent 3 0",
                    "accent 4 0", "accent 5 0", "accent 6 0",
                    "accent 1 -40", "accent 2 -40", "accent 3 -40",
                    "accent 4 -40", "accent 5 -40", "accent 6 -40",
                    "accent 1 20", "accent 2 20", "accent 3 20",
                    "accent 4 20", "accent 5 20", "accent 6 20",
                    "accent 1 -19", "accent 2 -19", "accent 3 -19",
                    "accent 4 -19", "accent 5 -19", "accent 6 -19",
                    "accent 1 40", "accent 2 40", "accent 3 40",
                    "accent 4 40", "accent 5 40", "accent 6 40",
                    "accent 1 -50", "accent 2 -50", "accent 3 -50",
                    "accent 4 -50", "accent 5 -50", "accent 6 -50",
                    "accent 1 30", "accent 2 30", "accent 3 30",
                    "accent 4 30", "accent 5 30", "accent 6 30",
                    "accent 1 -30", "accent 2 -30", "accent 3 -30",
                    "accent 4 -30", "accent 5 -30", "accent 6 -30",
                    "accent 1 50", "accent 2 50", "accent 3 50",
                    "accent 4 50", "accent 5 50", "accent 6 50"
                });

            /// <summary>
            /// Uses only accents 1, 3 and 5, with the same nine percentages in the same order as
            /// Full: 27 names.
            /// </summary>
            private static readonly ColorSchemeKey Full2Hue = new ColorSchemeKey(
                ColorVariation.Cycle,
                new[]
                {
                    "accent 1 0", "accent 3 0", "accent 5 0",
                    "accent 1 -40", "accent 3 -40", "accent 5 -40",
                    "accent 1 20", "accent 3 20", "accent 5 20",
                    "accent 1 -19", "accent 3 -19", "accent 5 -19",
                    "accent 1 40", "accent 3 40", "accent 5 40",
                    "accent 1 -50", "accent 3 -50", "accent 5 -50",
                    "accent 1 30", "accent 3 30", "accent 5 30",
                    "accent 1 -30", "accent 3 -30", "accent 5 -30",
                    "accent 1 50", "accent 3 50", "accent 5 50"
                });

            /// <summary>
            /// Uses the same layout as Full2Hue but with accents 2, 4 and 6.
            /// </summary>
            private static readonly ColorSchemeKey Full2HueReversed = new ColorSchemeKey(
                ColorVariation.Cycle,
                new[]
                {
                    "accent 2 0", "accent 4 0", "accent 6 0",
                    "accent 2 -40", "accent 4 -40", "accent 6 -40",
                    "accent 2 20", "accent 4 20", "accent 6 20",
                    "accent 2 -19", "accent 4 -19", "accent 6 -19",
                    "accent 2 40", "accent 4 40", "accent 6 40",
                    "accent 2 -50", "accent 4 -50", "accent 6 -50",
                    "accent 2 30", "accent 4 30", "accent 6 30",
                    "accent 2 -30", "accent 4 -30", "accent 6 -30",
                    "accent 2 50", "accent 4 50", "accent 6 50"
                });

            /// <summary>
            /// Uses the same layout again with accents 6, 5 and 4, highest first.
            /// </summary>
            private static readonly ColorSchemeKey ColorfulMinimal = new ColorSchemeKey(
                ColorVariation.Cycle,
                new[]
                {
                    "accent 6 0", "accent 5 0", "accent 4 0",
                    "accent 6 -40", "accent 5 -40", "accent 4 -40",
                    "accent 6 20", "accent 5 20", "accent 4 20",
                    "accent 6 -19", "accent 5 -19", "accent 4 -19",
                    "accent 6 40", "accent 5 40", "accent 4 40",
                    "accent 6 -50", "accent 5 -50", "accent 4 -50",
                    "accent 6 30", "accent 5 30", "accent 4 30",
                    "accent 6 -30", "accent 5 -30", "accent 4 -30",
                    "accent 6 50", "accent 5 50", "accent 4 50"
                });

            /// <summary>
            /// Each single-name key uses WithinLinear and a bare label with no percentage, one key
            /// per accent.
            /// </summary>
            private static readonly ColorSchemeKey MonochromaticPurple = new ColorSchemeKey(
                ColorVariation.WithinLinear,
                new[] { "accent 1" });

            private static readonly ColorSchemeKey MonochromaticOrange = new ColorSchemeKey(
                ColorVariation.WithinLinear,
                new[] { "accent 2" });

            private static readonly ColorSchemeKey MonochromaticTeal = new ColorSchemeKey(
                ColorVariation.WithinLinear,
                new[] { "accent 3" });

            private static readonly ColorSchemeKey MonochromaticRed = new ColorSchemeKey(
                ColorVariation.WithinLinear,
                new[] { "accent 4" });

            private static readonly ColorSchemeKey MonochromaticGray = new ColorSchemeKey(
                ColorVariation.WithinLinear,
                new[] { "accent 5" });

            private static readonly ColorSchemeKey MonochromaticPink = new ColorSchemeKey(
                ColorVariation.WithinLinear,
                new[] { "accent 6" });

            /// <summary>
            /// Seven shades of text 1 under Cycle, in a fixed order that must match exactly.
            /// </summary>
            private static readonly ColorSchemeKey MonochromaticMinimal = new ColorSchemeKey(
                ColorVariation.Cycle,
                new[]
                {
                    "text 1 11", "text 1 44", "text 1 25",
                    "text 1 1", "text 1 70", "text 1 40",
                    "text 1 19"
                });

            /// <summary>
            /// These keys use the same single accent names as the Monochromatic keys, but
            /// WithinLinearReversed keeps them distinct.
            /// </summary>
            private static readonly ColorSchemeKey ColorfulLight1 = new ColorSchemeKey(
                ColorVariation.WithinLinearReversed,
                new[] { "accent 1" });

            private static readonly ColorSchemeKey ColorfulLight2 = new ColorSchemeKey(
                ColorVariation.WithinLinearReversed,
                new[] { "accent 2" });

            private static readonly ColorSchemeKey ColorfulLight3 = new ColorSchemeKey(
                ColorVariation.WithinLinearReversed,
                new[] { "accent 3" });

            private static readonly ColorSchemeKey ColorfulLight4 = new ColorSchemeKey(
                ColorVariation.WithinLinearReversed,
                new[] { "accent 4" });

            private static readonly ColorSchemeKey ColorfulLight5 = new ColorSchemeKey(
                ColorVariation.WithinLinearReversed,
                new[] { "accent 5" });

            private static readonly ColorSchemeKey ColorfulLight6 = new ColorSchemeKey(
                ColorVariation.WithinLinearReversed,
                new[] { "accent 6" });

            /// <summary>
            /// A quick lookup for the type of some variations,
            /// given the color modifications used to produce it.
            /// </summary>
            private static readonly
                IReadOnlyDictionary<ColorSchemeKey, string> TypeLookupByName =
                    new Dictionary<ColorSchemeKey, string>()
                    {
                        { Full, "10" },
                        { Full2Hue, "11" },
                        { Full2HueReversed, "12" },
                        { ColorfulMinimal, "13" },
                        { MonochromaticPurple, "14" },
                        { MonochromaticOrange, "15" },
                        { MonochromaticTeal, "16" },
                        { MonochromaticRed, "17" },
                        { MonochromaticGray, "18" },
                        { MonochromaticPink, "19" },
                        { MonochromaticMinimal, "20" },
                        { ColorfulLight1, "21" },
                        { ColorfulLight2, "22" },
                        { ColorfulLight3, "23" },
                        { ColorfulLight4, "24" },
                        { ColorfulLight5, "25" },
                        { ColorfulLight6, "26" },
                    };

            /// <summary>
            /// Returned for every list that matches no key; it is also the value stored for Full.
            /// </summary>
            private static readonly string DefaultName = "10";

            #endregion Fields
        }

        #endregion Nested type: ColorSchemeKey
    }
}
