/*
 * Turns a JSON style object into a StyleReference that holds a CellFormat4 plus optional per-cell
 * options. It also supplies helpers that read borders, format codes, fonts and arrays of
 * drop-downs, buttons, decorations and masks from the same JsonTokenReader. ReadStyle walks the
 * object's properties once and writes most values straight into the format. Font pieces, both
 * formatters and the text orientation are held in locals until the object ends, because their
 * effect depends on which other keys appeared. Most readers save reader.nz on entry and compare it
 * on exit, so that a nested value is consumed as a whole. CellStyleOptions is created lazily
 * through EnsureCellInfo, so data stays null when no cell-option key is present.
 */
namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.AutoIo;
    using GrapeCity.Documents.Excel.AutoIo.Styles;
    using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    internal partial class SheetSerializer
    {
        /// <summary>
        /// Builds a StyleReference from one style object. The optional range is used only by the
        /// "validator" key, where it is handed to ValidatorReader.Read. After the loop the method
        /// applies formatters, fonts, Trim, text rotation and a default name, in that order.
        /// </summary>
        internal static StyleReference ReadStyle(JsonTokenReader reader, out bool hasBackColor, CellRange5? range = null)
        {
            // hasBackColor is set only when a backColor key is met, whatever value that key
            // carries.
            hasBackColor = false;
            StyleReference result = new StyleReference();
            // Alignment, Border and Font are created up front because the switch writes into their
            // members directly, including by ref for each border edge.
            result.style = new CellFormat4();
            result.style.Alignment = new AlignmentInfo();
            result.style.Border = new BorderCollection();
            result.style.Font = new FontInfo2();
            // Font pieces are buffered rather than applied, because ApplyFont decides after the
            // loop whether the separate keys or the "font" shorthand wins. The has* flags tell a
            // key that was present with a null value apart from one that was absent.
            bool hasFontStyle = false;
            string fontStyle = null;
            bool hasFontWeight = false;
            string fontWeight = null;
            bool hasFontSize = false;
            string fontSize = null;
            bool hasFontFamily = false;
            string fontFamily = null;
            string font = null;
            // Records the nz value of the style object itself. The loop stops only at an EndObject
            // token with this same nz, so the closing braces of nested values such as border or
            // backColor objects do not end it early.
            int depth = reader.nz;
            // These two values are combined after the loop, and a true isVerticalText suppresses
            // any textOrientation value.
            bool isVerticalText = false;
            int textOrientation = 0;
            // Both formatters are kept until the end so that ApplyFormatter can prefer formatter
            // over autoFormatter whatever order the keys came in.
            CellFormatWrapper formatter = null;
            CellFormatWrapper autoFormatter = null;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    break;
                // Tokens other than property names are passed over. Every known key ends in
                // continue, so only unrecognised names reach the debug log at the bottom of this
                // block.
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "name":
                            reader.abq();
                            result.name = reader.nx as string;
                            continue;
                        case "parentName":
                            reader.abq();
                            result.basedOnName = reader.nx as string;
                            continue;
                        case "backColor":
                            {
                                reader.abq();
                                hasBackColor = true;
                                SortFormat fill;
                                // An object value is gathered into a dictionary and built as a
                                // gradient fill. Any other token's nx is taken as a color string
                                // for a solid fill.
                                if (reader.nw == JsonTokenType2.StartObject)
                                {
                                    System.Collections.Generic.Dictionary<string, object> properties = new System.Collections.Generic.Dictionary<string, object>();
                                    StyleConverter3.ReadProperties(properties, reader);
                                    fill = CreateGradientFill(properties);
                                }
                                else
                                {
                                    fill = CreateSolidFill(reader.nx as string);
                                }

                                result.style.Fill = fill;
                                continue;
                            }
                        case "foreColor":
                            {
                                reader.abq();
                                // The parsed color is normalised in place straight after
                                // assignment, so the stored color is always the normalised form.
                                result.style.Font.ncs = StyleConverter3.ParseColor(reader.nx as string);
                                result.style.Font.ncs.Normalize();
                                continue;
                            }
                        case "hAlign":
                            {
                                reader.abq();
                                // A JSON null leaves both the value and its HAlignment flag
                                // untouched, so the property stays unset rather than reset.
                                if (reader.nx == null)
                                {
                                    continue;
                                }

                                // The numeric nx goes through Convert.ToInt32 before mapping, so
                                // an integer token and a numeric string both work. The flag
                                // records that horizontal alignment was given.
                                result.style.Alignment.nau = StyleConverter3.ToHorizontalAlignment(System.Convert.ToInt32(reader.nx));
                                result.style.Alignment.nat |= AlignmentProperties.HAlignment;
                                continue;
                            }
                        case "vAlign":
                            {
                                reader.abq();
                                if (reader.nx == null)
                                {
                                    continue;
                                }

                                result.style.Alignment.nav = StyleConverter3.ToVerticalAlignment(System.Convert.ToInt32(reader.nx));
                                result.style.Alignment.nat |= AlignmentProperties.VAlignment;
                                continue;
                            }
                        case "font":
                            reader.abq();
                            // The shorthand is kept only when the token is a string. A number or
                            // null stores null here, which clears any earlier "font" value.
                            font = reader.nw == JsonTokenType2.String ? reader.nx as string : null;
                            continue;
                        case "fontStyle":
                            // The flag is set before abs() runs, so the key counts as present even
                            // when abs() yields null.
                            hasFontStyle = true;
                            fontStyle = reader.abs();
                            continue;
                        case "fontWeight":
                            hasFontWeight = true;
                            fontWeight = reader.abs();
                            continue;
                        case "fontSize":
                            hasFontSize = true;
                            fontSize = reader.abs();
                            continue;
                        case "fontFamily":
                            hasFontFamily = true;
                            fontFamily = reader.abs();
                            continue;
                        case "themeFont":
                            {
                                reader.abq();
                                // Font is passed by ref, so the helper works on the same FontInfo2
                                // slot that the later font steps use.
                                StyleConverter3.ApplyThemeFont(ref result.style.Font, reader.nx as string);
                                continue;
                            }
                        case "formatter":
                            reader.abq();
                            // ReadFormatter accepts a string, an object or array, or any other
                            // token, and in every shown branch returns a wrapper.
                            formatter = ReadFormatter(reader);
                            continue;
                        case "autoFormatter":
                            reader.abq();
                            autoFormatter = ReadFormatter(reader);
                            continue;
                        case "borderLeft":
                            {
                                reader.abq();
                                // ReadBorder fills the edge in place and its bool result is
                                // ignored here. An edge with no color and no style ends with nbd
                                // reset to None by ReadBorder, and Normalize runs either way.
                                ReadBorder(ref result.style.Border.naz, reader);
                                result.style.Border.naz.Normalize();
                                continue;
                            }
                        case "borderTop":
                            {
                                reader.abq();
                                ReadBorder(ref result.style.Border.nbb, reader);
                                result.style.Border.nbb.Normalize();
                                continue;
                            }
                        case "borderRight":
                            {
                                reader.abq();
                                ReadBorder(ref result.style.Border.nba, reader);
                                result.style.Border.nba.Normalize();
                                continue;
                            }
                        case "borderBottom":
                            {
                                reader.abq();
                                ReadBorder(ref result.style.Border.nbc, reader);
                                result.style.Border.nbc.Normalize();
                                continue;
                            }
                        case "borderHorizontal":
                            {
                                reader.abq();
                                ReadBorder(ref result.style.Border.f, reader);
                                result.style.Border.f.Normalize();
                                continue;
                            }
                        case "borderVertical":
                            {
                                reader.abq();
                                ReadBorder(ref result.style.Border.g, reader);
                                result.style.Border.g.Normalize();
                                continue;
                            }
                        case "diagonalDown":
                            {
                                reader.abq();
                                // The diagonal is read into a fresh default edge, so a null or
                                // empty value does not overwrite the stored diagonal. A real style
                                // stores the edge and sets i, while a None style clears
                                // DiagonalDown from nay.
                                BorderEdge diagonalDown = default(BorderEdge);
                                if (ReadBorder(ref diagonalDown, reader))
                                {
                                    if (diagonalDown.nbf != BorderLineStyle.None)
                                    {
                                        result.style.Border.h = diagonalDown;
                                        result.style.Border.i = true;
                                    }
                                    else
                                    {
                                        result.style.Border.nay &= ~BorderSides.DiagonalDown;
                                    }
                                }

                                // The Style flag is added on every path, including when ReadBorder
                                // returned false for a null or empty value.
                                result.style.Border.h.nbd |= BorderPartFlags.Style;
                                continue;
                            }
                        case "diagonalUp":
                            {
                                reader.abq();
                                // Same steps as diagonalDown, except that a stored edge sets j and
                                // a None style clears DiagonalUp from nay.
                                BorderEdge diagonalUp = default(BorderEdge);
                                if (ReadBorder(ref diagonalUp, reader))
                                {
                                    if (diagonalUp.nbf != BorderLineStyle.None)
                                    {
                                        result.style.Border.h = diagonalUp;
                                        result.style.Border.j = true;
                                    }
                                    else
                                    {
                                        result.style.Border.nay &= ~BorderSides.DiagonalUp;
                                    }
                                }

                                result.style.Border.h.nbd |= BorderPartFlags.Style;
                                continue;
                            }
                        case "locked":
                            reader.abq();
                            // A null value leaves the protection untouched. Otherwise nx is cast
                            // directly to bool, so a JSON boolean is expected, and the Locked flag
                            // and the Protection part are both recorded.
                            if (reader.nx == null)
                                continue;
                            result.style.Protection.IsLocked = (bool)reader.nx;
                            result.style.Protection.Flags |= ProtectionFlags.Locked;
                            result.style.appliedFlags |= StyleParts.Protection;
                            continue;
                        case "hidden":
                            reader.abq();
                            if (reader.nx == null)
                            {
                                continue;
                            }

                            // Same pattern as "locked", but it sets IsHidden and the Hidden flag;
                            // StyleParts.Protection is added once per key, and a repeat does no
                            // harm.
                            result.style.Protection.IsHidden = (bool)reader.nx;
                            result.style.Protection.Flags |= ProtectionFlags.Hidden;
                            result.style.appliedFlags |= StyleParts.Protection;
                            continue;
                        case "textIndent":
                            reader.abq();
                            if (reader.nx == null)
                                continue;
                            // Indent is taken through Convert.ToInt32, so 2 and "2" both store 2
                            // and set the Indent flag.
                            result.style.Alignment.naw = Convert.ToInt32(reader.nx);
                            result.style.Alignment.nat |= AlignmentProperties.Indent;
                            continue;
                        case "wordWrap":
                            reader.abq();
                            if (reader.nx == null)
                                continue;
                            // Convert.ToBoolean accepts a JSON boolean, a number (any nonzero
                            // value is true) or the text "true"/"false" in any case.
                            result.style.Alignment.nax = Convert.ToBoolean(reader.nx);
                            result.style.Alignment.nat |= AlignmentProperties.WrapText;
                            continue;
                        case "shrinkToFit":
                            reader.abq();
                            if (reader.nx == null)
                                continue;
                            result.style.Alignment.f = Convert.ToBoolean(reader.nx);
                            result.style.Alignment.nat |= AlignmentProperties.ShrinkToFit;
                            continue;
                        case "validator":
                            reader.abq();
                            // The result lands in result.f, and the range argument is passed as
                            // the caller gave it, possibly null.
                            result.f = ValidatorReader.Read(range, reader);
                            continue;
                        case "textDecoration":
                            reader.abq();
                            // The integer is converted with FormatContext.e as the format provider
                            // before the underline flags are applied to Font.
                            StyleConverter3.ApplyUnderlineFlags(result.style.Font, Convert.ToInt32(reader.nx, FormatContext.e));
                            continue;
                        case "isVerticalText":
                            reader.abq();
                            // The TextRotation flag is added whether the value is true or false. A
                            // false value sets the flag without assigning g.
                            isVerticalText = Convert.ToBoolean(reader.nx);
                            if (isVerticalText)
                                result.style.Alignment.g = 255;
                            result.style.Alignment.nat |= AlignmentProperties.TextRotation;
                            continue;
                        case "cellType":
                            // No abq() call here, because ReadJsonText steps past the PropertyName
                            // token itself. It returns an object or array as JSON text, and an
                            // empty string for a scalar, which CellTypeJson then parses.
                            string cellType = ReadJsonText(reader);
                            result.numberFormat = new CellTypeJson().ParseCellType(cellType);
                            continue;
                        case "showEllipsis":
                            reader.abq();
                            // EnsureCellInfo runs before each cell-option write, so data exists
                            // only when at least one such key appears. With no null check, a JSON
                            // null reaches Convert.ToBoolean and gives false.
                            EnsureCellInfo(result);
                            result.data.ShowEllipsis = Convert.ToBoolean(reader.nx);
                            continue;
                        case "showTip":
                            reader.abq();
                            EnsureCellInfo(result);
                            result.data.ShowTip = Convert.ToBoolean(reader.nx);
                            continue;
                        case "tabStop":
                            reader.abq();
                            EnsureCellInfo(result);
                            result.data.TabStop = Convert.ToBoolean(reader.nx);
                            continue;
                        case "textOrientation":
                            reader.abq();
                            // Only stored here. The range check and the mapping of negative angles
                            // happen after the loop.
                            textOrientation = Convert.ToInt32(reader.nx);
                            continue;
                        case "cellButtons":
                            reader.abq();
                            // A JSON null skips the key without creating data. Any other token
                            // goes to ReadCellButtons, which throws FormatException unless it is
                            // an array.
                            if (reader.nw == JsonTokenType2.Null)
                            {
                                continue;
                            }

                            EnsureCellInfo(result);
                            result.data.CellButtons = ReadCellButtons(reader);
                            continue;
                        case "dropDowns":
                            // Same null rule as cellButtons, with ReadDropDowns enforcing the
                            // array shape.
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null)
                            {
                                continue;
                            }

                            EnsureCellInfo(result);
                            result.data.DropDowns = ReadDropDowns(reader);
                            continue;
                        case "cellPadding":
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null)
                                continue;
                            EnsureCellInfo(result);
                            try
                            {
                                // The parsed padding is stored as its ToString() text. Only
                                // FormatException is caught, leaving CellPadding unchanged while
                                // data has already been created.
                                result.data.CellPadding = PaddingParser.b((string)reader.nx).ToString();
                            }
                            catch (FormatException)
                            {
                            }

                            continue;
                        case "watermark":
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null)
                                continue;
                            EnsureCellInfo(result);
                            // A non-string, non-null token stores null, because of the as-cast.
                            result.data.WaterMark = reader.nx as string;
                            continue;
                        case "labelOptions":
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null)
                                continue;
                            EnsureCellInfo(result);
                            // The label options object is read through JsonHelper2.ReadJson, with
                            // CellTypeReader.ReadLabelOptions doing the per-property work.
                            result.data.LabelData = JsonHelper2.ReadJson<AutoIo.WorksheetStyles.LabelOptions>(reader, CellTypeReader.ReadLabelOptions);
                            continue;
                        case "quotePrefix":
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null) continue;
                            // The QuotePrefix part flag is set together with the value, so a false
                            // value is still recorded as given.
                            result.style.QuotePrefix = Convert.ToBoolean(reader.nx);
                            result.style.appliedFlags |= StyleParts.QuotePrefix;
                            continue;
                        case "backgroundImage":
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null) continue;
                            EnsureCellInfo(result);
                            // An existing BackgroundImage is reused, so a repeated key calls
                            // SetSource again on the same instance.
                            if (result.data.BackgroundImage == null)
                            {
                                result.data.BackgroundImage = new BackgroundImage();
                            }

                            BackgroundImage backgroundImage = result.data.BackgroundImage;
                            string imageSource = reader.nx as string;
                            backgroundImage.SetSource(imageSource);
                            continue;
                        case "backgroundImageLayout":
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null) continue;
                            EnsureCellInfo(result);
                            // The layout arrives as an integer and is mapped by
                            // ImageLayoutConverter.ParseLayout.
                            result.data.ImageLayout = ImageLayoutConverter.ParseLayout(Convert.ToInt32(reader.nx));
                            continue;
                        case "decoration":
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null) continue;
                            EnsureCellInfo(result);
                            // ReadDecorations accepts either an array or a single object; a single
                            // object becomes a one-item list.
                            result.data.Decorations = ReadDecorations(reader);
                            continue;
                        case "mask":
                            reader.abq();
                            if (reader.nw == JsonTokenType2.Null) continue;
                            EnsureCellInfo(result);
                            // ReadMasks follows the same array-or-single-object rule as
                            // decorations.
                            result.data.Masks = ReadMasks(reader);
                            continue;
                        case "allowEditInCell":
                            reader.abq();
                            EnsureCellInfo(result);
                            // Like showEllipsis, there is no null check: a JSON null gives false
                            // but still creates data.
                            result.data.AllowEditInCell = Convert.ToBoolean(reader.nx);
                            continue;
                    }

                    // Unknown keys are only logged at debug level, and parsing carries on with the
                    // next token.
                    SheetSerializer.logger.LogDebug("Unknow node: " + reader.nx?.ToString());
                }
            }

            // From here on the buffered values are applied. Formatters and fonts are applied
            // before Trim, and rotation after it.
            ApplyFormatter(result, formatter, autoFormatter);
            ApplyFont(result.style, hasFontStyle, fontStyle, hasFontWeight, fontWeight, hasFontSize, fontSize, hasFontFamily, fontFamily, font);
            result.style.Trim();
            // A rotation is applied only when isVerticalText is false and textOrientation is
            // nonzero and either between -90 and 90 or exactly 255. For example 45 stays 45, 120
            // and -100 are ignored, 0 leaves rotation unset, and 255 passes unchanged.
            if (!((textOrientation > 90 && textOrientation != 255 || textOrientation < -90 || textOrientation == 0) | isVerticalText))
            {
                // Negative angles are moved into the range above 90: -45 becomes 135, and -90
                // becomes 180.
                if (textOrientation < 0) textOrientation = -textOrientation + 90;
                result.style.Alignment.g = textOrientation;
                result.style.Alignment.nat |= AlignmentProperties.TextRotation;
            }

            if (string.IsNullOrEmpty(result.name))
            {
                // A missing or empty name is replaced by a fresh GUID string, so every returned
                // style has a non-empty name and two unnamed styles never share one.
                result.name = Guid.NewGuid().ToString();
            }

            return result;
        }

        /// <summary>
        /// Picks one wrapper and derives the format code. Its CustomFormatter details are copied
        /// into data, FormatCached serves as a fallback, and c takes precedence over it. With no
        /// code at all, FormatCode becomes "General".
        /// </summary>
        private static void ApplyFormatter(StyleReference style, CellFormatWrapper formatter, CellFormatWrapper autoFormatter)
        {
            // formatter wins when both are present. When neither key was given the method returns
            // without touching FormatCode or its part flag.
            CellFormatWrapper wrapper = formatter ?? autoFormatter;
            if (wrapper == null)
                return;
            string formatCode = null;
            CellFormatDetails details = wrapper.d;
            if (details != null)
            {
                // The details are stored as CustomFormatter, and data is created only when needed.
                style.data = style.data ?? new CellStyleOptions();
                style.data.CustomFormatter = details;
            }

            if (details != null && details.FormatCached != null)
            {
                formatCode = details.FormatCached;
            }

            // A non-null c overrides FormatCached. For example, a FormatCached of "0.00" with c
            // "#,##0" yields "#,##0".
            formatCode = wrapper.c ?? formatCode;
            // A null code falls back to "General", while an empty code changes nothing and sets no
            // flag. The empty case is therefore the only one that leaves the style without a
            // format code.
            if (formatCode != null)
            {
                if (!string.IsNullOrEmpty(formatCode))
                {
                    // Every single quote is stripped, so "'0.00'" becomes 0.00 before it is stored
                    // and flagged.
                    formatCode = formatCode.Replace("'", "");
                    style.style.FormatCode = formatCode;
                    style.style.appliedFlags |= StyleParts.FormatCode;
                }
            }
            else
            {
                style.style.FormatCode = "General";
                style.style.appliedFlags |= StyleParts.FormatCode;
            }
        }

        /// <summary>
        /// Applies either the separate fontStyle, fontWeight, fontSize and fontFamily values or,
        /// when none of those keys appeared, the "font" shorthand. Each separate key sets its
        /// FontProperties flag even when its value cannot be used.
        /// </summary>
        private static void ApplyFont(CellFormat4 format, bool hasFontStyle, string fontStyle, bool hasFontWeight, string fontWeight, bool hasFontSize, string fontSize, bool hasFontFamily, string fontFamily, string font)
        {
            // The non-short-circuit | only combines four bools. One present key is enough for the
            // shorthand to be ignored completely.
            if (hasFontStyle | hasFontWeight | hasFontSize | hasFontFamily)
            {
                if (hasFontStyle)
                {
                    format.Font.ncr |= FontProperties.Italic;
                    // Only "italic", compared case-insensitively, gives true; "normal" and
                    // "oblique" both give false, while the Italic flag is still set.
                    format.Font.i = string.Equals(fontStyle, "italic", StringComparison.OrdinalIgnoreCase);
                }

                if (hasFontWeight)
                {
                    format.Font.ncr |= FontProperties.Bold;
                    // "bold" (any case) gives true. A numeric weight counts only above 500, so
                    // "600" gives true and "500" or "400" give false. Any other text, such as
                    // "bolder", gives false.
                    if (string.Equals(fontWeight, "bold", StringComparison.OrdinalIgnoreCase))
                    {
                        format.Font.h = true;
                    }
                    else if (int.TryParse(fontWeight, out int num))
                    {
                        format.Font.h = num > 500;
                    }
                    else
                    {
                        format.Font.h = false;
                    }
                }

                if (hasFontSize)
                {
                    format.Font.ncr |= FontProperties.Size;
                    if (!string.IsNullOrEmpty(fontSize))
                    {
                        // Only values ending in a case-sensitive "px" or "pt" are parsed, so
                        // "12px" and "11pt" are accepted. "12" and "12PX" leave Font.r unchanged
                        // even though the Size flag is set.
                        if (fontSize.EndsWith("px", StringComparison.Ordinal) || fontSize.EndsWith("pt", StringComparison.Ordinal))
                        {
                            double? num2 = StyleConverter3.ParseFontSize(fontSize);
                            // A null or NaN parse result is discarded, and r keeps its previous
                            // value.
                            if (num2.HasValue && !double.IsNaN(num2.Value))
                            {
                                format.Font.r = num2.Value;
                            }
                        }
                    }
                }

                if (hasFontFamily)
                {
                    // The Family flag is set even when the value is empty, so an empty fontFamily
                    // key still marks the family as given.
                    format.Font.ncr |= FontProperties.Family;
                    if (!string.IsNullOrEmpty(fontFamily))
                    {
                        string text = fontFamily;
                        text = text.Trim();
                        if (!string.IsNullOrEmpty(text))
                        {
                            // For "'My Font', serif" the first part is unquoted into ncu and sets
                            // Name, and the second part is mapped by FontFamilyId into ncv. Parts
                            // after the second are ignored.
                            string[] array = text.Split(',');
                            // Splitting a non-empty string always yields at least one part, so
                            // this test always holds here.
                            if (array.Length != 0)
                            {
                                // If unquoting leaves an empty name, ncu and the Name flag stay as
                                // they were, but the family id is still written.
                                string text2 = StyleConverter3.UnquoteName(array[0]);
                                FontInfo2 fontInfo = format.Font;
                                if (!string.IsNullOrEmpty(text2))
                                {
                                    fontInfo.ncu = text2;
                                    fontInfo.ncr |= FontProperties.Name;
                                }

                                if (array.Length > 1)
                                {
                                    int num3 = StyleConverter3.FontFamilyId(array[1]);
                                    fontInfo.ncv = num3;
                                    fontInfo.ncr |= FontProperties.Family;
                                    return;
                                }

                                // With only one part the family id is reset to 0 rather than left
                                // as it was.
                                fontInfo.ncv = 0;
                                fontInfo.ncr |= FontProperties.Family;
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                // The shorthand is parsed into Font by ref, and font may be null when the key was
                // absent or not a string.
                StyleConverter3.ParseFontShorthand(ref format.Font, font);
            }
        }

        /// <summary>
        /// Reads a JSON array of drop-down objects. A reader still at None is advanced first, and
        /// anything other than an array throws FormatException. Null elements are kept as null
        /// entries so positions are preserved: [null, {...}] gives two items, the first one null.
        /// An empty array gives an empty list.
        /// </summary>
        private static List<CellDropDown> ReadDropDowns(JsonTokenReader reader)
        {
            if (reader.nw == JsonTokenType2.None)
            {
                if (!reader.abq())
                {
                    throw new FormatException("Error reading JArray from JsonReader.");
                }
            }

            if (reader.nw != JsonTokenType2.StartArray)
            {
                throw new FormatException("Error reading JArray from JsonReader. Current JsonReader item is not an array.");
            }

            List<CellDropDown> list = new List<CellDropDown>();
            // The nz at StartArray is saved. The matching EndArray is expected at the same nz, and
            // a mismatch after the loop means the input ended inside the array.
            int num = reader.nz;
            if (!reader.abq())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }

            do
            {
                CellDropDown item = null;
                // An object element is read through JsonHelper2.ReadJson with
                // CellTypeReader.ReadDropDown. EndArray ends the loop before anything is added,
                // and any other token except null throws.
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    item = JsonHelper2.ReadJson<CellDropDown>(reader, CellTypeReader.ReadDropDown);
                }
                else
                {
                    if (reader.nw == JsonTokenType2.EndArray)
                    {
                        break;
                    }

                    if (reader.nw != JsonTokenType2.Null)
                    {
                        throw new FormatException("Unexpected token while loading JArray.");
                    }
                }

                list.Add(item);
            }
            while (reader.abq());
            // When abq() returns false before EndArray is met, nz differs from the saved value and
            // the method throws instead of returning a partial list.
            if (reader.nz != num)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return list;
        }

        /// <summary>
        /// Reads an array of cell buttons with the same rules as ReadDropDowns: objects are read
        /// through CellTypeReader.ReadCellButton, nulls are kept, other tokens throw, and
        /// truncation is caught by the nz check.
        /// </summary>
        private static List<CellButton> ReadCellButtons(JsonTokenReader reader)
        {
            if (reader.nw == JsonTokenType2.None)
            {
                if (!reader.abq())
                {
                    throw new FormatException("Error reading JArray from JsonReader.");
                }
            }

            if (reader.nw != JsonTokenType2.StartArray)
            {
                throw new FormatException("Error reading JArray from JsonReader. Current JsonReader item is not an array.");
            }

            List<CellButton> list = new List<CellButton>();
            int num = reader.nz;
            if (!reader.abq())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }

            do
            {
                CellButton item = null;
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    item = JsonHelper2.ReadJson<CellButton>(reader, CellTypeReader.ReadCellButton);
                }
                else
                {
                    if (reader.nw == JsonTokenType2.EndArray)
                    {
                        break;
                    }

                    if (reader.nw != JsonTokenType2.Null)
                    {
                        throw new FormatException("Unexpected token while loading JArray.");
                    }
                }

                list.Add(item);
            }
            while (reader.abq());
            if (reader.nz != num)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return list;
        }

        /// <summary>
        /// Reads an array of decoration objects with the same element rules. At None, the result of
        /// abq() is not checked, so an exhausted reader reaches the StartArray test and throws
        /// there.
        /// </summary>
        private static List<BorderSource> ReadDecorationArray(JsonTokenReader reader)
        {
            if (reader.nw == JsonTokenType2.None)
            {
                reader.abq();
            }

            if (reader.nw != JsonTokenType2.StartArray)
            {
                throw new FormatException("Error reading JArray from JsonReader. Current JsonReader item is not an array.");
            }

            List<BorderSource> list = new List<BorderSource>();
            int num = reader.nz;
            if (!reader.abq())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }

            do
            {
                BorderSource item = null;
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    item = JsonHelper2.ReadJson<BorderSource>(reader, CellTypeReader.ReadDecoration);
                }
                else
                {
                    if (reader.nw == JsonTokenType2.EndArray)
                    {
                        break;
                    }

                    if (reader.nw != JsonTokenType2.Null)
                    {
                        throw new FormatException("Unexpected token while loading JArray.");
                    }
                }

                list.Add(item);
            }
            while (reader.abq());
            if (reader.nz != num)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return list;
        }

        /// <summary>
        /// Accepts a mask value in three shapes: an array, read by ReadMaskList; a single object,
        /// wrapped in a one-item list; or null, which returns null. Any other token throws
        /// FormatException.
        /// </summary>
        private static List<BorderStyleEntry> ReadMasks(JsonTokenReader reader)
        {
            if (reader.nw == JsonTokenType2.None)
            {
                reader.abq();
            }

            // The nz is saved before dispatch, and the sub-readers must leave the reader at the
            // same nz or the call throws.
            int num = reader.nz;
            List<BorderStyleEntry> result;
            switch (reader.nw)
            {
                case JsonTokenType2.StartArray:
                    result = ReadMaskList(reader);
                    break;
                case JsonTokenType2.StartObject:
                    result = new List<BorderStyleEntry>
                    {
                        JsonHelper2.ReadJson<BorderStyleEntry>(reader, CellTypeReader.ReadMask)
                    };
                    break;
                case JsonTokenType2.Null:
                    result = null;
                    break;
                default:
                    throw new FormatException("Unexpected token while loading composite type.");
            }

            if (reader.nz != num)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return result;
        }

        /// <summary>
        /// Same three shapes as ReadMasks, but for decorations: an array goes to
        /// ReadDecorationArray, a single object becomes a one-item list, and null returns null.
        /// </summary>
        private static List<BorderSource> ReadDecorations(JsonTokenReader reader)
        {
            if (reader.nw == JsonTokenType2.None)
            {
                reader.abq();
            }

            int num = reader.nz;
            List<BorderSource> result;
            switch (reader.nw)
            {
                case JsonTokenType2.StartArray:
                    result = ReadDecorationArray(reader);
                    break;
                case JsonTokenType2.StartObject:
                    result = new List<BorderSource>
                    {
                        JsonHelper2.ReadJson<BorderSource>(reader, CellTypeReader.ReadDecoration)
                    };
                    break;
                case JsonTokenType2.Null:
                    result = null;
                    break;
                default:
                    throw new FormatException("Unexpected token while loading composite type.");
            }

            if (reader.nz != num)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return result;
        }

        /// <summary>
        /// Checks that the value is an array, then leaves the element loop to ReadMaskItems and
        /// verifies afterwards that nz is back at the array's level.
        /// </summary>
        private static List<BorderStyleEntry> ReadMaskList(JsonTokenReader reader)
        {
            if (reader.nw == JsonTokenType2.None)
            {
                if (!reader.abq())
                {
                    throw new FormatException("Error reading JArray from JsonReader.");
                }
            }

            if (reader.nw != JsonTokenType2.StartArray)
            {
                throw new FormatException("Error reading JArray from JsonReader. Current JsonReader item is not an array.");
            }

            List<BorderStyleEntry> list = new List<BorderStyleEntry>();
            int num = reader.nz;
            if (!reader.abq())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }

            ReadMaskItems(reader, list);
            if (reader.nz != num)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return list;
        }

        /// <summary>
        /// Adds one entry per element until EndArray, which returns without adding. Null elements
        /// become null entries, and any other token throws. If abq() runs out first, the loop just
        /// ends and the caller's nz check reports the truncation.
        /// </summary>
        private static void ReadMaskItems(JsonTokenReader reader, List<BorderStyleEntry> list)
        {
            do
            {
                BorderStyleEntry item;
                switch (reader.nw)
                {
                    case JsonTokenType2.StartObject:
                        item = JsonHelper2.ReadJson<BorderStyleEntry>(reader, CellTypeReader.ReadMask);
                        break;
                    case JsonTokenType2.Null:
                        item = null;
                        break;
                    case JsonTokenType2.EndArray:
                        return;
                    default:
                        throw new FormatException("Unexpected token while loading JArray.");
                }

                list.Add(item);
            }
            while (reader.abq());
        }

        /// <summary>
        /// Creates the per-cell options only on first use, so styles without such keys keep data
        /// null.
        /// </summary>
        private static void EnsureCellInfo(StyleReference style)
        {
            style.data = style.data ?? new CellStyleOptions();
        }

        /// <summary>
        /// Returns an object or array value as JSON text. AppendJson writes the body after the
        /// opening bracket written here, and a trailing comma at the end of the text is removed. A
        /// scalar value yields an empty string.
        /// </summary>
        public static string ReadJsonText(JsonTokenReader reader)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (reader.nw == JsonTokenType2.PropertyName)
            {
                reader.abq();
            }

            if (reader.nw == JsonTokenType2.StartObject || reader.nw == JsonTokenType2.StartArray)
            {
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    stringBuilder.Append('{');
                }
                else
                {
                    stringBuilder.Append('[');
                }

                AppendJson(reader, stringBuilder);
                if (stringBuilder.ToString().EndsWith(",", StringComparison.Ordinal))
                {
                    stringBuilder.Remove(stringBuilder.Length - 1, 1);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same serialisation as ReadJsonText for objects and arrays, but the StringBuilder itself
        /// is returned so callers can tell a composite value apart by type. A scalar returns nx as
        /// it is.
        /// </summary>
        public static object ReadValue(JsonTokenReader reader)
        {
            if (reader.nw == JsonTokenType2.PropertyName)
            {
                reader.abq();
            }

            StringBuilder stringBuilder = new StringBuilder();
            if (reader.nw == JsonTokenType2.StartObject || reader.nw == JsonTokenType2.StartArray)
            {
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    stringBuilder.Append('{');
                }
                else
                {
                    stringBuilder.Append('[');
                }

                AppendJson(reader, stringBuilder);
                if (stringBuilder.ToString().EndsWith(",", StringComparison.Ordinal))
                {
                    stringBuilder.Remove(stringBuilder.Length - 1, 1);
                }

                return stringBuilder;
            }

            return reader.nx;
        }

        private static CellFormatWrapper ReadFormatter(JsonTokenReader reader)
        {
            object obj = ReadValue(reader);
            // A composite value is parsed again from its text with a Newtonsoft JsonTextReader and
            // a fresh ChartReadContext, and both readers are disposed afterwards.
            if (obj is StringBuilder stringBuilder)
            {
                using (StringReader stringReader = new StringReader(stringBuilder.ToString()))
                {
                    using JsonTextReader reader2 = new JsonTextReader(stringReader);
                    return AutoIo.StyleJsonReader.ReadCellFormatWrapper(reader2, new ChartReadContext());
                }
            }

            // A plain string becomes the wrapper's c, for example "0.00%".
            if (obj is string text)
            {
                return new CellFormatWrapper
                {
                    c = text
                };
            }

            // Numbers, booleans and null all yield an empty wrapper.
            return new CellFormatWrapper();
        }

        /// <summary>
        /// Fills one border edge from a JSON object and returns whether it ended with a usable
        /// color or style. JSON null returns false at once. Keys are matched by name, and "style"
        /// is handled after the switch.
        /// </summary>
        internal static bool ReadBorder(ref BorderEdge border, JsonTokenReader reader)
        {
            // The Style flag is added before any check, so even a null value leaves it set for
            // callers that ignore the result.
            border.nbd |= BorderPartFlags.Style;
            if (reader.nw == JsonTokenType2.Null)
            {
                return false;
            }

            // The nz of the border object is saved, so only its own EndObject ends the loop.
            int num = reader.nz;
            bool flag = false;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && num == reader.nz)
                {
                    break;
                }

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        default:
                            continue;
                        case "color":
                        case "borderColor":
                            reader.abq();
                            // flag records that a color key was seen, even a blank one; a blank or
                            // whitespace color leaves nbe unchanged.
                            flag = true;
                            if (string.IsNullOrWhiteSpace(reader.nx as string))
                            {
                                continue;
                            }

                            border.nbe = StyleConverter3.ParseColor(reader.nx as string);
                            border.nbe.Normalize();
                            continue;
                        case "borderStyle":
                            {
                                reader.abq();
                                string text = reader.nx as string;
                                border.nbf = StyleConverter3.ParseBorderStyleName(text);
                                continue;
                            }
                        case "borderWidth":
                            reader.abq();
                            // A width of 0 forces style None. Other widths are ignored, and a
                            // later "borderStyle" or "style" key overrides this.
                            if (Convert.ToInt32(reader.nx) == 0)
                            {
                                border.nbf = BorderLineStyle.None;
                            }

                            continue;
                        // Only "style" breaks out to the code below, while every other case
                        // continues the loop.
                        case "style":
                            break;
                    }

                    reader.abq();
                    // An integer or a string is accepted; any other token, such as null, skips the
                    // key.
                    if (reader.nw != JsonTokenType2.Integer && reader.nw != JsonTokenType2.String)
                    {
                        continue;
                    }

                    border.nbf = StyleConverter3.ToBorderLineStyle(Convert.ToInt32(reader.nx));
                    // The default "#000000" color is applied only when no color key came before
                    // "style". A color key after it still overwrites the default, so
                    // {"style":1,"color":"#FF0000"} ends with #FF0000.
                    if (flag)
                    {
                        continue;
                    }

                    border.nbe = StyleConverter3.ParseColor("#000000");
                    border.nbe.Normalize();
                }
            }

            // No color and no style means the edge is empty: every part flag, including the Style
            // flag set on entry, is cleared and false is returned.
            if (border.nbe.Kind == ColorKind.None && border.nbf == BorderLineStyle.None)
            {
                border.nbd = BorderPartFlags.None;
                return false;
            }

            // With a color but style None, the color is dropped and true is still returned.
            if (border.nbf == BorderLineStyle.None)
            {
                border.nbe = default(ThemeColor2);
            }

            return true;
        }

        /// <summary>
        /// Applies the same color and style rules as ReadBorder to an already parsed dictionary. A
        /// null dictionary returns false, other keys are ignored, and the Style flag is added only
        /// when a usable style value is found.
        /// </summary>
        internal static bool ReadBorderDictionary(ref BorderEdge border, Dictionary<string, object> dict)
        {
            if (dict == null)
            {
                return false;
            }

            bool flag = false;
            foreach (KeyValuePair<string, object> item in dict)
            {
                switch (item.Key)
                {
                    case "color":
                        // As in ReadBorder, a color key counts for the default-color rule even
                        // when blank. Enumeration order decides whether it precedes "style".
                        flag = true;
                        if (string.IsNullOrWhiteSpace(item.Value as string))
                        {
                            break;
                        }

                        border.nbe = StyleConverter3.ParseColor(item.Value as string);
                        border.nbe.Normalize();
                        break;
                    case "style":
                        {
                            object value = item.Value;
                            // Only string and long values are converted, and other value types
                            // leave the style unchanged.
                            if (value is string || value is long)
                            {
                                border.nbf = StyleConverter3.ToBorderLineStyle(Convert.ToInt32(item.Value));
                                border.nbd |= BorderPartFlags.Style;
                                if (!flag)
                                {
                                    border.nbe = StyleConverter3.ParseColor("#000000");
                                    border.nbe.Normalize();
                                }
                            }

                            break;
                        }
                }
            }

            if (border.nbe.Kind == ColorKind.None && border.nbf == BorderLineStyle.None)
            {
                border.nbd = BorderPartFlags.None;
                return false;
            }

            if (border.nbf == BorderLineStyle.None)
            {
                border.nbe = default(ThemeColor2);
            }

            return true;
        }

        /// <summary>
        /// Parses text such as "color_#FF0000|style_1": parts are split on '|', then each part on
        /// '_' into a key and a value. Returns false only for null input and true otherwise, even
        /// when nothing matched.
        /// </summary>
        internal static bool ParseBorderString(ref BorderEdge border, string border_descri)
        {
            if (border_descri == null)
            {
                return false;
            }

            string[] array = border_descri.Split('|');
            bool flag = false;
            // The default "#000000" color is used only when the whole text is a single part
            // beginning with "style". So "style_1" gets it, while "color_#FF0000|style_1" keeps
            // #FF0000.
            if (array.Length == 1 && array[0].StartsWith("style", StringComparison.Ordinal))
            {
                flag = true;
            }

            string[] array2 = array;
            foreach (string text in array2)
            {
                string[] array3 = text.Split('_');
                // Parts that do not split into exactly two pieces, such as "color" or "a_b_c", are
                // skipped.
                if (array3.Length != 2)
                {
                    continue;
                }

                if (array3[0] == "color")
                {
                    if (!string.IsNullOrWhiteSpace(array3[1]))
                    {
                        border.nbe = StyleConverter3.ParseColor(array3[1]);
                        border.nbe.Normalize();
                    }
                }
                else
                {
                    if (!(array3[0] == "style"))
                    {
                        continue;
                    }

                    if (!string.IsNullOrWhiteSpace(array3[1]))
                    {
                        // The style number goes through Convert.ToInt32, so a non-numeric value
                        // like "style_x" throws FormatException.
                        border.nbf = StyleConverter3.ToBorderLineStyle(Convert.ToInt32(array3[1]));
                        border.nbd |= BorderPartFlags.Style;
                        if (flag)
                        {
                            border.nbe = StyleConverter3.ParseColor("#000000");
                            border.nbe.Normalize();
                        }
                    }
                    else
                    {
                        // An empty style value, as in "style_", clears the whole edge through
                        // Clear.
                        border.Clear();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads a position object, storing "left" in DoubleOption1 and "top" in DoubleOption2. The
        /// loop ends at the EndObject whose nz matches the one saved on entry, and other keys are
        /// ignored.
        /// </summary>
        private static void ReadPosition(Worksheet2 self, JsonTokenReader reader)
        {
            int num = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && num == reader.nz)
                {
                    break;
                }

                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "left":
                            reader.abq();
                            // Values are converted with FormatContext.e as the format provider, so
                            // a numeric string also works; a non-numeric string throws
                            // FormatException.
                            self.DoubleOption1 = Convert.ToDouble(reader.nx, FormatContext.e);
                            break;
                        case "top":
                            reader.abq();
                            self.DoubleOption2 = Convert.ToDouble(reader.nx, FormatContext.e);
                            break;
                    }
                }
            }
        }
    }
}
