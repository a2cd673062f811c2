using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
using GrapeCity.Documents.Excel.AutoIo;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    internal static class WorksheetStyleConverter
    {
        /// <summary>
        /// Each format-derived field is filled only when its part is included and, inside the part,
        /// only when that part's own property bit is set; otherwise it stays null. Option-derived
        /// fields such as BackgroundImage, Watermark and the lists are copied whatever the include
        /// flags say. The document is dereferenced unconditionally at the theme-font lookup, so it
        /// must not be null even when format is.
        /// </summary>
        public static CellStyleData BuildWorksheetStyle(CellStyleOptions options, AutoIo.Styles.CellStyle styleSheet, CellFormat4 format, SpreadsheetDocument document, CellFormatState state = null)
        {
            // A non-null state overrides the format's appliedFlags completely for these six parts.
            // With both null, GetValueOrDefault yields false and every format part is left out.
            // Example: state null and appliedFlags Font|Fill gives includeFont and includeFill
            // true and the other four false.
            bool includeAlignment = (state != null ? state.IncludeAlignment : format?.appliedFlags.HasFlag(StyleParts.Alignment)).GetValueOrDefault();
            bool includeBorder = (state != null ? state.IncludeBorder : format?.appliedFlags.HasFlag(StyleParts.Border)).GetValueOrDefault();
            bool includeFill = (state != null ? state.IncludeFill : format?.appliedFlags.HasFlag(StyleParts.Fill)).GetValueOrDefault();
            bool includeFont = (state != null ? state.IncludeFont : format?.appliedFlags.HasFlag(StyleParts.Font)).GetValueOrDefault();
            bool includeFormatCode = (state != null ? state.IncludeFormatCode : format?.appliedFlags.HasFlag(StyleParts.FormatCode)).GetValueOrDefault();
            bool includeProtection = (state != null ? state.IncludeProtection : format?.appliedFlags.HasFlag(StyleParts.Protection)).GetValueOrDefault();

            BorderCollection borders = format?.Border;
            // defaultFont is the first element of document.Events.sr.tz, or null when that array
            // is null or empty; it is handed to ConvertFont and AsStyleDocument.
            FontInfo2[] themeFonts = document.Events.sr.tz;
            FontInfo2 defaultFont = themeFonts?.FirstOrDefault();

            var style = new CellStyleData
            {
                @as = includeFill ? ConvertBackColor(format?.Fill, document) : null,
                BackgroundImage = options?.BackgroundImage?.f,
            };

            style.BackgroundImageLayout = (int?)options?.ImageLayout;
            // Three gates apply to each side: the border part is included, nay carries that side's
            // bit, and ConvertBorderSide can still return null for an edge whose nbd or nbf is
            // zero. The == true comparison turns the null produced by a missing border collection
            // into false.
            style.BorderBottom = includeBorder && borders?.nay.HasFlag(BorderSides.Bottom) == true ? ConvertBorderSide(borders.nbc, document) : null;
            style.BorderLeft = includeBorder && borders?.nay.HasFlag(BorderSides.Left) == true ? ConvertBorderSide(borders.naz, document) : null;
            style.BorderRight = includeBorder && borders?.nay.HasFlag(BorderSides.Right) == true ? ConvertBorderSide(borders.nba, document) : null;
            style.BorderTop = includeBorder && borders?.nay.HasFlag(BorderSides.Top) == true ? ConvertBorderSide(borders.nbb, document) : null;
            style.CellButtons = ToCopiedNumberFormatList(options?.CellButtons);
            style.CellPadding = options != null && options.CellPadding != null ? PaddingParser.b(options.CellPadding).ToString() : null;
            style.CellType = FinalizeStyleSheet(styleSheet);
            style.Decoration = options?.Decorations?.FirstOrDefault();
            // The diagonals also require borders.i or borders.j respectively, and both read the
            // same edge h, so when both are set they receive identical converted lines.
            style.DiagonalDown = includeBorder && borders?.nay.HasFlag(BorderSides.DiagonalDown) == true && borders.i ? ConvertBorderSide(borders.h, document) : null;
            style.DiagonalUp = includeBorder && borders?.nay.HasFlag(BorderSides.DiagonalUp) == true && borders.j ? ConvertBorderSide(borders.h, document) : null;
            style.DropDowns = ToCopiedStyleList(options?.DropDowns);
            style.Font = includeFont ? ConvertFont(format?.Font, defaultFont) : null;
            style.ForeColor = includeFont ? ConvertFontColor(format?.Font, document) : null;
            // ConvertNumberFormat prefers options.CustomFormatter over the format code, but
            // neither is consulted unless the number-format part is included.
            style.Formatter = includeFormatCode ? ConvertNumberFormat(format?.FormatCode, options?.CustomFormatter) : null;
            style.HAlign = includeAlignment && format?.Alignment?.nat.HasFlag(AlignmentProperties.HAlignment) == true
                ? ConvertHorizontalAlignment(format?.Alignment?.nau)
                : null;
            style.ImeMode = null;
            // IsVerticalText and TextOrientation both read g under the same TextRotation bit. A
            // value of 255 gives IsVerticalText true and TextOrientation null, 0 gives false and
            // 0, and any other angle gives null and the angle passed through NormalizeRotation.
            style.IsVerticalText = includeAlignment && format?.Alignment?.nat.HasFlag(AlignmentProperties.TextRotation) == true
                ? ConvertVerticalText(format?.Alignment?.g)
                : null;
            style.LabelOptions = AsStyleDocument(options?.LabelData, defaultFont);
            // Locked and Hidden are reported independently; each needs both the protection part
            // and its own ProtectionFlags bit, so a part with only the Locked bit leaves Hidden
            // null.
            style.Locked = includeProtection && format?.Protection.Flags.HasFlag(ProtectionFlags.Locked) == true
                ? format?.Protection.IsLocked
                : null;
            style.Hidden = includeProtection && format?.Protection.Flags.HasFlag(ProtectionFlags.Hidden) == true
                ? format?.Protection.IsHidden
                : null;
            // Name comes only from state; without a state object it stays null.
            style.Name = state?.FormatCodeText;
            style.ParentName = null;
            // QuotePrefix is tested directly against appliedFlags, so a state object has no effect
            // on it.
            style.QuotePrefix = format?.appliedFlags.HasFlag(StyleParts.QuotePrefix) == true ? format?.QuotePrefix : null;
            // KeepIfEquals keeps ShowEllipsis only when true and TabStop only when false.
            // ToCellFormat reads a null ShowEllipsis back as false and a null TabStop as true, so
            // dropping the other value still round-trips.
            style.ShowEllipsis = KeepIfEquals(options?.ShowEllipsis, true);
            style.ShrinkToFit = includeAlignment && format?.Alignment?.nat.HasFlag(AlignmentProperties.ShrinkToFit) == true
                ? format?.Alignment?.f
                : null;
            style.TabStop = KeepIfEquals(options?.TabStop, false);
            style.TextDecoration = includeFont ? ToUnderlineStyle(format?.Font) : null;
            style.TextIndent = includeAlignment && format?.Alignment?.nat.HasFlag(AlignmentProperties.Indent) == true
                ? format?.Alignment?.naw
                : null;
            style.TextOrientation = includeAlignment && format?.Alignment?.nat.HasFlag(AlignmentProperties.TextRotation) == true
                ? ConvertRotation(format?.Alignment?.g)
                : null;
            style.ThemeFont = includeFont ? ConvertFontScheme(format?.Font) : null;
            style.VAlign = includeAlignment && format?.Alignment?.nat.HasFlag(AlignmentProperties.VAlignment) == true
                ? ConvertVerticalAlignment(format?.Alignment?.nav)
                : null;
            style.Watermark = options?.WaterMark;
            style.WordWrap = includeAlignment && format?.Alignment?.nat.HasFlag(AlignmentProperties.WrapText) == true
                ? format?.Alignment?.nax
                : null;

            return style;
        }

        internal static void NormalizeWorksheetStyle(CellStyleData style)
        {
            if (style.@as?.d?.Type?.c == 0)
                style.@as = null;

            style.HAlign = style.HAlign ?? HorizontalAlignment2.General;
            style.VAlign = style.VAlign ?? VerticalAlignment2.Bottom;
            style.ImeMode = style.ImeMode ?? 1;
        }

        /// <summary>
        /// Null stays null, a value equal to expected is returned unchanged and any other value
        /// becomes null. Example: (true, true) returns true, while (false, true) returns null.
        /// </summary>
        private static bool? KeepIfEquals(bool? value, bool expected)
        {
            if (!value.HasValue)
                return value;
            if (value.Value != expected)
                return null;
            return value;
        }

        /// <summary>
        /// A null input yields Bottom, the same default NormalizeWorksheetStyle applies.
        /// Distributed and any value outside the listed cases produce null, so those alignments
        /// leave VAlign empty.
        /// </summary>
        public static VerticalAlignment2? ConvertVerticalAlignment(VerticalAlignment? vertical)
        {
            if (vertical == null)
                return VerticalAlignment2.Bottom;

            switch (vertical.Value)
            {
                case VerticalAlignment.Top:
                    return VerticalAlignment2.Top;
                case VerticalAlignment.Center:
                    return VerticalAlignment2.Center;
                case VerticalAlignment.Bottom:
                    return VerticalAlignment2.Bottom;
                case VerticalAlignment.Distributed:
                default:
                    return null;
            }
        }

        /// <summary>
        /// 255 passes through untouched, angles above 90 map to 90 minus the angle and everything
        /// else is returned as given. Examples: 135 becomes -45, 180 becomes -90, and 45 stays 45.
        /// The 255 test uses a tolerance of 1e-12 rather than exact equality.
        /// </summary>
        public static double? NormalizeRotation(double? rotation)
        {
            if (rotation == null)
                return null;

            double value = rotation.Value;
            if (Math.Abs(value - 255d) < 0.000000000001)
                return 255d;
            if (value > 90d)
                return 90d - value;
            return rotation;
        }

        /// <summary>
        /// Tri-state result: 255 means true, 0 means false, and any other angle or null gives null,
        /// leaving the decision to ConvertRotation's TextOrientation.
        /// </summary>
        private static bool? ConvertVerticalText(double? rotation)
        {
            if (rotation == null)
                return null;

            double value = rotation.Value;
            if (Math.Abs(value - 255d) < 0.000000000001)
                return true;
            if (Math.Abs(value) < 0.000000000001)
                return false;
            return null;
        }

        /// <summary>
        /// 255 is turned into null here because ConvertVerticalText already reports it as
        /// IsVerticalText; other angles go through NormalizeRotation.
        /// </summary>
        private static double? ConvertRotation(double? rotation)
        {
            if (rotation == null)
                return null;
            if (Math.Abs(rotation.Value - 255d) < 0.000000000001)
                return null;
            return NormalizeRotation(rotation);
        }

        public static FontUnderlineKinds? ToUnderlineStyle(FontInfo2 font)
        {
            // Returns null when the font is null or neither the underline nor the strike flag is set. Otherwise
            // underline kinds and line-through can combine, and None is a possible result.
            if (font == null)
                return null;
            // Once either the Underline or Strike bit is present, both the underline type j and k
            // are read, whichever bit caused the entry.
            if (!font.ncr.HasFlag(FontProperties.Underline) && !font.ncr.HasFlag(FontProperties.Strike))
                return null;

            // Kinds combine by bitwise OR. Example: j Double with k true gives
            // DoubleUnderline|LineThrough, while a set bit with j matching no listed type and k
            // false returns None rather than null.
            var result = FontUnderlineKinds.None;
            if (font.j == UnderlineType.Single)
                result |= FontUnderlineKinds.Underline;
            else if (font.j == UnderlineType.Double)
                result |= FontUnderlineKinds.DoubleUnderline;
            else if (font.j == UnderlineType.SingleAccounting)
                result |= FontUnderlineKinds.SingleAccountingUnderline;
            else if (font.j == UnderlineType.DoubleAccounting)
                result |= FontUnderlineKinds.DoubleAccountingUnderline;

            if (font.k)
                result |= FontUnderlineKinds.LineThrough;

            return result;
        }

        /// <summary>
        /// Null maps to General, the same default NormalizeWorksheetStyle uses; values outside the
        /// listed cases yield null.
        /// </summary>
        public static HorizontalAlignment2? ConvertHorizontalAlignment(HorizontalAlignment? horizontal)
        {
            if (horizontal == null)
                return HorizontalAlignment2.General;

            switch (horizontal.Value)
            {
                case HorizontalAlignment.General:
                    return HorizontalAlignment2.General;
                case HorizontalAlignment.Left:
                    return HorizontalAlignment2.Left;
                case HorizontalAlignment.Center:
                    return HorizontalAlignment2.Center;
                case HorizontalAlignment.Right:
                    return HorizontalAlignment2.Right;
                case HorizontalAlignment.CenterContinuous:
                    return HorizontalAlignment2.CenterContinuous;
                case HorizontalAlignment.Distributed:
                    return HorizontalAlignment2.Distributed;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Requires the Scheme bit. The strings "Headings" and "Body" must match the ones ApplyFont
        /// compares against, otherwise a round trip loses the theme font.
        /// </summary>
        private static string ConvertFontScheme(FontInfo2 font)
        {
            if (font == null)
                return null;
            if (!font.ncr.HasFlag(FontProperties.Scheme))
                return null;

            switch (font.g)
            {
                case ThemeFont.None:
                    return null;
                case ThemeFont.Major:
                    return "Headings";
                case ThemeFont.Minor:
                    return "Body";
                default:
                    return null;
            }
        }

        /// <summary>
        /// A custom formatter wins over the format code. If it already is a CellFormatDetails the
        /// same instance is wrapped; otherwise its fields are copied into a new one with
        /// CustomerCultureName set to null. Plain code text goes into c and custom formatters into
        /// d, which FormatCode relies on when reading back.
        /// </summary>
        private static CellFormatWrapper ConvertNumberFormat(string formatCode, IWorksheetStyleData customFormatter)
        {
            if (customFormatter != null)
            {
                if (customFormatter is CellFormatDetails details)
                    return new CellFormatWrapper { d = details };

                return new CellFormatWrapper
                {
                    d = new CellFormatDetails
                    {
                        Parent = customFormatter.Parent,
                        CustomerCultureName = null,
                        Name = customFormatter.Name,
                        Properties = customFormatter.Properties,
                        Category = customFormatter.Category,
                    }
                };
            }

            if (formatCode == null)
                return null;

            return new CellFormatWrapper { c = formatCode };
        }

        /// <summary>
        /// Only a font carrying the Color bit yields a color; ApplyFont sets or clears that same
        /// bit on the reverse path.
        /// </summary>
        private static string ConvertFontColor(FontInfo2 font, SpreadsheetDocument document)
        {
            if (font == null)
                return null;
            if (!font.ncr.HasFlag(FontProperties.Color))
                return null;
            return StylesheetWriter.ResolveColorText(font.ncs, true, document);
        }

        /// <summary>
        /// A null font gives null; otherwise the result comes from StylesheetWriter.BuildFontStyle
        /// with the document's first theme font as the first argument.
        /// </summary>
        private static AutoIo.Styles.FontInfo2 ConvertFont(FontInfo2 font, FontInfo2 defaultFont)
        {
            if (font == null)
                return null;
            return StylesheetWriter.BuildFontStyle(defaultFont, font);
        }

        /// <summary>
        /// One-to-one mapping of pattern kinds; any value outside the listed cases returns null,
        /// which ConvertBackColor stores as the pattern type.
        /// </summary>
        public static FillPatternKind? ToPatternType(PatternType2 pattern)
        {
            switch (pattern)
            {
                case PatternType2.None:
                    return FillPatternKind.None;
                case PatternType2.Solid:
                    return FillPatternKind.Solid;
                case PatternType2.MediumGray:
                    return FillPatternKind.MediumGray;
                case PatternType2.DarkGray:
                    return FillPatternKind.DarkGray;
                case PatternType2.LightGray:
                    return FillPatternKind.LightGray;
                case PatternType2.DarkHorizontal:
                    return FillPatternKind.DarkHorizontal;
                case PatternType2.DarkVertical:
                    return FillPatternKind.DarkVertical;
                case PatternType2.DarkDown:
                    return FillPatternKind.DarkDown;
                case PatternType2.DarkUp:
                    return FillPatternKind.DarkUp;
                case PatternType2.DarkGrid:
                    return FillPatternKind.DarkGrid;
                case PatternType2.DarkTrellis:
                    return FillPatternKind.DarkTrellis;
                case PatternType2.LightHorizontal:
                    return FillPatternKind.LightHorizontal;
                case PatternType2.LightVertical:
                    return FillPatternKind.LightVertical;
                case PatternType2.LightDown:
                    return FillPatternKind.LightDown;
                case PatternType2.LightUp:
                    return FillPatternKind.LightUp;
                case PatternType2.LightGrid:
                    return FillPatternKind.LightGrid;
                case PatternType2.LightTrellis:
                    return FillPatternKind.LightTrellis;
                case PatternType2.Gray125:
                    return FillPatternKind.Gray125;
                case PatternType2.Gray0625:
                    return FillPatternKind.Gray0625;
                default:
                    return null;
            }
        }

        private static BorderSide ConvertBorderSide(BorderEdge edge, SpreadsheetDocument document)
        {
            // An edge with no part bits in nbd, or with nbf equal to zero, produces no side at
            // all, even when a color is recorded.
            if (edge.nbd == 0 || edge.nbf == 0)
                return null;

            var side = new BorderSide
            {
                Color = edge.nbd.HasFlag(BorderPartFlags.Color) ? StylesheetWriter.ResolveColorText(edge.nbe, true, document) : null
            };
            // Color and Style are each copied only when their own BorderPartFlags bit is set, so a
            // side can carry just one of them.
            side.Style = edge.nbd.HasFlag(BorderPartFlags.Style) ? StyleConverter3.FromBorderLineStyle(edge.nbf) : (int?)null;
            return side;
        }

        /// <summary>
        /// Pattern fills and GradientFill3 fills are handled; any other fill type, or a gradient
        /// type other than Linear or Path, returns null.
        /// </summary>
        private static BackColorValue ConvertBackColor(SortFormat fill, SpreadsheetDocument document)
        {
            if (fill == null)
                return null;

            if (fill is PatternFill patternFill)
            {
                // A pattern fill with no part bits in nci is treated as absent.
                if (patternFill.nci == 0)
                    return null;

                // Every non-solid pattern, None included, becomes a GradientFill object carrying
                // background color, pattern color and pattern type, each gated by its FillParts
                // bit. Only Solid collapses to plain color text taken from ncl.
                if (patternFill.ncj != PatternType2.Solid)
                {
                    var gradient = new AutoIo.WorksheetStyles.GradientFill
                    {
                        BackgroundColor = patternFill.nci.HasFlag(FillParts.Background) ? StylesheetWriter.ResolveColorText(patternFill.ncl, false, document) : null,
                        PatternColor = patternFill.nci.HasFlag(FillParts.Foreground) ? StylesheetWriter.ResolveColorText(patternFill.nck, true, document) : null,
                    };
                    gradient.Type = patternFill.nci.HasFlag(FillParts.PatterType)
                        ? new GradientTypeValue { c = ToPatternType(patternFill.ncj) }
                        : null;
                    return new BackColorValue { d = gradient };
                }

                return new BackColorValue { c = StylesheetWriter.ResolveColorText(patternFill.ncl, false, document) };
            }

            if (fill is GradientFill3 gradientFill)
            {
                // A gradient with no part bits in ncm is treated as absent.
                if (gradientFill.ncm == 0)
                    return null;

                switch (gradientFill.ncn)
                {
                    // A linear gradient carries only its stops, and they are converted whatever
                    // the Stops bit says.
                    case GradientFillType.Linear:
                        return new BackColorValue
                        {
                            d = new AutoIo.WorksheetStyles.GradientFill { Stops = ToGradientStops(document, gradientFill) }
                        };
                    case GradientFillType.Path:
                        // Path gradients tag Type.d with "path", which ApplyFill checks to send
                        // them back through ConvertFillGradient. Stops and each edge or degree
                        // value appear only when their GradientParts bit is set.
                        var pathFill = new AutoIo.WorksheetStyles.GradientFill
                        {
                            Stops = gradientFill.ncm.HasFlag(GradientParts.Stops) ? ToGradientStops(document, gradientFill) : null,
                            Type = new GradientTypeValue { d = "path" },
                        };
                        pathFill.Left = gradientFill.ncm.HasFlag(GradientParts.Left) ? gradientFill.c : (double?)null;
                        pathFill.Top = gradientFill.ncm.HasFlag(GradientParts.Top) ? gradientFill.e : (double?)null;
                        pathFill.Right = gradientFill.ncm.HasFlag(GradientParts.Right) ? gradientFill.d : (double?)null;
                        pathFill.Bottom = gradientFill.ncm.HasFlag(GradientParts.Bottom) ? gradientFill.m : (double?)null;
                        pathFill.Degree = gradientFill.ncm.HasFlag(GradientParts.Degree) ? gradientFill.a : (double?)null;
                        return new BackColorValue { d = pathFill };
                }
            }

            return null;
        }

        /// <summary>
        /// Each stop becomes its resolved color text plus its nco value, in list order. gradient.n
        /// must not be null, because LINQ's Select throws on a null source.
        /// </summary>
        private static AutoIo.Styles.GradientStop2[] ToGradientStops(SpreadsheetDocument document, GradientFill3 gradient)
        {
            return gradient.n.Select(stop => new AutoIo.Styles.GradientStop2
            {
                c = StylesheetWriter.ResolveColorText(stop.ncp, false, document),
                d = stop.nco,
            }).ToArray();
        }

        /// <summary>
        /// Each part comes from a Get* helper that returns null or an empty value when the matching
        /// Apply* switch is explicitly false. ToIncludeFlags then inspects the finished parts, so
        /// it must run only after they have been assigned.
        /// </summary>
        public static CellFormat4 ToStyleDefinition(CellStyleData style)
        {
            if (style == null)
                return null;

            var xf = new CellFormat4
            {
                Alignment = GetAlignment(style),
                Border = GetBorder(style),
                Fill = GetInterior(style),
                Font = GetFontAll(style),
                FormatCode = FormatCode(style),
                Protection = GetProtection(style),
                QuotePrefix = style.QuotePrefix.GetValueOrDefault()
            };

            xf.appliedFlags = ToIncludeFlags(xf, style);

            return xf;
        }

        /// <summary>
        /// An explicit Apply* true sets the part bit even when the part is empty, an explicit false
        /// suppresses it, and null sets it only when the part exists. Example: ApplyFill null with
        /// a non-null Fill yields Fill, and ApplyBorder false yields no Border. Alignment is judged
        /// by its nat bits because GetAlignment returns an object whenever ApplyAlignment is not
        /// false.
        /// </summary>
        private static StyleParts ToIncludeFlags(CellFormat4 dsXf, CellStyleData style)
        {
            bool increaseAlign = style.ApplyAlignment.GetValueOrDefault() || (style.ApplyAlignment == null && (dsXf.Alignment?.nat).GetValueOrDefault() != 0);
            bool increaseBorder = style.ApplyBorder.GetValueOrDefault() || (style.ApplyBorder == null && dsXf.Border != null);
            bool increaseFill = style.ApplyFill.GetValueOrDefault() || (style.ApplyFill == null && dsXf.Fill != null);
            bool increaseFont = style.ApplyFont.GetValueOrDefault() || (style.ApplyFont == null && dsXf.Font != null);
            bool increaseFmt = style.ApplyNumberFormat.GetValueOrDefault() || (style.ApplyNumberFormat == null && dsXf.FormatCode != null);
            bool increaseProtection = style.ApplyProtection.GetValueOrDefault() || (style.ApplyProtection == null && dsXf.Protection.Flags != 0);

            var result = StyleParts.None;

            if (increaseAlign)
                result |= StyleParts.Alignment;

            if (increaseBorder)
                result |= StyleParts.Border;

            if (increaseFill)
                result |= StyleParts.Fill;

            if (increaseFont)
                result |= StyleParts.Font;

            if (increaseFmt)
                result |= StyleParts.FormatCode;

            if (increaseProtection)
                result |= StyleParts.Protection;

            if (style.QuotePrefix.GetValueOrDefault())
                result |= StyleParts.QuotePrefix;

            return result;
        }

        /// <summary>
        /// An explicit false returns the default struct with Flags zero, which ToIncludeFlags reads
        /// as no protection part.
        /// </summary>
        private static CellProtection GetProtection(CellStyleData style)
        {
            if (style.ApplyProtection == false)
                return default(CellProtection);

            var protection = default(CellProtection);
            ApplyProtection(style, ref protection);
            return protection;
        }

        /// <summary>
        /// Absent values still get concrete settings, IsLocked true and IsHidden false, but no flag
        /// bits; bits are added only for explicitly given values. Example: Locked false and Hidden
        /// null give IsLocked false, Flags Locked and IsHidden false.
        /// </summary>
        public static void ApplyProtection(CellStyleData style, ref CellProtection protection)
        {
            if (style.Locked.HasValue)
            {
                protection.IsLocked = style.Locked.Value;
                protection.Flags |= ProtectionFlags.Locked;
            }
            else
            {
                protection.IsLocked = true;
            }

            if (style.Hidden.HasValue)
            {
                protection.IsHidden = style.Hidden.Value;
                protection.Flags |= ProtectionFlags.Hidden;
                return;
            }

            protection.IsHidden = false;
        }

        /// <summary>
        /// An explicit false yields the text "General" rather than null. Otherwise only a plain
        /// format code stored in c is returned, so a custom formatter held in d gives null.
        /// </summary>
        internal static string FormatCode(CellStyleData style)
        {
            if (style.ApplyNumberFormat == false)
                return "General";
            return style.Formatter?.c;
        }

        /// <summary>
        /// The font is discarded when no property bit ends up set, which happens when Font,
        /// ThemeFont and ForeColor are all absent.
        /// </summary>
        private static FontInfo2 GetFontAll(CellStyleData style)
        {
            if (style.ApplyFont == false)
                return null;

            var font = new FontInfo2();
            ApplyFont(style, font);
            if (font.ncr == 0)
                return null;
            return font;
        }

        public static void ApplyFont(CellStyleData style, FontInfo2 font)
        {
            // SetFont assigns ncr outright instead of OR-ing into it, so it has to run before the
            // scheme and color bits are added below.
            SetFont(style.Font, font);

            // A ThemeFont string other than "Headings" or "Body" leaves g and the Scheme bit
            // untouched, while a null or empty one resets g to None.
            if (!string.IsNullOrEmpty(style.ThemeFont))
            {
                if (style.ThemeFont == "Headings")
                {
                    font.g = ThemeFont.Major;
                    font.ncr |= FontProperties.Scheme;
                }
                else if (style.ThemeFont == "Body")
                {
                    font.g = ThemeFont.Minor;
                    font.ncr |= FontProperties.Scheme;
                }
            }
            else
            {
                font.g = ThemeFont.None;
            }

            // A null ForeColor clears both the color value and its bit, so the Color flag never
            // outlives a removed color.
            if (style.ForeColor != null)
            {
                font.ncs = StyleConverter3.ParseColor(style.ForeColor);
                font.ncr |= FontProperties.Color;
                return;
            }

            font.ncs = default(ThemeColor2);
            font.ncr &= ~FontProperties.Color;
        }

        /// <summary>
        /// A null source leaves the target font unchanged. Otherwise size, name, bold and italic
        /// are copied from f, e, g and the first element of h, and exactly those four property bits
        /// replace whatever ncr held before.
        /// </summary>
        private static void SetFont(AutoIo.Styles.FontInfo2 autoIoFont, FontInfo2 font)
        {
            if (autoIoFont == null)
                return;

            font.h = autoIoFont.f;
            font.i = autoIoFont.e;
            font.r = autoIoFont.g;
            font.ncu = autoIoFont.h[0];
            font.ncr = FontProperties.Size | FontProperties.Name | FontProperties.Bold | FontProperties.Italic;
        }

        #region border&interior

        private static SortFormat GetInterior(CellStyleData style)
        {
            if (style.ApplyFill == false)
                return null;

            SortFormat fill = null;
            bool hasFill = false;
            ApplyFill(style, ref hasFill, ref fill);

            return fill;
        }

        public static void ApplyFill(CellStyleData style, ref bool isEmpty, ref SortFormat fill)
        {
            var backColor = style.@as;
            if (backColor != null)
            {
                if (backColor.c != null)
                {
                    fill = new PatternFill
                    {
                        ncj = PatternType2.Solid,
                        ncl = StyleConverter3.ParseColor(backColor.c),
                        nci = FillParts.Background | FillParts.PatterType
                    };
                    return;
                }

                var gradient = backColor.d;
                if (gradient != null)
                {
                    if (gradient.Type?.d == "path")
                    {
                        fill = ConvertFillGradient(gradient);
                        return;
                    }

                    if (gradient.Stops != null)
                    {
                        fill = ConvertLinearGradient(gradient);
                        return;
                    }

                    var patternFill = ConvertFillPattern(gradient);
                    fill = patternFill;
                    isEmpty = patternFill.ncj == PatternType2.None;
                }
            }
            else
            {
                isEmpty = true;
            }
        }

        private static SortFormat ConvertFillGradient(AutoIo.WorksheetStyles.GradientFill autioFill)
        {
            // Absent coordinates and degree are stored as 0, but their GradientParts bits are set
            // only for values actually given, so readers must check the bits. FillType is always
            // flagged.
            var gradFillType = new GradientFill3();
            gradFillType.n = ConvertGradientStop(autioFill);
            gradFillType.c = autioFill.Left.GetValueOrDefault();
            gradFillType.e = autioFill.Top.GetValueOrDefault();
            gradFillType.d = autioFill.Right.GetValueOrDefault();
            gradFillType.m = autioFill.Bottom.GetValueOrDefault();
            gradFillType.ncn = GradientFillType.Path;
            gradFillType.ncm = GradientParts.FillType;
            gradFillType.a = autioFill.Degree.GetValueOrDefault();

            if (autioFill.Stops != null)
                gradFillType.ncm |= GradientParts.Stops;
            if (autioFill.Left != null)
                gradFillType.ncm |= GradientParts.Left;
            if (autioFill.Top != null)
                gradFillType.ncm |= GradientParts.Top;
            if (autioFill.Right != null)
                gradFillType.ncm |= GradientParts.Right;
            if (autioFill.Bottom != null)
                gradFillType.ncm |= GradientParts.Bottom;
            if (autioFill.Degree != null)
                gradFillType.ncm |= GradientParts.Degree;

            return gradFillType;
        }

        private static List<GradientStop3> ConvertGradientStop(AutoIo.WorksheetStyles.GradientFill autioGrad)
        {
            // Each stop flags Color when its text is present and Position when d has a value.
            // Example: a stop with color text and no position gets only the Color bit and position
            // 0.
            if (autioGrad.Stops != null)
            {
                return autioGrad.Stops
                    .Select(x => new { Stop = x, ColorFlag = x.c != null ? ColorStopFlags.Color : 0 })
                    .Select(x => new { Item = x, PositionFlag = x.Stop.d.HasValue ? ColorStopFlags.Position : 0 })
                    .Select(x => new GradientStop3
                    {
                        ncp = ThemeColor2.Parse(x.Item.Stop.c),
                        nco = x.Item.Stop.d.GetValueOrDefault(),
                        ncq = x.Item.ColorFlag | x.PositionFlag,
                    }).ToList();
            }
            return null;
        }

        private static PatternFill ConvertFillPattern(AutoIo.WorksheetStyles.GradientFill autioFill)
        {
            var solidFill = new PatternFill();
            solidFill.ncl = autioFill.BackgroundColor == null ? default(ThemeColor2) : ThemeColor2.Parse(autioFill.BackgroundColor);
            solidFill.nck = autioFill.PatternColor == null ? default(ThemeColor2) : ThemeColor2.Parse(autioFill.PatternColor);
            // A missing n or pattern type value falls back to the
            // enum default.
            solidFill.ncj = WorkbookStyleWriter.ConvertPatternFill((autioFill.Type?.c).GetValueOrDefault());
            // PatterType is flagged unconditionally, so the check further down adds nothing new;
            // the color bits depend on whether each color text was present.
            solidFill.nci = FillParts.PatterType;

            if (autioFill.BackgroundColor != null)
            {
                solidFill.nci |= FillParts.Background;
            }
            if (autioFill.PatternColor != null)
            {
                solidFill.nci |= FillParts.Foreground;
            }

            if (solidFill.ncj != 0)
            {
                solidFill.nci |= FillParts.PatterType;
            }
            return solidFill;
        }

        private static SortFormat ConvertLinearGradient(AutoIo.WorksheetStyles.GradientFill autioFill)
        {
            // Only Degree and Stops are optional here, and each is flagged only when given;
            // FillType is always set.
            var gradFillType = new GradientFill3
            {
                n = ConvertGradientStop(autioFill),
                a = autioFill.Degree.GetValueOrDefault(),
                ncn = GradientFillType.Linear,
                ncm = GradientParts.FillType
            };

            if (autioFill.Degree != null)
                gradFillType.ncm |= GradientParts.Degree;
            if (autioFill.Stops != null)
                gradFillType.ncm |= GradientParts.Stops;

            return gradFillType;
        }

        /// <summary>
        /// Returns null when ApplyBorder is explicitly false or when none of the four sides was
        /// supplied, since nay then stays zero.
        /// </summary>
        private static BorderCollection GetBorder(CellStyleData style)
        {
            if (style.ApplyBorder == false)
                return null;

            var borders = new BorderCollection();
            ApplyBorder(style, borders);
            if (borders.nay == 0)
                return null;
            return borders;
        }

        /// <summary>
        /// Only left, top, right and bottom are read back. The diagonal values that
        /// BuildWorksheetStyle emits are not restored here.
        /// </summary>
        public static void ApplyBorder(CellStyleData style, BorderCollection borders)
        {
            ApplyBorderEdge(borders, style.BorderLeft, ref borders.naz, BorderSides.Left);
            ApplyBorderEdge(borders, style.BorderTop, ref borders.nbb, BorderSides.Top);
            ApplyBorderEdge(borders, style.BorderRight, ref borders.nba, BorderSides.Right);
            ApplyBorderEdge(borders, style.BorderBottom, ref borders.nbc, BorderSides.Bottom);
        }

        /// <summary>
        /// edge is passed by ref so the writes land in the collection's own field. The side bit is
        /// set for any non-null side, even one with neither color nor style.
        /// </summary>
        private static void ApplyBorderEdge(BorderCollection borders, BorderSide side, ref BorderEdge edge, BorderSides part)
        {
            if (side == null)
                return;

            borders.nay |= part;

            if (side.Color != null)
            {
                edge.nbe = StyleConverter3.ParseColor(side.Color);
                edge.nbd |= BorderPartFlags.Color;
            }

            if (side.Style.HasValue)
            {
                edge.nbf = StyleConverter3.ToBorderLineStyle(side.Style.Value);
                edge.nbd |= BorderPartFlags.Style;
            }
        }

        #endregion

        /// <summary>
        /// With ApplyAlignment null the default flag is true, so a missing VAlign becomes Top
        /// without setting the VAlignment bit; an explicit true skips that default.
        /// </summary>
        private static AlignmentInfo GetAlignment(CellStyleData style)
        {
            if (style.ApplyAlignment == false)
                return null;

            var styleAlignment = new AlignmentInfo();
            ApplyAlignment(style, styleAlignment, !style.ApplyAlignment.HasValue);
            return styleAlignment;
        }

        public static void ApplyAlignment(CellStyleData autioXf, AlignmentInfo alignmnet, bool defaultVAlignSetting)
        {
            if (autioXf.HAlign != null)
            {
                alignmnet.nau = WorkbookStyleWriter.ConvertHorizontalAlignment(autioXf.HAlign.Value);
                alignmnet.nat |= AlignmentProperties.HAlignment;
            }

            if (autioXf.VAlign != null)
            {
                alignmnet.nat |= AlignmentProperties.VAlignment;
                alignmnet.nav = WorkbookStyleWriter.ConvertVerticalAlignment(autioXf.VAlign.Value);
            }
            else if (defaultVAlignSetting)
                alignmnet.nav = VerticalAlignment.Top;

            if (autioXf.TextIndent != null)
            {
                alignmnet.naw = Convert.ToInt32(autioXf.TextIndent.Value);
                alignmnet.nat |= AlignmentProperties.Indent;
            }

            if (autioXf.WordWrap != null)
            {
                alignmnet.nax = autioXf.WordWrap.Value;
                alignmnet.nat |= AlignmentProperties.WrapText;
            }

            if (autioXf.ShrinkToFit != null)
            {
                alignmnet.f = autioXf.ShrinkToFit.Value;
                alignmnet.nat |= AlignmentProperties.ShrinkToFit;
            }

            bool? verticalText = autioXf.IsVerticalText;
            double? rotation = autioXf.TextOrientation;

            // Vertical text takes priority over any TextOrientation and is stored as 255, the
            // value ConvertVerticalText reads back as true.
            if (verticalText.GetValueOrDefault())
            {
                alignmnet.g = 255;
                alignmnet.nat |= AlignmentProperties.TextRotation;
                return;
            }

            // An explicit false still flags TextRotation, storing the orientation if it is nonzero
            // and 0 otherwise. With IsVerticalText null only a nonzero orientation is written; for
            // example -45 sets g to -45 and the bit, while 0 sets nothing.
            if (verticalText == false)
            {
                alignmnet.g = rotation.HasValue && Math.Abs(rotation.Value) > 0.000000000001 ? rotation.Value : 0d;
                alignmnet.nat |= AlignmentProperties.TextRotation;
                return;
            }

            if (rotation != null && Math.Abs(rotation.Value) > 0.000000000001)
            {
                alignmnet.g = rotation.Value;
                alignmnet.nat |= AlignmentProperties.TextRotation;
            }
        }

        /// <summary>
        /// ShowTip is always true, a null TabStop becomes true, a null ShowEllipsis becomes false,
        /// and a missing layout is parsed from 0. Decorations is always a one-element list, even
        /// when Decoration is null.
        /// </summary>
        public static CellStyleOptions ToCellFormat(CellStyleData style)
        {
            if (style == null)
                return null;

            var options = new CellStyleOptions();
            options.BackgroundImage = style.BackgroundImage != null ? new BackgroundImage { f = style.BackgroundImage } : null;
            options.ImageLayout = ImageLayoutConverter.ParseLayout(style.BackgroundImageLayout.GetValueOrDefault());
            options.CellButtons = ToNumberFormatList(style.CellButtons);
            options.CellPadding = style.CellPadding != null ? PaddingParser.b(style.CellPadding).ToString() : null;
            options.Decorations = new List<BorderSource> { style.Decoration };
            options.DropDowns = ToColorList(style.DropDowns);
            options.LabelData = style.LabelOptions;
            options.ShowEllipsis = style.ShowEllipsis.GetValueOrDefault();
            options.ShowTip = true;
            options.TabStop = style.TabStop.GetValueOrDefault(true);
            options.WaterMark = style.Watermark;
            return options;
        }

        /// <summary>
        /// Projects only Alignment and Borders of each style into a new BorderSource list; the
        /// input must not be null.
        /// </summary>
        public static List<BorderSource> ToNamedStyleList(IReadOnlyList<ICellStyleSheet> styles)
        {
            return styles.Select(x => new BorderSource
            {
                Alignment = x.Alignment,
                Borders = x.Borders,
            }).ToList();
        }

        /// <summary>
        /// Copies adr, adt, adu and ads of each entry into a new BorderStyleEntry list in input
        /// order; the input must not be null.
        /// </summary>
        public static List<BorderStyleEntry> ToNamedBorderList(IReadOnlyList<ButtonCellType2> borders)
        {
            return borders.Select(x => new BorderStyleEntry
            {
                Pattern = x.adr,
                ExcludeLiteral = x.adt,
                ExcludePlaceholder = x.adu,
                Placeholder = x.ads,
            }).ToList();
        }

        #region Style serializers

        /// <summary>
        /// Reads the label options with CellTypeReader using a fresh ChartReadContext. The readers
        /// are disposed innermost first, and a null string throws from the StringReader
        /// constructor.
        /// </summary>
        public static AutoIo.WorksheetStyles.LabelOptions DeserializeWorksheetStyles(string str)
        {
            AutoIo.WorksheetStyles.LabelOptions labelOptions;
            using (var sr = new StringReader(str))
            {
                using (var jreader = new JsonTextReader(sr))
                {
                    labelOptions = CellTypeReader.ReadLabelOptions(jreader, new ChartReadContext());
                }
            }
            return labelOptions;
        }

        /// <summary>
        /// AsStyleDocument runs first, then the JSON writer is disposed before sw.ToString is
        /// called, so any buffered output is flushed into the string.
        /// </summary>
        public static string SerializeWorksheetStyles(AutoIo.WorksheetStyles.LabelOptions labelOptions, FontInfo2 font)
        {
            var resolved = AsStyleDocument(labelOptions, font);
            using (var sw = new StringWriter())
            {
                using (var jw = new JsonTextWriter(sw))
                {
                    StyleJsonSerializer.WriteLabelOptions(jw, resolved);
                }
                return sw.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Null stays null; otherwise every entry's Transparency, Pattern and Background are copied
        /// into a new CellDropDown list.
        /// </summary>
        public static List<CellDropDown> ToColorList(IReadOnlyList<IFillStyle> fills)
        {
            if (fills != null)
            {
                return fills.Select(x => new CellDropDown
                {
                    Transparency = x.Transparency,
                    Pattern = x.Pattern,
                    Background = x.Background,
                }).ToList();
            }
            return null;
        }

        /// <summary>
        /// Null stays null; otherwise the thirteen font-related properties of each entry are copied
        /// into a new CellButton list.
        /// </summary>
        public static List<CellButton> ToNumberFormatList(IReadOnlyList<IFontStyle> fonts)
        {
            if (fonts != null)
            {
                return fonts.Select(x => new CellButton
                {
                    Scheme = x.Scheme,
                    Indent = x.Indent,
                    Family = x.Family,
                    FontColor = x.FontColor,
                    Strikethrough = x.Strikethrough,
                    Tint = x.Tint,
                    FontFamily = x.FontFamily,
                    Charset = x.Charset,
                    Bold = x.Bold,
                    FontSize = x.FontSize,
                    Underline = x.Underline,
                    VerticalAlign = x.VerticalAlign,
                    FontName = x.FontName,
                }).ToList();
            }
            return null;
        }

        /// <summary>
        /// Returns the argument unchanged, with no copy made.
        /// </summary>
        public static AutoIo.Styles.CellStyle AsStyleSheet(AutoIo.Styles.CellStyle autoIoNumFmt)
        {
            return autoIoNumFmt;
        }

        /// <summary>
        /// Returns the same instance it was given; null stays null, and the font argument does not
        /// change the result.
        /// </summary>
        public static AutoIo.WorksheetStyles.LabelOptions AsStyleDocument(AutoIo.WorksheetStyles.LabelOptions labelOptions, FontInfo2 font)
        {
            if (labelOptions == null)
                return null;

            return labelOptions;
        }

        /// <summary>
        /// Shallow copy: a new list holding the same CellDropDown instances, or null for null
        /// input.
        /// </summary>
        public static IReadOnlyList<CellDropDown> ToCopiedStyleList(IReadOnlyList<CellDropDown> dropDowns)
        {
            if (dropDowns == null)
                return null;

            return dropDowns.ToList();
        }

        /// <summary>
        /// Calls e on a non-null sheet in place and returns that same instance; null passes through
        /// untouched.
        /// </summary>
        public static AutoIo.Styles.CellStyle FinalizeStyleSheet(AutoIo.Styles.CellStyle styleSheet)
        {
            if (styleSheet != null)
                styleSheet.e();
            return styleSheet;
        }

        /// <summary>
        /// Shallow copy: a new list holding the same CellButton instances, or null for null input.
        /// </summary>
        public static IReadOnlyList<CellButton> ToCopiedNumberFormatList(IReadOnlyList<CellButton> buttons)
        {
            if (buttons == null)
                return null;
            return buttons.ToList();
        }
    }
}
