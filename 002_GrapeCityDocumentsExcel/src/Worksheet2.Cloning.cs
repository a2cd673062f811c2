/*
 * Copies a worksheet into a target workbook, which may be the source's own workbook, and also
 * handles raw image bytes and data-source binding. Copying starts with a memberwise clone, so
 * every reference field is shared at first. Each non-null sub-object is then replaced by a copy
 * bound to the clone or to the target workbook's caches. For copies into another workbook, remap
 * dictionaries are created on the source Book before cloning: RowIndexMap, ColumnMap, NameMap and
 * Protection.IndexRemap. The copy steps and RebaseFormula use them, and they are cleared again
 * before the method returns. Defined names whose formulas carry bracketed indexes are rewritten
 * through IndexRemap. Formulas on the sheet that name sheets missing from the target workbook can
 * be logged as a warning.
 */
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2 : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, IDrawingAnchor, IDrawingHost, ICalcHost
    {
        /// <summary>
        /// Gives back the byte array held by imageData.ImageInfo, which LoadFromBytes stores;
        /// callers must handle null when no image or image info exists.
        /// </summary>
        public byte[] ToBytes()
        {
            if (this.imageData == null || this.imageData.ImageInfo == null)
            {
                // 如果图片对象不存在，返回null，调用者需要特殊处理
                return null;
            }

            return this.imageData.ImageInfo.Data;
        }

        /// <summary>
        /// Compares the leading bytes of a against fixed signatures, and the first match wins. Take
        /// stops early on a short array, so a 2-byte input never equals a 4-byte signature and
        /// falls through to the default. A null array throws from Take.
        /// </summary>
        public static ImageFormat2 DetectImageFormat(byte[] a)
        {
            var gif = System.Text.Encoding.ASCII.GetBytes("GIF"); // GIF
            byte[] png = { 137, 80, 78, 71 }; // PNG
            byte[] jpeg = { 255, 216, 255, 224 }; // jpeg
            byte[] jpeg2 = { 255, 216, 255, 225 }; // jpeg canon
            byte[] emf = { 0x01, 0x00, 0x00, 0x00 }; // EMF
            // Only three bytes are compared here because the GIF signature is built from a
            // three-character ASCII string.
            if (gif.SequenceEqual(a.Take(gif.Length)))
                return ImageFormat2.gif;
            if (png.SequenceEqual(a.Take(png.Length)))
                return ImageFormat2.png;
            // Either of the two four-byte variants maps to the same jpeg value.
            if (jpeg.SequenceEqual(a.Take(jpeg.Length)) || jpeg2.SequenceEqual(a.Take(jpeg2.Length)))
                return ImageFormat2.jpeg;
            if (emf.SequenceEqual(a.Take(emf.Length)))
                return ImageFormat2.emf;
            // Any input that matches no signature, including one shorter than every signature, is
            // reported as png.
            return ImageFormat2.png;// default
        }

        /// <summary>
        /// Passing null drops the whole imageData rather than only its bytes. Otherwise the image
        /// containers are created lazily, the format is detected and the array is stored as Data.
        /// </summary>
        public void LoadFromBytes(byte[] a)
        {
            if (a == null)
            {
                this.imageData = null;
            }
            else
            {
                if (this.imageData == null)
                {
                    this.imageData = new ImageData();
                }
                if (this.imageData.ImageInfo == null)
                {
                    this.imageData.ImageInfo = new GrapeCity.Documents.Excel.Drawing.OOModels.ImageSource2();
                }
                ImageFormat2 type = ImageFormat2.png;
                byte[] head = new byte[4];
                // Copies the first four bytes for detection, so a non-null array shorter than four
                // bytes throws IndexOutOfRangeException here, before anything is stored.
                for (int i = 0; i < 4; i++)
                {
                    head[i] = a[i];
                }
                type = DetectImageFormat(head);
                this.imageData.ImageInfo.Format = type;
                this.imageData.ImageInfo.Data = a;
            }
        }

        /// <summary>
        /// Replaces this sheet's calcEngine and columnMetrics with copies of the source's Rows and
        /// Columns, passing b through to CloneFor. The cast throws InvalidCastException if a is not
        /// a Worksheet2.
        /// </summary>
        public void CloneHeaders(Worksheet3 a, bool b)
        {
            Worksheet2 source = (Worksheet2)a;
            this.calcEngine = source.Rows.CloneFor(this, b);
            this.columnMetrics = source.Columns.CloneFor(this, b);
        }

        public void CopyImages(Worksheet3 a)
        {
            var source = (Worksheet2)a;

            // Print options are rebuilt for this sheet from the source's chartLinks before the
            // paper-size image is repointed.
            this.chartLinks = source.chartLinks.GetPrintOptions(this);

            if (chartLinks.PaperSize != null)
            {
                var index = chartLinks.PaperSize.ImageIndex;
                // A negative ImageIndex means no image is attached, so nothing is copied.
                if (index >= 0)
                {
                    // The blob is appended to this book and the index is set to its new last slot.
                    // For example, source index 2 with 5 blobs already here gives Count 6 after
                    // Add, so the index becomes 5.
                    var image = source.Book.ExternalLinkBlobs[index];
                    this.Book.ExternalLinkBlobs.Add(image);
                    chartLinks.PaperSize.ImageIndex = this.Book.ExternalLinkBlobs.Count - 1;
                }
            }
        }

        /// <summary>
        /// Entry point that goes through CloneInto and then CloneWithOptions. It ends in CloneChain
        /// with ClearFormats on, unreferenced names copied and invalid-reference logging on.
        /// </summary>
        public Worksheet3 CloneTo(IWorkbook2 a, int b)
        {
            return this.CloneInto((SpreadsheetDocument)a, b);
        }

        public Worksheet2 CloneInto(SpreadsheetDocument a, int b)
        {
            // Both flags are true: the clone's formats are cleared and the source's defined names
            // are copied.
            return CloneWithOptions(a, b, true, true);
        }

        public Worksheet2 CloneWithOptions(SpreadsheetDocument a, int b, bool c, bool d)
        {
            // Always asks for invalid-reference logging (e = true) and also clones the directly
            // linked next and previous sheets.
            return this.CloneChain(a, b, c, d, true);
        }

        /// <summary>
        /// 克隆当前对象到指定工作簿a，b为指定插入位置，c指示是否调用ClearFormats，d指示是否从源工作簿中复制没有引用的定义名称，e指示跨工作簿拷贝之前是否记录无效引用
        /// </summary>
        public Worksheet2 CloneSheet(SpreadsheetDocument a, int b, bool c, bool d, bool e)
        {
            // This is a reference comparison. Everything guarded by !sameWorkbook (logging, remap
            // maps, name copying, default-format import) runs only for a copy into another
            // workbook.
            bool sameWorkbook = this.Book == a;
            if (!sameWorkbook)
            {
                if (e)
                {
                    // The range covers rows 0..1048575 and columns 0..16383, so
                    // CollectInvalidReferences computes coversAll = true and skips its per-cell
                    // intersection tests.
                    var expandRange = new CellRange5(0, 0, 1048576, 16384);
                    this.LogInvalidReferences(this, a, expandRange);
                }

                // Fresh maps are created on the source Book through the properties below, so the
                // copy steps that follow start from empty remaps. They are set back to null after
                // the caches are copied.
                this.RowIndexMap = new Dictionary<int, int>();
                this.ColumnMap = new Dictionary<int, int>();
                this.NameMap = new Dictionary<string, string>();
                this.Book.Protection.IndexRemap = new Dictionary<int, int>();
            }

            // MemberwiseClone copies fields shallowly, so until a block below replaces it, each
            // reference field of the clone points at the same object as the source.
            var clone = (Worksheet2)this.MemberwiseClone();

            if (cellsHost != null)
            {
                // The cell host is copied into the target book and linked back to the clone
                // through Views, so the clone no longer shares the source's host.
                clone.cellsHost = this.ChartObjects.CopyToBook(a);
                clone.cellsHost.Views = clone;
            }

            if (formulaSet != null)
            {
                clone.formulaSet = formulaSet.CloneFor(a);
                clone.formulaSet.Owner = clone;
            }


            if (flagCache != null)
            {
                // The bool store is re-created against the BoolCache reached from the clone's Book
                // rather than kept as the source's instance.
                clone.flagCache = flagCache.CloneWith(clone.Book.BoolCache);
            }
            // These two fields are reset so the clone does not inherit the source's render cache
            // or sheet name.
            clone.renderCache = null;
            clone.SheetName = null;

            // A hidden sheet is appended to SheetTabs2 instead of being inserted at b. It gets its
            // own copy of the properties dictionary and data provider, and its index comes from
            // ComputeSheetIndex(-1, true).
            if (this.IsHidden)
            {
                clone.properties = new Dictionary<string, object>(this.properties);
                clone.dataProvider = this.dataProvider.Clone();
                a.SheetTabs2.Add(clone);
                clone.SheetIndex = a.ComputeSheetIndex(-1, true);
            }
            else if (this.Owner == HitTestArea.Cell)
            {
                // Only a sheet whose Owner is HitTestArea.Cell is inserted at position b. A sheet
                // that is neither hidden nor Cell-owned is not added to a by this method.
                a.InsertSheet(b, clone);
            }

            // For each visible source name: if the target book lacks it, it is added at book
            // level; otherwise, if the clone's own name collection lacks it, it is added there. A
            // name present in both is skipped.
            if (!sameWorkbook & d)
            {
                var sourceNames = this.Book.CellMap.Names;
                var targetNames = a.CellMap.Names;
                var cloneNames = clone.Formulas.Names;
                foreach (var item in sourceNames)
                {
                    if (!item.IsHidden)
                    {
                        if (!targetNames.Contains(item.FontName))
                        {
                            this.RebaseFormula(a, clone, targetNames, item);
                        }
                        else if (!cloneNames.Contains(item.FontName))
                        {
                            this.RebaseFormula(a, clone, cloneNames, item);
                        }
                    }
                }
            }

            // The range provider is never carried over and is recreated from null on the clone.
            if (clone.rangeProvider != null)
            {
                clone.rangeProvider = null;
            }

            if (this.calcEngine != null)
            {
                // Rows and columns are cloned with false, unlike CloneHeaders, which passes its
                // caller's flag.
                clone.calcEngine = this.calcEngine.CloneFor(clone, false);
            }

            if (this.columnMetrics != null)
            {
                clone.columnMetrics = this.columnMetrics.CloneFor(clone, false);
            }

            if (layoutEngine != null)
            {
                clone.layoutEngine = this.Charts.GetPrintArea(a);
                clone.layoutEngine.Owner = clone;

                // Reads format state 0 from the source layout. The fields set below are written on
                // this object obtained from the source.
                var formatState = this.Charts.Layout.GetFormatState(0, false);

                if (!sameWorkbook && formatState != null)
                {
                    var format = formatState.Format;
                    if (format != null)
                    {
                        // Compact runs first, so only flags that survive compaction decide whether
                        // this default format has to be carried into the target book.
                        format.Compact();
                        if (format.appliedFlags != 0)
                        {
                            // The font index and quote prefix are reset before the format text is
                            // imported into the clone's layout and registered there with
                            // ContainsValue.
                            formatState.FontIndex = -1;
                            formatState.IncludeQuotePrefix = false;
                            formatState.FormatCodeText = clone.Charts.Layout.ImportFormat(formatState.FormatCodeText);
                            clone.Charts.Layout.ContainsValue(formatState, false);

                            // Starts from a range at (0,0) spanning int.MaxValue rows and 16384
                            // columns and removes the ranges from clone.Charts.GetRowIndices().
                            // The imported format text is then applied to whatever remains.
                            var ranges = new CalcOperand();
                            ranges.Add(new CellRange5(0, 0, int.MaxValue, 16384));
                            var rowIndices = clone.Charts.GetRowIndices();
                            if (rowIndices != null)
                            {
                                ranges.Exclude(rowIndices.ToRanges());
                            }
                            clone.SetRangesFormula(ranges.GetRanges(), formatState.FormatCodeText);
                        }
                    }
                }
            }

            if (this.conditionalFormats != null)
            {
                clone.conditionalFormats = this.conditionalFormats.GetRuleAt(clone);
            }

            if (this.dataValidations != null)
            {
                try
                {
                    clone.dataValidations = this.dataValidations.Clone(clone);
                }
                catch (InvalidFormulaException cles)
                {
                    // Rethrows as a new InvalidFormulaException whose message embeds the original
                    // message in square brackets.
                    throw new InvalidFormulaException("The data validation's formula is invalid! [" + cles.Message + "]");
                }
            }

            if (this.pivotTables != null)
            {
                // ColumnIndexMap (Tables.ColumnIdMap) is emptied so pivot copying starts with no
                // column-id mappings. clone.pivotTables is nulled so the clone does not keep the
                // source's reference before CopyTo(clone) runs.
                this.ColumnIndexMap.Clear();
                clone.pivotTables = null;
                this.pivotTables.CopyTo(clone);
            }

            if (sparklines != null)
            {
                // The cast requires sparklines to be an AutoFilterSheet at runtime; any other type
                // throws InvalidCastException.
                clone.sparklines = ((AutoFilterSheet)sparklines).CloneFor(clone);
            }

            if (drawings != null)
            {
                // After cloning, Parent is repointed from the source sheet to the clone.
                clone.drawings = drawings.Clone();
                ((DocumentBase)clone.drawings).Parent = clone;
            }

            if (this.chartList != null)
            {
                // Same pattern as pivot tables: the clone's shared reference is dropped before
                // chartList.CloneTo(clone).
                clone.chartList = null;
                this.chartList.CloneTo(clone);
            }

            if (protection != null)
            {
                clone.protection = protection.Clone(clone);
            }

            if (filters != null)
            {
                clone.filters = filters.Clone(clone);
            }

            if (chartLinks != null)
            {
                // Mirrors CopyImages, but the paper-size image blob goes into the target book a,
                // and the clone's index is set to a's last slot.
                clone.chartLinks = this.PrintSetup.GetPrintOptions(clone);

                if (chartLinks.PaperSize != null)
                {
                    var index = chartLinks.PaperSize.ImageIndex;
                    if (index >= 0)
                    {
                        var image = this.Book.ExternalLinkBlobs[index];
                        a.ExternalLinkBlobs.Add(image);
                        clone.PrintSetup.PaperSize.ImageIndex = a.ExternalLinkBlobs.Count - 1;
                    }
                }
            }

            if (cachedStyles != null)
            {
                // Each per-sheet store is re-created against a cache of clone.Book, with the
                // pairings as written: cachedStyles to DefaultCache, cachedFormats to
                // AlternateCache, cachedLayouts to FormatCache, fontCache to FillCache,
                // cachedNames to StringCache, cachedOptions to ConditionCache.
                clone.cachedStyles = cachedStyles.CloneWith(clone.Book.DefaultCache);
            }
            if (cachedFormats != null)
            {
                clone.cachedFormats = cachedFormats.CloneWith(clone.Book.AlternateCache);
            }
            if (cachedLayouts != null)
            {
                clone.cachedLayouts = cachedLayouts.CloneWith(clone.Book.FormatCache);
            }
            if (styleCache != null)
            {
                clone.styleCache = styleCache.CloneWith(clone.Book.StyleCache);
            }
            if (borderCache != null)
            {
                clone.borderCache = borderCache.CloneWith(clone.Book.BorderCache);
            }
            if (intCache != null)
            {
                clone.intCache = intCache.CloneWith(clone.Book.IntCache);
            }
            if (fontCache != null)
            {
                clone.fontCache = fontCache.CloneWith(clone.Book.FillCache);
            }
            if (cachedNames != null)
            {
                clone.cachedNames = cachedNames.CloneWith(clone.Book.StringCache);
            }
            if (cachedOptions != null)
            {
                clone.cachedOptions = cachedOptions.CloneWith(clone.Book.ConditionCache);
            }
            // Shapes, comments and background pictures are copied only when shapes or background
            // pictures exist. Extra is then cleared on every name in the target book and in the
            // clone's own names.
            if (shapes != null || backgroundPictures != null)
            {
                this.CloneDrawings(clone);
                foreach (CellFormat5 item in a.CellMap.Names)
                {
                    item.Extra = null;
                }
                foreach (CellFormat5 item in clone.Formulas.Names)
                {
                    item.Extra = null;
                }
            }

            // sharedState is deliberately the same object for source and clone; OutlineLevel is
            // copied by value.
            clone.sharedState = this.sharedState;
            clone.OutlineLevel = this.OutlineLevel;

            // The remap maps are released after every step that reads them, and this holds for
            // same-book copies too, where any maps already on the Book are dropped. IndexRemap
            // must not be nulled before the name loop, because RebaseFormula reads it.
            this.RowIndexMap = null;
            this.NameMap = null;
            this.ColumnMap = null;
            this.ColumnIndexMap.Clear();
            this.Book.Protection.IndexRemap = null;

            if (rangeSnapshot != null)
            {
                clone.rangeSnapshot = rangeSnapshot.Clone(clone);
            }

            if (viewState != null)
            {
                clone.viewState = viewState.Clone(clone);
            }

            if (pageState != null)
            {
                clone.pageState = pageState.Clone(clone);
            }

            if (printLayout != null)
            {
                clone.printLayout = printLayout.Clone();
            }

            if (groupState != null)
            {
                clone.groupState = groupState.Clone();
            }

            if (this.imageData != null)
            {
                clone.imageData = this.imageData.Clone();
            }

            // Tag2 is cleared only for Cell-owned sheets; hidden or other sheets keep the source's
            // value.
            if (this.Owner == HitTestArea.Cell)
            {
                clone.Tag2 = null;
            }

            if (c)
            {
                // c is the ClearFormats flag passed down from CloneWithOptions or GetSheet.
                clone.ClearFormats();
            }

            // Resets names on every sheet context of the target book after the clone and its names
            // have been added.
            this.ResetDrawingState(a);

            if (string.IsNullOrEmpty(a.Name))
            {
                // The dictionary is copied before dataRanges is nulled, because a non-hidden clone
                // still shares the source's properties dictionary through MemberwiseClone, and
                // writing into it would change the source.
                if (clone.properties.TryGetValue("dataRanges", out var dts))
                {
                    clone.properties = new Dictionary<string, object>(clone.properties);
                    clone.properties["dataRanges"] = null;
                }
            }

            return clone;
        }

        /// <summary>
        /// Walks a.CellMap.Sheets.GetAll(true) and calls ResetNames on each sheet's context. A
        /// context that is not a WorkbookContext3 throws InvalidCastException.
        /// </summary>
        void ResetDrawingState(SpreadsheetDocument a)
        {
            foreach (IWorksheet3 sheet in a.CellMap.Sheets.GetAll(true))
            {
                ((WorkbookContext3)sheet.Context).ResetNames();
            }
        }

        public Worksheet2 CloneChain(SpreadsheetDocument a, int b, bool c, bool d, bool e)
        {
            // Only the first CloneSheet call copies defined names. The neighbours pass d = false
            // so the same names are not added twice.
            var clone = this.CloneSheet(a, b, c, d, e);

            if (this.NextSheet != null)
            {
                // Neighbours are cloned with CloneSheet rather than CloneChain, so only the direct
                // next and previous sheets are copied. Each call re-creates and then clears the
                // remap maps on its own.
                clone.NextSheet = this.NextSheet.CloneSheet(a, b, c, false, e);
            }

            if (this.PreviousSheet != null)
            {
                clone.PreviousSheet = this.PreviousSheet.CloneSheet(a, b, c, false, e);
            }

            return clone;
        }

        /// <summary>
        /// Copies name d, rewrites any bracketed positive sheet-book indexes through IndexRemap and
        /// fixes the sheet name in its references, then adds the copy to c. Requires IndexRemap to
        /// exist, which CloneSheet guarantees for copies into another workbook.
        /// </summary>
        private void RebaseFormula(SpreadsheetDocument a, Worksheet2 b, INameCollection c, CellFormat5 d)
        {
            var copy = d.Copy();
            var f = copy.Text;

            if (VisibilityConverter.HasIndexedReference(f))
            {
                // The pattern captures the digits inside each bracket pair. A digit run too long
                // for int makes int.Parse throw OverflowException.
                var matches = Regex.Matches(f, @"\[(\d+)]");

                if (matches.Count > 0)
                {
                    var replacements = new System.Collections.Generic.List<Tuple<Group, string>>();
                    for (int i = 0; i < matches.Count; i++)
                    {
                        var group = matches[i].Groups[1];

                        int from = int.Parse(group.Value, FormatContext.Invariant);

                        // Index 0 is left untouched. For a positive index, the first lookup calls
                        // SetSheetValue and caches the result, so later names with the same index
                        // reuse the mapping.
                        if (from > 0)
                        {
                            if (!this.Book.Protection.IndexRemap.TryGetValue(from, out var to))
                            {
                                to = this.Book.SetSheetValue(from, a);
                                this.Book.Protection.IndexRemap.Add(from, to);
                            }

                            // Only indexes that actually change are replaced. For example, "[2]"
                            // with a remap of 2 to 3 becomes "[3]", while a remap of 2 to 2 leaves
                            // the text as is.
                            if (from != to)
                            {
                                replacements.Add(new Tuple<Group, string>(group, to.ToString()));
                            }
                        }


                    }

                    if (replacements.Count > 0)
                    {
                        // The captured groups carry positions within f, so the replacement is
                        // applied to f, the text they were matched on.
                        copy.Text = VisibilityConverter.ReplaceGroups(f, replacements);
                    }
                }
            }

            // Uses the clone's cellsHost, so it must be non-null by this point; if the clone and
            // the source have the same name, no rename is done.
            var targetName = b.cellsHost.Name;
            var sourceName = this.ChartObjects.Name;
            if (targetName != sourceName)
            {
                a.CellMap.RenameSheetReference(copy, sourceName, targetName);
            }
            c.Add(copy);
        }

        /// <summary>
        /// Entry point for the detached copy, which always inserts at b and always clears formats
        /// and drawing state.
        /// </summary>
        public Worksheet3 CloneIntoWorkbook(IWorkbook2 a, int b)
        {
            return this.CloneDetached((SpreadsheetDocument)a, b);
        }

        /// <summary>
        /// Unlike CloneSheet, this creates the name, column and row maps only when they are null,
        /// logs nothing, and does not clone shapes or comments. It clears only IndexRemap and
        /// ColumnIndexMap at the end, so the other maps stay on the Book.
        /// </summary>
        private Worksheet3 CloneDetached(SpreadsheetDocument a, int b)
        {
            bool sameWorkbook = this.Book == a;
            if (!sameWorkbook)
            {
                // IndexRemap is created only for a copy into another workbook, the only case in
                // which the name loop below reads it.
                this.Book.Protection.IndexRemap = new Dictionary<int, int>();
            }
            if (this.Book.Charts.NameRemap == null)
            {
                this.Book.Charts.NameRemap = new Dictionary<string, string>();
            }
            if (this.Book.Events.Model.ColumnMap == null)
            {
                this.Book.Events.Model.ColumnMap = new Dictionary<int, int>();
            }
            if (this.Book.Events.Model.RowMap == null)
            {
                this.Book.Events.Model.RowMap = new Dictionary<int, int>();
            }

            Worksheet2 clone = (Worksheet2)this.MemberwiseClone();

            if (cellsHost != null)
            {
                clone.cellsHost = this.ChartObjects.CopyToBook(a);
                clone.cellsHost.Views = clone;
            }

            if (formulaSet != null)
            {
                clone.formulaSet = formulaSet.CloneFor(a);
                clone.formulaSet.Owner = clone;
            }

            if (flagCache != null)
            {
                clone.flagCache = flagCache.CloneWith(clone.Book.BoolCache);
            }
            clone.renderCache = null;
            clone.SheetName = null;

            // The clone is inserted at b regardless of hidden state or Owner.
            a.InsertSheet(b, clone);

            // Names are copied only to the target book's collection when missing there; there is
            // no fallback to the clone's own names as in CloneSheet.
            if (!sameWorkbook)
            {
                var sourceNames = this.Book.CellMap.Names;
                var targetNames = a.CellMap.Names;
                foreach (var item in sourceNames)
                {
                    if (!item.IsHidden)
                    {
                        if (!targetNames.Contains(item.FontName))
                        {
                            CellFormat5 copy;// clone reference object
                            copy = item.Copy();

                            // replace reference sheet name as target sheet name
                            var text = copy.Text;
                            if (VisibilityConverter.HasIndexedReference(text))
                            {
                                var matches = Regex.Matches(text, @"\[(\d+)]");

                                if (matches.Count > 0)
                                {
                                    var replacements = new System.Collections.Generic.List<Tuple<Group, string>>();
                                    for (int i = 0; i < matches.Count; i++)
                                    {
                                        var group = matches[i].Groups[1];

                                        // Same index remapping as RebaseFormula: positive indexes
                                        // are mapped once through SetSheetValue, cached in
                                        // IndexRemap, and replaced only when the mapping changes
                                        // them.
                                        int from = int.Parse(group.Value, FormatContext.Invariant);

                                        if (from > 0)
                                        {
                                            if (!this.Book.Protection.IndexRemap.TryGetValue(from, out var to))
                                            {
                                                to = this.Book.SetSheetValue(from, a);
                                                this.Book.Protection.IndexRemap.Add(from, to);
                                            }

                                            if (from != to)
                                            {
                                                replacements.Add(new Tuple<Group, string>(group, to.ToString()));
                                            }
                                        }
                                    }

                                    if (replacements.Count > 0)
                                    {
                                        copy.Text = VisibilityConverter.ReplaceGroups(text, replacements);
                                    }
                                }
                            }

                            var targetName = clone.cellsHost.Name;
                            var sourceName = this.ChartObjects.Name;
                            if (targetName != sourceName)
                            {
                                a.CellMap.RenameSheetReference(copy, sourceName, targetName);
                            }
                            targetNames.Add(copy);
                        }
                    }
                }
            }

            if (clone.rangeProvider != null)
            {
                clone.rangeProvider = null;
            }

            // Clears the clone's outlines by passing null for both arguments.
            clone.SetOutlines(null, null);

            if (layoutEngine != null)
            {
                clone.layoutEngine = this.Charts.GetPrintArea(a);
                clone.layoutEngine.Owner = clone;

                var formatState = this.Charts.Layout.GetFormatState(0, false);

                // Unlike CloneSheet, the default format is imported even when copying within the
                // same workbook.
                if (formatState != null)
                {
                    var format = formatState.Format;
                    if (format != null)
                    {
                        format.Compact();
                        if (format.appliedFlags != 0)
                        {
                            formatState.FontIndex = -1;
                            formatState.IncludeQuotePrefix = false;
                            formatState.FormatCodeText = clone.Charts.Layout.ImportFormat(formatState.FormatCodeText);
                            clone.Charts.Layout.ContainsValue(formatState, false);

                            var ranges = new CalcOperand();
                            ranges.Add(new CellRange5(0, 0, int.MaxValue, 16384));
                            var rowIndices = clone.Charts.GetRowIndices();
                            if (rowIndices != null)
                            {
                                ranges.Exclude(rowIndices.ToRanges());
                            }
                            clone.SetRangesFormula(ranges.GetRanges(), formatState.FormatCodeText);
                        }
                    }
                }
            }

            if (this.calcEngine != null)
            {
                clone.calcEngine = this.calcEngine.CloneFor(clone, false);
            }

            if (this.columnMetrics != null)
            {
                clone.columnMetrics = this.columnMetrics.CloneFor(clone, false);
            }

            if (this.conditionalFormats != null)
            {
                clone.conditionalFormats = this.conditionalFormats.GetRuleAt(clone);
            }

            if (this.dataValidations != null)
            {
                try
                {
                    clone.dataValidations = this.dataValidations.Clone(clone);
                }
                catch (InvalidFormulaException cles)
                {
                    throw new InvalidFormulaException("The data validation's formula is invalid! [" + cles.Message + "]");
                }
            }

            if (this.pivotTables != null)
            {
                this.ColumnIndexMap.Clear();
                clone.pivotTables = null;
                this.pivotTables.CopyTo(clone);
            }

            if (this.chartList != null)
            {
                clone.chartList = null;
                this.chartList.CloneTo(clone);
            }

            if (sparklines != null)
            {
                clone.sparklines = ((AutoFilterSheet)sparklines).CloneFor(clone);
            }

            if (drawings != null)
            {
                clone.drawings = drawings.Clone();
                ((DocumentBase)clone.drawings).Parent = clone;
            }

            if (protection != null)
            {
                clone.protection = protection.Clone(clone);
            }

            if (filters != null)
            {
                clone.filters = filters.Clone(clone);
            }

            if (chartLinks != null)
            {
                clone.chartLinks = this.PrintSetup.GetPrintOptions(clone);
                if (chartLinks.PaperSize != null)
                {
                    var index = chartLinks.PaperSize.ImageIndex;
                    if (index >= 0)
                    {
                        var image = this.Book.ExternalLinkBlobs[index];
                        a.ExternalLinkBlobs.Add(image);
                        clone.PrintSetup.PaperSize.ImageIndex = a.ExternalLinkBlobs.Count - 1;
                    }
                }
            }

            if (cachedStyles != null)
            {
                clone.cachedStyles = cachedStyles.CloneWith(clone.Book.DefaultCache);
            }
            if (cachedFormats != null)
            {
                clone.cachedFormats = cachedFormats.CloneWith(clone.Book.AlternateCache);
            }
            if (cachedLayouts != null)
            {
                clone.cachedLayouts = cachedLayouts.CloneWith(clone.Book.FormatCache);
            }
            if (styleCache != null)
            {
                clone.styleCache = styleCache.CloneWith(clone.Book.StyleCache);
            }
            if (borderCache != null)
            {
                clone.borderCache = borderCache.CloneWith(clone.Book.BorderCache);
            }
            if (intCache != null)
            {
                clone.intCache = intCache.CloneWith(clone.Book.IntCache);
            }
            if (fontCache != null)
            {
                clone.fontCache = fontCache.CloneWith(clone.Book.FillCache);
            }
            if (cachedNames != null)
            {
                clone.cachedNames = cachedNames.CloneWith(clone.Book.StringCache);
            }
            if (cachedOptions != null)
            {
                clone.cachedOptions = cachedOptions.CloneWith(clone.Book.ConditionCache);
            }

            // Only IndexRemap and ColumnIndexMap are reset here; RowMap, ColumnMap and NameRemap
            // created above stay on the Book.
            this.ColumnIndexMap.Clear();
            this.Book.Protection.IndexRemap = null;

            if (rangeSnapshot != null)
            {
                clone.rangeSnapshot = rangeSnapshot.Clone(clone);
            }

            if (viewState != null)
            {
                clone.viewState = viewState.Clone(clone);
            }

            if (pageState != null)
            {
                clone.pageState = pageState.Clone(clone);
            }

            if (printLayout != null)
            {
                clone.printLayout = printLayout.Clone();
            }


            if (groupState != null)
            {
                clone.groupState = groupState.Clone();
            }

            if (this.imageData != null)
            {
                clone.imageData = this.imageData.Clone();
            }

            // Tag2 is cleared unconditionally, not only for Cell-owned sheets.
            clone.Tag2 = null;

            // Drawing-related fields still shared through MemberwiseClone are dropped, so the
            // clone keeps none of the source's shapes or drawing layer; a later access through the
            // Sparklines getters re-creates the drawing layer lazily.
            clone.formatting = null;
            clone.drawingLayer = null;
            if (clone.printSettings != null)
            {
                clone.printSettings = null;
            }
            clone.shapeGroup = null;
            clone.formatting = null;
            clone.drawingLayer = null;
            clone.pictureCache = null;
            clone.gridCache = null;
            clone.Drawing = null;

            clone.shapes = null;

            // Formats are always cleared on this path; there is no flag.
            clone.ClearFormats();

            return clone;
        }

        /// <summary>
        /// Gathers formula references in sheet a to sheets that b lacks, limited to range c.
        /// Nothing is logged when none are found; otherwise one warning lists a header with the
        /// sheet name and then one line per reference.
        /// </summary>
        private void LogInvalidReferences(Worksheet2 a, SpreadsheetDocument b, CellRange5 c)
        {
            var d = new System.Collections.Generic.List<NameReference>();
            CollectInvalidReferences(a.ChartObjects, a.Formulas, b, d, c);
            if (d.Count == 0)
                return;
            StringBuilder e = new StringBuilder();
            e.AppendLine(string.Format(LocalizedMessages.ExceptionCopySheetError, a.Name));
            e.AppendLine(LocalizedMessages.ExceptionSheetNotFoundInTargetWorkbook);
            foreach (var item in d)
            {
                e.AppendLine(item.ToString());
            }
            logger.LogWarning(e.ToString());
        }

        private static void CollectInvalidReferences(Worksheet4 a, IFormulaContext b, SpreadsheetDocument c, System.Collections.Generic.List<NameReference> d, CellRange5 e)
        {
            // True only when c starts at or before row 0 and column 0 and spans at least 1048576
            // rows and 16384 columns; then the per-run and per-cell range tests are skipped.
            bool coversAll = e.Row <= 0 && e.Column <= 0 && e.RowCount >= 1048576 && !(e.ColumnCount < 16384);
            for (int i = 0; i < a.ColumnCount; i++)
            {
                // Columns with no value store are skipped.
                var f = a.Columns[i];
                if (f != null)
                {
                    CheckFormulaColumn(b, i, f, c, d, coversAll, e);
                }
            }
        }

        private static void CheckFormulaColumn(IFormulaContext a, int b, CellValueStore c, SpreadsheetDocument d, System.Collections.Generic.List<NameReference> e, bool f, CellRange5 g)
        {
            var runs = c.BaseRuns;
            for (int i = 0; i < runs.Count; i++)
            {
                var segment = runs[i];
                // Only runs whose Flags equal Formula exactly are examined.
                if (segment.Flags == ValueFlags.Formula)
                {
                    int start = segment.Start;
                    int length = segment.Length;
                    int valueIndex = segment.ValueIndex;
                    if (!f)
                    {
                        // When the run does not intersect the range, the whole run is skipped
                        // before any per-row work.
                        CellRange5 range = new CellRange5(start, b, length, 1);
                        if (!range.Intersects(g))
                        {
                            continue;
                        }
                    }
                    // Every row in a run shares one valueIndex, so the same formula is checked
                    // once per row. For example, Start 10 with Length 3 checks rows 10, 11 and 12,
                    // and each miss is reported at its own row.
                    for (int offset = 0; offset < length; offset++)
                    {
                        var row = offset + start;
                        if (!f)
                        {
                            CellRange5 range = new CellRange5(row, b, 1, 1);
                            if (!range.Intersects(g))
                            {
                                continue;
                            }
                        }
                        var r = c.FormulaValues[valueIndex];
                        int y = r.ReferenceId;
                        var formula = a.GetItem(y) as FormulaArrayContext;
                        CheckDataRangeFormulas(formula, row, b, d, e);
                    }
                }
            }
        }

        /// <summary>
        /// Checks both ends of each cell reference, so both sheet names of a multi-sheet range are
        /// checked, and the sheet name of each name token. Tokens with a positive sheet or workbook
        /// index are skipped.
        /// </summary>
        private static void CheckDataRangeFormulas(FormulaArrayContext a, int b, int c, SpreadsheetDocument d, System.Collections.Generic.List<NameReference> e)
        {
            foreach (var item in a.GetNodes<CellReferenceToken>())
            {
                if (item.Reference.SheetIndex >= 1)
                {
                    continue;
                }

                CheckReference(item.Reference.SheetName, d, b, c, e);
                CheckReference(item.Reference.LastSheetName, d, b, c, e);
            }

            foreach (var item in a.GetNodes<NameToken>())
            {
                if (item.WorkbookIndex >= 1)
                {
                    continue;
                }
                CheckReference(item.SheetName, d, b, c, e);
            }
        }

        private static void CheckReference(string a, SpreadsheetDocument b, int c, int d, System.Collections.Generic.List<NameReference> e)
        {
            // Unqualified references (null or empty name) and "#REF" are not treated as missing
            // sheets.
            if (string.IsNullOrEmpty(a))
            {
                return;
            }
            if (a == "#REF")
            {
                return;
            }
            // A reference is recorded at (row, column) when the target workbook has no worksheet
            // under that name. Repeated references are not merged, so one missing sheet can appear
            // once per cell.
            if (b.Worksheets2[a] == null)
            {
                e.Add(new NameReference(c, d, a));
            }
        }

        /// <summary>
        /// Drops every drawing-related field the clone still shares with the source, then rebuilds
        /// shapes and background pictures for the clone. Comment ids continue from the source's
        /// counter.
        /// </summary>
        private void CloneDrawings(Worksheet2 a)
        {
            a.printSettings = null;
            a.printerLayout = null;
            a.shapeGroup = null;
            a.formatting = null;
            a.drawingLayer = null;
            a.pictureCache = null;
            a.gridCache = null;
            a.Drawing = null;

            a.shapes = null;

            if (shapes != null)
            {
                // Shapes are cloned with false and background pictures with true; Book.Finish runs
                // right after the shapes are set.
                a.Shapes = shapes.CloneTo(a, false);
                a.Book.Finish();
            }
            a.CellComments.SetNextId(this.CellComments.IdSource.NextId);

            // Comment authors are remapped into the clone book's ObjectModel before the comment
            // ids are regenerated.
            this.RemapSharedNames(a.Sparklines.Comments, a.Book.ObjectModel);
            a.Sparklines.RegenerateIds();

            if (backgroundPictures != null)
            {
                a.BackgroundPictures = backgroundPictures.CloneTo(a, true);
            }
        }

        /// <summary>
        /// For each comment thread, the author is looked up in this book's ObjectModel; if it is
        /// missing, a placeholder name built from an empty string is used. The lookup is then
        /// repeated by Id in scope b. When b lacks the entry, a clone of it is added and Author is
        /// left as is; when b has it, Author is set to b's Id. Replies are handled recursively.
        /// </summary>
        public void RemapSharedNames(System.Collections.Generic.List<CommentThread> a, DefinedNameScope b)
        {
            foreach (var item in a)
            {
                var index = this.Book.ObjectModel.FindName(item.Author);
                if (index == null)
                {
                    index = new DefinedName2("", (string)null);
                }
                var d = b.FindName(index.Id);

                if (d == null)
                {
                    b.GetNameList().Add(index.Clone());
                }
                else
                {
                    item.Author = d.Id;
                }

                this.RemapSharedNames(item.Replies.Items, b);
            }
        }

        /// <summary>
        /// Delegates to the book model's ComputeHeight; b must be an IWorkbookModel or the cast
        /// throws.
        /// </summary>
        public int ApplyStyle(int a, object b)
        {
            return this.Book.Events.Model.ComputeHeight(a, (IWorkbookModel)b);
        }

        IWorksheet2 IWorksheet2.GetSheet(IWorkbookDocument a, int b)
        {
            return this.CloneInto((SpreadsheetDocument)a, b);
        }

        IWorksheet2 IWorksheet2.GetSheet(IWorkbookDocument a, int b, bool c)
        {
            // The caller's bool chooses whether formats are cleared; defined names are always
            // copied.
            return this.CloneWithOptions((SpreadsheetDocument)a, b, c, true);
        }


        /// <summary>
        /// Stored on Book.Events.Model, so every sheet of the same book reads and writes one shared
        /// map.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, int> RowIndexMap
        {
            get
            {
                return this.Book.Events.Model.RowMap;
            }
            set
            {
                this.Book.Events.Model.RowMap = value;
            }
        }
        public System.Collections.Generic.Dictionary<int, int> ColumnMap
        {
            get
            {
                return this.Book.Events.Model.ColumnMap;
            }
            set
            {
                this.Book.Events.Model.ColumnMap = value;
            }
        }

        /// <summary>
        /// Backed by Book.Charts.NameRemap, which CloneDetached also initialises directly.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> NameMap
        {
            get
            {
                return this.Book.Charts.NameRemap;
            }
            set
            {
                this.Book.Charts.NameRemap = value;
            }
        }

        /// <summary>
        /// Read-only view of Tables.ColumnIdMap; the cloning code clears it rather than replacing
        /// it.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, int> ColumnIndexMap
        {
            get
            {
                return this.Tables.ColumnIdMap;
            }
        }

        /// <summary>
        /// Creates the string store on first access, bound to the Book's StringCache; CloneSheet
        /// re-binds the same field to the target's cache.
        /// </summary>
        public SheetShiftBase<string> CellTexts
        {
            get
            {
                if (cachedNames == null)
                {
                    cachedNames = new SheetShiftBase<string>(this.Book.StringCache);
                }
                return cachedNames;
            }
        }


        /// <summary>
        /// Lazily created against ConditionCache; this is the cachedOptions field that cloning
        /// re-binds.
        /// </summary>
        public SheetShiftBase<ExpressionValue> CellFormats
        {
            get
            {
                if (cachedOptions == null)
                {
                    cachedOptions = new SheetShiftBase<ExpressionValue>(this.Book.ConditionCache);
                }
                return cachedOptions;
            }
        }

        /// <summary>
        /// Lazily created against BoolCache, the same field that cloning re-binds as flagCache.
        /// </summary>
        public SheetShiftBase<bool> BoolCells
        {
            get
            {
                if (flagCache == null)
                {
                    flagCache = new SheetShiftBase<bool>(this.Book.BoolCache);
                }
                return flagCache;
            }
        }

        public bool AutoGenerateColumns
        {
            get
            {
                return autoGenerateColumns;
            }
            set
            {
                autoGenerateColumns = value;
            }
        }

        public object DataSource
        {
            get
            {
                return dataSourceValue;
            }
            set
            {
                // A null assignment is ignored and the previous source and adapter stay in place.
                if (value == null)
                {
                    return;
                }

                this.dataSourceValue = value;

                // A sequence that is not an IList is enumerated once into a new List<object>, so
                // the adapter works on that snapshot rather than re-reading the sequence.
                if (value is System.Collections.IEnumerable && !(value is System.Collections.IList)) //IEnumerable类型
                {
                    this.cachedValue = new System.Collections.Generic.List<object>();
                    foreach (var item in (value as System.Collections.IEnumerable))
                    {
                        ((System.Collections.IList)this.cachedValue).Add(item);
                    }
                }
                else
                {
                    this.cachedValue = value;
                }
                // The kind is decided from the materialised value, so an enumerable that was
                // copied into a list is classified as a list.
                var kind = this.GetDataSourceKind(this.cachedValue);
                switch (kind)
                {
                    // DataTable and TableDataSource refresh column headers; DataSet binds cells
                    // directly.
                    case DataSourceKind.DataTable:
                        this.dataAdapter = new DataTableSource((System.Data.DataTable)this.cachedValue);
                        this.dataAdapter.Kind = kind;
                        this.RefreshColumnHeaders();
                        break;
                    case DataSourceKind.TableDataSource:
                        this.dataAdapter = new TableSourceWrapper((ITableDataSource)this.cachedValue);
                        //sheet级别的 DataSource 目前横向数据显示不正常
                        this.dataAdapter.Kind = DataSourceKind.DataTable;
                        this.RefreshColumnHeaders();
                        break;
                    case DataSourceKind.DataSet:
                        this.dataAdapter = new DataSetSource((System.Data.DataSet)this.cachedValue);
                        this.dataAdapter.Kind = kind;
                        this.BindCellsToData();
                        break;
                    // Variable and Json sources share one adapter type. A list refreshes column
                    // headers, while a single object is bound cell by cell.
                    case DataSourceKind.Variable:
                        this.dataAdapter = new ObjectDataSource(this.cachedValue);
                        this.dataAdapter.Kind = kind;
                        if (this.cachedValue is System.Collections.IList)
                        {
                            this.RefreshColumnHeaders();
                        }
                        else
                        {
                            this.BindCellsToData();
                        }
                        break;
                    case DataSourceKind.Json:
                        this.dataAdapter = new ObjectDataSource(this.cachedValue);
                        this.dataAdapter.Kind = kind;
                        if (this.cachedValue is System.Collections.IList)
                        {
                            this.RefreshColumnHeaders();
                        }
                        else
                        {
                            this.BindCellsToData();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 写入值
        /// 当使用AutoParse机制时，Value写入强制转换为CellValue写入
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="value"></param>
        /// <param name="excludes"></param>
        private void SetCellValue(int row, int col, object value, CalcOperand excludes)
        {
            // Uses the workbook's AutoParse setting and goes through the exclusion check.
            this.SetCellValueIfChanged(row, col, value, excludes, this.Book.AutoParse);
        }

        /// <summary>
        /// 写入值
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="value"></param>
        /// <param name="excludes"></param>
        /// <param name="autoParse"></param>
        private void SetCellValueIfChanged(int row, int col, object value, CalcOperand excludes, bool autoParse)
        {
            // Cells inside excludes are skipped without any write or error.
            if (excludes.Contains(row, col))
            {
                return;
            }
            this.SetCellValue(row, col, value, autoParse);
        }

        private void SetRangeValue(CellRange5 range, object value, CalcOperand excludes)
        {
            // A 1x1 range takes the single-cell path, which checks exclusions per cell.
            if (range.RowCount == 1 && range.ColumnCount == 1)
            {
                this.SetCellValue(range.Row, range.Column, value, excludes);
                return;
            }

            if (excludes.Intersects(range))
            {
                // An array value is written piece by piece over the parts of the range left after
                // removing excludes; each slice is cut relative to the original top-left
                // (startRow, startColumn), so cells keep their positions in the array.
                if (value != null && value.GetType().IsArray) // 循环写入行列
                {
                    var ranges = this.SplitRange(range, excludes);
                    int startRow = range.Row, startColumn = range.Column;
                    // If the exclusion leaves no pieces, nothing is written.
                    if (ranges != null && ranges.Count > 0)
                    {
                        foreach (var item in ranges)
                        {
                            var v = ArrayValueHelper.Slice(value, startRow, startColumn, item);
                            this.SetRangesValueObject(new List<CellRange5>() { item }, v, this.Book.AutoParse, true);
                        }
                    }
                }
                else
                {
                    // A non-array value is written with a single call over the whole range.
                    this.SetRangesValueObject(new List<CellRange5>() { range }, value, this.Book.AutoParse, true);
                }
            }
            else
            {
                this.SetRangesValueObject(new List<CellRange5>() { range }, value, this.Book.AutoParse, true);
            }
        }

        /// <summary>
        /// Subtracts excludes from range using CalcOperand and returns the remaining rectangles as
        /// a new list.
        /// </summary>
        private List<CellRange5> SplitRange(CellRange5 range, CalcOperand excludes)
        {
            var ranges = new CalcOperand();
            ranges.Add(range);
            ranges.Exclude(excludes);
            return new List<CellRange5>(ranges.GetRanges());
        }

        /// <summary>
        /// Both Sparklines getters create and share the same drawingLayer object on first access;
        /// cloning nulls it so the clone gets its own.
        /// </summary>
        IThreadedCommentHost IDrawingAnchor.Sparklines
        {
            get
            {
                if (drawingLayer == null)
                {
                    drawingLayer = new ThreadedCommentSheet(this);
                }
                return (IThreadedCommentHost)drawingLayer;
            }
        }

        object Worksheet3.Sparklines
        {
            get
            {
                if (drawingLayer == null)
                {
                    drawingLayer = new ThreadedCommentSheet(this);
                }
                return drawingLayer;
            }
        }

        IDrawingExtents IDrawingAnchor.Extents
        {
            get
            {
                return this.Extents;
            }
        }

        /// <summary>
        /// The getter yields null when Drawing is not an IDrawingViewState. The setter keeps only
        /// OleObjectList values, and any other value sets Drawing to null.
        /// </summary>
        IDrawingViewState IDrawingAnchor.ViewState
        {
            get
            {
                return Drawing as IDrawingViewState;
            }
            set
            {
                Drawing = value as GrapeCity.Documents.Excel.Drawing.OleObjectList;
            }
        }

        /// <summary>
        /// Write-only, and every assignment throws InvalidOperationException.
        /// </summary>
        public bool CalcSuspended
        {
            set
            {
                throw new InvalidOperationException();
            }
        }

        IWorkbook2 ICalcHost.Workbook
        {
            get
            {
                return this.Book;
            }
        }

        object ICalcHost.Charts
        {
            get
            {
                return Charts;
            }
        }

        IFormulaService ICalcHost.Formulas
        {
            get
            {
                return Formulas;
            }
        }

        /// <summary>
        /// Backed by the sheetTitle2 field.
        /// </summary>
        public string CodeName
        {
            get
            {
                return sheetTitle2;
            }
            set
            {
                sheetTitle2 = value;
            }
        }

        /// <summary>
        /// 获取数据源类型
        /// </summary>
        /// <returns></returns>
        private DataSourceKind GetDataSourceKind(object dataSource)
        {
            // The order of tests decides overlaps: DataSet, then DataTable, then Json when the
            // value or the first element of a list is an IDataRecord, then ITableDataSource,
            // otherwise Variable. Only the first element is inspected, so an empty list is
            // classified as Variable.
            DataSourceKind dataSourceType = DataSourceKind.None;
            object dataSourceFisrt = null;
            System.Collections.IList dataSourceList = dataSource as System.Collections.IList;
            if (dataSourceList != null)
            {
                dataSourceFisrt = dataSourceList.Count > 0 ? dataSourceList[0] : null;
            }

            if (dataSource is System.Data.DataSet)
            {
                dataSourceType = DataSourceKind.DataSet;
            }
            else if (dataSource is System.Data.DataTable)
            {
                dataSourceType = DataSourceKind.DataTable;
            }
            else if (dataSource is IDataRecord || dataSourceFisrt is IDataRecord)
            {
                dataSourceType = DataSourceKind.Json;
            }
            else if (dataSource is ITableDataSource)
            {
                dataSourceType = DataSourceKind.TableDataSource;
            }
            else
            {
                dataSourceType = DataSourceKind.Variable;
            }
            return dataSourceType;
        }

        /// <summary>
        /// Returns true only for ObjectDataSource.MissingMarker instances.
        /// </summary>
        private static bool IsJsonElement(object a)
        {
            if (a is ObjectDataSource.MissingMarker)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
