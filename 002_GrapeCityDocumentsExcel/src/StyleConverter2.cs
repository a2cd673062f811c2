/*
 * Converts cell styles between the CellFormat objects the workbook uses and a flat style sheet
 * model made of index-linked lists. StoreStyle breaks a CellFormat into a CellFormat2 record. It
 * places the record's fonts, fills, borders, number formats, colors, texts and payloads each in
 * their own IndexedList and keeps only their indexes. GetStyle and ToCellFormat follow those
 * indexes back. BuildModel copies the lists into a StyleSheet and ApplyModel refills them from
 * one, so both must pair each list with the same model property. The isXlsx flag picks which
 * record list holds cell styles, and named styles live in styleFormats, found by name through
 * nameIndex and, per sheet, through stylesByType.
 */
namespace GrapeCity.Documents.Excel
{
    using GrapeCity.Documents.Excel.AutoIo.Styles;
    using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// 由单个工作簿加载和保存的所有单元格样式的集合。
    /// </summary>
    internal class StyleConverter2
    {
        /// <summary>
        /// Fixed at construction. When true, StyleCount, GetStyle and StoreStyle use
        /// extendedCellFormats instead of cellFormats, and BuildModel and ApplyModel leave tags,
        /// payloads and texts out of the model.
        /// </summary>
        private bool isXlsx;

        /// <summary>
        /// Color strings. Font, fill, gradient stop and border side colors are all added here and
        /// their records keep only the index, so GetFont, GetFill and GetBorderSide resolve colors
        /// through this one list.
        /// </summary>
        IndexedList<string> tags = new IndexedList<string>();

        /// <summary>
        /// Shared string list for format strings, watermarks, cell padding, background image
        /// sources, theme font names and serialized label options; records keep indexes into it.
        /// </summary>
        IndexedList<string> texts = new IndexedList<string>();

        /// <summary>
        /// Object list for cell types, button and drop-down lists, decorations and masks;
        /// GetNumberFormat also reads style data from it when a number format carries a Json index.
        /// </summary>
        IndexedList<object> payloads = new IndexedList<object>();

        /// <summary>
        /// NumberFormat entries that formatIndexes entries point at through StandardFormatIndex or
        /// AutoFormatIndex; StoreAlignment adds to it and GetNumberFormat reads it.
        /// </summary>
        IndexedList<NumberFormat> numberFormats = new IndexedList<NumberFormat>();

        /// <summary>
        /// FontData records hold indexes into this list and the next three, for family, style,
        /// weight and size respectively, as set by StoreFont and read by GetFont.
        /// </summary>
        IndexedList<string> fontFamilies = new IndexedList<string>();

        IndexedList<string> fontStyles = new IndexedList<string>();

        IndexedList<string> fontWeights = new IndexedList<string>();

        IndexedList<string> fontSizes = new IndexedList<string>();

        /// <summary>
        /// Holds FillRecord or GradientFill entries, or a null entry for a fill that was stored as
        /// null; GetFill converts each kind back and throws on anything else.
        /// </summary>
        IndexedList<StyleRecordBase> fills = new IndexedList<StyleRecordBase>();

        /// <summary>
        /// Font rules taken from a font's Font property by StoreFont and referenced by
        /// FontData.HtmlFontIndex.
        /// </summary>
        IndexedList<RuleEntry> htmlFonts = new IndexedList<RuleEntry>();

        /// <summary>
        /// FontData records referenced by CellFormat2.FontId; StoreFont adds a null entry for a
        /// null font, and GetFont returns null for it.
        /// </summary>
        IndexedList<FontData> fonts = new IndexedList<FontData>();

        /// <summary>
        /// One entry per border side, each holding a line style and a color index into tags;
        /// BorderSet sides refer to these entries.
        /// </summary>
        IndexedList<BorderStyle> borderStyles = new IndexedList<BorderStyle>();

        /// <summary>
        /// BorderSet records referenced by CellFormat2.BorderId, each side being an index into
        /// borderStyles.
        /// </summary>
        IndexedList<BorderSet> borders = new IndexedList<BorderSet>();

        /// <summary>
        /// Indirection between a record's NumberFormatId and numberFormats: each entry names its
        /// NumberFormat by StandardFormatIndex or, when loaded that way, AutoFormatIndex.
        /// </summary>
        IndexedList<FormatIndexes> formatIndexes = new IndexedList<FormatIndexes>();

        /// <summary>
        /// Cell format records for the non-xlsx path; GetStyle and StoreStyle use this list when
        /// isXlsx is false.
        /// </summary>
        IndexedList<CellFormat2> cellFormats = new IndexedList<CellFormat2>();

        /// <summary>
        /// Cell format records for the xlsx path; GetStyle and StoreStyle use this list when isXlsx
        /// is true.
        /// </summary>
        IndexedList<CellFormat2> extendedCellFormats = new IndexedList<CellFormat2>();

        /// <summary>
        /// Named style records. nameIndex and stylesByType values, record XfId values and
        /// StoreStyle calls with forSheetExtend all refer to positions here.
        /// </summary>
        IndexedList<CellFormat2> styleFormats = new IndexedList<CellFormat2>();

        /// <summary>
        /// Names reached through negative style indexes in GetStyle: index -n-1 reads entry n.
        /// </summary>
        IndexedList<string> styleNames = new IndexedList<string>();

        /// <summary>
        /// Maps a named style's name to its position in styleFormats; FindStyleIndex,
        /// GetSortedNames and the lazy namesByIndex all read it.
        /// </summary>
        private Dictionary<string, int> nameIndex = new Dictionary<string, int>();

        /// <summary>
        /// Cache from a plain format code to its formatIndexes position. StoreAlignment fills it
        /// only for codes with no NumFmtId and no custom formatter. ApplyModel clears it together
        /// with formatIndexes because the cached values are positions in that list.
        /// </summary>
        private Dictionary<string, int> numberFormatIndexes = new Dictionary<string, int>();

        /// <summary>
        /// 样式的ID和名称。
        /// </summary>
        private Dictionary<int, string> namesByIndex;

        /// <summary>
        /// Per-sheet map from style name, after built-in renaming, to its styleFormats index. It is
        /// null until ApplyModel receives built-in style names; while null, FindStyleIndex uses
        /// nameIndex alone and GetNamedStyle does no remapping.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> stylesByType;

        /// <summary>
        /// 初始化<see cref="StyleConverter2"/>类的新实例。
        /// </summary>
        public StyleConverter2(bool isXlsx)
        {
            this.isXlsx = isXlsx;
        }

        private Dictionary<string, Dictionary<string, int>> StylesByType
        {
            get
            {
                return this.stylesByType;
            }
        }

        /// <summary>
        /// 获取或设置样式名称与编号的映射。
        /// </summary>
        public Dictionary<string, int> NameIndex
        {
            get
            {
                return this.nameIndex;
            }

            // Replacing the dictionary changes what FindStyleIndex, GetSortedNames and BuildModel
            // read; ApplyModel clears and refills whichever dictionary is current at the time.
            set
            {
                this.nameIndex = value;
            }
        }

        /// <summary>
        /// 获取或设置标记列表。
        /// </summary>
        public IndexedList<string> Tags
        {
            get
            {
                return this.tags;
            }

            // Swapping the list changes what the color indexes already held by fonts, fills,
            // border sides and gradient stops resolve to, since they are positions in it.
            set
            {
                this.tags = value;
            }
        }

        /// <summary>
        /// 获取或设置对象列表。
        /// </summary>
        public IndexedList<object> Payloads
        {
            get
            {
                return this.payloads;
            }

            set
            {
                this.payloads = value;
            }
        }

        /// <summary>
        /// 获取或设置文本列表。
        /// </summary>
        public IndexedList<string> Texts
        {
            get
            {
                return this.texts;
            }

            set
            {
                this.texts = value;
            }
        }

        /// <summary>
        /// 获取单元格格式的数量。
        /// </summary>
        public int StyleCount
        {
            // Counts the list StoreStyle adds cell records to for the current format; records
            // stored with forSheetExtend go to styleFormats and are not counted here.
            get
            {
                if (this.isXlsx)
                {
                    return this.extendedCellFormats.Count;
                }

                return this.cellFormats.Count;
            }
        }

        /// <summary>
        /// 构建样式表模型。
        /// </summary>
        // The style store's results and its number formats under the letters the workbook style
        // writer calls them by (PivotCacheElements.cs), in the order the store declares its methods: a the style
        // sheet model, b the named style models, c the texts, n a number format stored.
        public AutoIo.Styles.StyleSheet a() => BuildModel();

        public IReadOnlyList<NameModel> b() => GetNameModels();

        public IReadOnlyList<string> c() => GetTexts();

        public int n(NumberFormatStyle format) => StoreAlignment(format);

        public AutoIo.Styles.StyleSheet BuildModel()
        {
            // For xlsx the result is an ExtendedStyleSheetModel, handled below only through its
            // StyleSheet base type.
            var resultStyleSheet = this.isXlsx
                ? (AutoIo.Styles.StyleSheet)new ExtendedStyleSheetModel()
                : new AutoIo.Styles.StyleSheet();
            // Tags, payloads and texts are written only on the non-xlsx path, matching ApplyModel,
            // which reads them back only on that path.
            if (!this.isXlsx)
            {
                if (this.tags.Count > 0)
                {
                    resultStyleSheet.CellStyles = this.tags.Select(x => new NameModel
                    {
                        Name = x
                    }).ToList();
                }

                if (this.payloads.Count > 0)
                {
                    // Each payload is converted with InstantiateDNumberFormat, the counterpart of
                    // the InstantiateNumberFormat call ApplyModel makes when reading NumberFormats
                    // back.
                    resultStyleSheet.NumberFormats = this.payloads.Select(x =>
                        StyleConverters.InstantiateDNumberFormat(x)).ToList();
                }

                if (this.texts.Count > 0)
                {
                    resultStyleSheet.Formats = this.texts.ToList();
                }
            }

            // Each block below writes a list only when it has entries, leaving the model property
            // at its default otherwise. ApplyModel reads the same property back into the same list
            // (numberFormats from Borders, fontFamilies from Fills and so on). The two methods
            // must keep these pairings in step, or the indexes held in records would point into
            // the wrong list.
            if (this.numberFormats.Count > 0)
            {
                resultStyleSheet.Borders = this.numberFormats.Select(x => StyleConverters.InstantiateDBorder(x)).ToList();
            }

            if (this.fontFamilies.Count > 0)
            {
                resultStyleSheet.Fills = this.fontFamilies.ToList();
            }

            if (this.fontStyles.Count > 0)
            {
                resultStyleSheet.Fonts = this.fontStyles.ToList();
            }

            if (this.fontWeights.Count > 0)
            {
                resultStyleSheet.Indices0 = this.fontWeights.ToList();
            }

            if (this.fontSizes.Count > 0)
            {
                resultStyleSheet.Indices1 = this.fontSizes.ToList();
            }

            if (this.htmlFonts.Count > 0)
            {
                resultStyleSheet.Themes = this.htmlFonts.Select(x => StyleConverters.InstantiateDTheme(x)).ToList();
            }

            if (this.fonts.Count > 0)
            {
                resultStyleSheet.Fonts0 = this.fonts.Select(x => StyleConverters.InstantiateDFont(x)).ToList();
            }

            if (this.fills.Count > 0)
            {
                resultStyleSheet.Protections = this.fills.Select(x => StyleConverters.InstantiateDProtection(x)).ToList();
            }

            if (this.borderStyles.Count > 0)
            {
                resultStyleSheet.Indices2 = this.borderStyles.Select(x => StyleConverters.InstantiateDIndices2(x)).ToList();
            }

            if (this.borders.Count > 0)
            {
                resultStyleSheet.Indices3 = this.borders.Select(x => StyleConverters.InstantiateDIndices3(x)).ToList();
            }

            // Built by hand: only StandardFormatIndex is written, as RangeStartIndex. A null entry
            // still yields an empty AlignmentDataModel, so later entries keep their positions and
            // NumberFormatId values stay valid.
            if (this.formatIndexes.Count > 0)
            {
                var temp = new List<AlignmentDataModel>();
                foreach (var formatIndex in this.formatIndexes)
                {
                    var dsIdx4 = new AlignmentDataModel();
                    if (formatIndex != null)
                    {
                        dsIdx4.RangeStartIndex = formatIndex.StandardFormatIndex;
                    }

                    temp.Add(dsIdx4);
                }

                resultStyleSheet.Indices4 = temp;
            }

            // All three record lists go through the same record converter, and ApplyModel reads
            // each back with InstantiateWorkbookRecords.
            if (this.cellFormats.Count > 0)
            {
                resultStyleSheet.WorkbookRecords = this.cellFormats.Select(x => StyleConverters.InstantiateDWorkbookRecords(x)).ToList();
            }

            if (this.extendedCellFormats.Count > 0)
            {
                resultStyleSheet.WorkbookRecordsSaved = this.extendedCellFormats.Select(x => StyleConverters.InstantiateDWorkbookRecords(x)).ToList();
            }

            if (this.styleFormats.Count > 0)
            {
                resultStyleSheet.WorkSheetRecords = this.styleFormats.Select(x => StyleConverters.InstantiateDWorkbookRecords(x)).ToList();
            }

            // Set even when empty, unlike the list properties around it.
            resultStyleSheet.IdxStyles = this.nameIndex;

            if (this.styleNames.Count > 0)
            {
                resultStyleSheet.StyleNames = this.styleNames.ToList();
            }

            return resultStyleSheet;
        }

        /// <summary>
        /// 构建名称模型列表。
        /// </summary>
        public IReadOnlyList<NameModel> GetNameModels()
        {
            // Builds a new list on every call, one NameModel per tag in list order, whatever the
            // value of isXlsx.
            return this.tags.Select(x => new NameModel
            {
                Name = x
            }).ToList();
        }

        /// <summary>
        /// 获取文本列表。
        /// </summary>
        public IReadOnlyList<string> GetTexts()
        {
            // ToList returns a new list, so strings added to texts later by StoreStyle do not
            // appear in what the caller already holds.
            return this.texts.ToList();
        }

        /// <summary>
        /// 从样式表模型初始化样式列表。
        /// </summary>
        /// <param name="styleSheet">The style sheet.</param>
        /// <param name="saveState">The load options.</param>
        public void ApplyModel(AutoIo.Styles.StyleSheet styleSheet, LoadOptions saveState)
        {
            // Every list is cleared and refilled in model order, so the indexes inside loaded
            // records match positions in these lists. On the xlsx path, tags, payloads and texts
            // keep whatever they held before the call.
            if (!this.isXlsx)
            {
                this.tags.Clear();
                if (styleSheet.CellStyles != null)
                {
                    foreach (var item in styleSheet.CellStyles)
                    {
                        // A null item becomes a null tag rather than being skipped, so later tags
                        // keep their positions.
                        this.tags.AppendUnindexed(item?.Name);
                    }
                }

                this.payloads.Clear();
                if (styleSheet.NumberFormats != null)
                {
                    foreach (var item in styleSheet.NumberFormats)
                    {
                        this.payloads.AppendUnindexed(StyleConverters.InstantiateNumberFormat(item));
                    }
                }

                this.texts.ReplaceAll(styleSheet.Formats);
            }

            // numberFormats is read back from Borders, the property BuildModel writes it to.
            this.numberFormats.Clear();
            if (styleSheet.Borders != null)
            {
                foreach (var item in styleSheet.Borders)
                {
                    this.numberFormats.AppendUnindexed(StyleConverters.InstantiateBorder(item));
                }
            }

            // These four lists come back from the same properties BuildModel writes them to:
            // Fills, Fonts, Indices0 and Indices1.
            this.fontFamilies.ReplaceAll(styleSheet.Fills);
            this.fontStyles.ReplaceAll(styleSheet.Fonts);
            this.fontWeights.ReplaceAll(styleSheet.Indices0);
            this.fontSizes.ReplaceAll(styleSheet.Indices1);

            this.htmlFonts.Clear();
            if (styleSheet.Themes != null)
            {
                foreach (var item in styleSheet.Themes)
                {
                    this.htmlFonts.AppendUnindexed(StyleConverters.InstantiateTheme(item));
                }
            }

            this.fonts.Clear();
            if (styleSheet.Fonts0 != null)
            {
                foreach (var item in styleSheet.Fonts0)
                {
                    this.fonts.AppendUnindexed(StyleConverters.InstantiateFont(item));
                }
            }

            this.fills.Clear();
            if (styleSheet.Protections != null)
            {
                foreach (var item in styleSheet.Protections)
                {
                    this.fills.AppendUnindexed(StyleConverters.InstantiateProtection(item));
                }
            }

            this.borderStyles.Clear();
            if (styleSheet.Indices2 != null)
            {
                foreach (var item in styleSheet.Indices2)
                {
                    this.borderStyles.AppendUnindexed(StyleConverters.InstantiateIndices2(item));
                }
            }

            this.borders.Clear();
            if (styleSheet.Indices3 != null)
            {
                foreach (var item in styleSheet.Indices3)
                {
                    this.borders.AppendUnindexed(StyleConverters.InstantiateIndices3(item));
                }
            }

            // numberFormatIndexes is cleared here because its values are positions in
            // formatIndexes and would be stale after the reload.
            this.formatIndexes.Clear();
            this.numberFormatIndexes.Clear();
            if (styleSheet.Indices4 != null)
            {
                foreach (var item in styleSheet.Indices4)
                {
                    var apiIdx4 = new FormatIndexes();
                    // RangeStartIndex takes priority, and WorkSheetStyleIndex is used only when it
                    // is absent. An item with neither yields a FormatIndexes with no index set,
                    // which GetNumberFormat turns into an empty NumberFormatStyle.
                    if (item.RangeStartIndex != null)
                    {
                        apiIdx4.StandardFormatIndex = item.RangeStartIndex.Value;
                    }
                    else
                    {
                        if (item.WorkSheetStyleIndex != null)
                        {
                            apiIdx4.AutoFormatIndex = item.WorkSheetStyleIndex.Value;
                        }
                    }

                    this.formatIndexes.AppendUnindexed(apiIdx4);
                }
            }

            this.cellFormats.Clear();
            if (styleSheet.WorkbookRecords != null)
            {
                foreach (var item in styleSheet.WorkbookRecords)
                {
                    this.cellFormats.AppendUnindexed(StyleConverters.InstantiateWorkbookRecords(item));
                }
            }

            this.extendedCellFormats.Clear();
            if (styleSheet.WorkbookRecordsSaved != null)
            {
                foreach (var item in styleSheet.WorkbookRecordsSaved)
                {
                    this.extendedCellFormats.AppendUnindexed(StyleConverters.InstantiateWorkbookRecords(item));
                }
            }

            this.styleFormats.Clear();
            if (styleSheet.WorkSheetRecords != null)
            {
                foreach (var item in styleSheet.WorkSheetRecords)
                {
                    this.styleFormats.AppendUnindexed(StyleConverters.InstantiateWorkbookRecords(item));
                }
            }

            this.styleNames.Clear();
            if (styleSheet.StyleNames != null)
            {
                foreach (var item in styleSheet.StyleNames)
                {
                    this.styleNames.AppendUnindexed(item);
                }
            }

            // When IdxStyles is this instance's own nameIndex, as BuildModel sets it, clearing
            // first would lose every entry; taking the ToList copy before Clear keeps them.
            var idxStyles = styleSheet.IdxStyles?.ToList();
            this.nameIndex.Clear();
            if (idxStyles != null)
            {
                foreach (var item in idxStyles)
                {
                    // Dictionary.Add throws ArgumentException if a name appears twice in the
                    // loaded entries.
                    this.nameIndex.Add(item.Key, item.Value);
                }
            }

            // Per-sheet style maps are built only when built-in style names are supplied;
            // otherwise stylesByType keeps its current value.
            if (saveState.BuiltInStyleNames != null && saveState.BuiltInStyleNames.Count > 0)
            {
                this.stylesByType = new Dictionary<string, Dictionary<string, int>>();
                foreach (var kvp in this.nameIndex)
                {
                    // Depends on styleFormats having been reloaded above, since the named style's
                    // index is looked up in it; only records carrying a SheetId take part.
                    var workbookRecord = this.styleFormats.GetAt(kvp.Value);
                    if (workbookRecord.HasValue(CellFormat2.SheetIdProperty))
                    {
                        // The sheet's name becomes the key; that name is the pivotType later
                        // passed to GetStyle, FindStyleIndex and GetNamedStyle.
                        var pivotType = saveState.Sheets[workbookRecord.SheetId].Name;
                        // Names not in BuiltInStyleNames are kept as they are. Example: a
                        // nameIndex entry ("A", 7) whose record has SheetId 1, with sheet 1 named
                        // "S", gives stylesByType["S"]["A"] = 7.
                        if (!saveState.BuiltInStyleNames.TryGetValue(kvp.Key, out var builtInName))
                        {
                            builtInName = kvp.Key;
                        }

                        if (!this.stylesByType.ContainsKey(pivotType))
                        {
                            this.stylesByType.Add(pivotType, new Dictionary<string, int>());
                        }

                        // Dictionary.Add throws ArgumentException if two named styles on the same
                        // sheet end up under the same name.
                        this.stylesByType[pivotType].Add(builtInName, kvp.Value);
                    }
                }
            }
        }

        /// <summary>
        /// 获取按编号排序的命名样式。
        /// </summary>
        /// <returns>样式名称、编号和样式。</returns>
        public List<(string, int, CellFormat)> GetSortedNames()
        {
            var res = new List<(string, int, CellFormat)>();
            foreach (var one in this.nameIndex)
            {
                // Names starting with "__builtIn" are left out; the rest are resolved with a null
                // pivot type, so no per-sheet remapping applies.
                if (!one.Key.StartsWith("__builtIn"))
                {
                    res.Add((one.Key, one.Value, this.GetNamedStyle(one.Value, null, out _)));
                }
            }

            // Sorted by styleFormats index ascending. Example: {"B": 5, "A": 2} gives ("A", 2, …)
            // before ("B", 5, …).
            res.Sort((a, b) => a.Item2.CompareTo(b.Item2));
            return res;
        }

        /// <summary>
        /// 获取指定的样式。
        /// </summary>
        /// <param name="record">单元格格式记录。</param>
        /// <param name="pivotType">The pivot type.</param>
        /// <returns>单元格样式。</returns>
        private CellFormat ToCellFormat(CellFormat2 record, string pivotType)
        {
            if (record == null)
            {
                return null;
            }

            var cellStyle = new CellFormat();
            // Each block copies a value only when the record has it, so properties the record
            // never set stay unset on the result.
            if (record.HasValue(CellFormat2.FontIdProperty))
            {
                cellStyle.Font = this.GetFont(record.FontId);
            }

            if (record.HasValue(CellFormat2.FillIdProperty))
            {
                cellStyle.Fill = this.GetFill(record.FillId);
            }

            if (record.HasValue(CellFormat2.BorderIdProperty))
            {
                cellStyle.Border = this.GetBorder(record.BorderId);
            }

            if (record.HasValue(CellFormat2.NumberFormatIdProperty))
            {
                cellStyle.NumberFormat = this.GetNumberFormat(record.NumberFormatId);
            }

            // The alignment is rebuilt from the record's flat alignment fields and attached only
            // when at least one of them was present.
            var alignment = this.ToAlignment(record);
            if (alignment.HasValues)
            {
                cellStyle.Alignment = alignment;
            }

            if (record.HasValue(CellFormat2.LockedProperty))
            {
                cellStyle.Locked = record.Locked;
            }

            if (record.HasValue(CellFormat2.HiddenProperty))
            {
                cellStyle.Hidden = record.Hidden;
            }

            if (record.HasValue(CellFormat2.AllowEditInCellProperty))
            {
                cellStyle.AllowEditInCell = record.AllowEditInCell;
            }

            if (record.HasValue(CellFormat2.QuotePrefixProperty))
            {
                cellStyle.QuotePrefix = record.QuotePrefix;
            }

            if (record.HasValue(CellFormat2.CellTypeProperty))
            {
                // The as casts here and below yield null when the payload at that index is of
                // another type.
                cellStyle.CellType = this.payloads.GetAt(record.CellType) as CellStyle;
            }

            if (record.HasValue(CellFormat2.ShowEllipsisProperty))
            {
                cellStyle.ShowEllipsis = record.ShowEllipsis;
            }

            if (record.HasValue(CellFormat2.ShowTipProperty))
            {
                cellStyle.ShowTip = record.ShowTip;
            }

            if (record.HasValue(CellFormat2.TabStopProperty))
            {
                cellStyle.TabStop = record.TabStop;
            }

            if (record.HasValue(CellFormat2.CellButtonsProperty))
            {
                var tmp1 = this.payloads.GetAt(record.CellButtons);
                cellStyle.CellButtons = tmp1 as IReadOnlyList<ButtonCellType2>;
            }

            if (record.HasValue(CellFormat2.DropDownsProperty))
            {
                var tmp1 = this.payloads.GetAt(record.DropDowns);
                cellStyle.DropDowns = tmp1 as IReadOnlyList<ButtonCellType2>;
            }

            if (record.HasValue(CellFormat2.DecorationProperty))
            {
                var tmp1 = this.payloads.GetAt(record.Decoration);
                cellStyle.Decoration = tmp1 as BorderItem;
            }

            if (record.HasValue(CellFormat2.MaskProperty))
            {
                var tmp1 = this.payloads.GetAt(record.Mask);
                cellStyle.Mask = tmp1 as BorderItem;
            }

            if (record.HasValue(CellFormat2.LabelOptionsProperty))
            {
                var tmp1 = this.texts.GetAt(record.LabelOptions);
                // A missing text or the literal text "null" is not deserialized, and LabelOptions
                // then stays unset.
                if (tmp1 != null && tmp1 != "null")
                {
                    cellStyle.LabelOptions = WorksheetStyleConverter.DeserializeWorksheetStyles(tmp1);
                }
            }

            if (record.HasValue(CellFormat2.WatermarkProperty))
            {
                cellStyle.Watermark = this.texts.GetAt(record.Watermark);
            }

            if (record.HasValue(CellFormat2.CellPaddingProperty))
            {
                cellStyle.CellPadding = this.texts.GetAt(record.CellPadding);
            }

            if (record.HasValue(CellFormat2.BackgroundImageProperty))
            {
                // Only the image source is kept in texts, so a new BackgroundImage is created to
                // carry it.
                cellStyle.BackgroundImage = new BackgroundImage();
                cellStyle.BackgroundImage.Source = this.texts.GetAt(record.BackgroundImage);
            }

            if (record.HasValue(CellFormat2.BackgroundImageLayoutProperty))
            {
                cellStyle.BackgroundImageLayout = (BackgroundImageLayout)record.BackgroundImageLayout;
            }

            // Handled after the record's own properties, so these are already on cellStyle when
            // MergeMissing brings in the named style. XfId receives the index GetNamedStyle
            // actually used, which differs from record.XfId when a per-sheet style replaced it. It
            // is set even when no named style exists at that index.
            if (record.HasValue(CellFormat2.XfIdProperty))
            {
                var parentStyle = this.GetNamedStyle(record.XfId, pivotType, out var localIndex);
                if (parentStyle != null)
                {
                    cellStyle.MergeMissing(parentStyle, false);
                }

                cellStyle.XfId = localIndex;
            }

            if (record.HasValue(CellFormat2.FormatStringIdProperty))
            {
                cellStyle.FormatString = this.texts.GetAt(record.FormatStringId);
            }

            return cellStyle;
        }

        /// <summary>
        /// 获取指定名称的样式的编号。
        /// </summary>
        /// <param name="styleName">样式的名称。</param>
        /// <param name="pivotType">The pivot type.</param>
        /// <returns>样式的编号，不存在时为 -1。</returns>
        private int FindStyleIndex(string styleName, string pivotType)
        {
            // The sheet's own map is tried first, so a sheet-specific style of that name wins over
            // the workbook-wide entry in nameIndex; -1 means neither has it.
            if (pivotType != null && this.StylesByType != null && this.StylesByType.TryGetValue(pivotType, out var styles))
            {
                if (styles.TryGetValue(styleName, out var styleValue))
                {
                    return styleValue;
                }
            }

            if (this.nameIndex.TryGetValue(styleName, out var tryGetValue))
            {
                return tryGetValue;
            }

            return -1;
        }

        /// <summary>
        /// 获取指定的样式。
        /// </summary>
        /// <param name="styleIndex">样式索引。</param>
        /// <param name="pivotType">The pivot type.</param>
        public CellFormat GetStyle(int styleIndex, string pivotType)
        {
            // A negative index addresses styleNames through its bitwise complement: -1 reads entry
            // 0 and -3 reads entry 2. That name is then resolved to a named style, and null is
            // returned when no style has it.
            if (styleIndex < 0)
            {
                styleIndex = ~styleIndex;

                var styleName = this.styleNames.GetAt(styleIndex);
                var styleIdx = this.FindStyleIndex(styleName, pivotType);
                if (styleIdx >= 0)
                {
                    var nuStyle = this.GetNamedStyle(styleIdx, pivotType, out var newParentIndex);
                    // Built-in names keep the XfId that ToCellFormat took from the record; other
                    // names get XfId pointing at the named style itself.
                    if (!styleName.StartsWith("__builtIn"))
                    {
                        nuStyle.XfId = newParentIndex;
                    }

                    return nuStyle;
                }

                return null;
            }

            // Non-negative indexes read the same list StoreStyle writes to for this format, so an
            // index it returned maps back to its record.
            CellFormat2 record = null;
            if (this.isXlsx)
            {
                record = this.extendedCellFormats.GetAt(styleIndex);
            }
            else
            {
                record = this.cellFormats.GetAt(styleIndex);
            }

            return this.ToCellFormat(record, pivotType);
        }

        /// <summary>
        /// 保存单元格格式，返回其编号。
        /// </summary>
        /// <param name="cellStyle">单元格样式。</param>
        /// <param name="forSheetExtend">For sheet extending.</param>
        public int StoreStyle(CellFormat cellStyle, bool forSheetExtend = false)
        {
            // Only properties set on cellStyle go into the record. Each nested part is stored in
            // its own list first, so the record holds just that part's index.
            var record = new CellFormat2();
            if (cellStyle.HasValue(CellFormat.XfIdProperty))
            {
                record.XfId = cellStyle.XfId;
            }

            if (cellStyle.HasValue(CellFormat.FontProperty))
            {
                record.FontId = this.StoreFont(cellStyle.Font);
            }

            if (cellStyle.HasValue(CellFormat.FillProperty))
            {
                record.FillId = this.StoreFill(cellStyle.Fill);
            }

            if (cellStyle.HasValue(CellFormat.BorderProperty))
            {
                record.BorderId = this.StoreBorder(cellStyle.Border);
            }

            // Alignment fields are flattened into the record itself rather than stored in a list;
            // ToAlignment rebuilds a StyleOptions from them.
            if (cellStyle.HasValue(CellFormat.AlignmentProperty) && cellStyle.Alignment != null)
            {
                var barAlignment = cellStyle.Alignment;
                if (barAlignment.IsSet(StyleOptions.HorizontalAlignmentProperty))
                {
                    record.HorizontalAlignment = barAlignment.HorizontalAlignment;
                }

                if (barAlignment.IsSet(StyleOptions.VerticalAlignmentProperty))
                {
                    record.VerticalAlignment = barAlignment.VerticalAlignment;
                }

                if (barAlignment.IsSet(StyleOptions.WordWrapProperty))
                {
                    record.WordWrap = barAlignment.WordWrap;
                }

                if (barAlignment.IsSet(StyleOptions.TextIndentProperty))
                {
                    record.TextIndent = barAlignment.TextIndent;
                }

                if (barAlignment.IsSet(StyleOptions.IsVerticalTextProperty))
                {
                    record.IsVerticalText = barAlignment.IsVerticalText;
                }

                if (barAlignment.IsSet(StyleOptions.TextOrientationProperty))
                {
                    record.TextOrientation = barAlignment.TextOrientation;
                }

                if (barAlignment.IsSet(StyleOptions.ShrinkToFitProperty))
                {
                    record.ShrinkToFit = barAlignment.ShrinkToFit;
                }
            }

            if (cellStyle.HasValue(CellFormat.NumberFormatProperty))
            {
                record.NumberFormatId = this.StoreAlignment(cellStyle.NumberFormat);
            }

            if (cellStyle.HasValue(CellFormat.LockedProperty))
            {
                record.Locked = cellStyle.Locked;
            }

            if (cellStyle.HasValue(CellFormat.HiddenProperty))
            {
                record.Hidden = cellStyle.Hidden;
            }

            if (cellStyle.HasValue(CellFormat.AllowEditInCellProperty))
            {
                record.AllowEditInCell = cellStyle.AllowEditInCell;
            }

            if (cellStyle.HasValue(CellFormat.QuotePrefixProperty))
            {
                record.QuotePrefix = cellStyle.QuotePrefix;
            }

            if (cellStyle.HasValue(CellFormat.CellTypeProperty))
            {
                record.CellType = this.payloads.GetOrAddIndex(cellStyle.CellType);
            }

            if (cellStyle.HasValue(CellFormat.ShowEllipsisProperty))
            {
                record.ShowEllipsis = cellStyle.ShowEllipsis;
            }

            if (cellStyle.HasValue(CellFormat.ShowTipProperty))
            {
                record.ShowTip = cellStyle.ShowTip;
            }

            if (cellStyle.HasValue(CellFormat.TabStopProperty))
            {
                record.TabStop = cellStyle.TabStop;
            }

            if (cellStyle.HasValue(CellFormat.CellButtonsProperty))
            {
                // Button and drop-down lists are wrapped in ReadOnlyValueList before going into
                // payloads, and a null list is stored as a null payload.
                record.CellButtons = this.payloads.GetOrAddIndex(cellStyle.CellButtons == null
                    ? null
                    : new ReadOnlyValueList<ButtonCellType2>(cellStyle.CellButtons));
            }

            if (cellStyle.HasValue(CellFormat.DropDownsProperty))
            {
                record.DropDowns = this.payloads.GetOrAddIndex(cellStyle.DropDowns == null
                    ? null
                    : new ReadOnlyValueList<ButtonCellType2>(cellStyle.DropDowns));
            }

            if (cellStyle.HasValue(CellFormat.DecorationProperty))
            {
                record.Decoration = this.payloads.GetOrAddIndex(cellStyle.Decoration);
            }

            if (cellStyle.HasValue(CellFormat.MaskProperty))
            {
                record.Mask = this.payloads.GetOrAddIndex(cellStyle.Mask);
            }

            if (cellStyle.HasValue(CellFormat.LabelOptionsProperty))
            {
                // Label options are serialized to a string and kept in texts; ToCellFormat
                // deserializes them again.
                var tmp = WorksheetStyleConverter.SerializeWorksheetStyles(cellStyle.LabelOptions, null);
                record.LabelOptions = this.texts.GetOrAddIndex(tmp);
            }

            if (cellStyle.HasValue(CellFormat.WatermarkProperty))
            {
                record.Watermark = this.texts.GetOrAddIndex(cellStyle.Watermark);
            }

            if (cellStyle.HasValue(CellFormat.CellPaddingProperty))
            {
                record.CellPadding = this.texts.GetOrAddIndex(cellStyle.CellPadding);
            }

            if (cellStyle.HasValue(CellFormat.BackgroundImageProperty))
            {
                // Only the image source is stored, and a null BackgroundImage stores a null
                // source.
                record.BackgroundImage = this.texts.GetOrAddIndex(cellStyle.BackgroundImage?.Source);
            }

            if (cellStyle.HasValue(CellFormat.BackgroundImageLayoutProperty))
            {
                record.BackgroundImageLayout = (int)cellStyle.BackgroundImageLayout;
            }

            if (cellStyle.HasValue(CellFormat.FormatStringProperty))
            {
                record.FormatStringId = this.texts.GetOrAddIndex(cellStyle.FormatString);
            }

            // forSheetExtend records go to styleFormats, the list named styles are read from, so
            // the returned index is a styleFormats position rather than one GetStyle's
            // non-negative path reads.
            if (forSheetExtend)
            {
                return this.styleFormats.GetOrAddIndex(record);
            }

            if (this.isXlsx)
            {
                return this.extendedCellFormats.GetOrAddIndex(record);
            }

            return this.cellFormats.GetOrAddIndex(record);
        }

        /// <summary>
        /// 保存字体设置，返回其编号。
        /// </summary>
        /// <param name="border">字体设置。</param>
        private int StoreFont(BindingModel border)
        {
            // A null font is itself stored as a null entry, and GetFont later returns null for
            // that index.
            if (border == null)
            {
                return this.fonts.GetOrAddIndex(null);
            }

            var font = new FontData();
            if (border.IsSet(BindingModel.FontFamilyProperty))
            {
                font.FontFamilyIndex = this.fontFamilies.GetOrAddIndex(border.FontFamily);
            }

            if (border.IsSet(BindingModel.FontSizeProperty))
            {
                font.FontSizeIndex = this.fontSizes.GetOrAddIndex(border.FontSize);
            }

            if (border.IsSet(BindingModel.FontStyleProperty))
            {
                font.FontStyleIndex = this.fontStyles.GetOrAddIndex(border.FontStyle);
            }

            if (border.IsSet(BindingModel.FontWeightProperty))
            {
                font.FontWeightIndex = this.fontWeights.GetOrAddIndex(border.FontWeight);
            }

            if (border.IsSet(BindingModel.VerticalAlignmentProperty))
            {
                font.VerticalAlignment = border.VerticalAlignment;
            }

            if (border.IsSet(BindingModel.TextDecorationProperty))
            {
                font.TextDecoration = border.TextDecoration;
            }

            if (border.IsSet(BindingModel.FontProperty))
            {
                font.HtmlFontIndex = this.htmlFonts.GetOrAddIndex(border.Font);
            }

            // The theme font is tested for null rather than for being set, and its name goes into
            // the shared texts list.
            if (border.ThemeFont != null)
            {
                font.ThemeFontIndex = this.texts.GetOrAddIndex(border.ThemeFont);
            }

            if (border.IsSet(BindingModel.ColorProperty))
            {
                font.ForegroundColorIndex = this.tags.GetOrAddIndex(border.Color);
            }

            return this.fonts.GetOrAddIndex(font);
        }

        /// <summary>
        /// 保存指定的填充到相应的容器，返回其编号。
        /// </summary>
        /// <param name="protection">填充设置。</param>
        private int StoreFill(FillStyle protection)
        {
            // A null fill is stored as a null entry, and GetFill returns null for that index.
            if (protection == null)
            {
                return this.fills.GetOrAddIndex(null);
            }

            // Pattern fills become FillRecord and gradient fills become GradientFill; any other
            // FillStyle type throws NotSupportedException, as GetFill does for an unknown record.
            BorderInfo cellStyleProtection = protection as BorderInfo;
            if (cellStyleProtection != null)
            {
                var fillRecord = new FillRecord();
                if (cellStyleProtection.HasValue(BorderInfo.PatternTypeProperty))
                {
                    fillRecord.PatternType = cellStyleProtection.PatternType;
                }

                if (cellStyleProtection.HasValue(BorderInfo.ForegroundColorProperty))
                {
                    fillRecord.ForegroundIndex = this.tags.GetOrAddIndex(cellStyleProtection.ForegroundColor);
                }

                if (cellStyleProtection.HasValue(BorderInfo.BackgroundColorProperty))
                {
                    fillRecord.BackgroundIndex = this.tags.GetOrAddIndex(cellStyleProtection.BackgroundColor);
                }

                return this.fills.GetOrAddIndex(fillRecord);
            }

            ComplexConditionModel cellStyleProtection1 = protection as ComplexConditionModel;
            if (cellStyleProtection1 != null)
            {
                var gradientFill = new GradientFill();
                if (cellStyleProtection1.HasValue(ComplexConditionModel.StopsProperty))
                {
                    // Stops keep their order; each stop's color goes into tags, and the stop holds
                    // that index next to its position.
                    gradientFill.Stops = new OwnedList<GradientStop2>();
                    foreach (var item in cellStyleProtection1.Stops)
                    {
                        var stopItem = new GradientStop2();
                        stopItem.Position = item.Position;
                        stopItem.ColorIndex = this.tags.GetOrAddIndex(item.Color);
                        gradientFill.Stops.Add(stopItem);
                    }
                }

                if (cellStyleProtection1.HasValue(ComplexConditionModel.LeftProperty))
                {
                    gradientFill.Left = cellStyleProtection1.Left;
                }

                if (cellStyleProtection1.HasValue(ComplexConditionModel.RightProperty))
                {
                    gradientFill.Right = cellStyleProtection1.Right;
                }

                if (cellStyleProtection1.HasValue(ComplexConditionModel.TopProperty))
                {
                    gradientFill.Top = cellStyleProtection1.Top;
                }

                if (cellStyleProtection1.HasValue(ComplexConditionModel.BottomProperty))
                {
                    gradientFill.Bottom = cellStyleProtection1.Bottom;
                }

                if (cellStyleProtection1.HasValue(ComplexConditionModel.DegreeProperty))
                {
                    gradientFill.Degree = cellStyleProtection1.Degree;
                }

                return this.fills.GetOrAddIndex(gradientFill);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// 保存指定的边框设置到指定的容器。并返回其编号。
        /// </summary>
        /// <param name="indices2">边框设置。</param>
        private int StoreBorder(GradientModel indices2)
        {
            // A null border is stored as a null entry. Each set side is stored separately through
            // StoreBorderSide, and the BorderSet holds the side indexes.
            if (indices2 == null)
            {
                return this.borders.GetOrAddIndex(null);
            }

            var borderSet = new BorderSet();
            if (indices2.IsSet(GradientModel.LeftProperty))
            {
                borderSet.Left = this.StoreBorderSide(indices2.Left);
            }

            if (indices2.IsSet(GradientModel.RightProperty))
            {
                borderSet.Right = this.StoreBorderSide(indices2.Right);
            }

            if (indices2.IsSet(GradientModel.TopProperty))
            {
                borderSet.Top = this.StoreBorderSide(indices2.Top);
            }

            if (indices2.IsSet(GradientModel.BottomProperty))
            {
                borderSet.Bottom = this.StoreBorderSide(indices2.Bottom);
            }

            if (indices2.IsSet(GradientModel.HorizontalProperty))
            {
                borderSet.Horizontal = this.StoreBorderSide(indices2.Horizontal);
            }

            if (indices2.IsSet(GradientModel.VerticalProperty))
            {
                borderSet.Vertical = this.StoreBorderSide(indices2.Vertical);
            }

            if (indices2.IsSet(GradientModel.DiagonalDownProperty))
            {
                borderSet.DiagonalDown = this.StoreBorderSide(indices2.DiagonalDown);
            }

            if (indices2.IsSet(GradientModel.DiagonalUpProperty))
            {
                borderSet.DiagonalUp = this.StoreBorderSide(indices2.DiagonalUp);
            }

            return this.borders.GetOrAddIndex(borderSet);
        }

        /// <summary>
        /// 保存指定的边线到指定的容器。并返回其编号。
        /// </summary>
        /// <param name="indices3">边线设置。</param>
        private int StoreBorderSide(RangeModel indices3)
        {
            // Expects a non-null side, since IsSet is called on it directly; the color goes into
            // tags like every other color.
            var borderStyle = new BorderStyle();
            if (indices3.IsSet(RangeModel.StyleProperty))
            {
                borderStyle.Style = indices3.Style;
            }

            if (indices3.IsSet(RangeModel.ColorProperty))
            {
                borderStyle.ColorIndex = this.tags.GetOrAddIndex(indices3.Color);
            }

            return this.borderStyles.GetOrAddIndex(borderStyle);
        }

        /// <summary>
        /// 保存指定的数字格式到指定的容器。并返回其编号。
        /// </summary>
        /// <param name="indices4">数字格式。</param>
        public int StoreAlignment(NumberFormatStyle indices4)
        {
            // A null format is stored as a null formatIndexes entry, and GetNumberFormat returns
            // null for it.
            if (indices4 == null)
            {
                return this.formatIndexes.GetOrAddIndex(null);
            }

            // Shortcut for plain codes. A format code with no custom formatter and no NumFmtId
            // returns the index an earlier call cached for it. Example: storing "0.00" twice
            // returns the same index, and the second call adds nothing to numberFormats.
            if (indices4.FormatCode != null && indices4.CustomFormatter == null)
            {
                if (!indices4.NumFmtId.HasValue && this.numberFormatIndexes.TryGetValue(indices4.FormatCode, out var cachedIndex))
                {
                    return cachedIndex;
                }
            }

            var formatIndex = new FormatIndexes();
            var numberFormat = new NumberFormat();

            var customFormatter = indices4.CustomFormatter;
            if (customFormatter != null)
            {
                // A CellFormatDetails formatter is wrapped as it is; any other formatter is copied
                // into a new CellFormatDetails with Owner cleared.
                var details = customFormatter as CellFormatDetails;
                if (details != null)
                {
                    numberFormat.FormatCode = new CellFormatWrapper
                    {
                        Details = details
                    };
                }
                else
                {
                    numberFormat.FormatCode = new CellFormatWrapper
                    {
                        Details = new CellFormatDetails
                        {
                            Parent = customFormatter.Parent,
                            Owner = null,
                            Name = customFormatter.Name,
                            Properties = customFormatter.Properties,
                            Category = customFormatter.Category
                        }
                    };
                }
            }
            else
            {
                numberFormat.FormatCode = new CellFormatWrapper
                {
                    Code = indices4.FormatCode
                };
            }

            if (indices4.NumFmtId != null)
            {
                numberFormat.NumberFormatId = indices4.NumFmtId.Value;
            }

            // Two steps: the NumberFormat goes into numberFormats, then a FormatIndexes pointing
            // at it goes into formatIndexes. The caller gets the formatIndexes position, which is
            // what CellFormat2.NumberFormatId holds.
            var numberFormatIndex = this.numberFormats.GetOrAddIndex(numberFormat);
            formatIndex.StandardFormatIndex = numberFormatIndex;
            var formatIndexesIndex = this.formatIndexes.GetOrAddIndex(formatIndex);
            // Cached under the same conditions the lookup above checks, so only plain codes are
            // ever served from the cache.
            if (indices4.CustomFormatter == null && indices4.FormatCode != null && !indices4.NumFmtId.HasValue)
            {
                this.numberFormatIndexes[indices4.FormatCode] = formatIndexesIndex;
            }

            return formatIndexesIndex;
        }

        /// <summary>
        /// 获取给定编号的命名样式。
        /// </summary>
        /// <param name="styleIndex">样式编号。</param>
        /// <param name="pivotType">The pivot type.</param>
        /// <param name="newParentIndex">实际使用的样式编号。</param>
        private CellFormat GetNamedStyle(int styleIndex, string pivotType, out int newParentIndex)
        {
            // With a pivot type that has its own map, the index is turned back into a name through
            // namesByIndex and looked up in that sheet's map. Example: nameIndex {"Good": 4} and
            // stylesByType["S"] {"Good": 9} turn GetNamedStyle(4, "S") into index 9.
            if (pivotType != null && this.StylesByType != null && this.StylesByType.TryGetValue(pivotType, out var styles))
            {
                // Built on first use by inverting nameIndex and kept afterwards; when two names
                // share an index, the last one enumerated wins.
                if (this.namesByIndex == null)
                {
                    this.namesByIndex = new Dictionary<int, string>();
                    foreach (var kvp in this.nameIndex)
                    {
                        this.namesByIndex[kvp.Value] = kvp.Key;
                    }
                }

                this.namesByIndex.TryGetValue(styleIndex, out var styleName);
                if (styleName != null && styles.TryGetValue(styleName, out var newStyleIdx))
                {
                    styleIndex = newStyleIdx;
                }
            }

            newParentIndex = styleIndex;

            // An index past the end of styleFormats yields null, though newParentIndex has already
            // been set to it.
            if (styleIndex >= this.styleFormats.Count)
            {
                return null;
            }

            var record = this.styleFormats.GetAt(styleIndex);
            return this.ToCellFormat(record, pivotType);
        }

        /// <summary>
        /// 获取对齐设置。
        /// </summary>
        /// <param name="record">单元格格式记录。</param>
        private StyleOptions ToAlignment(CellFormat2 record)
        {
            // Always returns a StyleOptions, even when no alignment field is present; ToCellFormat
            // checks HasValues before attaching it.
            var barAlignment = new StyleOptions();
            if (record.HasValue(CellFormat2.HorizontalAlignmentProperty))
            {
                barAlignment.HorizontalAlignment = record.HorizontalAlignment;
            }

            if (record.HasValue(CellFormat2.VerticalAlignmentProperty))
            {
                barAlignment.VerticalAlignment = record.VerticalAlignment;
            }

            if (record.HasValue(CellFormat2.WordWrapProperty))
            {
                barAlignment.WordWrap = record.WordWrap;
            }

            if (record.HasValue(CellFormat2.TextIndentProperty))
            {
                barAlignment.TextIndent = record.TextIndent;
            }

            if (record.HasValue(CellFormat2.ShrinkToFitProperty))
            {
                barAlignment.ShrinkToFit = record.ShrinkToFit;
            }

            if (record.HasValue(CellFormat2.IsVerticalTextProperty))
            {
                barAlignment.IsVerticalText = record.IsVerticalText;
            }

            if (record.HasValue(CellFormat2.TextOrientationProperty))
            {
                barAlignment.TextOrientation = record.TextOrientation;
            }

            return barAlignment;
        }

        /// <summary>
        /// 获取指定编号的字体设置。
        /// </summary>
        /// <param name="fontIndex">字体编号。</param>
        private BindingModel GetFont(int fontIndex)
        {
            // A null entry, as StoreFont stores for a null font, gives null. Otherwise each index
            // in the FontData is resolved against the list StoreFont put that value in.
            var font = this.fonts.GetAt(fontIndex);
            if (font == null)
            {
                return null;
            }

            var fontModel = new BindingModel();
            if (font.HasValue(FontData.FontFamilyIndexProperty))
            {
                fontModel.FontFamily = this.fontFamilies.GetAt(font.FontFamilyIndex);
            }

            if (font.HasValue(FontData.FontSizeIndexProperty))
            {
                fontModel.FontSize = this.fontSizes.GetAt(font.FontSizeIndex);
            }

            if (font.HasValue(FontData.FontStyleIndexProperty))
            {
                fontModel.FontStyle = this.fontStyles.GetAt(font.FontStyleIndex);
            }

            if (font.HasValue(FontData.FontWeightIndexProperty))
            {
                fontModel.FontWeight = this.fontWeights.GetAt(font.FontWeightIndex);
            }

            if (font.HasValue(FontData.VerticalAlignmentProperty))
            {
                fontModel.VerticalAlignment = font.VerticalAlignment;
            }

            if (font.HasValue(FontData.TextDecorationProperty))
            {
                fontModel.TextDecoration = font.TextDecoration;
            }

            if (font.HasValue(FontData.HtmlFontIndexProperty))
            {
                fontModel.Font = this.htmlFonts.GetAt(font.HtmlFontIndex);
            }

            if (font.HasValue(FontData.ThemeFontIndexProperty))
            {
                fontModel.ThemeFont = this.texts.GetAt(font.ThemeFontIndex);
            }

            if (font.HasValue(FontData.ForegroundColorIndexProperty))
            {
                fontModel.Color = this.tags.GetAt(font.ForegroundColorIndex);
            }

            return fontModel;
        }

        /// <summary>
        /// 获取指定编号的填充。
        /// </summary>
        /// <param name="protection">填充编号。</param>
        private FillStyle GetFill(int protection)
        {
            // Mirrors StoreFill: a null entry gives null, FillRecord and GradientFill are
            // converted back with their colors read from tags, and other record types throw.
            var record = this.fills.GetAt(protection);
            if (record == null)
            {
                return null;
            }

            var cellStyleProtection = record as FillRecord;
            if (cellStyleProtection != null)
            {
                var barProtection = new BorderInfo();
                if (cellStyleProtection.HasValue(FillRecord.PatternTypeProperty))
                {
                    barProtection.PatternType = cellStyleProtection.PatternType;
                }

                if (cellStyleProtection.HasValue(FillRecord.ForegroundIndexProperty))
                {
                    barProtection.ForegroundColor = this.tags.GetAt(cellStyleProtection.ForegroundIndex);
                }

                if (cellStyleProtection.HasValue(FillRecord.BackgroundIndexProperty))
                {
                    barProtection.BackgroundColor = this.tags.GetAt(cellStyleProtection.BackgroundIndex);
                }

                return barProtection;
            }

            var gradientFill = record as GradientFill;
            if (gradientFill != null)
            {
                var gradient = new ComplexConditionModel();
                if (gradientFill.HasValue(GradientFill.StopsProperty))
                {
                    gradient.Stops = new OwnedList<ComplexConditionItemModel>();
                    foreach (var item in gradientFill.Stops)
                    {
                        var stopItem = new ComplexConditionItemModel();
                        stopItem.Position = item.Position;
                        stopItem.Color = this.tags.GetAt(item.ColorIndex);
                        gradient.Stops.Add(stopItem);
                    }
                }

                if (gradientFill.HasValue(GradientFill.LeftProperty))
                {
                    gradient.Left = gradientFill.Left;
                }

                if (gradientFill.HasValue(GradientFill.RightProperty))
                {
                    gradient.Right = gradientFill.Right;
                }

                if (gradientFill.HasValue(GradientFill.TopProperty))
                {
                    gradient.Top = gradientFill.Top;
                }

                if (gradientFill.HasValue(GradientFill.BottomProperty))
                {
                    gradient.Bottom = gradientFill.Bottom;
                }

                if (gradientFill.HasValue(GradientFill.DegreeProperty))
                {
                    gradient.Degree = gradientFill.Degree;
                }

                return gradient;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// 获取指定编号的边框设置。
        /// </summary>
        /// <param name="indices2">索引值</param>
        private GradientModel GetBorder(int indices2)
        {
            // Mirrors StoreBorder: a null entry gives null, and each side present in the BorderSet
            // is rebuilt from its borderStyles entry.
            var borderSet = this.borders.GetAt(indices2);
            if (borderSet == null)
            {
                return null;
            }

            var barIndices2 = new GradientModel();
            if (borderSet.HasValue(BorderSet.LeftProperty))
            {
                barIndices2.Left = this.GetBorderSide(borderSet.Left);
            }

            if (borderSet.HasValue(BorderSet.RightProperty))
            {
                barIndices2.Right = this.GetBorderSide(borderSet.Right);
            }

            if (borderSet.HasValue(BorderSet.TopProperty))
            {
                barIndices2.Top = this.GetBorderSide(borderSet.Top);
            }

            if (borderSet.HasValue(BorderSet.BottomProperty))
            {
                barIndices2.Bottom = this.GetBorderSide(borderSet.Bottom);
            }

            if (borderSet.HasValue(BorderSet.HorizontalProperty))
            {
                barIndices2.Horizontal = this.GetBorderSide(borderSet.Horizontal);
            }

            if (borderSet.HasValue(BorderSet.VerticalProperty))
            {
                barIndices2.Vertical = this.GetBorderSide(borderSet.Vertical);
            }

            if (borderSet.HasValue(BorderSet.DiagonalDownProperty))
            {
                barIndices2.DiagonalDown = this.GetBorderSide(borderSet.DiagonalDown);
            }

            if (borderSet.HasValue(BorderSet.DiagonalUpProperty))
            {
                barIndices2.DiagonalUp = this.GetBorderSide(borderSet.DiagonalUp);
            }

            return barIndices2;
        }

        /// <summary>
        /// 获取指定编号的边线设置。
        /// </summary>
        /// <param name="indices3">索引值</param>
        private RangeModel GetBorderSide(int indices3)
        {
            var indices3Cou = new RangeModel();
            // Copies only the line style and color the stored side has; the color index is
            // resolved through tags.
            var borderStyle = this.borderStyles.GetAt(indices3);
            if (borderStyle.HasValue(BorderStyle.StyleProperty))
            {
                indices3Cou.Style = borderStyle.Style;
            }

            if (borderStyle.HasValue(BorderStyle.ColorIndexProperty))
            {
                indices3Cou.Color = this.tags.GetAt(borderStyle.ColorIndex);
            }

            return indices3Cou;
        }

        /// <summary>
        /// 获取指定编号的数字格式。
        /// </summary>
        /// <param name="index">索引值</param>
        private NumberFormatStyle GetNumberFormat(int index)
        {
            // The result object is created before the lookup, but a null formatIndexes entry
            // returns null instead of an empty format.
            var indices4 = new NumberFormatStyle();
            var formatIndex = this.formatIndexes.GetAt(index);
            if (formatIndex == null)
            {
                return null;
            }

            var numberFormatIndex = -1;

            // StandardFormatIndex is checked second, so it wins when both are set: AutoFormatIndex
            // 3 with StandardFormatIndex 5 reads numberFormats[5]. Negative values are ignored,
            // and if neither index is usable the result stays empty.
            if (formatIndex.HasValue(FormatIndexes.AutoFormatIndexProperty) && formatIndex.AutoFormatIndex >= 0)
            {
                numberFormatIndex = formatIndex.AutoFormatIndex;
            }

            if (formatIndex.HasValue(FormatIndexes.StandardFormatIndexProperty) && formatIndex.StandardFormatIndex >= 0)
            {
                numberFormatIndex = formatIndex.StandardFormatIndex;
            }

            if (numberFormatIndex >= 0)
            {
                var numberFormat = this.numberFormats.GetAt(numberFormatIndex);
                if (numberFormat != null)
                {
                    var formatCode = numberFormat.FormatCode;
                    if (formatCode != null)
                    {
                        indices4.FormatCode = formatCode.Code;
                        indices4.CustomFormatter = formatCode.Details;
                    }

                    // Without a custom formatter, a Json index that is in range of payloads and
                    // points at style data with a Category replaces the format code with that
                    // style data.
                    if (indices4.CustomFormatter == null && numberFormat.HasValue(NumberFormat.JsonProperty) && numberFormat.Json >= 0 && numberFormat.Json < this.payloads.Count)
                    {
                        var styleData = this.payloads.GetAt(numberFormat.Json) as IWorksheetStyleData;
                        if (styleData != null && styleData.Category != null)
                        {
                            indices4.FormatCode = null;
                            indices4.CustomFormatter = styleData;
                        }
                    }
                }
            }

            return indices4;
        }
    }
}
