/*
 * Handles structural edits on a worksheet: it checks whether rows, columns or cell blocks may be
 * inserted, deleted, moved or swapped, then applies the same shift to each per-sheet store in
 * turn. The public Insert and Delete methods validate a selection and classify it as rows, columns
 * or cells. They then hand it to helpers that sort the ranges and process them from the last to
 * the first inside one Book.dn.hu scope. The whole-row and whole-column operations run their Can*
 * check unless skipCheck is set, shift every collaborator, notify Book.ko and the edit session,
 * adjust drawing anchors, repeat on a linked sheet, and finish with Book.ash. Conditional-format
 * and validation ranges next to a table edge are captured before the shift and written back
 * afterwards.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /* 非公開 */
    internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, IDrawingHost, IDrawingHost2, FilterContext
    {
        /// <summary>
        /// Scans every group in Pivots.dr and returns false at the first range that matches the
        /// argument through f but fails the c test, or that has more than one in i (Columns axis)
        /// or j (other axes). Null lists are skipped, and a null or empty dictionary allows the
        /// move.
        /// </summary>
        private bool CanMoveCells(CellRange range, AxisKind axis)
        {
            // A null or empty dictionary means nothing can block the move.
            IDictionary<int, List<CellRange>> groups = this.Pivots.dr;
            if (groups == null || groups.Count == 0)
                return true;
            foreach (List<CellRange> ranges in groups.Values)
            {
                if (ranges == null)
                    continue;
                foreach (CellRange merged in ranges)
                {
                    // Only ranges that f reports as related to the argument are tested; all others
                    // are ignored.
                    if (!merged.f(range))
                        continue;
                    if (!range.c(merged))
                        return false;
                    if (axis == AxisKind.Columns)
                    {
                        // On the Columns axis a matching range with i greater than 1 blocks the
                        // move; on other axes the same test uses j.
                        if (merged.i > 1)
                            return false;
                    }
                    else if (merged.j > 1)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when there are no annotations or no ranges from GetRanges. Otherwise every
        /// range must have the same i and j as the first one, and the union of all of them must
        /// equal the argument exactly. For example, two ranges with i=2, j=1 that together exactly
        /// cover the argument pass, but a third range with i=3 fails at once.
        /// </summary>
        private bool IsMergedRangeAligned(AxisKind axis, CellRange range)
        {
            if (!this.HasAnnotations)
                return true;
            IEnumerable<CellRange> ranges = this.GetRanges(range);
            if (!ranges.Any())
                return true;
            // Both locals start as CellRange.jar and are replaced by the first range before they
            // are read.
            CellRange union = CellRange.jar;
            CellRange first = CellRange.jar;
            bool isFirst = true;
            foreach (CellRange current in ranges)
            {
                if (isFirst)
                {
                    isFirst = false;
                    first = current;
                    union = current;
                }
                else
                {
                    // A size mismatch with the first range is rejected before the union is
                    // extended, so later ranges are never merged.
                    if (current.i != first.i || current.j != first.j)
                        return false;
                    union.h(current);
                }
            }
            // Equality with the argument means the ranges tile it without a gap or overhang.
            return union.Equals(range);
        }

        /// <summary>
        /// Builds the list of indices that a shift along the given axis would need to treat
        /// specially. It takes flagged entries from ColumnSpans or RowSpans, plus each interior
        /// index of the ranges that GetRanges returns for the block. The list is not de-duplicated,
        /// so one index can appear twice when a flag and a range both cover it.
        /// </summary>
        private IList<int> GetShiftedIndices(int row, int column, int rowCount, int columnCount, AxisKind axis)
        {
            IList<int> indices = new List<int>();
            if (axis == AxisKind.Columns)
            {
                for (int i = 0; i < rowCount; i++)
                {
                    int index = i + row;
                    // The null from az counts as not flagged because GetValueOrDefault turns null
                    // into false.
                    bool? flagged = this.ColumnSpans.az(index, 1);
                    if (flagged.GetValueOrDefault())
                        indices.Add(row + i);
                }
                // For a range with g=4 and i=3 this adds 5 and 6; the first index, g itself, is
                // skipped because k starts at 1.
                foreach (CellRange merged in this.GetRanges(new CellRange(row, column, rowCount, columnCount)))
                    for (int k = 1; k < merged.i; k++)
                        indices.Add(merged.g + k);
            }
            else
            {
                for (int i = 0; i < columnCount; i++)
                {
                    int index = column + i;
                    bool? flagged = this.RowSpans.az(index, 1);
                    if (flagged.GetValueOrDefault())
                        indices.Add(index);
                    else if (this.RowSpans.ik(i + column) > 0)
                        indices.Add(index);
                }
                // Same interior-index rule as the Columns branch, but taken from h and j: h=2, j=4
                // adds 3, 4 and 5.
                foreach (CellRange merged in this.GetRanges(new CellRange(row, column, rowCount, columnCount)))
                    for (int k = 1; k < merged.j; k++)
                        indices.Add(merged.h + k);
            }
            return indices;
        }

        /// <summary>
        /// Returns the conjunction of the Pivots, Tables, Drawings and Hyperlinks checks;
        /// &amp;&amp; stops at the first false. Only when this sheet passes does the answer come
        /// from PreviousSheet, so the result is true only if every sheet along that chain agrees.
        /// </summary>
        public bool CanInsertRows(int row, int column)
        {
            bool result = this.Pivots.ae(row, column) && this.Tables.nd(row, column) && this.Drawings.nd(row, column) && this.Hyperlinks.nd(row, column);
            if (result && this.PreviousSheet != null)
                return this.PreviousSheet.CanInsertRows(row, column);
            return result;
        }

        /// <summary>
        /// Like CanInsertRows but without a Tables check. It uses the delete-specific members and
        /// also walks PreviousSheet.
        /// </summary>
        public bool CanDeleteRows(int row, int column)
        {
            bool result = this.Pivots.af(row, column) && this.Drawings.afv(row, column) && this.Hyperlinks.afv(row, column);
            if (result && this.PreviousSheet != null)
                return this.PreviousSheet.CanDeleteRows(row, column);
            return result;
        }

        /// <summary>
        /// Walks NextSheet rather than PreviousSheet. The boolean is true only when this sheet and
        /// every sheet after it along that chain pass.
        /// </summary>
        public bool CanInsertColumns(int row, int column)
        {
            bool result = this.Pivots.ag(row, column) && this.Tables.ne(row, column) && this.Drawings.ne(row, column) && this.Hyperlinks.ne(row, column);
            if (result && this.NextSheet != null)
                return this.NextSheet.CanInsertColumns(row, column);
            return result;
        }

        /// <summary>
        /// Column-delete counterpart. It checks Pivots, Drawings and Hyperlinks, then recurses
        /// through NextSheet.
        /// </summary>
        public bool CanDeleteColumns(int row, int column)
        {
            bool result = this.Pivots.ah(row, column) && this.Drawings.afw(row, column) && this.Hyperlinks.afw(row, column);
            if (result && this.NextSheet != null)
                return this.NextSheet.CanDeleteColumns(row, column);
            return result;
        }

        /// <summary>
        /// Unlike the whole-row and whole-column checks, this one does not consult linked sheets.
        /// Its four checks are short-circuited left to right.
        /// </summary>
        public bool CanInsertRange(CellRange address, bool trueIfColumnFalseIfRow)
        {
            return this.Pivots.ai(address, trueIfColumnFalseIfRow) && this.Drawings.nf(address, trueIfColumnFalseIfRow) && this.Hyperlinks.nf(address, trueIfColumnFalseIfRow) && this.Pictures.nf(address, trueIfColumnFalseIfRow);
        }

        /// <summary>
        /// Delete counterpart of CanInsertRange. It uses the same four collaborators with their ng
        /// and aj members and does not recurse into linked sheets.
        /// </summary>
        public bool CanDeleteRange(CellRange address, bool trueIfColumnFalseIfRow)
        {
            return this.Pivots.aj(address, trueIfColumnFalseIfRow) && this.Drawings.ng(address, trueIfColumnFalseIfRow) && this.Hyperlinks.ng(address, trueIfColumnFalseIfRow) && this.Pictures.ng(address, trueIfColumnFalseIfRow);
        }

        /// <summary>
        /// The guard passes count as the column argument of CanInsertRows. A failing check throws
        /// InvalidOperationException before any store is touched, so a rejected call changes
        /// nothing.
        /// </summary>
        public void InsertRows(int row, int count, bool skipCheck = false)
        {
            if (!skipCheck && !this.CanInsertRows(row, count))
                throw new System.InvalidOperationException(ResourceStrings.CannotInsertCell2);
            // Pairs of rule and rewritten range are collected before the stores shift and applied
            // only after, so they are built from pre-shift coordinates.
            List<Tuple<ConditionalFormatRule, CellRange>> olds = null;
            List<Tuple<DataValidation3, CellRange>> olds2 = null;
            if (this.tables != null)
            {
                // Only the first table whose p or r equals row is examined, because the break at
                // the end of this block leaves the loop.
                foreach (TableItem table in this.Drawings.Tables)
                {
                    CellRange a = table.d;
                    if (row == a.p || row == a.r)
                    {
                        // When row equals p, a rule range must also share p with the table to be
                        // captured; when only r matches, the p test is skipped.
                        bool checkTop = row == a.p;
                        if (this.drawingHost != null)
                            foreach (ConditionalFormatRule shape in this.Cache2.bv)
                                foreach (CellRange c in shape.by.ac())
                                    if (!checkTop || c.p == a.p)
                                        if (c.r == a.r && c.o >= a.o && c.q <= a.q)
                                        {
                                            // d starts from c, is combined with the table via e,
                                            // and is then given height count starting at row. The
                                            // rewrite is what gets applied after the shift.
                                            CellRange d = c;
                                            d.e(a);
                                            d.i = count;
                                            d.g = row;
                                            if (olds == null)
                                                olds = new List<Tuple<ConditionalFormatRule, CellRange>>();
                                            olds.Add(new Tuple<ConditionalFormatRule, CellRange>(shape, d));
                                            // This break leaves only the loop over the rule's
                                            // ranges, so each rule records at most one pair and
                                            // the next rule is still examined.
                                            break;
                                        }
                        // With no cellStorage, the validation pass is skipped and the table loop
                        // ends.
                        if (this.cellStorage == null)
                            break;
                        foreach (DataValidation3 threadedComment in this.Charts.Formulas)
                            foreach (CellRange c in threadedComment.k.c().ac())
                                if (!checkTop || c.p == a.p)
                                    if (c.r == a.r && c.o >= a.o && c.q <= a.q)
                                    {
                                        CellRange d = c;
                                        d.e(a);
                                        d.i = count;
                                        d.g = row;
                                        if (olds2 == null)
                                            olds2 = new List<Tuple<DataValidation3, CellRange>>();
                                        olds2.Add(new Tuple<DataValidation3, CellRange>(threadedComment, d));
                                        break;
                                    }
                        // Ends the table loop after the first matching table, whether or not
                        // anything was captured.
                        break;
                    }
                }
            }

            // Each store is shifted with the same row and count. Adding a new per-sheet store
            // means adding its call here and in the other five shift methods, or it will drift out
            // of step.
            this.Pivots.mz(row, count);
            this.Cache.f(row, count);
            this.HiddenFlags.alo(row, count);
            this.Tables.mz(row, count);
            this.CellFlags.aon(row, count);
            this.CellValues.alo(row, count);
            this.CellFormulas.alo(row, count);
            this.CellFormats.alo(row, count);
            this.Charts2.alo(row, count);
            this.IndexCellAccess.alo(row, count);
            this.Charts3.alo(row, count);
            this.Merges.aln(row, count);
            this.Filters.alo(row, count);
            this.ColumnNames.alo(row, count);
            this.Charts.cd(row, count);
            this.Cache2.cd(row, count);
            this.ColumnSpans.ag(row, count);
            this.Pictures.cd(row, count);
            this.Drawings.cd(row, count);
            this.CellStore.cd(row, count);
            this.Formulas2.cd(row, count);
            this.Validations.cd(row, count);
            this.CommentStoreItems.cd(row, count);
            this.Hyperlinks.mz(row, count);
            this.CellStoreAccess.auu(row, count);
            this.MergedRanges.b(row, count);

            // The workbook-level hook receives this sheet so it can update data that refers to it.
            this.Book.ko.afh(row, count, this);
            if (this.editSession != null)
            {
                this.editSession.b(row, count);
                // The edit session is notified of the shift and dropped when ev.s is set
                // afterwards.
                if (this.editSession.ev.s)
                    this.editSession = null;
            }
            // Anchors below the insertion point move down by count. For example, row=5, count=3,
            // b=7 gives b=10.
            foreach (DrawingObject gp in this.ColumnLayoutInfo.b)
            {
                if (gp.ad != null)
                {
                    if (row < gp.ad.b)
                        gp.ad.b += count;
                    // The end row is clamped to 1048575, the last zero-based row of a
                    // 1,048,576-row sheet; an end of 1048574 with count 3 becomes 1048575, not
                    // 1048577.
                    if (row < gp.ad.c.a)
                        gp.ad.c = new CellAddress3() {
                            a = Math.Min(gp.ad.c.a + count, 1048576 - 1),
                            b = gp.ad.c.b
                        };
                }
            }

            // Captured rules get their pre-shift rewrite applied to the range set from by, and the
            // result is stored back into bu.
            if (olds != null)
                foreach (Tuple<ConditionalFormatRule, CellRange> old in olds)
                {
                    CellRange3 coords = old.Item1.by;
                    coords.o(old.Item2);
                    old.Item1.bu = CellRange2.d(coords);
                }

            // Validation ranges follow the same pattern, but both read and write go through k.
            if (olds2 != null)
                foreach (Tuple<DataValidation3, CellRange> old in olds2)
                {
                    CellRange3 coords = old.Item1.k.c();
                    coords.o(old.Item2);
                    old.Item1.k = CellRange2.d(coords);
                }

            // The linked sheet receives the same arguments and skipCheck, so each sheet along the
            // PreviousSheet chain is shifted in turn.
            if (this.PreviousSheet != null)
                this.PreviousSheet.InsertRows(row, count, skipCheck);

            // Book.ash runs once per sheet after all of that sheet's stores and its linked sheets
            // have been updated.
            this.Book.ash();
        }

        /// <summary>
        /// The guard calls CanDeleteRows and throws InvalidOperationException on failure. The
        /// anchor arithmetic below lowers positions after row rather than raising them.
        /// </summary>
        public void InsertColumns(int row, int count, bool skipCheck = false)
        {
            if (!skipCheck && !this.CanDeleteRows(row, count))
                throw new System.InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
            this.Pivots.na(row, count);
            this.Cache.g(row, count);
            this.HiddenFlags.arx(row, count);
            this.Tables.na(row, count);
            this.CellFlags.aoq(row, count);
            this.CellValues.arx(row, count);
            this.CellFormulas.arx(row, count);
            this.CellFormats.arx(row, count);
            this.Charts2.arx(row, count);
            this.IndexCellAccess.arx(row, count);
            this.Charts3.arx(row, count);
            this.Merges.all(row, count);
            this.Filters.arx(row, count);
            this.ColumnNames.arx(row, count);
            this.Charts.cf(row, count);
            this.Cache2.cf(row, count);
            this.ColumnSpans.ah(row, count);
            this.Drawings.cf(row, count);
            this.CellStore.cf(row, count);
            this.Formulas2.cf(row, count);
            this.Validations.cf(row, count);
            this.Hyperlinks.na(row, count);
            this.CellStoreAccess.auv(row, count);
            this.MergedRanges.c(row, count);
            this.Book.ko.afi(row, count, this);
            if (this.editSession != null)
            {
                this.editSession.c(row, count);
                if (this.editSession.ev.s)
                    this.editSession = null;
            }
            // Pictures is shifted after the edit session here and also receives this sheet.
            this.Pictures.cf(row, count, this);
            foreach (DrawingObject gp in this.ColumnLayoutInfo.b)
            {
                if (gp.ad != null)
                {
                    // Anchors past row move back by the part of the span that lies before them,
                    // and never below 1. With row=5 and count=3, b=7 gives de=min(7,8)-5=2, so
                    // b=5; b=6 with row=5 and count=10 gives de=1, so b=5.
                    if (row < gp.ad.b)
                    {
                        int de = Math.Min(gp.ad.b, row + count) - row;
                        gp.ad.b -= de;
                        if (gp.ad.b <= 0)
                            gp.ad.b = 1;
                    }
                    if (row < gp.ad.c.a)
                    {
                        // The end row uses the same span arithmetic and is then floored at 1 by
                        // Math.Max.
                        int de = Math.Min(gp.ad.c.a, row + count) - row;
                        gp.ad.c = new CellAddress3() {
                            a = Math.Max(gp.ad.c.a - de, 1),
                            b = gp.ad.c.b
                        };
                    }
                }
            }
            // Repeats through PreviousSheet with the same arguments, then Book.ash finishes this
            // sheet.
            if (this.PreviousSheet != null)
                this.PreviousSheet.InsertColumns(row, count, skipCheck);
            this.Book.ash();
        }

        /// <summary>
        /// Delegates to ClampSelectionRows with the given row.
        /// </summary>
        public void ApplyRowChange(int row)
        {
            this.ClampSelectionRows(row);
        }

        /// <summary>
        /// The guard calls CanInsertColumns with col and count and throws InvalidOperationException
        /// when any check fails. HeaderCells and RowSpans are shifted here, unlike the row
        /// operations above.
        /// </summary>
        public void DeleteRows(int col, int count, bool skipCheck = false)
        {
            if (!skipCheck && !this.CanInsertColumns(col, count))
                throw new System.InvalidOperationException(ResourceStrings.CannotInsertCell2);
            this.Pivots.nb(col, count);
            this.Cache.h(col, count);
            this.HiddenFlags.alp(col, count);
            this.Tables.nb(col, count);
            this.CellFlags.aop(col, count);
            this.CellValues.alp(col, count);
            this.CellFormulas.alp(col, count);
            this.CellFormats.alp(col, count);
            this.Charts2.alp(col, count);
            this.IndexCellAccess.alp(col, count);
            this.Charts3.alp(col, count);
            this.Merges.alm(col, count);
            this.Filters.alp(col, count);
            this.ColumnNames.alp(col, count);
            this.HeaderCells.alp(col, count);
            this.Charts.ce(col, count);
            this.Cache2.ce(col, count);
            this.RowSpans.ag(col, count);
            this.Pictures.ce(col, count);
            this.Drawings.ce(col, count);
            this.CellStore.ce(col, count);
            this.Formulas2.ce(col, count);
            this.Validations.ce(col, count);
            this.CommentStoreItems.ce(col, count);
            this.Hyperlinks.nb(col, count);
            this.CellStoreAccess.auw(col, count);
            this.MergedRanges.d(col, count);
            this.Book.ko.afj(col, count, this);
            if (this.editSession != null)
            {
                this.editSession.d(col, count);
                if (this.editSession.ev.s)
                    this.editSession = null;
            }
            foreach (DrawingObject gp in this.ColumnLayoutInfo.b)
            {
                if (gp.ad != null)
                {
                    // Anchors at or after col+1 move by count through oab; the end column is
                    // clamped to 16383, the last zero-based column of a 16,384-column sheet.
                    if (col < gp.ad.oab)
                        gp.ad.oab += count;
                    if (col < gp.ad.c.b)
                        gp.ad.c = new CellAddress3() {
                            a = gp.ad.c.a,
                            b = Math.Min(gp.ad.c.b + count, 16384 - 1)
                        };
                }
            }
            // This operation walks NextSheet rather than PreviousSheet.
            if (this.NextSheet != null)
                this.NextSheet.DeleteRows(col, count, skipCheck);

            this.Book.ash();
        }

        /// <summary>
        /// The guard uses CanDeleteColumns. Stores are shifted in the same order as DeleteRows,
        /// with Pictures handled after the edit session.
        /// </summary>
        public void DeleteColumns(int col, int count, bool skipCheck = false)
        {
            if (!skipCheck && !this.CanDeleteColumns(col, count))
                throw new System.InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
            this.Pivots.nc(col, count);
            this.Cache.i(col, count);
            this.HiddenFlags.arw(col, count);
            this.Tables.nc(col, count);
            this.CellFlags.aor(col, count);
            this.CellValues.arw(col, count);
            this.CellFormulas.arw(col, count);
            this.CellFormats.arw(col, count);
            this.Charts2.arw(col, count);
            this.IndexCellAccess.arw(col, count);
            this.Charts3.arw(col, count);
            this.Merges.alk(col, count);
            this.Filters.arw(col, count);
            this.ColumnNames.arw(col, count);
            this.HeaderCells.arw(col, count);
            this.Charts.cg(col, count);
            this.Cache2.cg(col, count);
            this.RowSpans.ah(col, count);
            this.Drawings.cg(col, count);
            this.CellStore.cg(col, count);
            this.Formulas2.cg(col, count);
            this.Validations.cg(col, count);
            this.Hyperlinks.nc(col, count);
            this.CellStoreAccess.aux(col, count);
            this.MergedRanges.e(col, count);
            this.Book.ko.afk(col, count, this);
            if (this.editSession != null)
            {
                this.editSession.e(col, count);
                if (this.editSession.ev.s)
                    this.editSession = null;
            }
            this.Pictures.cg(col, count, this);
            foreach (DrawingObject gp in this.ColumnLayoutInfo.b)
            {
                if (gp.ad != null)
                {
                    // oab is reduced by the part of the deleted span before it and floored at 1.
                    // For example, col=2, count=4, oab=3 gives de=1, so oab=2.
                    if (col < gp.ad.oab)
                    {
                        int de = Math.Min(gp.ad.oab, col + count) - col;
                        gp.ad.oab -= de;
                        if (gp.ad.oab <= 0)
                            gp.ad.oab = 1;
                    }
                    if (col < gp.ad.c.b)
                    {
                        int de = Math.Min(gp.ad.c.b, col + count) - col;
                        gp.ad.c = new CellAddress3() {
                            a = gp.ad.c.a,
                            b = Math.Max(gp.ad.c.b - de, 1)
                        };
                    }
                }
            }
            if (this.NextSheet != null)
                this.NextSheet.DeleteColumns(col, count, skipCheck);
            // After every linked sheet has been processed, the selection is clamped to
            // ExplicitColumnCount, using 0 when it has no value.
            this.ClampSelectionColumns(this.ExplicitColumnCount.GetValueOrDefault());
            this.Book.ash();
        }

        /// <summary>
        /// Delegates to ClampSelectionColumns with the given column.
        /// </summary>
        public void ApplyColumnChange(int col)
        {
            this.ClampSelectionColumns(col);
        }

        /// <summary>
        /// Returns whatever Drawings.ua produces for the block; MoveRange and SwapRange use it to
        /// normalize their arguments.
        /// </summary>
        public CellRange CopyRange(int top, int left, int height, int width, bool trueIfColumnFalseIfRow)
        {
            return this.Drawings.ua(top, left, height, width, trueIfColumnFalseIfRow);
        }

        public void MoveRange(int top, int left, int height, int width, bool trueIfColumnFalseIfRow)
        {
            // The block is replaced by the normalized range, and its g, h, i and j become the top,
            // left, height and width used by every call below.
            CellRange a = this.CopyRange(top, left, height, width, trueIfColumnFalseIfRow);
            top = a.g;
            left = a.h;
            height = a.i;
            width = a.j;

            List<Tuple<ConditionalFormatRule, CellRange>> olds = null;
            List<Tuple<DataValidation3, CellRange>> olds2 = null;
            // Table-edge capture only happens when the flag is false, and only when the range
            // shares o and q with the table.
            if (!trueIfColumnFalseIfRow && this.tables != null)
            {
                foreach (TableItem table in this.Drawings.Tables)
                {
                    CellRange b = table.d;
                    if (a.p == b.p || a.p == b.r)
                    {
                        if (a.o == b.o && a.q == b.q)
                        {
                            bool checkWidth1 = a.p == b.p;
                            if (this.drawingHost != null)
                                foreach (ConditionalFormatRule shape in this.Cache2.bv)
                                    foreach (CellRange c in shape.by.ac())
                                        if (!checkWidth1 || c.p == b.p)
                                            if (c.r == b.r && c.q > b.o && c.o < b.q)
                                            {
                                                CellRange d = c;
                                                d.e(b);
                                                // The rewritten range takes the normalized height
                                                // and starts at the moved range's p.
                                                d.i = height;
                                                d.g = a.p;
                                                if (olds == null)
                                                    olds = new List<Tuple<ConditionalFormatRule, CellRange>>();
                                                olds.Add(new Tuple<ConditionalFormatRule, CellRange>(shape, d));
                                                break;
                                            }
                            if (this.cellStorage == null)
                                break;
                            foreach (DataValidation3 threadedComment in this.Charts.Formulas)
                                foreach (CellRange c in threadedComment.k.c().ac())
                                    if (!checkWidth1 || c.p == b.p)
                                        if (c.r == b.r && c.q > b.o && c.o < b.q)
                                        {
                                            CellRange d = c;
                                            d.e(b);
                                            d.i = height;
                                            d.g = a.p;
                                            if (olds2 == null)
                                                olds2 = new List<Tuple<DataValidation3, CellRange>>();
                                            olds2.Add(new Tuple<DataValidation3, CellRange>(threadedComment, d));
                                            break;
                                        }
                            break;
                        }
                    }
                }
            }
            // Cache2 and Charts are shifted before Pivots, so they see the pre-move state of the
            // pivot store.
            this.Cache2.ch(top, left, height, width, trueIfColumnFalseIfRow);
            this.Charts.ch(top, left, height, width, trueIfColumnFalseIfRow);

            // The Pivots result is kept, and it alone decides whether Book.ash runs at the end.
            bool a2 = this.Pivots.nh(top, left, height, width, trueIfColumnFalseIfRow);
            this.Cache.j(top, left, height, width, trueIfColumnFalseIfRow);
            this.HiddenFlags.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.Tables.nh(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellFlags.aos(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellValues.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellFormulas.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellFormats.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.Charts2.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.IndexCellAccess.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.Charts3.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.Filters.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.ColumnNames.ary(top, left, height, width, trueIfColumnFalseIfRow);
            this.Drawings.ch(top, left, height, width, trueIfColumnFalseIfRow);
            this.Formulas2.ch(top, left, height, width, trueIfColumnFalseIfRow);
            this.Validations.ch(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellStore.ch(top, left, height, width, trueIfColumnFalseIfRow);
            this.CommentStoreItems.ch(top, left, height, width, trueIfColumnFalseIfRow);
            this.Hyperlinks.nh(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellStoreAccess.auy(top, left, height, width, trueIfColumnFalseIfRow);
            this.MergedRanges.f(top, left, height, width, trueIfColumnFalseIfRow);

            this.Book.ko.afl(top, left, height, width, trueIfColumnFalseIfRow, this);
            if (this.editSession != null)
            {
                this.editSession.f(new CellRange(top, left, height, width), trueIfColumnFalseIfRow);
                if (this.editSession.ev.s)
                    this.editSession = null;
            }

            this.Pictures.nh(top, left, height, width, trueIfColumnFalseIfRow);

            // The drawing collection receives the block with true as the third argument; SwapRange
            // passes false.
            this.DrawingCollection.bbq(new CellRange(top, left, height, width), trueIfColumnFalseIfRow, true);

            // Captured ranges are written back in the same way as in InsertRows, after every store
            // has moved.
            if (olds != null)
                foreach (Tuple<ConditionalFormatRule, CellRange> old in olds)
                {
                    CellRange3 coords = old.Item1.by;
                    coords.o(old.Item2);
                    old.Item1.bu = CellRange2.d(coords);
                }

            if (olds2 != null)
                foreach (Tuple<DataValidation3, CellRange> old in olds2)
                {
                    CellRange3 coords = old.Item1.k.c();
                    coords.o(old.Item2);
                    old.Item1.k = CellRange2.d(coords);
                }

            // Unlike the whole-row and whole-column methods, this one has no linked-sheet step,
            // and Book.ash is called only when Pivots.nh returned true.
            if (a2)
                this.Book.ash();
        }

        /// <summary>
        /// Applies ah over a range starting at 0,0 with 1048576 in both size fields. The caller's
        /// reference is set to null when the set's l flag is true afterwards, and a null reference
        /// is left as it is.
        /// </summary>
        private static void ClearIntervals(ref IntervalSet<int> intervals)
        {
            if (intervals != null)
            {
                intervals.ah(new CellRange(0, 0, 1048576, 1048576));
                if (intervals.l)
                    intervals = null;
            }
        }

        /// <summary>
        /// Mirrors MoveRange without the table-edge capture. It calls the ci, arv and related
        /// members of each store instead.
        /// </summary>
        public void SwapRange(int top, int left, int height, int width, bool trueIfColumnFalseIfRow)
        {
            CellRange a = this.CopyRange(top, left, height, width, trueIfColumnFalseIfRow);
            top = a.g;
            left = a.h;
            height = a.i;
            width = a.j;

            this.Cache2.ci(top, left, height, width, trueIfColumnFalseIfRow);
            this.Charts.ci(top, left, height, width, trueIfColumnFalseIfRow);
            bool a2 = this.Pivots.ni(top, left, height, width, trueIfColumnFalseIfRow);
            this.Cache.k(top, left, height, width, trueIfColumnFalseIfRow);
            this.HiddenFlags.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.Tables.ni(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellFlags.aot(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellValues.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellFormulas.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellFormats.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.Charts2.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.IndexCellAccess.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.Charts3.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.Filters.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.ColumnNames.arv(top, left, height, width, trueIfColumnFalseIfRow);
            this.Drawings.ci(top, left, height, width, trueIfColumnFalseIfRow);
            this.Formulas2.ci(top, left, height, width, trueIfColumnFalseIfRow);
            this.Validations.ci(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellStore.ci(top, left, height, width, trueIfColumnFalseIfRow);
            this.Hyperlinks.ni(top, left, height, width, trueIfColumnFalseIfRow);
            this.CellStoreAccess.auz(top, left, height, width, trueIfColumnFalseIfRow);
            this.MergedRanges.g(top, left, height, width, trueIfColumnFalseIfRow);

            this.Book.ko.afm(top, left, height, width, trueIfColumnFalseIfRow, this);
            if (this.editSession != null)
            {
                this.editSession.g(new CellRange(top, left, height, width), trueIfColumnFalseIfRow);
                if (this.editSession.ev.s)
                    this.editSession = null;
            }

            // Pictures.ni may return a value; when it is not null, that value is passed on to
            // ColumnSpans.bd with false.
            var changedCf = this.Pictures.ni(top, left, height, width, trueIfColumnFalseIfRow);
            if (changedCf != null)
            {
                this.ColumnSpans.bd(changedCf, false);
            }

            this.DrawingCollection.bbq(new CellRange(top, left, height, width), trueIfColumnFalseIfRow, false);

            // As in MoveRange, Book.ash depends only on the Pivots result.
            if (a2)
                this.Book.ash();
        }

        #region -- C. Insert/Delete --

        #region -- API --

        /// <summary>
        /// Inserts cells, rows or columns at the given ranges.
        /// </summary>
        public bool Insert(IEnumerable<CellRange> address, InsertShiftDirection direction = InsertShiftDirection.Auto)
        {
            // A null or empty selection returns false without touching the sheet.
            if (address != null && address.Any())
            {
                // A selection that resolves to anything other than Row, Column or Cell throws
                // InvalidOperationException, and so does one that ShiftTargetResolver.b reports.
                // Both checks run before any change.
                SelectionScope mux = ShiftTargetResolver.a(address);
                switch (mux)
                {
                    case SelectionScope.Row:
                    case SelectionScope.Column:
                    case SelectionScope.Cell:
                        break;
                    default:
                        throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperationSelectionMixed2);
                }
                if (ShiftTargetResolver.b(address))
                    throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperationSelectionOverlapping2);

                // Each handled scope returns true once its helper finishes without throwing.
                switch (mux)
                {
                    case SelectionScope.Row:
                        this.InsertRowRanges(address);
                        return true;
                    case SelectionScope.Column:
                        this.InsertColumnRanges(address);
                        return true;
                    case SelectionScope.Cell:
                        this.InsertCellRanges(address, direction);
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as Insert, but invalid selections raise NotSupportedException rather than
        /// InvalidOperationException.
        /// </summary>
        public bool Delete(IEnumerable<CellRange> address, DeleteShiftDirection direction = DeleteShiftDirection.Auto)
        {
            if (address != null && address.Any())
            {
                // filterHost.at is called before the selection is validated, so it also runs when
                // validation then throws.
                if (this.filterHost != null)
                    this.filterHost.at(address);
                SelectionScope mux = ShiftTargetResolver.a(address);
                switch (mux)
                {
                    case SelectionScope.Row:
                    case SelectionScope.Column:
                    case SelectionScope.Cell:
                        break;
                    default:
                        throw new NotSupportedException(ResourceStrings.ExceptionInvalidOperationSelectionMixed2);
                }
                if (ShiftTargetResolver.b(address))
                    throw new NotSupportedException(ResourceStrings.ExceptionInvalidOperationSelectionOverlapping2);

                switch (mux)
                {
                    case SelectionScope.Row:
                        this.DeleteRowRanges(address);
                        return true;
                    case SelectionScope.Column:
                        this.DeleteColumnRanges(address);
                        return true;
                    case SelectionScope.Cell:
                        this.DeleteCellRanges(address, direction);
                        return true;
                }
            }
            return false;
        }
        #endregion


        #region -- Insert/Delete by direction --

        /// <summary>
        /// Ranges are sorted by g and processed from the largest down. A later range is therefore
        /// handled before an earlier one whose shift would move it: with ranges at rows 2 and 10,
        /// row 10 is done first and row 2 is still valid.
        /// </summary>
        private void InsertRowRanges(IEnumerable<CellRange> address)
        {
            List<CellRange> list = address.OrderBy(a => a.g).ToList();
            // All calls share one Book.dn.hu scope, which is disposed when the loop ends or
            // throws.
            using (this.Book.dn.hu(true, true))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                    this.InsertRows(list[i].g, list[i].i);
            }
        }

        private void DeleteRowRanges(IEnumerable<CellRange> address)
        {
            // Sorted by g and processed back to front within one Book.dn.hu scope; each range
            // passes its g and i to InsertColumns.
            List<CellRange> list = address.OrderBy(a => a.g).ToList();
            using (this.Book.dn.hu(true, true))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                    this.InsertColumns(list[i].g, list[i].i);
            }
        }

        private void InsertColumnRanges(IEnumerable<CellRange> address)
        {
            // Sorted by h and processed from the rightmost range first; each range passes its h
            // and j to DeleteRows.
            List<CellRange> list = address.OrderBy(a => a.h).ToList();
            using (this.Book.dn.hu(true, true))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                    this.DeleteRows(list[i].h, list[i].j);
            }
        }

        private void DeleteColumnRanges(IEnumerable<CellRange> address)
        {
            // Sorted by h and processed from the rightmost range first, so positions to the left
            // stay valid while each is removed.
            List<CellRange> list = address.OrderBy(a => a.h).ToList();
            using (this.Book.dn.hu(true, true))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                    this.DeleteColumns(list[i].h, list[i].j);
            }
        }

        /// <summary>
        /// Shifts each block of cells through MoveRange, using true for the Right direction and
        /// false for Down.
        /// </summary>
        private void InsertCellRanges(
            IEnumerable<CellRange> address, InsertShiftDirection direction)
        {
            // Auto is resolved from the first range only. When i is greater than j (for example
            // i=5, j=2) the direction is Right, otherwise Down, and that direction then applies to
            // every range.
            if (direction == InsertShiftDirection.Auto)
            {
                CellRange src = address.First();
                if (src.i > src.j)
                    direction = InsertShiftDirection.Right;
                else
                    direction = InsertShiftDirection.Down;
            }

            // Every range is validated before any is moved, so a rejection leaves the sheet
            // untouched by this call.
            foreach (CellRange a in address)
            {
                if (!this.CanInsertRange(a, direction == InsertShiftDirection.Right))
                {
                    // The message comes from the first failing check in the order Drawings,
                    // Hyperlinks, Pictures, Pivots. The generic message is used only when none of
                    // those four fails on its own.
                    if (!this.Drawings.nf(a, direction == InsertShiftDirection.Right))
                        throw new InvalidOperationException(CellOperationResources.InsertCellsInTableMessage);
                    if (!this.Hyperlinks.nf(a, direction == InsertShiftDirection.Right))
                        throw new InvalidOperationException(CellOperationResources.InsertCellsInPivotTableMessage);
                    if (!this.Pictures.nf(a, direction == InsertShiftDirection.Right))
                        throw new InvalidOperationException(CellOperationResources.InsertCellsInFilterRangeMessage);
                    if (!this.Pivots.ai(a, direction == InsertShiftDirection.Right))
                        throw new InvalidOperationException(CellOperationResources.InsertCellsInMergedOrFormulaMessage);
                    throw new InvalidOperationException(ResourceStrings.CannotInsertCell2);
                }
            }

            List<CellRange> list = null;
            // Sorted along the shift axis and processed from the last range back, inside one
            // Book.dn.hu scope.
            if (direction == InsertShiftDirection.Right)
                list = address.OrderBy(a => a.h).ToList();
            else
                list = address.OrderBy(a => a.g).ToList();

            using (this.Book.dn.hu(true, true))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    CellRange src = list[i];
                    this.MoveRange(src.g, src.h, src.i, src.j,
                        direction == InsertShiftDirection.Right);
                }
            }
        }

        /// <summary>
        /// Delete counterpart of InsertCellRanges. Auto again uses the first range: i greater than
        /// j gives Left, otherwise Up. Each block is then handled through SwapRange.
        /// </summary>
        private void DeleteCellRanges(
            IEnumerable<CellRange> address, DeleteShiftDirection direction)
        {
            if (direction == DeleteShiftDirection.Auto)
            {
                CellRange src = address.First();
                if (src.i > src.j)
                    direction = DeleteShiftDirection.Left;
                else
                    direction = DeleteShiftDirection.Up;
            }

            foreach (CellRange a in address)
            {
                // All ranges are checked first. The message is chosen by the first failing
                // collaborator in the same order as in InsertCellRanges.
                if (!this.CanDeleteRange(a, direction == DeleteShiftDirection.Left))
                {
                    if (!this.Drawings.ng(a, direction == DeleteShiftDirection.Left))
                        throw new InvalidOperationException(CellOperationResources.DeleteCellsInTableMessage);
                    if (!this.Hyperlinks.ng(a, direction == DeleteShiftDirection.Left))
                        throw new InvalidOperationException(CellOperationResources.DeleteCellsInPivotTableMessage);
                    if (!this.Pictures.ng(a, direction == DeleteShiftDirection.Left))
                        throw new InvalidOperationException(CellOperationResources.DeleteCellsInFilterRangeMessage);
                    if (!this.Pivots.aj(a, direction == DeleteShiftDirection.Left))
                        throw new InvalidOperationException(CellOperationResources.DeleteCellsInMergedOrFormulaMessage);
                    throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
                }
            }

            List<CellRange> list = null;
            // Sorted along the shift axis and processed from the last range back, inside one
            // Book.dn.hu scope.
            if (direction == DeleteShiftDirection.Left)
                list = address.OrderBy(a => a.h).ToList();
            else
                list = address.OrderBy(a => a.g).ToList();

            using (this.Book.dn.hu(true, true))
            {
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    CellRange src = list[i];
                    this.SwapRange(src.g, src.h, src.i, src.j,
                        direction == DeleteShiftDirection.Left);
                }
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Requires both this sheet's Pivots and Hyperlinks checks to pass against the matching
        /// stores of the other sheet; &amp;&amp; skips the second check when the first fails.
        /// </summary>
        private bool CanMoveRange(CellRange de, CellRange se, Worksheet other)
        {
            return this.Pivots.ao(de, se, other.Pivots) && this.Hyperlinks.nj(de, se, other.Hyperlinks);
        }

        /// <summary>
        /// Offset-based variant: dr and dc are passed to both checks along with the other sheet's
        /// stores.
        /// </summary>
        private bool CanCopyRange(CellRange de, int dr, int dc, Worksheet other)
        {
            return this.Pivots.ap(de, dr, dc, other.Pivots) && this.Hyperlinks.nj(de, dr, dc, other.Hyperlinks);
        }

        /// <summary>
        /// Same shape, using the aq and nk members with sr and sc.
        /// </summary>
        private bool CanCopyRangeWithLayout(CellRange de, int sr, int sc, Worksheet other)
        {
            return this.Pivots.aq(de, sr, sc, other.Pivots) && this.Hyperlinks.nk(de, sr, sc, other.Hyperlinks);
        }
        #region -- Width and Height --

        /// <summary>
        /// Returns the result of Copy with Formats and ColumnWidths. The cast to Worksheet throws
        /// InvalidCastException when wsFrom is another type.
        /// </summary>
        public bool IsValueAt(CellRange address, int rowsInBlock, int colsInBlock, object wsFrom)
        {
            return Copy(address, rowsInBlock, colsInBlock, (Worksheet)wsFrom, PasteType.Formats | PasteType.ColumnWidths);
        }

        /// <summary>
        /// Same as IsValueAt, except that RowHeights replaces ColumnWidths in the paste flags.
        /// </summary>
        public bool IsValueInRange(CellRange address, int rowsInBlock, int colsInBlock, object wsFrom)
        {
            return Copy(address, rowsInBlock, colsInBlock, (Worksheet)wsFrom, PasteType.Formats | PasteType.RowHeights);
        }

        /// <summary>
        /// Adjusts dest to match src. When dest.i is 1 and dest.j is a multiple of src.j, only i is
        /// copied: src i=2, j=3 with dest i=1, j=6 gives dest i=2, j=6. The mirrored case copies
        /// only j, and any other shape takes both sizes from src. A src.j or src.i of 0 makes the
        /// modulo throw DivideByZeroException.
        /// </summary>
        private void ClampSpan(CellRange src, ref CellRange dest)
        {
            if (dest.i == 1 && dest.j % src.j == 0)
                dest.i = src.i;
            else if (dest.j == 1 && dest.i % src.i == 0)
                dest.j = src.j;
            else
            {
                // Neither shape divides evenly along the single axis, so dest takes src's exact
                // size.
                dest.i = src.i;
                dest.j = src.j;
            }
        }
        #endregion
    }
}
