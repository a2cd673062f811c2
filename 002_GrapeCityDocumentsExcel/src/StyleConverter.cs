/*
 * Converts cell formatting in both directions between a record model and a spec model. The record
 * model is CellFormat4, whose parts are guarded by applied-part flags. The spec model is
 * CellFormat, built from BindingModel, FillStyle, GradientModel and StyleOptions parts. Build
 * drives the export path: it converts the base XF table first and stores the XF-to-style index map
 * in the export context, then handles each sheet, then the cell, row and column style tables,
 * keeping each converted style in the shared StyleCollection and its index in a context map.
 * ToStyleRecord and its private helpers go from spec to record, and ToStyleUpdate pulls the
 * non-format cell options out of a spec. Both directions mark only the parts actually present, so
 * an absent part stays unset instead of being written as a default.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

namespace GrapeCity.Documents.Excel 
{
    /// <summary>
    /// Holds the state for one export: the workbook, the per-sheet contexts and the style stores.
    /// Instance conversions need Workbook set, because GetColorString passes it on to
    /// ColorXmlHelper.
    /// </summary>
    internal class StyleConverter
    {
        /// <summary>
        /// Source workbook, read by every Build step and by GetColorString.
        /// </summary>
        private SpreadsheetDocument workbook;
        /// <summary>
        /// Per-sheet contexts keyed by sheet name, filled by Build and on demand by GetOrAddEntry.
        /// The dictionary uses the default comparer, so names that differ only in case are separate
        /// keys.
        /// </summary>
        private Dictionary<string, StyleContext> entries;
        /// <summary>
        /// Style stores (Base, Cell, Row, Column) whose StoreStyle results become the indexes
        /// recorded in the context maps. The set is created once in the constructor and can be
        /// replaced only through the private setter.
        /// </summary>
        private StyleCollection converters;

        public SpreadsheetDocument Workbook
        {
            get
            {
                return workbook;
            }
            set
            {
                workbook = value;
            }
        }

        public Dictionary<string, StyleContext> Entries
        {
            get
            {
                return entries;
            }
        }

        /// <summary>
        /// Starts with no sheet contexts and empty style stores; Build fills both.
        /// </summary>
        public StyleConverter(SpreadsheetDocument wb)
        {
            entries = new Dictionary<string, StyleContext>();
            converters = new StyleCollection();
            Workbook = wb;
        }

        /// <summary>
        /// Returns the cached context for a sheet name, or builds one from
        /// Workbook.Worksheets2[name] and caches it. Build adds its entries with Dictionary.Add, so
        /// a name cached here before Build runs makes Build throw ArgumentException when it reaches
        /// that sheet.
        /// </summary>
        public StyleContext GetOrAddEntry(string name)
        {
            if (entries.TryGetValue(name, out var result))
            {
                return result;
            }
            result = new StyleContext(this, Workbook.Worksheets2[name]);
            entries.Add(name, result);
            return result;
        }

        public StyleCollection Converters
        {
            get
            {
                return converters;
            }
            private set
            {
                converters = value;
            }
        }

        /// <summary>
        /// Export entry point; the order of its steps is required, as noted on each one.
        /// </summary>
        public void Build(WorkbookExportContext context)
        {
            // Base styles go first because they assign context.Maps.Overrides, which ToFormatSpec
            // reads in every later step to fill XfId. Specs converted before that would carry no
            // XfId.
            BuildBaseStyles(context);
            foreach (Worksheet2 i in Workbook.GetAllSheets())
            {
                 // Each sheet gets a fresh context added with Add, so two sheets with the same
                 // name, or a second Build on the same instance, throw ArgumentException.
                 StyleContext cs = new StyleContext(this, i);
                 Entries.Add(i.Name, cs);
                 // The sheet's Charts value is passed through an "as SheetModel" cast, so a value
                 // of any other type reaches ApplyStyles as null.
                 cs.Builder.ApplyStyles(context, i.Charts as SheetModel);
                 BuildSheetStyle(context, cs);
            }
            // The three table passes run after all sheets have been handled, and each fills its
            // own map in context.Maps.
            BuildCellStyles(context);
            BuildRowStyles(context);
            BuildColumnStyles(context);
        }

        /// <summary>
        /// Converts each entry returned by sr.GetStyleAt into a spec, stores it in the Cell store
        /// and records table position to stored index in RowMap. The count comes from sr.MaxRow,
        /// and a count of zero stores nothing. RowMap.Add throws if a key from 0 to count-1 is
        /// already present, so the map must not hold those keys beforehand.
        /// </summary>
        private void BuildCellStyles(WorkbookExportContext context)
        {
            int count = Workbook.Events.sr.MaxRow;
            for (int i = 0; i < count; i++)
            {
                CellFormat4 style = Workbook.Events.sr.GetStyleAt(i);
                // A null table entry, with no cell type or options, makes ToFormatSpec return
                // null, and that null is passed to StoreStyle unchanged.
                CellFormat customStyle = ToFormatSpec(context, style, null, null, false);
                int styleIndex = Converters.Cell.StoreStyle(customStyle, false);
                context.Maps.RowMap.Add(i, styleIndex);
            }
        }

        /// <summary>
        /// Converts the data provider's format and extension with overwrite on, so every option
        /// left at its default is still written explicitly. The stored index becomes
        /// HiddenRowColumnStyleIndex. A sheet without a data provider is skipped. The index is also
        /// left unchanged when ToFormatSpec returns null, which happens only when both Format and
        /// Extension are null.
        /// </summary>
        private void BuildSheetStyle(WorkbookExportContext context, StyleContext sheet)
        {
            var cd = sheet.Workbook.DataProvider;
            if (cd != null)
            {
                CellFormat customStyle = sheet.Host.ToFormatSpec(context, cd.Format, null, cd.Extension, true);
                if (customStyle != null)
                {
                    int styleIndex = sheet.Host.Converters.AddFormat(customStyle);
                    sheet.Builder.HiddenRowColumnStyleIndex = styleIndex;
                }
            }
        }

        /// <summary>
        /// Same pattern as BuildCellStyles, over sr.GetRowStyleAt and bounded by sr.MaxColumn;
        /// results go to the Column store and StyleMap.
        /// </summary>
        private void BuildRowStyles(WorkbookExportContext context)
        {
            int count = Workbook.Events.sr.MaxColumn;
            for (int i = 0; i < count; i++)
            {
                CellFormat4 style = Workbook.Events.sr.GetRowStyleAt(i);
                CellFormat customStyle = ToFormatSpec(context, style, null, null, false);
                int styleIndex = Converters.Column.StoreStyle(customStyle, false);
                context.Maps.StyleMap.Add(i, styleIndex);
            }
        }

        /// <summary>
        /// Same pattern over sr.GetColumnStyleAt, bounded by sr.MinRow; results go to the Row store
        /// and SheetMap.
        /// </summary>
        private void BuildColumnStyles(WorkbookExportContext context)
        {
            int count = Workbook.Events.sr.MinRow;
            for (int i = 0; i < count; i++)
            {
                CellFormat4 style = Workbook.Events.sr.GetColumnStyleAt(i);
                CellFormat customStyle = ToFormatSpec(context, style, null, null, false);
                int styleIndex = Converters.Row.StoreStyle(customStyle, false);
                context.Maps.SheetMap.Add(i, styleIndex);
            }
        }

        /// <summary>
        /// Converts the base XF table, then builds the name-to-index table for named styles. The XF
        /// map built here is what later conversions use to translate a record's Indent into an
        /// XfId.
        /// </summary>
        private void BuildBaseStyles(WorkbookExportContext context)
        {
            int xfCount = Workbook.Events.sr.FirstColumn;
            // XF index -> cell format index
            Dictionary<int, int> map = new Dictionary<int, int>();
            for (int i = 0; i < xfCount; i++)
            {
                CellFormatState style = Workbook.Events.sr.GetValueAt(i);
                // Setting Indent to -1 before conversion keeps ToFormatSpec from matching an
                // Overrides key for a base style, since the keys built in this loop start at 0.
                style.Format.Indent = -1;
                CellFormat customStyle = ToFormatSpec(context, style.Format, null, null, false);
                // Base entries are stored with true as the second StoreStyle argument, while the
                // cell, row and column passes pass false.
                int styleIndex = Converters.Base.StoreStyle(customStyle, true);
                map.Add(i, styleIndex);
            }
            // Overrides is assigned only after the loop, so ToFormatSpec calls inside the loop see
            // whatever Overrides held before this Build.
            context.Maps.Overrides = map;

            IWorkbookModel stylesPart = Workbook.Events.sr;
            // ActiveIndex is taken as the number of named-style entries; zero leaves
            // Base.NameIndex as it was.
            int count = stylesPart.ActiveIndex;
            if (count == 0)
            {
                return;
            }

            RichTextRun2[] infos = stylesPart.RichTexts;
            Dictionary<string, int> ns = new Dictionary<string, int>();
            for (int i = 0; i < count; i++)
            {
                RichTextRun2 info = infos[i];
                // Each named style points at a base XF through StartIndex. The lookup throws
                // KeyNotFoundException when StartIndex is outside 0 to xfCount-1. Example: if
                // three base XFs were stored at indexes 10, 11 and 12, a named style with
                // StartIndex 1 maps to 11.
                int xfIndex = map[info.StartIndex];
                string styName = info.Text;
                // An entry with zero Length is named "Normal", whatever its Text holds.
                if (info.Length == 0)
                {
                    styName = "Normal";
                }
                // The indexer assignment means a repeated name keeps the later entry's index
                // instead of throwing.
                ns[styName] = xfIndex;
            }
            Converters.Base.NameIndex = ns;
        }

        /// <summary>
        /// Collects the spec's non-format cell options into a CellStyleOptions. Each option is
        /// copied only when HasValue reports it set, and flag records whether anything was copied.
        /// When nothing is set it returns null, so a caller can tell "no options" apart from
        /// "options at their defaults". ToFormatSpec performs the reverse mapping.
        /// </summary>
        internal static CellStyleOptions ToStyleUpdate(CellFormat style)
        {
            bool flag = false;
            CellStyleOptions options = new CellStyleOptions();
            if (style.HasValue(CellFormat.ShowEllipsisProperty))
            {
                options.ShowEllipsis = style.ShowEllipsis;
                flag = true;
            }
            if (style.HasValue(CellFormat.ShowTipProperty))
            {
                options.ShowTip = style.ShowTip;
                flag = true;
            }
            if (style.HasValue(CellFormat.TabStopProperty))
            {
                options.TabStop = style.TabStop;
                flag = true;
            }
            // Buttons, decoration and mask need both HasValue and a non-null value; a value that
            // is set but null is skipped.
            if (style.HasValue(CellFormat.CellButtonsProperty) && style.CellButtons != null)
            {
                options.CellButtons = WorksheetStyleConverter.ToNumberFormatList(style.CellButtons);
                flag = true;
            }
            // Unlike CellButtons, DropDowns are passed to the converter whenever HasValue is true,
            // even when the list is null.
            if (style.HasValue(CellFormat.DropDownsProperty))
            {
                options.DropDowns = WorksheetStyleConverter.ToColorList(style.DropDowns);
                flag = true;
            }
            if (style.HasValue(CellFormat.DecorationProperty) && style.Decoration != null)
            {
                // Only the decoration's d member is kept, as a one-element list; ToFormatSpec
                // reads element 0 back.
                options.Decorations = new List<BorderSource>();
                options.Decorations.Add(style.Decoration.d);
                flag = true;
            }
            if (style.HasValue(CellFormat.NumberFormatProperty))
            {
                // Only the number format's custom formatter travels through the options; the
                // format code itself goes through ToStyleRecord.
                IWorksheetStyleData formatter = style.NumberFormat?.CustomFormatter;
                if (formatter != null)
                {
                    options.CustomFormatter = formatter;
                    flag = true;
                }
            }
            if (style.HasValue(CellFormat.MaskProperty) && style.Mask != null)
            {
                options.Masks = new List<BorderStyleEntry>();
                options.Masks.Add(style.Mask.g);
                flag = true;
            }
            if (style.HasValue(CellFormat.LabelOptionsProperty))
            {
                options.LabelData = style.LabelOptions;
                flag = true;
            }
            if (style.HasValue(CellFormat.WatermarkProperty))
            {
                options.WaterMark = style.Watermark;
                flag = true;
            }
            if (style.HasValue(CellFormat.CellPaddingProperty))
            {
                options.CellPadding = style.CellPadding;
                flag = true;
            }
            if (style.HasValue(CellFormat.BackgroundImageProperty))
            {
                options.BackgroundImage = style.BackgroundImage;
                flag = true;
            }
            if (style.HasValue(CellFormat.BackgroundImageLayoutProperty))
            {
                options.ImageLayout = style.BackgroundImageLayout;
                flag = true;
            }
            if (style.HasValue(CellFormat.AllowEditInCellProperty))
            {
                options.AllowEditInCell = style.AllowEditInCell;
                flag = true;
            }
            if (style.HasValue(CellFormat.FormatStringProperty))
            {
                // The format string is wrapped in a new FormatOptions under its f member, which
                // ToFormatSpec reads back.
                options.Format = new FormatOptions();
                options.Format.f = style.FormatString;
                flag = true;
            }
            if (flag)
            {
                return options;
            }
            return null;
        }

        /// <summary>
        /// Builds a record from a spec and returns null for a null spec. Each applied-part flag is
        /// set only for a part the spec has, so a part the spec omits is never written as a
        /// default. Locked and hidden share the Protection part but each adds its own
        /// ProtectionFlags bit, so the reverse conversion restores only the half that was present.
        /// </summary>
        internal static CellFormat4 ToStyleRecord(CellFormat style, LoadOptions myworkbook)
        {
            if (style == null)
            {
                return null;
            }
            CellFormat4 format = new CellFormat4();
            if (style.HasValue(CellFormat.FontProperty))
            {
                format.Font = ToFontInfo(style.Font);
                format.appliedFlags |= StyleParts.Font;
            }
            if (style.HasValue(CellFormat.FillProperty))
            {
                format.Fill = ToFill(style.Fill);
                // The converted fill is normalized before it is stored in the record.
                format.Fill.Normalize();
                format.appliedFlags |= StyleParts.Fill;
            }
            if (style.HasValue(CellFormat.BorderProperty))
            {
                format.Border = ToBorders(style.Border);
                format.appliedFlags |= StyleParts.Border;
            }
            if (style.HasValue(CellFormat.NumberFormatProperty))
            {
                NumberFormatStyle numberFormat = style.NumberFormat;
                // A number format whose FormatCode is null leaves the FormatCode part unapplied,
                // so a spec holding only a custom formatter gives no format code here.
                if (numberFormat.FormatCode != null)
                {
                    format.FormatCode = numberFormat.FormatCode ?? "General";
                    format.appliedFlags |= StyleParts.FormatCode;
                }
            }
            if (style.HasValue(CellFormat.AlignmentProperty))
            {
                format.Alignment = ToAlignment(style.Alignment);
                format.appliedFlags |= StyleParts.Alignment;
            }
            if (style.HasValue(CellFormat.LockedProperty))
            {
                format.Protection.IsLocked = style.Locked;
                format.appliedFlags |= StyleParts.Protection;
                format.Protection.Flags |= ProtectionFlags.Locked;
            }
            if (style.HasValue(CellFormat.HiddenProperty))
            {
                format.Protection.IsHidden = style.Hidden;
                format.appliedFlags |= StyleParts.Protection;
                format.Protection.Flags |= ProtectionFlags.Hidden;
            }
            if (style.HasValue(CellFormat.QuotePrefixProperty))
            {
                format.QuotePrefix = style.QuotePrefix;
                format.appliedFlags |= StyleParts.QuotePrefix;
            }
            // Indent is looked up in the load options' bg map by the spec's XfId. With no options,
            // or no matching entry, Indent keeps the record's default. ToFormatSpec later uses
            // this Indent as its key into Overrides.
            if (myworkbook != null && myworkbook.bg.ContainsKey(style.XfId))
            {
                format.Indent = myworkbook.bg[style.XfId];
            }
            return format;
        }

        /// <summary>
        /// Maps a spec font to a record font, setting one ncr bit per property found. Name, size,
        /// italic and bold set flag. The shorthand at the end is read only when none of those four
        /// was present, so any one of them makes the shorthand be ignored entirely. Color, scheme,
        /// underline and script position do not touch flag.
        /// </summary>
        private static FontInfo2 ToFontInfo(BindingModel font)
        {
            FontInfo2 info = new FontInfo2();
            bool flag = false;
            if (font.d != null)
            {
                info.ncu = font.d;
                // Only the first family of a list is kept, and a leading quote then strips the
                // first and last characters. Example: "'Calibri', Arial" splits to "'Calibri'",
                // which becomes "Calibri".
                if (info.ncu.Contains(','))
                {
                    info.ncu = info.ncu.Split(new char[1] { ',' })[0].Trim();
                }
                if (info.ncu.StartsWith("'"))
                {
                    info.ncu = info.ncu.Substring(1, info.ncu.Length - 2);
                }
                info.ncr |= FontProperties.Name;
                flag = true;
            }
            if (font.IsSet(BindingModel.l))
            {
                // A size that fails to parse, or parses to NaN, leaves Size unset. It still counts
                // as present for flag, so the shorthand is still skipped.
                double? num = StyleConverter3.ParseFontSize(font.o);
                if (num.HasValue && !double.IsNaN(num.Value))
                {
                    info.r = num.Value;
                    info.ncr |= FontProperties.Size;
                }
                flag = true;
            }
            if (font.IsSet(BindingModel.j))
            {
                // Italic is marked applied whenever the property is set; any value other than
                // exactly "italic" (ordinal, case-sensitive) leaves it false.
                if (string.Equals(font.e, "italic"))
                {
                    info.i = true;
                }
                info.ncr |= FontProperties.Italic;
                flag = true;
            }
            if (font.IsSet(BindingModel.k))
            {
                // A numeric weight counts as bold only above 500 and is parsed with the invariant
                // culture: "700" is bold, while "500" and "400" are not. A non-numeric weight is
                // bold only for the exact string "bold", so "bolder" stays non-bold.
                if (font.f != null && double.TryParse(font.f, NumberStyles.Float, CultureInfo.InvariantCulture, out var result))
                {
                    info.h = result > 500.0;
                }
                else if (string.Equals(font.f, "bold"))
                {
                    info.h = true;
                }
                info.ncr |= FontProperties.Bold;
                flag = true;
            }
            if (font.c != null)
            {
                // The scheme name is compared case-insensitively; any value other than headings or
                // body leaves Scheme unset.
                if (font.c.ToLowerInvariant() == "headings")
                {
                    info.g = ThemeFont.Major;
                    info.ncr |= FontProperties.Scheme;
                }
                else if (font.c.ToLowerInvariant() == "body")
                {
                    info.g = ThemeFont.Minor;
                    info.ncr |= FontProperties.Scheme;
                }
            }
            if (font.IsSet(BindingModel.h))
            {
                info.ncs = ParseColor(font.b);
                info.ncr |= FontProperties.Color;
            }
            if (font.IsSet(BindingModel.n))
            {
                // None clears both underline and strike. The later bit tests run in a fixed order
                // and each overwrites j, so when several underline bits are set the last match
                // wins, and DoubleUnderline beats all the others. Example: Underline plus
                // DoubleAccountingUnderline gives Single.
                if (font.q == FontUnderlineKinds.None)
                {
                    info.j = UnderlineType.None;
                    info.ncr |= FontProperties.Underline;
                    info.k = false;
                    info.ncr |= FontProperties.Strike;
                }
                if ((font.q & FontUnderlineKinds.SingleAccountingUnderline) != 0)
                {
                    info.j = UnderlineType.SingleAccounting;
                    info.ncr |= FontProperties.Underline;
                }
                if ((font.q & FontUnderlineKinds.DoubleAccountingUnderline) != 0)
                {
                    info.j = UnderlineType.DoubleAccounting;
                    info.ncr |= FontProperties.Underline;
                }
                if ((font.q & FontUnderlineKinds.Underline) != 0)
                {
                    info.j = UnderlineType.Single;
                    info.ncr |= FontProperties.Underline;
                }
                if ((font.q & FontUnderlineKinds.DoubleUnderline) != 0)
                {
                    info.j = UnderlineType.Double;
                    info.ncr |= FontProperties.Underline;
                }
                // Line-through is tested independently of the underline bits and here can only
                // turn strike on.
                if ((font.q & FontUnderlineKinds.LineThrough) != 0)
                {
                    info.k = true;
                    info.ncr |= FontProperties.Strike;
                }
            }
            if (font.IsSet(BindingModel.m))
            {
                ScriptPosition position = ScriptPosition.Baseline;
                // Top maps to superscript and Bottom to subscript; Center and any other value give
                // baseline, and VertAlign is marked in every case.
                switch (font.p)
                {
                    case VerticalAlignment2.Top:
                        position = ScriptPosition.Superscript;
                        break;
                    case VerticalAlignment2.Center:
                        position = ScriptPosition.Baseline;
                        break;
                    case VerticalAlignment2.Bottom:
                        position = ScriptPosition.Subscript;
                        break;
                }
                info.l = position;
                info.ncr |= FontProperties.VertAlign;
            }
            // The shorthand supplies the name (the first listed family, with quotes stripped as
            // above), plus size, bold and italic as values that are already parsed.
            if (!flag && font.IsSet(BindingModel.g))
            {
                RuleEntry shorthand = font.a;
                if (shorthand.IsSet(RuleEntry.q))
                {
                    info.ncu = shorthand.d[0].Trim();
                    if (info.ncu.StartsWith("'"))
                    {
                        info.ncu = info.ncu.Substring(1, info.ncu.Length - 2);
                    }
                    info.ncr |= FontProperties.Name;
                }
                if (shorthand.IsSet(RuleEntry.l))
                {
                    info.r = shorthand.c;
                    info.ncr |= FontProperties.Size;
                }
                if (shorthand.IsSet(RuleEntry.p))
                {
                    info.h = shorthand.b;
                    info.ncr |= FontProperties.Bold;
                }
                if (shorthand.IsSet(RuleEntry.o))
                {
                    info.i = shorthand.a;
                    info.ncr |= FontProperties.Italic;
                }
            }
            return info;
        }

        /// <summary>
        /// Maps a spec fill to a record fill. A null fill gives a normalized fill with pattern
        /// None. BorderInfo becomes a PatternFill and ComplexConditionModel a GradientFill3; any
        /// other FillStyle type throws NotSupportedException.
        /// </summary>
        private static SortFormat ToFill(FillStyle fill)
        {
            if (fill == null)
            {
                PatternFill empty = new PatternFill() { ncj = PatternType2.None };
                empty.Normalize();
                return empty;
            }
            if (fill is BorderInfo)
            {
                BorderInfo patternSpec = (BorderInfo)fill;
                PatternFill pattern = new PatternFill();
                if (patternSpec.d(BorderInfo.r))
                {
                    pattern.ncj = WorkbookStyleWriter.ConvertPatternFill(patternSpec.a);
                    pattern.nci |= FillParts.PatterType;
                }
                if (patternSpec.d(BorderInfo.s))
                {
                    pattern.nck = ParseColor(patternSpec.b);
                    pattern.nci |= FillParts.Foreground;
                }
                // A background color with no explicit pattern type implies a solid fill. Example:
                // a spec carrying only background color c gives pattern Solid, with both
                // Background and PatterType marked.
                if (patternSpec.d(BorderInfo.t))
                {
                    pattern.ncl = ParseColor(patternSpec.c);
                    pattern.nci |= FillParts.Background;
                    if ((pattern.nci & FillParts.PatterType) == 0)
                    {
                        pattern.ncj = PatternType2.Solid;
                        pattern.nci |= FillParts.PatterType;
                    }
                }
                // A zero pattern type discards both colors and normalizes, so such a fill keeps no
                // leftover colors. Otherwise an applied Solid pattern has its foreground forced to
                // index color 64 with zero tint, replacing any foreground parsed above.
                if (pattern.ncj == 0)
                {
                    pattern.nck = default(ThemeColor2);
                    pattern.ncl = default(ThemeColor2);
                    pattern.Normalize();
                }
                else if ((pattern.nci & FillParts.PatterType) != 0 && pattern.ncj == PatternType2.Solid)
                {
                    pattern.nck.Kind = ColorKind.Index;
                    pattern.nck.Value = 64;
                    pattern.nck.Tint = 0.0;
                    pattern.nck.Flags = ColorComponents.All;
                    pattern.nci |= FillParts.Foreground;
                }
                return pattern;
            }
            if (fill is ComplexConditionModel)
            {
                ComplexConditionModel gradientSpec = (ComplexConditionModel)fill;
                GradientFill3 gradient = new GradientFill3();
                // Stops are copied with all ColorStopFlags set. Every other gradient field is
                // copied and flagged only when the spec reports it set.
                if (gradientSpec.d(ComplexConditionModel.u))
                {
                    gradient.n = new List<GradientStop3>();
                    foreach (ComplexConditionItemModel item in gradientSpec.a)
                    {
                        GradientStop3 stop = new GradientStop3();
                        stop.ncq = ColorStopFlags.All;
                        stop.nco = item.a;
                        stop.ncp = ParseColor(item.b);
                        gradient.n.Add(stop);
                    }
                    gradient.ncm |= GradientParts.Stops;
                }
                if (gradientSpec.d(ComplexConditionModel.v))
                {
                    gradient.c = gradientSpec.b;
                    gradient.ncm |= GradientParts.Left;
                }
                if (gradientSpec.d(ComplexConditionModel.w))
                {
                    gradient.d = gradientSpec.c;
                    gradient.ncm |= GradientParts.Right;
                }
                if (gradientSpec.d(ComplexConditionModel.x))
                {
                    gradient.e = gradientSpec.d;
                    gradient.ncm |= GradientParts.Top;
                }
                if (gradientSpec.d(ComplexConditionModel.y))
                {
                    gradient.m = gradientSpec.e;
                    gradient.ncm |= GradientParts.Bottom;
                }
                if (gradientSpec.d(ComplexConditionModel.z))
                {
                    gradient.a = gradientSpec.f;
                    gradient.ncm |= GradientParts.Degree;
                }
                return gradient;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps a spec border to a record border, flagging each side in nay only when the spec sets
        /// it; a null border gives null.
        /// </summary>
        private static BorderCollection ToBorders(GradientModel border)
        {
            if (border == null)
            {
                return null;
            }
            BorderCollection borders = new BorderCollection();
            if (border.IsSet(GradientModel.v))
            {
                borders.naz = ToBorderEdge(border.a);
                borders.nay |= BorderSides.Left;
            }
            if (border.IsSet(GradientModel.w))
            {
                borders.nba = ToBorderEdge(border.b);
                borders.nay |= BorderSides.Right;
            }
            if (border.IsSet(GradientModel.x))
            {
                borders.nbb = ToBorderEdge(border.c);
                borders.nay |= BorderSides.Top;
            }
            if (border.IsSet(GradientModel.y))
            {
                borders.nbc = ToBorderEdge(border.d);
                borders.nay |= BorderSides.Bottom;
            }
            if (border.IsSet(GradientModel.ab))
            {
                borders.f = ToBorderEdge(border.e);
                borders.nay |= BorderSides.Horizontal;
            }
            if (border.IsSet(GradientModel.ac))
            {
                borders.g = ToBorderEdge(border.f);
                borders.nay |= BorderSides.Vertical;
            }
            // Both diagonals share the single edge h, with j marking up and i marking down. Up is
            // read first, and down replaces h only when up did not set Diagonal, so when both are
            // present the up edge's style and color serve for both. A diagonal whose line style is
            // zero sets neither its bool nor the Diagonal bits.
            if (border.IsSet(GradientModel.ad))
            {
                borders.h = ToBorderEdge(border.h);
                if (borders.h.nbf != 0)
                {
                    borders.j = true;
                    borders.nay |= BorderSides.Diagonal;
                    borders.nay |= BorderSides.DiagonalUp;
                }
            }
            if (border.IsSet(GradientModel.ae))
            {
                if ((borders.nay & BorderSides.Diagonal) == 0)
                {
                    borders.h = ToBorderEdge(border.g);
                }
                if (borders.h.nbf != 0)
                {
                    borders.i = true;
                    borders.nay |= BorderSides.Diagonal;
                    borders.nay |= BorderSides.DiagonalDown;
                }
            }
            return borders;
        }

        /// <summary>
        /// Converts one border side. Color is parsed first, and an applied None style then resets
        /// it to default, so a cleared line carries no color.
        /// </summary>
        private static BorderEdge ToBorderEdge(RangeModel side)
        {
            BorderEdge result = default(BorderEdge);
            if (side.d(RangeModel.h))
            {
                result.nbe = ParseColor(side.b);
                result.nbd |= BorderPartFlags.Color;
            }
            if (side.d(RangeModel.j))
            {
                result.nbf = ToBorderLineStyle(side.a);
                result.nbd |= BorderPartFlags.Style;
                if (result.nbf == BorderLineStyle.None)
                {
                    result.nbe = default(ThemeColor2);
                }
            }
            return result;
        }

        /// <summary>
        /// One-to-one mapping, where Empty and any unlisted value give None; FromBorderLineStyle is
        /// its inverse.
        /// </summary>
        private static BorderLineStyle ToBorderLineStyle(AutoIo.Styles.BorderLineStyle2 style)
        {
            switch (style)
            {
                case AutoIo.Styles.BorderLineStyle2.Empty:
                    return BorderLineStyle.None;
                case AutoIo.Styles.BorderLineStyle2.Thin:
                    return BorderLineStyle.Thin;
                case AutoIo.Styles.BorderLineStyle2.Medium:
                    return BorderLineStyle.Medium;
                case AutoIo.Styles.BorderLineStyle2.Dashed:
                    return BorderLineStyle.Dashed;
                case AutoIo.Styles.BorderLineStyle2.Dotted:
                    return BorderLineStyle.Dotted;
                case AutoIo.Styles.BorderLineStyle2.Thick:
                    return BorderLineStyle.Thick;
                case AutoIo.Styles.BorderLineStyle2.Double:
                    return BorderLineStyle.Double;
                case AutoIo.Styles.BorderLineStyle2.Hair:
                    return BorderLineStyle.Hair;
                case AutoIo.Styles.BorderLineStyle2.MediumDashed:
                    return BorderLineStyle.MediumDashed;
                case AutoIo.Styles.BorderLineStyle2.DashDot:
                    return BorderLineStyle.DashDot;
                case AutoIo.Styles.BorderLineStyle2.MediumDashDot:
                    return BorderLineStyle.MediumDashDot;
                case AutoIo.Styles.BorderLineStyle2.DashDotDot:
                    return BorderLineStyle.DashDotDot;
                case AutoIo.Styles.BorderLineStyle2.MediumDashDotDot:
                    return BorderLineStyle.MediumDashDotDot;
                case AutoIo.Styles.BorderLineStyle2.SlantedDashDot:
                    return BorderLineStyle.SlantDashDot;
                default:
                    return BorderLineStyle.None;
            }
        }

        /// <summary>
        /// Inverse of ToBorderLineStyle, where None and any unlisted value give Empty, so every
        /// listed style survives a round trip.
        /// </summary>
        private static AutoIo.Styles.BorderLineStyle2 FromBorderLineStyle(BorderLineStyle style)
        {
            switch (style)
            {
                case BorderLineStyle.None:
                    return AutoIo.Styles.BorderLineStyle2.Empty;
                case BorderLineStyle.Hair:
                    return AutoIo.Styles.BorderLineStyle2.Hair;
                case BorderLineStyle.DashDotDot:
                    return AutoIo.Styles.BorderLineStyle2.DashDotDot;
                case BorderLineStyle.DashDot:
                    return AutoIo.Styles.BorderLineStyle2.DashDot;
                case BorderLineStyle.Dotted:
                    return AutoIo.Styles.BorderLineStyle2.Dotted;
                case BorderLineStyle.Dashed:
                    return AutoIo.Styles.BorderLineStyle2.Dashed;
                case BorderLineStyle.Thin:
                    return AutoIo.Styles.BorderLineStyle2.Thin;
                case BorderLineStyle.MediumDashDotDot:
                    return AutoIo.Styles.BorderLineStyle2.MediumDashDotDot;
                case BorderLineStyle.SlantDashDot:
                    return AutoIo.Styles.BorderLineStyle2.SlantedDashDot;
                case BorderLineStyle.MediumDashDot:
                    return AutoIo.Styles.BorderLineStyle2.MediumDashDot;
                case BorderLineStyle.MediumDashed:
                    return AutoIo.Styles.BorderLineStyle2.MediumDashed;
                case BorderLineStyle.Medium:
                    return AutoIo.Styles.BorderLineStyle2.Medium;
                case BorderLineStyle.Thick:
                    return AutoIo.Styles.BorderLineStyle2.Thick;
                case BorderLineStyle.Double:
                    return AutoIo.Styles.BorderLineStyle2.Double;
                default:
                    return AutoIo.Styles.BorderLineStyle2.Empty;
            }
        }

        /// <summary>
        /// Maps spec alignment to record alignment, flagging each property only when it is set.
        /// Rotation has three cases, checked in order. If flag g is true, rotation becomes the
        /// marker 255. Otherwise an explicit angle f is used, with negatives folded by 90 - angle:
        /// -45 becomes 135 and -90 becomes 180. Otherwise a flag that is set but false gives 0.
        /// ToAlignmentSpec undoes the fold.
        /// </summary>
        private static AlignmentInfo ToAlignment(StyleOptions alignment)
        {
            AlignmentInfo info = new AlignmentInfo();
            if (alignment.IsSet(StyleOptions.af))
            {
                info.nau = ToHorizontalAlignment(alignment.a);
                info.nat |= AlignmentProperties.HAlignment;
            }
            if (alignment.IsSet(StyleOptions.ag))
            {
                info.nav = ToVerticalAlignment(alignment.b);
                info.nat |= AlignmentProperties.VAlignment;
            }
            if (alignment.IsSet(StyleOptions.ah))
            {
                info.nax = alignment.c;
                info.nat |= AlignmentProperties.WrapText;
            }
            if (alignment.IsSet(StyleOptions.ai))
            {
                info.naw = alignment.d;
                info.nat |= AlignmentProperties.Indent;
            }
            if (alignment.IsSet(StyleOptions.aj))
            {
                info.f = alignment.e;
                info.nat |= AlignmentProperties.ShrinkToFit;
            }
            if (alignment.IsSet(StyleOptions.ak) && alignment.g)
            {
                info.g = 255.0;
                info.nat |= AlignmentProperties.TextRotation;
            }
            else if (alignment.IsSet(StyleOptions.al))
            {
                info.g = alignment.f;
                if (info.g < 0.0)
                {
                    info.g = 90.0 - info.g;
                }
                info.nat |= AlignmentProperties.TextRotation;
            }
            else if (alignment.IsSet(StyleOptions.ak))
            {
                info.g = 0.0;
                info.nat |= AlignmentProperties.TextRotation;
            }
            return info;
        }

        /// <summary>
        /// Top, Center, Bottom and Justify map one-to-one, and anything else falls back to Center.
        /// FromVerticalAlignment uses Bottom as its fallback instead.
        /// </summary>
        public static VerticalAlignment ToVerticalAlignment(VerticalAlignment2 alignment)
        {
            switch (alignment)
            {
                case VerticalAlignment2.Top:
                    return VerticalAlignment.Top;
                case VerticalAlignment2.Center:
                    return VerticalAlignment.Center;
                case VerticalAlignment2.Bottom:
                    return VerticalAlignment.Bottom;
                case VerticalAlignment2.Justify:
                    return VerticalAlignment.Justify;
                default:
                    return VerticalAlignment.Center;
            }
        }

        /// <summary>
        /// Distributed has no counterpart and becomes Bottom, as does any unlisted value; read back
        /// through ToVerticalAlignment it stays Bottom.
        /// </summary>
        private VerticalAlignment2 FromVerticalAlignment(VerticalAlignment alignment)
        {
            switch (alignment)
            {
                case VerticalAlignment.Top:
                    return VerticalAlignment2.Top;
                case VerticalAlignment.Center:
                    return VerticalAlignment2.Center;
                case VerticalAlignment.Bottom:
                    return VerticalAlignment2.Bottom;
                case VerticalAlignment.Justify:
                    return VerticalAlignment2.Justify;
                case VerticalAlignment.Distributed:
                    return VerticalAlignment2.Bottom;
                default:
                    return VerticalAlignment2.Bottom;
            }
        }

        /// <summary>
        /// The seven listed values map one-to-one, and any other value gives General.
        /// </summary>
        public static HorizontalAlignment ToHorizontalAlignment(HorizontalAlignment2 alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment2.Left:
                    return HorizontalAlignment.Left;
                case HorizontalAlignment2.Center:
                    return HorizontalAlignment.Center;
                case HorizontalAlignment2.Right:
                    return HorizontalAlignment.Right;
                case HorizontalAlignment2.General:
                    return HorizontalAlignment.General;
                case HorizontalAlignment2.CenterContinuous:
                    return HorizontalAlignment.CenterContinuous;
                case HorizontalAlignment2.Distributed:
                    return HorizontalAlignment.Distributed;
                case HorizontalAlignment2.Justify:
                    return HorizontalAlignment.Justify;
                default:
                    return HorizontalAlignment.General;
            }
        }

        /// <summary>
        /// Fill has no counterpart in HorizontalAlignment2 and is written as General, as is any
        /// unlisted value.
        /// </summary>
        private HorizontalAlignment2 FromHorizontalAlignment(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.General:
                    return HorizontalAlignment2.General;
                case HorizontalAlignment.Left:
                    return HorizontalAlignment2.Left;
                case HorizontalAlignment.Center:
                    return HorizontalAlignment2.Center;
                case HorizontalAlignment.Right:
                    return HorizontalAlignment2.Right;
                case HorizontalAlignment.Fill:
                    return HorizontalAlignment2.General;
                case HorizontalAlignment.Justify:
                    return HorizontalAlignment2.Justify;
                case HorizontalAlignment.CenterContinuous:
                    return HorizontalAlignment2.CenterContinuous;
                case HorizontalAlignment.Distributed:
                    return HorizontalAlignment2.Distributed;
                default:
                    return HorizontalAlignment2.General;
            }
        }

        /// <summary>
        /// A null color string means an automatic color with all components marked; any other
        /// string goes to ThemeColor2.Parse.
        /// </summary>
        private static ThemeColor2 ParseColor(string color)
        {
            if (color == null)
            {
                return new ThemeColor2
                {
                    Kind = ColorKind.Auto,
                    Flags = ColorComponents.All
                };
            }
            return ThemeColor2.Parse(color);
        }

        /// <summary>
        /// Builds a spec from up to three sources: a record style, a cell type and cell options. It
        /// returns null only when all three are null. Record parts are copied only when their
        /// applied flag is set. Each option follows one rule: a non-default value is always
        /// written, and the default is written explicitly only when overwrite is true; otherwise
        /// the property stays unset. Example: ShowTip true gives no ShowTip with overwrite false,
        /// and ShowTip true with overwrite on.
        /// </summary>
        internal CellFormat ToFormatSpec(WorkbookExportContext context, CellFormat4 style, CellStyle cellType, CellStyleOptions options, bool overwrite)
        {
            if (style == null && cellType == null && options == null)
            {
                return null;
            }
            CellFormat spec = new CellFormat();
            if (style != null)
            {
                if ((style.appliedFlags & StyleParts.Font) != 0)
                {
                    spec.Font = ToFontSpec(style.Font);
                }
                if ((style.appliedFlags & StyleParts.Fill) != 0)
                {
                    spec.Fill = ToFillSpec(style.Fill);
                }
                if ((style.appliedFlags & StyleParts.Border) != 0)
                {
                    spec.Border = ToBorderSpec(style.Border);
                }
                if ((style.appliedFlags & StyleParts.Alignment) != 0)
                {
                    spec.Alignment = ToAlignmentSpec(style.Alignment);
                }
                if ((style.appliedFlags & StyleParts.FormatCode) != 0)
                {
                    NumberFormatStyle numberFormat = new NumberFormatStyle();
                    // A null record format code becomes "General".
                    numberFormat.FormatCode = style.FormatCode ?? "General";
                    spec.NumberFormat = numberFormat;
                }
                if ((style.appliedFlags & StyleParts.Protection) != 0)
                {
                    // Locked and hidden are each copied only when their own flag is set, so an
                    // applied lock does not force hidden to false, nor an applied hidden the lock.
                    CellProtection protection = style.Protection;
                    if (protection.Flags.HasFlag(ProtectionFlags.Locked))
                    {
                        spec.Locked = protection.IsLocked;
                    }
                    if (protection.Flags.HasFlag(ProtectionFlags.Hidden))
                    {
                        spec.Hidden = protection.IsHidden;
                    }
                }
                if ((style.appliedFlags & StyleParts.QuotePrefix) != 0)
                {
                    spec.QuotePrefix = style.QuotePrefix;
                }
                // The record's Indent is used as the key into Overrides (base XF index to stored
                // style index), and a match sets XfId. Base styles from BuildBaseStyles carry -1,
                // so they match nothing.
                if (context.Maps.Overrides != null && context.Maps.Overrides.ContainsKey(style.Indent))
                {
                    spec.XfId = context.Maps.Overrides[style.Indent];
                }
            }
            if (cellType != null)
            {
                // The cell type's e() runs before the cell type is attached to the spec.
                cellType.e();
                spec.CellType = cellType;
            }
            if (options != null)
            {
                // ShowEllipsis is treated as defaulting to false, while ShowTip, TabStop and
                // AllowEditInCell default to true, which is why the tests for those three are
                // inverted.
                if (options.ShowEllipsis)
                {
                    spec.ShowEllipsis = true;
                }
                else if (overwrite)
                {
                    spec.ShowEllipsis = false;
                }
                if (!options.ShowTip)
                {
                    spec.ShowTip = false;
                }
                else if (overwrite)
                {
                    spec.ShowTip = true;
                }
                if (!options.TabStop)
                {
                    spec.TabStop = false;
                }
                else if (overwrite)
                {
                    spec.TabStop = true;
                }
                if (options.CellButtons != null)
                {
                    // Each button is copied field by field into a new ButtonCellType2, so the
                    // spec's list holds new objects, not the option's entries.
                    spec.CellButtons = (from t in options.CellButtons
                             select new ButtonCellType2
                             {
                                 adm = t.adm,
                                 adp = t.adp,
                                 adn = t.adn,
                                 adg = t.adg,
                                 ado = t.ado,
                                 adq = t.adq,
                                 ade = t.ade,
                                 adl = t.adl,
                                 adh = t.adh,
                                 adf = t.adf,
                                 adk = t.adk,
                                 adj = t.adj,
                                 add = t.add
                             }).ToList();
                }
                else if (overwrite)
                {
                    spec.CellButtons = null;
                }
                if (options.DropDowns != null)
                {
                    // Null drop-down entries stay null in the new list, so positions stay aligned
                    // with the source.
                    spec.DropDowns = (from t in options.DropDowns
                             select t != null ? new ButtonCellType2
                             {
                                 adv = t.adv,
                                 adx = t.adx,
                                 adw = t.adw
                             } : null).ToList();
                }
                else if (overwrite)
                {
                    spec.DropDowns = null;
                }
                // Only the first decoration is used, and an empty list is treated like null; masks
                // below follow the same rule.
                if (options.Decorations != null && options.Decorations.Count != 0)
                {
                    spec.Decoration = new BorderItem
                    {
                        d = options.Decorations[0]
                    };
                }
                else if (overwrite)
                {
                    spec.Decoration = null;
                }
                if (options.Masks != null && options.Masks.Count != 0)
                {
                    spec.Mask = new BorderItem
                    {
                        g = options.Masks[0]
                    };
                }
                else if (overwrite)
                {
                    spec.Mask = null;
                }
                if (options.LabelData != null)
                {
                    spec.LabelOptions = options.LabelData;
                }
                else if (overwrite)
                {
                    spec.LabelOptions = null;
                }
                if (options.WaterMark != null)
                {
                    spec.Watermark = options.WaterMark;
                }
                else if (overwrite)
                {
                    spec.Watermark = null;
                }
                if (options.CellPadding != null)
                {
                    spec.CellPadding = options.CellPadding;
                }
                else if (overwrite)
                {
                    spec.CellPadding = null;
                }
                if (options.BackgroundImage != null)
                {
                    spec.BackgroundImage = options.BackgroundImage;
                }
                else if (overwrite)
                {
                    spec.BackgroundImage = null;
                }
                // A zero layout counts as unset, and with overwrite on the default written is
                // Stretch.
                if (options.ImageLayout != 0)
                {
                    spec.BackgroundImageLayout = options.ImageLayout;
                }
                else if (overwrite)
                {
                    spec.BackgroundImageLayout = BackgroundImageLayout.Stretch;
                }
                if (!options.AllowEditInCell)
                {
                    spec.AllowEditInCell = false;
                }
                else if (overwrite)
                {
                    spec.AllowEditInCell = true;
                }
                // A custom formatter replaces any format code copied from the record: FormatCode
                // is nulled, and NumberFormat is created first if the record gave none.
                if (options.CustomFormatter != null)
                {
                    if (spec.NumberFormat == null)
                    {
                        spec.NumberFormat = new NumberFormatStyle();
                    }
                    spec.NumberFormat.FormatCode = null;
                    spec.NumberFormat.CustomFormatter = options.CustomFormatter;
                }
                // FormatString is written only when non-null and is never cleared, even with
                // overwrite on.
                if (options.Format?.f != null)
                {
                    spec.FormatString = options.Format.f;
                }
            }
            return spec;
        }

        /// <summary>
        /// Variant of ToFormatSpec that ignores appliedFlags: each part is copied when its object
        /// is non-null. Locked, hidden and quote prefix are always written, so the spec gets every
        /// value the record holds, not only the applied ones. No XfId, cell type or options are
        /// set.
        /// </summary>
        internal CellFormat ToFormatSpecFromRecord(CellFormat4 style)
        {
            if (style == null)
            {
                return null;
            }
            CellFormat spec = new CellFormat();
            if (style.Font != null)
            {
                spec.Font = ToFontSpec(style.Font);
            }
            if (style.Fill != null)
            {
                spec.Fill = ToFillSpec(style.Fill);
            }
            if (style.Border != null)
            {
                spec.Border = ToBorderSpec(style.Border);
            }
            if (style.Alignment != null)
            {
                spec.Alignment = ToAlignmentSpec(style.Alignment);
            }
            if (style.FormatCode != null)
            {
                NumberFormatStyle numberFormat = new NumberFormatStyle();
                numberFormat.FormatCode = style.FormatCode ?? "General";
                spec.NumberFormat = numberFormat;
            }
            // Protection values are copied without checking the Locked and Hidden bits, unlike in
            // ToFormatSpec.
            spec.Locked = style.Protection.IsLocked;
            spec.Hidden = style.Protection.IsHidden;
            spec.QuotePrefix = style.QuotePrefix;
            return spec;
        }

        /// <summary>
        /// Converts a record font to a spec font, turning each flagged property into the string or
        /// flag form the spec uses. Size is rounded to two decimals with "pt" appended, so 10.456
        /// becomes "10.46pt" and 11 becomes "11pt".
        /// </summary>
        internal BindingModel ToFontSpec(FontInfo2 style)
        {
            BindingModel font = new BindingModel();
            if ((style.ncr & FontProperties.Name) != 0)
            {
                font.d = style.ncu;
            }
            if ((style.ncr & FontProperties.Size) != 0)
            {
                font.o = Math.Round(style.r, 2).ToString(CultureInfo.InvariantCulture) + "pt";
            }
            // Italic and bold are written as "normal" when flagged but false, which keeps a
            // cleared style distinct from an absent one.
            if ((style.ncr & FontProperties.Italic) != 0)
            {
                if (style.i)
                {
                    font.e = "italic";
                }
                else
                {
                    font.e = "normal";
                }
            }
            if ((style.ncr & FontProperties.Bold) != 0)
            {
                if (style.h)
                {
                    font.f = "bold";
                }
                else
                {
                    font.f = "normal";
                }
            }
            // Scheme is written only for a nonzero theme font: Major gives "Headings" and any
            // other nonzero value gives "Body".
            if ((style.ncr & FontProperties.Scheme) != 0 && style.g != 0)
            {
                if (style.g == ThemeFont.Major)
                {
                    font.c = "Headings";
                }
                else
                {
                    font.c = "Body";
                }
            }
            if ((style.ncr & FontProperties.Color) != 0)
            {
                // A flagged color with a zero kind is switched to Auto before it is formatted.
                if (style.ncs.Kind == 0)
                {
                    style.ncs.Kind = ColorKind.Auto;
                }
                font.b = GetColorString(style.ncs, false);
            }
            // The underline type and line-through combine into one set of q bits. If n still reads
            // as unset afterwards, q is assigned None explicitly, so a flagged but cleared
            // underline or strike still reaches the spec.
            if ((style.ncr & FontProperties.Underline) != 0 || (style.ncr & FontProperties.Strike) != 0)
            {
                if ((style.ncr & FontProperties.Underline) != 0 && style.j != 0)
                {
                    if (style.j == UnderlineType.Single)
                    {
                        font.q |= FontUnderlineKinds.Underline;
                    }
                    else if (style.j == UnderlineType.Double)
                    {
                        font.q |= FontUnderlineKinds.DoubleUnderline;
                    }
                    else if (style.j == UnderlineType.SingleAccounting)
                    {
                        font.q |= FontUnderlineKinds.SingleAccountingUnderline;
                    }
                    else if (style.j == UnderlineType.DoubleAccounting)
                    {
                        font.q |= FontUnderlineKinds.DoubleAccountingUnderline;
                    }
                }
                if ((style.ncr & FontProperties.Strike) != 0 && style.k)
                {
                    font.q |= FontUnderlineKinds.LineThrough;
                }
                if (!font.IsSet(BindingModel.n))
                {
                    font.q = FontUnderlineKinds.None;
                }
            }
            // A flagged zero script position gives Center, and superscript and subscript give Top
            // and Bottom. Any other nonzero value writes nothing.
            if ((style.ncr & FontProperties.VertAlign) != 0)
            {
                if (style.l != 0)
                {
                    if (style.l == ScriptPosition.Superscript)
                    {
                        font.p = VerticalAlignment2.Top;
                    }
                    else if (style.l == ScriptPosition.Subscript)
                    {
                        font.p = VerticalAlignment2.Bottom;
                    }
                }
                else
                {
                    font.p = VerticalAlignment2.Center;
                }
            }
            return font;
        }

        /// <summary>
        /// Converts a record fill to a spec fill. A null fill gives null, and any type other than
        /// PatternFill or GradientFill3 throws NotSupportedException.
        /// </summary>
        internal FillStyle ToFillSpec(SortFormat fill)
        {
            if (fill == null)
            {
                return null;
            }
            if (fill is PatternFill)
            {
                PatternFill pattern = (PatternFill)fill;
                BorderInfo patternSpec = new BorderInfo();
                // A solid fill with both pattern type and background flagged is written as only a
                // background color, dropping the pattern type and foreground. ToFill reads that
                // back as Solid through its rule that a background implies a solid fill.
                if ((pattern.nci & (FillParts.Background | FillParts.PatterType)) == (FillParts.Background | FillParts.PatterType) && pattern.ncj == PatternType2.Solid)
                {
                    patternSpec.c = GetColorString(pattern.ncl, true);
                }
                else
                {
                    if ((pattern.nci & FillParts.PatterType) != 0)
                    {
                        patternSpec.a = ToPatternKind(pattern.ncj);
                    }
                    if ((pattern.nci & FillParts.Foreground) != 0)
                    {
                        patternSpec.b = GetColorString(pattern.nck, true);
                    }
                    if ((pattern.nci & FillParts.Background) != 0)
                    {
                        patternSpec.c = GetColorString(pattern.ncl, true);
                    }
                }
                return patternSpec;
            }
            if (fill is GradientFill3)
            {
                GradientFill3 gradient = (GradientFill3)fill;
                ComplexConditionModel gradientSpec = new ComplexConditionModel();
                if (gradient.n != null)
                {
                    gradientSpec.a = new OwnedList<ComplexConditionItemModel>();
                    foreach (GradientStop3 item in gradient.n)
                    {
                        ComplexConditionItemModel stop = new ComplexConditionItemModel();
                        stop.a = item.nco;
                        stop.b = GetColorString(item.ncp, true);
                        gradientSpec.a.Add(stop);
                    }
                }
                // The gradient geometry fields are copied unconditionally, unlike ToFill, which
                // checks each one.
                gradientSpec.b = gradient.c;
                gradientSpec.c = gradient.d;
                gradientSpec.d = gradient.e;
                gradientSpec.e = gradient.m;
                gradientSpec.f = gradient.a;
                return gradientSpec;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each side is copied only when its nay bit is set. Both diagonal outputs read the shared
        /// edge h, so they get the same style and color.
        /// </summary>
        private GradientModel ToBorderSpec(BorderCollection borders)
        {
            if (borders == null)
            {
                return null;
            }
            GradientModel spec = new GradientModel();
            if ((borders.nay & BorderSides.Left) != 0)
            {
                spec.a = ToBorderSideSpec(borders.naz);
            }
            if ((borders.nay & BorderSides.Right) != 0)
            {
                spec.b = ToBorderSideSpec(borders.nba);
            }
            if ((borders.nay & BorderSides.Top) != 0)
            {
                spec.c = ToBorderSideSpec(borders.nbb);
            }
            if ((borders.nay & BorderSides.Bottom) != 0)
            {
                spec.d = ToBorderSideSpec(borders.nbc);
            }
            if ((borders.nay & BorderSides.Vertical) != 0)
            {
                spec.f = ToBorderSideSpec(borders.g);
            }
            if ((borders.nay & BorderSides.Horizontal) != 0)
            {
                spec.e = ToBorderSideSpec(borders.f);
            }
            if ((borders.nay & BorderSides.Diagonal) != 0)
            {
                if (borders.j)
                {
                    spec.h = ToBorderSideSpec(borders.h);
                }
                if (borders.i)
                {
                    spec.g = ToBorderSideSpec(borders.h);
                }
            }
            return spec;
        }

        /// <summary>
        /// The line style is always written, but the color only for a nonzero style, so a None side
        /// carries no color.
        /// </summary>
        private RangeModel ToBorderSideSpec(BorderEdge edge)
        {
            RangeModel side = new RangeModel();
            side.a = FromBorderLineStyle(edge.nbf);
            if (edge.nbf != 0)
            {
                side.b = GetColorString(edge.nbe, false);
            }
            return side;
        }

        private StyleOptions ToAlignmentSpec(AlignmentInfo alignment)
        {
            if (alignment == null)
            {
                return null;
            }
            StyleOptions spec = new StyleOptions();
            if ((alignment.nat & AlignmentProperties.HAlignment) != 0)
            {
                spec.a = FromHorizontalAlignment(alignment.nau);
            }
            if ((alignment.nat & AlignmentProperties.VAlignment) != 0)
            {
                spec.b = FromVerticalAlignment(alignment.nav);
            }
            if ((alignment.nat & AlignmentProperties.WrapText) != 0)
            {
                spec.c = alignment.nax;
            }
            if ((alignment.nat & AlignmentProperties.Indent) != 0)
            {
                spec.d = alignment.naw;
            }
            if ((alignment.nat & AlignmentProperties.ShrinkToFit) != 0)
            {
                spec.e = alignment.f;
            }
            // Inverse of the rotation handling in ToAlignment. 255 restores flag g as true.
            // Otherwise the angle is copied, a zero angle also writes flag g as false, and angles
            // above 90 are unfolded by 90 - angle: 135 goes back to -45 and 180 back to -90.
            if ((alignment.nat & AlignmentProperties.TextRotation) != 0)
            {
                if (Math.Abs(alignment.g - 255.0) < 1E-12)
                {
                    spec.g = true;
                }
                else
                {
                    if (Math.Abs(alignment.g) < 1E-12)
                    {
                        spec.g = false;
                    }
                    spec.f = alignment.g;
                    if (spec.f > 90.0)
                    {
                        spec.f = 90.0 - spec.f;
                    }
                }
            }
            return spec;
        }

        /// <summary>
        /// Every color goes through ColorXmlHelper with this workbook. isFill separates fill colors
        /// from font and border colors, and the other two flags are always false here.
        /// </summary>
        private string GetColorString(ThemeColor2 color, bool isFill)
        {
            return ColorXmlHelper.GetColorString(this.Workbook, color, false, isFill, false);
        }

        /// <summary>
        /// One-to-one mapping from spec pattern kinds to record pattern types, where any unlisted
        /// kind gives None.
        /// </summary>
        public static PatternType2 ToDocPatternType(FillPatternKind kind)
        {
            switch (kind)
            {
                case FillPatternKind.None:
                    return PatternType2.None;
                case FillPatternKind.Solid:
                    return PatternType2.Solid;
                case FillPatternKind.DarkGray:
                    return PatternType2.DarkGray;
                case FillPatternKind.MediumGray:
                    return PatternType2.MediumGray;
                case FillPatternKind.LightGray:
                    return PatternType2.LightGray;
                case FillPatternKind.Gray125:
                    return PatternType2.Gray125;
                case FillPatternKind.Gray0625:
                    return PatternType2.Gray0625;
                case FillPatternKind.DarkHorizontal:
                    return PatternType2.DarkHorizontal;
                case FillPatternKind.DarkVertical:
                    return PatternType2.DarkVertical;
                case FillPatternKind.DarkDown:
                    return PatternType2.DarkDown;
                case FillPatternKind.DarkUp:
                    return PatternType2.DarkUp;
                case FillPatternKind.DarkGrid:
                    return PatternType2.DarkGrid;
                case FillPatternKind.DarkTrellis:
                    return PatternType2.DarkTrellis;
                case FillPatternKind.LightHorizontal:
                    return PatternType2.LightHorizontal;
                case FillPatternKind.LightVertical:
                    return PatternType2.LightVertical;
                case FillPatternKind.LightDown:
                    return PatternType2.LightDown;
                case FillPatternKind.LightUp:
                    return PatternType2.LightUp;
                case FillPatternKind.LightGrid:
                    return PatternType2.LightGrid;
                case FillPatternKind.LightTrellis:
                    return PatternType2.LightTrellis;
                default:
                    return PatternType2.None;
            }
        }

        public static FillPatternKind ToPatternKind(PatternType2 pattern)
        {
            switch (pattern)
            {
                case PatternType2.None:
                    return FillPatternKind.None;
                case PatternType2.Solid:
                    return FillPatternKind.Solid;
                case PatternType2.DarkGray:
                    return FillPatternKind.DarkGray;
                case PatternType2.MediumGray:
                    return FillPatternKind.MediumGray;
                case PatternType2.LightGray:
                    return FillPatternKind.LightGray;
                case PatternType2.Gray125:
                    return FillPatternKind.Gray125;
                case PatternType2.Gray0625:
                    return FillPatternKind.Gray0625;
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
                default:
                    return FillPatternKind.None;
            }
        }
    }

}
