/*
 * Copies or moves blocks of cells from this worksheet to a destination worksheet, and answers row
 * and column size, hidden state, offset and used-range queries. The three paste entry points
 * follow one path: validate, switch off the destination book's calculation unless values are
 * pasted, clear DependencyMap, pass the range to each per-sheet store in a fixed order, copy the
 * defined names gathered in a PasteContext, restore calculation, then refresh layout if the pivot
 * step asked for it. CalcIndexMap, CalcReverseMap and StringOverrideMap live on this sheet only
 * for the duration of a copy and are set back to null afterwards. Most remaining members delegate
 * to RowSpans, ColumnSpans, Tables, Pivots or Layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Core;
using GrapeCity.Documents.Excel.Formulas;
using GrapeCity.Documents.Excel.Core.Charts;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.Interaction;
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Excel.ConditionalFormatting;
using GrapeCity.Documents.Excel.Remoting;
using GrapeCity.Documents.Imaging;
namespace GrapeCity.Documents.Excel{
    internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, GrapeCity.Documents.Excel.Drawing.IDrawingHost, GrapeCity.Documents.Excel.Drawing.IDrawingHost2, FilterContext {
        /// <summary>
        /// Copy contents of one sheet to another sheet. If source range is smaller than destination range, the source range is
        /// repeatedly copied by the size of the source range.
        /// </summary>
        public void Copy(CellRange source, CellRange target, Worksheet destSheet, PasteType pasteType= PasteType.Default){
            // ClampSpan gets target by reference, so every later step uses whatever span it
            // leaves. A target with target.i and target.j both equal to 1 is always passed through
            // it.
            if (target.i == 1 && target.j == 1)
            {
                this.ClampSpan(source, ref target);
            }
            else if ((target.i % source.i) != 0 || (target.j % source.j) != 0)
            {
                this.ClampSpan(source, ref target);
            }
            // The check runs before any store is touched, so a rejected copy throws with both
            // sheets unchanged.
            if (!this.CanMoveRange(source, target, destSheet))
            {
                throw new System.InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
            }
            // Calculation is suspended only when the Values flag is absent and the book currently
            // calculates. The matching restore runs only when this call did the suspending, so a
            // book that already had calculation off keeps it off.
            var pasteValu =(pasteType & PasteType.Values) == PasteType.Values;
            bool suspendCalc = !pasteValu && destSheet.Book.EnableCalculation;
            if (suspendCalc)
            {
                destSheet.Book.EnableCalculation = false;
            }
            // Compares book instances, not names, so two sheets of one Workbook object count as
            // the same book.
            bool sameBook = object.ReferenceEquals(this.Book, destSheet.Book);
            bool pasteFormulas = (pasteType & PasteType.Formulas) == PasteType.Formulas;
            // For cross-book copies, fresh maps are created on this source sheet and are set back
            // to null near the end of the method. Same-book copies leave them as they are.
            if (!sameBook)
            {
                this.CalcIndexMap = new System.Collections.Generic.Dictionary<int, int>();
                this.CalcReverseMap = new System.Collections.Generic.Dictionary<int, int>();
                this.StringOverrideMap = new System.Collections.Generic.Dictionary<string, string>();
                //copy defnames
                if (pasteFormulas)
                {
                    // Runs only when formulas go to a different book. It receives the source
                    // sheet, the destination book and the source range.
                    this.LogInvalidReferences(this, destSheet.Book, source);
                }
            }
            // Cleared at the start and again at the end, so no entries carry from one copy
            // operation into another.
            this.DependencyMap.Clear();
            // Collects strings in context.a, which CopyDefinedNames later uses as defined-name
            // keys on the destination.
            PasteContext context = new PasteContext();
            bool pasteFormats = (pasteType & PasteType.Formats) == PasteType.Formats;
            if (pasteFormats)
            {
                // This first group of stores receives the context or the source/target pair before
                // any cell content moves. They run only when the Formats bit is set.
                this.Cache2.cj(context, source, target, destSheet.Cache2);
                this.Charts.cj(context, source, target, destSheet.Charts);
                this.Formulas2.cj(source, target, destSheet.Formulas2);
                this.Validations.cj(source, target, destSheet.Validations);
                this.CellStore.cj(source, target, destSheet.CellStore);
            }
            bool needsRefresh = false;
            if (pasteFormulas)
            {
                // The strings Layout.lo yields for the source range are queued for
                // CopyDefinedNames.
                foreach (string name in this.Layout.lo(source))
                {
                    context.a.Add(name);
                }
            }
            if (pasteValu | pasteFormulas)
            {
                // The returned flag is the only thing that decides whether the target layout is
                // refreshed after calculation is restored.
                needsRefresh = this.Pivots.ar(source, target, destSheet.Pivots, pasteValu, pasteFormulas);
            }
            // The main content stores are updated in this order only when Formats is pasted. Each
            // call pairs a store of this sheet with the same store of destSheet.
            if (pasteFormats)
            {
                this.Tables.Copy(source, target, destSheet.Tables);
                this.CellFlags.aov(source, target, destSheet.CellFlags);
                this.CellValues.art(source, target, destSheet.CellValues);
                this.CellFormulas.art(source, target, destSheet.CellFormulas);
                this.CellFormats.art(source, target, destSheet.CellFormats);
                this.Charts2.art(source, target, destSheet.Charts2);
                this.Filters.art(source, target, destSheet.Filters);
                this.ColumnNames.art(source, target, destSheet.ColumnNames);
                this.HeaderCells.art(source, target, destSheet.HeaderCells);
                this.Hyperlinks.Copy(source, target, destSheet.Hyperlinks);
                // Unlike its neighbours, this call receives the source sheet (as IWorksheet2)
                // rather than a destination store.
                this.Book.ko.afn(source, target, (IWorksheet2)this);
                this.Drawings.cj(source, target, destSheet.Drawings);
                this.Pictures.Copy(source, target, destSheet.Pictures);
                this.CommentStoreItems.Copy(source, target, destSheet.CommentStoreItems);
                this.Pivots.at(source, target, destSheet.Pivots);
                this.Charts3.art(source, target, destSheet.Charts3);
            }
            else if((pasteType & PasteType.NumberFormats) == PasteType.NumberFormats)
            {
                // Tables are copied here only across books. Within one book this branch moves
                // number formats alone.
                if (!sameBook)
                {
                    this.Tables.Copy(source, target, destSheet.Tables);
                }
                // Source number formats are collected into an IntervalSet, then x maps them onto
                // the target span in a new set, which the destination Tables applies through aoc.
                var fmtIdSource = this.GetNumberFormats(source);
                var fmtIdTarget = new IntervalSet<string>();
                fmtIdSource.x(source, target, fmtIdTarget);
                destSheet.Tables.aoc(fmtIdTarget);
            }
            // Row sizes are copied either as part of a Formats paste when source.k is set, or
            // whenever the RowHeights flag is present, even without Formats.
            if ((pasteFormats && source.k) || (pasteType & PasteType.RowHeights) == PasteType.RowHeights)
            {
                this.RowSpans.Copy(source.p, source.i, target.g, target.i, destSheet.RowSpans);
            }
            // Same rule for columns: source.l with Formats, or the ColumnWidths flag on its own.
            if ((pasteFormats && source.l) || (pasteType & PasteType.ColumnWidths) == PasteType.ColumnWidths)
            {
                this.ColumnSpans.Copy(source.o, source.j, target.h, target.j, destSheet.ColumnSpans);
            }
            // Runs for every paste type, after all stores are updated, using the names queued in
            // the context.
            this.CopyDefinedNames(destSheet, context);
            // Calculation is turned back on only after every store and name is in place.
            if (suspendCalc)
            {
                destSheet.Book.EnableCalculation = true;
            }
            if (needsRefresh)
            {
                // The refresh goes to this sheet's Layout when both sheets share a book, and to
                // the destination sheet's Layout otherwise.
                if (sameBook)
                {
                    this.Layout.jt(target);
                }
                else
                {
                    destSheet.Layout.jt(target);
                }
            }
            //copy graphics objects
            if (this.filterHost != null & pasteFormats)
            {
                // The trailing false is the flag PasteCells passes as true. Both objects are only
                // asked to copy when Formats is pasted.
                this.filterHost.au(source, target, destSheet, false);
            }
            //copy drawings
            if (this.backgroundSource != null & pasteFormats)
            {
                this.backgroundSource.au(source, target, destSheet, false);
            }
            // Resetting the maps to null keeps later operations on this sheet from reading
            // mappings built for this copy.
            if (!sameBook)
            {
                this.CalcIndexMap = null;
                this.StringOverrideMap = null;
                this.CalcReverseMap = null;
            }
            this.DependencyMap.Clear();
        }
        /// <summary>
        /// Copy contents of one sheet to another sheet.
        /// </summary>
        public bool Copy(CellRange range, int rowIx, int colIx, Worksheet destSheet, PasteType pasteType = PasteType.Default){
            // Same guard as the span-based overload. It throws before anything is modified.
            if (!this.CanCopyRange(range, rowIx, colIx, destSheet))
            {
                throw new System.InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
            }
            var pasteValu = (pasteType & PasteType.Values) == PasteType.Values;
            bool suspendCalc = !pasteValu && destSheet.Book.EnableCalculation;
            if (suspendCalc)
            {
                destSheet.Book.EnableCalculation = false;
            }
            // The destination block has the source's extent anchored at rowIx/colIx. For example,
            // range.i = 3, range.j = 2, rowIx = 10 and colIx = 4 give CellRange(10, 4, 3, 2).
            CellRange targetRange = new CellRange(rowIx, colIx, range.i, range.j);
            bool sameBook = object.ReferenceEquals(this.Book, destSheet.Book);
            bool pasteFormulas = (pasteType & PasteType.Formulas) == PasteType.Formulas;
            if (!sameBook && pasteFormulas)
            {
                //copy defnames
                this.LogInvalidReferences(this, destSheet.Book, range);
            }
            // Unlike the span-based overload, the maps are created for every call, same book or
            // not, and always nulled before returning.
            this.CalcIndexMap = new System.Collections.Generic.Dictionary<int, int>();
            this.CalcReverseMap = new System.Collections.Generic.Dictionary<int, int>();
            this.StringOverrideMap = new System.Collections.Generic.Dictionary<string, string>();
            this.DependencyMap.Clear();
            PasteContext context = new PasteContext();
            bool pasteFormats = (pasteType & PasteType.Formats) == PasteType.Formats;
            if (pasteFormats)
            {
                this.Cache2.cj(context, range, rowIx, colIx, destSheet.Cache2);
                this.Charts.cj(context, range, rowIx, colIx, destSheet.Charts);
                this.Formulas2.cj(range, rowIx, colIx, destSheet.Formulas2);
                this.Validations.cj(range, rowIx, colIx, destSheet.Validations);
                this.CellStore.cj(range, rowIx, colIx, destSheet.CellStore);
            }
            bool needsRefresh = false;
            if (pasteFormulas)
            {
                foreach (string name in this.Layout.lo(range))
                {
                    context.a.Add(name);
                }
            }
            if (pasteValu || pasteFormulas)
            {
                // Pivots.ar gets the computed targetRange, while the other stores receive the raw
                // rowIx/colIx anchor.
                needsRefresh = this.Pivots.ar(range, targetRange, destSheet.Pivots, pasteValu, pasteFormulas);
            }
            if (pasteFormats)
            {
                this.Tables.Copy(range, rowIx, colIx, destSheet.Tables);
                this.CellFlags.aov(range, rowIx, colIx, destSheet.CellFlags);
                this.CellValues.art(range, rowIx, colIx, destSheet.CellValues);
                this.CellFormulas.art(range, rowIx, colIx, destSheet.CellFormulas);
                this.CellFormats.art(range, rowIx, colIx, destSheet.CellFormats);
                this.Charts2.art(range, rowIx, colIx, destSheet.Charts2);
                this.Filters.art(range, rowIx, colIx, destSheet.Filters);
                this.ColumnNames.art(range, rowIx, colIx, destSheet.ColumnNames);
                this.HeaderCells.art(range, rowIx, colIx, destSheet.HeaderCells);
                this.Drawings.cj(range, rowIx, colIx, destSheet.Drawings);
                this.Hyperlinks.Copy(range, rowIx, colIx, destSheet.Hyperlinks);
                this.Book.ko.afn(range, rowIx, colIx, (IWorksheet2)this);
                this.Pictures.Copy(range, rowIx, colIx, destSheet.Pictures);
                this.CommentStoreItems.Copy(range, rowIx, colIx, destSheet.CommentStoreItems);
                this.Pivots.au(range, rowIx, colIx, destSheet.Pivots);
                this.Charts3.art(range, rowIx, colIx, destSheet.Charts3);
            }
            else if ((pasteType & PasteType.NumberFormats) == PasteType.NumberFormats)
            {
                // Here Tables are copied whether or not the books differ.
                this.Tables.Copy(range, rowIx, colIx, destSheet.Tables);
                var fmtIdSource = this.GetNumberFormats(range);
                // The source set is shifted in place by the anchor offset before it is applied.
                // For example, range.g = 2 and rowIx = 7 shift by 5; range.h = 1 and colIx = 1
                // shift by 0.
                fmtIdSource.ar(rowIx - range.g, colIx - range.h);
                destSheet.Tables.aoc(fmtIdSource);
            }
            if ((pasteFormats && range.k) || (pasteType & PasteType.RowHeights) == PasteType.RowHeights)
            {
                // Row sizes are copied from range.p for range.i entries to rowIx, under the same
                // Formats-or-RowHeights rule as the other overload.
                this.RowSpans.Copy(range.p, range.i, rowIx, destSheet.RowSpans);
            }
            if ((pasteFormats && range.l) || (pasteType & PasteType.ColumnWidths) == PasteType.ColumnWidths)
            {
                this.ColumnSpans.Copy(range.o, range.j, colIx, destSheet.ColumnSpans);
            }
            this.CopyDefinedNames(destSheet, context);
            if (suspendCalc)
            {
                destSheet.Book.EnableCalculation = true;
            }
            if (needsRefresh)
            {
                if (sameBook)
                {
                    this.Layout.jt(targetRange);
                }
                else
                {
                    destSheet.Layout.jt(targetRange);
                }
            }
            //copy shapes
            if (this.filterHost != null & pasteFormats)
            {
                this.filterHost.av(range, rowIx, colIx, destSheet, false);
            }
            //copy drawings
            if (this.backgroundSource != null & pasteFormats)
            {
                this.backgroundSource.av(range, rowIx, colIx, destSheet, false);
            }
            this.CalcIndexMap = null;
            this.StringOverrideMap = null;
            this.CalcReverseMap = null;
            this.DependencyMap.Clear();
            // Always returns true. Every failure path throws instead.
            return true;
        }
        /// <summary>
        /// Cut contents of one sheet and paste to another sheet.
        /// </summary>
        public bool PasteCells(CellRange range, int rowIx, int colIx, Worksheet destSheet, PasteType pasteT = PasteType.Default){
            // The layout-aware check runs before any change, so a refused move leaves both sheets
            // as they were.
            if (!this.CanCopyRangeWithLayout(range, rowIx, colIx, destSheet))
            {
                throw new System.InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
            }
            var pasteValu = (pasteT & PasteType.Values) == PasteType.Values;
            bool suspendCalc = !pasteValu && destSheet.Book.EnableCalculation;
            if (suspendCalc)
            {
                destSheet.Book.EnableCalculation = false;
            }
            // PasteCells never creates CalcIndexMap, CalcReverseMap or StringOverrideMap. It only
            // resets DependencyMap.
            this.DependencyMap.Clear();
            PasteContext context = new PasteContext();
            bool pasteFormats = (pasteT & PasteType.Formats) == PasteType.Formats;
            Dictionary<CellRange, System.Tuple<string, string>> sparklineFormulas = null;
            // The dictionary is built only for a Formats move to a different sheet when the
            // store's rk collection is non-empty. It captures each item's formula text, under this
            // sheet's Name, and its text while the items still sit on the source sheet.
            if (pasteFormats && destSheet != this && this.CommentStoreItems.rk.Count > 0)
            {
                sparklineFormulas = new Dictionary<CellRange, System.Tuple<string, string>>();
                foreach (var entry in this.CommentStoreItems.aix(range))
                {
                    var item = entry.Item2;
                    // Keyed by item.Range, so a later entry with an equal range replaces an
                    // earlier one.
                    sparklineFormulas[item.Range] = System.Tuple.Create<string, string>(item.GetFormulaText(Name), item.GetText());
                }
            }
            if (pasteFormats)
            {
                // The move path uses the ck variants where Copy uses cj, in the same store order.
                this.Cache2.ck(context, range, rowIx, colIx, destSheet.Cache2);
                this.Charts.ck(context, range, rowIx, colIx, destSheet.Charts);
                this.Formulas2.ck(range, rowIx, colIx, destSheet.Formulas2);
                this.Validations.ck(range, rowIx, colIx, destSheet.Validations);
                this.CellStore.ck(range, rowIx, colIx, destSheet.CellStore);
            }
            bool pasteFormulas = (pasteT & PasteType.Formulas) == PasteType.Formulas;
            if (pasteFormulas){
                foreach (var item in this.Layout.lo(range))
                {
                    context.a.Add(item);
                }
            }
            // Unlike both Copy overloads, the pivot step runs for every paste type, not only when
            // values or formulas are pasted.
            bool needsRefresh = this.Pivots.av(range, rowIx, colIx, destSheet.Pivots, pasteValu, pasteFormulas);
            if (pasteFormats)
            {
                // Tables and cell flags are skipped when OverlapsTable reports true for the
                // source, the moved-to block and destSheet. Every other store is still moved.
                if (!this.OverlapsTable(range, new CellRange(rowIx, colIx, range.i, range.j), destSheet))
                {
                    this.Tables.hy(range, rowIx, colIx, destSheet.Tables);
                    this.CellFlags.aou(range, rowIx, colIx, destSheet.CellFlags);
                }
                this.Drawings.ck(range, rowIx, colIx, destSheet.Drawings);
                this.CellValues.aru(range, rowIx, colIx, destSheet.CellValues);
                this.CellFormulas.aru(range, rowIx, colIx, destSheet.CellFormulas);
                this.CellFormats.aru(range, rowIx, colIx, destSheet.CellFormats);
                this.Charts2.aru(range, rowIx, colIx, destSheet.Charts2);
                this.Filters.aru(range, rowIx, colIx, destSheet.Filters);
                this.ColumnNames.aru(range, rowIx, colIx, destSheet.ColumnNames);
                this.HeaderCells.aru(range, rowIx, colIx, destSheet.HeaderCells);
                this.Hyperlinks.hy(range, rowIx, colIx, destSheet.Hyperlinks);
                this.Book.ko.afo(range, rowIx, colIx, this);
                this.Pictures.hy(range, rowIx, colIx, this, destSheet);
                // The captured texts are used only when the dictionary was built and the store is
                // a LinkedNameStore. Otherwise the plain hy move runs.
                if (sparklineFormulas != null && this.CommentStoreItems is LinkedNameStore store)
                {
                    store.j(range, rowIx, colIx, destSheet.CommentStoreItems, sparklineFormulas);
                }
                else
                {
                    this.CommentStoreItems.hy(range, rowIx, colIx, destSheet.CommentStoreItems);
                }
                this.Pivots.aw(range, rowIx, colIx, destSheet.Pivots);
                this.Pictures2.h(range, rowIx, colIx, destSheet.Pictures2);
                this.Charts3.aru(range, rowIx, colIx, destSheet.Charts3);
            }
            //copy shapes
            if (this.filterHost != null & pasteFormats)
            {
                // Shapes and drawings move before row and column sizes here, the reverse of Copy.
                // The trailing true marks this as the move form of av.
                this.filterHost.av(range,rowIx,colIx,destSheet,true);
            }
            //copy drawings
            if (this.backgroundSource != null & pasteFormats)
            {
                this.backgroundSource.av(range,rowIx,colIx,destSheet,true);
            }
            if ((pasteFormats && range.k) || (pasteT & PasteType.RowHeights) == PasteType.RowHeights)
            {
                this.RowSpans.hy(range.p, range.i, rowIx, destSheet.RowSpans);
            }
            if ((pasteFormats && range.l) || (pasteT & PasteType.ColumnWidths) == PasteType.ColumnWidths)
            {
                this.ColumnSpans.hy(range.o, range.j, colIx, destSheet.ColumnSpans);
            }
            this.CopyDefinedNames(destSheet, context);
            if (suspendCalc)
            {
                destSheet.Book.EnableCalculation = true;
            }
            if (needsRefresh)
            {
                // Both the vacated source range on this sheet and the filled block on destSheet
                // are refreshed, because content has left one and arrived in the other.
                this.Layout.jt(range);
                CellRange s = new CellRange(rowIx, colIx, range.i, range.j);
                destSheet.Layout.jt(s);
            }
            this.DependencyMap.Clear();
            return true;
        }
        /// <summary>
        /// For each queued name, the sheet-level collections are tried first and the book-level
        /// ones second. The copied flag allows at most one add per name per pass.
        /// </summary>
        private void CopyDefinedNames(Worksheet target, PasteContext context){
            foreach (string item in context.a)
            {
                bool copied = false;
                // When the target sheet's em.lr(item) is false, the name is looked up in this
                // sheet's Layout.em. If it is found, the result of its c() is added to the target
                // sheet.
                if (!target.Layout.em.lr(item))
                {
                    GrapeCity.Documents.Excel.DefinedName sheetName = this.Layout.em[item];
                    if (sheetName != null)
                    {
                        target.Layout.em.Add(sheetName.c());
                        copied = true;
                    }
                }
                // Book level is tried only when no sheet-level name was added, using the same lr
                // test and c() copy against the destination book.
                if (!copied && !target.Book.dn.em.lr(item))
                {
                    GrapeCity.Documents.Excel.DefinedName bookName = this.Book.dn.em[item];
                    if (bookName != null)
                    {
                        target.Book.dn.em.Add(bookName.c());
                        copied = true;
                    }
                }
            }
        }
        /// <summary>
        /// Returns true on the first table in this sheet's Drawings.Tables for which tb.b.c(source)
        /// holds, tb.b differs from source, and the destination's selection object's r(target) is
        /// false. An empty table list yields false.
        /// </summary>
        private bool OverlapsTable(CellRange source, CellRange target, Worksheet sheet) {
            var tabCols = sheet.GetSelection();
            foreach (var tb in this.Drawings.Tables)
            {
                if (tb.b.c(source) && !tb.b.Equals(source))
                {
                    if (!tabCols.r(target))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The autoFit argument selects the axis: true calls RowSpans.ag and false calls
        /// ColumnSpans.ag, with the same ix and h.
        /// </summary>
        public void SetRowHidden(int ix, int h, bool autoFit){
            if (autoFit)
            {
                this.RowSpans.ag(ix, h);
            }
            else
            {
                this.ColumnSpans.ag(ix, h);
            }
        }
        /// <summary>
        /// Auto-fit row heights.
        /// </summary>
        public void AutoFitRows(int startRow, int rowCount){
            // The requested rows are gathered into a FilterRangeCollection. When its g count is
            // zero, nothing is measured or written.
            FilterRangeCollection rows = new FilterRangeCollection();
            rows.f(startRow, rowCount, true);
            if (rows.g == 0)
            {
                return;
            }
            CellRange3 rowRanges = new CellRange3();
            foreach (IndexRange item in rows)
            {
                // Each interval becomes a block 16384 wide, the column count of an Excel
                // worksheet, starting at column 0.
                rowRanges.o(new CellRange(item.Start, 0, item.Length, 16384));
            }
            // The style groups from Tables.ahn are narrowed with ag against the row blocks before
            // the per-group heights are measured.
            IntervalSet<int> styleGroups = this.Tables.ahn();
            styleGroups.ag(rowRanges);
            rowRanges.ad();
            IntervalSet<int> styleMap = new IntervalSet<int>();
            // styleMap is seeded with the style at index 0 across the whole blocks, then
            // overwritten for each run with that run's style.
            styleMap.ad(rowRanges, this.Tables.agb(0).nrb);
            foreach (ValuedRange<int> group in styleGroups)
            {
                foreach (PositionEntry<int> entry in group.Content)
                {
                    styleMap.ac(new CellRange(group.Start, entry.jbr, group.Length, entry.d), this.Tables.agb(entry.jbt).nrb);
                }
            }
            foreach (ValuedRange<int> group in styleGroups)
            {
                // A row group's height is the largest anx value among its style entries. A group
                // with no entries stays at 0.
                double num = 0;
                foreach (PositionEntry<int> entry in group.Content)
                {
                    double dimFmtHeigt = this.Tables.anx(entry.jbt);
                    if (num < dimFmtHeigt)
                    {
                        num = dimFmtHeigt;
                    }
                }
                // The largest value is scaled by 1.1 and rounded to the nearest quarter. For
                // example, 15 becomes 16.5 (66 quarters); 13 becomes 14.3, 57.2 quarters, which
                // rounds to 57, giving 14.25. Math.Round uses banker's rounding at exact halves.
                num = System.Math.Round(num * 1.1 * 4) / 4;
                this.RowSpans.ap(group.Start, group.Length, num);
            }
        }
        public AnchorCollection<double> GetColumnSpans(RenderTarget kind){
            return this.ColumnSpans.ao(kind);
        }
        /// <summary>
        /// Reads ColumnSpans.aj for the single given index. GetColumnWidthRange sums the same call.
        /// </summary>
        public double GetRowPixelHeight(int colIx, bool forceAutoFit = true){
            return this.ColumnSpans.aj(colIx, forceAutoFit);
        }
        /// <summary>
        /// Retrieves the total width of the specified range of columns.
        /// </summary>
        /// <param name="colIx">starting column index</param>
        /// <param name="count">specifies the number of columns targeted</param>
        /// <param name="forceAutoFit">whether to use AutoFit information to calculate the autofit width of hidden columns.</param>
        public double GetColumnWidthRange(int colIx, int count, bool forceAutoFit = true){
            // Adds aj for count consecutive indexes starting at colIx. A count of zero or less
            // returns 0.
            double num = 0;
            for (int i = 0; i < count; i++)
            {
                num += this.ColumnSpans.aj(colIx + i, forceAutoFit);
            }
            return num;
        }
        public double GetAxisSize(RenderTarget kind, int colIx, bool hidden_included = true){
            return this.ColumnSpans.am(kind, colIx, hidden_included);
        }
        public double GetTextWidth(RenderTarget kind, int offset, int count, bool hiddenIncluded = true){
            // Sums GetAxisSize over count consecutive indexes with the same kind and hidden flag.
            // Zero or negative count gives 0.
            double num = 0;
            for (int i = 0; i < count; i++)
            {
                num += this.GetAxisSize(kind, offset + i, hiddenIncluded);
            }
            return num;
        }
        public void SetColumnGroup(int ix, int count, bool autoFit){
            this.ColumnSpans.bd(ix, count, autoFit, true);
        }
        public void SetColumnGroups(IEnumerable<IndexRange> items, bool autoFit)
        {
            this.ColumnSpans.bd(items, autoFit);
        }
        public void SetColumnWidth(int ix, int cnt, double s){
            this.ColumnSpans.ak(ix, cnt, s);
        }
        public void SetColumnBaseline(int ix, int cnt, double s){
            this.ColumnSpans.al(ix, cnt, s);
        }
        public AnchorCollection<double> GetRowSpans(RenderTarget kind){
            return this.RowSpans.ao(kind);
        }
        public double GetRowSize(RenderTarget kind, int rowIndex, bool forceAutoFit = true){
            return this.RowSpans.am(kind, rowIndex, forceAutoFit);
        }
        public double GetColumnPixelWidth(int rowIndex, int count, bool forceAutoFit = true){
            // Sums GetRowSize over count indexes, always with RenderTarget.Pdf.
            double num = 0;
            for (int i = 0; i < count; i++)
            {
                num += this.GetRowSize(RenderTarget.Pdf, rowIndex + i, forceAutoFit);
            }
            return num;
        }
        public void SetRowHeight(int ix, int cnt, double s){
            // RowSpans.az.y runs first, then the size is stored. A size of zero or below then
            // marks the rows through io with true, the call SetRowHidden2 makes with its hidden
            // argument; any positive size calls io with false.
            this.RowSpans.az.y(ix, cnt);
            this.RowSpans.ap(ix, cnt, s);
            if (s <= 0)
            {
                this.RowSpans.io(ix, cnt, true);
                return;
            }
            this.RowSpans.io(ix, cnt, false);
        }
        public int GetRowIndexAtOffset(double hight, RenderTarget kind, out double lineStart){
            double num = (double)hight;
            // The fallback for an offset beyond every visible row: RowCount when positive,
            // otherwise int.MaxValue.
            int num2 = (base.RowCount > 0) ? base.RowCount : int.MaxValue;
            // Walks rows 0 to 1048575, the Excel row limit. Rows whose az flag is true are skipped
            // and consume no offset.
            for (int i = 0; i < 1048576; i++)
            {
                bool? hidden = this.RowSpans.az(i, 1);
                if (!hidden.HasValue || !hidden.Value)
                {
                    // Row sizes are always measured with RenderTarget.Pdf. kind only sets the
                    // tolerance of IsNearZero.
                    double rowHeight = this.GetRowSize(RenderTarget.Pdf, i, true);
                    num -= rowHeight;
                    // An offset landing on a row's far edge (within tolerance) belongs to the next
                    // row, with lineStart 0. For example, heights 20 and 20 with offset 40 leave 0
                    // after row 1, so the result is 2.
                    if (DoubleExtensions.IsNearZero(num, kind))
                    {
                        lineStart = 0;
                        return i + 1;
                    }
                    if (num < 0.0)
                    {
                        // Inside a row, lineStart is the distance from the row's start. For
                        // heights 20 and 20 with offset 30, the remainder goes 10 then -10, so the
                        // result is row 1 with lineStart 10.
                        lineStart = num + rowHeight;
                        return i;
                    }
                }
            }
            lineStart = 0;
            return num2;
        }
        public int GetRowAtOffset(double hight, RenderTarget kind){
            double lineStart = default(double);
            return this.GetRowIndexAtOffset(hight, kind, out lineStart);
        }
        public int GetColumnAtOffset(double width, RenderTarget kind){
            double lineStart = default(double);
            return this.GetColumnIndexAtOffset(width, kind, out lineStart);
        }
        public int GetColumnIndexAtOffset(double width, RenderTarget kind, out double lineStart){
            double num = (double)width;
            // MeasureWidth runs before the scan, then the same subtract-and-compare walk as the
            // row version runs over 16384 columns.
            this.MeasureWidth(kind);
            int num2 = (base.ColumnCount > 0) ? base.ColumnCount : int.MaxValue;
            for (int i = 0; i < 16384; i++)
            {
                bool? hidden = this.ColumnSpans.az(i, 1);
                if (!hidden.HasValue || !hidden.Value)
                {
                    double columnWidth;
                    if (kind == RenderTarget.Pdf)
                    {
                        // For Pdf, the scaled width is passed through FormulaDecoder.h with -1
                        // before it is subtracted. Other targets use GetScaledHeight directly.
                        columnWidth = FormulaDecoder.h(this.GetScaledHeight(kind, i), -1);
                    }
                    else
                    {
                        columnWidth = this.GetScaledHeight(kind, i);
                    }
                    num -= columnWidth;
                    if (DoubleExtensions.IsNearZero(num, kind))
                    {
                        lineStart = 0;
                        return i + 1;
                    }
                    if (num < 0.0)
                    {
                        lineStart = (double)(num + columnWidth);
                        return i;
                    }
                }
            }
            lineStart = 0;
            return num2;
        }
        public CellRange GetCellRangeFromRect(Box m, RenderTarget kind){
            // m.g and m.e give the first row and column, m.h and m.f the last. Counts are
            // inclusive, so rows 3 to 5 give a count of 3.
            int rowIx = this.GetRowAtOffset(m.g, kind);
            int colIx = this.GetColumnAtOffset(m.e, kind);
            int num = this.GetRowAtOffset(m.h, kind);
            int num2 = this.GetColumnAtOffset(m.f, kind);
            return new CellRange(rowIx, colIx, num - rowIx + 1, num2 - colIx + 1);
        }
        public double MeasureWidth(RenderTarget kind){
            if (this.Book == null)
            {
                // Without a book, defaultPadding is returned. For Pdf it is scaled by 96/72, so 9
                // becomes 12.
                if (kind == RenderTarget.Pdf)
                {
                    return this.defaultPadding / 72.0 * 96.0;
                }
                return this.defaultPadding;
            }
            // With a book, the value comes from the book for the given target.
            return this.Book.asr(kind);
        }
        public bool? GetRowFlag(int rowIndex, int count){
            return this.RowSpans.az(rowIndex, count);
        }
        public bool? GetColumnFlag(int colIndex, int count){
            return this.ColumnSpans.az(colIndex, count);
        }
        /// <summary>
        /// Returns the ao collection of RowSpans when row is true, otherwise that of ColumnSpans.
        /// </summary>
        public FilterRangeCollection GetAxisIndex(bool row){
            if (row)
            {
                return this.RowSpans.ao;
            }
            return this.ColumnSpans.ao;
        }
        /// <summary>
        /// Despite the name, this only reads. It returns the az flag of one row or column, and a
        /// null flag counts as false.
        /// </summary>
        public bool SetColumnHidden(int ix,bool row){
            if (row)
            {
                return this.RowSpans.az(ix, 1).GetValueOrDefault();
            }
            return this.ColumnSpans.az(ix, 1).GetValueOrDefault();
        }
        public void SetRowGroup(int ix, int count, bool autoFit){
            this.RowSpans.bd(ix, count, autoFit, true);
        }
        public void SetRowGroups(IEnumerable<IndexRange> items, bool autoFit)
        {
            this.RowSpans.bd(items, autoFit);
        }
        public void SetRowHidden2(int ix, int ct, bool hidden){
            this.RowSpans.io(ix, ct, hidden);
        }
        /// <summary>
        /// Both range helpers pass the same items, axis and options to DrawingCollection and differ
        /// only in the member called.
        /// </summary>
        public void ApplyRangeStyle(FilterRangeCollection items,bool row, ChangeOptions ss){
            this.DrawingCollection.bbo(items, row, ss);
        }
        public void ApplyRangeBorder(FilterRangeCollection items,bool row, ChangeOptions ss){
            this.DrawingCollection.bbp(items, row, ss);
        }
        /// <summary>
        /// Reads ai with true for the chosen axis.
        /// </summary>
        public double GetAxisSizeAt(int ix, bool row){
            if (row)
            {
                return this.RowSpans.ai(ix, true);
            }
            return this.ColumnSpans.ai(ix, true);
        }
        /// <summary>
        /// Returns sorted, distinct boundary indexes from style runs and axis data. With neither
        /// flag set, the list is empty.
        /// </summary>
        public System.Collections.Generic.List<int> GetUsedRowIndexes(UsedRangeType type=UsedRangeType.All,AnchorCollection<int> rowStyle=null){
            HashSet<int> hashSet = new HashSet<int>();
            if ((type & UsedRangeType.Style) == UsedRangeType.Style)
            {
                // A caller-supplied rowStyle is used as is. Otherwise the sheet's runs from
                // Tables.@and are read, and a null result adds nothing.
                if (rowStyle == null)
                {
                    rowStyle = this.Tables.@and();
                }
                if (rowStyle != null)
                {
                    foreach (PositionEntry<int> item in rowStyle)
                    {
                        hashSet.Add(item.jbr);
                        hashSet.Add(item.jbs);
                    }
                }
            }
            if ((type & UsedRangeType.Axis) == UsedRangeType.Axis)
            {
                // Size runs, ao ranges and at runs each add their start and end.
                foreach (PositionEntry<double> item2 in this.RowSpans.ap)
                {
                    hashSet.Add(item2.jbr);
                    hashSet.Add(item2.jbs);
                }
                foreach (IndexRange item3 in this.RowSpans.ao)
                {
                    hashSet.Add(item3.Start);
                    hashSet.Add(item3.End);
                }
                foreach (PositionEntry<int> entry in this.RowSpans.at)
                {
                    hashSet.Add(entry.jbr);
                    hashSet.Add(entry.jbs);
                }
                // Each single index in au adds itself and the index after it, so both edges of
                // that one-wide span are included.
                foreach (int index in this.RowSpans.au)
                {
                    hashSet.Add(index);
                    hashSet.Add(index + 1);
                }
            }
            List<int> list = hashSet.ToList();
            list.Sort();
            return list;
        }
        public List<int> GetUsedColumnIndexes(UsedRangeType type = UsedRangeType.All){
            HashSet<int> hashSet = new HashSet<int>();
            if ((type & UsedRangeType.Style) == UsedRangeType.Style)
            {
                AnchorCollection<int> styles = this.Tables.@and();
                if (styles != null)
                {
                    // Before boundaries are collected, the loop runs from the last entry down to
                    // index 1. When an entry's jbt equals its predecessor's, styles.w is called
                    // with the predecessor's jbs, the gap up to this entry's jbr, and the shared
                    // jbt. For example, jbs 3 and jbr 6 with value 5 give w(3, 3, 5). With h of 1
                    // or less the loop does not run.
                    for (int num = styles.h - 1; num > 0; num--)
                    {
                        if (styles[num].jbt == styles[num - 1].jbt)
                        {
                            int o = styles[num - 1].jbs;
                            int n = styles[num].jbr - styles[num - 1].jbs;
                            styles.w(o, n, styles[num - 1].jbt);
                        }
                    }
                    foreach (PositionEntry<int> item in styles)
                    {
                        hashSet.Add(item.jbr);
                        hashSet.Add(item.jbs);
                    }
                }
            }
            if ((type & UsedRangeType.Axis) == UsedRangeType.Axis)
            {
                foreach (PositionEntry<double> item2 in this.ColumnSpans.ap)
                {
                    hashSet.Add(item2.jbr);
                    hashSet.Add(item2.jbs);
                }
                foreach (IndexRange item3 in this.ColumnSpans.ao)
                {
                    hashSet.Add(item3.Start);
                    hashSet.Add(item3.End);
                }
                foreach (PositionEntry<int> entry in this.ColumnSpans.at)
                {
                    hashSet.Add(entry.jbr);
                    hashSet.Add(entry.jbs);
                }
                foreach (int index in this.ColumnSpans.au)
                {
                    hashSet.Add(index);
                    hashSet.Add(index + 1);
                }
            }
            List<int> list = hashSet.ToList();
            list.Sort();
            return list;
        }
        /// <summary>
        /// Both auto-size switches read and write the an flag of the matching axis.
        /// </summary>
        public bool AutoRowHeight{
            get{
                return this.RowSpans.an;
            }
            set{
                this.RowSpans.an = value;
            }
        }
        public bool AutoColumnWidth{
            get{
                return this.ColumnSpans.an;
            }
            set{
                this.ColumnSpans.an = value;
            }
        }
        public int FirstRowIndex{
            get{
                return this.RowSpans.ai;
            }
        }
        public int ColumnCapacity{
            get{
                return this.ColumnSpans.ai;
            }
        }
        /// <summary>
        /// Stored in lz. Nothing here changes it except the setter.
        /// </summary>
        public int LayoutVersion{
            get{
                return this.lz;
            }
            set{
                this.lz = value;
            }
        }
        public bool IsRowCustom(int rowIndex){
            return this.RowSpans.be(rowIndex);
        }
        public bool IsColumnCustom(int colIndex){
            return this.ColumnSpans.be(colIndex);
        }
        /// <summary>
        /// Resets one row and one column independently through ib.
        /// </summary>
        public void ResetAxisSizes(int row,int col){
            this.RowSpans.ib(row);
            this.ColumnSpans.ib(col);
        }
        public void SetRangeAutoFit(IEnumerable<CellRange> rows_cols){
            FilterRangeCollection row = new FilterRangeCollection();
            FilterRangeCollection col = new FilterRangeCollection();
            foreach (var range in rows_cols)
            {
                // A range with k set contributes its rows, one with l set its columns, and any
                // other range both. ic then runs on both collections, even when they are empty.
                if (range.k)
                {
                    row.f(range.g, range.i, true);
                }
                else if (range.l)
                {
                    col.f(range.h, range.j, true);
                }
                else
                {
                    row.f(range.g, range.i, true);
                    col.f(range.h, range.j, true);
                }
            }
            this.RowSpans.ic(row);
            this.ColumnSpans.ic(col);
        }
        public void ClearRangeSizes(CellRange s)
        {
            // Any range without k is treated as columns and returns early. Ranges with k clear row
            // sizes.
            if (!s.k)
            {
                this.ColumnSpans.hz(s.h, s.j);
                return;
            }
            this.RowSpans.hz(s.g, s.i);
        }
        public void RemoveRangeSizes(CellRange s)
        {
            if (!s.k)
            {
                this.ColumnSpans.ia(s.h, s.j);
            }
            else
            {
                this.RowSpans.ia(s.g, s.i);
            }
            // After removal, the data in s is located, and Layout is refreshed only when that used
            // range's s flag is false.
            CellRange used = this.GetUsedRange(UsedRangeType.Data, s, GrapeCity.Documents.Excel.nj.Default, false);
            if (!used.s)
            {
                this.Layout.jt(used);
            }
        }
        public int GetRangeSize(CellRange s){
            // Column ranges need l without k. Row ranges need k. Any other range throws, while
            // SetRangeSize quietly does nothing for the same input.
            if (s.l && !s.k)
            {
                return this.ColumnSpans.ik(s.h);
            }
            if (s.k)
            {
                return this.RowSpans.ik(s.g);
            }
            throw new System.InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
        }
        public void SetRangeSize(CellRange s, int rows_cols_count)
        {
            if (s.l && !s.k)
            {
                this.ColumnSpans.ij(s.h, s.j, rows_cols_count);
                return;
            }
            if (s.k)
            {
                this.RowSpans.ij(s.g, s.i, rows_cols_count);
            }
        }
        public bool GetAxisFlag(bool row, int ix){
            if (row)
            {
                return this.RowSpans.ii(ix);
            }
            return this.ColumnSpans.ii(ix);
        }
        public void SetRangeFlag(CellRange s, bool bVisible){
            if (!s.k)
            {
                this.ColumnSpans.ih(s.h, bVisible);
            }
            else
            {
                this.RowSpans.ih(s.g, bVisible);
            }
            // Same follow-up as RemoveRangeSizes: the used data range inside s is refreshed in
            // Layout unless its s flag is set.
            CellRange used = this.GetUsedRange(UsedRangeType.Data, s, GrapeCity.Documents.Excel.nj.Default, false);
            if (!used.s)
            {
                this.Layout.jt(used);
            }
        }
        public void ClearContents(CellRange range){
            // Clears through Pivots.j, the same call ClearFormats makes before resetting
            // alignment.
            this.Pivots.j(range);
        }
        public IEnumerable<CellRange> GetRanges(CellRange s){
            return this.Pivots.m(s);
        }
        public IEnumerable<CellRange> GetRangesAt(CellRange3 r){
            return this.Pivots.n(r);
        }
        public IEnumerable<CellRange> GetAllRanges(bool b){
            return this.Pivots.a(b);
        }
        public bool AllRangesValid(IEnumerable<CellRange> ranges){
            return this.Pivots.o(ranges);
        }
        public CellRange GetRangeAt(int sheetRowIdx, int sheetColIdx){
            return this.Pivots.p(sheetRowIdx, sheetColIdx);
        }
        public bool IsSelectable(IEnumerable<CellRange> pts){
            // Hyperlinks are checked first. If they refuse, Pivots.i is never called because &&
            // short-circuits.
            return this.Hyperlinks.nl(pts) && this.Pivots.i(pts);
        }
        public void DeleteRanges(IEnumerable<CellRange> ranges, bool all_rows=false){
            // The scope from hu(true, true) covers the check, every store update and the selection
            // change, and is disposed even when the check throws.
            using (this.Book.dn.hu(true, true))
            {
                if (!this.IsSelectable(ranges))
                {
                    throw new System.InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
                }
                // With all_rows, each range is split into one-row ranges for indexes p up to r,
                // keeping h and j. For example, p = 2 and r = 5 give three ranges, at 2, 3 and 4.
                if (all_rows)
                {
                    List<CellRange> list = new List<CellRange>();
                    foreach (CellRange item in ranges)
                    {
                        for (int i = item.p; i < item.r; i++)
                        {
                            list.Add(new CellRange(i, item.h, 1, item.j));
                        }
                    }
                    ranges = list;
                }
                // Every store receives the same, possibly split, ranges, in this fixed order.
                this.Formulas2.iq(ranges);
                this.Validations.iq(ranges);
                this.CellStore.iq(ranges);
                this.Tables.iq(ranges);
                this.CellFormats.arz(ranges);
                this.Charts2.arz(ranges);
                this.IndexCellAccess.arz(ranges);
                this.Charts3.arz(ranges);
                this.Filters.arz(ranges);
                this.CellFlags.aow(ranges);
                this.Charts.iq(ranges);
                this.Cache2.iq(ranges);
                this.Pivots.q(ranges);
                this.CommentStoreItems.iq(ranges);
                // Guards First(), which would throw on an empty sequence.
                if (ranges.Any())
                {
                    CellRange3 oldsel = new CellRange2(this.Selection.d).c();
                    CellRange3 newsel = new CellRange2(ranges).c();
                    // The old selection set is combined with the deleted ranges through p. When
                    // the resulting j flag is false, the selection becomes the deleted ranges,
                    // with the active cell at the first range's g and h.
                    oldsel.p(newsel);
                    if (!oldsel.j)
                    {
                        this.Selection.b = new CellAddress3
                        {
                            a = ranges.First().g,
                            b = ranges.First().h
                        };
                        this.Selection.d = ranges.ToList();
                    }
                }
            }
        }
        public void ClearFormats(CellRange s){
            // Content handling is cleared first, then a style is written over s.
            this.Pivots.j(s);
            CellStyle style = new CellStyle();
            // The style sets nol and nom to Center and noo to true, and lists HAlignment,
            // VAlignment and WrapText in nok. aqv is called on the style before Tables.anv applies
            // it.
            style.nqx = new AlignmentFormat();
            style.nqx.nol = GrapeCity.Documents.Excel.HorizontalAlignment.Center;
            style.nqx.nom = GrapeCity.Documents.Excel.VerticalAlignment.Center;
            style.nqx.noo = true;
            style.nqx.nok = AlignmentFlags.HAlignment | AlignmentFlags.VAlignment | AlignmentFlags.WrapText;
            style.aqv();
            this.Tables.anv(s, style);
        }
        public void Merge(IEnumerable<CellRange> ranges){
            // Both the pivot merge and the follow-up run inside the scope from hu(true, false),
            // which is disposed even if either throws.
            using (this.Book.dn.hu(true, false))
            {
                this.Pivots.cg(ranges);
                this.ApplyInnerBorders(ranges);
            }
        }
        private void ApplyInnerBorders(IEnumerable<CellRange> ranges){
            foreach (CellRange range in ranges)
            {
                // For each range, ApplyCellValue receives null twice: once for a block starting
                // one past range.g with count i-1 and width 1, and once for a block starting one
                // past range.h with width j-1. For example, g=4, h=2, i=3, j=2 give (5,2,2,1) and
                // (4,3,3,1). A 1x1 range gets neither call.
                if (range.i > 1)
                {
                    this.ApplyCellValue(new CellRange(range.g + 1, range.h, range.i - 1, 1), null);
                }
                if (range.j > 1)
                {
                    this.ApplyCellValue(new CellRange(range.g, range.h + 1, range.i, range.j - 1), null);
                }
            }
        }
        public CellRange ExpandToBorders(CellRange range, bool flag){
            return this.Pivots.ce(range, flag);
        }
        public System.Nullable<CellRange> FindCell(int row, int column){
            return this.Pivots.cf(row, column);
        }
        public void Unmerge(){
            this.Pivots.ch();
        }
        public CellInfo GetCellInfo(int row, int col){
            return this.Pivots.jb(row, col);
        }
        /// <summary>
        /// The empty check returns false early. Otherwise the result is true as soon as one range
        /// passes IsRangeHidden.
        /// </summary>
        public bool HasAnyFilteredRange(IEnumerable<CellRange> pts){
            if (!pts.Any<CellRange>())
            {
                return false;
            }
            return pts.Any(this.IsRangeHidden);
        }
        public bool HasAnyMergedRange(System.Collections.Generic.IEnumerable<CellRange> pts){
            if (pts.Any<CellRange>())
            {
                // The cheap overlap test runs first. The pivot query runs only when Layout.dz is
                // set, and only after Layout.gx(true) has been called.
                if (pts.Any(this.IsRangeOverlapped))
                {
                    return true;
                }
                if (!this.Layout.dz)
                {
                    return false;
                }
                this.Layout.gx(true);
                return this.Pivots.as_.aj(pts);
            }
            else
            {
                return false;
            }
        }
        public CellRange FindRangeAt(int rowIndex, int colIndex){
            // The first range in Pivots.dr containing the cell wins, in dictionary order. Note the
            // call order: item.b takes colIndex before rowIndex.
            foreach (var m in this.Pivots.dr.Values)
            {
                foreach (CellRange item in m)
                {
                    if (item.b(colIndex, rowIndex))
                    {
                        return item;
                    }
                }
            }
            // When no match is found and Layout.dz is false, CellRange.jar is returned. Otherwise
            // gx(true) runs before the as_ lookup.
            if (!this.Layout.dz)
            {
                return CellRange.jar;
            }
            this.Layout.gx(true);
            return this.Pivots.as_.ah(rowIndex, colIndex);
        }
        public string FormatText(int rowIndex, int colIndex, bool? flag, bool valueOnly = false, bool formulaMode = false)
        {
            // Returns null only when the l flag of HiddenFlags.e.c is false, that object's c test
            // holds for the cell, and Cache.d finds an entry. Every other cell is formatted by
            // Pivots.bq.
            if (!this.HiddenFlags.e.c.l && this.HiddenFlags.e.c(rowIndex, colIndex) && this.Cache.d(rowIndex, colIndex) != null)
            {
                return null;
            }
            return this.Pivots.bq(rowIndex, colIndex, flag, valueOnly, formulaMode);
        }
        public int GetRowHeight(int sheetRowIndex, int sheetColIndex){
            return this.Pivots.bo(sheetRowIndex, sheetColIndex);
        }
        public bool IsMerged(int sheetRowIndex, int sheetColIndex){
            // The int returned here serves as an index into Book.dn.gi. A negative value means no
            // entry and yields false.
            int num = this.GetRowHeight(sheetRowIndex, sheetColIndex);
            if (num < 0)
            {
                return false;
            }
            return this.Book.dn.gi(num).ga;
        }
        public string GetRangesAsText(IList<CellRange> ranges){
            return this.Tables.anz(ranges);
        }
        public void SetRangesText(IEnumerable<CellRange> ranges, string text){
            this.Tables.ano(ranges, text);
        }
        public CellRange GetBoundingRange(int a, int b, int c, int d){
            int num = int.MaxValue;
            int num2 = 0;
            int a2 = -1;
            int a3 = 0;
            // The values assigned before this call are replaced, since out arguments must be set
            // by the callee.
            this.Pivots.eo(out num, out num2, out a2, out a3);
            int num3 = int.MaxValue;
            int num4 = 0;
            int num5 = -1;
            int num6 = 0;
            IntervalSet<int> styles = this.Tables.anc();
            if (styles != null && styles.k > 0)
            {
                // Style bounds come from the first run's Start and the last run's End - 1, plus
                // the smallest first jbr and the largest last jbs - 1 across runs. The - 1 makes
                // them last indexes, so the + 1 in the span counts restores the width: num9 = 2
                // and num10 = 5 give a count of 4.
                num5 = styles[0].Start;
                num6 = styles[styles.k - 1].End - 1;
                foreach (ValuedRange<int> item in styles)
                {
                    PositionEntry<int> first = item.Content[0];
                    if (num3 > first.jbr)
                    {
                        num3 = first.jbr;
                    }
                    PositionEntry<int> last = item.Content[item.Content.h - 1];
                    if (num4 < last.jbs - 1)
                    {
                        num4 = last.jbs - 1;
                    }
                }
            }
            int num7 = System.Math.Min(num, num3);
            int num8 = System.Math.Max(num2, num4);
            int num9 = System.Math.Min(a2, num5);
            int num10 = System.Math.Max(a3, num6);
            // The combined bounds are built from the min/max of the pivot and style extents. The
            // requested range is then passed through a() and e(bounds) before it is returned.
            CellRange bounds = new CellRange(num7, num9, num8 - num7 + 1, num10 - num9 + 1);
            CellRange result = new CellRange(a, b, c, d);
            result.a();
            result.e(bounds);
            return result;
        }
        public bool IsDateOrTimeCell(int rowIndex, int colIndex){
            // Only a positive code from Tables.ue is examined, and it is read as a CellReference.
            // Anything else returns false.
            int num = this.Tables.ue.c(rowIndex, colIndex);
            if (num > 0)
            {
                switch ((CellReference)num)
                {
                case CellReference.Unknown:
                    {
                        // For Unknown, only a double value can count. Its format text for the
                        // cell, parsed with the book's culture, decides whether that number is a
                        // date or time.
                        object value = this.Pivots.iv(rowIndex, colIndex, true);
                        if (value is double)
                        {
                            double num2 = (double)value;
                            string text = this.Pivots.jd(rowIndex, colIndex);
                            return this.Tables.ud.alj(text, this.Book.Culture).akq().ald(num2);
                        }
                        return false;
                    }
                // TimeSpan and DateTime are true outright, Double is false, and any other code
                // falls through to false.
                case CellReference.TimeSpan:
                    return true;
                case CellReference.DateTime:
                    return true;
                case CellReference.Double:
                    return false;
                }
                return false;
            }
            return false;
        }
    }
}
