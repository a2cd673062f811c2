/*
 * Models spreadsheet colors as a small value type that records which of its parts (kind, value,
 * tint) are set, and parses text such as "rgb(…)", "rgba(…)", "#336699", color names and theme
 * references like "accent 1 -25" into it. ThemeColor2 also offers set-style merging and
 * subtraction over those part flags, which callers drive through Add, Contains and Remove.
 * ConditionalFormat bundles a cell format with an optional data bar, icon set and hide-text
 * setting, and keeps a Changes mask in step through UpdateFlags. IconSetCatalog names icon sets
 * and serves preset icon rows assembled from the IconSetItems entries. BorderLine ranks border
 * lines by style and then by color brightness, and maps each style to a BorderLineDefinition that
 * BorderLinePresets builds lazily once per thread.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    internal partial struct ThemeColor2 : IRangeSet<ThemeColor2>, IEquatable<ThemeColor2>
    {
        /// <summary>
        /// Kind decides how Value is read: Parse stores the integer produced by ColorValue or
        /// ParseHexArgb for ColorKind.RGB, and the index returned by ParseThemeTint for
        /// ColorKind.Theme.
        /// </summary>
        public ColorKind Kind;
        public int Value;
        /// <summary>
        /// Tint is a fraction, not a percentage: ParseThemeTint divides the text value by 100, so
        /// "accent 1 -25" yields -0.25.
        /// </summary>
        public double Tint;
        /// <summary>
        /// Marks which of ColorType, Value and Tint are meaningful; Add, Contains and Remove work
        /// on these bits, and strict equality compares them too.
        /// </summary>
        public ColorComponents Flags;

        /// <summary>
        /// Always eight uppercase hex digits of the 32-bit pattern, so 255 gives "000000FF" and -1
        /// gives "FFFFFFFF".
        /// </summary>
        public static string FormatHex(int a)
        {
            return a.ToString("X8");
        }

        /// <summary>
        /// Inverse of FormatHex: the text is read as an unsigned 32-bit number and reinterpreted as
        /// int, so "FFFFFFFF" becomes -1; text that is not hex, or exceeds 32 bits, makes Convert
        /// throw instead of returning a default.
        /// </summary>
        public static int ParseHex(string a)
        {
            return (int)Convert.ToUInt32(a, 16);
        }

        /// <summary>
        /// The usual 17/31 combination over Kind, Value and Tint; Flags is left out of the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 17;
            result = 31 * result + (byte) Kind;
            result = 31 * result + Value;
            result = 31 * result + Tint.GetHashCode();
            return result;
        }

        public override bool Equals(object a)
        {
            // Only another ThemeColor2 can be equal; the boxed value is unboxed and compared with
            // the strict overload, so Flags must match as well.
            if (a is ThemeColor2 color)
            {
                return Equals(color);
            }
            return false;
        }

        /// <summary>
        /// Strict equality: the part mask must match too, so an RGB color with only ColorType set
        /// differs from the same color with ColorType and Value set.
        /// </summary>
        public bool Equals(ThemeColor2 a)
        {
            return IsSameAs(a, true);
        }

        /// <summary>
        /// b decides whether the Flags masks must also agree; with b false only Kind, Value and
        /// Tint are compared, even when some of them are not marked as set.
        /// </summary>
        public bool IsSameAs(ThemeColor2 a, bool b)
        {
            if (b && a.Flags != Flags) return false;
            return Kind == a.Kind && Value == a.Value && Tint == a.Tint;
        }

        /// <summary>
        /// ThemeColor2 is a struct, so returning this hands back an independent copy of all four
        /// fields.
        /// </summary>
        public ThemeColor2 Copy()
        {
            return this;
        }

        /// <summary>
        /// An incoming value with no parts set is ignored. With b true the incoming parts are
        /// overlaid onto this value; with b false this value is only filled when it has no kind
        /// yet.
        /// </summary>
        public void Add(ThemeColor2 a, bool b = true)
        {
            if (a.Flags == ColorComponents.None) return;
            if (b) ApplyOverride(a);
            else ApplyIfUnset(a);
        }

        private void ApplyOverride(ThemeColor2 a)
        {
            // When the incoming value switches the kind, Value and Tint are zeroed first so a
            // theme index or tint left from the old kind is not read under the new one; a Theme
            // color with Value 4 and Tint 0.25 that receives an RGB value carrying only ColorType
            // ends as RGB with Value 0 and Tint 0.
            if ((a.Flags & ColorComponents.ColorType) == ColorComponents.ColorType && Kind != a.Kind)
            {
                Kind = a.Kind;
                Value = 0;
                Tint = 0;
            }
            if ((a.Flags & ColorComponents.Value) == ColorComponents.Value) Value = a.Value;
            if ((a.Flags & ColorComponents.Tint) == ColorComponents.Tint) Tint = a.Tint;
            // Bits are only added to the mask here, so a part marked earlier stays marked even
            // when the incoming value did not carry it.
            Flags |= a.Flags;
        }

        /// <summary>
        /// All or nothing: the whole incoming value, its flags included, replaces this one only
        /// when this lacks a kind and the incoming value has one; otherwise nothing changes, even
        /// for parts this value lacks.
        /// </summary>
        private void ApplyIfUnset(ThemeColor2 a)
        {
            if ((Flags & ColorComponents.ColorType) != ColorComponents.ColorType && (a.Flags & ColorComponents.ColorType) == ColorComponents.ColorType) this = a;
        }

        /// <summary>
        /// Runs the matching mode of RemoveComponents, which strips the Value and Tint bits the
        /// argument matches and reports whether any bit changed; this value's mask is updated as
        /// well as reported on.
        /// </summary>
        public bool Contains(ThemeColor2 a)
        {
            return RemoveComponents(a, false);
        }

        /// <summary>
        /// Runs the removing mode of RemoveComponents: any set part of this value that the argument
        /// does not match empties the whole mask, and the result tells whether that happened.
        /// </summary>
        public bool Remove(ThemeColor2 a)
        {
            return RemoveComponents(a, true);
        }

        /// <summary>
        /// Returns false without changing anything when this value has no kind bit. flag2 records a
        /// kind mismatch, meaning the argument has no kind or a different one. Worked case: this is
        /// Theme/4/0.25 with all three parts and the argument is Theme/4 with ColorType and Value.
        /// Matching mode strips Value, leaves ColorType|Tint and returns true; removing mode
        /// accepts the equal Value but finds the argument lacks Tint, so Flags becomes None and it
        /// returns true.
        /// </summary>
        private bool RemoveComponents(ThemeColor2 a, bool b)
        {
            bool flag = true;
            var num = false;
            if ((Flags & ColorComponents.ColorType) == ColorComponents.ColorType)
            {
                var flag2 = (a.Flags & ColorComponents.ColorType) != ColorComponents.ColorType || !(Kind == a.Kind);
                if (b)
                {
                    // A kind mismatch empties this value completely rather than removing single
                    // parts.
                    if (flag2)
                    {
                        Flags = ColorComponents.None;
                        num |= flag;
                    }
                    else
                    {
                        // A set Value survives only when the argument sets the same Value;
                        // anything else empties the mask, and the Tint test below then finds no
                        // bits and does nothing.
                        if ((Flags & ColorComponents.Value) == ColorComponents.Value && ((a.Flags & ColorComponents.Value) != ColorComponents.Value || !(Value == a.Value)))
                        {
                            Flags = ColorComponents.None;
                            num |= flag;
                        }
                        if ((Flags & ColorComponents.Tint) == ColorComponents.Tint && ((a.Flags & ColorComponents.Tint) != ColorComponents.Tint || !(Tint == a.Tint)))
                        {
                            Flags = ColorComponents.None;
                            num |= flag;
                        }
                    }
                }
                else if (!flag2)
                {
                    // Matching mode: only parts set on both sides with equal values are stripped;
                    // parts the argument lacks or sets differently stay.
                    if ((Flags & ColorComponents.Value) == ColorComponents.Value && (a.Flags & ColorComponents.Value) == ColorComponents.Value && Value == a.Value)
                    {
                        Flags &= ~ColorComponents.Value;
                        num |= flag;
                    }
                    if ((Flags & ColorComponents.Tint) == ColorComponents.Tint && (a.Flags & ColorComponents.Tint) == ColorComponents.Tint && Tint == a.Tint)
                    {
                        Flags &= ~ColorComponents.Tint;
                        num |= flag;
                    }
                    // If only the kind bit is left, the value carries no data and is emptied too;
                    // an RGB color with ColorType and Value whose Value matched therefore ends
                    // with Flags None.
                    if (Flags == ColorComponents.ColorType)
                    {
                        Flags = ColorComponents.None;
                        num |= flag;
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Collapses the mask to one of two states, decided by Kind alone: nothing set for
        /// ColorKind.None and ColorComponents.All otherwise, whatever the individual bits were
        /// before.
        /// </summary>
        public void Compact()
        {
            if (Kind == ColorKind.None)
            {
                Flags = ColorComponents.None;
                return;
            }
            Flags = ColorComponents.All;
        }

        public void Trim()
        {
        }

        public void Clear()
        {
            Flags = ColorComponents.None;
        }

        public void Normalize()
        {
            Flags = ColorComponents.All;
        }

        /// <summary>
        /// True only when Flags equals ColorComponents.All, the state Normalize sets and Compact
        /// sets for any kind other than None; after Clear the mask is None and this returns false.
        /// </summary>
        public bool IsEmpty()
        {
            return Flags == ColorComponents.All;
        }

        /// <summary>
        /// Chooses a branch from the start of the text: "rgb" (matched case-sensitively) goes to
        /// the component parser, "#" goes to ParseHexArgb, and anything else is tried as a color
        /// name and finally as a theme reference. Null or empty text yields the default struct
        /// instead of throwing. Every non-empty branch marks ColorType and Value, and the theme
        /// branch may add Tint.
        /// </summary>
        public static ThemeColor2 Parse(string a)
        {
            ThemeColor2 result;
            if (string.IsNullOrEmpty(a)) result = default(ThemeColor2);
            else
            {
                if (a.StartsWith("rgb", StringComparison.Ordinal))
                {
                    // "rgba" is stripped before "rgb" so no stray "a" is left, and the parentheses
                    // go too; "rgba(10, 20, 30, 0.5)" becomes "10, 20, 30, 0.5".
                    var text = a.Trim().Replace("rgba", "").Replace("rgb", "").Replace("(", "").Replace(")", "");
                    // Space-separated forms have no commas, so runs of whitespace become commas:
                    // "rgb(255 0 0)" turns into "255,0,0".
                    if (!text.Contains(","))
                    {
                        try
                        {
                            text = Regex.Replace(text, "\\s+", ",");
                        }
                        catch (Exception)
                        {
                        }
                    }
                    var array = text.Split(',');
                    // Only three or four parts are accepted; any other count is logged and raised
                    // as ArgumentException carrying the original text.
                    if (array.Length != 3 && array.Length != 4)
                    {
                        var ext = LocalizedMessages.ExceptionJsonInvalidColorString + a;
                        Logger.LogError(ext);
                        throw new ArgumentException(ext);
                    }
                    result = default(ThemeColor2);
                    result.Kind = ColorKind.RGB;
                    // The integers go through Convert.ToInt32 with the current culture, so a part
                    // that is not an integer throws FormatException from Convert rather than the
                    // ArgumentException above.
                    if (array.Length == 3)
                    {
                        result.Value = ColorValue.f(Convert.ToInt32(array[0]), Convert.ToInt32(array[1]), Convert.ToInt32(array[2])).fl;
                    }
                    else
                    {
                        // The fourth part is read with the invariant culture, capped at 1, scaled
                        // by 255 and rounded with Math.Round's default to-even rule before being
                        // passed first to ColorValue.d: 0.5 gives 127.5, which rounds to 128, and
                        // 2 is capped to 1, giving 255.
                        result.Value = ColorValue.d((int)Math.Round(Math.Min(Convert.ToDouble(array[3], CultureInfo.InvariantCulture), 1) * 255), Convert.ToInt32(array[0]), Convert.ToInt32(array[1]), Convert.ToInt32(array[2])).fl;
                    }
                    result.Flags |= ColorComponents.ColorType | ColorComponents.Value;
                }
                else if (a.StartsWith("#", StringComparison.Ordinal))
                {
                    // Short and long hex forms such as "#abc" or "#336699" are expanded and
                    // converted by ParseHexArgb, whose ArgumentException propagates unchanged.
                    result = default(ThemeColor2);
                    result.Value = ParseHexArgb(a);
                    result.Kind = ColorKind.RGB;
                    result.Flags |= ColorComponents.ColorType | ColorComponents.Value;
                }
                else
                {
                    result = default(ThemeColor2);
                    // Names are compared case-insensitively against every NamedColor member, so
                    // any casing of a member name resolves to that member.
                    if (Enum.GetNames(typeof (NamedColor)).Any(name => name.Equals(a, StringComparison.OrdinalIgnoreCase)))
                    {
                        result.Kind = ColorKind.RGB;
                        // Enum.Parse is called with ignoreCase true, so upper-casing the first
                        // letter does not change which member is found.
                        var named = new ColorValue((NamedColor) Enum.Parse(typeof (NamedColor), a[0].ToString().ToUpperInvariant() + a.Substring(1), true));
                        result.Value = named.fl;
                    }
                    else if (a.Equals("lightgrey", StringComparison.OrdinalIgnoreCase))
                    {
                        // These spellings are mapped by hand to the LightGray and Gray members
                        // when the NamedColor check above did not match them.
                        result.Kind = ColorKind.RGB;
                        var lightGray = new ColorValue(NamedColor.LightGray);
                        result.Value = lightGray.fl;
                    }
                    else if (a.Equals("grey", StringComparison.OrdinalIgnoreCase))
                    {
                        result.Kind = ColorKind.RGB;
                        var gray = new ColorValue(NamedColor.Gray);
                        result.Value = gray.fl;
                    }
                    else
                    {
                        // Any other text is treated as a theme reference; unrecognised words still
                        // produce a Theme color, because ParseThemeTint then returns index -1 with
                        // tint 0, which is stored as Value -1.
                        result.Kind = ColorKind.Theme;
                        var tuple = ParseThemeTint(a);
                        // A null result, produced for text that starts with a space, leaves Value
                        // 0 and sets no Tint bit; any non-null result sets the Tint bit, even when
                        // the tint is 0.
                        if (tuple != null)
                        {
                            result.Value = tuple.Item1;
                            result.Tint = tuple.Item2;
                            result.Flags |= ColorComponents.Tint;
                        }
                    }
                    result.Flags |= ColorComponents.ColorType | ColorComponents.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Expects "#" followed by hex digits; three- and four-digit forms double each digit, so
        /// "#abc" becomes "aabbcc" and "#abcd" becomes "aabbccdd". Text without "#", or digits that
        /// fail to parse, are logged and raised as ArgumentException.
        /// </summary>
        public static int ParseHexArgb(string a)
        {
            if (a.StartsWith("#", StringComparison.Ordinal))
            {
                var text = a.Substring(1);
                if (text.Length == 3)
                {
                    var stringBuilder = new StringBuilder();
                    stringBuilder.Append(text[0]);
                    stringBuilder.Append(text[0]);
                    stringBuilder.Append(text[1]);
                    stringBuilder.Append(text[1]);
                    stringBuilder.Append(text[2]);
                    stringBuilder.Append(text[2]);
                    text = stringBuilder.ToString();
                }
                if (text.Length == 4)
                {
                    var stringBuilder2 = new StringBuilder();
                    stringBuilder2.Append(text[0]);
                    stringBuilder2.Append(text[0]);
                    stringBuilder2.Append(text[1]);
                    stringBuilder2.Append(text[1]);
                    stringBuilder2.Append(text[2]);
                    stringBuilder2.Append(text[2]);
                    stringBuilder2.Append(text[3]);
                    stringBuilder2.Append(text[3]);
                    text = stringBuilder2.ToString();
                }
                // With eight or more digits the pair in positions seven and eight is moved to the
                // front and anything past the eighth digit is dropped, so "11223344" is parsed as
                // 0x44112233.
                if (text.Length >= 8)
                {
                    text = text.Substring(6, 2) + text.Substring(0, 6);
                    if (uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var num))
                    {
                        return (int) num;
                    }
                }
                // Shorter text, including six- and five-digit forms, is parsed as it stands and
                // the top eight bits are forced on by OR-ing with -16777216 (0xFF000000):
                // "#336699" gives 0xFF336699 and "#12345" gives 0xFF012345. Eight-digit text that
                // failed above fails again here and falls through to the exception.
                if (uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var num2))
                {
                    return (int) num2 | -16777216;
                }
            }
            var ext = LocalizedMessages.ExceptionInvalidArgument + a;
            Logger.LogError(ext);
            throw new ArgumentException(ext);
        }

        /// <summary>
        /// Runs the full Parse and passes only its Value to ColorValue.c, dropping Kind, Tint and
        /// the part mask; for empty text that Value is 0, and for a theme reference it is the theme
        /// index.
        /// </summary>
        public static ColorValue ParseColor(string a)
        {
            return ColorValue.c(Parse(a).Value);
        }

        /// <summary>
        /// Maps theme wording to an index from 0 to 11 plus an optional tint. "background 1" gives
        /// 0 and any other background number 2; "text 1" gives 1 and otherwise 3; "accent N" gives
        /// N+3, so "accent 1" is 4; the single words "hyperlink" and "followedhyperlink" give 10
        /// and 11. Unknown text returns (-1, 0), and a second token that is not an integer makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static Tuple<int, double> ParseThemeTint(string a)
        {
            var item = -1;
            double item2 = 0;
            // Splitting on single spaces means a doubled space creates an empty token: a leading
            // space empties the first token, which returns null below, and an empty number token
            // makes Convert.ToInt32 throw.
            var array = a.Split(' ');
            if (array.Length != 0)
            {
                var num = array.Length;
                // With two or more tokens the first names the theme group and the second gives its
                // number; a lone token can only match one of the hyperlink words.
                if (num > 1)
                {
                    if (string.IsNullOrEmpty(array[0])) return null;
                    
                    var text = array[0].ToLowerInvariant();
                    if (text == "background")
                    {
                        item = Convert.ToInt32(array[1]) == 1 ? 0 : 2;
                    }
                    else if (text == "text")
                    {
                        item = Convert.ToInt32(array[1]) == 1 ? 1 : 3;
                    }
                    else if (text == "accent")
                    {
                        // No bound is applied to N here: "accent 9" yields 12, which the range
                        // check below excludes from tint parsing, but 12 is still returned.
                        item = Convert.ToInt32(array[1]) + 3;
                    }
                }
                else
                {
                    var text2 = array[0].ToLowerInvariant();
                    if (text2 == "hyperlink")
                    {
                        item = 10;
                    }
                    else if (text2 == "followedhyperlink")
                    {
                        item = 11;
                    }
                }
                // The third token is read as a tint only for indexes 0 to 11; "accent 1 -25" gives
                // (4, -0.25), while "accent 1" keeps tint 0.
                if (item >= 0 && item <= 11 && num > 2)
                {
                    item2 = Convert.ToDouble(array[2], FormatContext.e) / 100.0;
                }
            }
            return new Tuple<int, double>(item, item2);
        }

        /// <summary>
        /// Shared by Parse and ParseHexArgb to log the message before each ArgumentException they
        /// raise.
        /// </summary>
        private static readonly ILogger Logger = AppLogger.CreateLogger<ThemeColor2>();
    }

    internal partial class ConditionalFormat : IEquatable<ConditionalFormat>, ICopyable<ConditionalFormat>
    {
        /// <summary>
        /// Bundles a cell format with an optional data bar, icon set and hide-text setting, with
        /// Changes holding a ConditionalFormatKinds bit for each of these that is present. A new
        /// instance starts with a freshly constructed CellFormat4 and no Changes bits.
        /// </summary>
        public ConditionalFormat()
        {
            Format = new CellFormat4();
        }

        /// <summary>
        /// Stores a.Clone() rather than a itself and then derives Changes; with no data bar, icon
        /// set or hide-text yet, only the Style bit can result.
        /// </summary>
        public ConditionalFormat(CellFormat4 a)
        {
            Format = a.Clone();
            UpdateFlags();
        }

        /// <summary>
        /// Trim and the solid-pattern adjustment run before the tests so the Style bit reflects the
        /// tidied format. Bits are only OR-ed into Changes and never cleared here, so a part that
        /// is removed after an earlier call keeps its bit.
        /// </summary>
        public void UpdateFlags()
        {
            Format.Trim();
            EnsureSolidPattern(Format);
            if (Format.appliedFlags != 0)
            {
                Changes |= ConditionalFormatKinds.Style;
            }
            if (DataBar != null)
            {
                Changes |= ConditionalFormatKinds.DataBar;
            }
            if (IconSet != null)
            {
                Changes |= ConditionalFormatKinds.IconSet;
            }
            if (HideText != null)
            {
                Changes |= ConditionalFormatKinds.HideText;
            }
        }

        private static void EnsureSolidPattern(CellFormat4 a)
        {
            // A fill applied with a color but no explicit pattern would otherwise stay at
            // PatternType2.None; it is upgraded to Solid and its PatterType bit is set, so later
            // calls skip it. Fills whose pattern was set explicitly, even to None, are left alone.
            if (a != null && (a.appliedFlags & StyleParts.Fill) == StyleParts.Fill && a.Fill is PatternFill patternFill && (patternFill.nci & FillParts.PatterType) != FillParts.PatterType && patternFill.ncj == PatternType2.None && patternFill.ncl.Kind != ColorKind.None)
            {
                patternFill.ncj = PatternType2.Solid;
                patternFill.nci |= FillParts.PatterType;
            }
        }

        /// <summary>
        /// Combines another rule into this one without overriding what this one already has. A null
        /// argument is ignored; the argument's flags are refreshed first, which trims its format,
        /// so merging changes a as well as this.
        /// </summary>
        public void Merge(ConditionalFormat a)
        {
            if (a == null) return;
            a.UpdateFlags();
            if (a.Format.appliedFlags != 0) Format.Add(a.Format, false);
            // Data bar, icon set and hide-text are taken from a only when this lacks them; the
            // DataBarRule instance is shared by reference, not cloned, so later edits to it show
            // in both rules.
            if (DataBar == null && a.DataBar != null) DataBar = a.DataBar;
            if (IconSet == null && a.IconSet != null) IconSet = a.IconSet;
            if (HideText == null && a.HideText != null) HideText = a.HideText;
            // Recomputes Changes after the merge so parts just gained from a get their bits.
            this.UpdateFlags();
        }

        /// <summary>
        /// Changes is not compared, so two rules with the same parts but different Changes bits are
        /// equal; the optional parts go through object.Equals, which treats two nulls as equal and
        /// compares DataBarRule by reference because that class does not override Equals.
        /// </summary>
        public bool Equals(ConditionalFormat a)
        {
            return a != null && Format.Equals(a.Format) && Equals(DataBar, a.DataBar) && Equals(IconSet, a.IconSet) && Equals(HideText, a.HideText);
        }

        /// <summary>
        /// DataBar becomes a fresh DataBarRule and Format is whatever CellFormat4.Clone returns;
        /// IconSet and HideText are assigned directly, and Changes is carried over without being
        /// recomputed.
        /// </summary>
        public ConditionalFormat Clone()
        {
            var copy = new ConditionalFormat();
            if (Format != null) copy.Format = Format.Clone();
            if (DataBar != null) copy.DataBar = DataBar.Clone();
            copy.IconSet = IconSet;
            copy.HideText = HideText;
            copy.Changes = Changes;
            return copy;
        }

        public CellFormat4 Format;

        public DataBarRule DataBar;

        public IconSetSpec? IconSet;

        public bool? HideText;

        /// <summary>
        /// Bit mask of ConditionalFormatKinds built by UpdateFlags and carried over by Clone.
        /// </summary>
        internal ConditionalFormatKinds Changes;
    }

    /// <summary>
    /// Lookup helpers for icon sets: a fixed name for each IconSetType2 value, the row of
    /// IconSetSpec entries it uses, and parsing of names back to the enum.
    /// </summary>
    internal static class IconSetCatalog
    {
        /// <summary>
        /// CustomSet maps to "Custom"; every other listed member maps to its own name without the
        /// "Icon" prefix, which is the prefix ParseIconSet puts back.
        /// </summary>
        public static string ToName(this IconSetType2 a)
        {
            switch (a)
            {
                case IconSetType2.CustomSet:
                    return "Custom";
                case IconSetType2.Icon3Arrows:
                    return "3Arrows";
                case IconSetType2.Icon3ArrowsGray:
                    return "3ArrowsGray";
                case IconSetType2.Icon3Flags:
                    return "3Flags";
                case IconSetType2.Icon3TrafficLights1:
                    return "3TrafficLights1";
                case IconSetType2.Icon3TrafficLights2:
                    return "3TrafficLights2";
                case IconSetType2.Icon3Signs:
                    return "3Signs";
                case IconSetType2.Icon3Symbols:
                    return "3Symbols";
                case IconSetType2.Icon3Symbols2:
                    return "3Symbols2";
                case IconSetType2.Icon4Arrows:
                    return "4Arrows";
                case IconSetType2.Icon4ArrowsGray:
                    return "4ArrowsGray";
                case IconSetType2.Icon4RedToBlack:
                    return "4RedToBlack";
                case IconSetType2.Icon4Rating:
                    return "4Rating";
                case IconSetType2.Icon4TrafficLights:
                    return "4TrafficLights";
                case IconSetType2.Icon5Arrows:
                    return "5Arrows";
                case IconSetType2.Icon5ArrowsGray:
                    return "5ArrowsGray";
                case IconSetType2.Icon5Rating:
                    return "5Rating";
                case IconSetType2.Icon5Quarters:
                    return "5Quarters";
                case IconSetType2.Icon3Stars:
                    return "3Stars";
                case IconSetType2.Icon3Triangles:
                    return "3Triangles";
                case IconSetType2.Icon5Boxes:
                    return "5Boxes";
                case IconSetType2.IconNoIcons:
                    return "NoIcons";
                default:
                    // Any other value, such as one cast from an unlisted integer, throws
                    // ArgumentOutOfRangeException with the parameter name "iconSet".
                    throw new ArgumentOutOfRangeException("iconSet", LocalizedMessages.ExceptionOutOfRange + a.ToString());
            }
        }

        /// <summary>
        /// An enum value with integer n selects row n-1 of the preset table, and any value at or
        /// below zero selects row 0; an index past the last row returns an empty array instead of
        /// throwing. With 20 rows, integer 1 selects the three 3Arrows entries and integer 20 the
        /// five 5Boxes entries.
        /// </summary>
        public static IconSetSpec[] GetItems(this IconSetType2 a)
        {
            var num = 0;
            if (a > 0)
            {
                num = (int)a - 1;
            }
            if (num >= 0 && num < iconSets.Length)
            {
                return iconSets[num];
            }
            return Array.Empty<IconSetSpec>();
        }

        /// <summary>
        /// True for Icon3Stars and the three enum values that follow it numerically, judged by
        /// integer offset rather than by name.
        /// </summary>
        public static bool IsStarOrBoxBased(this IconSetType2 a)
        {
            var offset = a - IconSetType2.Icon3Stars;
            return offset >= 0 && offset <= 3;
        }

        /// <summary>
        /// Adds the "icon" prefix so "3Arrows" finds Icon3Arrows; matching ignores case, and a name
        /// with no member makes Enum.Parse throw ArgumentException.
        /// </summary>
        public static IconSetType2 ParseIconSet(string a)
        {
            a = "icon" + a;
            return (IconSetType2) Enum.Parse(typeof (IconSetType2), a, true);
        }

        /// <summary>
        /// Returns the table itself rather than a copy, so callers see the same row arrays GetItems
        /// hands out.
        /// </summary>
        public static IconSetSpec[][] Presets
        {
            get
            {
                return iconSets;
            }
        }

        static IconSetCatalog()
        {
            // Row order defines the mapping GetItems uses, and each row's length equals the count
            // in its set's name. Rows reuse entries from other sets: the 4Arrows row starts and
            // ends with 3Arrows entries, the 3Signs row ends with a 3TrafficLights1 entry,
            // 4TrafficLights continues with the three 3TrafficLights1 entries, and 5Quarters ends
            // with the first 4RedToBlack entry.
            iconSets = new IconSetSpec[][]
            {
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Arrows0,
                    IconSetItems.Icon3Arrows1,
                    IconSetItems.Icon3Arrows2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3ArrowsGray0,
                    IconSetItems.Icon3ArrowsGray1,
                    IconSetItems.Icon3ArrowsGray2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Flags0,
                    IconSetItems.Icon3Flags1,
                    IconSetItems.Icon3Flags2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3TrafficLights10,
                    IconSetItems.Icon3TrafficLights11,
                    IconSetItems.Icon3TrafficLights12
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3TrafficLights20,
                    IconSetItems.Icon3TrafficLights21,
                    IconSetItems.Icon3TrafficLights22
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Signs0,
                    IconSetItems.Icon3Signs1,
                    IconSetItems.Icon3TrafficLights12
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Symbols0,
                    IconSetItems.Icon3Symbols1,
                    IconSetItems.Icon3Symbols2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Symbols20,
                    IconSetItems.Icon3Symbols21,
                    IconSetItems.Icon3Symbols22
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Arrows0,
                    IconSetItems.Icon4Arrows1,
                    IconSetItems.Icon4Arrows2,
                    IconSetItems.Icon3Arrows2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3ArrowsGray0,
                    IconSetItems.Icon4ArrowsGray1,
                    IconSetItems.Icon4ArrowsGray2,
                    IconSetItems.Icon3ArrowsGray2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon4RedToBlack0,
                    IconSetItems.Icon4RedToBlack1,
                    IconSetItems.Icon4RedToBlack2,
                    IconSetItems.Icon4RedToBlack3
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon4Rating0,
                    IconSetItems.Icon4Rating1,
                    IconSetItems.Icon4Rating2,
                    IconSetItems.Icon4Rating3
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon4TrafficLights0,
                    IconSetItems.Icon3TrafficLights10,
                    IconSetItems.Icon3TrafficLights11,
                    IconSetItems.Icon3TrafficLights12
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Arrows0,
                    IconSetItems.Icon4Arrows1,
                    IconSetItems.Icon3Arrows1,
                    IconSetItems.Icon4Arrows2,
                    IconSetItems.Icon3Arrows2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3ArrowsGray0,
                    IconSetItems.Icon4ArrowsGray1,
                    IconSetItems.Icon3ArrowsGray1,
                    IconSetItems.Icon4ArrowsGray2,
                    IconSetItems.Icon3ArrowsGray2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon5Rating0,
                    IconSetItems.Icon4Rating0,
                    IconSetItems.Icon4Rating1,
                    IconSetItems.Icon4Rating2,
                    IconSetItems.Icon4Rating3
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon5Quarters0,
                    IconSetItems.Icon5Quarters1,
                    IconSetItems.Icon5Quarters2,
                    IconSetItems.Icon5Quarters3,
                    IconSetItems.Icon4RedToBlack0
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Stars0,
                    IconSetItems.Icon3Stars1,
                    IconSetItems.Icon3Stars2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon3Triangles0,
                    IconSetItems.Icon3Triangles1,
                    IconSetItems.Icon3Triangles2
                },
                new IconSetSpec[]
                {
                    IconSetItems.Icon5Boxes0,
                    IconSetItems.Icon5Boxes1,
                    IconSetItems.Icon5Boxes2,
                    IconSetItems.Icon5Boxes3,
                    IconSetItems.Icon5Boxes4
                }
            };
        }

        private static readonly IconSetSpec[][] iconSets;
    }

    /// <summary>
    /// Named IconSetSpec values, each pairing a set with an icon position, from which the preset
    /// rows are assembled; an entry keeps its own set and index when placed in another set's row,
    /// so the first item of the 4Arrows row reports Icon3Arrows with index 0.
    /// </summary>
    internal static class IconSetItems
    {
        public static readonly IconSetSpec Icon3Arrows0 = new IconSetSpec {Icon = IconSetType2.Icon3Arrows, IconIndex = 0};

        public static readonly IconSetSpec Icon3Arrows1 = new IconSetSpec {Icon = IconSetType2.Icon3Arrows, IconIndex = 1};

        public static readonly IconSetSpec Icon3Arrows2 = new IconSetSpec {Icon = IconSetType2.Icon3Arrows, IconIndex = 2};

        public static readonly IconSetSpec Icon3ArrowsGray0 = new IconSetSpec {Icon = IconSetType2.Icon3ArrowsGray, IconIndex = 0};

        public static readonly IconSetSpec Icon3ArrowsGray1 = new IconSetSpec {Icon = IconSetType2.Icon3ArrowsGray, IconIndex = 1};

        public static readonly IconSetSpec Icon3ArrowsGray2 = new IconSetSpec {Icon = IconSetType2.Icon3ArrowsGray, IconIndex = 2};

        public static readonly IconSetSpec Icon3Flags0 = new IconSetSpec {Icon = IconSetType2.Icon3Flags, IconIndex = 0};

        public static readonly IconSetSpec Icon3Flags1 = new IconSetSpec {Icon = IconSetType2.Icon3Flags, IconIndex = 1};

        public static readonly IconSetSpec Icon3Flags2 = new IconSetSpec {Icon = IconSetType2.Icon3Flags, IconIndex = 2};

        public static readonly IconSetSpec Icon3TrafficLights10 = new IconSetSpec {Icon = IconSetType2.Icon3TrafficLights1, IconIndex = 0};

        public static readonly IconSetSpec Icon3TrafficLights11 = new IconSetSpec {Icon = IconSetType2.Icon3TrafficLights1, IconIndex = 1};

        public static readonly IconSetSpec Icon3TrafficLights12 = new IconSetSpec {Icon = IconSetType2.Icon3TrafficLights1, IconIndex = 2};

        public static readonly IconSetSpec Icon3TrafficLights20 = new IconSetSpec {Icon = IconSetType2.Icon3TrafficLights2, IconIndex = 0};

        public static readonly IconSetSpec Icon3TrafficLights21 = new IconSetSpec {Icon = IconSetType2.Icon3TrafficLights2, IconIndex = 1};

        public static readonly IconSetSpec Icon3TrafficLights22 = new IconSetSpec {Icon = IconSetType2.Icon3TrafficLights2, IconIndex = 2};

        public static readonly IconSetSpec Icon3Signs0 = new IconSetSpec {Icon = IconSetType2.Icon3Signs, IconIndex = 0};

        public static readonly IconSetSpec Icon3Signs1 = new IconSetSpec {Icon = IconSetType2.Icon3Signs, IconIndex = 1};

        public static readonly IconSetSpec Icon3Symbols0 = new IconSetSpec {Icon = IconSetType2.Icon3Symbols, IconIndex = 0};

        public static readonly IconSetSpec Icon3Symbols1 = new IconSetSpec {Icon = IconSetType2.Icon3Symbols, IconIndex = 1};

        public static readonly IconSetSpec Icon3Symbols2 = new IconSetSpec {Icon = IconSetType2.Icon3Symbols, IconIndex = 2};

        public static readonly IconSetSpec Icon3Symbols20 = new IconSetSpec {Icon = IconSetType2.Icon3Symbols2, IconIndex = 0};

        public static readonly IconSetSpec Icon3Symbols21 = new IconSetSpec {Icon = IconSetType2.Icon3Symbols2, IconIndex = 1};

        public static readonly IconSetSpec Icon3Symbols22 = new IconSetSpec {Icon = IconSetType2.Icon3Symbols2, IconIndex = 2};

        public static readonly IconSetSpec Icon4Arrows1 = new IconSetSpec {Icon = IconSetType2.Icon4Arrows, IconIndex = 1};

        public static readonly IconSetSpec Icon4Arrows2 = new IconSetSpec {Icon = IconSetType2.Icon4Arrows, IconIndex = 2};

        public static readonly IconSetSpec Icon4ArrowsGray1 = new IconSetSpec {Icon = IconSetType2.Icon4ArrowsGray, IconIndex = 1};

        public static readonly IconSetSpec Icon4ArrowsGray2 = new IconSetSpec {Icon = IconSetType2.Icon4ArrowsGray, IconIndex = 2};

        public static readonly IconSetSpec Icon4RedToBlack0 = new IconSetSpec {Icon = IconSetType2.Icon4RedToBlack, IconIndex = 0};

        public static readonly IconSetSpec Icon4RedToBlack1 = new IconSetSpec {Icon = IconSetType2.Icon4RedToBlack, IconIndex = 1};

        public static readonly IconSetSpec Icon4RedToBlack2 = new IconSetSpec {Icon = IconSetType2.Icon4RedToBlack, IconIndex = 2};

        public static readonly IconSetSpec Icon4RedToBlack3 = new IconSetSpec {Icon = IconSetType2.Icon4RedToBlack, IconIndex = 3};

        public static readonly IconSetSpec Icon5Quarters0 = new IconSetSpec {Icon = IconSetType2.Icon5Quarters, IconIndex = 0};

        public static readonly IconSetSpec Icon5Quarters1 = new IconSetSpec {Icon = IconSetType2.Icon5Quarters, IconIndex = 1};

        public static readonly IconSetSpec Icon5Quarters2 = new IconSetSpec {Icon = IconSetType2.Icon5Quarters, IconIndex = 2};

        public static readonly IconSetSpec Icon5Quarters3 = new IconSetSpec {Icon = IconSetType2.Icon5Quarters, IconIndex = 3};

        public static readonly IconSetSpec Icon4Rating0 = new IconSetSpec {Icon = IconSetType2.Icon4Rating, IconIndex = 0};

        public static readonly IconSetSpec Icon4Rating1 = new IconSetSpec {Icon = IconSetType2.Icon4Rating, IconIndex = 1};

        public static readonly IconSetSpec Icon4Rating2 = new IconSetSpec {Icon = IconSetType2.Icon4Rating, IconIndex = 2};

        public static readonly IconSetSpec Icon4Rating3 = new IconSetSpec {Icon = IconSetType2.Icon4Rating, IconIndex = 3};

        public static readonly IconSetSpec Icon4TrafficLights0 = new IconSetSpec {Icon = IconSetType2.Icon4TrafficLights, IconIndex = 0};

        public static readonly IconSetSpec Icon5Rating0 = new IconSetSpec {Icon = IconSetType2.Icon5Rating, IconIndex = 0};

        public static readonly IconSetSpec Icon3Stars0 = new IconSetSpec {Icon = IconSetType2.Icon3Stars, IconIndex = 0};

        public static readonly IconSetSpec Icon3Stars1 = new IconSetSpec {Icon = IconSetType2.Icon3Stars, IconIndex = 1};

        public static readonly IconSetSpec Icon3Stars2 = new IconSetSpec {Icon = IconSetType2.Icon3Stars, IconIndex = 2};

        public static readonly IconSetSpec Icon3Triangles0 = new IconSetSpec {Icon = IconSetType2.Icon3Triangles, IconIndex = 0};

        public static readonly IconSetSpec Icon3Triangles1 = new IconSetSpec {Icon = IconSetType2.Icon3Triangles, IconIndex = 1};

        public static readonly IconSetSpec Icon3Triangles2 = new IconSetSpec {Icon = IconSetType2.Icon3Triangles, IconIndex = 2};

        public static readonly IconSetSpec Icon5Boxes0 = new IconSetSpec {Icon = IconSetType2.Icon5Boxes, IconIndex = 0};

        public static readonly IconSetSpec Icon5Boxes1 = new IconSetSpec {Icon = IconSetType2.Icon5Boxes, IconIndex = 1};

        public static readonly IconSetSpec Icon5Boxes2 = new IconSetSpec {Icon = IconSetType2.Icon5Boxes, IconIndex = 2};

        public static readonly IconSetSpec Icon5Boxes3 = new IconSetSpec {Icon = IconSetType2.Icon5Boxes, IconIndex = 3};

        public static readonly IconSetSpec Icon5Boxes4 = new IconSetSpec {Icon = IconSetType2.Icon5Boxes, IconIndex = 4};
    }

    /// <summary>
    /// Settings for a data-bar rule; Clone copies every field, and because the three colors are
    /// ThemeColor2 structs they are copied by value along with the rest.
    /// </summary>
    internal class DataBarRule : ICopyable<DataBarRule>
    {
        public DataBarRule Clone()
        {
            return new DataBarRule
            {
                BarColor = BarColor,
                MinLength = MinLength,
                MaxLength = MaxLength,
                BorderWidth = BorderWidth,
                ShowValue = ShowValue,
                MinPercent = MinPercent,
                MaxPercent = MaxPercent,
                ShowBorder = ShowBorder,
                GradientFill = GradientFill,
                BorderColor = BorderColor,
                NegativeColor = NegativeColor
            };
        }

        public ThemeColor2 BarColor;

        public double MinLength;

        public double MaxLength;

        public double BorderWidth;

        /// <summary>
        /// Three fields start away from their type defaults: ShowValue starts true, MinPercent 10
        /// and MaxPercent 90; every other field starts at its type default.
        /// </summary>
        public bool ShowValue = true;

        public int MinPercent = 10;

        public int MaxPercent = 90;

        public bool ShowBorder;

        public bool GradientFill;

        public ThemeColor2 BorderColor;

        public ThemeColor2 NegativeColor;
    }

    /// <summary>
    /// A border edge made of a style, a resolved ColorValue and the ThemeColor2 it came from. The
    /// comparison operators decide which of two lines ranks higher, and GetPreset gives the drawing
    /// definition for the style.
    /// </summary>
    internal class BorderLine : ICopyable<BorderLine>, IEquatable<BorderLine>, IComparer<BorderLine>
    {
        private BorderLineStyle2 style;

        private ColorValue color;

        private ThemeColor2 themeColor;

        public ColorValue LineColor
        {
            get
            {
                return color;
            }
        }

        public ThemeColor2 ColorInfo
        {
            get
            {
                return themeColor;
            }
        }

        public BorderLineStyle2 Kind
        {
            get
            {
                return style;
            }
        }

        /// <summary>
        /// Default line: ColorValue.w with the GridLine style; Clone starts from this constructor
        /// and then overwrites all three fields.
        /// </summary>
        public BorderLine() : this(ColorValue.w, BorderLineStyle2.GridLine)
        {
        }

        public BorderLine(ColorValue a) : this(a, BorderLineStyle2.Thin)
        {
        }

        /// <summary>
        /// Converts a BorderLineStyle to BorderLineStyle2 by adding one to the underlying value, so
        /// a style with value 3 becomes value 4; None leaves style at default(BorderLineStyle2).
        /// </summary>
        public BorderLine(ThemeColor2 a, ColorValue b, BorderLineStyle c)
        {
            themeColor = a;
            color = b;
            if (c != BorderLineStyle.None)
            {
                style = (BorderLineStyle2) (c + 1);
            }
        }

        /// <summary>
        /// Builds an RGB ThemeColor2 from the color's fl value but sets no Flags bits, so the part
        /// mask of ColorInfo stays at its default.
        /// </summary>
        public BorderLine(ColorValue a, BorderLineStyle2 b)
        {
            color = a;
            themeColor = default(ThemeColor2);
            themeColor.Kind = ColorKind.RGB;
            themeColor.Value = color.fl;
            style = b;
        }

        /// <summary>
        /// a picks GridLinePrimary when true and GridLineSecondary when false; every other listed
        /// style has one fixed preset, and a style outside the list throws
        /// InvalidOperationException.
        /// </summary>
        public BorderLineDefinition GetPreset(bool a)
        {
            switch (style)
            {
                case BorderLineStyle2.GridLine:
                    if (!a)
                    {
                        return BorderLinePresets.GridLineSecondary;
                    }
                    return BorderLinePresets.GridLinePrimary;
                case BorderLineStyle2.Dotted:
                    return BorderLinePresets.Dotted;
                case BorderLineStyle2.Dashed:
                    return BorderLinePresets.Dashed;
                case BorderLineStyle2.DashDotDot:
                    return BorderLinePresets.DashDotDot;
                case BorderLineStyle2.DashDot:
                    return BorderLinePresets.DashDot;
                case BorderLineStyle2.Hair:
                    return BorderLinePresets.Hair;
                case BorderLineStyle2.Thin:
                    return BorderLinePresets.Thin;
                case BorderLineStyle2.MediumDashDotDot:
                    return BorderLinePresets.MediumDashDotDot;
                case BorderLineStyle2.SlantDashDot:
                    return BorderLinePresets.SlantDashDot;
                case BorderLineStyle2.MediumDashDot:
                    return BorderLinePresets.MediumDashDot;
                case BorderLineStyle2.MediumDashed:
                    return BorderLinePresets.MediumDashed;
                case BorderLineStyle2.Medium:
                    return BorderLinePresets.Medium;
                case BorderLineStyle2.Thick:
                    return BorderLinePresets.Thick;
                case BorderLineStyle2.Double:
                    return BorderLinePresets.DoubleLine;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Ranks lines: a null never outranks a line, a higher Kind value wins, and with equal
        /// kinds the line whose color has equal or lower brightness wins. Two nulls, and two
        /// equal-kind lines of the same brightness, compare greater in both directions.
        /// </summary>
        public static bool operator >(BorderLine line1, BorderLine line2)
        {
            if (line1 == null && line2 == null)
            {
                return true;
            }
            if (line1 == null)
            {
                return false;
            }
            if (line2 == null)
            {
                return true;
            }
            if (line1.Kind == line2.Kind)
            {
                // Example: two Thin lines with brightness 59 and 255; 59 <= 255, so the first
                // ranks higher and the darker line wins.
                return GetBrightness(line1.LineColor) <= GetBrightness(line2.LineColor);
            }
            return line1.Kind > line2.Kind;
        }

        /// <summary>
        /// The plain negation of &gt;, so a &lt; b and a &gt; b are never both true, and for tied
        /// lines both are false.
        /// </summary>
        public static bool operator <(BorderLine line1, BorderLine line2)
        {
            return !(line1 > line2);
        }

        /// <summary>
        /// Returns a on ties, because a &gt; b holds for equal kinds of equal brightness; Max(null,
        /// line) returns line, and Max(null, null) returns null.
        /// </summary>
        public static BorderLine Max(BorderLine a, BorderLine b)
        {
            if (a > b)
            {
                return a;
            }
            return b;
        }

        /// <summary>
        /// Integer weighted sum with weights 299, 587 and 114, divided by 1000 with truncation;
        /// components 100, 50, 0 give (29900 + 29350) / 1000 = 59, and all three at 255 give 255.
        /// </summary>
        private static int GetBrightness(ColorValue a)
        {
            return (a.fc * 299 + a.fd * 587 + a.fe * 114) / 1000;
        }

        public override bool Equals(object a)
        {
            return Equals(a as BorderLine);
        }

        /// <summary>
        /// Equality uses style and color only; themeColor is ignored, so lines that resolve to the
        /// same ColorValue are equal whatever their theme origin, and GetHashCode combines the same
        /// two fields.
        /// </summary>
        public bool Equals(BorderLine a)
        {
            if (a == null)
            {
                return false;
            }
            return style == a.style && color == a.color;
        }

        public override int GetHashCode()
        {
            return style.GetHashCode() ^ color.GetHashCode();
        }

        /// <summary>
        /// Copies all three fields into a new instance; the ThemeColor2 is a struct and is copied
        /// with it.
        /// </summary>
        public BorderLine Clone()
        {
            return new BorderLine
            {
                style = style,
                themeColor = themeColor,
                color = color
            };
        }

        /// <summary>
        /// Returns 0 only for the same reference, two nulls included; otherwise 1 when a ranks
        /// higher and -1 when it does not, so two distinct lines that tie compare as 1 in both
        /// orders.
        /// </summary>
        public int Compare(BorderLine a, BorderLine b)
        {
            if (ReferenceEquals(a, b))
            {
                return 0;
            }
            if (a > b)
            {
                return 1;
            }
            return -1;
        }
    }

    /// <summary>
    /// Describes how a border style is drawn as three parts named first, second and third, each
    /// with a width and an optional DashPattern, plus an id, a weight, a repeat count and a
    /// visibility flag that the presets set.
    /// </summary>
    internal class BorderLineDefinition
    {
        private DashPattern firstDashes;

        private DashPattern secondDashes;

        private DashPattern thirdDashes;

        private double firstWidth;

        private double secondWidth;

        private double thirdWidth;

        private readonly int id;

        private int weight;

        private int repeat;

        private bool visible;

        /// <summary>
        /// New definitions start with Weight 0, Repeat 1 and Visible true, which the presets adjust
        /// after construction; group becomes the read-only Id.
        /// </summary>
        internal BorderLineDefinition(int group, double leftWidth, DashPattern floatsLeft, double middleWidth, DashPattern floatsMiddle, double rightWidth, DashPattern floatsRight)
        {
            this.id = group;
            this.firstWidth = leftWidth;
            this.firstDashes = floatsLeft;
            this.secondWidth = middleWidth;
            this.secondDashes = floatsMiddle;
            this.thirdWidth = rightWidth;
            this.thirdDashes = floatsRight;
            weight = 0;
            repeat = 1;
            Visible = true;
        }

        public DashPattern FirstDashes
        {
            get
            {
                return this.firstDashes;
            }
            set
            {
                this.firstDashes = value;
            }
        }

        public DashPattern SecondDashes
        {
            get
            {
                return this.secondDashes;
            }
            set
            {
                this.secondDashes = value;
            }
        }

        public DashPattern ThirdDashes
        {
            get
            {
                return this.thirdDashes;
            }
            set
            {
                this.thirdDashes = value;
            }
        }

        public double FirstWidth
        {
            get
            {
                return this.firstWidth;
            }
            set
            {
                this.firstWidth = value;
            }
        }

        public double SecondWidth
        {
            get
            {
                return this.secondWidth;
            }
            set
            {
                this.secondWidth = value;
            }
        }

        public double ThirdWidth
        {
            get
            {
                return thirdWidth;
            }
            set
            {
                thirdWidth = value;
            }
        }

        /// <summary>
        /// A part counts as present only when its width is positive; whether its dash pattern is
        /// null plays no part here.
        /// </summary>
        public bool HasFirst
        {
            get
            {
                return this.firstWidth > 0;
            }
        }

        public bool HasSecond
        {
            get
            {
                return this.secondWidth > 0;
            }
        }

        public bool HasThird
        {
            get
            {
                return thirdWidth > 0;
            }
        }

        public int Weight
        {
            get
            {
                return weight;
            }
            set
            {
                weight = value;
            }
        }

        public int Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Sum of the three widths, for example 3.0 for Thick and 2.0 for Medium.
        /// </summary>
        public double TotalWidth
        {
            get
            {
                return this.firstWidth + this.secondWidth + thirdWidth;
            }
        }

        /// <summary>
        /// Repeat and Visible can be set only from inside the assembly, as the presets do after
        /// construction.
        /// </summary>
        public int Repeat
        {
            get
            {
                return repeat;
            }

            internal set
            {
                repeat = value;
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }

            internal set
            {
                visible = value;
            }
        }
    }

    /// <summary>
    /// Lazily created BorderLineDefinition instances, one per border style. The fields are
    /// [ThreadStatic], so each thread builds and keeps its own set on first access without locking;
    /// within one thread every caller gets the same mutable instance, so changing a width or
    /// pattern on it affects later lookups on that thread.
    /// </summary>
    internal sealed class BorderLinePresets
    {
        /// <summary>
        /// [ThreadStatic] fields start null on every thread, which is why each getter checks for
        /// null and creates its instance there.
        /// </summary>
        [ThreadStatic]
        private static BorderLineDefinition gridLinePrimary;

        [ThreadStatic]
        private static BorderLineDefinition gridLineSecondary;

        [ThreadStatic]
        private static BorderLineDefinition dotted;

        [ThreadStatic]
        private static BorderLineDefinition dashed;

        [ThreadStatic]
        private static BorderLineDefinition dashDotDot;

        [ThreadStatic]
        private static BorderLineDefinition dashDot;

        [ThreadStatic]
        private static BorderLineDefinition hair;

        [ThreadStatic]
        private static BorderLineDefinition thin;

        [ThreadStatic]
        private static BorderLineDefinition mediumDashDotDot;

        [ThreadStatic]
        private static BorderLineDefinition slantDashDot;

        [ThreadStatic]
        private static BorderLineDefinition mediumDashDot;

        [ThreadStatic]
        private static BorderLineDefinition mediumDashed;

        [ThreadStatic]
        private static BorderLineDefinition medium;

        [ThreadStatic]
        private static BorderLineDefinition thick;

        [ThreadStatic]
        private static BorderLineDefinition doubleLine;

        /// <summary>
        /// Every getter in this class follows the same pattern: build on first use in the current
        /// thread, then return the cached instance.
        /// </summary>
        internal static BorderLineDefinition GridLinePrimary
        {
            get
            {
                if (BorderLinePresets.gridLinePrimary == null)
                {
                    BorderLinePresets.gridLinePrimary = BorderLinePresets.CreateGridLinePrimary();
                }
                return BorderLinePresets.gridLinePrimary;
            }
        }

        /// <summary>
        /// Grid lines use Id -1, outside the 10 to 130 range of the drawn styles; the primary grid
        /// line has a single middle part of width 0.2, against 1.0 for the secondary one.
        /// </summary>
        internal static BorderLineDefinition CreateGridLinePrimary()
        {
            return new BorderLineDefinition(-1, 0.0, null, 0.2, null, 0.0, null);
        }

        internal static BorderLineDefinition GridLineSecondary
        {
            get
            {
                if (BorderLinePresets.gridLineSecondary == null)
                {
                    BorderLinePresets.gridLineSecondary = BorderLinePresets.CreateGridLineSecondary();
                }
                return BorderLinePresets.gridLineSecondary;
            }
        }

        internal static BorderLineDefinition CreateGridLineSecondary()
        {
            return new BorderLineDefinition(-1, 0.0, null, 1.0, null, 0.0, null);
        }

        public static BorderLineDefinition Dotted
        {
            get
            {
                if (BorderLinePresets.dotted == null)
                {
                    BorderLinePresets.dotted = BorderLinePresets.CreateDotted();
                }
                return BorderLinePresets.dotted;
            }
        }

        /// <summary>
        /// One middle part of width 1.0 with the dash pattern 1, 1 and Weight 1.
        /// </summary>
        internal static BorderLineDefinition CreateDotted()
        {
            BorderLineDefinition definition = new BorderLineDefinition(40, 0.0, null, 1.0, new DashPattern {
                1.0,
                1.0
            }, 0.0, null);
            definition.Weight = 1;
            return definition;
        }

        public static BorderLineDefinition Dashed
        {
            get
            {
                if (BorderLinePresets.dashed == null)
                {
                    BorderLinePresets.dashed = BorderLinePresets.CreateDashed();
                }
                return BorderLinePresets.dashed;
            }
        }

        internal static BorderLineDefinition CreateDashed()
        {
            return new BorderLineDefinition(50, 0.0, null, 1.0, new DashPattern {
                3.0,
                1.0
            }, 0.0, null);
        }

        public static BorderLineDefinition DashDotDot
        {
            get
            {
                if (BorderLinePresets.dashDotDot == null)
                {
                    BorderLinePresets.dashDotDot = BorderLinePresets.CreateDashDotDot();
                }
                return BorderLinePresets.dashDotDot;
            }
        }

        /// <summary>
        /// Weight 5 here is the largest among the presets; Dotted has 1, MediumDashDotDot 2,
        /// MediumDashed 3, and every other preset keeps 0.
        /// </summary>
        internal static BorderLineDefinition CreateDashDotDot()
        {
            BorderLineDefinition definition = new BorderLineDefinition(20, 0.0, null, 1.0, new DashPattern {
                9.0,
                3.0,
                3.0,
                3.0,
                3.0,
                3.0
            }, 0.0, null);
            definition.Weight = 5;
            return definition;
        }

        public static BorderLineDefinition DashDot
        {
            get
            {
                if (BorderLinePresets.dashDot == null)
                {
                    BorderLinePresets.dashDot = BorderLinePresets.CreateDashDot();
                }
                return BorderLinePresets.dashDot;
            }
        }

        internal static BorderLineDefinition CreateDashDot()
        {
            return new BorderLineDefinition(30, 0.0, null, 1.0, new DashPattern {
                8.0,
                2.0,
                2.0,
                2.0
            }, 0.0, null);
        }

        public static BorderLineDefinition Hair
        {
            get
            {
                if (BorderLinePresets.hair == null)
                {
                    BorderLinePresets.hair = BorderLinePresets.CreateHair();
                }
                return BorderLinePresets.hair;
            }
        }

        /// <summary>
        /// Same 0.2 middle width as the primary grid line, but with Id 10.
        /// </summary>
        internal static BorderLineDefinition CreateHair()
        {
            return new BorderLineDefinition(10, 0.0, null, 0.2, null, 0.0, null);
        }

        public static BorderLineDefinition Thin
        {
            get
            {
                if (BorderLinePresets.thin == null)
                {
                    BorderLinePresets.thin = BorderLinePresets.CreateThin();
                }
                return BorderLinePresets.thin;
            }
        }

        internal static BorderLineDefinition CreateThin()
        {
            return new BorderLineDefinition(60, 0.0, null, 1.0, null, 0.0, null);
        }

        public static BorderLineDefinition MediumDashDotDot
        {
            get
            {
                if (BorderLinePresets.mediumDashDotDot == null)
                {
                    BorderLinePresets.mediumDashDotDot = BorderLinePresets.CreateMediumDashDotDot();
                }
                return BorderLinePresets.mediumDashDotDot;
            }
        }

        /// <summary>
        /// Each entry of this pattern is half the DashDotDot entry (9 to 4.5, 3 to 1.5) while the
        /// middle width doubles to 2.0, and Repeat is 2 like the other presets with a 2.0 middle
        /// width.
        /// </summary>
        internal static BorderLineDefinition CreateMediumDashDotDot()
        {
            BorderLineDefinition definition = new BorderLineDefinition(70, 0.0, null, 2.0, new DashPattern {
                4.5,
                1.5,
                1.5,
                1.5,
                1.5,
                1.5
            }, 0.0, null);
            definition.Weight = 2;
            definition.Repeat = 2;
            return definition;
        }

        public static BorderLineDefinition SlantDashDot
        {
            get
            {
                if (BorderLinePresets.slantDashDot == null)
                {
                    BorderLinePresets.slantDashDot = BorderLinePresets.CreateSlantDashDot();
                }
                return BorderLinePresets.slantDashDot;
            }
        }

        /// <summary>
        /// The only preset with two dashed parts: first and second each have width 1.0, with
        /// patterns 11, 1, 5, 1 and 10, 2, 4, 2 that both sum to 18, giving a total width of 2.0
        /// with Repeat 1.
        /// </summary>
        internal static BorderLineDefinition CreateSlantDashDot()
        {
            BorderLineDefinition definition = new BorderLineDefinition(80, 1.0, new DashPattern {
                11.0,
                1.0,
                5.0,
                1.0
            }, 1.0, new DashPattern {
                10.0,
                2.0,
                4.0,
                2.0
            }, 0.0, null);
            definition.Repeat = 1;
            return definition;
        }

        public static BorderLineDefinition MediumDashDot
        {
            get
            {
                if (BorderLinePresets.mediumDashDot == null)
                {
                    BorderLinePresets.mediumDashDot = BorderLinePresets.CreateMediumDashDot();
                }
                return BorderLinePresets.mediumDashDot;
            }
        }

        internal static BorderLineDefinition CreateMediumDashDot()
        {
            BorderLineDefinition definition = new BorderLineDefinition(90, 0.0, null, 2.0, new DashPattern {
                4.5,
                1.5,
                1.5,
                1.5
            }, 0.0, null);
            definition.Repeat = 2;
            return definition;
        }

        public static BorderLineDefinition MediumDashed
        {
            get
            {
                if (BorderLinePresets.mediumDashed == null)
                {
                    BorderLinePresets.mediumDashed = BorderLinePresets.CreateMediumDashed();
                }
                return BorderLinePresets.mediumDashed;
            }
        }

        internal static BorderLineDefinition CreateMediumDashed()
        {
            BorderLineDefinition definition = new BorderLineDefinition(100, 0.0, null, 2.0, new DashPattern {
                4.5,
                1.5
            }, 0.0, null);
            definition.Weight = 3;
            definition.Repeat = 2;
            return definition;
        }

        public static BorderLineDefinition Medium
        {
            get
            {
                if (BorderLinePresets.medium == null)
                {
                    BorderLinePresets.medium = BorderLinePresets.CreateMedium();
                }
                return BorderLinePresets.medium;
            }
        }

        internal static BorderLineDefinition CreateMedium()
        {
            BorderLineDefinition definition = new BorderLineDefinition(110, 0.0, null, 2.0, null, 0.0, null);
            definition.Repeat = 2;
            return definition;
        }

        public static BorderLineDefinition Thick
        {
            get
            {
                if (BorderLinePresets.thick == null)
                {
                    BorderLinePresets.thick = BorderLinePresets.CreateThick();
                }
                return BorderLinePresets.thick;
            }
        }

        /// <summary>
        /// Thick and DoubleLine share the same three parts of width 1.0 and Repeat 3; they differ
        /// only in Id and in DoubleLine having Visible set to false.
        /// </summary>
        internal static BorderLineDefinition CreateThick()
        {
            BorderLineDefinition definition = new BorderLineDefinition(120, 1.0, null, 1.0, null, 1.0, null);
            definition.Repeat = 3;
            return definition;
        }

        public static BorderLineDefinition DoubleLine
        {
            get
            {
                if (BorderLinePresets.doubleLine == null)
                {
                    BorderLinePresets.doubleLine = BorderLinePresets.CreateDoubleLine();
                }
                return BorderLinePresets.doubleLine;
            }
        }

        internal static BorderLineDefinition CreateDoubleLine()
        {
            BorderLineDefinition definition = new BorderLineDefinition(130, 1.0, null, 1.0, null, 1.0, null);
            definition.Visible = false;
            definition.Repeat = 3;
            return definition;
        }
    }

    /// <summary>
    /// A list of doubles used as a dash pattern; the presets build it with collection initializers
    /// and pass null where a part has no pattern.
    /// </summary>
    internal class DashPattern : System.Collections.Generic.List<double>
    {
        public DashPattern()
        {
        }

        public DashPattern(System.Collections.Generic.IEnumerable<double> a) : base(a)
        {
        }
    }
}
