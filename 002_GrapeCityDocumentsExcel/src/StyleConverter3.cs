/*
 * Converts workbook style data (fonts, fills, colors, borders, alignment, protection, number
 * formats, data validations, shape placement and bounds) into JSON properties through JsonWriter2,
 * and reads JSON tokens or strings back into ranges, property dictionaries, fonts and enum values.
 * Several conversions come as To/From switch pairs whose integer codes or names must stay in step,
 * such as ToBorderLineStyle with FromBorderLineStyle, or GetBorderStyleName with
 * ParseBorderStyleName. The style writers gate each part on its bit in appliedFlags or in the
 * part's own flag set, and hand colors to WriteColor, which turns theme, RGB, indexed and
 * automatic colors into rgb()/rgba() strings or theme names. The token readers advance a
 * JsonTokenReader with reader.abq() and test the token type in reader.nw. Several of them stop at
 * the closing token whose reader.nz equals the value saved on entry, so they expect the reader to
 * sit on the opening token when called.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using System.Globalization;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// For json resources
    /// </summary>
    internal static class StyleConverter3
{
        /// <summary>
        /// Property names used in the emitted and parsed JSON. The writers below pass these
        /// constants instead of literals, and readers such as ReadRange switch on them, so changing
        /// one changes both directions of the format.
        /// </summary>
        public const string NameKey = "name";
        public const string BorderStyleKey = "borderStyle";
        public const string BorderColorKey = "borderColor";
        public const string BorderWidthKey = "borderWidth";
        public const string StyleKey = "style";
        public const string BackColorKey = "backColor";
        public const string ForeColorKey = "foreColor";
        public const string HAlignKey = "hAlign";
        public const string VAlignKey = "vAlign";
        public const string FontKey = "font";
        public const string ThemeFontKey = "themeFont";
        public const string QuotePrefixKey = "quotePrefix";
        public const string FormatterKey = "formatter";
        public const string BorderLeftKey = "borderLeft";
        public const string BorderTopKey = "borderTop";
        public const string BorderRightKey = "borderRight";
        public const string BorderBottomKey = "borderBottom";
        public const string BorderHorizontalKey = "borderHorizontal";
        public const string BorderVerticalKey = "borderVertical";
        public const string LockedKey = "locked";
        public const string HiddenKey = "hidden";
        public const string TextIndentKey = "textIndent";
        public const string IsVerticalTextKey = "isVerticalText";
        public const string WordWrapKey = "wordWrap";
        public const string ShrinkToFitKey = "shrinkToFit";
        public const string ValidatorKey = "validator";
        public const string TabStopKey = "tabStop";
        public const string TextDecorationKey = "textDecoration";
        public const string ColorKey = "color";
        /// <summary>
        /// Holds the same text as ThemeFontKey, so either constant yields the same JSON key.
        /// </summary>
        public const string ThemeFontAttrKey = "themeFont";
        public const string DefaultDataNodeKey = "defaultDataNode";
        public const string TextOrientationKey = "textOrientation";
        public const string NamedStylesKey = "namedStyles";
        public const string SizeKey = "size";
        public const string SpansKey = "spans";
        public const string RowKey = "row";
        public const string ColKey = "col";
        public const string RowCountKey = "rowCount";
        public const string ColCountKey = "colCount";
        /// <summary>
        /// Differs from ColCountKey. The range writers and readers in this class use ColCountKey
        /// ("colCount").
        /// </summary>
        public const string ColumnCountKey = "columnCount";
        /// <summary>
        /// Quick pre-check for DecodeControlChars. It matches any _x00HH_ token with HH from 00 to
        /// 1F, so strings without one are returned without running the replace.
        /// </summary>
        private static readonly Regex ControlCharPattern = new Regex(@"_x00[0-1][0-9A-Fa-f]_");
        /// <summary>
        /// Group 1 captures an optional _x005F or _x005f prefix and group 2 the two hex digits.
        /// DecodeControlCharMatch uses whether group 1 matched to tell an escaped literal from a
        /// real control character.
        /// </summary>
        private static readonly Regex EscapedControlCharPattern = new Regex(@"(_x005[fF])?_x00([0-1][0-9A-Fa-f])_");

        /// <summary>
        /// These values equal the thresholds WriteStyleRangeEntries compares against with literals.
        /// Below 10000000 a key part indexes the styles list, 20000000 up to 30000000 selects a
        /// cell type, and 30000000 and above a cell style, each after subtracting its offset.
        /// </summary>
        public const int DxfStyleOffset = 10000000;
        public const int FontRefOffset = 20000000;
        public const int BorderRefOffset = 30000000;

        /// <summary>
        /// Entry i is the _xHHHH_ spelling, in lowercase hex, of the character whose code is i, for
        /// codes 0 through 31.
        /// </summary>
        private static readonly string[] ControlCharNames = new string[]{
            "_x0000_","_x0001_","_x0002_","_x0003_","_x0004_",
            "_x0005_","_x0006_","_x0007_","_x0008_","_x0009_",
            "_x000a_","_x000b_","_x000c_","_x000d_","_x000e_",
            "_x000f_","_x0010_","_x0011_","_x0012_","_x0013_",
            "_x0014_","_x0015_","_x0016_","_x0017_","_x0018_",
            "_x0019_","_x001a_","_x001b_","_x001c_","_x001d_",
            "_x001e_","_x001f_"
        };

        /// <summary>
        /// Plain double division, so a gg of zero yields infinity or NaN rather than throwing.
        /// </summary>
        public static double Divide(double jyo,double gg)
{
            return jyo / gg;
        }

        /// <summary>
        /// Multiplies by 72 before dividing by gg. For example jyo = 96 with gg = 96 gives 72, and
        /// jyo = 48 with the same gg gives 36.
        /// </summary>
        public static double ToPoints(double jyo,double gg)
        {
            return jyo * 72 / gg;
        }

        /// <summary>
        /// Maps indices 0 to 11 to theme color names and appends the tint as a rounded percentage.
        /// n = 4 with yi = 0.4 gives "Accent 1 40", yi = -0.25 gives "Accent 1 -25", and yi = 0
        /// gives plain "Accent 1".
        /// </summary>
        public static string GetThemeColorName(int n, double yi)
{
            string txt = "";
            switch(n)
            {
                case 0:
                    txt = "Background 1";
                    break;
                case 1:
                    txt = "Text 1";
                    break;
                case 2:
                    txt = "Background 2";
                    break;
                case 3:
                    txt = "Text 2";
                    break;
                case 4:
                    txt = "Accent 1";
                    break;
                case 5:
                    txt = "Accent 2";
                    break;
                case 6:
                    txt = "Accent 3";
                    break;
                case 7:
                    txt = "Accent 4";
                    break;
                case 8:
                    txt = "Accent 5";
                    break;
                case 9:
                    txt = "Accent 6";
                    break;
                case 10:
                    txt = "hyperlink";
                    break;
                case 11:
                    txt = "Followed Hyperlink";
                    break;
                    
            }

            // An index outside 0 to 11 leaves txt empty, and the method returns "" without looking
            // at the tint.
            if(!string.IsNullOrEmpty(txt))
            {
                if(yi == 0)
                {
                    return txt;
                }else
                {
                    // Math.Round uses banker's rounding by default, so a tint of 0.125 (12.5)
                    // becomes 12 while 0.375 (37.5) becomes 38.
                    txt += " " +Math.Round(yi*100).ToString(FormatContext.e);
                    return txt;
                }
            }
            return "";
        }

        /// <summary>
        /// The tint is applied first through ApplyTint, then fc, fd and fe are written in that
        /// order. An ff of 255 or 0 yields the three-value rgb form. Any other ff yields rgba with
        /// ff/255 as the last value, written with the invariant culture so the decimal separator is
        /// a dot: ff = 51 gives a last value of 0.2.
        /// </summary>
        public static string ToRgbString(ColorValue jyo,double yi)
{
            ColorValue color = jyo.ApplyTint(yi);
            byte alpha = color.ff;
            if(alpha == 255 ||alpha == 0)
            {
                return  ("rgb(" + color.fc.ToString() + ","+color.fd.ToString()+","+color.fe.ToString() +")");
            }
            else
            {
                return  ("rgba(" + color.fc.ToString() + ","+color.fd.ToString()+","+color.fe.ToString() +","+ (alpha/255.0).ToString(CultureInfo.InvariantCulture)+")");
            }
        }

        /// <summary>
        /// Each component is written as two lowercase hex digits, and ff is appended only when it
        /// is not 255. fc = 255, fd = 0, fe = 16 gives "#ff0010" with ff = 255 and "#ff001080" with
        /// ff = 128. Unlike ToRgbString, an ff of 0 is written out here.
        /// </summary>
        public static string ToHexString(ColorValue jyo, double yi)
{
            ColorValue color = jyo.ApplyTint(yi);
            if(color.ff == 255)
            {
                return $"#{color.fc:x2}{color.fd:x2}{color.fe:x2}";
            }
            else
            {
                return $"#{color.fc:x2}{color.fd:x2}{color.fe:x2}{color.ff:x2}";
            }
               
        }

        public static ThemeColor2 ParseColor(string jyo)
{
            // Pass-through, so parsing rules and failure behavior are those of ThemeColor2.Parse.
            return ThemeColor2.Parse(jyo);
        }

        /// <summary>
        /// Converts json value to cell's horizontal alignment
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static HorizontalAlignment ToHorizontalAlignment(int alignment)
{
            // An unknown code falls back to General, the same result as code 3.
            HorizontalAlignment result = HorizontalAlignment.General;
            // Codes: 0 Left, 1 Center, 2 Right, 3 General, 4 CenterContinuous, 5 Distributed, 6
            // Justify. FromHorizontalAlignment produces the same numbers, so a listed value
            // survives a round trip.
            switch (alignment)
            {
                case 3:
                    result = HorizontalAlignment.General;
                    break;
                case 0:
                    result = HorizontalAlignment.Left;
                    break;
                case 1:
                    result = HorizontalAlignment.Center;
                    break;
                case 2:
                    result = HorizontalAlignment.Right;
                    break;

                case 4:
                    result = HorizontalAlignment.CenterContinuous;
                    break;
                case 5:
                    result = HorizontalAlignment.Distributed;
                    break;
                case 6:
                    result = HorizontalAlignment.Justify;
                    break;
            }

            return result;
        }
        /// <summary>
        /// Converts cell's horizontal alignment to integer
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static int FromHorizontalAlignment(HorizontalAlignment alignment)
{
            // An alignment not listed in the switch returns 0, which ToHorizontalAlignment reads
            // back as Left, not General.
            int result = 0;
            switch (alignment)
            {
                case HorizontalAlignment.General:
                    result = 3;
                    break;
                case HorizontalAlignment.Left:
                    result = 0;
                    break;
                case HorizontalAlignment.Center:
                    result = 1;
                    break;
                case HorizontalAlignment.Right:
                    result = 2;
                    break;
                case HorizontalAlignment.Justify:
                    result = 6;
                    break;
                case HorizontalAlignment.CenterContinuous:
                    result = 4;
                    break;
                case HorizontalAlignment.Distributed:
                    result = 5;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Converts json value to cell's vertical alignment
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static VerticalAlignment ToVerticalAlignment(int alignment)
{
            // Codes 0 to 3 map to Top, Center, Bottom and Justify. Any other code, including
            // negative ones, yields Top.
            VerticalAlignment result = VerticalAlignment.Top;
            switch (alignment)
            {

                case 0:
                    result = VerticalAlignment.Top;
                    break;
                case 1:
                    result = VerticalAlignment.Center;
                    break;
                case 2:
                    result = VerticalAlignment.Bottom;
                    break;
                case 3:
                    result = VerticalAlignment.Justify;
                    break;

            }

            return result;
        }

        /// <summary>
        /// Converts cell's vertical alignment to json value
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        public static int FromVerticalAlignment(VerticalAlignment alignment)
{
            int result = 0;
            switch (alignment)
            {
                case VerticalAlignment.Top:
                    result = 0;
                    break;
                case VerticalAlignment.Center:
                    result = 1;
                    break;
                case VerticalAlignment.Bottom:
                    result = 2;
                    break;
                case VerticalAlignment.Justify:
                    result = 3;
                    break;
                // Distributed keeps the starting result of 0, so it is written with the same code
                // as Top and reads back as Top.
                case VerticalAlignment.Distributed:
                    break;
            }
            return result;
        }
        /// <summary>
        /// Converts json value to border line style
        /// </summary>
        /// <param name="borderStyle"></param>
        /// <returns></returns>
        public static BorderLineStyle ToBorderLineStyle(int borderStyle)
{
            // Codes 0 to 13 follow the order None, Thin, Medium, Dashed, Dotted, Thick, Double,
            // Hair, MediumDashed, DashDot, MediumDashDot, DashDotDot, MediumDashDotDot,
            // SlantDashDot. Out-of-range codes give None.
            BorderLineStyle result = BorderLineStyle.None;
            switch (borderStyle)
            {
                case 0:
                    result = BorderLineStyle.None;
                    break;
                case 1:
                    result = BorderLineStyle.Thin;
                    break;
                case 2:
                    result = BorderLineStyle.Medium;
                    break;
                case 3:
                    result = BorderLineStyle.Dashed;
                    break;
                case 4:
                    result = BorderLineStyle.Dotted;
                    break;
                case 5:
                    result = BorderLineStyle.Thick;
                    break;
                case 6:
                    result = BorderLineStyle.Double;
                    break;
                case 7:
                    result = BorderLineStyle.Hair;
                    break;
                case 8:
                    result = BorderLineStyle.MediumDashed;
                    break;
                case 9:
                    result = BorderLineStyle.DashDot;
                    break;
                case 10:
                    result = BorderLineStyle.MediumDashDot;
                    break;
                case 11:
                    result = BorderLineStyle.DashDotDot;
                    break;
                case 12:
                    result = BorderLineStyle.MediumDashDotDot;
                    break;
                case 13:
                    result = BorderLineStyle.SlantDashDot;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Converts border line style to json value
        /// </summary>
        /// <param name="borderStyle"></param>
        /// <returns></returns>
        public static int FromBorderLineStyle(BorderLineStyle borderStyle)
{
            // Inverse of ToBorderLineStyle for the fourteen listed styles; an unlisted value gives
            // 0. WriteBorderLine writes this number under the style key.
            int result = 0;
            switch (borderStyle)
            {
                case BorderLineStyle.None:
                    result = 0;
                    break;
                case BorderLineStyle.Thin:
                    result = 1;
                    break;
                case BorderLineStyle.Medium:
                    result = 2;
                    break;
                case BorderLineStyle.Dashed:
                    result = 3;
                    break;
                case BorderLineStyle.Dotted:
                    result = 4;
                    break;
                case BorderLineStyle.Thick:
                    result = 5;
                    break;
                case BorderLineStyle.Double:
                    result = 6;
                    break;
                case BorderLineStyle.Hair:
                    result = 7;
                    break;
                case BorderLineStyle.MediumDashed:
                    result = 8;
                    break;
                case BorderLineStyle.DashDot:
                    result = 9;
                    break;
                case BorderLineStyle.MediumDashDot:
                    result = 10;
                    break;
                case BorderLineStyle.DashDotDot:
                    result = 11;
                    break;
                case BorderLineStyle.MediumDashDotDot:
                    result = 12;
                    break;
                case BorderLineStyle.SlantDashDot:
                    result = 13;
                    break;
            }

            return result;
        }

        public static string EncodeControlChars(string n)
{
            // A null input is encoded as the four-character text null instead of failing.
            if (n == null)
            {
                return "null";
            }

            // StringBuilderPool.a receives twice the input length. JsonStringBuilder.AppendString
            // writes the encoded text into the returned builder, and StringBuilderPool.c yields
            // the string that is returned.
            var result = StringBuilderPool.a(n.Length * 2);
            JsonStringBuilder.AppendString(result, n);
            return StringBuilderPool.c(result);
        }

         /// <summary>
         /// The ampersand must be replaced first. Replaced later, it would also rewrite the &amp;
         /// of each entity already produced, so "&lt;" would end as "&amp;amp;lt;". The five
         /// patterns contain no regex metacharacters, so each Replace acts as a plain text
         /// replacement. A null text makes Regex.Replace throw ArgumentNullException.
         /// </summary>
         public static string EscapeXml(string text)
    {
      
        return  
          
Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(Regex.Replace(text, "&", "&amp;"), "'", "&apos;"), "\"", "&quot;"), ">", "&gt;"),"<", "&lt;");
    }
        
        /// <summary>
        /// Guesses whether a JSON string may have an escape character.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string DecodeControlChars(string input)
{
            // Empty strings and strings without any _x00HH_ token are returned unchanged, without
            // building a new string.
            if (!string.IsNullOrEmpty(input) && ControlCharPattern.IsMatch(input))
            {
                // Example: "a_x0009_b" becomes a, a tab character, b, while "_x005F_x0009_"
                // becomes the literal text "_x0009_".
                return EscapedControlCharPattern.Replace(input, DecodeControlCharMatch);
            }

            return input;
        }
        
        /// <summary>
        /// Fast replace _x[0-1][0-9A-Fa-f]_ to char.
        /// </summary>
        /// <param name="match">Match</param>
        /// <returns>Replace string</returns>
        public static string DecodeControlCharMatch(Match match)
{
            var underscore = match.Groups[1];
            var c = match.Groups[2];

            // With the prefix present the token is an escaped literal, so only the prefix is
            // dropped and the _x00HH_ text is kept.
            if (!string.IsNullOrEmpty(underscore.Value) && !string.IsNullOrEmpty(c.Value))
            {
                return "_x00" + c.Value + "_";
            }
            else if (!string.IsNullOrEmpty(c.Value))
            {
                // Otherwise the hex pair is parsed with the invariant culture into a code, for
                // example "1f" to 31, and that single character replaces the whole token.
                return Convert.ToString((char)int.Parse(c.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }
            return null;
        }

        public static void ApplyDefaultBorders(CellFormat4 style)
{
            // Fills, in place, any of the four edges whose color flags are None with a white
            // border and line style None.
            AddWhiteBorder(style);
        }

        #region 
        /// <summary>
        /// Covers the edges WriteAllBorders writes as left (naz), right (nba), top (nbb) and bottom
        /// (nbc). A null style or border leaves everything untouched. The change is made on the
        /// CellFormat4 object itself, so code that holds the same object sees the filled edges.
        /// </summary>
        private static void AddWhiteBorder(CellFormat4 style)
{
            if (style != null && style.Border != null)
            {
                // An edge is filled only when nbe.Flags is None, and edges with any color flag
                // keep their data. Flags is set to All after the value, kind and line style, so
                // the edge counts as fully specified once all three are in place.
                if (style.Border.naz.nbe.Flags == ColorComponents.None)
                {
                    style.Border.naz.nbe.Value = ColorValue.f(255, 255, 255).fl;
                    style.Border.naz.nbe.Kind = ColorKind.RGB;
                    style.Border.naz.nbf = BorderLineStyle.None;
                    style.Border.naz.nbe.Flags = ColorComponents.All;
                }

                if (style.Border.nba.nbe.Flags == ColorComponents.None)
                {
                    style.Border.nba.nbe.Value = ColorValue.f(255, 255, 255).fl;
                    style.Border.nba.nbe.Kind = ColorKind.RGB;
                    style.Border.nba.nbf = BorderLineStyle.None;
                    style.Border.nba.nbe.Flags = ColorComponents.All;
                }

                if (style.Border.nbb.nbe.Flags == ColorComponents.None)
                {
                    style.Border.nbb.nbe.Value = ColorValue.f(255, 255, 255).fl;
                    style.Border.nbb.nbe.Kind = ColorKind.RGB;
                    style.Border.nbb.nbf = BorderLineStyle.None;
                    style.Border.nbb.nbe.Flags = ColorComponents.All;
                }

                if (style.Border.nbc.nbe.Flags == ColorComponents.None)
                {
                    style.Border.nbc.nbe.Value = ColorValue.f(255, 255, 255).fl;
                    style.Border.nbc.nbe.Kind = ColorKind.RGB;
                    style.Border.nbc.nbf = BorderLineStyle.None;
                    style.Border.nbc.nbe.Flags = ColorComponents.All;
                }
            }
        }
        #endregion

        #region Validation Write,Analyze 
        public static void WriteDataValidations(Worksheet2 sh, JsonWriter2 wjw, List<CellFormat4> styles)
{
            DataValidationRule v = null;
            // Writes one JSON array with an element per rule in the sheet's DataValidationList.
            wjw.WriteStartArray();
            foreach (DataValidationRule dv in ((DataValidationList)sh.DataValidations).Rules)
            {
                // The object returned by dv.n() is what gets written. Formula operands of dv are
                // rendered with e(..., OutputFormat.General) and stored into it with f, so the
                // JSON carries the rendered formula text.
                v = dv.n();
                // Formula1 and Formula2 are handled independently. An empty rendered string leaves
                // whatever the object from dv.n() already holds for that operand.
                if (dv.ai_ != null && dv.ai_.IsFormula)
                {
                    var f = dv.e(FormulaIndex.Formula1, OutputFormat.General, null, null);
                    if (!string.IsNullOrEmpty(f))
                    {
                        v.f(FormulaIndex.Formula1, f);
                    }
                }
                if (dv.aj_ != null && dv.aj_.IsFormula)
                {
                    var vao = dv.e(FormulaIndex.Formula2, OutputFormat.General, null, null);
                    if (!string.IsNullOrEmpty(vao))
                    {
                        v.f(FormulaIndex.Formula2, vao);
                    }
                }
                WriteDataValidation(v,wjw);
            }
            v = null;
            wjw.WriteEndArray();
        }

        public static void WriteStyleRanges(Worksheet2 _sheet, ReferenceSet tblSet,JsonWriter2 wjw, List<CellFormat4> styles)
{
            // The three passes write cell, row and column entries from tblSet.First, Second and
            // Third into one array. Because tblDupChecker is shared, a key already written in an
            // earlier pass is skipped later, so a cell entry wins over a row or column entry with
            // the same key.
            HashSet<string> tblDupChecker = new HashSet<string>();
            wjw.WriteStartArray();
            WriteStyleRangeEntries(_sheet, tblSet.First.ay(), wjw, styles, ReferenceTarget.Cell, tblDupChecker);
            WriteStyleRangeEntries(_sheet, tblSet.Second.ay(), wjw, styles, ReferenceTarget.Row, tblDupChecker);
            WriteStyleRangeEntries(_sheet, tblSet.Third.ay(), wjw, styles, ReferenceTarget.Column, tblDupChecker);
            wjw.WriteEndArray();
        }

        /// <summary>
        /// Each key is a dash-separated list whose first and last parts are ignored and whose
        /// middle parts are numbers. For example "a-5-20000003-b" takes styles[5] as the format and
        /// item 3 of the cell-type list chosen by type. Each accepted key yields one object through
        /// WriteStyleEntry, named after the full key.
        /// </summary>
        private static void WriteStyleRangeEntries(Worksheet2 sh, IEnumerable<KeyValuePair<string, CalcOperand>> styleEle, JsonWriter2 wjw, List<CellFormat4> styles, ReferenceTarget type, HashSet<string> tblDupChecker)
{
            foreach (var v in styleEle)
            {
                var keys = v.Key.Split('-', StringSplitOptions.None);
                // Split keeps empty parts, so "a--b" has three parts and passes this test. Its
                // empty middle part is then skipped by the IsNullOrEmpty check below. Keys with
                // fewer than three parts, or already seen, produce no output.
                if (keys.Length < 3 || tblDupChecker.Contains(v.Key))
                {
                    continue;
                }
                tblDupChecker.Add(v.Key);
                CellFormatState vao = new CellFormatState();
                // The full key becomes the name property of the object written by WriteStyleEntry.
                vao.FormatCodeText = v.Key;
                GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle namedStyle = null;
                CellStyleOptions dto = null;
                // When several parts fall in the same range, the last one wins, because each
                // assignment replaces the previous value.
                for (int i = 1; i < keys.Length - 1; i++)
                {
                    var key = keys[i];
                    if (!string.IsNullOrEmpty(key))
                    {
                        // int.Parse throws FormatException for a non-numeric part and
                        // OverflowException for one beyond the int range, and nothing here catches
                        // either.
                        int k = int.Parse(key);
                        // Below 10000000 the number indexes styles directly, so an index at or
                        // beyond styles.Count throws ArgumentOutOfRangeException.
                        if (k < 10000000)
                        {
                            var st = styles[k];
                            // ApplyDefaultBorders changes the CellFormat4 held in the styles list.
                            // Later keys that use the same index therefore get borders that are
                            // already filled.
                            ApplyDefaultBorders(st);
                            vao.Format = st;
                        }
                        else if (k < 20000000)
                        {
                            int imageIdx = k - 10000000;
                            IHyperlinks2 vys = sh.Names;
                            if (imageIdx >= 0 && imageIdx < vys.Items.Count)
                            {
                                _ = vys.Items[imageIdx];
                            }
                        }
                        else if (k < 30000000)
                        {
                            // Numbers from 20000000 to 29999999 become an index by subtracting the
                            // offset, for example 20000003 gives 3. The list read depends on type:
                            // e for cells, f for rows and g for columns.
                            int idx = k - 20000000;
                            if (type == ReferenceTarget.Cell)
                            {
                                namedStyle = sh.CellTypes.e.GetValue(idx);
                            }
                            else if (type == ReferenceTarget.Row)
                            {
                                namedStyle = sh.CellTypes.f.GetValue(idx);
                            }
                            else if (type == ReferenceTarget.Column)
                            {
                                namedStyle = sh.CellTypes.g.GetValue(idx);
                            }
                        }
                        else
                        {
                            // 30000000 and above work the same way on the CellStyles lists,
                            // producing the CellStyleOptions passed to WriteStyleEntry as dto.
                            int idx = k - 30000000;
                            if (type == ReferenceTarget.Cell)
                            {
                                dto = sh.CellStyles.e.GetValue(idx);
                            }
                            else if (type == ReferenceTarget.Row)
                            {
                                dto = sh.CellStyles.f.GetValue(idx);
                            }
                            else if (type == ReferenceTarget.Column)
                            {
                                dto = sh.CellStyles.g.GetValue(idx);
                            }
                        }
                    }
                }
                // Called once per accepted key, even when no part matched a range. In that case
                // the object carries the name plus whatever CellTypeJson.WriteCellType and
                // CellStyleJson.WriteCellStyle write for null arguments.
                WriteStyleEntry(sh.Book, vao, wjw, namedStyle, dto);
            }
        }

        public static void WriteRangeAttributes(CellRange5 va, JsonWriter2 wjw)
{
            // Writes {row, col, rowCount, colCount}. ReadRange, ReadSheetRange and
            // ReadRangeFromDictionary read these four keys back.
            wjw.WriteStartObject();
            wjw.WriteProperty(StyleConverter3.RowKey, va.Row);
            wjw.WriteProperty(StyleConverter3.ColKey, va.Column);
            wjw.WriteProperty(StyleConverter3.RowCountKey, va.RowCount);
            wjw.WriteProperty(StyleConverter3.ColCountKey, va.ColumnCount);
            wjw.WriteEndObject();
        }
               

        /// <summary>
        /// Store the style as char code.
        /// </summary>
        public static void WriteCellFormat(SpreadsheetDocument sh, CellFormat4 style, GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle namedStyle, JsonWriter2 writer, bool firstAsBase = false, FontInfo2 parentStyleFont = null)
{
            // A null style writes nothing. Otherwise parts are emitted in the order font,
            // foreColor, fill, formatter, borders, alignment, cell type, each only when its
            // appliedFlags bit is set and the part is not null.
            if (style == null)
            {
                return;
            }
            if ((style.appliedFlags & StyleParts.Font) == StyleParts.Font && style.Font != null)
            {
                // WriteFont gets clear = true and baseFirst = firstAsBase. With firstAsBase set,
                // it merges parentStyleFont, or format 0's font when none is given, into its
                // working font before writing.
                WriteFont(sh.Events.sr, style.Font, writer, true, firstAsBase, parentStyleFont);
                if((style.Font.ncr & FontProperties.Color) == FontProperties.Color)
                {
                    WriteColor(sh ,StyleConverter3.ForeColorKey, style.Font.ncs, writer,false,false,true);
                }
            }
            if ((style.appliedFlags & StyleParts.Fill) == StyleParts.Fill && style.Fill != null)
            {
                WriteFill(sh, style.Fill, writer);
            }
            if ((style.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode && style.FormatCode != null)
            {
                // Unlike WriteStyleElement, this writes a "General" format code as it is.
                writer.WriteProperty(StyleConverter3.FormatterKey, style.FormatCode);
            }
            if ((style.appliedFlags & StyleParts.Border) == StyleParts.Border && style.Border != null)
            {
                WriteAllBorders(sh, style.Border, writer);
            }
            if ((style.appliedFlags & StyleParts.Alignment) == StyleParts.Alignment && style.Alignment != null)
            {
                WriteAlignment(style.Alignment, writer);
            }
            if (namedStyle != null)
            {
                CellTypeJson.WriteCellType(sh, namedStyle, writer);
            }
        }


        /// <summary>
        /// Store the style as json format.
        /// </summary>
        public static void WriteStyleEntry(SpreadsheetDocument sh, CellFormatState style, JsonWriter2 writer, GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle _style = null, CellStyleOptions _ns = null)
{
            // Builds one JSON object: an optional name, the format properties, then cell type and
            // cell style. The last two are called even when _style or _ns is null.
            writer.WriteStartObject();
            if (!string.IsNullOrEmpty(style.FormatCodeText))
            {
                writer.WriteProperty(StyleConverter3.NameKey, style.FormatCodeText);
            }

            CellFormat4 s = style.Format;
            if (s != null)
            {
                // The value computed here is passed in the skipFormatter position of
                // WriteFormatProperties, while its isDgFont parameter receives false. A non-null
                // _ns?.Format?.f therefore leaves the formatter key out, and _ns?.CustomFormatter
                // arrives as styleData.
                bool isDgFont = _ns?.Format?.f != null;
                WriteFormatProperties(sh, s, writer, false, false, _ns?.CustomFormatter, isDgFont);
            }
            
            CellTypeJson.WriteCellType(sh, _style, writer);
            
            CellStyleJson.WriteCellStyle(writer, _ns);
            writer.WriteEndObject();
        }

        internal static void WriteFormatProperties(SpreadsheetDocument sh, CellFormat4 s,JsonWriter2 writer, bool isDgFont = false, bool isClearNull = false, IWorksheetStyleData styleData = null, bool skipFormatter = false)
{
            // Parts are emitted in the order fill, font with foreColor and themeFont, borders,
            // locked, hidden, alignment, formatter, quotePrefix, each gated by appliedFlags.
            IWorkbookModel sheet = sh.Events.sr;
            if ((s.appliedFlags & StyleParts.Fill) == StyleParts.Fill && s.Fill != null)
            {
                WriteFill(sh, s.Fill, writer);
            }
            if ((s.appliedFlags & StyleParts.Font) == StyleParts.Font && s.Font != null)
            {
                // isClearNull becomes WriteFont's clear argument and baseFirst is false, so no
                // base font is merged here. With clear false, a font without a name falls back to
                // format 0's name unless isDgFont is set.
                WriteFont(sheet, s.Font, writer, isClearNull, false, null, isDgFont);
                if ((s.Font.ncr & FontProperties.Color) == FontProperties.Color)
                {
                    WriteColor(sh, StyleConverter3.ForeColorKey, s.Font.ncs, writer, false, false, false);
                }
                if (s.Font.g != ThemeFont.None)
                {
                    // Major is written as "Headings" and any other non-None theme font as "Body".
                    // ApplyThemeFont reads these two words back.
                    writer.WriteProperty(StyleConverter3.ThemeFontKey, s.Font.g == ThemeFont.Major ? "Headings" : "Body");
                }
            }
            if ((s.appliedFlags & StyleParts.Border) == StyleParts.Border)
            {
                // Unlike WriteCellFormat, a flagged but null border is not skipped. A new
                // BorderCollection is created, aqe() is called on it, and it is stored on s, so
                // writing changes the caller's CellFormat4.
                if(s.Border == null)
                {
                    s.Border = new BorderCollection();
                    s.Border.aqe();
                }
                WriteAllBorders(sh, s.Border, writer);
            }
            if ((s.appliedFlags & StyleParts.Protection) == StyleParts.Protection)
            {
                // locked and hidden are separate keys, each written only when its own bit in
                // Protection.Flags is set. An unset bit leaves the key out rather than writing
                // false.
                if ((s.Protection.Flags & ProtectionFlags.Locked) == ProtectionFlags.Locked)
                {
                    writer.WriteProperty(StyleConverter3.LockedKey, s.Protection.IsLocked);
                }
            }
            if ((s.appliedFlags & StyleParts.Protection) == StyleParts.Protection)
            {
                if ((s.Protection.Flags & ProtectionFlags.Hidden) == ProtectionFlags.Hidden)
                {
                    writer.WriteProperty(StyleConverter3.HiddenKey, s.Protection.IsHidden);
                }
            }
            if ((s.appliedFlags & StyleParts.Alignment) == StyleParts.Alignment)
            {
                // Same create-and-store step as for borders: a flagged null alignment becomes a
                // new AlignmentInfo on s before it is written.
                if(s.Alignment == null)
                {
                    s.Alignment = new AlignmentInfo();
                    s.Alignment.aqe();
                }
                WriteAlignment(s.Alignment, writer);
            }
            if ((s.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode && !skipFormatter)
            {
                // Without styleData the formatter is a plain string, and an empty or null format
                // code is written as "General".
                if(styleData == null)
                {
                    if (string.IsNullOrEmpty(s.FormatCode))
                    {
                        writer.WriteProperty(StyleConverter3.FormatterKey, "General");
                    }
                    else
                    {
                        writer.WriteProperty(StyleConverter3.FormatterKey, s.FormatCode);
                    }
                }
                else
                {
                    // With styleData the formatter becomes a nested object. The fields are copied
                    // into a CellFormatWrapper, serialized by StyleJsonSerializer through a
                    // separate Newtonsoft JsonTextWriter into a StringWriter, and the finished
                    // text is inserted with WriteRawValue.
                    var fr = new CellFormatWrapper()
                    {
                        d = new AutoIo.Styles.CellFormatDetails()
                        {
                            TypeName = styleData.Category,
                            CultureName = styleData.Parent,
                            CustomerCultureName = null,
                            FormatCached = styleData.Name,
                            adc = styleData.Properties
                        }
                    };
                    using (StringWriter sw = new StringWriter())
                    {
                        // The inner using closes the JsonTextWriter before sw.ToString() is read.
                        // Closing flushes its pending output, and a StringWriter's text stays
                        // readable after it is closed.
                        using (JsonTextWriter jsonWriter = new JsonTextWriter(sw))
                        {
                            GrapeCity.Documents.Excel.AutoIo.StyleJsonSerializer.WriteCellFormatWrapper(jsonWriter, fr);
                        }

                        writer.WritePropertyName(StyleConverter3.FormatterKey);
                        writer.WriteRawValue(sw.ToString());
                        writer.WriteEmptyProperty();
                    }
                }
            }
            // HasFlag gives the same test as the bitwise checks used for the other parts.
            if (s.appliedFlags.HasFlag(StyleParts.QuotePrefix))
            {
                writer.WriteProperty(StyleConverter3.QuotePrefixKey, s.QuotePrefix);
            }
        }

        /// <summary>
        /// Store the style as char code.
        /// </summary>
        public static void WriteStyleElement(SpreadsheetDocument sh, CellFormat4 style, JsonWriter2 writer, CellStyleOptions _ns = null)
{
            IWorkbookModel sheet = sh.Events.sr;
            // Writes a "style" property whose value is an object. Unlike WriteFormatProperties,
            // the fill goes through WriteBackColor, so only a PatternFill gives output (the as
            // cast turns a gradient into null), and a null border or alignment is skipped rather
            // than created. The cell style from _ns is written even when style is null.
            writer.WritePropertyName(StyleConverter3.StyleKey);
            writer.WriteStartObject();
            if (style != null)
            {
                if ((style.appliedFlags & StyleParts.Fill) == StyleParts.Fill && style.Fill != null)
                {
                    WriteBackColor(sh, style.Fill as PatternFill, writer);
                }
                if ((style.appliedFlags & StyleParts.Font) == StyleParts.Font && style.Font != null)
                {
                    WriteFont(sheet, style.Font, writer, false, false, null);
                    if ((style.Font.ncr & FontProperties.Color) == FontProperties.Color)
                    {
                        WriteColor(sh, StyleConverter3.ForeColorKey, style.Font.ncs, writer, false, false, false);
                    }
                    if (style.Font.g != ThemeFont.None)
                    {
                        writer.WriteProperty(StyleConverter3.ThemeFontKey, style.Font.g == ThemeFont.Major ? "Headings" : "Body");
                    }
                }
                if ((style.appliedFlags & StyleParts.Border) == StyleParts.Border && style.Border != null)
                {
                    WriteAllBorders(sh, style.Border, writer);
                }
                if ((style.appliedFlags & StyleParts.Protection) == StyleParts.Protection)
                {
                    if ((style.Protection.Flags & ProtectionFlags.Locked) == ProtectionFlags.Locked)
                    {
                        writer.WriteProperty(StyleConverter3.LockedKey, style.Protection.IsLocked);
                    }
                }
                if ((style.appliedFlags & StyleParts.Protection) == StyleParts.Protection)
                {
                    if ((style.Protection.Flags & ProtectionFlags.Hidden) == ProtectionFlags.Hidden)
                    {
                        writer.WriteProperty(StyleConverter3.HiddenKey, style.Protection.IsHidden);
                    }
                }
                if ((style.appliedFlags & StyleParts.Alignment) == StyleParts.Alignment && style.Alignment != null)
                {
                    WriteAlignment(style.Alignment, writer);
                }
                if ((style.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode && style.FormatCode != null)
                {
                    // The comparison is an ordinal string equality, so only the exact text
                    // "General" is omitted; "general" in another case is still written.
                    if(style.FormatCode != "General")
                    {
                        writer.WriteProperty(StyleConverter3.FormatterKey, style.FormatCode);
                    }
                }
            }

            CellStyleJson.WriteCellStyle(writer, _ns);

            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }
        /// <summary>
        /// Writes the data validation as json.
        /// </summary>
        /// <param name="ypj">Data validation</param>
        /// <param name="wjw">Json writer</param>
        private static void WriteDataValidation(DataValidationRule ypj, JsonWriter2 wjw)
{
            // A null rule writes nothing. An InvalidFormulaException from ValidatorReader.Write is
            // replaced by a new one whose message adds the text of ypj.k and the original message.
            // Other exception types pass through unchanged.
            if (ypj != null)
            {
                try
                {
                    ValidatorReader kit = new ValidatorReader();
                    kit.Write(ypj, wjw);
                }
                catch (InvalidFormulaException wq)
                {
                    throw new InvalidFormulaException($"The data validation's formula in {ypj.k.ToString()} is invalid! [{wq.Message}]");
                }

            }
        }

        /// <summary>
        /// Ensures that the actual format is set to the specified format; sets it to General if not.
        /// </summary>
        /// <param name="style"></param>
        public static void EnsureGeneralFormat(CellFormat4 style)
{
            // Only a style lacking the FormatCode bit is changed. A style that has the bit keeps
            // its code, even if that code is null or empty.
            if ((style.appliedFlags & StyleParts.FormatCode) != StyleParts.FormatCode)
            {
                style.FormatCode = "General";
                style.appliedFlags = style.appliedFlags | StyleParts.FormatCode;
            }
        }

        public static void WriteBackColor(SpreadsheetDocument sh, PatternFill fill, JsonWriter2 wjw)
{
            // A null fill writes nothing. A pattern type of None writes a null backColor. Any
            // other pattern writes the ncl color, so a patterned fill comes out as a single color.
            if(fill != null)
            {
                if (fill.ncj == PatternType2.None)
                {
                    // The (string)null cast selects the string overload, so the property is
                    // written with a JSON null value.
                    wjw.WriteProperty(StyleConverter3.BackColorKey,(string)null);
                }
                else
                {
                    WriteColor(sh, StyleConverter3.BackColorKey, fill.ncl, wjw, false, true, false);
                }
               
            }
        }

        public static void WriteFill(SpreadsheetDocument sh, SortFormat fill, JsonWriter2 wjw)
{
            // Dispatches on the runtime type. PatternFill and GradientFill3 each have their own
            // writer, and any other SortFormat subtype writes nothing.
            if (fill == null)
            {
                return;
            }

            if (fill is PatternFill)
            {
                PatternFill _f = (PatternFill)fill;
                WritePatternFill(sh, wjw, _f);
            }
            else if (fill is GradientFill3)
            {
                GradientFill3 _gf = (GradientFill3)fill;
                WriteGradientFill(sh, wjw, _gf);
            }
        }

        private static void WriteGradientFill(SpreadsheetDocument sh, JsonWriter2 wjw, GradientFill3 _gf)
{
            // Linear gradients become {degree, stops} with degree taken from _gf.a. Path gradients
            // become {type: "path", left, top, right, bottom, stops}, with the four edges taken
            // from _gf.c, e, d and m in that order. Other gradient types write no backColor.
            if (_gf.ncn == GradientFillType.Linear)
            {
                wjw.WritePropertyName(StyleConverter3.BackColorKey);
                wjw.WriteStartObject();
                wjw.WriteProperty("degree", _gf.a);
                WriteGradientStops(sh, wjw, _gf);
                wjw.WriteEndObject();
            }
            else if (_gf.ncn == GradientFillType.Path)
            {
                wjw.WritePropertyName(StyleConverter3.BackColorKey);
                wjw.WriteStartObject();
                wjw.WriteProperty("type", "path");
                wjw.WriteProperty("left", _gf.c);
                wjw.WriteProperty("top", _gf.e);
                wjw.WriteProperty("right", _gf.d);
                wjw.WriteProperty("bottom", _gf.m);
                WriteGradientStops(sh, wjw, _gf);
                wjw.WriteEndObject();
            }
        }
        
        private static void WritePatternFill(SpreadsheetDocument sh, JsonWriter2 wjw, PatternFill _f)
{
            // Only user-set fills are written. With the pattern type flagged, None gives a null
            // backColor and Solid gives the nck color as a plain string. Any other pattern gives
            // {type, backgroundColor, patternColor}, where type is the int of ToPattern's result:
            // a LightGray pattern writes (int)Pattern.Gray25, with ncl as backgroundColor and nck
            // as patternColor.
            if(_f != null && _f.IsUserSet)
            {
                if ((_f.nci & FillParts.PatterType) == FillParts.PatterType)
                {
                    if (_f.ncj == PatternType2.None)
                    {
                        wjw.WriteProperty(StyleConverter3.BackColorKey, (string)null);
                    }
                    else if (_f.ncj == PatternType2.Solid)
                    {
                        WriteColor(sh, StyleConverter3.BackColorKey, _f.nck, wjw,false,true,true);
                    }
                    else
                    {
                        wjw.WritePropertyName(StyleConverter3.BackColorKey);
                        wjw.WriteStartObject();
                        wjw.WriteProperty("type", Convert.ToInt32(StyleConverter3.ToPattern(_f.ncj)));
                        WriteColor(sh, "backgroundColor", _f.ncl, wjw, false, true);
                        WriteColor(sh, "patternColor", _f.nck, wjw, false, true);
                        wjw.WriteEndObject();
                    }
                }
                else if ((_f.nci & FillParts.Background) == FillParts.Background)
                {
                    WriteColor(sh, StyleConverter3.BackColorKey, _f.ncl, wjw, false, true, true);
                }
                else if ((_f.nci & FillParts.Foreground) == FillParts.Foreground)
                {
                    WriteColor(sh, StyleConverter3.BackColorKey, _f.nck, wjw, false, true, true);
                }
            }
        }

        public static Pattern ToPattern(PatternType2 patternType)
{
            // Each PatternType2 case maps to one Pattern, and FromPattern reverses these pairs.
            // Values outside the list give Pattern.None.
            switch (patternType)
            {
                case PatternType2.DarkVertical:
                    return Pattern.Vertical;
                case PatternType2.DarkUp:
                    return Pattern.Up;
                case PatternType2.None:
                    return Pattern.None;
                case PatternType2.Solid:
                    return Pattern.Solid;
                case PatternType2.MediumGray:
                    return Pattern.Gray50;
                case PatternType2.DarkGray:
                    return Pattern.Gray75;
                case PatternType2.LightGray:
                    return Pattern.Gray25;
                case PatternType2.DarkHorizontal:
                    return Pattern.Horizontal;
                case PatternType2.DarkDown:
                    return Pattern.Down;
                case PatternType2.DarkGrid:
                    return Pattern.Checker;
                case PatternType2.DarkTrellis:
                    return Pattern.SemiGray75;
                case PatternType2.LightHorizontal:
                    return Pattern.LightHorizontal;
                case PatternType2.LightVertical:
                    return Pattern.LightVertical;
                case PatternType2.LightDown:
                    return Pattern.LightDown;
                case PatternType2.LightUp:
                    return Pattern.LightUp;
                case PatternType2.LightGrid:
                    return Pattern.Grid;
                case PatternType2.LightTrellis:
                    return Pattern.CrissCross;
                case PatternType2.Gray125:
                    return Pattern.Gray16;
                case PatternType2.Gray0625:
                    return Pattern.Gray8;
                default:
                    return Pattern.None;
            }
        }

        public static PatternType2 FromPattern(Pattern pattern)
{
            // Inverse of ToPattern for the shared pairs. Automatic maps to Solid, so
            // ToPattern(FromPattern(Pattern.Automatic)) returns Pattern.Solid. Both gradient
            // patterns and unlisted values map to None.
            switch (pattern)
            {
                case Pattern.Vertical:
                    return PatternType2.DarkVertical;
                case Pattern.Up:
                    return PatternType2.DarkUp;
                case Pattern.None:
                    return PatternType2.None;
                case Pattern.Horizontal:
                    return PatternType2.DarkHorizontal;
                case Pattern.Gray75:
                    return PatternType2.DarkGray;
                case Pattern.Gray50:
                    return PatternType2.MediumGray;
                case Pattern.Gray25:
                    return PatternType2.LightGray;
                case Pattern.Down:
                    return PatternType2.DarkDown;
                case Pattern.Automatic:
                    return PatternType2.Solid;
                case Pattern.Solid:
                    return PatternType2.Solid;
                case Pattern.Checker:
                    return PatternType2.DarkGrid;
                case Pattern.SemiGray75:
                    return PatternType2.DarkTrellis;
                case Pattern.LightHorizontal:
                    return PatternType2.LightHorizontal;
                case Pattern.LightVertical:
                    return PatternType2.LightVertical;
                case Pattern.LightDown:
                    return PatternType2.LightDown;
                case Pattern.LightUp:
                    return PatternType2.LightUp;
                case Pattern.Grid:
                    return PatternType2.LightGrid;
                case Pattern.CrissCross:
                    return PatternType2.LightTrellis;
                case Pattern.Gray16:
                    return PatternType2.Gray125;
                case Pattern.Gray8:
                    return PatternType2.Gray0625;
                case Pattern.LinearGradient:
                    return PatternType2.None;
                case Pattern.RectangularGradient:
                    return PatternType2.None;
                default:
                    return PatternType2.None;

            }
        }

        private static void WriteGradientStops(SpreadsheetDocument sh, JsonWriter2 wjw, GradientFill3 _gf)
{
            // Writes "stops" as an array of {position, color} objects in the order of _gf.n, with
            // each color written through WriteColor with isApha true.
            wjw.WritePropertyName("stops");
            wjw.WriteStartArray();
            foreach (GradientStop3 stop in _gf.n)
            {
                wjw.WriteStartObject();
                wjw.WriteProperty("position", stop.nco);
                WriteColor(sh, "color", stop.ncp, wjw, false, true);
                wjw.WriteEndObject();
            }
            wjw.WriteEndArray();
        }

        public static void WriteBackgroundFill(SpreadsheetDocument sh, PatternFill _f, JsonWriter2 wjw)
{
            // A reduced WritePatternFill that writes a single color. A flagged None pattern gives
            // null, and otherwise the background color is preferred over the foreground color. A
            // flagged pattern other than None with neither color flag writes nothing, and a fill
            // that is not user-set is ignored.
            if (_f != null && _f.IsUserSet)
            {
                if ((_f.nci & FillParts.PatterType) == FillParts.PatterType && _f.ncj == PatternType2.None)
                {
                    wjw.WriteProperty(StyleConverter3.BackColorKey, (string)null);
                }
                else if ((_f.nci & FillParts.Background) == FillParts.Background)
                {
                    WriteColor(sh, StyleConverter3.BackColorKey, _f.ncl, wjw, false, true, true);
                }
                else if ((_f.nci & FillParts.Foreground) == FillParts.Foreground)
                {
                    WriteColor(sh, StyleConverter3.BackColorKey, _f.nck, wjw, false, true, true);
                }
            }
        }

        public static void WriteColor(SpreadsheetDocument sh, string type, ThemeColor2 color, JsonWriter2 wjw, bool isDefultStyle = false, bool isApha = true, bool byUserSet = false)
{
            // Writes one property named type, chosen by color.Kind. Theme colors become an rgb()
            // string resolved through the workbook theme when isDefultStyle is set, otherwise a
            // theme name. RGB colors are unpacked with ColorValue.b and tinted, Index colors go
            // through sheet.ConvertUnits, and any other Kind writes nothing, so the key is absent.
            IWorkbookModel sheet = sh.Events.sr;
            if (color.Kind == ColorKind.Theme)
            {
                if (isDefultStyle)
                {
                    var tcolor = sh.Events.WorkbookTheme.vh.m[(ThemeColor)color.Value];

                    wjw.WriteProperty(type, StyleConverter3.ToRgbString(tcolor, color.Tint));
                }
                else
                {
                    // Example: Value 5 with Tint 0.6 writes "Accent 2 60", and Value 1 with Tint 0
                    // writes "Text 1".
                    wjw.WriteProperty(type, StyleConverter3.GetThemeColorName((int)color.Value, color.Tint));
                }
            }
            else if (color.Kind == ColorKind.RGB)
            {
                wjw.WriteProperty(type, StyleConverter3.ToRgbString(ColorValue.b(color.Value), color.Tint));
            }
            else if (color.Kind == ColorKind.Index)
            {
                var t = sheet.ConvertUnits(color.Value, color.Tint);
                wjw.WriteProperty(type, StyleConverter3.ToRgbString(t, color.Tint));
            }
            else if (color.Kind == ColorKind.Auto)
            {
                // isApha picks AutoColors.a when true and AutoColors.b otherwise. The tint is
                // forced to 0 for automatic colors.
                wjw.WriteProperty(type, StyleConverter3.ToRgbString(isApha ? AutoColors.a : AutoColors.b, 0));               
            }
        }

        public static void WriteColorFormat(SpreadsheetDocument sh, string type, IColorFormat color, JsonWriter2 wjw, bool isDefultStyle = false, bool isApha = true, bool byUserSet = false)
{
            // Makes the same choices as WriteColor for an IColorFormat, keyed on ColorType and
            // using TintAndShade as the tint. For any unlisted color type, a null value is written
            // unless byUserSet is true, in which case the key is left out.
            if (color.ColorType == SolidColorType.Theme)
            {
                if (isDefultStyle)
                {
                    var tcolor = sh.Events.WorkbookTheme.vh.m[color.ObjectThemeColor];

                    wjw.WriteProperty(type, StyleConverter3.ToRgbString(tcolor, color.TintAndShade));
                }
                else
                {
                    wjw.WriteProperty(type, StyleConverter3.GetThemeColorName((int)color.ObjectThemeColor, color.TintAndShade));
                }
            }
            else if (color.ColorType == SolidColorType.RGB)
            {
                wjw.WriteProperty(type, StyleConverter3.ToRgbString(ColorValue.b(color.RGB.ToArgb()), color.TintAndShade));
            }
            else if (color.ColorType == SolidColorType.Automatic)
            {
                wjw.WriteProperty(type, StyleConverter3.ToRgbString(isApha ? AutoColors.a : AutoColors.b, 0));
            }
            else
            {
                if (!byUserSet)
                {
                    wjw.WriteProperty(type, (string)null);
                }
            }
        }

        public static void WriteFont(IWorkbookModel sheet, FontInfo2 font, JsonWriter2 wjw, bool clear = false, bool baseFirst = false, FontInfo2 _baseFont = null, bool isDgFont = false, bool isDefineFont = false)
{
            // Writes a CSS-like shorthand under font, then, unless isDefineFont is set, fontStyle,
            // fontWeight, fontSize and fontFamily, and finally textDecoration. Everything below
            // reads the object returned by font.Clone().
            FontInfo2 _f = font.Clone();
            
            // A base font is merged through aqg only when both clear and baseFirst are true. The
            // base is _baseFont, or format 0's font when none is given and isDgFont is false. With
            // isDgFont true and no _baseFont, aqg receives null.
            if (clear && baseFirst)
            {
                FontInfo2 baseFont = _baseFont;
                if (!isDgFont && baseFont == null)
                {
                    baseFont = sheet.GetFormatAt(0).Font;
                }
                _f.aqg(baseFont, false);
            }

            // Shorthand example: italic flagged and true, bold flagged and false, r = 11, ncu =
            // "My Font", family flagged with ncv = 2 gives "italic normal 11pt 'My
            // Font',sans-serif". When italic is not flagged the text starts with a space, as in "
            // bold 11pt Sans".
            string font_value = "";
            if ((_f.ncr & FontProperties.Italic) == FontProperties.Italic)
            {
                if (_f.i)
                {
                    font_value += "italic";
                }
                else
                {
                    font_value += "normal";
                }
            }

            if ((_f.ncr & FontProperties.Bold) == FontProperties.Bold)
            {
                if (_f.h)
                {
                    font_value += " bold";
                }
                else
                {
                    font_value += " normal";
                }
            }

            // With clear false the size is always added, even a zero size as "0pt". With clear
            // true only a positive size is added.
            if (!clear || _f.r > 0)
            {
                font_value += " " + _f.r.ToString(FormatContext.e) + "pt";
            }

            if (!string.IsNullOrEmpty(_f.ncu))
            {
                // Names containing a space are wrapped in single quotes. ParseFontShorthand
                // rejoins the space-split pieces, and UnquoteName strips the quotes again.
                font_value += " " + (_f.ncu.Contains(" ") ? "'" + _f.ncu + "'" : _f.ncu);
            }
            else if (!clear && !isDgFont)
            {
                CellFormat4 sty = sheet.GetFormatAt(0);
                font_value += " " + (sty.Font.ncu.Contains(" ") ? "'" + sty.Font.ncu + "'" : sty.Font.ncu);
            }

            if ((_f.ncr & FontProperties.Family) == FontProperties.Family)
            {
                // The generic family is appended after a comma only for codes 1 to 5.
                // FontFamilyName returns null for any other code, including 0.
                string fm = StyleConverter3.FontFamilyName(_f.ncv);
                if (fm != null)
                {
                    font_value += ("," + fm);
                }
            }

            // The shorthand can be empty only when clear is true, since otherwise the size is
            // always added. An empty shorthand is not written.
            if (!string.IsNullOrEmpty(font_value))
            {
                wjw.WriteProperty(StyleConverter3.FontKey, font_value);
            }

            // These keys repeat the shorthand's parts. fontFamily carries the bare name, without
            // quotes or a generic family.
            if (!isDefineFont)
            {
                if ((_f.ncr & FontProperties.Italic) == FontProperties.Italic)
                {
                    wjw.WriteProperty("fontStyle", _f.i ? "italic" : "normal");

                }

                if ((_f.ncr & FontProperties.Bold) == FontProperties.Bold)
                {
                    wjw.WriteProperty("fontWeight", _f.h ? "bold" : "normal");
                }

                if (!clear || _f.r > 0)
                {
                    // fontSize follows the same rule as the size in the shorthand: always written
                    // when clear is false, otherwise only when positive.
                    wjw.WriteProperty("fontSize", _f.r.ToString(FormatContext.e) + "pt");
                }

                if (!string.IsNullOrEmpty(_f.ncu))
                {
                    wjw.WriteProperty("fontFamily", _f.ncu);
                }
                else if (!clear && !isDgFont)
                {
                    CellFormat4 sty = sheet.GetFormatAt(0);
                    wjw.WriteProperty("fontFamily", sty.Font.ncu);
                }
            }
            

            // textDecoration is a bit set: 1 single underline, 8 double, 16 single accounting, 32
            // double accounting, and 2 when k is set. ApplyUnderlineFlags decodes the same bits.
            int decoration = 0;
            if(_f.j != UnderlineType.None)
            {
                if(_f.j == UnderlineType.Single)
                {
                    decoration = decoration | 1;
                }
                else if (_f.j == UnderlineType.Double)
                {
                    decoration = decoration | 8;
                }
                else if (_f.j == UnderlineType.SingleAccounting)
                {
                    decoration = decoration | 16;
                }
                else if (_f.j == UnderlineType.DoubleAccounting)
                {
                    decoration = decoration | 32;
                }

            }

            // k adds 2 whatever the underline type, so a double underline with k set gives 8 | 2 =
            // 10.
            if (_f.k)
            {
                decoration = decoration | 2;
            }

            // The value is also written as 0 when the Underline flag is set, so an explicit "no
            // underline" reaches ApplyUnderlineFlags, which turns 0 into flagged None underline
            // and no strike.
            if(decoration > 0 || (_f.ncr & FontProperties.Underline) == FontProperties.Underline )
            {
                wjw.WriteProperty(StyleConverter3.TextDecorationKey, decoration);
            }
        }

        public static string BuildFontValue(IWorkbookModel sheet, FontInfo2 font)
{
            // Builds the same shorthand as WriteFont's font property without writing anything. The
            // size appears only when positive, and a font without a name takes format 0's font
            // name from sheet.
            string result = "";
            if ((font.ncr & FontProperties.Italic) == FontProperties.Italic)
            {
                if (font.i)
                {
                    result += "italic";
                }
                else
                {
                    result += "normal";
                }
            }

            if ((font.ncr & FontProperties.Bold) == FontProperties.Bold)
            {
                if (font.h)
                {
                    result += " bold";
                }
                else
                {
                    result += " normal";
                }
            }
            if(font.r > 0)
            {
                result += " " + font.r.ToString(FormatContext.e) + "pt";
            }
            if (!string.IsNullOrEmpty(font.ncu))
            {
                result += " " + (font.ncu.Contains(" ") ? "'" + font.ncu + "'" : font.ncu);
            }
            else
            {
                CellFormat4 sty =sheet.GetFormatAt(0);
                result += " " + (sty.Font.ncu.Contains(" ") ? "'" + sty.Font.ncu + "'" : sty.Font.ncu);
            }
           

            if ((font.ncr & FontProperties.Family) == FontProperties.Family)
            {
               string fm = StyleConverter3.FontFamilyName(font.ncv);
                if (fm != null)
                {
                    result += ("," + fm);
                }
            }
            return result;
        }

        public static string BuildFontValueNoName(FontInfo2 font)
{
            // Same as BuildFontValue but with no workbook to consult. A font without a name gets
            // no name part, so italic and bold flagged true with r = 12 give "italic bold 12pt".
            string result = "";
            if ((font.ncr & FontProperties.Italic) == FontProperties.Italic)
            {
                if (font.i)
                {
                    result += "italic";
                }
                else
                {
                    result += "normal";
                }
            }

            if ((font.ncr & FontProperties.Bold) == FontProperties.Bold)
            {
                if (font.h)
                {
                    result += " bold";
                }
                else
                {
                    result += " normal";
                }
            }

            if (font.r > 0)
            {
                result += " " + font.r.ToString(FormatContext.e) + "pt";
            }
            
            if (!string.IsNullOrEmpty(font.ncu))
            {
                result += " " + (font.ncu.Contains(" ") ? "'" + font.ncu + "'" : font.ncu);
            }
            

            if ((font.ncr & FontProperties.Family) == FontProperties.Family)
            {
                string fm = StyleConverter3.FontFamilyName(font.ncv);
                if (fm != null)
                {
                    result += ("," + fm);
                }
            }
            return result;
        }

        /// <summary>
		/// Upconverts integer font family value to built-in CSS definitions.
		/// </summary>
		/// <param name="fontFamily">integer font family value</param>
		/// <returns>CSS definition</returns>
        public static string FontFamilyName(int fontFamily)
{
            // Codes 1 to 5 map to serif, sans-serif, monospace, cursive and fantasy. Any other
            // code returns null, and the font writers then omit the generic family.
            string family = null;
            switch (fontFamily)
            {
                case 1:
                    {
                        family = "serif";
                        break;
                    }
                case 2:
                    {
                        family = "sans-serif";
                        break;
                    }
                case 3:
                    {
                        family = "monospace";
                        break;
                    }
                case 4:
                    {
                        family = "cursive";
                        break;
                    }
                case 5:
                    {
                        family = "fantasy";
                        break;
                    }
            }
            return family;
        }

        /// <summary>
        /// Convert css font family to int.
        /// </summary>
        /// <param name="fontFamily"></param>
        public static int FontFamilyId(string fontFamily)
{
            // Inverse of FontFamilyName. Matching is exact and case-sensitive, so "Serif" or "
            // serif" gives 0, as does an unknown name.
            int family = 0;
            switch (fontFamily)
            {
                case "serif":
                    {
                        family = 1;
                        break;
                    }
                case "sans-serif":
                    {
                        family = 2;
                        break;
                    }
                case "monospace":
                    {
                        family = 3;
                        break;
                    }
                case "cursive":
                    {
                        family = 4;
                        break;
                    }
                case "fantasy":
                    {
                        family = 5;
                        break;
                    }
            }
            return family;
        }

        #region Border
        //serialize
        internal static void WriteBorderSection(SpreadsheetDocument sh, BorderCollection border,JsonWriter2 zhi)
{

            // Writes the six straight edges in the form produced by WriteBorderSide (borderColor,
            // borderStyle name, borderWidth). Unlike WriteAllBorders, no diagonals are written.
            WriteBorderSides(sh, border, zhi);

        }

        private static void WriteBorderSides(SpreadsheetDocument sh, BorderCollection border,JsonWriter2 zhi)
{
            // Each edge is written only when its bit is present in border.nay and its nbd is not
            // None. The order left, top, right, bottom, horizontal, vertical fixes the property
            // order in the output.
            if ((border.nay & BorderSides.Left) == BorderSides.Left)
            {
                if (border.naz.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderLeftKey);
                    WriteBorderSide(sh, border.naz, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            if ((border.nay & BorderSides.Top) == BorderSides.Top)
            {
                if (border.nbb.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderTopKey);
                    WriteBorderSide(sh, border.nbb, zhi);
                    zhi.WriteEmptyProperty();
                }
            }

            if ((border.nay & BorderSides.Right) == BorderSides.Right)
            {
                if (border.nba.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderRightKey);
                    WriteBorderSide(sh, border.nba, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            if ((border.nay & BorderSides.Bottom) == BorderSides.Bottom)
            {
                if (border.nbc.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderBottomKey);
                    WriteBorderSide(sh, border.nbc, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            if ((border.nay & BorderSides.Horizontal) == BorderSides.Horizontal)
            {
                if (border.f.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderHorizontalKey);
                    WriteBorderSide(sh, border.f, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            if ((border.nay & BorderSides.Vertical) == BorderSides.Vertical)
            {
                if (border.g.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderVerticalKey);
                    WriteBorderSide(sh, border.g, zhi);
                    zhi.WriteEmptyProperty();
                }

            }
        }

        private static void WriteBorderSide(SpreadsheetDocument sh, BorderEdge line, JsonWriter2 zhi)
{

            zhi.WriteStartObject();
            // A None line becomes {borderWidth: 0} with no color or style. Any other line gets its
            // color, its style name from GetBorderStyleName and a width from GetBorderWidth, so
            // Medium gives {borderColor, borderStyle: "medium", borderWidth: 2}.
            if (line.nbf == BorderLineStyle.None)
            {
                zhi.WriteProperty(StyleConverter3.BorderWidthKey, 0);
            }
            else
            {
                // Border colors are written with isApha false, which for an automatic color
                // selects AutoColors.b.
                WriteColor(sh, StyleConverter3.BorderColorKey, line.nbe, zhi, false, false, true);
                zhi.WriteProperty(StyleConverter3.BorderStyleKey, StyleConverter3.GetBorderStyleName(line.nbf));
                zhi.WriteProperty(StyleConverter3.BorderWidthKey, StyleConverter3.GetBorderWidth(line.nbf));
            }

            zhi.WriteEndObject();
        }

        private static int GetBorderWidth(BorderLineStyle style)
{
            // Groups line styles into widths 1, 2 and 3. Dashed, Dotted, Hair, DashDot and
            // DashDotDot give 1; the Medium styles and SlantDashDot give 2; Thick and Double give
            // 3. Thin and anything else fall to the default of 1.
            int intstyle;
            switch (style)
            {
                case BorderLineStyle.Dashed:
                case BorderLineStyle.Dotted:
                case BorderLineStyle.Hair:
                case BorderLineStyle.DashDot:
                case BorderLineStyle.DashDotDot:
                    intstyle = 1;
                    break;
                case BorderLineStyle.Medium:
                case BorderLineStyle.MediumDashed:
                case BorderLineStyle.MediumDashDot:
                case BorderLineStyle.MediumDashDotDot:
                case BorderLineStyle.SlantDashDot:
                    intstyle = 2;
                    break;
                case BorderLineStyle.Thick:
                case BorderLineStyle.Double:
                    intstyle = 3;
                    break;
                default:
                    intstyle = 1;
                    break;

            }
            return intstyle;
        }

        public static void WriteAllBorders(SpreadsheetDocument sh, BorderCollection border,JsonWriter2 zhi)
{
            // Writes each present edge as {color, style}, with the numeric style code from
            // FromBorderLineStyle. The edge order is left, top, right, bottom, horizontal,
            // vertical, then the diagonals.
            if ((border.nay & BorderSides.Left) == BorderSides.Left)
            {
                if (border.naz.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderLeftKey);
                    WriteBorderLine(sh, border.naz, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            if ((border.nay & BorderSides.Top) == BorderSides.Top)
            {
                if (border.nbb.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderTopKey);
                    WriteBorderLine(sh, border.nbb, zhi);
                    zhi.WriteEmptyProperty();
                }
            }

            if ((border.nay & BorderSides.Right) == BorderSides.Right)
            {
                if (border.nba.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderRightKey);
                    WriteBorderLine(sh, border.nba, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            if ((border.nay & BorderSides.Bottom) == BorderSides.Bottom)
            {
                if (border.nbc.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderBottomKey);
                    WriteBorderLine(sh, border.nbc, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            if ((border.nay & BorderSides.Horizontal) == BorderSides.Horizontal)
            {
                if (border.f.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderHorizontalKey);
                    WriteBorderLine(sh, border.f, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            if ((border.nay & BorderSides.Vertical) == BorderSides.Vertical)
            {
                if (border.g.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName(StyleConverter3.BorderVerticalKey);
                    WriteBorderLine(sh, border.g, zhi);
                    zhi.WriteEmptyProperty();
                }

            }

            // Both diagonals are written from the same edge, border.h. diagonalDown needs the
            // DiagonalDown bit and border.i, and diagonalUp needs the DiagonalUp bit and border.j,
            // so a cell with both gets two identical line objects.
            if ((border.nay & BorderSides.DiagonalDown) == BorderSides.DiagonalDown && border.i)
            {
                if (border.h.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName("diagonalDown");
                    WriteBorderLine(sh, border.h, zhi);
                    zhi.WriteEmptyProperty();
                }

            }         
            if((border.nay & BorderSides.DiagonalUp) == BorderSides.DiagonalUp && border.j)
            {
                if (border.h.nbd != BorderPartFlags.None)
                {
                    zhi.WritePropertyName("diagonalUp");
                    WriteBorderLine(sh, border.h, zhi);
                    zhi.WriteEmptyProperty();
                }
            }
        }

        public static void WriteBorderLine(SpreadsheetDocument sh, BorderEdge border,JsonWriter2 zhi)
{
            zhi.WriteStartObject();
            WriteColor(sh, StyleConverter3.ColorKey, border.nbe, zhi, false, false, false);
            // style carries the numeric code, whereas borderStyle in WriteBorderSide carries a
            // name from GetBorderStyleName.
            zhi.WriteProperty(StyleConverter3.StyleKey, StyleConverter3.FromBorderLineStyle(border.nbf));
            zhi.WriteEndObject();
        }

        private static string GetBorderStyleName(BorderLineStyle style)
{
            // The names match ParseBorderStyleName's cases, so each of the fourteen listed styles
            // round-trips. The "solid" default is returned only for values outside the list, and
            // ParseBorderStyleName reads it back as Thin.
            string result = "solid";
            switch (style)
            {
                case BorderLineStyle.Dashed:
                    result = "dashed";
                    break;
                case BorderLineStyle.Dotted:
                    result = "dotted";
                    break;
                case BorderLineStyle.Thick:
                    result = "thick";
                    break;
                case BorderLineStyle.Double:
                    result = "double";
                    break;
                case BorderLineStyle.Hair:
                    result = "hair";
                    break;
                case BorderLineStyle.MediumDashed:
                    result = "mediumDashed";
                    break;
                case BorderLineStyle.DashDot:
                    result = "dashDot";
                    break;
                case BorderLineStyle.MediumDashDot:
                    result = "mediumDashDot";
                    break;
                case BorderLineStyle.DashDotDot:
                    result = "dashDotDot";
                    break;
                case BorderLineStyle.MediumDashDotDot:
                    result = "mediumDashDotDot";
                    break;
                case BorderLineStyle.SlantDashDot:
                    result = "slantedDashDot";
                    break;
                case BorderLineStyle.Medium:
                    result = "medium";
                    break;
                case BorderLineStyle.Thin:
                    result = "thin";
                    break;
                case BorderLineStyle.None:
                    result = "empty";
                    break;
            }
            return result;
        }

        public static BorderLineStyle ParseBorderStyleName(string style)
{
            // Unknown names, including "solid" and null, give Thin. Matching is case-sensitive, so
            // "Thick" also gives Thin.
            BorderLineStyle result = BorderLineStyle.Thin;
            switch (style)
            {
                case "empty":
                    result = BorderLineStyle.None; break;
                case "hair":
                    result = BorderLineStyle.Hair; break;
                case "slantedDashDot":
                    result = BorderLineStyle.SlantDashDot; break;
                case "dotted":
                    result = BorderLineStyle.Dotted; break;
                case "mediumDashDot":
                    result = BorderLineStyle.MediumDashDot; break;
                case "mediumDashDotDot":
                    result = BorderLineStyle.MediumDashDotDot; break;
                case "dashDotDot":
                    result = BorderLineStyle.DashDotDot; break;
                case "mediumDashed":
                    result = BorderLineStyle.MediumDashed; break;
                case "dashDot":
                    result = BorderLineStyle.DashDot; break;
                case "medium":
                    result = BorderLineStyle.Medium; break;
                case "dashed":
                    result = BorderLineStyle.Dashed; break;
                case "thick":
                    result = BorderLineStyle.Thick; break;
                case "thin":
                    result = BorderLineStyle.Thin; break;
                case "double":
                    result = BorderLineStyle.Double; break;
            }
            return result;
        }
        #endregion

        #region Align

        public static void WriteAlignment(AlignmentInfo alignment, JsonWriter2 wjw)
{
            // hAlign and vAlign carry the numeric codes from FromHorizontalAlignment and
            // FromVerticalAlignment. Each is written only when its bit in nat is set.
            if ((alignment.nat & AlignmentProperties.HAlignment) == AlignmentProperties.HAlignment)
            {
                wjw.WriteProperty(StyleConverter3.HAlignKey, StyleConverter3.FromHorizontalAlignment(alignment.nau));
            }
            if ((alignment.nat & AlignmentProperties.VAlignment) == AlignmentProperties.VAlignment)
            {
                wjw.WriteProperty(StyleConverter3.VAlignKey, StyleConverter3.FromVerticalAlignment(alignment.nav));
            }
            if ((alignment.nat & AlignmentProperties.Indent) == AlignmentProperties.Indent)
            {
                // textIndent is naw written as it is.
                wjw.WriteProperty(StyleConverter3.TextIndentKey, alignment.naw);
            }

            // Justify or Distributed in either direction forces wordWrap true, whether or not
            // WrapText is flagged. This test reads nau and nav even when their bits in nat are
            // unset.
            if(alignment.nau == HorizontalAlignment.Justify || alignment.nau == HorizontalAlignment.Distributed
                || alignment.nav == VerticalAlignment.Justify || alignment.nav == VerticalAlignment.Distributed)
            {
                wjw.WriteProperty(StyleConverter3.WordWrapKey, true);
            }
            else if ((alignment.nat & AlignmentProperties.WrapText) == AlignmentProperties.WrapText)
            {
                wjw.WriteProperty(StyleConverter3.WordWrapKey, alignment.nax);
            }
            
            if ((alignment.nat & AlignmentProperties.ShrinkToFit) == AlignmentProperties.ShrinkToFit)
            {
                wjw.WriteProperty(StyleConverter3.ShrinkToFitKey, alignment.f);
            }
            
            // Rotation: 255 writes isVerticalText true. 0 writes isVerticalText false plus
            // textOrientation 0. 1 to 90 is written as it is, and values above 90 become 90 minus
            // the value, so 135 becomes -45 and 180 becomes -90.
            if ((alignment.nat & AlignmentProperties.TextRotation) == AlignmentProperties.TextRotation)
            {
                if (alignment.g == 255)
                {
                    wjw.WriteProperty(StyleConverter3.IsVerticalTextKey, true);
                }
                else if (alignment.g == 0)
                {
                    wjw.WriteProperty(StyleConverter3.IsVerticalTextKey, false);
                    wjw.WriteProperty(StyleConverter3.TextOrientationKey, 0);
                }
                else
                {
                    if (alignment.g != 0)
                    {
                        if (alignment.g > 90)
                        {
                            wjw.WriteProperty(StyleConverter3.TextOrientationKey, (int)(-(alignment.g) + 90));
                        }
                        else
                        {
                            wjw.WriteProperty(StyleConverter3.TextOrientationKey, (int)alignment.g);
                        }
                        
                    }
                }
            }
        }

        #endregion
        
        public static void WriteRangeArray(CellRange5 ypj, JsonWriter2 wjw)
{
            // Produces the same four-key object as WriteRangeAttributes, using WritePropertyName,
            // WriteValue and WriteEmptyProperty in place of WriteProperty.
            wjw.WriteStartObject();
            wjw.WritePropertyName(StyleConverter3.RowKey);
            wjw.WriteValue(ypj.Row);
            wjw.WriteEmptyProperty();
            wjw.WritePropertyName(StyleConverter3.ColKey);
            wjw.WriteValue(ypj.Column);
            wjw.WriteEmptyProperty();
            wjw.WritePropertyName(RowCountKey);
            wjw.WriteValue(ypj.RowCount);
            wjw.WriteEmptyProperty();
            wjw.WritePropertyName(ColCountKey);
            wjw.WriteValue(ypj.ColumnCount);
            wjw.WriteEmptyProperty();
            wjw.WriteEndObject();
        }
        
        public static void WritePlacement(Shape2 aa, JsonWriter2 wjw)
{
            // Only false flags are written. FreeFloating writes dynamicMove and dynamicSize as
            // false, Move writes only dynamicSize false, and MoveAndSize writes nothing.
            // GetPlacement(true, true) gives MoveAndSize, matching the empty output when absent
            // flags are read as true.
            switch (aa.PlacementOption)
            {
                case Placement.FreeFloating:
                    wjw.WriteProperty("dynamicMove", false);
                    wjw.WriteProperty("dynamicSize", false);
                    break;
                case Placement.Move:
                    wjw.WriteProperty("dynamicSize", false);
                    break;
                case Placement.MoveAndSize:
                    break;
            }
        }

        #endregion
        #region 

        public static Placement GetPlacement(bool dynamicMove, bool dynamicSize)
{
            // dynamicMove is looked at only when dynamicSize is false. (false, true) still gives
            // MoveAndSize, (true, false) gives Move, and (false, false) gives FreeFloating.
            Placement pmt = Placement.MoveAndSize;
            if(!dynamicSize)
            {
                pmt = Placement.Move;
                if(!dynamicMove)
                {
                    pmt = Placement.FreeFloating;
                }
            }
            return pmt;
        }

        public static void WriteShapeBounds(Drawing.OOModels.DrawingAnchor shapeInfo, double cw, double ch, JsonWriter2 writer)
{
            double left = 0;
            double top = 0;
            double width = 0;
            double height = 0;

            // For a UserShape both corners come from its c and d anchors scaled by cw and ch, and
            // the size is the far corner minus the near one. Anchors (0.1, 0.2) and (0.5, 0.6)
            // with cw = 400 and ch = 300 give x 40, y 60, width 160, height 120.
            if (shapeInfo is UserShape)
            {
                UserShape _f = shapeInfo as UserShape;
                left = _f.c.c * cw;
                top = _f.c.d * ch;
                width = _f.d.c * cw - left;
                height = _f.d.d * ch - top;
            }
            else
            {
                // Any other anchor is cast to UserShapeEntryModel. Its position is scaled by cw
                // and ch as above, but its size is converted from _f.d with EmuToPoints and then
                // PixelsToPoints instead of being scaled.
                UserShapeEntryModel _f = shapeInfo as UserShapeEntryModel;
                left = _f.b.c * cw;
                top = _f.b.d * ch;
                width = FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(_f.d.c));
                height = FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(_f.d.d));
            }
            writer.WriteProperty("x", left);
            writer.WriteProperty("y", top);
            writer.WriteProperty("width", width);
            writer.WriteProperty("height", height);
        }
        #endregion
        #region ConditionFilter.cs
        /// <summary>
        /// remove prefix '=' string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string StripFormulaPrefix(string text)
{
            // Removes at most one leading '=', compared ordinally. "=SUM(A1)" gives "SUM(A1)",
            // "==1" gives "=1", and text without a leading '=' is returned unchanged. A null text
            // throws NullReferenceException.
            if (!text.StartsWith("=", StringComparison.Ordinal))
                return text;
            return text.Substring(1);
        }

        public static int ToCfOperatorCode(ValidationOperator2 _operator)
{
            // Codes: Equal 0, NotEqual 1, GreaterThan 2, GreaterThanOrEqual 3, LessThan 4,
            // LessThanOrEqual 5. Between, NotBetween and any other value give -1, while
            // FromCfOperatorCode reads 6 and 7 as Between and NotBetween.
            int result = -1;
            switch (_operator)
            {
                case ValidationOperator2.Equal:
                    result = 0; break;
                case ValidationOperator2.NotEqual:
                    result = 1; break;
                case ValidationOperator2.GreaterThan:
                    result = 2; break;
                case ValidationOperator2.LessThan:
                    result = 4; break;
                case ValidationOperator2.GreaterThanOrEqual:
                    result = 3; break;
                case ValidationOperator2.LessThanOrEqual:
                    result = 5; break;
                case ValidationOperator2.Between:
                    break;
                case ValidationOperator2.NotBetween:
                    break;
            }
            return result;
        }

        public static ValidationOperator2 FromCfOperatorCode(int _operator)
{
            // Codes outside 0 to 7, including -1, come back as Between.
            ValidationOperator2 result = ValidationOperator2.Between;
            switch (_operator)
            {
                case 6:
                    result = ValidationOperator2.Between;
                    break;
                case 7:
                    result = ValidationOperator2.NotBetween;
                    break;
                case 0:
                    result = ValidationOperator2.Equal;
                    break;
                case 1:
                    result = ValidationOperator2.NotEqual;
                    break;
                case 2:
                    result = ValidationOperator2.GreaterThan;
                    break;
                case 4:
                    result = ValidationOperator2.LessThan;
                    break;
                case 3:
                    result = ValidationOperator2.GreaterThanOrEqual;
                    break;
                case 5:
                    result = ValidationOperator2.LessThanOrEqual;
                    break;
            }
            return result;
        }

        public static int ToCfOperatorCodeAlt(ValidationOperator2 _operator)
{
            // Swaps the greater and less codes relative to ToCfOperatorCode: GreaterThan 4,
            // LessThan 2, GreaterThanOrEqual 5, LessThanOrEqual 3, with Equal and NotEqual
            // unchanged. FromCfOperatorCodeAlt is its inverse. Mixing this pair with the other
            // pair turns code 2 from GreaterThan into LessThan.
            int result = -1;
            switch (_operator)
            {
                case ValidationOperator2.Equal:
                    result = 0; break;
                case ValidationOperator2.NotEqual:
                    result = 1; break;
                case ValidationOperator2.GreaterThan:
                    result = 4; break;
                case ValidationOperator2.LessThan:
                    result = 2; break;
                case ValidationOperator2.GreaterThanOrEqual:
                    result = 5; break;
                case ValidationOperator2.LessThanOrEqual:
                    result = 3; break;
                case ValidationOperator2.Between:
                    break;
                case ValidationOperator2.NotBetween:
                    break;
            }
            return result;
        }

        public static ValidationOperator2 FromCfOperatorCodeAlt(int _operator)
{
            // Codes outside 0 to 5, including 6 and 7, give Between.
            ValidationOperator2 result = ValidationOperator2.Between;
            switch (_operator)
            {
                case 0:
                    result = ValidationOperator2.Equal;
                    break;
                case 1:
                    result = ValidationOperator2.NotEqual;
                    break;
                case 2:
                    result = ValidationOperator2.LessThan;
                    break;
                case 4:
                    result = ValidationOperator2.GreaterThan;
                    break;
                case 3:
                    result = ValidationOperator2.LessThanOrEqual;
                    break;
                case 5:
                    result = ValidationOperator2.GreaterThanOrEqual;
                    break;
            }
            return result;
        }


        #endregion

        #region TAB Analyze
        public static List<CellRange5> ReadRangeList(JsonTokenReader reader)
{
            List<CellRange5> list = new List<CellRange5>();
            // The reader.nz value at entry is kept so that only the EndArray at that same level
            // ends the list. Each object inside is handed to ReadRange, and other tokens are
            // passed over.
            var nestingLevel = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && nestingLevel == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    var r = ReadRange(reader);
                    if (r != null)
                        list.Add(r.Value);
                }
            }
            return list;
        }

        public static CellRange5? ReadRangeFromDictionary(Dictionary<string, object> state)
{
            // A null dictionary gives null rather than an empty range.
            if (state == null)
            {
                return null;
            }

            // Keys missing from the dictionary leave their field at 0 from default(CellRange5),
            // unlike ReadRange where they start at -1. Unknown keys are ignored.
            CellRange5 result;
            result = default(CellRange5);
            foreach (var item in state)
            {
                switch (item.Key)
                {
                    case StyleConverter3.RowKey:
                        // Convert.ToInt32 accepts a boxed long or numeric string, and rounds a
                        // double to the nearest integer with halves going to the even neighbour,
                        // so 2.5 becomes 2.
                        result.Row = Convert.ToInt32(item.Value, FormatContext.e);
                        break;
                    case StyleConverter3.ColKey:
                        result.Column = Convert.ToInt32(item.Value, FormatContext.e);
                        break;
                    case StyleConverter3.RowCountKey:
                        result.RowCount = Convert.ToInt32(item.Value, FormatContext.e);
                        break;
                    case StyleConverter3.ColCountKey:
                        result.ColumnCount = Convert.ToInt32(item.Value, FormatContext.e);
                        break;
                }
            }
            // Normalize runs on the result before it is returned, as in ReadRange and
            // ReadSheetRange.
            result.Normalize();
            return result;

        }

        public static CellRange5? ReadRange(JsonTokenReader reader)
{
            // Fields missing from the object stay -1. The loop ends at the first EndObject token,
            // and the method returns a value in every case, never null.
            int row = -1;
            int col = -1;
            int rowCount = -1;
            int colCount = -1;

            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case RowKey:
                            // One reader.abq() call moves from the property name to its value
                            // before nx is read.
                            reader.abq();
                            if (reader.nx != null)
                            {
                                row = Convert.ToInt32(reader.nx, FormatContext.e);
                            }
                            else
                            {
                                // A JSON null for row or col is stored as 0 rather than left at
                                // -1.
                                row = 0;
                            }
                            break;
                        case ColKey:
                            reader.abq();
                            if (reader.nx != null)
                            {
                                col = Convert.ToInt32(reader.nx, FormatContext.e);
                            }
                            else
                            {
                                col = 0;
                            }

                            break;
                        case RowCountKey:
                            reader.abq();
                            // A null rowCount or colCount also becomes 0, because Convert.ToInt32
                            // returns 0 for a null object.
                            rowCount = Convert.ToInt32(reader.nx, FormatContext.e);
                            break;
                        case ColCountKey:
                            reader.abq();
                            colCount = Convert.ToInt32(reader.nx, FormatContext.e);
                            break;
                    }
                }
            }

            var result = new CellRange5(row, col, rowCount, colCount);
            result.Normalize();
            return result;
        }

        public static CellRange5? ReadSheetRange(JsonTokenReader reader, out string sheetName)
{
            // Called with the reader on the value. A Null token gives null and sets sheetName to
            // null.
            if(reader.nw == JsonTokenType2.Null)
            {
                sheetName = null;
                return null;
            }

             int row = -1;
            int col = -1;
            int rowCount = -1;
            int colCount = -1;
            sheetName = null;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case RowKey:
                            reader.abq();
                                // A null row or col is not special-cased here, but
                                // Convert.ToInt32(null) gives 0, the same result ReadRange
                                // produces.
                                row = Convert.ToInt32(reader.nx, FormatContext.e);
                            break;
                        case ColKey:
                            reader.abq();
                                col = Convert.ToInt32(reader.nx, FormatContext.e);
                            break;
                        case RowCountKey:
                            reader.abq();
                            rowCount = Convert.ToInt32(reader.nx, FormatContext.e);
                            break;
                        case ColCountKey:
                            reader.abq();
                            colCount = Convert.ToInt32(reader.nx, FormatContext.e);
                            break;
                        case "sheetName":
                            reader.abq();
                            // Convert.ToString returns an empty string for a null object, so a
                            // JSON null sheetName becomes "", not null.
                            sheetName = Convert.ToString(reader.nx, FormatContext.e);
                            break;

                    }
                }
            }

            // A range is returned only when both counts are positive. For example, rowCount 0
            // gives null even though sheetName was already read and set through the out parameter.
            if(rowCount > 0 && colCount > 0)
            {
                var result = new CellRange5(row, col, rowCount, colCount);
                result.Normalize();
                return result;
            }else
            {
                return null;
            }
        }
        #endregion

        #region read custom data model

        /// <summary>
        /// Redirects the Json reading to the end of the current element
        /// </summary>
        /// <param name="reader"></param>
        internal static void SkipValue(JsonTokenReader reader)
{
            // A String token is already a complete value, so nothing is read. For any other token,
            // tokens are read until an EndObject or EndArray appears at the reader.nz level saved
            // below.
            if (reader.nw == JsonTokenType2.String)
            {
                return;
            }
            else
            {
                var nestingLevel = reader.nz;
                while (reader.abq())
                {
                    var tag = reader.nw;
                    if (tag == JsonTokenType2.EndObject || tag == JsonTokenType2.EndArray)
                    {
                        if (nestingLevel == reader.nz)
                            break;
                    }
                }
            }
        }

        internal static void ReadPropertiesInto(Dictionary<string, object> dic, JsonTokenReader reader)
{
            // Turns the object under the reader into nested dictionaries. Objects become
            // Dictionary<string, object>, arrays become a list of dictionaries through
            // ReadArrayInto, and scalars are stored as the reader's nx value. A Null token leaves
            // dic untouched.
            if (reader.nw == JsonTokenType2.Null)
            {
                return;
            }
            var nestingLevel = reader.nz;
            while (reader.abq())
            {
                // Only the EndObject at the saved reader.nz level ends this object. The EndObject
                // tokens of nested objects are consumed by the recursive calls.
                if (reader.nw == JsonTokenType2.EndObject && nestingLevel == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    // The property name is captured before the next read replaces nx with the
                    // value.
                    var proName = reader.nx as string;
                    reader.abq();
                    if (reader.nw == JsonTokenType2.StartObject)
                    {
                        var obj = new Dictionary<string, object>();
                        StyleConverter3.ReadPropertiesInto(obj, reader);
                        // A property name that repeats within one object makes Dictionary.Add
                        // throw ArgumentException.
                        dic.Add(proName, obj);
                    }
                    else if (reader.nw == JsonTokenType2.StartArray)
                    {
                        var array = new List<Dictionary<string, object>>();
                        StyleConverter3.ReadArrayInto(array, reader);
                        dic.Add(proName, array);
                    }
                    else if (proName == "ranges")
                    {
                        dic.Add(proName, StyleConverter3.ReadRangeList(reader));
                    }
                    else
                    {
                        dic.Add(proName, reader.nx);
                    }
                }
            }
        }

        internal static void ReadProperties(Dictionary<string, object> dic, JsonTokenReader reader)
{
            // Same walk as ReadPropertiesInto. Nested objects found here are handed to
            // ReadPropertiesInto.
            if (reader.nw == JsonTokenType2.Null)
            {
                return;
            }
            var nestingLevel = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && nestingLevel == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    var proName = reader.nx as string;
                    reader.abq();
                    if (reader.nw == JsonTokenType2.StartObject)
                    {
                        var obj = new Dictionary<string, object>();
                        ReadPropertiesInto(obj, reader);
                        dic.Add(proName, obj);
                    }
                    else if (reader.nw == JsonTokenType2.StartArray)
                    {
                        var array = new List<Dictionary<string, object>>();
                        StyleConverter3.ReadArrayInto(array, reader);
                        dic.Add(proName, array);
                    }
                    else if (proName == "ranges")
                    {
                        dic.Add(proName, ReadRangeList(reader));
                    }
                    else
                    {
                        dic.Add(proName, reader.nx);
                    }
                }
            }
        }

        internal static void ReadArrayInto(List<Dictionary<string, object>> list, JsonTokenReader reader)
{
            // Only object elements are kept, each read by ReadPropertiesInto, and scalar elements
            // are passed over. The first EndArray this loop itself sees ends it, and a Null token
            // leaves list untouched.
            if (reader.nw == JsonTokenType2.Null)
            {
                return;
            }
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray)
                    break;
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    var obj = new Dictionary<string, object>();
                    ReadPropertiesInto(obj, reader);
                    list.Add(obj);

                }
            }
        }

        internal static string ReadObjectJson(JsonTokenReader reader)
{
            // Rebuilds JSON text for the current object. Property names are written between double
            // quotes, nested objects recurse, and every other value is written as its text between
            // double quotes. So {"a":1,"b":{"c":true}} becomes {"a":"1","b":{"c":"True"}}. A Null
            // token returns null.
            if (reader.nw==JsonTokenType2.Null)
            {
                return null;
            }

            StringBuilder s = new StringBuilder();
            s.Append("{");
            bool flag = false;
            var nestingLevel = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && nestingLevel == reader.nz)
                {
                    s.Append("}");
                    break;
                }

                // flag turns true after the first property, so a comma precedes every later one.
                if (flag)
                {
                    s.Append(",");
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    var proName = reader.nx as string;
                    s.Append("\"");
                    s.Append(proName);
                    s.Append("\"");
                    s.Append(":");
                    reader.abq();
                    if (reader.nw == JsonTokenType2.StartObject)
                    {
                        s.Append(ReadObjectJson(reader));
                    }
                    else if (proName == "ranges")
                    {
                        s.Append(ReadObjectJson(reader));
                    }
                    else
                    {
                        s.Append("\"");
                        s.Append(reader.nx);
                        s.Append("\"");
                    }

                    flag = true;
                }
            }
            return s.ToString();
        }

        internal static string ReadObjectKeyString(JsonTokenReader reader)
{
            // Flattens an object into a key string. Each property becomes name_value, properties
            // are joined by '|', and nested objects are flattened in place, so {"a":1,"b":{"c":2}}
            // gives "a_1|b_c_2". Equal objects with the same property order give equal strings,
            // and a different order gives a different string.
            if (reader.nw == JsonTokenType2.Null)
            {
                return null;
            }

            StringBuilder s = new StringBuilder();
            bool flag = false;
            var nestingLevel = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && nestingLevel == reader.nz)
                {
                    break;
                }

                if (flag)
                {
                    s.Append("|");
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    var proName = reader.nx as string;
                    s.Append(proName);
                    s.Append("_");
                  
                    reader.abq();
                    if (reader.nw == JsonTokenType2.StartObject)
                    {
                        s.Append(ReadObjectKeyString(reader));
                    }
                    else if (proName == "ranges")
                    {
                        s.Append(ReadObjectKeyString(reader));
                    }
                    else
                    {
                        // The value's own text is appended without quotes, so a boolean true
                        // appears as True.
                        s.Append(reader.nx);
                    }
                    flag = true;
                }
            }
            return s.ToString();
        }

        internal static List<int> ReadIntList(JsonTokenReader reader)
{
            // Collects only Integer tokens, converted with Convert.ToInt32, until the first
            // EndArray. Floats, strings and nested items are passed over, and an integer beyond
            // the int range throws OverflowException.
            List<int> res = new List<int>();
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray)
                    break;
                if (reader.nw == JsonTokenType2.Integer)
                {
                    res.Add(Convert.ToInt32(reader.nx));
                }
            }
            return res;
        }
        internal static string ReadValueText(JsonTokenReader reader, bool skipFirstRead = false)
{
            // Returns the JSON text of the next value, or of the current one when skipFirstRead is
            // true. Scalars return at once: strings and dates through
            // JsonStringBuilder.AppendString, numbers and booleans through their ToString, and
            // bytes decoded as UTF-8.
            var sb = new StringBuilder();

            if (!skipFirstRead)
                reader.abq();
            switch (reader.nw)
            {
                case JsonTokenType2.None:
                case JsonTokenType2.Null:
                    // None and Null give null instead of text.
                    return null;

                case JsonTokenType2.StartObject:
                    sb.Append('{');
                    break;
                case JsonTokenType2.StartArray:
                    sb.Append('[');
                    break;

                case JsonTokenType2.PropertyName:
                case JsonTokenType2.Undefined:
                case JsonTokenType2.EndObject:
                case JsonTokenType2.EndArray:
                case JsonTokenType2.EndConstructor:
                    // A closing token, property name or Undefined here means the reader is not on
                    // a value, so ConversionException is thrown with the token type named in an
                    // invariant-culture message.
                    throw ConversionException.Create(reader, string.Format(CultureInfo.InvariantCulture, "Unexpected state: {0}.", reader.nw));

                case JsonTokenType2.String:
                case JsonTokenType2.Date:
                    JsonStringBuilder.AppendString(sb, reader.nx as string);
                    return sb.ToString();

                case JsonTokenType2.Integer:
                case JsonTokenType2.Float:
                case JsonTokenType2.Boolean:
                    sb.Append(reader.nx);
                    return sb.ToString();

                case JsonTokenType2.Bytes:
                    sb.Append(Encoding.UTF8.GetString(reader.nx as byte[]));
                    return sb.ToString();
            }

            // For an object or array the opening bracket is already in sb. The loop adds members
            // until reader.nz falls back to the saved level, then adds the matching closing
            // bracket. A comma goes before every member after the first.
            var first = false;

            var nestingLevel = reader.nz;
            while (reader.abq())
            {
                // Any token at or below the saved level ends the loop, but only EndArray and
                // EndObject add a bracket.
                if (nestingLevel >= reader.nz)
                {
                    if (reader.nw == JsonTokenType2.EndArray)
                    {
                        sb.Append(']');
                        break;
                    }
                    else if (reader.nw == JsonTokenType2.EndObject)
                    {
                        sb.Append('}');
                        break;
                    }
                    break;
                }

                if (first)
                    sb.Append(',');

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    var name = reader.nx as string;
                    sb.Append('"');
                    sb.Append(name);
                    sb.Append('"');
                    sb.Append(':');
                    // The recursive call reads the property's value itself, since skipFirstRead is
                    // false there.
                    sb.Append(ReadValueText(reader));

                    first = true;
                }
                else if (reader.nw == JsonTokenType2.StartArray || reader.nw == JsonTokenType2.StartObject)
                {
                    // The current token is already the opening bracket of a nested container, so
                    // skipFirstRead is true.
                    sb.Append(ReadValueText(reader, true));

                    first = true;
                }
            }

            return sb.ToString();
        }

        #endregion
        internal static ColorValue? TryGetColor(Worksheet2 sh, ThemeColor2 colorInfo)
{
            // Resolves a stored color to a ColorValue with its tint applied: theme colors through
            // the workbook theme, RGB colors through ColorValue.b and indexed colors through
            // sheet.ConvertUnits. Auto and any other kind return null.
            IWorkbookModel sheet = sh.Book.Events.sr;
            if(colorInfo.Kind == ColorKind.Theme)
            {
                return sh.Book.Events.WorkbookTheme.vh.m[(ThemeColor)colorInfo.Value].ApplyTint(colorInfo.Tint);
            }else if(colorInfo.Kind == ColorKind.RGB)
            {
                return ColorValue.b(colorInfo.Value).ApplyTint(colorInfo.Tint);
            }else if(colorInfo.Kind == ColorKind.Index)
            {
                return sheet.ConvertUnits(colorInfo.Value,colorInfo.Tint).ApplyTint(colorInfo.Tint);
            }

            return null;
        }

        /// <summary>
        /// Converts a calculation error to its json value.
        /// </summary>
        /// <param name="err"></param>
        /// <returns></returns>
        internal static int ToCalcErrorCode(CalcError err)
{
            // Each listed CalcError has a fixed code, and any other value gives -1.
            int val = -1;
            switch(err)
            {
                case CalcError.Null:
                    val = 0;
                    break;
                case CalcError.Div0:
                    val = 7;
                    break;
                case CalcError.Value:
                    val = 15;
                    break;
                case CalcError.Ref:
                    val = 23;
                    break;
                case CalcError.Name:
                    val = 29;
                    break;
                case CalcError.NA:
                    val = 42;
                    break;
                case CalcError.Num:
                    val = 36;
                    break;
                case CalcError.Spill:
                    val = 99;
                    break;
                case CalcError.Calc:
                    val = 100;
                    break;
            }

            return val;
        }

        /// <summary>
        /// Applies a css font shorthand value to the font.
        /// </summary>
        /// <param name="font"></param>
        /// <param name="fontStr"></param>
        internal static void ParseFontShorthand(ref FontInfo2 font, string fontStr)
{
            // Reads a CSS-like font shorthand, the form WriteFont produces, into font. Blank or
            // whitespace-only text changes nothing. For example, "italic 700 12pt 'My Font',serif"
            // sets italic true, bold true, size 12, name My Font and family 1.
            if (string.IsNullOrWhiteSpace(fontStr))
            {
                return;
            }

            var newStyleBuilder = new StringBuilder();

            bool? italic = null;
            bool? bold = null;
            double? size = null;

            // Splits on spaces, dropping empty pieces. Pieces that match no rule below are
            // rejoined with single spaces and later read as "name,generic family".
            var items = fontStr.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in items)
            {
                // normal fills only values still unset. "bold normal" stays bold, "normal bold"
                // ends bold as well, and an italic or bold token after normal overrides it.
                if (string.Equals(item, "normal", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (italic == null)
                        italic = false;
                    if (bold == null)
                        bold = false;
                    continue;
                }

                if (string.Equals(item, "italic", StringComparison.InvariantCultureIgnoreCase))
                {
                    italic = true;
                    continue;
                }

                if (string.Equals(item, "bold", StringComparison.InvariantCultureIgnoreCase) ||
                    string.Equals(item, "bolder", StringComparison.InvariantCultureIgnoreCase))
                {
                    bold = true;
                    continue;
                }

                // A px or pt token that fails to parse is kept in the remainder, where it becomes
                // part of the font name text.
                if (item.EndsWith("px", StringComparison.Ordinal) || item.EndsWith("pt", StringComparison.Ordinal))
                {
                    var z = StyleConverter3.ParseFontSize(item);
                    if (z != null && !double.IsNaN(z.Value))
                    {
                        size = z.Value;
                    }
                    else
                    {
                        newStyleBuilder.Append(item);
                        newStyleBuilder.Append(' ');
                    }

                    continue;
                }

                // A bare integer is a weight and is bold only above 500, so 600 is bold and 500 is
                // not.
                if (int.TryParse(item, out var number))
                {
                    bold = number > 500;
                    continue;
                }

                newStyleBuilder.Append(item);
                newStyleBuilder.Append(' ');
            }

            var exceptItem = newStyleBuilder.ToString();

            if (italic != null)
            {
                font.i = italic.Value;
            }
            // The Italic and Bold flags are set even when no token named them. A shorthand with
            // neither marks both as specified while keeping the font's previous values.
            font.ncr = font.ncr | FontProperties.Italic;
            if (bold != null)
            {
                font.h = bold.Value;
            }
            font.ncr = font.ncr | FontProperties.Bold;
            // Size is flagged only when a size token parsed.
            if (size != null)
            {
                font.r = size.Value;
                font.ncr = font.ncr | FontProperties.Size;
            }
            exceptItem = exceptItem.Trim();
            if (!string.IsNullOrEmpty(exceptItem))
            {
                // Only the first two comma parts are used. With no comma the family is set to 0
                // and still flagged, so a plain name clears any earlier generic family.
                var leftItems = exceptItem.Split(',');
                if (leftItems.Length > 0)
                {
                    var familyName = StyleConverter3.UnquoteName(leftItems[0]);
                    if (!string.IsNullOrEmpty(familyName))
                    {
                        font.ncu = familyName;
                        font.ncr = font.ncr | FontProperties.Name;
                    }

                    if (leftItems.Length > 1)
                    {
                        var familyLevel = StyleConverter3.FontFamilyId(leftItems[1]);
                        font.ncv = familyLevel;
                        font.ncr = font.ncr | FontProperties.Family;
                    }
                    else
                    {
                        font.ncv = 0;
                        font.ncr = font.ncr | FontProperties.Family;
                    }
                }
            }
        }

        internal static double? ParseFontSize(string str)
{
            double? size = null;
            // Anything from a '/' on is dropped, so "12pt/1.5" reads as 12pt.
            var pos = str.IndexOf("/", StringComparison.Ordinal);
            if (pos != -1)
            {
                str = str.Substring(0, pos);
            }

            // The unit must come after at least one character. A leading unit, or text that does
            // not parse with FormatContext.e, leaves size null.
            if (str.IndexOf("px", StringComparison.Ordinal) > 0)
            {
                if (double.TryParse(str.Replace("px", ""), NumberStyles.Float, FormatContext.e, out var z))
                {
                    // px values pass through FontMetrics.PointsToPixels with -1, while pt values
                    // are taken as they are.
                    size = FontMetrics.PointsToPixels(z, -1);
                }
            }
            else if ((str.IndexOf("pt", StringComparison.Ordinal) > 0))
            {
                if (double.TryParse(str.Replace("pt", ""), NumberStyles.Float, FormatContext.e, out var z))
                {
                    size = z;
                }
            }

            return size;
        }
        internal static void ApplyUnderlineFlags(FontInfo2 font, int decoration)
{
            // Decodes the textDecoration bits that WriteFont writes.
            var isUnderlineSingle = (decoration & (1 << 0)) == (1 << 0);
            var isLinethrough = (decoration & (1 << 1)) == (1 << 1);
            var isOverline = (decoration & (1 << 2)) == (1 << 2);
            var isUnderlineDouble = (decoration & (1 << 3)) == (1 << 3);
            var isUnderlineSingleAccounting = (decoration & (1 << 4)) == (1 << 4);
            var isUnderlineDoubleAccounting = (decoration & (1 << 5)) == (1 << 5);

            // 0 sets no underline and no strike, with both flags set, so clearing is explicit and
            // not just absent.
            if (decoration == 0)
            {
                font.j = UnderlineType.None;
                font.ncr = font.ncr | FontProperties.Underline;
                font.k = false;
                font.ncr = font.ncr | FontProperties.Strike;
            }

            // Underline bits are applied in the order single, double, single accounting, double
            // accounting, so the last set bit wins: 9 (1 | 8) ends as Double. The value 2 sets
            // strike, so 3 gives a single underline with strike.
            if (isUnderlineSingle)
            {
                font.j = UnderlineType.Single;
                font.ncr = font.ncr | FontProperties.Underline;
            }

            if (isLinethrough)
            {
                font.k = true;
                font.ncr = font.ncr | FontProperties.Strike;
            }

            if (isUnderlineDouble)
            {
                font.j = UnderlineType.Double;
                font.ncr = font.ncr | FontProperties.Underline;
            }

            if (isUnderlineSingleAccounting)
            {
                font.j = UnderlineType.SingleAccounting;
                font.ncr = font.ncr | FontProperties.Underline;
            }
            if (isUnderlineDoubleAccounting)
            {
                font.j = UnderlineType.DoubleAccounting;
                font.ncr = font.ncr | FontProperties.Underline;
            }
        }

        public static string FirstFontName(string fontName)
{
            // Returns the text before the first space. "Body Font" gives "Body", a name without
            // spaces is returned whole, and an empty string gives an empty string.
            var temp = fontName.Split(new[] { ' ' }, StringSplitOptions.None);
            if (temp.Length >= 1)
            {
                return temp[0];
            }

            return fontName;
        }

        internal static void ApplyThemeFont(ref FontInfo2 font, string fontName)
{
            // Accepts exactly the words WriteFormatProperties writes: "Headings" sets Major and
            // "Body" sets Minor, both adding the Scheme flag. Any other text, including other
            // casing, leaves font unchanged.
            if (!string.IsNullOrEmpty(fontName))
            {
                if (fontName == "Headings")
                {
                    font.g = ThemeFont.Major;
                    font.ncr = font.ncr | FontProperties.Scheme;
                }
                else if (fontName == "Body")
                {
                    font.g = ThemeFont.Minor;
                    font.ncr = font.ncr | FontProperties.Scheme;
                }
            }
           
        }

        /// <summary>
        /// delete quotations for fontFamily,like "simsun" --> simsun, 'simsun' --> simsun
        /// </summary>
        /// <param name="fontFamily"></param>
        /// <returns></returns>
        public static string UnquoteName(string fontFamily)
{
            // Null or empty input is returned as it is.
            if (string.IsNullOrEmpty(fontFamily))
            {
                return fontFamily;
            }
            // Only a matching pair is removed. 'a b' and "a b" lose their outer quotes, while a
            // mixed pair or a single leading quote leaves the text unchanged.
            if (fontFamily.StartsWith("'") && fontFamily.EndsWith("'") ||
                fontFamily.StartsWith("\"") && fontFamily.EndsWith("\""))
            {
                fontFamily = fontFamily.Substring(1, fontFamily.Length - 2);
            }

            return fontFamily;
        }

        public static bool ToBool(object val)
{
            // Strings accept true or false in any case through bool.TryParse, and otherwise count
            // as true only when they parse to the integer 1, so "2" is false.
            if (val is string)
            {
                if (bool.TryParse(val as string, out var flag))
                {
                    return flag;
                }
                else
                {
                    return int.TryParse(val as string, out var num) && num == 1;
                }
            }

            if (val is bool)
            {
                var flag = (bool)val;
                return flag;
            }
            if (val is int)
            {
                var num = (int)val;
                return num == 1;
            }

            // A boxed bool is returned as it is and a boxed int is true only when it equals 1.
            // Every other type, including other numeric types and null, gives false.
            return false;
        }

        public static ImageFormat2 GetImageFormat(string str)
{
            // Expects data-URL text such as "data:image/svg+xml;base64,...". The part before the
            // last ';', minus "data:image/", names the type, here svg+xml, which maps to svg.
            var pos = str.LastIndexOf(";", StringComparison.Ordinal);
            if (pos != -1)
            {
                if (str.Contains("base64"))
                {
                    var type = str.Substring(0, pos).Replace("data:image/", "");
                    switch (type)
                    {
                        case "jpg":
                            return ImageFormat2.jpg;
                        case "jpeg":
                            return ImageFormat2.jpeg;
                        case "png":
                            return ImageFormat2.png;
                        case "emf":
                        case "x-emf":
                            return ImageFormat2.emf;
                        case "gif":
                            return ImageFormat2.gif;
                        case "wmf":
                            return ImageFormat2.wmf;
                        case "svg":
                        case "svg+xml":
                            return ImageFormat2.svg;
                        default:
                            return ImageFormat2.png;
                    }
                }
            }

            // Input without a ';' or without "base64", and any unknown type, gives png.
            return ImageFormat2.png;
        }

        public static double ParseOADate(string doubleStr)
{
            // Accepts text like "/OADate(45000.25)/" and returns 45000.25, parsed with
            // FormatContext.e. The pattern allows no sign, so a negative value returns -1, as does
            // any other text. The Regex is built on each call.
            var regex = new Regex(@"/OADate\((\d+\.?\d*)\)/", RegexOptions.CultureInvariant);

            var matc = regex.Match(doubleStr);

            if (matc.Success)
            {
                return Convert.ToDouble(matc.Groups[1].Value, FormatContext.e);
            }

            return -1;
        }

        public static void SkipCurrentToken(JsonTokenReader reader, bool firstAsPropName)
{
            // Skips one JSON value. The first token decides where to stop: a StartObject stops at
            // the next EndObject, a StartArray at the next EndArray, a property name at the next
            // property name, and a scalar returns at once.
            JsonTokenType2 breakTag = JsonTokenType2.Null;
            // The || short-circuits: when firstAsPropName is true the current token is examined
            // without reading. The flag is cleared at once, so later passes read normally.
            while (firstAsPropName || reader.abq())
            {
                firstAsPropName = false;
                var tag = reader.nw;

                if (tag == breakTag)
                {
                    break;
                }

                switch (tag)
                {
                    case JsonTokenType2.StartObject:
                        {
                            if (breakTag == JsonTokenType2.Null)
                            {
                                breakTag = JsonTokenType2.EndObject;
                            }
                            else
                            {
                                // While a stop token is pending, a nested container is skipped
                                // whole by a recursive call, so its inner closing tokens cannot
                                // end the outer skip.
                                StyleConverter3.SkipCurrentToken(reader, true);
                            }
                            break;
                        }
                    case JsonTokenType2.StartArray:
                        {
                            if (breakTag == JsonTokenType2.Null)
                            {
                                breakTag = JsonTokenType2.EndArray;
                            }
                            else
                            {
                                StyleConverter3.SkipCurrentToken(reader, true);
                            }
                            break;
                        }
                    case JsonTokenType2.PropertyName:
                        {
                            if (breakTag == JsonTokenType2.Null)
                            {
                                breakTag = JsonTokenType2.PropertyName;
                            }
                            break;
                        }
                    default:
                        {
                            if (breakTag == JsonTokenType2.Null)
                            {
                                return;
                            }
                            break;
                        }
                }
            }
        }

        public static void ApplyChartFontScale(Worksheet2 sh, AnchorCollection<double> hsl, AnchorCollection<double> vsl)
        {
            // The Copy() results are iterated below, and the converted runs go into hsl for rows
            // and vsl for columns.
            var hpl = sh.Rows.HeightOverrideValue.Copy();
            var vpl = sh.Columns.ap.Copy();

            // Default row height is converted with PixelsToPoints, and the column default is taken
            // from ColumnOffsetPoints.
            hsl.DefaultValue = FontMetrics.PixelsToPoints(sh.DefaultRowHeight4);
            vsl.DefaultValue = sh.ColumnOffsetPoints;

            var style = sh.Charts.ty.GetFormatAt(0);

            double fontWidth=0;
            // The font width comes from format 0 of sh.Charts.ty. GetFontWidth is used when
            // Printing is present and enabled, otherwise ComputeFontWidth.
            if(sh.Book.Printing!=null&&sh.Book.Printing.IsEnabled)
            {
                fontWidth = FontMetrics.GetFontWidth(style.Font.ncu, style.Font.r, RenderTarget.Screen);
            }else
            {
                fontWidth = FontMetrics.ComputeFontWidth(style.Font.ncu, style.Font.r, RenderTarget.Screen);
            }


            foreach (RangeEntry<double> item in hpl)
            {
                var width = FontMetrics.PixelsToPoints(item.ivb);
                // Each run keeps its iuz and iva values, and only ivb is replaced by the converted
                // value before SetRun.
                hsl.SetRun(new RangeEntry<double>() {iuz = item.iuz, iva = item.iva, ivb = width }, true);
            }

            foreach (RangeEntry<double> item in vpl)
            {
                // Column values are converted with RowModel.PixelsToPoints, using the measured
                // font width and sh.Columns.ae.
                var height = RowModel.PixelsToPoints(item.ivb, fontWidth, sh.Columns.ae);
                vsl.SetRun(new RangeEntry<double>() {iuz = item.iuz, iva = item.iva, ivb = height }, true);
            }
        }

    }
}
