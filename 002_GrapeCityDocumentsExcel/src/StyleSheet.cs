/*
 * Keeps a workbook's style tables as parallel growable arrays, each with a live count: fonts,
 * fills, borders, number formats, named-style reference entries, cell format records, named-style
 * runs and several lists of CellFormat4. Fonts, borders, number formats and cell format records
 * also have a value-keyed dictionary for deduplication. The find-or-add methods return an existing
 * index when an equal entry is live. Otherwise they fill the lowest free slot left by
 * PurgeUnusedStyles, or they append. Named styles load lazily from NamedStyleLoader for the
 * culture provider. A named style turns into a CellRefEntry that cell format records point at
 * through nho, and RemapCellFormats pushes later changes to those records. The class also caches
 * default-font widths, matches colors against a palette, and copies formats and their parts into
 * another workbook's StyleSheet by index translation.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal partial class StyleSheet : IWorkbookModel
    {
        /// <summary>
        /// Stores the culture provider and, when asked, seeds the tables in a fixed order: font 0,
        /// fills 0 and 1, border 0, the built-in number formats, the reference entry for named
        /// style id 0, and cell format record 0. PurgeUnusedStyles never frees font 0, border 0,
        /// fills 0 and 1, or record 0, so these seeds stay in place for the life of the tables.
        /// </summary>
        public StyleSheet(ICultureProvider context, bool initializeDefaults = false)
        {
            // Set before anything else, because LoadBuiltInNumberFormats reads its Culture and the
            // named-style loader is given this context.
            this.WorkbookContext = context;
            if (initializeDefaults)
            {
                FontInfo2 font = new FontInfo2();
                font.ncu = "Calibri";
                font.r = 11;
                font.ncs = new ThemeColor2
                {
                    Kind = ColorKind.Theme,
                    Value = 1,
                    Flags = ColorComponents.ColorType | ColorComponents.Value
                };
                // ncs, ncv and g hold values that the find-or-add comparisons later test, so font
                // 0 must carry them before it is stored.
                font.ncv = 2;
                font.g = ThemeFont.Minor;
                // AddBorder appends to the Borders array, which holds FontInfo2 entries. On this
                // first call it creates the array, so this font lands at index 0.
                this.AddBorder(font, true);
                PatternFill fill = new PatternFill();
                // AddFont appends to the Fonts array, which holds fills. The plain PatternFill
                // becomes fill 0 and the Gray125 pattern below becomes fill 1.
                this.AddFont(fill, true);
                fill = new PatternFill();
                fill.ncj = PatternType2.Gray125;
                this.AddFont(fill, true);
                // AddStyle appends a BorderCollection to CellStyles. The empty collection becomes
                // border 0, which CreateCellRef and the purge treat as the permanent first border.
                this.AddStyle(new BorderCollection(), true);
                // Built-in formats go to indexes 1 and up. Index 0 is never filled by the loader,
                // yet GetNameIndex maps empty and "General" codes to it.
                this.LoadBuiltInNumberFormats();
                CellRefEntry normalRef;
                // Builds reference entry 0 from the named style whose FontIndex is 0.
                // CreateCellRef puts that style's font into font slot 0 instead of adding a new
                // font.
                this.GetOrAddStyleRef(0, out normalRef);
                // The first AddNamedStyle call creates the Styles array, so this record becomes
                // record 0, the one PurgeUnusedStyles always keeps.
                this.AddNamedStyle(CellFormatRecord.a());
            }
        }


        /// <summary>
        /// Re-seeds the same defaults as the constructor, without reloading built-in number
        /// formats, and builds record 0 unhidden and locked. Each Add call writes at its table's
        /// current count. After Recalculate, where the counts are zero but some arrays remain, the
        /// seeds therefore land at index 0. On populated tables they are appended after the
        /// existing entries.
        /// </summary>
        public void Flush()
        {
            FontInfo2 font = new FontInfo2();
            font.ncu = "Calibri";
            font.r = 11;
            font.ncs = new ThemeColor2
            {
                Kind = ColorKind.Theme,
                Value = 1,
                Flags = ColorComponents.ColorType | ColorComponents.Value
            };
            font.ncv = 2;
            font.g = ThemeFont.Minor;
            this.AddBorder(font, true);
            PatternFill fill = new PatternFill();
            this.AddFont(fill, true);
            fill = new PatternFill();
            fill.ncj = PatternType2.Gray125;
            this.AddFont(fill, true);
            this.AddStyle(new BorderCollection(), true);
            CellRefEntry normalRef;
            // Whether this finds an existing run or creates reference entry 0 depends on the runs
            // already present. Recalculate nulls RichTexts, which forces a new entry.
            this.GetOrAddStyleRef(0, out normalRef);
            CellFormatRecord record = default(CellFormatRecord);
            record.nhn.IsHidden = false;
            record.nhn.IsLocked = true;
            this.AddNamedStyle(record);
        }

        /// <summary>
        /// Collects font name, bold and italic from every live font and from every Formats entry
        /// whose font has a name. Whether duplicates collapse in the set depends on FontInfo's
        /// equality.
        /// </summary>
        public IEnumerable<FontInfo> GetFonts()
        {
            HashSet<FontInfo> result = new HashSet<FontInfo>();
            // RowCount returns fontCount, so only live font slots are read. Spare array capacity
            // is skipped.
            for (int i = 0; i < this.RowCount; i++)
            {
                FontInfo2 font = this.Borders[i];
                result.Add(new FontInfo
                {
                    Name = font.ncu,
                    Bold = font.h,
                    Italic = font.i
                });
            }
            // MaxRow returns formatCount. Slots below it can still be null because RemoveRowStyle
            // empties slots in place, which is why the null check follows.
            for (int j = 0; j < this.MaxRow; j++)
            {
                CellFormat4 format = this.Formats[j];
                if (format != null && format.Font != null && !string.IsNullOrEmpty(format.Font.ncu))
                {
                    FontInfo2 formatFont = format.Font;
                    result.Add(new FontInfo
                    {
                        Name = formatFont.ncu,
                        Bold = formatFont.h,
                        Italic = formatFont.i
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a width for the font of cell format record 0. With useFontWidth it is the
        /// FontMetrics font width; otherwise it is a digit width. The Pixel target truncates
        /// results to whole numbers. All four results are kept in one DigitWidthCache keyed by the
        /// font's name, r, h and i values. A cached value above zero is returned at once, and zero
        /// means not yet measured.
        /// </summary>
        public double MeasureTextHeight(RenderTarget target, IGraphicsInfo graphics, bool useFontWidth)
        {
            FontInfo2 font = this.GetFormatAt(0).Font;
            // A change in any of the four key values replaces the cache with a fresh one, which
            // resets all four cached widths to zero and forces new measurements.
            if (this.digitWidthCache == null || this.digitWidthCache.FontName != font.ncu || this.digitWidthCache.FontSize != font.r || this.digitWidthCache.Bold != font.h || this.digitWidthCache.Italic != font.i)
            {
                this.digitWidthCache = new DigitWidthCache();
                this.digitWidthCache.FontName = font.ncu;
                this.digitWidthCache.FontSize = font.r;
                this.digitWidthCache.Bold = font.h;
                this.digitWidthCache.Italic = font.i;
            }
            double result;
            if (target == RenderTarget.Pixel)
            {
                if (useFontWidth)
                {
                    if (this.digitWidthCache.PixelFontWidth > 0.0)
                    {
                        return this.digitWidthCache.PixelFontWidth;
                    }
                    // The cast truncates, so a measured 7.8 is stored and returned as 7.
                    this.digitWidthCache.PixelFontWidth = (int)FontMetrics.GetFontWidth(font.ncu, font.r, target);
                    result = this.digitWidthCache.PixelFontWidth;
                }
                else
                {
                    if (this.digitWidthCache.PixelDigitWidth > 0.0)
                    {
                        return this.digitWidthCache.PixelDigitWidth;
                    }
                    if (this.Calculator != null)
                    {
                        // For pixel digit widths the Calculator measurer wins over the graphics
                        // argument. FontMetrics.ComputeFontWidth is used only when both are
                        // missing.
                        this.digitWidthCache.PixelDigitWidth = (int)this.Calculator.MeasureText(font.ncu, font.r, font.h, font.i).Width;
                    }
                    else if (graphics != null)
                    {
                        TextFormatInfo textFormat = new TextFormatInfo
                        {
                            FontFamily = this.digitWidthCache.FontName,
                            FontSize = this.digitWidthCache.FontSize,
                            Bold = this.digitWidthCache.Bold,
                            Italic = this.digitWidthCache.Italic
                        };
                        // TextFormatInfo is filled from the cache fields. These equal the font's
                        // values because the check above has just synced them.
                        double digitWidth = graphics.GetDigitWidth(textFormat);
                        this.digitWidthCache.PixelDigitWidth = (int)digitWidth;
                    }
                    else
                    {
                        this.digitWidthCache.PixelDigitWidth = (int)FontMetrics.ComputeFontWidth(font.ncu, font.r, target);
                    }
                    result = this.digitWidthCache.PixelDigitWidth;
                }
            }
            else if (useFontWidth)
            {
                // The non-pixel branch keeps the fractional value; it does not truncate.
                if (this.digitWidthCache.FontWidth > 0.0)
                {
                    return this.digitWidthCache.FontWidth;
                }
                this.digitWidthCache.FontWidth = FontMetrics.GetFontWidth(font.ncu, font.r, target);
                result = this.digitWidthCache.FontWidth;
            }
            else
            {
                if (this.digitWidthCache.DigitWidth > 0.0)
                {
                    return this.digitWidthCache.DigitWidth;
                }
                // The non-pixel path consults Evaluator, not Calculator. The two measurers serve
                // separate targets.
                if (this.Evaluator != null)
                {
                    this.digitWidthCache.DigitWidth = this.Evaluator.MeasureText(font.ncu, font.r, font.h, font.i).Width;
                }
                else
                {
                    this.digitWidthCache.DigitWidth = FontMetrics.ComputeFontWidth(font.ncu, font.r, target);
                }
                result = this.digitWidthCache.DigitWidth;
            }
            // Reached only when a value has just been computed. The early returns for cached
            // values skip both log calls.
            Logger.LogDebug("GetDigitWidthOfDefaultStyle GraphicsType: " + target.ToString(), new object[0]);
            Logger.LogDebug("GetDigitWidthOfDefaultStyle DefaultFont: {Font}", new object[]
            {
                this.digitWidthCache
            });
            return result;
        }

        /// <summary>
        /// Reads the name and r of font slot index and passes them to
        /// FontMetrics.GetDefaultColumnWidth. There is no range check, so index must be below
        /// RowCount.
        /// </summary>
        public double GetFontDigitWidth(int index)
        {
            return FontMetrics.GetDefaultColumnWidth(this.Borders[index].ncu, this.Borders[index].r);
        }

        /// <summary>
        /// Frees cell format records that are absent from usedFormats, then frees fonts, fills,
        /// borders and, optionally, number formats that no live record or reference entry points
        /// at. Each table is then trimmed of trailing free slots, and its free-slot hint moves to
        /// the lowest remaining free slot. Later find-or-add calls fill those slots before
        /// appending.
        /// </summary>
        public void PurgeUnusedStyles(HashSet<int> usedFormats, bool purgeNumberFormats, bool force = false, List<int> keptNumberFormats = null)
        {
            DeferredValueType[] numberFormats = this.Patterns;
            bool removedAny = false;
            int lastUsed;
            // Starts at 1, so record 0 is never freed. Records already flagged p are left as they
            // are.
            for (int i = 1; i < this.cellFormatCount; i++)
            {
                if (!this.Styles[i].p && !usedFormats.Contains(i))
                {
                    // The lookup is keyed by record value, so the key has to be removed before the
                    // slot is overwritten. After that it could no longer be found.
                    this.cellFormatLookup.Remove(this.Styles[i]);
                    this.Styles[i] = default(CellFormatRecord);
                    // A default record with p set is the free-slot marker that
                    // FindOrAddCellFormat, the trim below and AdvanceFreeCellFormatSlot all look
                    // for.
                    this.Styles[i].p = true;
                    removedAny = true;
                }
            }
            // Without force, nothing is compacted unless a record was actually freed in this call.
            if (!force && !removedAny)
            {
                return;
            }
            lastUsed = 0;
            // Walks down from the end and stops at the last live record. Example: with 6 records
            // where 4 and 5 are free and 3 is live, lastUsed becomes 3 and the count becomes 4. If
            // every record from 1 up is free, lastUsed stays 0 and the count becomes 1.
            for (int i = this.cellFormatCount - 1; i > 0; i--)
            {
                CellFormatRecord record = this.Styles[i];
                if (!record.p)
                {
                    lastUsed = i;
                    break;
                }
                // FindOrAddCellFormat clears p before it stores a key, so p is cleared here too
                // while removing. That makes the removal key take the same form the key was added
                // in.
                record.p = false;
                this.cellFormatLookup.Remove(record);
                record.p = true;
            }
            this.cellFormatCount = lastUsed + 1;
            this.freeCellFormatSlot = -1;
            // The hint becomes the first free record below the new count, or -1 when the scan
            // finds none.
            for (int i = 0; i < this.cellFormatCount; i++)
            {
                if (this.Styles[i].p)
                {
                    this.freeCellFormatSlot = i;
                    break;
                }
            }
            // Marks every font from 1, every fill from 2 and every border from 1 as free, together
            // with every number format from 0 when purging formats. The loops below then clear the
            // mark on each slot still in use.
            for (int i = 1; i < this.fontCount; i++)
            {
                this.Borders[i].q = true;
            }
            for (int i = 2; i < this.fillCount; i++)
            {
                this.Fonts[i].a = true;
            }
            for (int i = 1; i < this.borderCount; i++)
            {
                this.CellStyles[i].l = true;
            }
            if (purgeNumberFormats)
            {
                for (int i = 0; i < this.numberFormatCount; i++)
                {
                    numberFormats[i].IsPending = true;
                }
            }
            // FirstColumn is the reference-entry count. Every named-style entry keeps its font,
            // fill, border and, when purging, its number format alive, even if no cell uses the
            // style.
            for (int i = 0; i < this.FirstColumn; i++)
            {
                CellRefEntry entry = this.NumberFormats[i];
                this.Borders[entry.nhf].q = false;
                this.Fonts[entry.nhg].a = false;
                this.CellStyles[entry.nhh].l = false;
                if (purgeNumberFormats)
                {
                    numberFormats[entry.o].IsPending = false;
                }
            }
            // Only records still live after the first pass protect their parts. Each index in
            // usedFormats must be inside the Styles array.
            foreach (int index in usedFormats)
            {
                CellFormatRecord record = this.Styles[index];
                if (!record.p)
                {
                    this.Borders[record.nhj].q = false;
                    this.Fonts[record.nhk].a = false;
                    this.CellStyles[record.nhl].l = false;
                    if (purgeNumberFormats)
                    {
                        Span<DeferredValueType> slot;
                        // When SpanHelper.a yields a slot for the record's number format index s,
                        // that format's pending mark is cleared so it survives the trim.
                        if (SpanHelper.a<DeferredValueType>(numberFormats, record.s, out slot))
                        {
                            slot[0].IsPending = false;
                        }
                        else
                        {
                            record.s = 0;
                        }
                    }
                }
            }
            lastUsed = 0;
            // Same trailing trim for fonts as for records, including the temporary reset of q so
            // the removal key matches the form in which fonts were added.
            for (int i = this.fontCount - 1; i > 0; i--)
            {
                FontInfo2 font = this.Borders[i];
                if (!font.q)
                {
                    lastUsed = i;
                    break;
                }
                font.q = false;
                this.fontLookup.Remove(font);
                font.q = true;
            }
            this.fontCount = lastUsed + 1;
            this.freeFontSlot = -1;
            for (int i = 0; i < this.fontCount; i++)
            {
                if (this.Borders[i].q)
                {
                    this.freeFontSlot = i;
                    break;
                }
            }
            // Fills start from lastUsed 1 and stop at index 2, so fillCount never drops below 2.
            // Fills have no dictionary, so nothing is removed from a lookup here.
            lastUsed = 1;
            for (int i = this.fillCount - 1; i > 1; i--)
            {
                if (!this.Fonts[i].a)
                {
                    lastUsed = i;
                    break;
                }
            }
            this.fillCount = lastUsed + 1;
            this.freeFillSlot = -1;
            for (int i = 0; i < this.fillCount; i++)
            {
                if (this.Fonts[i].a)
                {
                    this.freeFillSlot = i;
                    break;
                }
            }
            // Same trailing trim for borders, with l reset around the removal for the same reason
            // as for fonts.
            lastUsed = 0;
            for (int i = this.borderCount - 1; i > 0; i--)
            {
                BorderCollection border = this.CellStyles[i];
                if (!border.l)
                {
                    lastUsed = i;
                    break;
                }
                border.l = false;
                this.borderLookup.Remove(border);
                border.l = true;
            }
            this.borderCount = lastUsed + 1;
            this.freeBorderSlot = -1;
            for (int i = 0; i < this.borderCount; i++)
            {
                if (this.CellStyles[i].l)
                {
                    this.freeBorderSlot = i;
                    break;
                }
            }
            if (purgeNumberFormats)
            {
                // Kept indexes must be above 0 and inside the Patterns array. They are revived
                // before the trim, so they count as live when the trailing cut is taken.
                if (keptNumberFormats != null)
                {
                    foreach (int index in keptNumberFormats)
                    {
                        if (index > 0 && index < this.Patterns.Length)
                        {
                            this.Patterns[index].IsPending = false;
                        }
                    }
                }
                // Starts at -1, so if every number format is pending the count drops to 0.
                lastUsed = -1;
                for (int i = this.numberFormatCount - 1; i >= 0; i--)
                {
                    DeferredValueType numberFormat = numberFormats[i];
                    if (!numberFormat.IsPending)
                    {
                        lastUsed = i;
                        break;
                    }
                    // Removes each trimmed format from the text lookup, so GetNameIndex can no
                    // longer return an index above the new count.
                    if (numberFormat.FormulaText != null && this.numberFormatLookup.ContainsKey(numberFormat.FormulaText))
                    {
                        this.numberFormatLookup.Remove(numberFormat.FormulaText);
                    }
                }
                this.numberFormatCount = lastUsed + 1;
                this.freeNumberFormatSlot = -1;
                for (int i = 0; i < this.numberFormatCount; i++)
                {
                    if (numberFormats[i].IsPending)
                    {
                        this.freeNumberFormatSlot = i;
                        // Returning here is safe because setting the number-format hint is the
                        // last step of the method.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Called right after the slot at the current hint has been filled. It looks only forward,
        /// because slots below the hint are already live, and it ends at -1 when no free font
        /// remains below the count.
        /// </summary>
        private void AdvanceFreeFontSlot()
        {
            if (this.freeFontSlot >= 0)
            {
                for (int i = this.freeFontSlot + 1; i < this.fontCount; i++)
                {
                    if (this.Borders[i].q)
                    {
                        this.freeFontSlot = i;
                        return;
                    }
                }
                this.freeFontSlot = -1;
            }
        }

        /// <summary>
        /// Forward search for the next fill flagged a, run after a free fill slot has just been
        /// reused. It sets -1 when none is left.
        /// </summary>
        private void AdvanceFreeFillSlot()
        {
            if (this.freeFillSlot >= 0)
            {
                for (int i = this.freeFillSlot + 1; i < this.fillCount; i++)
                {
                    if (this.Fonts[i].a)
                    {
                        this.freeFillSlot = i;
                        return;
                    }
                }
                this.freeFillSlot = -1;
            }
        }

        /// <summary>
        /// Forward search for the next border flagged l after a reuse. The hint stays at -1 once
        /// the search runs past borderCount.
        /// </summary>
        private void AdvanceFreeBorderSlot()
        {
            if (this.freeBorderSlot >= 0)
            {
                for (int i = this.freeBorderSlot + 1; i < this.borderCount; i++)
                {
                    if (this.CellStyles[i].l)
                    {
                        this.freeBorderSlot = i;
                        return;
                    }
                }
                this.freeBorderSlot = -1;
            }
        }

        /// <summary>
        /// Forward search for the next pending number format after FindNameIndex or
        /// FindOrAddNumberFormat has filled the hint slot.
        /// </summary>
        private void AdvanceFreeNumberFormatSlot()
        {
            if (this.freeNumberFormatSlot >= 0)
            {
                for (int i = this.freeNumberFormatSlot + 1; i < this.numberFormatCount; i++)
                {
                    if (this.Patterns[i].IsPending)
                    {
                        this.freeNumberFormatSlot = i;
                        return;
                    }
                }
                this.freeNumberFormatSlot = -1;
            }
        }

        /// <summary>
        /// Forward search for the next record flagged p after FindOrAddCellFormat has reused the
        /// hint slot.
        /// </summary>
        private void AdvanceFreeCellFormatSlot()
        {
            if (this.freeCellFormatSlot >= 0)
            {
                for (int i = this.freeCellFormatSlot + 1; i < this.cellFormatCount; i++)
                {
                    if (this.Styles[i].p)
                    {
                        this.freeCellFormatSlot = i;
                        return;
                    }
                }
                this.freeCellFormatSlot = -1;
            }
        }

        /// <summary>
        /// RowMap, ColumnMap and BorderIndexMap memoize the results of ComputeHeight, MapFillIndex
        /// and MapBorderIndex. They are never created here, so they must be assigned before those
        /// methods run.
        /// </summary>
        public Dictionary<int, int> RowMap
        {
            get { return rowMap; }
            set { rowMap = value; }
        }

        public Dictionary<int, int> ColumnMap
        {
            get { return columnMap; }
            set { columnMap = value; }
        }

        public Dictionary<int, int> BorderIndexMap
        {
            get { return borderIndexMap; }
            set { borderIndexMap = value; }
        }

        /// <summary>
        /// Holds the FontInfo2 table. Only the first RowCount slots are live; the rest is growth
        /// capacity.
        /// </summary>
        public FontInfo2[] Borders
        {
            get { return fontItems; }
            set { fontItems = value; }
        }

        /// <summary>
        /// Holds the SortFormat fill table, which has ColumnCount live slots. Slots 0 and 1 are the
        /// seeded fills.
        /// </summary>
        public SortFormat[] Fonts
        {
            get { return fillItems; }
            set { fillItems = value; }
        }

        /// <summary>
        /// Holds the BorderCollection table, which has FirstRow live slots.
        /// </summary>
        public BorderCollection[] CellStyles
        {
            get { return borderItems; }
            set { borderItems = value; }
        }

        /// <summary>
        /// Holds the number formats, which have MinColumn live slots. Record field s and reference
        /// field o index into it.
        /// </summary>
        public DeferredValueType[] Patterns
        {
            get { return numberFormatItems; }
            set { numberFormatItems = value; }
        }

        /// <summary>
        /// Holds the named-style reference entries, which have FirstColumn live slots. Record field
        /// nho and run StartIndex point into it.
        /// </summary>
        public CellRefEntry[] NumberFormats
        {
            get { return cellRefItems; }
            set { cellRefItems = value; }
        }

        /// <summary>
        /// Holds the cell format records, which have LastRow live slots. Free slots are marked by
        /// p.
        /// </summary>
        public CellFormatRecord[] Styles
        {
            get { return cellFormatItems; }
            set { cellFormatItems = value; }
        }

        /// <summary>
        /// Maps each run's Text to its position in RichTexts. AddRichText and HasName keep it in
        /// step with that array.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, int> StyleNameIndex
        {
            get { return styleNameIndex; }
            set { styleNameIndex = value; }
        }

        /// <summary>
        /// Holds one run per named style, with ActiveIndex live slots. Length holds the style id,
        /// and StartIndex holds the reference-entry index.
        /// </summary>
        public RichTextRun2[] RichTexts
        {
            get { return richTextItems; }
            set { richTextItems = value; }
        }

        public CellFormat4[] Formats
        {
            get { return formatItems; }
            set { formatItems = value; }
        }

        /// <summary>
        /// Note the pairing the accessors use: GetRowStyleAt reads ColumnFormats, while
        /// GetColumnStyleAt reads RowFormats.
        /// </summary>
        public CellFormat4[] ColumnFormats
        {
            get { return columnFormatItems; }
            set { columnFormatItems = value; }
        }

        public CellFormat4[] RowFormats
        {
            get { return rowFormatItems; }
            set { rowFormatItems = value; }
        }

        public CellFormat4[] ExtraStyles
        {
            get { return extraStyleItems; }
            set { extraStyleItems = value; }
        }

        public string SheetName
        {
            get { return sheetName; }
            set { sheetName = value; }
        }

        /// <summary>
        /// Exposes CustomColorTable. When it is non-null, ConvertUnits and ComputeWidth read it
        /// instead of the built-in palette.
        /// </summary>
        public int[] Heights
        {
            get { return CustomColorTable; }
            set { CustomColorTable = value; }
        }

        public ThemeColor2[] Shapes
        {
            get { return themeColorItems; }
            set { themeColorItems = value; }
        }

        /// <summary>
        /// Loads on first access. Every style from NamedStyleLoader.a has its format passed through
        /// Compact and Trim, then goes in by FormatCodeText and, in namedStylesById, by FontIndex.
        /// Dictionary.Add throws on a repeated key. FindNamedStyleById repeats this load, and
        /// whichever runs first fills the tables.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, CellFormatState> NamedValues
        {
            get
            {
                if (this.namedStyles == null)
                {
                    this.namedStyles = new Dictionary<string, CellFormatState>();
                    this.namedStyleList = NamedStyleLoader.a(this.WorkbookContext);
                    foreach (CellFormatState style in this.namedStyleList)
                    {
                        style.Format.Compact();
                        style.Format.Trim();
                        this.namedStyles.Add(style.FormatCodeText, style);
                        this.namedStylesById.Add(style.FontIndex, style);
                    }
                }
                return this.namedStyles;
            }
        }

        /// <summary>
        /// A separate lazily loaded list from NamedStyleLoader.b. It is not added to NamedValues or
        /// namedStylesById. GetNamedStyleById and GetRawText search it.
        /// </summary>
        public List<CellFormatState> ValueList
        {
            get
            {
                if (this.builtInStyleList == null)
                {
                    this.builtInStyleList = NamedStyleLoader.b(this.WorkbookContext);
                    foreach (CellFormatState style in this.builtInStyleList)
                    {
                        style.Format.Compact();
                        style.Format.Trim();
                    }
                }
                return this.builtInStyleList;
            }
        }

        /// <summary>
        /// Created on demand through this getter. GetCellControlType reads the field directly, so
        /// it reports None until something has gone through the getter.
        /// </summary>
        public ControlTypeMapper RangeTable
        {
            get
            {
                if (this.rangeTable == null)
                {
                    this.rangeTable = new ControlTypeMapper();
                }
                return this.rangeTable;
            }
            set { rangeTable = value; }
        }

        public INamedStyles NameTable
        {
            get
            {
                if (this.nameTable == null)
                {
                    this.nameTable = new WorkbookContext2(this);
                }
                return this.nameTable;
            }
        }

        System.Collections.Generic.Dictionary<string, int> IWorkbookModel.NameIndexes
        {
            get { return this.StyleNameIndex; }
        }

        /// <summary>
        /// Set once in the constructor. It supplies the culture for built-in number formats and the
        /// argument to every named-style loader call.
        /// </summary>
        protected ICultureProvider WorkbookContext { get; private set; }

        ICultureProvider IWorkbookModel.Parent
        {
            get { return this.WorkbookContext; }
        }

        /// <summary>
        /// Wraps richTextCount. Setting it changes how many runs count as live without touching the
        /// array.
        /// </summary>
        public int ActiveIndex
        {
            get { return richTextCount; }
            set { richTextCount = value; }
        }

        /// <summary>
        /// RowCount, ColumnCount, FirstRow, LastRow, FirstColumn, MaxRow, MaxColumn, MinRow,
        /// ExtraStyleCount and MinColumn expose the live counts of fonts, fills, borders, records,
        /// reference entries, Formats, ColumnFormats, RowFormats, ExtraStyles and number formats,
        /// in that order.
        /// </summary>
        public int RowCount
        {
            get { return fontCount; }
        }

        public int ColumnCount
        {
            get { return fillCount; }
        }

        public int FirstRow
        {
            get { return borderCount; }
        }

        public int LastRow
        {
            get { return cellFormatCount; }
        }

        public int FirstColumn
        {
            get { return cellRefCount; }
        }

        public int MaxRow
        {
            get { return formatCount; }
        }

        public int MaxColumn
        {
            get { return columnFormatCount; }
        }

        public int MinRow
        {
            get { return rowFormatCount; }
        }

        public int ExtraStyleCount
        {
            get { return extraStyleCount; }
        }

        public int MinColumn
        {
            get { return numberFormatCount; }
        }

        /// <summary>
        /// Used only by MeasureTextHeight for non-pixel digit widths.
        /// </summary>
        public TextMeasurerBase Evaluator
        {
            get
            {
                return this.evaluator;
            }
            set
            {
                this.evaluator = value;
            }
        }

        /// <summary>
        /// Used only by MeasureTextHeight for pixel digit widths, where it takes priority over the
        /// graphics argument.
        /// </summary>
        public TextMeasurerBase Calculator
        {
            get
            {
                return this.calculator;
            }
            set
            {
                this.calculator = value;
            }
        }

        public RenderTarget PageSetup
        {
            get
            {
                return this.pageSetup;
            }
            set
            {
                this.pageSetup = value;
            }
        }

        /// <summary>
        /// Entries whose IncludeCellControl is set count as hidden here, as in GetNamedValue and
        /// FindNamedStyleById. includeHidden counts them too.
        /// </summary>
        public int CountVisible(bool includeHidden = false)
        {
            if (includeHidden)
            {
                return this.NamedValues.Count;
            }
            int count = 0;
            foreach (KeyValuePair<string, CellFormatState> pair in this.NamedValues)
            {
                if (!pair.Value.IncludeCellControl)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns the reference-entry index for a named style, creating the entry and its run on
        /// first use. The name "Hyperlink" first makes ClearAll add that built-in style if needed,
        /// then is swapped for the loaded style's own text from GetRawText. A lookup through
        /// StyleNameIndex finds existing entries; otherwise a visible style of that name is turned
        /// into a new entry and run.
        /// </summary>
        public bool GetOrAddNamedStyleRef(string name, out CellRefEntry entry, out int index)
        {
            index = -1;
            if (name == "Hyperlink")
            {
                this.ClearAll();
                name = this.GetRawText();
            }
            // StyleNameIndex is null until the first AddRichText, hence the null check.
            if (this.StyleNameIndex != null && this.StyleNameIndex.TryGetValue(name, out var runIndex))
            {
                index = this.RichTexts[runIndex].StartIndex;
            }
            if (index >= 0)
            {
                entry = this.NumberFormats[index];
                return true;
            }
            // GetNamedValue skips hidden styles, so a hidden name yields false and no entry is
            // created.
            CellFormatState style = this.GetNamedValue(name, false);
            if (style == null)
            {
                entry = default;
                return false;
            }
            // The new entry is appended last, so its index is cellRefCount - 1. Storing that as
            // the run's StartIndex lets the next call find it through StyleNameIndex.
            entry = this.CreateCellRef(style, true);
            this.AddNumberFormat(entry);
            RichTextRun2 run = this.CreateNamedStyleRef(style);
            run.StartIndex = this.cellRefCount - 1;
            this.AddRichText(run);
            index = run.StartIndex;
            return true;
        }

        /// <summary>
        /// Like GetOrAddNamedStyleRef but keyed by style id. Runs store the id in Length, so
        /// existing ones are found by a linear scan. A missing one is built from a visible named
        /// style with that FontIndex. Unlike the name overload, index is not passed out.
        /// </summary>
        public bool GetOrAddStyleRef(int styleId, out CellRefEntry entry)
        {
            int index = -1;
            if (this.RichTexts != null)
            {
                foreach (RichTextRun2 existing in this.RichTexts)
                {
                    if (existing.Length == styleId)
                    {
                        index = existing.StartIndex;
                        break;
                    }
                }
            }
            if (index >= 0)
            {
                entry = this.NumberFormats[index];
                return true;
            }
            CellFormatState style = this.FindNamedStyleById(styleId, false);
            if (style == null)
            {
                entry = default(CellRefEntry);
                return false;
            }
            entry = this.CreateCellRef(style, true);
            this.AddNumberFormat(entry);
            RichTextRun2 run = this.CreateNamedStyleRef(style);
            run.StartIndex = this.cellRefCount - 1;
            this.AddRichText(run);
            return true;
        }

        /// <summary>
        /// Linear search with d() over live reference entries. added reports whether the entry had
        /// to be appended; if so, its index is the last live slot.
        /// </summary>
        public int FindOrAddCellRef(CellRefEntry entry, out bool added)
        {
            int index = -1;
            added = true;
            for (int i = 0; i < this.cellRefCount; i++)
            {
                CellRefEntry existing = this.NumberFormats[i];
                if (existing.d(entry))
                {
                    index = i;
                    added = false;
                    break;
                }
            }
            if (added)
            {
                this.AddNumberFormat(entry);
                index = this.cellRefCount - 1;
            }
            return index;
        }

        /// <summary>
        /// Returns the result of Clone() for a visible entry, or for any entry when includeHidden
        /// is set. Returns null for a missing name, a null value or a hidden entry.
        /// </summary>
        public CellFormatState GetNamedValue(string name, bool includeHidden = false)
        {
            if (this.NamedValues.TryGetValue(name, out var style)) 
            { 
                if (style != null)
                {
                    if (includeHidden || !style.IncludeCellControl)
                    {
                        return style.Clone();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// If named styles are not loaded yet, loads them here and checks each style during the
        /// load. That loop has no break, so the last match in load order wins. Once loaded, the
        /// first match in dictionary order wins.
        /// </summary>
        public CellFormatState FindNamedStyleById(int styleId, bool includeHidden = false)
        {
            CellFormatState result = null;
            if (this.namedStyles == null)
            {
                this.namedStyles = new Dictionary<string, CellFormatState>();
                this.namedStyleList = NamedStyleLoader.a(this.WorkbookContext);
                foreach (CellFormatState style in this.namedStyleList)
                {
                    style.Format.Compact();
                    style.Format.Trim();
                    this.namedStyles.Add(style.FormatCodeText, style);
                    this.namedStylesById.Add(style.FontIndex, style);
                    if (style.FontIndex == styleId && (includeHidden || !style.IncludeCellControl))
                    {
                        result = style.Clone();
                    }
                }
            }
            else
            {
                foreach (CellFormatState style in this.NamedValues.Values)
                {
                    if (style.FontIndex == styleId && (includeHidden || !style.IncludeCellControl))
                    {
                        result = style.Clone();
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Searches the built-in list from ValueList, not NamedValues, and ignores
        /// IncludeCellControl. It returns a Clone of the first style whose FontIndex matches.
        /// </summary>
        public CellFormatState GetNamedStyleById(int styleId)
        {
            foreach (CellFormatState style in this.ValueList)
            {
                if (style.FontIndex == styleId)
                {
                    return style.Clone();
                }
            }
            return null;
        }

        /// <summary>
        /// Treats index as a position in dictionary enumeration order. Without includeHidden, only
        /// visible entries count. Example: entries A visible, B hidden and C visible with index 1
        /// give C. With includeHidden the stored instance is returned, not a clone.
        /// </summary>
        public CellFormatState GetNamedValue(int index, bool includeHidden = false)
        {
            if (index < 0 || index >= this.NamedValues.Count)
            {
                return null;
            }
            List<CellFormatState> styles = new List<CellFormatState>(this.NamedValues.Values);
            if (includeHidden)
            {
                return styles[index];
            }
            int visibleIndex = -1;
            foreach (CellFormatState style in styles)
            {
                if (!style.IncludeCellControl)
                {
                    visibleIndex++;
                    if (visibleIndex == index)
                    {
                        return style.Clone();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a named style and returns whether it did so. Without replace it refuses a name
        /// already present, or a non-negative FontIndex already used by another entry. It then adds
        /// the style with a new reference entry and run. With replace it swaps the dictionary entry
        /// only and leaves existing references and runs as they were.
        /// </summary>
        public bool ContainsValue(CellFormatState style, bool replace = false)
        {
            if (!replace)
            {
                if (this.NamedValues.ContainsKey(style.FormatCodeText))
                {
                    return false;
                }
                if (style.FontIndex >= 0)
                {
                    foreach (KeyValuePair<string, CellFormatState> pair in this.NamedValues)
                    {
                        if (pair.Value.FontIndex == style.FontIndex)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                this.NamedValues.Remove(style.FormatCodeText);
            }
            this.NormalizeFormatBorders(style.Format);
            this.NamedValues.Add(style.FormatCodeText, style);
            if (!replace)
            {
                this.AddNumberFormat(this.CreateCellRef(style, true));
                RichTextRun2 run = this.CreateNamedStyleRef(style);
                run.StartIndex = this.cellRefCount - 1;
                this.AddRichText(run);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds every reference entry and run from the given styles. Other NamedValues entries
        /// stay. Nulling both arrays makes the next AddNumberFormat and AddRichText restart at
        /// index 0 and recreate StyleNameIndex, so the first style gets entry 0.
        /// </summary>
        public void AddValues(IEnumerable<CellFormatState> styles)
        {
            if (styles == null || !styles.Any<CellFormatState>())
            {
                return;
            }

            this.NumberFormats = null;
            this.RichTexts = null;
            foreach (CellFormatState style in styles)
            {
                this.NamedValues.Remove(style.FormatCodeText);
                this.NormalizeFormatBorders(style.Format);
                this.NamedValues.Add(style.FormatCodeText, style);
                this.AddNumberFormat(this.CreateCellRef(style, true));
                RichTextRun2 run = this.CreateNamedStyleRef(style);
                run.StartIndex = this.cellRefCount - 1;
                this.AddRichText(run);
            }
        }

        /// <summary>
        /// Maps FormatCodeText to Text, FontIndex to Length, IncludeQuotePrefix to IsBold and
        /// IncludeCellControl to IsItalic. StartIndex is left for the caller. A negative Length
        /// marks a run that HasName removes outright and that ResetCache leaves alone.
        /// </summary>
        public RichTextRun2 CreateNamedStyleRef(CellFormatState style)
        {
            return new RichTextRun2
            {
                Text = style.FormatCodeText,
                Length = style.FontIndex,
                IsBold = style.IncludeQuotePrefix,
                IsItalic = style.IncludeCellControl
            };
        }

        /// <summary>
        /// A negative index, or no control table yet, gives None without creating the table.
        /// </summary>
        public CellControlType GetCellControlType(int index)
        {
            if (index < 0)
            {
                return CellControlType.None;
            }
            if (this.rangeTable == null)
            {
                return CellControlType.None;
            }
            return this.rangeTable.GetControlType(index);
        }

        /// <summary>
        /// Builds a reference entry for a named style by finding or adding each of its parts in
        /// this sheet's tables. The include flags are copied across. A style with FontIndex 0 and
        /// replaceDefaultFont set does not add its font; it overwrites font slot 0, so the default
        /// style's font becomes font 0 for every record that uses index 0.
        /// </summary>
        public CellRefEntry CreateCellRef(CellFormatState style, bool replaceDefaultFont = true)
        {
            CellRefEntry result = default;
            if (style.FontIndex == 0 && replaceDefaultFont)
            {
                if (style.Format.Font == null)
                {
                    style.Format.Font = new FontInfo2();
                }
                // When ComparisonHelper.b holds for r and 1.0, r is set to 1.0, the same step
                // FindOrAddFont and AddBorder take.
                if (ComparisonHelper.b(style.Format.Font.r, 1.0))
                {
                    style.Format.Font.r = 1.0;
                }
                FontInfo2 defaultFont = this.Borders[0];
                FontInfo2 matchingKey = null;
                // Finds the lookup key matching the current font 0 with a() and removes it. The
                // lookup is keyed by value, so the old key would otherwise keep pointing at slot 0
                // after the replacement.
                foreach (KeyValuePair<FontInfo2, int> pair in this.fontLookup)
                {
                    if (pair.Key.a(defaultFont, false))
                    {
                        matchingKey = pair.Key;
                        break;
                    }
                }
                if (matchingKey != null)
                {
                    this.fontLookup.Remove(matchingKey);
                }
                this.Borders[0] = style.Format.Font;
                // Either branch leaves the new font mapped to 0. If an equal font already had
                // another slot, that mapping is overwritten.
                if (this.fontLookup.TryGetValue(this.Borders[0], out var existingIndex))
                {
                    this.fontLookup[this.Borders[0]] = 0;
                }else
                    this.fontLookup.Add(this.Borders[0], 0);
                result.nhf = 0;
            }
            else
            {
                result.nhf = this.FindOrAddFont(style.Format.Font);
            }
            // Border, fill and number format are each found or appended here. Calling this
            // therefore grows those tables even when the entry itself is thrown away.
            result.nhh = this.FindOrAddBorderIndex(style.Format.Border);
            result.nhg = this.FindOrAddFill(style.Format.Fill);
            result.o = this.FindNameIndex(style.Format.FormatCode);
            result.f = style.Format.Protection;
            if (style.Format.Alignment != null)
            {
                result.e = style.Format.Alignment.b();
            }
            result.h = style.IncludeFont;
            result.i = style.IncludeFill;
            result.l = style.IncludeProtection;
            result.j = style.IncludeBorder;
            result.k = style.IncludeAlignment;
            result.g = style.IncludeFormatCode;
            return result;
        }

        /// <summary>
        /// Same as CreateCellRef without a font step: nhf stays at its default and the font table
        /// is not touched.
        /// </summary>
        public CellRefEntry CreateCellRefForStyle(CellFormatState style)
        {
            return new CellRefEntry
            {
                nhh = this.FindOrAddBorderIndex(style.Format.Border),
                nhg = this.FindOrAddFill(style.Format.Fill),
                o = this.FindNameIndex(style.Format.FormatCode),
                f = style.Format.Protection,
                e = (style.Format.Alignment != null) ? style.Format.Alignment.b() : null,
                h = style.IncludeFont,
                i = style.IncludeFill,
                l = style.IncludeProtection,
                j = style.IncludeBorder,
                k = style.IncludeAlignment,
                g = style.IncludeFormatCode
            };
        }

        /// <summary>
        /// Hides or removes a named style and returns true only if a visible entry of that name
        /// existed. "normal" is refused in any letter case. A custom run, one with negative Length,
        /// is deleted; a built-in run is only flagged IsItalic. The reference entry is deleted when
        /// no run still points at it. Records that used it are then pointed at entry 0.
        /// </summary>
        public bool HasName(string name)
        {
            if (string.Equals(name, "normal", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            bool keepEntry = false;
            if (this.NamedValues.TryGetValue(name, out var style) && !style.IncludeCellControl)
            {
                style.IncludeCellControl = true;
                int refIndex = -1;
                if (this.StyleNameIndex.TryGetValue(name, out var runIndex))
                {
                    refIndex = this.RichTexts[runIndex].StartIndex;
                    if (this.RichTexts[runIndex].Length < 0)
                    {
                        this.StyleNameIndex.Remove(name);
                        // Shifts later runs down one place and re-indexes them. Example: runs A, B
                        // and C with B removed become A and C, with StyleNameIndex C = 1 and
                        // richTextCount 2.
                        for (int i = runIndex; i < this.richTextCount - 1; i++)
                        {
                            this.RichTexts[i] = this.RichTexts[i + 1];
                            this.StyleNameIndex[this.RichTexts[i].Text] = i;
                        }
                        this.richTextCount--;
                    }
                    else
                    {
                        this.RichTexts[runIndex].IsItalic = true;
                        keepEntry = true;
                    }
                }
                if (refIndex >= 0)
                {
                    bool stillUsed = false;
                    // ActiveIndex is richTextCount, so only live runs are checked for a remaining
                    // reference.
                    for (int i = 0; i < this.ActiveIndex; i++)
                    {
                        if (this.RichTexts[i].StartIndex == refIndex)
                        {
                            stillUsed = true;
                            break;
                        }
                    }
                    // Read before the shift, so RemapCellFormats still compares records against
                    // the entry being dropped.
                    CellRefEntry removedRef = this.NumberFormats[refIndex];
                    if (!stillUsed)
                    {
                        for (int i = refIndex; i < this.FirstColumn - 1; i++)
                        {
                            this.NumberFormats[i] = this.NumberFormats[i + 1];
                        }
                        this.cellRefCount--;
                    }
                    // Moves records that referenced refIndex to entry 0. Parts that a record
                    // inherited from the removed entry are swapped for entry 0's parts.
                    this.RemapCellFormats(refIndex, 0, removedRef, this.NumberFormats[0]);
                }
                if (style.FontIndex < 0)
                {
                    this.NamedValues.Remove(name);
                }
                else if (!keepEntry)
                {
                    // A built-in style whose run was not kept gets a fresh reference entry and
                    // run, so it can still be resolved by id.
                    this.AddNumberFormat(this.CreateCellRef(style, true));
                    RichTextRun2 run = this.CreateNamedStyleRef(style);
                    run.StartIndex = this.cellRefCount - 1;
                    this.AddRichText(run);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the reference-entry index for the name, which may create one; -1 for a null or
        /// unknown name.
        /// </summary>
        public int IndexOfName(string name)
        {
            if (name != null && this.GetOrAddNamedStyleRef(name, out var entry, out var index))
            {
                return index;
            }
            return -1;
        }

        /// <summary>
        /// Normalizes the format's borders and stores it into the existing named style, then
        /// updates its reference entry and the records that use it.
        /// </summary>
        public void SetNamedValue(string name, CellFormat4 format)
        {
            this.NormalizeFormatBorders(format);
            if (this.NamedValues.TryGetValue(name, out var style) && style != null)
            {
                style.Format = format;
            }
            this.UpdateNamedStyleReference(name, style);
        }

        /// <summary>
        /// Throws when the style's own name differs from name and already belongs to another entry.
        /// Otherwise the style is stored under name, not under its FormatCodeText, and references
        /// are updated.
        /// </summary>
        public void SetNamedValue(string name, CellFormatState style)
        {
            if (style.FormatCodeText != name && this.NamedValues.TryGetValue(style.FormatCodeText, out var existing))
            {
                throw new ArgumentException(string.Format(Resources.LocalizedMessages.ExceptionInvalidArgumentDuplicate, "name style", style.FormatCodeText));
            }
            this.NormalizeFormatBorders(style.Format);
            this.NamedValues.Remove(name);
            this.NamedValues.Add(name, style);
            this.UpdateNamedStyleReference(name, style);
        }

        /// <summary>
        /// When a run exists, it is rebuilt from the style but keeps its StartIndex. The reference
        /// entry is recomputed in the same slot, and dependent records are remapped from the old
        /// entry's values to the new ones. Without a run, an entry and run are added only for
        /// styles with non-negative FontIndex.
        /// </summary>
        private void UpdateNamedStyleReference(string name, CellFormatState style)
        {
            int refIndex = -1;
            if (this.StyleNameIndex.TryGetValue(name, out var runIndex))
            {
                refIndex = this.RichTexts[runIndex].StartIndex;
                this.RichTexts[runIndex] = this.CreateNamedStyleRef(style);
                this.RichTexts[runIndex].StartIndex = refIndex;
            }
            if (refIndex < 0)
            {
                if (style.FontIndex >= 0)
                {
                    this.AddNumberFormat(this.CreateCellRef(style, true));
                    RichTextRun2 run = this.CreateNamedStyleRef(style);
                    run.StartIndex = this.cellRefCount - 1;
                    this.AddRichText(run);
                }
                return;
            }
            CellRefEntry oldRef = this.NumberFormats[refIndex];
            CellRefEntry newRef = this.CreateCellRef(style, true);
            this.NumberFormats[refIndex] = newRef;
            this.RemapCellFormats(refIndex, refIndex, oldRef, newRef);
        }

        /// <summary>
        /// Moves every record that points at oldRefIndex to newRefIndex. For each part the new
        /// entry includes, the record takes the new value only if it has not set that part itself,
        /// using the flag ApplyStyle raises on a change, and still holds the old entry's value.
        /// Example: font nhj 3 equal to old nhf 3, nhq false and new nhf 5 give nhj 5.
        /// </summary>
        private void RemapCellFormats(int oldRefIndex, int newRefIndex, CellRefEntry oldRef, CellRefEntry newRef)
        {
            for (int i = 0; i < this.cellFormatCount; i++)
            {
                CellFormatRecord record = this.Styles[i];
                if (record.nho == oldRefIndex)
                {
                    record.nho = newRefIndex;
                    // Two null alignments count as equal. Otherwise equality is decided by a() on
                    // the record's alignment.
                    bool sameAlignment = record.nhm == null ? oldRef.e == null : record.nhm.a(oldRef.e, false);
                    if (newRef.k && !record.l && sameAlignment)
                    {
                        if (newRef.e != null)
                        {
                            record.nhm = newRef.e.b();
                        }
                        else
                        {
                            record.nhm = null;
                        }
                    }
                    if (newRef.j && !record.k && record.nhl == oldRef.nhh)
                    {
                        record.nhl = newRef.nhh;
                    }
                    if (newRef.i && !record.nhr && record.nhk == oldRef.nhg)
                    {
                        record.nhk = newRef.nhg;
                    }
                    if (newRef.h && !record.nhq && record.nhj == oldRef.nhf)
                    {
                        record.nhj = newRef.nhf;
                    }
                    if (newRef.g && !record.nhp && record.s == oldRef.o)
                    {
                        record.s = newRef.o;
                    }
                    if (newRef.l && !record.m && record.nhn.CompareProtection(oldRef.f, false))
                    {
                        record.nhn = newRef.f;
                    }
                    // The old value is removed before the write because the lookup is keyed by
                    // record value. If an equal record is already registered, the earlier index
                    // stays in the lookup.
                    this.cellFormatLookup.Remove(this.Styles[i]);
                    this.Styles[i] = record;
                    if (!this.cellFormatLookup.ContainsKey(record))
                    {
                        this.cellFormatLookup.Add(record, i);
                    }
                }
            }
        }

        /// <summary>
        /// No range check; index must be below LastRow. The CellFormat4 comes from the record's c
        /// method.
        /// </summary>
        public CellFormat4 GetFormatAt(int index)
        {
            return this.Styles[index].c(this);
        }

        public CellFormatState GetValueAt(int index)
        {
            return this.NumberFormats[index].a(this);
        }

        /// <summary>
        /// The bounds test uses the array length, so indexes inside spare capacity return the array
        /// default, null, just like slots emptied by RemoveRowStyle.
        /// </summary>
        public CellFormat4 GetStyleAt(int index)
        {
            if (index < 0 || this.Formats == null || index >= this.Formats.Length)
            {
                return null;
            }
            return this.Formats[index];
        }

        public CellFormat4 GetRowStyleAt(int index)
        {
            if (index < 0 || this.ColumnFormats == null || index >= this.ColumnFormats.Length)
            {
                return null;
            }
            return this.ColumnFormats[index];
        }

        public CellFormat4 GetColumnStyleAt(int index)
        {
            if (index < 0 || this.RowFormats == null || index >= this.RowFormats.Length)
            {
                return null;
            }
            return this.RowFormats[index];
        }

        public CellFormat4 GetExtraStyle(int index)
        {
            if (index < 0 || this.ExtraStyles == null || index >= this.ExtraStyles.Length)
            {
                return null;
            }
            return this.ExtraStyles[index];
        }

        /// <summary>
        /// Builds a record from the one at formatIndex, applies each part named in
        /// format.appliedFlags, and returns the index from FindOrAddCellFormat. That may be an
        /// existing equal record. overwrite false keeps the base values where the merge helpers do.
        /// forceChange raises a part's flag even when the resulting index equals the current one.
        /// </summary>
        public int ApplyStyle(int formatIndex, CellFormat4 format, bool overwrite = true, bool forceChange = false)
        {
            CellFormatRecord record = this.Styles[formatIndex];
            // A positive Indent is written into nho, the same field ApplyCellRef and
            // RemapCellFormats use for the reference-entry index.
            if (format.Indent > 0)
            {
                record.nho = format.Indent;
            }
            if ((format.appliedFlags & StyleParts.Font) == StyleParts.Font)
            {
                // The base font index comes from the record's d method, and MergeFont combines it
                // with the requested font into a font slot.
                int baseFont = this.Styles[formatIndex].d(this);
                int fontIndex = this.MergeFont(baseFont, format.Font, overwrite);
                if (forceChange || record.nhj != fontIndex)
                {
                    record.nhj = fontIndex;
                    record.nhq = true;
                }
            }
            if ((format.appliedFlags & StyleParts.Border) == StyleParts.Border)
            {
                int baseBorder = this.Styles[formatIndex].f(this);
                int borderIndex = this.MergeBorder(baseBorder, format.Border, overwrite, true);
                if (forceChange || record.nhl != borderIndex)
                {
                    record.nhl = borderIndex;
                    record.k = true;
                }
            }
            if ((format.appliedFlags & StyleParts.Fill) == StyleParts.Fill)
            {
                int baseFill = this.Styles[formatIndex].e(this);
                int fillIndex = this.MergeFill(baseFill, format.Fill, overwrite);
                if (forceChange || record.nhk != fillIndex)
                {
                    record.nhk = fillIndex;
                    record.nhr = true;
                }
            }
            if ((format.appliedFlags & StyleParts.Alignment) == StyleParts.Alignment)
            {
                // Starts from the base alignment's b() result. A null requested alignment clears
                // it. With no base, the requested one is taken and l raised. Otherwise the two are
                // combined through aqg, with aqj first when not overwriting.
                AlignmentInfo baseAlignment = this.Styles[formatIndex].nhm;
                record.nhm = ((baseAlignment == null) ? null : baseAlignment.b());
                AlignmentInfo requested = null;
                if (format.Alignment != null)
                {
                    requested = format.Alignment.b();
                }
                if (format.Alignment == null)
                {
                    record.nhm = null;
                }
                else if (record.nhm == null)
                {
                    record.nhm = format.Alignment.b();
                    record.l = true;
                }
                else
                {
                    if (!overwrite)
                    {
                        record.nhm.aqj();
                    }
                    record.nhm.aqg(format.Alignment, overwrite);
                }
                // l is raised whenever the requested and resulting alignments differ or only one
                // of them exists. When both are null it is left alone.
                if (requested != null || record.nhm != null)
                {
                    if (requested == null || record.nhm == null || !requested.Equals(record.nhm))
                    {
                        record.l = true;
                    }
                }
            }
            if ((format.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode)
            {
                // Without overwrite, a format code applies only to records still at index 0, the
                // unset or General slot.
                if (overwrite || record.s == 0)
                {
                    int numberFormatIndex = this.FindNameIndex(format.FormatCode);
                    if (forceChange || record.s != numberFormatIndex)
                    {
                        record.s = numberFormatIndex;
                        record.nhp = true;
                    }
                }
            }
            if ((format.appliedFlags & StyleParts.Protection) == StyleParts.Protection)
            {
                // The previous protection is kept so that m is raised only when the combined value
                // really differs, unless forceChange.
                CellProtection previous = record.nhn;
                if (!overwrite)
                {
                    record.nhn.Compact();
                }
                record.nhn.Add(format.Protection, overwrite);
                if (forceChange || (!record.m && !previous.Equals(record.nhn)))
                {
                    record.m = true;
                }
            }
            if ((format.appliedFlags & StyleParts.QuotePrefix) == StyleParts.QuotePrefix)
            {
                if (overwrite || !record.n)
                {
                    record.n = format.QuotePrefix;
                }
            }
            if ((format.appliedFlags & StyleParts.CellControl) == StyleParts.CellControl)
            {
                // Checkbox gets a new control index from RangeTable. Any other control type gives
                // -1.
                record.u = this.FindOrAddCellControl(format.CellControl);
            }
            return this.FindOrAddCellFormat(record);
        }

        /// <summary>
        /// Border-only form of ApplyStyle. It always combines with the record's current border via
        /// f(this) and MergeBorder.
        /// </summary>
        public int ApplyBorder(int formatIndex, BorderCollection border, bool overwrite, bool forceChange)
        {
            CellFormatRecord record = this.Styles[formatIndex].b();
            int baseBorder = this.Styles[formatIndex].f(this);
            int borderIndex = this.MergeBorder(baseBorder, border, overwrite, true);
            if (forceChange || record.nhl != borderIndex)
            {
                record.nhl = borderIndex;
                record.k = true;
            }
            return this.FindOrAddCellFormat(record);
        }

        /// <summary>
        /// Clears p so a free marker is never part of a stored key. While there are at most 10
        /// records it does a linear scan that skips free records; above that it uses the
        /// dictionary. Example: at count 10 the scan runs, at 11 the lookup does. A miss fills the
        /// lowest free slot, or failing that, appends.
        /// </summary>
        public int FindOrAddCellFormat(CellFormatRecord record)
        {
            record.p = false;
            if (this.cellFormatCount <= 10)
            {
                for (int i = 0; i < this.cellFormatCount; i++)
                {
                    CellFormatRecord existing = this.Styles[i];
                    if (!existing.p && existing.Equals(record))
                    {
                        return i;
                    }
                }
            }
            else if (this.cellFormatLookup.TryGetValue(record, out var found))
            {
                return found;
            }
            int freeSlot = this.freeCellFormatSlot;
            if (freeSlot >= 0)
            {
                // The free slot still holds the default record. Its old key is removed before the
                // new record takes the slot.
                this.cellFormatLookup.Remove(this.Styles[freeSlot]);
                this.Styles[freeSlot] = record;
                this.cellFormatLookup.Add(record, freeSlot);
                this.AdvanceFreeCellFormatSlot();
                return freeSlot;
            }
            this.AddNamedStyle(record);
            return this.cellFormatCount - 1;
        }

        /// <summary>
        /// The lookup is keyed by value. Code that edits Styles[index] in place should call this
        /// before the edit and RegisterCellFormatLookup after it.
        /// </summary>
        internal void ReleaseCellFormatLookup(int index)
        {
            this.cellFormatLookup.Remove(this.Styles[index]);
        }

        /// <summary>
        /// Adds the key only when no equal record is registered, so the lower index stays the one
        /// returned for duplicates.
        /// </summary>
        internal void RegisterCellFormatLookup(int index)
        {
            if (!this.cellFormatLookup.ContainsKey(this.Styles[index]))
            {
                this.cellFormatLookup.Add(this.Styles[index], index);
            }
        }

        /// <summary>
        /// Points the record at reference entry refIndex and copies each part whose include flag is
        /// set. It then returns the first equal record by a full linear scan with no threshold,
        /// setting that record's nho, or appends without reusing free slots.
        /// </summary>
        public int ApplyCellRef(int formatIndex, CellRefEntry entry, int refIndex)
        {
            CellFormatRecord record = this.Styles[formatIndex];
            record.nho = refIndex;
            if (entry.h)
            {
                record.nhj = entry.nhf;
            }
            if (entry.i)
            {
                record.nhk = entry.nhg;
            }
            if (entry.j)
            {
                record.nhl = entry.nhh;
            }
            if (entry.g)
            {
                record.s = entry.o;
            }
            if (entry.k)
            {
                if (entry.e != null)
                {
                    record.nhm = entry.e.b();
                }
                else
                {
                    record.nhm = null;
                }
            }
            if (entry.l)
            {
                record.nhn = entry.f;
            }
            for (int i = 0; i < this.cellFormatCount; i++)
            {
                if (this.Styles[i].Equals(record))
                {
                    this.Styles[i].nho = record.nho;
                    return i;
                }
            }
            this.AddNamedStyle(record);
            return this.cellFormatCount - 1;
        }

        /// <summary>
        /// Lighter form of ApplyCellRef that copies only alignment and font from the entry before
        /// the same linear find-or-append.
        /// </summary>
        public int ApplyCellRefLight(int formatIndex, CellRefEntry entry, int refIndex)
        {
            CellFormatRecord record = this.Styles[formatIndex];
            record.nho = refIndex;
            if (entry.k)
            {
                if (entry.e != null)
                {
                    record.nhm = entry.e.b();
                }
                else
                {
                    record.nhm = null;
                }
            }
            if (entry.h)
            {
                record.nhj = entry.nhf;
            }
            for (int i = 0; i < this.cellFormatCount; i++)
            {
                if (this.Styles[i].Equals(record))
                {
                    this.Styles[i].nho = record.nho;
                    return i;
                }
            }
            this.AddNamedStyle(record);
            return this.cellFormatCount - 1;
        }

        /// <summary>
        /// Merges format into Formats[index] through Add, then normalizes its borders, widens its
        /// bold and italic flags and sets a pattern foreground. Normalizing after the merge means
        /// the merged edges are the ones fixed.
        /// </summary>
        public void UpdateRowStyle(int index, CellFormat4 format)
        {
            CellFormat4 target = this.Formats[index];
            target.Add(format, true);
            this.NormalizeFormatBorders(target);
            this.ExpandFontFlags(target);
            this.EnsurePatternForeground(target);
        }

        /// <summary>
        /// These three variants pick Formats, ColumnFormats or RowFormats and pass the slot to
        /// ClearBorderEdges. Each index must hold a non-null format.
        /// </summary>
        public void ClearRowBorders(BorderSides sides, int index)
        {
            CellFormat4 format = this.Formats[index];
            this.ClearBorderEdges(sides, format);
        }

        public void ClearColumnBorders(BorderSides sides, int index)
        {
            CellFormat4 format = this.ColumnFormats[index];
            this.ClearBorderEdges(sides, format);
        }

        public void ClearSheetBorders(BorderSides sides, int index)
        {
            CellFormat4 format = this.RowFormats[index];
            this.ClearBorderEdges(sides, format);
        }

        /// <summary>
        /// All drops the whole border and clears the Border part flag. Other sides clear their bit
        /// in nay and call f() on the matching edge. The diagonal edge is reset once both diagonal
        /// directions are off. That check runs for any sides value, so a call for Top also resets a
        /// diagonal whose directions were already off.
        /// </summary>
        public void ClearBorderEdges(BorderSides sides, CellFormat4 format)
        {
            BorderCollection border = format.Border;
            if (border != null)
            {
                if (sides == BorderSides.All)
                {
                    format.appliedFlags &= ~StyleParts.Border;
                    format.Border = null;
                    return;
                }
                if ((sides & BorderSides.Top) == BorderSides.Top)
                {
                    border.nay &= ~BorderSides.Top;
                    border.nbb.f();
                }
                if ((sides & BorderSides.Bottom) == BorderSides.Bottom)
                {
                    border.nay &= ~BorderSides.Bottom;
                    border.nbc.f();
                }
                if ((sides & BorderSides.Left) == BorderSides.Left)
                {
                    border.nay &= ~BorderSides.Left;
                    border.naz.f();
                }
                if ((sides & BorderSides.Right) == BorderSides.Right)
                {
                    border.nay &= ~BorderSides.Right;
                    border.nba.f();
                }
                if ((sides & BorderSides.Horizontal) == BorderSides.Horizontal)
                {
                    border.nay &= ~BorderSides.Horizontal;
                    border.f.f();
                }
                if ((sides & BorderSides.Vertical) == BorderSides.Vertical)
                {
                    border.nay &= ~BorderSides.Vertical;
                    border.g.f();
                }
                if ((sides & BorderSides.DiagonalUp) == BorderSides.DiagonalUp)
                {
                    border.nay &= ~BorderSides.DiagonalUp;
                    border.j = false;
                }
                if ((sides & BorderSides.DiagonalDown) == BorderSides.DiagonalDown)
                {
                    border.nay &= ~BorderSides.DiagonalDown;
                    border.i = false;
                }
                if (!border.j && !border.i)
                {
                    border.nay &= ~BorderSides.Diagonal;
                    border.h.f();
                }
                if ((sides & BorderSides.Outline) == BorderSides.Outline)
                {
                    border.nay &= ~BorderSides.Outline;
                    border.k = false;
                }
            }
        }

        public void UpdateColumnStyle(int index, CellFormat4 format)
        {
            CellFormat4 target = this.ColumnFormats[index];
            target.Add(format, true);
            this.NormalizeFormatBorders(target);
            this.ExpandFontFlags(target);
            this.EnsurePatternForeground(target);
        }

        public void UpdateSheetStyle(int index, CellFormat4 format)
        {
            CellFormat4 target = this.RowFormats[index];
            target.Add(format, true);
            this.NormalizeFormatBorders(target);
            this.ExpandFontFlags(target);
            this.EnsurePatternForeground(target);
        }

        /// <summary>
        /// With merge set, the base border's b() result is combined with the requested border
        /// through aqg, with aqj first when not overwriting. Only five edges are normalized here,
        /// against seven in NormalizeFormatBorders, before the result is found or added.
        /// </summary>
        private int MergeBorder(int baseIndex, BorderCollection border, bool overwrite = true, bool merge = true)
        {
            BorderCollection result;
            if (merge)
            {
                result = this.CellStyles[baseIndex].b();
                if (!overwrite)
                {
                    result.aqj();
                }
                result.aqg(border, overwrite);
            }
            else
            {
                result = border;
            }
            this.NormalizeBorderLine(ref result.naz);
            this.NormalizeBorderLine(ref result.nba);
            this.NormalizeBorderLine(ref result.nbb);
            this.NormalizeBorderLine(ref result.nbc);
            this.NormalizeBorderLine(ref result.h);
            return this.FindOrAddBorderIndex(result);
        }

        /// <summary>
        /// Acts only when the Border part is applied and a border exists. It normalizes all seven
        /// edges in place on the format's own collection.
        /// </summary>
        private void NormalizeFormatBorders(CellFormat4 format)
        {
            if ((format.appliedFlags & StyleParts.Border) == StyleParts.Border && format.Border != null)
            {
                BorderCollection border = format.Border;
                this.NormalizeBorderLine(ref border.naz);
                this.NormalizeBorderLine(ref border.nba);
                this.NormalizeBorderLine(ref border.nbb);
                this.NormalizeBorderLine(ref border.nbc);
                this.NormalizeBorderLine(ref border.h);
                this.NormalizeBorderLine(ref border.f);
                this.NormalizeBorderLine(ref border.g);
            }
        }

        /// <summary>
        /// Applies three fixes in order. An unset color kind with a nonzero tint becomes Index 64.
        /// A colored edge with no style flag and style None becomes Thin with the Style flag.
        /// EnsureBorderColor then gives a styled edge an Auto color. Example: Kind 0, tint 0.5,
        /// style None turns into Index 64, then Thin, and the third step leaves it alone.
        /// </summary>
        public void NormalizeBorderLine(ref BorderEdge line)
        {
            if (line.nbe.Kind == 0 && line.nbe.Tint != 0.0)
            {
                line.nbe.Kind = ColorKind.Index;
                line.nbe.Value = 64;
            }
            if (line.nbe.Kind != 0 && (line.nbd & BorderPartFlags.Style) != BorderPartFlags.Style && line.nbf == BorderLineStyle.None)
            {
                line.nbf = BorderLineStyle.Thin;
                line.nbd |= BorderPartFlags.Style;
            }
            this.EnsureBorderColor(ref line);
        }

        private void EnsureBorderColor(ref BorderEdge line)
        {
            // Runs only for a flagged, non-None style whose color kind is still unset. It adds the
            // color-type and Color flags so the Auto kind is recorded as set.
            if ((line.nbd & BorderPartFlags.Style) == BorderPartFlags.Style && line.nbf != BorderLineStyle.None && line.nbe.Kind == 0)
            {
                line.nbe.Kind = ColorKind.Auto;
                line.nbe.Flags |= ColorComponents.ColorType;
                line.nbd |= BorderPartFlags.Color;
            }
        }

        /// <summary>
        /// A null border counts as an empty collection. Up to 10 borders it searches linearly with
        /// a() and skips free slots. Above that it calls aqd and uses the dictionary. A miss reuses
        /// the lowest free slot, or else AddStyle appends with aqd applied.
        /// </summary>
        public int FindOrAddBorderIndex(BorderCollection border)
        {
            if (border == null)
            {
                border = new BorderCollection();
            }
            border.l = false;
            if (this.borderCount <= 10)
            {
                for (int i = 0; i < this.borderCount; i++)
                {
                    BorderCollection existing = this.CellStyles[i];
                    if (!existing.l && existing.a(border, false))
                    {
                        return i;
                    }
                }
            }
            else
            {
                border.aqd();
                if (this.borderLookup.TryGetValue(border, out var found))
                {
                    return found;
                }
            }
            int freeSlot = this.freeBorderSlot;
            if (freeSlot >= 0)
            {
                this.borderLookup.Remove(this.CellStyles[freeSlot]);
                this.CellStyles[freeSlot] = border;
                this.borderLookup.Add(border, freeSlot);
                this.AdvanceFreeBorderSlot();
                return freeSlot;
            }
            this.AddStyle(border, true);
            return this.borderCount - 1;
        }

        /// <summary>
        /// A null fill always maps to slot 0. If the base and requested fills differ in type, the
        /// requested instance is used as it is. Otherwise it is combined into a Clone of the base.
        /// Pattern fills then get default colors and may be promoted to Solid before FindOrAddFill.
        /// </summary>
        private int MergeFill(int baseIndex, SortFormat fill, bool overwrite = true)
        {
            if (fill == null)
            {
                return 0;
            }
            SortFormat result = this.Fonts[baseIndex].Clone();
            if (result.GetType() != fill.GetType())
            {
                result = fill;
            }
            else
            {
                result.aqg(fill, overwrite);
            }
            PatternFill pattern = result as PatternFill;
            if (pattern != null)
            {
                // A solid pattern with unset nck or ncl gets Index 64 for nck and Index 65 for
                // ncl.
                if (pattern.ncj == PatternType2.Solid)
                {
                    if (pattern.nck.Kind == 0)
                    {
                        pattern.nck.Kind = ColorKind.Index;
                        pattern.nck.Value = 64;
                    }
                    if (pattern.ncl.Kind == 0)
                    {
                        pattern.ncl.Kind = ColorKind.Index;
                        pattern.ncl.Value = 65;
                    }
                }
                // A set, non-Auto ncl with no pattern type becomes Solid, with nck copied from ncl
                // and the PatterType and Foreground part flags raised. Example: pattern None with
                // a Theme ncl ends up Solid, with nck equal to that Theme color.
                if (pattern.ncl.Kind != 0 && pattern.ncl.Kind != ColorKind.Auto && pattern.ncj == PatternType2.None)
                {
                    pattern.ncj = PatternType2.Solid;
                    pattern.nci |= FillParts.PatterType;
                    pattern.nck = pattern.ncl;
                    pattern.nci |= FillParts.Foreground;
                }
            }
            return this.FindOrAddFill(result);
        }

        /// <summary>
        /// Combines the requested font into a Clone of the base font, with aqj first when not
        /// overwriting, and returns the slot FindOrAddFont finds or adds.
        /// </summary>
        private int MergeFont(int baseIndex, FontInfo2 font, bool overwrite = true)
        {
            FontInfo2 result = this.Borders[baseIndex].Clone();
            if (!overwrite)
            {
                result.aqj();
            }
            result.aqg(font, overwrite);
            return this.FindOrAddFont(result);
        }

        /// <summary>
        /// A null font counts as a new FontInfo2. q is cleared and r set to 1.0 when
        /// ComparisonHelper.b holds. Up to 10 fonts it scans with a() and skips free slots; above
        /// that it calls aqd and uses the dictionary. A miss reuses the lowest free slot, or else
        /// AddBorder appends.
        /// </summary>
        public int FindOrAddFont(FontInfo2 font)
        {
            if (font == null)
            {
                font = new FontInfo2();
            }
            font.q = false;
            if (ComparisonHelper.b(font.r, 1.0))
            {
                font.r = 1.0;
            }
            if (this.fontCount <= 10)
            {
                for (int i = 0; i < this.fontCount; i++)
                {
                    FontInfo2 existing = this.Borders[i];
                    if (!existing.q && existing.a(font, false))
                    {
                        return i;
                    }
                }
            }
            else
            {
                font.aqd();
                if (this.fontLookup.TryGetValue(font, out var found))
                {
                    return found;
                }
            }
            int freeSlot = this.freeFontSlot;
            if (freeSlot >= 0)
            {
                this.fontLookup.Remove(this.Borders[freeSlot]);
                this.Borders[freeSlot] = font;
                this.fontLookup.Add(font, freeSlot);
                this.AdvanceFreeFontSlot();
                return freeSlot;
            }
            this.AddBorder(font, true);
            return this.fontCount - 1;
        }

        /// <summary>
        /// A null fill maps to 0 without being stored. Fills have no dictionary, so every call
        /// scans all live fills. A reused free slot is not recorded anywhere else.
        /// </summary>
        public int FindOrAddFill(SortFormat fill)
        {
            if (fill == null)
            {
                return 0;
            }
            fill.a = false;
            for (int i = 0; i < this.fillCount; i++)
            {
                SortFormat existing = this.Fonts[i];
                if (!existing.a && existing.Equals(fill, false))
                {
                    return i;
                }
            }
            int freeSlot = this.freeFillSlot;
            if (freeSlot >= 0)
            {
                this.Fonts[freeSlot] = fill;
                this.AdvanceFreeFillSlot();
                return freeSlot;
            }
            this.AddFont(fill, true);
            return this.fillCount - 1;
        }

        /// <summary>
        /// Null, empty and "General" map to slot 0. Otherwise it scans non-pending entries while
        /// there are at most 10, or uses the dictionary above that, and returns -1 on a miss.
        /// </summary>
        public int GetNameIndex(string formatCode)
        {
            if (string.IsNullOrEmpty(formatCode))
            {
                return 0;
            }
            if (formatCode == "General")
            {
                return 0;
            }
            if (this.numberFormatCount <= 10)
            {
                for (int i = 0; i < this.numberFormatCount; i++)
                {
                    if (!this.Patterns[i].IsPending && this.Patterns[i].FormulaText == formatCode)
                    {
                        return i;
                    }
                }
            }
            else
            {
                if (this.numberFormatLookup.TryGetValue(formatCode, out var found))
                {
                    return found;
                }
            }
            return -1;
        }

        /// <summary>
        /// On a miss, the code gets a new non-constant DeferredValueType in the lowest free slot,
        /// or is appended by AddNumberFormat, and the resulting index is returned.
        /// </summary>
        public int FindNameIndex(string formatCode)
        {
            int index = this.GetNameIndex(formatCode);
            if (index < 0)
            {
                int freeSlot = this.freeNumberFormatSlot;
                if (freeSlot >= 0)
                {
                    this.Patterns[freeSlot] = new DeferredValueType
                    {
                        FormulaText = formatCode,
                        IsConstant = false
                    };
                    this.AdvanceFreeNumberFormatSlot();
                    return freeSlot;
                }
                index = this.AddNumberFormat(formatCode);
            }
            return index;
        }

        /// <summary>
        /// Unlike FindNameIndex, this stores the given DeferredValueType itself, IsConstant
        /// included. Appending writes at numberFormatCount through SetPattern, which raises the
        /// count by one, so the new index is count - 1.
        /// </summary>
        public int FindOrAddNumberFormat(DeferredValueType numberFormat)
        {
            int index = this.GetNameIndex(numberFormat.FormulaText);
            if (index < 0)
            {
                int freeSlot = this.freeNumberFormatSlot;
                if (freeSlot >= 0)
                {
                    this.Patterns[freeSlot] = numberFormat;
                    this.AdvanceFreeNumberFormatSlot();
                    return freeSlot;
                }
                this.SetPattern(this.numberFormatCount, numberFormat);
                index = this.numberFormatCount - 1;
            }
            return index;
        }

        public int FindOrAddCellControl(CellControlType controlType)
        {
            if (controlType == CellControlType.None)
            {
                return -1;
            }
            if (controlType == CellControlType.Checkbox)
            {
                return this.RangeTable.AddCheckbox();
            }
            return -1;
        }

        /// <summary>
        /// Despite its name, returns true when any live record has t set. The answer is cached.
        /// AddNamedStyle and ResetFlagCache clear the cache; other edits to Styles do not, so
        /// ResetFlagCache is needed after them.
        /// </summary>
        public bool IsEmpty()
        {
            if (this.hasCellControlCache.HasValue)
            {
                return this.hasCellControlCache.Value;
            }
            bool found = false;
            if (this.Styles != null)
            {
                for (int i = 0; i < this.cellFormatCount; i++)
                {
                    CellFormatRecord record = this.Styles[i];
                    if (!record.p && record.t)
                    {
                        found = true;
                        break;
                    }
                }
            }
            this.hasCellControlCache = found;
            return found;
        }

        public void ResetFlagCache()
        {
            this.hasCellControlCache = null;
        }

        /// <summary>
        /// Indexes outside 0 to 65 fall back to 8, so 70 reads slot 8. A custom table is read
        /// directly and must hold that index. The built-in palette is created on first use, and its
        /// entry goes through ApplyTint.
        /// </summary>
        public ColorValue ConvertUnits(int colorIndex, double tint)
        {
            if (colorIndex < 0 || colorIndex > 65)
            {
                colorIndex = 8;
            }
            if (this.CustomColorTable != null)
            {
                return ColorValue.b(this.CustomColorTable[colorIndex]);
            }
            if (this.defaultPalette == null)
            {
                this.InitDefaultPalette();
            }
            return ColorValue.b(this.defaultPalette[colorIndex]).ApplyTint(tint);
        }

        /// <summary>
        /// Returns the palette index nearest to color by a weighted sum of absolute channel
        /// differences against fc, fd and fe, with weights 0.3, 0.59 and 0.11. Example: differences
        /// 10, 20 and 30 give 3 + 11.8 + 3.3 = 18.1. The scan runs downward from min(length - 1,
        /// maxIndex), and a tie keeps the higher index found first. An empty palette gives -1.
        /// </summary>
        public int ComputeWidth(ColorValue color, int maxIndex = 64)
        {
            int result = -1;
            double bestDistance = double.MaxValue;
            int[] palette = this.CustomColorTable;
            if (palette == null)
            {
                if (this.defaultPalette == null)
                {
                    this.InitDefaultPalette();
                }
                palette = this.defaultPalette;
            }
            for (int i = Math.Min(palette.Length - 1, maxIndex); i >= 0; i--)
            {
                int argb = palette[i];
                // The masks take bits 16 to 23, 8 to 15 and 0 to 7 of each packed palette entry.
                int red = (argb & 16711680) >> 16;
                int green = (argb & 65280) >> 8;
                int blue = argb & 255;
                double distance = Math.Abs((double)((float)red - color.fc) * 0.3) + Math.Abs((double)((float)green - color.fd) * 0.59) + Math.Abs((double)((float)blue - color.fe) * 0.11);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    result = i;
                }
            }
            return result;
        }

        private void InitDefaultPalette()
        {
            // Sized 66 so that every index ConvertUnits accepts, 0 to 65, exists. Entries 64 and
            // 65 come from AutoColors instead of literals.
            this.defaultPalette = new int[66];
            this.defaultPalette[0] = -16777216;
            this.defaultPalette[1] = -1;
            this.defaultPalette[2] = -65536;
            this.defaultPalette[3] = -16711936;
            this.defaultPalette[4] = -16776961;
            this.defaultPalette[5] = -256;
            this.defaultPalette[6] = -65281;
            this.defaultPalette[7] = -16711681;
            this.defaultPalette[8] = -16777216;
            this.defaultPalette[9] = -1;
            this.defaultPalette[10] = -65536;
            this.defaultPalette[11] = -16711936;
            this.defaultPalette[12] = -16776961;
            this.defaultPalette[13] = -256;
            this.defaultPalette[14] = -65281;
            this.defaultPalette[15] = -16711681;
            this.defaultPalette[16] = -8388608;
            this.defaultPalette[17] = -16744448;
            this.defaultPalette[18] = -16777088;
            this.defaultPalette[19] = -8355840;
            this.defaultPalette[20] = -8388480;
            this.defaultPalette[21] = -16744320;
            this.defaultPalette[22] = -4144960;
            this.defaultPalette[23] = -8355712;
            this.defaultPalette[24] = -6710785;
            this.defaultPalette[25] = -6737050;
            this.defaultPalette[26] = -52;
            this.defaultPalette[27] = -3342337;
            this.defaultPalette[28] = -10092442;
            this.defaultPalette[29] = -32640;
            this.defaultPalette[30] = -16750900;
            this.defaultPalette[31] = -3355393;
            this.defaultPalette[32] = -16777088;
            this.defaultPalette[33] = -65281;
            this.defaultPalette[34] = -256;
            this.defaultPalette[35] = -16711681;
            this.defaultPalette[36] = -8388480;
            this.defaultPalette[37] = -8388608;
            this.defaultPalette[38] = -16744320;
            this.defaultPalette[39] = -16776961;
            this.defaultPalette[40] = -16724737;
            this.defaultPalette[41] = -3342337;
            this.defaultPalette[42] = -3342388;
            this.defaultPalette[43] = -103;
            this.defaultPalette[44] = -6697729;
            this.defaultPalette[45] = -26164;
            this.defaultPalette[46] = -3368449;
            this.defaultPalette[47] = -13159;
            this.defaultPalette[48] = -13408513;
            this.defaultPalette[49] = -13382452;
            this.defaultPalette[50] = -6697984;
            this.defaultPalette[51] = -13312;
            this.defaultPalette[52] = -26368;
            this.defaultPalette[53] = -39424;
            this.defaultPalette[54] = -10066279;
            this.defaultPalette[55] = -6908266;
            this.defaultPalette[56] = -16764058;
            this.defaultPalette[57] = -13395610;
            this.defaultPalette[58] = -16764160;
            this.defaultPalette[59] = -13421824;
            this.defaultPalette[60] = -6737152;
            this.defaultPalette[61] = -6737050;
            this.defaultPalette[62] = -13421671;
            this.defaultPalette[63] = -13421773;
            this.defaultPalette[64] = AutoColors.b.k();
            this.defaultPalette[65] = AutoColors.a.k();
        }

        /// <summary>
        /// Empties every table and lookup and reloads the built-in number formats. The font, fill
        /// and border arrays are kept but their counts drop to zero, so the next AddBorder, AddFont
        /// and AddStyle calls overwrite from index 0. The other arrays are nulled and all free-slot
        /// hints reset. Flush can then re-seed the defaults.
        /// </summary>
        public void Recalculate()
        {
            this.fontLookup.Clear();
            this.borderLookup.Clear();
            this.numberFormatLookup.Clear();
            this.cellFormatLookup.Clear();
            this.fillCount = 0;
            this.fontCount = 0;
            this.borderCount = 0;
            this.LoadBuiltInNumberFormats();
            this.cellFormatCount = 0;
            this.Styles = null;
            this.richTextCount = 0;
            this.RichTexts = null;
            this.cellRefCount = 0;
            this.NumberFormats = null;
            this.formatCount = 0;
            this.Formats = null;
            this.columnFormatCount = 0;
            this.ColumnFormats = null;
            this.rowFormatCount = 0;
            this.RowFormats = null;
            this.extraStyleCount = 0;
            this.ExtraStyles = null;
            this.CustomColorTable = null;
            this.Shapes = null;
            this.freeFontSlot = -1;
            this.freeFillSlot = -1;
            this.freeBorderSlot = -1;
            this.freeNumberFormatSlot = -1;
            this.freeCellFormatSlot = -1;
        }

        /// <summary>
        /// Only the count and the lookup are reset. The array is kept, so the next AddBorder writes
        /// at slot 0.
        /// </summary>
        public void ClearFontCache()
        {
            this.fontCount = 0;
            this.fontLookup.Clear();
        }

        /// <summary>
        /// Appends a font to the Borders array after calling aqd when normalize is set. An r of 0
        /// takes 11 for the first font, or font 0's value after that. An empty name takes font 0's
        /// name once a font exists. The lookup keeps the first index for equal fonts.
        /// </summary>
        public void AddBorder(FontInfo2 font, bool normalize = true)
        {
            if (normalize)
            {
                font.aqd();
            }
            // Example: with font 0 at r 11, a second font stored with r 0 also gets 11.
            if (font.r == 0.0)
            {
                if (this.fontCount == 0)
                {
                    font.r = 11.0;
                }
                else
                {
                    font.r = this.Borders[0].r;
                }
            }
            if (ComparisonHelper.b(font.r, 1.0))
            {
                font.r = 1.0;
            }
            if (string.IsNullOrEmpty(font.ncu) && this.fontCount > 0)
            {
                font.ncu = this.Borders[0].ncu;
            }
            // The first call allocates room for two and resets the lookup, so the font lands at
            // index 0.
            if (this.Borders == null)
            {
                this.Borders = new FontInfo2[2];
                this.Borders[0] = font;
                this.fontCount = 0;
                this.fontLookup.Clear();
            }
            else
            {
                // The array grows only when full, through NumericArrayExtensions.Resize, and the
                // new font then goes at index fontCount.
                if (this.fontCount == this.Borders.Length)
                {
                    this.Borders = NumericArrayExtensions.Resize<FontInfo2>(this.Borders, int.MaxValue, 0);
                }
                this.Borders[this.fontCount] = font;
            }
            if (!this.fontLookup.ContainsKey(font))
            {
                this.fontLookup.Add(font, this.fontCount);
            }
            this.fontCount++;
        }

        /// <summary>
        /// Appends a fill. The first call allocates room for two. There is no lookup to update,
        /// which is why FindOrAddFill scans.
        /// </summary>
        public void AddFont(SortFormat fill, bool normalize = true)
        {
            if (this.Fonts == null)
            {
                this.Fonts = new SortFormat[2];
                this.Fonts[0] = fill;
                this.fillCount = 0;
            }
            else
            {
                if (this.fillCount == this.Fonts.Length)
                {
                    this.Fonts = NumericArrayExtensions.Resize<SortFormat>(this.Fonts, int.MaxValue, 0);
                }
                this.Fonts[this.fillCount] = fill;
            }
            this.fillCount++;
        }

        /// <summary>
        /// Writes the format at a given index and grows the array to fit. Skipped indexes keep
        /// their defaults. The first call allocates exactly index + 1 slots and resets the lookup.
        /// An existing text keeps its earlier index. The count rises to index + 1 but never falls.
        /// Example: loading built-ins first writes index 1, giving length 2 and count 2.
        /// </summary>
        public void SetPattern(int index, DeferredValueType numberFormat)
        {
            if (this.Patterns == null)
            {
                this.Patterns = new DeferredValueType[index + 1];
                this.Patterns[index] = numberFormat;
                this.numberFormatLookup.Clear();
                this.numberFormatLookup.Add(numberFormat.FormulaText, index);
                this.numberFormatCount = index + 1;
                return;
            }
            if (this.Patterns.Length <= index)
            {
                this.Patterns = NumericArrayExtensions.Resize<DeferredValueType>(this.Patterns, int.MaxValue, index + 1);
            }
            this.Patterns[index] = numberFormat;
            if (!this.numberFormatLookup.ContainsKey(numberFormat.FormulaText))
            {
                this.numberFormatLookup.Add(numberFormat.FormulaText, index);
            }
            if (this.numberFormatCount < index + 1)
            {
                this.numberFormatCount = index + 1;
            }
        }

        /// <summary>
        /// Appends a non-constant format at the current count and registers its text with
        /// Dictionary.Add, which throws if the text is already a key.
        /// </summary>
        public int AddNumberFormat(string formatCode)
        {
            DeferredValueType numberFormat = new DeferredValueType
            {
                FormulaText = formatCode,
                IsConstant = false
            };
            if (this.Patterns == null)
            {
                this.Patterns = new DeferredValueType[1];
                this.Patterns[0] = numberFormat;
                this.numberFormatLookup.Clear();
                this.numberFormatLookup.Add(formatCode, 0);
                this.numberFormatCount = 1;
                return 0;
            }
            if (this.Patterns.Length <= this.numberFormatCount)
            {
                this.Patterns = NumericArrayExtensions.Resize<DeferredValueType>(this.Patterns, int.MaxValue, 0);
            }
            int index = this.numberFormatCount;
            this.Patterns[index] = numberFormat;
            this.numberFormatLookup.Add(formatCode, index);
            this.numberFormatCount++;
            return index;
        }

        /// <summary>
        /// Appends a border, calling aqd first when normalize is set. The first call allocates two
        /// slots and resets the lookup.
        /// </summary>
        public void AddStyle(BorderCollection border, bool normalize = true)
        {
            if (normalize)
            {
                border.aqd();
            }
            if (this.CellStyles == null)
            {
                this.CellStyles = new BorderCollection[2];
                this.CellStyles[0] = border;
                this.borderCount = 0;
                this.borderLookup.Clear();
            }
            else
            {
                if (this.borderCount == this.CellStyles.Length)
                {
                    this.CellStyles = NumericArrayExtensions.Resize<BorderCollection>(this.CellStyles, int.MaxValue, 0);
                }
                this.CellStyles[this.borderCount] = border;
            }
            if (!this.borderLookup.ContainsKey(border))
            {
                this.borderLookup.Add(border, this.borderCount);
            }
            this.borderCount++;
        }

        /// <summary>
        /// Appends a reference entry. The first call allocates two slots and sets the count to 1,
        /// regardless of any earlier count.
        /// </summary>
        public void AddNumberFormat(CellRefEntry entry)
        {
            if (this.NumberFormats == null)
            {
                this.NumberFormats = new CellRefEntry[2];
                this.NumberFormats[0] = entry;
                this.cellRefCount = 1;
                return;
            }
            if (this.cellRefCount == this.NumberFormats.Length)
            {
                this.NumberFormats = NumericArrayExtensions.Resize<CellRefEntry>(this.NumberFormats, int.MaxValue, 0);
            }
            this.NumberFormats[this.cellRefCount] = entry;
            this.cellRefCount++;
        }

        /// <summary>
        /// Appends a record. The first call allocates two slots and resets the lookup. The
        /// cell-control cache is cleared so IsEmpty rescans.
        /// </summary>
        public void AddNamedStyle(CellFormatRecord record)
        {
            if (this.Styles == null)
            {
                this.Styles = new CellFormatRecord[2];
                this.Styles[0] = record;
                this.cellFormatCount = 0;
                this.cellFormatLookup.Clear();
            }
            else
            {
                if (this.cellFormatCount == this.Styles.Length)
                {
                    this.Styles = NumericArrayExtensions.Resize<CellFormatRecord>(this.Styles, int.MaxValue, 0);
                }
                this.Styles[this.cellFormatCount] = record;
            }
            if (!this.cellFormatLookup.ContainsKey(record))
            {
                this.cellFormatLookup.Add(record, this.cellFormatCount);
            }
            this.cellFormatCount++;
            this.hasCellControlCache = null;
        }

        /// <summary>
        /// The first call creates StyleNameIndex anew. Later calls use Dictionary.Add, which throws
        /// on a repeated Text, so run names must be unique; CopyCellFormatFrom ensures this with
        /// MakeUniqueStyleName.
        /// </summary>
        public void AddRichText(RichTextRun2 run)
        {
            if (this.RichTexts == null)
            {
                this.RichTexts = new RichTextRun2[2];
                this.RichTexts[0] = run;
                this.richTextCount = 1;
                this.StyleNameIndex = new Dictionary<string, int>();
                this.StyleNameIndex.Add(run.Text, 0);
                return;
            }
            if (this.richTextCount == this.RichTexts.Length)
            {
                this.RichTexts = NumericArrayExtensions.Resize<RichTextRun2>(this.RichTexts, int.MaxValue, 0);
            }
            this.RichTexts[this.richTextCount] = run;
            this.StyleNameIndex.Add(run.Text, this.richTextCount);
            this.richTextCount++;
        }

        /// <summary>
        /// Replaces the first live run with the same Text when StyleNameIndex knows it, and
        /// otherwise appends the run.
        /// </summary>
        public void RemoveRichText(RichTextRun2 run)
        {
            if (this.StyleNameIndex.ContainsKey(run.Text))
            {
                for (int i = 0; i < this.richTextCount; i++)
                {
                    if (this.RichTexts[i].Text == run.Text)
                    {
                        this.RichTexts[i] = run;
                        break;
                    }
                }
                return;
            }
            this.AddRichText(run);
        }

        /// <summary>
        /// Stores a format in Formats with no duplicate check. It reuses the first null slot below
        /// the count, as left by RemoveRowStyle, before appending, and returns the chosen index.
        /// </summary>
        public int IndexOfFormat(CellFormat4 format)
        {
            if (this.Formats == null)
            {
                this.Formats = new CellFormat4[2];
                this.Formats[0] = format;
                this.formatCount = 1;
                return 0;
            }
            for (int i = 0; i < this.formatCount; i++)
            {
                if (this.Formats[i] == null)
                {
                    this.Formats[i] = format;
                    return i;
                }
            }
            if (this.formatCount == this.Formats.Length)
            {
                this.Formats = NumericArrayExtensions.Resize<CellFormat4>(this.Formats, int.MaxValue, 0);
            }
            int result = this.formatCount;
            this.Formats[this.formatCount] = format;
            this.formatCount++;
            return result;
        }

        /// <summary>
        /// Empties the slot, then drops trailing empty slots from the count. Example: count 5 with
        /// slot 3 already empty; removing 4 leaves count 3.
        /// </summary>
        public void RemoveRowStyle(int index)
        {
            if (index < 0 || index > this.Formats.Length - 1)
            {
                return;
            }
            this.Formats[index] = null;
            while (this.formatCount > 0 && this.Formats[this.formatCount - 1] == null)
            {
                this.formatCount--;
            }
        }

        /// <summary>
        /// Always appends to ColumnFormats and returns the new index. expandFont first widens the
        /// font's bold and italic flags.
        /// </summary>
        public int GetOrAddFormat(CellFormat4 format, bool expandFont = false)
        {
            if (expandFont)
            {
                this.ExpandFontFlags(format);
            }
            if (this.ColumnFormats == null)
            {
                this.ColumnFormats = new CellFormat4[2];
                this.ColumnFormats[0] = format;
                this.columnFormatCount = 1;
                return 0;
            }
            if (this.columnFormatCount == this.ColumnFormats.Length)
            {
                this.ColumnFormats = NumericArrayExtensions.Resize<CellFormat4>(this.ColumnFormats, int.MaxValue, 0);
            }
            int result = this.columnFormatCount;
            this.ColumnFormats[this.columnFormatCount] = format;
            this.columnFormatCount++;
            return result;
        }

        /// <summary>
        /// Always appends to RowFormats and returns the new index, with the same optional font-flag
        /// widening.
        /// </summary>
        public int FindFormat(CellFormat4 format, bool expandFont = false)
        {
            if (expandFont)
            {
                this.ExpandFontFlags(format);
            }
            if (this.RowFormats == null)
            {
                this.RowFormats = new CellFormat4[2];
                this.RowFormats[0] = format;
                this.rowFormatCount = 1;
                return 0;
            }
            if (this.rowFormatCount == this.RowFormats.Length)
            {
                this.RowFormats = NumericArrayExtensions.Resize<CellFormat4>(this.RowFormats, int.MaxValue, 0);
            }
            int result = this.rowFormatCount;
            this.RowFormats[this.rowFormatCount] = format;
            this.rowFormatCount++;
            return result;
        }

        private void ExpandFontFlags(CellFormat4 format)
        {
            // If either the Bold or the Italic property flag is set on an applied font, both are
            // set, so the format carries both values.
            if ((format.appliedFlags & StyleParts.Font) == StyleParts.Font && format.Font != null && ((format.Font.ncr & FontProperties.Bold) == FontProperties.Bold || (format.Font.ncr & FontProperties.Italic) == FontProperties.Italic))
            {
                format.Font.ncr |= (FontProperties.Bold | FontProperties.Italic);
            }
        }

        private void EnsurePatternForeground(CellFormat4 format)
        {
            if ((format.appliedFlags & StyleParts.Fill) == StyleParts.Fill && format.Fill != null && format.Fill is PatternFill)
            {
                PatternFill pattern = (PatternFill)format.Fill;
                // A fill with a pattern type but no nck color kind gets Auto, a call to Normalize
                // and the Foreground part flag.
                if (pattern.ncj != PatternType2.None && pattern.nck.Kind == 0)
                {
                    pattern.nck.Kind = ColorKind.Auto;
                    pattern.nck.Normalize();
                    pattern.nci |= FillParts.Foreground;
                }
            }
        }

        /// <summary>
        /// Appends to ExtraStyles. The first call allocates two slots and sets the count to 1.
        /// </summary>
        public void AddExtraStyle(CellFormat4 format)
        {
            if (this.ExtraStyles == null)
            {
                this.ExtraStyles = new CellFormat4[2];
                this.ExtraStyles[0] = format;
                this.extraStyleCount = 1;
                return;
            }
            if (this.extraStyleCount == this.ExtraStyles.Length)
            {
                this.ExtraStyles = NumericArrayExtensions.Resize<CellFormat4>(this.ExtraStyles, int.MaxValue, 0);
            }
            this.ExtraStyles[this.extraStyleCount] = format;
            this.extraStyleCount++;
        }

        /// <summary>
        /// Reloads the built-in formats while keeping custom ones at the same indexes, so existing
        /// s and o values in records and reference entries stay valid. Entries that are constant or
        /// have null text are not carried over.
        /// </summary>
        public void Reset()
        {
            List<ValueTuple<DeferredValueType, int>> customFormats = new List<ValueTuple<DeferredValueType, int>>();
            for (int i = 0; i < this.Patterns.Length; i++)
            {
                DeferredValueType numberFormat = this.Patterns[i];
                if (!numberFormat.IsConstant && numberFormat.FormulaText != null)
                {
                    customFormats.Add(new ValueTuple<DeferredValueType, int>(numberFormat, i));
                }
            }
            // Clears the table and the lookup, so the custom formats are put back afterwards
            // through SetPattern, which restores the count as well.
            this.LoadBuiltInNumberFormats();
            for (int j = 0; j < customFormats.Count; j++)
            {
                ValueTuple<DeferredValueType, int> item = customFormats[j];
                this.SetPattern(item.Item2, item.Item1);
            }
        }

        /// <summary>
        /// Reads the built-in list from the culture's cp array and writes entry i at index 1 + i,
        /// leaving slot 0 unfilled. Example: three built-ins fill 1 to 3 and set the count to 4. An
        /// empty list leaves Patterns null and the count 0.
        /// </summary>
        private void LoadBuiltInNumberFormats()
        {
            FormatContext culture = this.WorkbookContext.Culture;
            this.numberFormatLookup.Clear();
            this.numberFormatCount = 0;
            this.Patterns = null;
            string[] builtInFormats = culture.cp;
            for (int i = 0; i < builtInFormats.Length; i++)
            {
                DeferredValueType numberFormat = new DeferredValueType
                {
                    FormulaText = builtInFormats[i],
                    IsConstant = true
                };
                this.SetPattern(1 + i, numberFormat);
            }
        }

        /// <summary>
        /// Adds the built-in style with id HyperlinkStyleId unless NamedValues already holds one,
        /// hidden or not.
        /// </summary>
        public void ClearAll()
        {
            if (this.FindNamedStyleById(HyperlinkStyleId, true) != null)
            {
                return;
            }
            this.SetVisible(HyperlinkStyleId, false);
        }

        /// <summary>
        /// Takes a Clone of the built-in style from ValueList and hands it to ContainsValue, which
        /// adds it. An unknown id does nothing.
        /// </summary>
        public void SetVisible(int styleId, bool replace)
        {
            CellFormatState style = this.GetNamedStyleById(styleId);
            if (style == null)
            {
                return;
            }
            this.ContainsValue(style, replace);
        }

        /// <summary>
        /// Falls back to the literal "Hyperlink" when the built-in list has no style with that id.
        /// </summary>
        public string GetRawText()
        {
            CellFormatState style = this.GetNamedStyleById(HyperlinkStyleId);
            if (style == null)
            {
                return "Hyperlink";
            }
            return style.FormatCodeText;
        }

        /// <summary>
        /// Copies record formatIndex into the StyleSheet reached through
        /// ((StyleSourceHost)workbook.Events).j and returns the record's index there. Font, fill,
        /// border and number format are found or added in the target, as are the record's cell
        /// control and its reference entry, so every index is translated. A newly added reference
        /// entry also brings its run, renamed to stay unique, and a clone of the named style. The
        /// cast throws if Events is another type.
        /// </summary>
        public int CopyCellFormatFrom(int formatIndex, IWorkbook2 workbook)
        {
            StyleSheet target = ((StyleSourceHost)workbook.Events).j;
            CellFormatRecord record = this.Styles[formatIndex];
            FontInfo2 font = this.Borders[record.nhj].Clone();
            record.nhj = target.FindOrAddFont(font);
            SortFormat fill = this.Fonts[record.nhk].Clone();
            record.nhk = target.FindOrAddFill(fill);
            BorderCollection border = this.CellStyles[record.nhl].b();
            record.nhl = target.FindOrAddBorderIndex(border);
            // s and o index this sheet's number formats. FindOrAddNumberFormat re-indexes them by
            // text in the target.
            DeferredValueType numberFormat = this.Patterns[record.s];
            record.s = target.FindOrAddNumberFormat(numberFormat);
            if (record.nhm != null)
            {
                record.nhm = record.nhm.b();
            }
            if (record.t && record.u >= 0)
            {
                CellControlType controlType = this.GetCellControlType(record.u);
                if (controlType != CellControlType.None)
                {
                    record.u = target.FindOrAddCellControl(controlType);
                }
            }
            CellRefEntry entry = this.NumberFormats[record.nho].b();
            FontInfo2 entryFont = this.Borders[entry.nhf].Clone();
            entry.nhf = target.FindOrAddFont(entryFont);
            SortFormat entryFill = this.Fonts[entry.nhg].Clone();
            entry.nhg = target.FindOrAddFill(entryFill);
            BorderCollection entryBorder = this.CellStyles[entry.nhh].b();
            entry.nhh = target.FindOrAddBorderIndex(entryBorder);
            DeferredValueType entryNumberFormat = this.Patterns[entry.o];
            entry.o = target.FindOrAddNumberFormat(entryNumberFormat);
            // Kept so the run pointing at this sheet's reference entry can be found after nho is
            // changed to the target's index.
            int oldRefIndex = record.nho;
            record.nho = target.FindOrAddCellRef(entry, out var added);
            // Read from this sheet before any rename, so a run whose new name matches it
            // case-insensitively gets the hyperlink id back.
            string hyperlinkName = this.GetRawText();
            if (added)
            {
                for (int i = 0; i < this.richTextCount; i++)
                {
                    RichTextRun2 run = this.RichTexts[i];
                    if (run.StartIndex == oldRefIndex)
                    {
                        // A Length of -1 marks the run as a custom style in the target, so HasName
                        // deletes it instead of hiding it and ResetCache skips it.
                        run.Length = -1;
                        run.IsBold = false;
                        run.StartIndex = record.nho;
                        run.Text = target.MakeUniqueStyleName(run.Text);
                        if (string.Equals(run.Text, hyperlinkName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            run.Length = HyperlinkStyleId;
                        }
                        target.AddRichText(run);
                        if (!target.NamedValues.ContainsKey(run.Text) && this.NamedValues.ContainsKey(run.Text))
                        {
                            target.NamedValues.Add(run.Text, this.NamedValues[run.Text].Clone());
                        }
                        break;
                    }
                }
            }
            return target.FindOrAddCellFormat(record);
        }

        /// <summary>
        /// Adds " 1", " 2" and so on to the original name until StyleNameIndex has no such key.
        /// Example: "Title" and "Title 1" taken gives "Title 2". StyleNameIndex must already exist.
        /// </summary>
        public string MakeUniqueStyleName(string name)
        {
            string text = name;
            int suffix = 1;
            while (this.StyleNameIndex.TryGetValue(text, out var existing))
            {
                text = name + " " + suffix.ToString();
                suffix++;
            }
            return text;
        }

        /// <summary>
        /// Translates a Formats index into the target's Formats through IndexOfFormat on a Clone
        /// and memoizes the result in RowMap. Negative indexes pass through unchanged, and an empty
        /// slot maps to itself. Example: the first call for 3 might store 3 to 7; later calls
        /// return 7 without adding.
        /// </summary>
        public int ComputeHeight(int index, IWorkbookModel target)
        {
            if (index < 0)
            {
                return index;
            }
            if (!this.RowMap.TryGetValue(index, out var mapped))
            {
                CellFormat4 format = this.GetStyleAt(index);
                if (format == null)
                {
                    mapped = index;
                }
                else
                {
                    mapped = target.IndexOfFormat(format.Clone());
                }
                this.RowMap.Add(index, mapped);
            }
            return mapped;
        }

        /// <summary>
        /// Same memoized translation for ColumnFormats, reached through GetRowStyleAt. It appends
        /// in the target through GetOrAddFormat and caches in ColumnMap.
        /// </summary>
        public int MapFillIndex(int index, IWorkbookModel target)
        {
            if (index < 0)
            {
                return index;
            }
            if (!this.ColumnMap.TryGetValue(index, out var mapped))
            {
                CellFormat4 format = this.GetRowStyleAt(index);
                if (format == null)
                {
                    mapped = index;
                }
                else
                {
                    mapped = target.GetOrAddFormat(format.Clone(), false);
                }
                this.ColumnMap.Add(index, mapped);
            }
            return mapped;
        }

        /// <summary>
        /// Same memoized translation for RowFormats, reached through GetColumnStyleAt. It appends
        /// in the target through FindFormat and caches in BorderIndexMap.
        /// </summary>
        public int MapBorderIndex(int index, IWorkbookModel target)
        {
            if (index < 0)
            {
                return index;
            }
            if (!this.BorderIndexMap.TryGetValue(index, out var mapped))
            {
                CellFormat4 format = this.GetColumnStyleAt(index);
                if (format == null)
                {
                    mapped = index;
                }
                else
                {
                    mapped = target.FindFormat(format.Clone(), false);
                }
                this.BorderIndexMap.Add(index, mapped);
            }
            return mapped;
        }

        /// <summary>
        /// Reloads the built-in named styles for the current context and swaps them in by id. Each
        /// entry with a non-negative id is re-keyed under the reloaded text, and runs with a
        /// non-negative Length are renamed and get their reference entry rebuilt. Custom entries,
        /// those with negative ids, are left alone. namedStyles must already be loaded, and every
        /// id in use must exist in the reloaded list, or the indexer throws.
        /// </summary>
        public void ResetCache()
        {
            this.namedStylesById.Clear();
            this.namedStyleList = NamedStyleLoader.a(this.WorkbookContext);
            foreach (CellFormatState style in this.NamedValues.Values)
            {
                if (style.FontIndex == HyperlinkStyleId)
                {
                    // The second loader list is added only when a hyperlink-id style is in use, so
                    // that id can be resolved by namedStylesById below.
                    this.namedStyleList.AddRange(NamedStyleLoader.b(this.WorkbookContext));
                }
            }
            foreach (CellFormatState style in this.namedStyleList)
            {
                this.namedStylesById.Add(style.FontIndex, style);
            }
            // The keys are copied first because the loop removes and adds dictionary entries,
            // which is not allowed while enumerating the keys directly.
            List<string> names = new List<string>(this.namedStyles.Keys);
            foreach (string key in names)
            {
                int styleId = this.namedStyles[key].FontIndex;
                if (styleId >= 0)
                {
                    this.namedStyles.Remove(key);
                    CellFormatState replacement = this.namedStylesById[styleId];
                    replacement.Format.Compact();
                    replacement.Format.Trim();
                    this.namedStyles.Add(replacement.FormatCodeText, replacement);
                }
            }
            if (this.RichTexts != null)
            {
                for (int j = 0; j < this.RichTexts.Length; j++)
                {
                    if (this.RichTexts[j].Length >= 0)
                    {
                        CellFormatState replacement = this.namedStylesById[this.RichTexts[j].Length];
                        this.RichTexts[j].Text = replacement.FormatCodeText;
                        int refIndex = this.RichTexts[j].StartIndex;
                        // Rebuilding the entry in its existing slot keeps every record's nho
                        // valid. CreateCellRef may also add parts or replace font 0.
                        this.NumberFormats[refIndex] = this.CreateCellRef(replacement, true);
                    }
                }
            }
        }

        /// <summary>
        /// Used only by MeasureTextHeight for debug output.
        /// </summary>
        private static readonly ILogger Logger = AppLogger.CreateLogger<StyleSheet>();
        /// <summary>
        /// The style id that ClearAll, GetRawText, ResetCache and CopyCellFormatFrom use to find or
        /// restore the hyperlink named style.
        /// </summary>
        public static readonly int HyperlinkStyleId = 8;
        /// <summary>
        /// FindOrAddFont, FindOrAddBorderIndex, FindOrAddCellFormat and GetNameIndex search
        /// linearly while their counts are at most this value, writing the number 10 directly.
        /// </summary>
        private const int LinearSearchThreshold = 10;

        /// <summary>
        /// These lookups are keyed by value, so an entry has to be removed before its object or
        /// record changes and re-added afterwards. Otherwise it can no longer be found. Each maps
        /// to the lowest index stored for that value.
        /// </summary>
        public Dictionary<FontInfo2, int> fontLookup = new Dictionary<FontInfo2, int>();
        public Dictionary<BorderCollection, int> borderLookup = new Dictionary<BorderCollection, int>();
        public Dictionary<string, int> numberFormatLookup = new Dictionary<string, int>();
        public Dictionary<CellFormatRecord, int> cellFormatLookup = new Dictionary<CellFormatRecord, int>();
        private Dictionary<int, int> rowMap;
        private Dictionary<int, int> columnMap;
        private Dictionary<int, int> borderIndexMap;
        private FontInfo2[] fontItems;
        private SortFormat[] fillItems;
        private BorderCollection[] borderItems;
        private DeferredValueType[] numberFormatItems;
        private CellRefEntry[] cellRefItems;
        private CellFormatRecord[] cellFormatItems;
        private Dictionary<string, int> styleNameIndex;
        private RichTextRun2[] richTextItems;
        private CellFormat4[] formatItems;
        private CellFormat4[] columnFormatItems;
        private CellFormat4[] rowFormatItems;
        private CellFormat4[] extraStyleItems;
        private string sheetName;
        /// <summary>
        /// When non-null, it replaces the built-in palette in ConvertUnits and ComputeWidth;
        /// Heights also exposes it.
        /// </summary>
        public int[] CustomColorTable;
        private int[] defaultPalette;
        private ThemeColor2[] themeColorItems;

        /// <summary>
        /// A null value means unknown, and the next IsEmpty call rescans the records.
        /// </summary>
        private bool? hasCellControlCache = null;

        private ControlTypeMapper rangeTable;
        private INamedStyles nameTable;
        /// <summary>
        /// The live lengths of the tables. Arrays can be longer, and slots at or past a count are
        /// capacity.
        /// </summary>
        private int fillCount;
        private int fontCount;
        private int numberFormatCount;
        private int borderCount;
        private int cellRefCount;
        private int cellFormatCount;
        private int richTextCount;
        private int formatCount;
        private int columnFormatCount;
        private int rowFormatCount;
        private int extraStyleCount;
        private List<CellFormatState> namedStyleList;
        private Dictionary<string, CellFormatState> namedStyles;
        private List<CellFormatState> builtInStyleList;
        /// <summary>
        /// Filled by the named-style loads and ResetCache, keyed by FontIndex. Dictionary.Add
        /// throws if two loaded styles share an id.
        /// </summary>
        private readonly Dictionary<int, CellFormatState> namedStylesById = new Dictionary<int, CellFormatState>();
        /// <summary>
        /// The lowest free slot not yet reused in each table, or -1 when there is none. Set by
        /// PurgeUnusedStyles, moved forward by the Advance methods and cleared by Recalculate.
        /// </summary>
        private int freeFontSlot = -1;
        private int freeFillSlot = -1;
        private int freeBorderSlot = -1;
        private int freeNumberFormatSlot = -1;
        private int freeCellFormatSlot = -1;
        /// <summary>
        /// Holds the last measured widths for the font of record 0. It is replaced whenever that
        /// font's key values change.
        /// </summary>
        private DigitWidthCache digitWidthCache;
        private TextMeasurerBase evaluator;
        private TextMeasurerBase calculator;
        private RenderTarget pageSetup;
    }
}
