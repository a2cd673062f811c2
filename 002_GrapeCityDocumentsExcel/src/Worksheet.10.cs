/*
 * Turns delimited text into typed cell values, stores sheet picture bytes, copies worksheets
 * within or across workbooks, and exposes bound data sources and value-setting helpers. ParseCell
 * routes each text slice either to formula storage, to a caller-supplied CSV parser through
 * ApplyCsvValue and ParseValue, or to the built-in chain in SetParsedValue (number, value,
 * boolean, error, then shared string). Cloning starts with MemberwiseClone and then replaces each
 * reference field the copy must not share. Around that copy it fills translation maps that live on
 * the source workbook's style table, string table and formula store, and sets them back to null at
 * the end. CollectInvalidReferences and its helpers walk formula cells to report sheet names that
 * the target workbook lacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext,
        IDrawingHost, IDrawingHost2, FilterContext
    {
        /// <summary>
        /// Puts one field into the grid. The field is s[valueStartIndex..valueEndIndex], and both
        /// ends are inclusive.
        /// </summary>
        private void ParseCell(int rowIndex, int columnIndex, char[] s,
            int valueStartIndex, int valueEndIndex, ParseOptions settings, FormatContext context, CalcEngine2 grid)
        {
            // An empty field has valueEndIndex one less than valueStartIndex (for example start 5,
            // end 4), so the cell is left untouched.
            if (valueEndIndex - valueStartIndex < 0)
                return;
            // The length is end - start + 1, so start 5 and end 7 give the three characters at 5,
            // 6 and 7.
            ReadOnlySpan<char> text = s.AsSpan(valueStartIndex, valueEndIndex - valueStartIndex + 1);
            // Formula parsing is chosen only when it is enabled and the field begins with '='. If
            // SetFormula throws, the empty catch lets the same text fall through and be stored as
            // an ordinary value.
            if (settings.ParseFormula && text[0] == '=')
            {
                string formulaString = text.ToString();
                try
                {
                    // NUL characters are stripped before the formula is handed to the engine. The
                    // value paths below strip them as well.
                    formulaString = formulaString.Replace("\0", "");
                    grid.SetFormula(rowIndex, columnIndex, formulaString, false, false);
                    return;
                }
                catch (Exception)
                {
                }
            }
            // The grid's column count grows to cover the target column, so writing column 7 into a
            // 5-column grid makes it 8 columns wide.
            if (columnIndex >= grid.ColumnCount)
                grid.ColumnCount = columnIndex + 1;
            // A user-supplied Parser takes over the whole typing decision. Without one, the fixed
            // built-in order is used.
            if (settings.Parser != null)
            {
                ApplyCsvValue(rowIndex, columnIndex, s, valueStartIndex, valueEndIndex, settings, context, grid, text);
                return;
            }
            SetParsedValue(rowIndex, columnIndex, s, valueStartIndex, valueEndIndex, settings, context, grid, text);
        }

        /// <summary>
        /// Tries the types in order: numbers from NumberParser when AutoParse is set, then values
        /// from valueParser when AutoParseValue is set. After those come the boolean literals, then
        /// error text, and last a shared-string entry.
        /// </summary>
        private void SetParsedValue(int rowIndex, int columnIndex, char[] s, int valueStartIndex, int valueEndIndex,
            ParseOptions settings, FormatContext context, CalcEngine2 grid, ReadOnlySpan<char> text)
        {
            string numberFormat = null;
            double d;
            // The || short-circuits, so valueParser runs only when NumberParser was not tried or
            // did not succeed. Whichever parser succeeds supplies both the number and its format.
            if (settings.AutoParse && NumberParser.TryParse(s, valueStartIndex, valueEndIndex, out d, out numberFormat, context)
                || settings.AutoParseValue && valueParser.TryParse(s, valueStartIndex, valueEndIndex, out d, out numberFormat, context))
            {
                if (columnIndex >= grid.ColumnCount)
                    grid.ColumnCount = columnIndex + 1;
                grid.SetNumber(rowIndex, columnIndex, d, 1);
            }
            else
            {
                bool b;
                if (TryParseBoolean(text, out b))
                {
                    grid.SetBool(rowIndex, columnIndex, b, 1);
                }
                else
                {
                    CalcError err;
                    if (ErrorText.TryParse(text, out err))
                    {
                        grid.SetError(rowIndex, columnIndex, err, 1);
                    }
                    else
                    {
                        // Text that matched nothing else is interned in the shared string table,
                        // and the cell keeps only the returned index.
                        string sText = text.ToString().Replace("\0", string.Empty);
                        int sx = grid.SharedStrings.GetIndex(sText, false, false);
                        grid.SetStringIndex(rowIndex, columnIndex, sx, 1);
                    }
                }
            }
            // A format is written only when one was produced, applying formats is enabled, and it
            // differs from defaultFormat. Plain numbers and non-numeric values therefore add no
            // format entry.
            if (!string.IsNullOrEmpty(numberFormat) && settings.ApplyNumberFormat
                && !numberFormat.Equals(defaultFormat))
                SetNumberFormat(rowIndex, columnIndex, numberFormat);
        }

        /// <summary>
        /// Offers each field to the caller's CsvParser. The built-in ParseValue result is passed in
        /// as the starting value, and the parser may replace the value and the number format on the
        /// result object.
        /// </summary>
        private void ApplyCsvValue(int rowIndex, int columnIndex, char[] s, int valueStartIndex, int valueEndIndex,
            ParseOptions settings, FormatContext context, CalcEngine2 grid, ReadOnlySpan<char> text)
        {
            // The context carries the row, the column and the NUL-free text. That same text is the
            // string ParseValue falls back to.
            CsvParseContext csvParseContext = new CsvParseContext(rowIndex, columnIndex,
                text.ToString().Replace("\0", string.Empty));
            object val;
            string numberFormat;
            val = ParseValue(settings, s, valueStartIndex, valueEndIndex, csvParseContext.Text, context, out numberFormat);
            CsvParseResult result = new CsvParseResult(val, numberFormat);
            // The user parser runs after the default parse, so it sees the proposed value and
            // format and can keep or override them.
            settings.Parser.Parse(result, csvParseContext);
            // A null Value on the result means the parser declined, and the built-in value is
            // kept.
            object val2 = result.Value ?? val;

            if (val2 is double || val2 is int || val2 is short || val2 is sbyte || val2 is long
                || val2 is uint || val2 is ushort || val2 is byte || val2 is ulong || val2 is float || val2 is decimal)
                grid.Columns[columnIndex].SetCachedNumber(rowIndex, Convert.ToDouble(val2), 1);
            else if (val2 is bool)
                grid.SetBool(rowIndex, columnIndex, (bool)val2, 1);
            else if (val2 is CalcError)
                grid.SetError(rowIndex, columnIndex, (CalcError)val2, 1);
            else if (val2 is string)
            {
                int sx = grid.SharedStrings.GetIndex((string)val2, false, false);
                grid.SetStringIndex(rowIndex, columnIndex, sx, 1);
            }

            // The format comes from the result, so a parser can attach or change a format even
            // when it keeps the default value.
            if (settings.ApplyNumberFormat && !string.IsNullOrEmpty(result.NumberFormat) && result.NumberFormat != defaultFormat)
                SetNumberFormat(rowIndex, columnIndex, result.NumberFormat);
        }

        /// <summary>
        /// Same type order as SetParsedValue but returns the value as an object instead of writing
        /// it. The value is a double, bool, CalcError or string, with numberFormat as the out
        /// value.
        /// </summary>
        private object ParseValue(ParseOptions settings, char[] s,
            int valueStartIndex, int valueEndIndex, string sText, FormatContext context, out string numberFormat)
        {
            double doubleVal;
            if (settings.AutoParse && NumberParser.TryParse(
                    s, valueStartIndex, valueEndIndex, out doubleVal, out numberFormat, context))
            {
                return doubleVal;
            }

            if (settings.AutoParseValue && valueParser.TryParse(
                    s, valueStartIndex, valueEndIndex, out doubleVal, out numberFormat, context))
            {
                return doubleVal;
            }

            // Non-numeric outcomes report defaultFormat, which both callers treat as "no format to
            // apply".
            bool b;
            if (TryParseBoolean(sText.AsSpan(), out b))
            {
                numberFormat = defaultFormat;
                return b;
            }

            CalcError err;
            if (ErrorText.TryParseString(sText, out err))
            {
                numberFormat = defaultFormat;
                return err;
            }

            // The final fallback returns the NUL-free text itself, so every input yields some
            // value.
            numberFormat = defaultFormat;
            return sText;
        }

        /// <summary>
        /// Returns true only for the two literals, with b giving which one. Anything else returns
        /// false with b set to false.
        /// </summary>
        private static bool TryParseBoolean(ReadOnlySpan<char> text, out bool b)
        {
            if (IsTrueLiteral(text))
            {
                b = true;
                return true;
            }

            if (IsFalseLiteral(text))
            {
                b = false;
                return true;
            }

            b = false;
            return false;
        }

        /// <summary>
        /// The comparison is ordinal and ignores case, so any casing of TrueText or FalseText is
        /// accepted. Surrounding spaces are not trimmed.
        /// </summary>
        private static bool IsTrueLiteral(ReadOnlySpan<char> text) => text.Equals(TrueText.AsSpan(), StringComparison.OrdinalIgnoreCase);
        private static bool IsFalseLiteral(ReadOnlySpan<char> text) => text.Equals(FalseText.AsSpan(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Checks the characters of data that start at rowOffset. It returns 1 when the delimiter
        /// is there and 2 when the nesting bracket is there, and 0 for neither. The delimiter is
        /// tested first, so it wins when both would match, and an empty delimiter array yields 1 at
        /// once.
        /// </summary>
        private int MatchPattern(char[] nestingBracket, char[] delimiter, char[] data)
        {
            int i = 0;
            int j = 0;
            // Each loop also stops when fewer characters remain after rowOffset than the pattern
            // length, which keeps the indexing inside data.
            for (; i < delimiter.Length; i++)
                if (data.Length - rowOffset < delimiter.Length || delimiter[i] != data[rowOffset + i])
                    break;

            if (i == delimiter.Length)
                return 1;

            while (j < nestingBracket.Length)
            {
                if (data.Length - rowOffset < nestingBracket.Length || nestingBracket[j] != data[rowOffset + j])
                    break;
                j++;
            }

            if (j == nestingBracket.Length)
                return 2;
            return 0;
        }

        /// <summary>
        /// Identifies an image by comparing its leading bytes with known signatures: GIF, PNG, two
        /// JPEG variants, then EMF.
        /// </summary>
        public static ImageFormat2 DetectImageFormat(byte[] bytes)
        {
            var GIF = Encoding.ASCII.GetBytes("GIF");    // 47 49 46
            var PNG = new byte[] { 137, 80, 78, 71 };    // 89 50 4E 47
            var JPEG = new byte[] { 255, 216, 255, 224 };// FF D8 FF E0
            var JPEG2 = new byte[] { 255, 216, 255, 225 };// FF D8 FF E1
            var EMF = new byte[] { 1, 0, 0, 0 };            // 01 00 00 00

            // Take yields at most the requested count, so an input shorter than a signature cannot
            // equal it and moves on to the next test.
            if (GIF.SequenceEqual(bytes.Take(GIF.Length))) return ImageFormat2.gif;

            if (PNG.SequenceEqual(bytes.Take(PNG.Length))) return ImageFormat2.png;

            if (JPEG.SequenceEqual(bytes.Take(JPEG.Length))
                || JPEG2.SequenceEqual(bytes.Take(JPEG2.Length))) return ImageFormat2.jpeg;

            if (EMF.SequenceEqual(bytes.Take(EMF.Length))) return ImageFormat2.emf;
            // PNG is the fallback when nothing matches, including for an empty array.
            return ImageFormat2.png;
        }

        /// <summary>
        /// Stores picture bytes for the sheet. A null argument removes Settings entirely, not just
        /// the picture.
        /// </summary>
        public void SetPictureData(byte[] bytes)
        {
            if (bytes == null)
            {
                Settings = null;
                return;
            }
            if (Settings == null)
                Settings = new ChartInfo();
            if (Settings.Model == null)
                Settings.Model = new BlipBlob();
            var format = ImageFormat2.png;
            // Only the first four bytes are copied for detection, so a non-null array needs at
            // least four elements. Four is the longest signature DetectImageFormat checks.
            var header = new byte[4];
            for (int i = 0; i < header.Length; i++)
            {
                header[i] = bytes[i];
            }
            format = DetectImageFormat(header);
            Settings.Model.ImageType = format;
            // The array reference itself is kept, and GetPictureData returns that same reference.
            Settings.Model.Bytes = bytes;
        }

        public byte[] GetPictureData()
        {
            if (Settings == null || Settings.Model == null)
                return null;
            return Settings.Model.Bytes;
        }

        /// <summary>
        /// Replaces this sheet's column and row span sets with clones of the source sheet's. The
        /// reuse flag is passed through unchanged to both Clone calls.
        /// </summary>
        public void MoveSheetTo(IWorksheet2 sourceSheet, bool reuse)
        {
            var src = sourceSheet as Worksheet;
            columnLineSet = src.ColumnSpans.Clone(this, reuse);
            rowLineSet = src.RowSpans.Clone(this, reuse);
        }

        /// <summary>
        /// Copies the source sheet's cell-store data into this sheet with CloneFor.
        /// </summary>
        public void CopySheetFrom(IWorksheet2 sourceSheet)
        {
            var src = sourceSheet as Worksheet;
            book = src.book.CloneFor(this);
            if (book.Background != null)
            {
                int imageIndex = book.Background.ImageIndex;
                if (imageIndex >= 0)
                {
                    // The background image bytes are looked up in the source workbook and appended
                    // to this workbook's blob list. The index is then pointed at the new last
                    // entry, so with 3 blobs already present the new index becomes 3.
                    byte[] imageBytes = src.Book.ImageBlobs[imageIndex];
                    Book.ImageBlobs.Add(imageBytes);
                    book.Background.ImageIndex = Book.ImageBlobs.Count - 1;
                }
            }
        }

        /// <summary>
        /// Returns a new clone placed into the host workbook at index, not a lookup of an existing
        /// sheet. Host must be a Workbook2 for the cast to succeed.
        /// </summary>
        public IWorksheet2 GetSheetAt(ICoreHost host, int index)
        {
            return CloneToWorkbook((Workbook2)host, index);
        }

        /// <summary>
        /// Shorthand that resets spans and copies names. It goes through CloneWithDrawings, so
        /// linked next and previous sheets are cloned as well.
        /// </summary>
        public Worksheet CloneToWorkbook(Workbook2 workbook, int index)
        {
            return CloneToWorkbookWithOptions(workbook, index, true, true);
        }

        public Worksheet CloneToWorkbookWithOptions(Workbook2 workbook, int index, bool resetSpans, bool copyNames)
        {
            return CloneWithDrawings(workbook, index, resetSpans, copyNames, true);
        }

        /// <summary>
        /// Produces a full copy of this sheet for workbook. When the workbook differs from this
        /// sheet's own, it first sets up translation maps and optionally logs formula references to
        /// sheets the target lacks. After copying it clears those maps and resets dependents across
        /// the target workbook.
        /// </summary>
        public Worksheet CloneDeep(Workbook2 workbook, int index, bool resetSpans, bool copyNames, bool logReferences)
        {
            bool sameWorkbook = ReferenceEquals(Book, workbook);
            Worksheet clone;
            // The maps below are properties that write into this sheet's Book, namely the style
            // table, string table and formula store. They exist only for the duration of the copy
            // and are set to null near the end.
            if (!sameWorkbook)
            {
                if (logReferences)
                {
                    // The range spans the full 1,048,576-row by 16,384-column grid, which
                    // CollectInvalidReferences recognises as "whole sheet" and scans without
                    // intersection tests.
                    CellRange wholeSheet = new CellRange(0, 0, 1048576, 16384);
                    LogInvalidReferences(this, workbook, wholeSheet);
                }
                CalcIndexMap = new Dictionary<int, int>();
                CalcReverseMap = new Dictionary<int, int>();
                StringOverrideMap = new Dictionary<string, string>();
                Book.Formulas.SheetIndexMap = new Dictionary<int, int>();
            }
            // MemberwiseClone gives a shallow copy, so every reference field still points at the
            // source's object. The following steps replace the ones the clone must own.
            clone = (Worksheet)MemberwiseClone();
            // The writer is created against the target workbook and then pointed back at the
            // clone, so the clone's writer does not refer to the source sheet.
            if (formatWriter != null)
            {
                clone.formatWriter = Pivots.CreateWriter(workbook);
                clone.formatWriter.Sheet = clone;
            }
            if (drawingLayer != null)
            {
                clone.drawingLayer = drawingLayer.CloneFor(workbook);
                clone.drawingLayer.Sheet = clone;
            }
            if (flagCells != null)
                clone.flagCells = flagCells.CloneWith(clone.Book.FlagCells);
            // Pane state and Name2 are not carried over to the copy.
            clone.paneState = null;
            clone.Name2 = null;
            // A sheet flagged IsAddition is registered in the workbook's AddedSheets with a fresh
            // layout version instead of being inserted. Its CustomData dictionary is copied so the
            // two sheets do not share one instance.
            if (IsAddition)
            {
                clone.CustomData = new Dictionary<string, object>(CustomData);
                clone.annotations = AnnotationSource.Clone();
                workbook.AddedSheets.Add(clone);
                clone.LayoutVersion = workbook.NextLayoutVersion(-1, true);
            }
            else if (Host == default)
            {
                workbook.InsertSheet(index, clone);
            }
            // Only workbook-level names are copied. A name missing in the target workbook is added
            // there, while a name the target already has is added as a local name of the clone,
            // unless the clone already holds it.
            if (!sameWorkbook && copyNames)
            {
                DefinedNames sourceNames = Book.Calc.Names;
                DefinedNames targetNames = workbook.Calc.Names;
                DefinedNames cloneNames = clone.Layout.Names;
                foreach (DefinedName name in sourceNames)
                {
                    if (!name.IsLocal)
                    {
                        if (!targetNames.Contains(name.Name))
                            CopyFormulaEntry(workbook, clone, targetNames, name);
                        else if (!cloneNames.Contains(name.Name))
                            CopyFormulaEntry(workbook, clone, cloneNames, name);
                    }
                }
            }
            // Hyperlinks are not copied; the clone starts without that collection.
            if (hyperlinks != null)
                clone.hyperlinks = null;
            if (columnLineSet != null)
                clone.columnLineSet = columnLineSet.Clone(clone, false);
            if (rowLineSet != null)
                clone.rowLineSet = rowLineSet.Clone(clone, false);
            // Default-style transfer: style 0 of the source is used. When copying across workbooks
            // and its resolved Kind is non-default, it is turned into a custom style with a name
            // unique in the clone.
            if (layoutEngine != null)
            {
                clone.layoutEngine = Tables.Clone(workbook);
                clone.layoutEngine.Sheet = clone;
                CellStyleDefinition definition = Tables.Styles.Get(0, false);
                if (!sameWorkbook && definition != null)
                {
                    CellStyle style = definition.Format;
                    if (style != null)
                    {
                        style.Resolve();
                        if (style.Kind != default)
                        {
                            definition.BuiltInId = -1;
                            definition.IsBuiltIn = false;
                            definition.Name = clone.Tables.Styles.GetUniqueName(definition.Name);
                            clone.Tables.Styles.Add(definition, false);
                            // The target area is the whole sheet (rows 0 to int.MaxValue, 16,384
                            // columns) minus the cells that already carry a style. Only unstyled
                            // cells get the copied style name through SetRangesText.
                            CellRange3 ranges = new CellRange3();
                            ranges.Add(new CellRange(0, 0, int.MaxValue, 16384));
                            IntervalSet<int> styledCells = clone.Tables.GetStyledCells();
                            if (styledCells != null)
                                ranges.Subtract(styledCells.ToRanges());
                            clone.SetRangesText(ranges.GetRanges(), definition.Name);
                        }
                    }
                }
            }
            if (drawingHost != null)
                clone.drawingHost = drawingHost.Clone(clone);
            // A formula error raised while cloning the cell storage is rethrown as a new
            // InvalidFormulaException whose message wraps the original message.
            if (cellStorage != null)
            {
                try
                {
                    clone.cellStorage = cellStorage.Clone(clone);
                }
                catch (InvalidFormulaException ex)
                {
                    throw new InvalidFormulaException(string.Concat("The data validation's formula is invalid! [", ex.Message, "]"));
                }
            }
            // DependencyMap is cleared before tables are cloned. clone.tables is set to null so it
            // does not share the source instance, and tables.Clone receives the clone while its
            // return value is not assigned here.
            if (tables != null)
            {
                DependencyMap.Clear();
                clone.tables = null;
                tables.Clone(clone);
            }
            if (autoFilterSheet != null)
                clone.autoFilterSheet = autoFilterSheet.Clone(clone);
            // The cloned edit session's Next link is redirected to the clone so it does not point
            // at the source sheet.
            if (editSession != null)
            {
                clone.editSession = editSession.Clone();
                ((SheetBase)clone.editSession).Next = clone;
            }
            // Same pattern as tables: the shared reference is dropped and calcInfo.Clone is handed
            // the clone.
            if (calcInfo != null)
            {
                clone.calcInfo = null;
                calcInfo.Clone(clone);
            }
            if (filterSource != null)
                clone.filterSource = filterSource.Clone(clone);
            if (printSetup != null)
                clone.printSetup = printSetup.Clone(clone);
            // Cell-store data is cloned and any background image is copied. The image bytes are
            // appended to the target workbook's blob list, and the clone's index is set to the new
            // last position.
            if (book != null)
            {
                clone.book = CellStoreAccess.CloneFor(clone);
                if (book.Background != null)
                {
                    int imageIndex = book.Background.ImageIndex;
                    if (imageIndex >= 0)
                    {
                        byte[] imageBytes = Book.ImageBlobs[imageIndex];
                        workbook.ImageBlobs.Add(imageBytes);
                        clone.CellStoreAccess.Background.ImageIndex = workbook.ImageBlobs.Count - 1;
                    }
                }
            }
            CopyCellCaches(clone);
            // Shapes and background pictures are cloned only when there is a source for them.
            // Afterwards every Reference in the target's workbook names and the clone's local
            // names is set to null.
            if (filterHost != null || backgroundSource != null)
            {
                CloneShapesInto(clone);
                foreach (DefinedName name in workbook.Calc.Names)
                    name.Reference = null;
                foreach (DefinedName name in clone.Layout.Names)
                    name.Reference = null;
            }
            // sharedState and UserState are left pointing at the same objects as the source.
            clone.sharedState = sharedState;
            clone.UserState = UserState;
            // The translation maps are released here, so any use of CalcIndexMap or SheetIndexMap
            // after this point sees null.
            CalcIndexMap = null;
            StringOverrideMap = null;
            CalcReverseMap = null;
            DependencyMap.Clear();
            Book.Formulas.SheetIndexMap = null;
            CopyViewState(clone);
            if (Host == default)
                clone.Tag3 = null;
            if (resetSpans)
                clone.ResetSpans();
            // Clears dependents in every sheet of the target workbook, including hidden ones
            // because GetAll is passed true.
            ResetSharedItems(workbook);
            // For a workbook with no source path, the "dataRanges" entry is blanked. The
            // dictionary is copied first because the memberwise clone may still share it with the
            // source sheet, and writing into the shared one would change the source too.
            if (string.IsNullOrEmpty(workbook.SourcePath))
            {
                object dataRanges = null;
                if (clone.CustomData.TryGetValue("dataRanges", out dataRanges))
                {
                    clone.CustomData = new Dictionary<string, object>(clone.CustomData);
                    clone.CustomData["dataRanges"] = null;
                }
            }
            return clone;
        }

        /// <summary>
        /// Each per-cell cache that exists is cloned against the matching store of the clone's
        /// Book. Caches that were never created stay as they are.
        /// </summary>
        private void CopyCellCaches(Worksheet clone)
        {
            if (objectCells != null)
                clone.objectCells = objectCells.CloneWith(clone.Book.ObjectCells);
            if (valueCacheAlt != null)
                clone.valueCacheAlt = valueCacheAlt.CloneWith(clone.Book.ValueCells);
            if (hyperlinkCache != null)
                clone.hyperlinkCache = hyperlinkCache.CloneWith(clone.Book.HyperlinkCells);
            if (styleCache != null)
                clone.styleCache = styleCache.CloneWith(clone.Book.StyleCells);
            if (commentCells != null)
                clone.commentCells = commentCells.CloneWith(clone.Book.CommentCells);
            if (indexCells != null)
                clone.indexCells = indexCells.CloneWith(clone.Book.IndexCells);
            if (noteStore != null)
                clone.noteStore = noteStore.CloneWith(clone.Book.NoteCells);
            if (stringCache != null)
                clone.stringCache = stringCache.CloneWith(clone.Book.StringCells);
            if (commentCache != null)
                clone.commentCache = commentCache.CloneWith(clone.Book.ReferenceCells);
        }

        /// <summary>
        /// View settings, views, outline summary, page breaks, print info and picture Settings are
        /// cloned when present. The first three receive the clone as owner.
        /// </summary>
        private void CopyViewState(Worksheet clone)
        {
            if (viewSettings != null)
                clone.viewSettings = viewSettings.Clone(clone);
            if (viewList != null)
                clone.viewList = viewList.Clone(clone);
            if (outlineSummary != null)
                clone.outlineSummary = outlineSummary.Clone(clone);
            if (pageBreaks != null)
                clone.pageBreaks = pageBreaks.Clone();
            if (printInfo != null)
                clone.printInfo = printInfo.Clone();
            if (Settings != null)
                clone.Settings = Settings.Clone();
        }

        /// <summary>
        /// Called after a copy so dependent links cached on any sheet of the target workbook are
        /// rebuilt from scratch.
        /// </summary>
        private void ResetSharedItems(Workbook2 workbook)
        {
            foreach (Worksheet2 sheet in workbook.Calc.Sheets.GetAll(true))
                ((SheetCalcCache)sheet.Calc).ClearDependents();
        }

        /// <summary>
        /// Clones this sheet and, when present, its NextSheet and PreviousSheet, all at the same
        /// index. The linked sheets are cloned with copyNames false, so workbook names are copied
        /// only once.
        /// </summary>
        public Worksheet CloneWithDrawings(Workbook2 workbook, int index, bool resetSpans, bool copyNames, bool logReferences)
        {
            Worksheet clone = CloneDeep(workbook, index, resetSpans, copyNames, logReferences);
            if (NextSheet != null)
                clone.NextSheet = NextSheet.CloneDeep(workbook, index, resetSpans, false, logReferences);
            if (PreviousSheet != null)
                clone.PreviousSheet = PreviousSheet.CloneDeep(workbook, index, resetSpans, false, logReferences);
            return clone;
        }

        /// <summary>
        /// Adds a copy of a defined name to names, adjusting the copy for the target workbook.
        /// Bracketed external-link indexes are remapped, and references to the source sheet's name
        /// are renamed. It relies on SheetIndexMap having been created by CloneDeep or CloneCore.
        /// </summary>
        private void CopyFormulaEntry(Workbook2 workbook, Worksheet clone, DefinedNames names, DefinedName source)
        {
            DefinedName copy = source.Clone();
            string formula = copy.Formula;
            // Index remapping runs only for formulas with an external reference.
            if (VisibilityNames.HasExternalReference(formula))
            {
                // Matches "[n]" tokens and captures the digits, so "[2]Book!A1" gives group "2"
                // and link index 2.
                MatchCollection matches = Regex.Matches(formula, @"\[(\d+)]");
                if (matches.Count > 0)
                {
                    var replacements = new List<Tuple<Group, string>>();
                    for (int i = 0; i < matches.Count; i++)
                    {
                        Group group = matches[i].Groups[1];
                        // Index 0 is skipped. Each positive index is mapped once through
                        // MapExternalLink and cached in SheetIndexMap, so repeated indexes reuse
                        // the first result.
                        int linkIndex = int.Parse(group.Value, FormatContext.Invariant);
                        if (linkIndex > 0)
                        {
                            int mappedIndex;
                            if (!Book.Formulas.SheetIndexMap.TryGetValue(linkIndex, out mappedIndex))
                            {
                                mappedIndex = Book.MapExternalLink(linkIndex, workbook);
                                Book.Formulas.SheetIndexMap.Add(linkIndex, mappedIndex);
                            }
                            // Only changed indexes are replaced. If 2 maps to 1, the pair (group
                            // "2", "1") is queued, while an index mapping to itself adds nothing.
                            if (linkIndex != mappedIndex)
                                replacements.Add(new Tuple<Group, string>(group, mappedIndex.ToString()));
                        }
                    }
                    if (replacements.Count > 0)
                        copy.Formula = VisibilityNames.ReplaceGroups(formula, replacements);
                }
            }
            // When the clone's sheet name differs from the source's, sheet references inside the
            // copied name are rewritten from the old name to the new.
            string newSheetName = clone.formatWriter.Name;
            string oldSheetName = Pivots.Name;
            if (newSheetName != oldSheetName)
                workbook.Calc.RenameSheetReferences(copy, oldSheetName, newSheetName);
            names.Add(copy);
        }

        /// <summary>
        /// Copies this sheet into host at index through CloneCore, which differs from the CloneDeep
        /// path.
        /// </summary>
        public IWorksheet2 CopyTo(ICoreHost host, int index)
        {
            return CloneCore((Workbook2)host, index);
        }

        /// <summary>
        /// A lighter copy than CloneDeep: it always inserts the clone at index and copies only
        /// missing workbook names. It clears hidden ranges and style-0 transfer runs even within
        /// one workbook. It also sets more fields to null on the clone and never logs references,
        /// clones shapes or resets dependents.
        /// </summary>
        private IWorksheet2 CloneCore(Workbook2 workbook, int index)
        {
            bool sameWorkbook = ReferenceEquals(Book, workbook);
            if (!sameWorkbook)
                Book.Formulas.SheetIndexMap = new Dictionary<int, int>();
            // Existing maps are reused instead of replaced, and all of them are set to null after
            // the copy.
            if (StringOverrideMap == null)
                StringOverrideMap = new Dictionary<string, string>();
            if (CalcReverseMap == null)
                CalcReverseMap = new Dictionary<int, int>();
            if (CalcIndexMap == null)
                CalcIndexMap = new Dictionary<int, int>();
            Worksheet clone = (Worksheet)MemberwiseClone();
            if (formatWriter != null)
            {
                clone.formatWriter = Pivots.CreateWriter(workbook);
                clone.formatWriter.Sheet = clone;
            }
            if (drawingLayer != null)
            {
                clone.drawingLayer = drawingLayer.CloneFor(workbook);
                clone.drawingLayer.Sheet = clone;
            }
            if (flagCells != null)
                clone.flagCells = flagCells.CloneWith(clone.Book.FlagCells);
            clone.paneState = null;
            clone.Name2 = null;
            // Insertion happens before names and the rest are copied, so later steps see the clone
            // already in the workbook.
            workbook.InsertSheet(index, clone);
            if (!sameWorkbook)
            {
                DefinedNames sourceNames = Book.Calc.Names;
                DefinedNames targetNames = workbook.Calc.Names;
                foreach (DefinedName name in sourceNames)
                {
                    // Names already present in the target are skipped here; unlike CloneDeep, no
                    // local copy is made for them.
                    if (!name.IsLocal && !targetNames.Contains(name.Name))
                        CopyFormulaEntry(workbook, clone, targetNames, name);
                }
            }
            if (hyperlinks != null)
                clone.hyperlinks = null;
            // The clone starts with no hidden row or column ranges.
            clone.SetHiddenRanges(null, null);
            if (layoutEngine != null)
            {
                clone.layoutEngine = Tables.Clone(workbook);
                clone.layoutEngine.Sheet = clone;
                CellStyleDefinition definition = Tables.Styles.Get(0, false);
                if (definition != null)
                {
                    CellStyle style = definition.Format;
                    if (style != null)
                    {
                        style.Resolve();
                        if (style.Kind != default)
                        {
                            definition.BuiltInId = -1;
                            definition.IsBuiltIn = false;
                            definition.Name = clone.Tables.Styles.GetUniqueName(definition.Name);
                            clone.Tables.Styles.Add(definition, false);
                            CellRange3 ranges = new CellRange3();
                            ranges.Add(new CellRange(0, 0, int.MaxValue, 16384));
                            IntervalSet<int> styledCells = clone.Tables.GetStyledCells();
                            if (styledCells != null)
                                ranges.Subtract(styledCells.ToRanges());
                            clone.SetRangesText(ranges.GetRanges(), definition.Name);
                        }
                    }
                }
            }
            if (columnLineSet != null)
                clone.columnLineSet = columnLineSet.Clone(clone, false);
            if (rowLineSet != null)
                clone.rowLineSet = rowLineSet.Clone(clone, false);
            if (drawingHost != null)
                clone.drawingHost = drawingHost.Clone(clone);
            if (cellStorage != null)
            {
                try
                {
                    clone.cellStorage = cellStorage.Clone(clone);
                }
                catch (InvalidFormulaException ex)
                {
                    throw new InvalidFormulaException(string.Concat("The data validation's formula is invalid! [", ex.Message, "]"));
                }
            }
            if (tables != null)
            {
                DependencyMap.Clear();
                clone.tables = null;
                tables.Clone(clone);
            }
            if (calcInfo != null)
            {
                clone.calcInfo = null;
                calcInfo.Clone(clone);
            }
            if (autoFilterSheet != null)
                clone.autoFilterSheet = autoFilterSheet.Clone(clone);
            if (editSession != null)
            {
                clone.editSession = editSession.Clone();
                ((SheetBase)clone.editSession).Next = clone;
            }
            if (filterSource != null)
                clone.filterSource = filterSource.Clone(clone);
            if (printSetup != null)
                clone.printSetup = printSetup.Clone(clone);
            if (book != null)
            {
                clone.book = CellStoreAccess.CloneFor(clone);
                if (book.Background != null)
                {
                    int imageIndex = book.Background.ImageIndex;
                    if (imageIndex >= 0)
                    {
                        byte[] imageBytes = Book.ImageBlobs[imageIndex];
                        workbook.ImageBlobs.Add(imageBytes);
                        clone.CellStoreAccess.Background.ImageIndex = workbook.ImageBlobs.Count - 1;
                    }
                }
            }
            CopyCellCaches(clone);
            DependencyMap.Clear();
            Book.Formulas.SheetIndexMap = null;
            CalcIndexMap = null;
            StringOverrideMap = null;
            CalcReverseMap = null;
            CopyViewState(clone);
            // These fields are set to null on the clone, so the copy keeps none of the source's
            // objects for them.
            clone.Tag3 = null;
            clone.formulaSource = null;
            clone.drawingEvents = null;
            clone.columnWidths = null;
            clone.charts = null;
            clone.nameSource = null;
            clone.sheetFormat = null;
            clone.Anchor = null;
            clone.filterHost = null;
            // Spans are always reset here, whereas CloneDeep does it only on request.
            clone.ResetSpans();
            return clone;
        }

        /// <summary>
        /// Collects formula references to sheets that are missing from workbook and writes them as
        /// one warning. Nothing happens when none are found, and copying is never stopped by this
        /// step.
        /// </summary>
        private void LogInvalidReferences(Worksheet sheet, Workbook2 workbook, CellRange range)
        {
            var issues = new List<FormulaReferenceIssue>();
            CollectInvalidReferences(sheet.Pivots, sheet.Layout, workbook, issues, range);
            if (issues.Count == 0)
                return;
            var message = new StringBuilder();
            message.AppendLine(string.Format(ResourceStrings.ExceptionCopySheetError2, sheet.Name));
            message.AppendLine(ResourceStrings.ExceptionSheetNotFoundInTargetWorkbook);
            foreach (FormulaReferenceIssue issue in issues)
                message.AppendLine(issue.ToString());
            // The message is a header naming the sheet, a second header line, then one line per
            // issue.
            logger.LogWarning(message.ToString());
        }

        /// <summary>
        /// Visits every non-null column of the grid and passes on whether range covers the whole
        /// sheet, so the per-cell tests can be skipped.
        /// </summary>
        private static void CollectInvalidReferences(CalcEngine2 grid, CalcContext calc, Workbook2 workbook,
            List<FormulaReferenceIssue> issues, CellRange range)
        {
            // The range counts as whole-sheet when it starts at or before row 0 and column 0 and
            // spans at least 1,048,576 rows and 16,384 columns.
            bool entireSheet = range.Row <= 0 && range.Column <= 0 && range.RowCount >= 1048576 && range.ColumnCount >= 16384;
            for (int column = 0; column < grid.ColumnCount; column++)
            {
                ColumnData data = grid.Columns[column];
                if (data != null)
                    CollectColumnReferences(calc, column, data, workbook, issues, entireSheet, range);
            }
        }

        private static void CollectColumnReferences(CalcContext calc, int column, ColumnData data, Workbook2 workbook,
            List<FormulaReferenceIssue> issues, bool entireSheet, CellRange range)
        {
            // Each formula segment is a run of rows that share one listener index. For example,
            // start row 5 with a count of 3 covers rows 5, 6 and 7.
            CellSegmentIndex segments = data.Segments;
            for (int i = 0; i < segments.Count; i++)
            {
                CellEntry3 entry = segments[i];
                if (entry.Kind == CellContentKind.Formula)
                {
                    int startRow = entry.StartRow;
                    int rowCount = entry.RowCount;
                    int listenerIndex = entry.ListenerIndex;
                    // For partial ranges a whole segment is skipped when it misses the range, and
                    // then each row is tested on its own.
                    if (!entireSheet)
                    {
                        CellRange segmentRange = new CellRange(startRow, column, rowCount, 1);
                        if (!segmentRange.Intersects(range))
                            continue;
                    }
                    for (int j = 0; j < rowCount; j++)
                    {
                        int row = j + startRow;
                        if (!entireSheet)
                        {
                            CellRange cellRange = new CellRange(row, column, 1, 1);
                            if (!cellRange.Intersects(range))
                                continue;
                        }
                        // All rows of a segment read the same listener and formula id, so the same
                        // formula is checked once per row, with that row and column recorded.
                        CellListener listener = data.Listeners[listenerIndex];
                        int formulaId = listener.FormulaId;
                        CollectCellReferences(calc.GetCellValue(formulaId) as Formula2, row, column, workbook, issues);
                    }
                }
            }
        }

        /// <summary>
        /// Checks both ends of every array reference and the sheet of every cell reference,
        /// ignoring nodes with an external index of 1 or more.
        /// </summary>
        private static void CollectCellReferences(Formula2 formula, int row, int column, Workbook2 workbook,
            List<FormulaReferenceIssue> issues)
        {
            foreach (ArrayRef node in formula.GetNodes<ArrayRef>())
            {
                if (node.Reference.ExternalIndex < 1)
                {
                    AddIfBroken(node.Reference.FirstSheet, workbook, row, column, issues);
                    AddIfBroken(node.Reference.LastSheet, workbook, row, column, issues);
                }
            }
            foreach (CellRef2 node in formula.GetNodes<CellRef2>())
            {
                if (node.ExternalIndex < 1)
                    AddIfBroken(node.SheetName, workbook, row, column, issues);
            }
        }

        private static void AddIfBroken(string sheetName, Workbook2 workbook, int row, int column,
            List<FormulaReferenceIssue> issues)
        {
            // An empty sheet name and the literal "#REF" are not reported.
            if (string.IsNullOrEmpty(sheetName) || sheetName == "#REF")
                return;
            // A name counts as broken when the target's Worksheets indexer returns null for it.
            if (workbook.Worksheets[sheetName] == null)
                issues.Add(new FormulaReferenceIssue(row, column, sheetName));
        }

        /// <summary>
        /// Resets drawing-related fields on target, then clones shapes and background pictures when
        /// there is a source for them. It reloads formula entries and re-links comment authors to
        /// target's person list.
        /// </summary>
        private void CloneShapesInto(Worksheet target)
        {
            target.columnWidths = null;
            target.rowHeights = null;
            target.charts = null;
            target.formulaSource = null;
            target.drawingEvents = null;
            target.nameSource = null;
            target.sheetFormat = null;
            target.Anchor = null;
            target.filterHost = null;
            if (filterHost != null)
            {
                target.Shapes = filterHost.CloneShapes(target, false);
                target.Book.RefreshShapes();
            }
            // The clone's formula list is reloaded from this sheet's stored entries.
            target.Formulas2.Load(Formulas2.State.Entries);
            CopyBindings(target.Validations.Items, target.Book.Persons);
            target.Validations.Refresh();
            if (backgroundSource != null)
                target.BackgroundPictures = backgroundSource.CloneShapes(target, true);
        }

        /// <summary>
        /// Walks comments and their replies recursively so that every author is present in target.
        /// A missing author is added as a clone of the person, while an existing one has its Id
        /// written back into the comment.
        /// </summary>
        public void CopyBindings(List<ThreadedComment> comments, BindingCollection target)
        {
            foreach (ThreadedComment comment in comments)
            {
                Person person = Book.Persons.Find(comment.PersonId);
                // An author not found in this workbook is replaced by a blank Person, so a comment
                // always ends up with a person entry.
                if (person == null)
                    person = new Person("", (string)null);
                Person existing = target.Find(person.Id);
                if (existing == null)
                    target.GetItems().Add(person.Clone());
                else
                    comment.PersonId = existing.Id;
                CopyBindings(comment.Replies.Items, target);
            }
        }

        /// <summary>
        /// Searches the workbook's style table for table from position start. table must be a
        /// DxfTable, or the cast throws.
        /// </summary>
        public int FindIndexFrom(int start, object table)
        {
            return Book.Styles.Table.IndexOf(start, (DxfTable)table);
        }

        /// <summary>
        /// Both explicit IRangeHost overloads route into the public cloning path and cast workbook
        /// to Workbook2.
        /// </summary>
        IRangeHost IRangeHost.CloneTo(WorkbookData workbook, int index)
        {
            return CloneToWorkbook((Workbook2)workbook, index);
        }

        IRangeHost IRangeHost.CloneTo(WorkbookData workbook, int index, bool resetSpans)
        {
            return CloneToWorkbookWithOptions((Workbook2)workbook, index, resetSpans, true);
        }

        /// <summary>
        /// Forwards to this sheet's Book style table, so setting it on one sheet also changes the
        /// value every other sheet of that Book sees.
        /// </summary>
        public Dictionary<int, int> CalcIndexMap
        {
            get { return Book.Styles.Table.IndexMap; }
            set { Book.Styles.Table.IndexMap = value; }
        }

        public Dictionary<int, int> CalcReverseMap
        {
            get { return Book.Styles.Table.ReverseMap; }
            set { Book.Styles.Table.ReverseMap = value; }
        }

        public Dictionary<string, string> StringOverrideMap
        {
            get { return Book.Strings.OverrideMap; }
            set { Book.Strings.OverrideMap = value; }
        }

        /// <summary>
        /// Read-only view of the drawing index map. The copy paths clear it but never replace it.
        /// </summary>
        public Dictionary<int, int> DependencyMap
        {
            get { return Drawings.IndexMap; }
        }

        /// <summary>
        /// Created on first access against the Book's string cell store and kept afterwards.
        /// HeaderCells and HiddenFlags follow the same pattern with their own stores.
        /// </summary>
        public CellList<string> ColumnNames
        {
            get
            {
                if (stringCache == null)
                    stringCache = new CellList<string>(Book.StringCells);
                return stringCache;
            }
        }

        public CellList<ReferenceEntry> HeaderCells
        {
            get
            {
                if (commentCache == null)
                    commentCache = new CellList<ReferenceEntry>(Book.ReferenceCells);
                return commentCache;
            }
        }

        public CellList<bool> HiddenFlags
        {
            get
            {
                if (flagCells == null)
                    flagCells = new CellList<bool>(Book.FlagCells);
                return flagCells;
            }
        }

        /// <summary>
        /// Reads and writes the fitToPage field directly.
        /// </summary>
        public bool AutoGenerateColumns
        {
            get { return fitToPage; }
            set { fitToPage = value; }
        }

        /// <summary>
        /// Binds a data source. Assigning null is ignored and keeps the previous binding.
        /// </summary>
        public object DataSource
        {
            get { return jsonSource; }
            set
            {
                if (value == null)
                    return;

                jsonSource = value;

                // An enumerable that is not an IList, such as a LINQ query, is copied item by item
                // into a List<object>, so it is enumerated once here. Lists are used directly.
                if (value is IEnumerable && !(value is IList))
                {
                    listSource = new List<object>();
                    foreach (object item in jsonSource as IEnumerable)
                    {
                        ((IList)listSource).Add(item);
                    }
                }
                else
                    listSource = value;

                // The kind picks an adapter. Table-shaped sources load column headers, while a
                // DataSet refreshes bindings. Unrecognised kinds leave dataSource unchanged.
                var dsType = ResolveSourceKind(listSource);
                switch (dsType)
                {
                    case DataSourceKind.DataTable:
                        dataSource = new DataTableSource((DataTable)listSource);
                        dataSource.Kind = dsType;
                        LoadColumnHeaders();
                        break;
                    // An ITableDataSource is wrapped by an adapter and labelled DataTable, so
                    // later code treats it like a DataTable source.
                    case DataSourceKind.TableDataSource:
                        dataSource = new TableDataSourceAdapter((ITableDataSource)listSource);
                        dataSource.Kind = DataSourceKind.DataTable;
                        LoadColumnHeaders();
                        break;
                    case DataSourceKind.DataSet:
                        dataSource = new DataSetSource((DataSet)listSource);
                        dataSource.Kind = dsType;
                        RefreshBindings();
                        break;
                    case DataSourceKind.Variable:
                        dataSource = new VariableSource(listSource);
                        dataSource.Kind = dsType;
                        // For variable and JSON sources, a list loads column headers; any other
                        // object refreshes bindings instead.
                        if (listSource is IList)
                            LoadColumnHeaders();
                        else
                            RefreshBindings();
                        break;
                    case DataSourceKind.Json:
                        dataSource = new JsonSource(listSource);
                        dataSource.Kind = dsType;
                        if (listSource is IList)
                            LoadColumnHeaders();
                        else
                            RefreshBindings();
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Writes one cell using the workbook's AutoParse setting.
        /// </summary>
        private void SetCellValue(int rowIndex, int columnIndex, object val, CellRange3 context)
        {
            SetValueWithParse(rowIndex, columnIndex, val, context, Book.AutoParse);
        }

        private void SetValueWithParse(int rowIndex, int columnIndex, object val, CellRange3 context, bool autoParse)
        {
            // When the context reports true for this cell, nothing is written.
            if (context.CanSetValueOfMergedOrigin(rowIndex, columnIndex))
                return;
            SetObject(rowIndex, columnIndex, val, autoParse);
        }

        /// <summary>
        /// Writes a value to a range. A single cell goes through SetCellValue, and other ranges go
        /// through SetRangeValues with the workbook's AutoParse.
        /// </summary>
        private void SetRangeValue(CellRange range, object val, CellRange3 context)
        {
            if (range.RowCount == 1 && range.ColumnCount == 1)
            {
                SetCellValue(range.Row, range.Column, val, context);
                return;
            }
            if (context.IsMerged(range))
            {
                // An array written over a merged range is split into the merged sub-ranges. When
                // ExpandRange returns none, the whole range gets the array.
                if (val != null && val.GetType().IsArray)
                {
                    var mergedRanges = ExpandRange(range, context);
                    int startRow = range.Row;
                    int startColumn = range.Column;
                    if (mergedRanges != null && mergedRanges.Count > 0)
                    {
                        foreach (CellRange childRange in mergedRanges)
                        {
                            // Each sub-range receives the slice of the array that lies at its
                            // offset from the range origin. For a range starting at row 2, column
                            // 3, a child at row 4, column 3 takes the slice starting two rows
                            // down.
                            var obj2 = ArrayExtensions.SliceArray(val, startRow, startColumn, childRange);
                            SetRangeValues(new List<CellRange>() { childRange }, obj2, Book.AutoParse, true);
                        }
                    }
                    else
                        SetRangeValues(new List<CellRange>() { range }, val, Book.AutoParse, true);
                }
            }
            else
                SetRangeValues(new List<CellRange>() { range }, val, Book.AutoParse, true);
        }

        /// <summary>
        /// Writes one cell inside an internal value context, then updates the cell and refreshes
        /// its 1x1 area. Skipped under the same merged-origin check as SetValueWithParse.
        /// </summary>
        private void SetCellValueBatched(int rowIndex, int columnIndex, object val, CellRange3 context)
        {
            if (context.CanSetValueOfMergedOrigin(rowIndex, columnIndex))
                return;
            // The using block disposes the context even when one of the three steps throws.
            using (Book.Calc.BeginInternalValueContext(true, true))
            {
                Pivots.SetValues(rowIndex, columnIndex, 1, 1, val);
                ApplyValueAt(rowIndex, columnIndex, val);
                RefreshRange(rowIndex, columnIndex, 1, 1);
            }
        }
    }
}
