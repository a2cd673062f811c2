/*
 * Keeps a sheet's legacy comments in a CommentCollection and keeps them in step with the
 * worksheet's comment pictures and shapes. Adding goes through the collection and the worksheet's
 * shapes, and removing goes through the worksheet. Row, column and cell edits shift the
 * collection's map, then refresh its comment cells and drop its sorted order. Copy, fill and move
 * walk the source area column by column through the transposed map. Each target cell is cleared
 * before its comment, author index and picture data are copied. The walk direction follows the
 * offset sign, so an overlapping move within one sheet reads each cell before it is overwritten.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class CommentSheet : LegacyCommentsSheet, IFilterSheet, IDrawingCommentHost
  {
    private Worksheet3 worksheet;
    /// <summary>
    /// Set only through SetCommentCollection and kept apart from comments. CopyTo copies only when
    /// this field is set and its f does not report l, and CloneForSheet copies it separately.
    /// </summary>
    private CommentCollection commentCollection;
    /// <summary>
    /// Created on the first read of DrawingData. CopyTo and CloneForSheet clone it only when it
    /// already exists, so a sheet whose DrawingData was never read passes none on.
    /// </summary>
    private DrawingData drawingData;
    private CommentCollection comments = new CommentCollection();

    /// <summary>
    /// The search area spans the whole sheet, from cell 0,0 to CalcOperand.MaxRows by
    /// CalcOperand.MaxColumns.
    /// </summary>
    public CellRange5 UsedRange => this.GetUsedRange(new CellRange5(0, 0, CalcOperand.MaxRows, CalcOperand.MaxColumns));

    public CellRange5 GetUsedRange(CellRange5 range)
    {
      // The four bounds stay at int.MaxValue and int.MinValue unless they are read below, and in
      // that case usedRange is returned as CellRange5.Empty.
      CellRange5 usedRange = CellRange5.Empty;
      int startRow = int.MaxValue;
      int endRow = int.MinValue;
      int startColumn = int.MaxValue;
      int endColumn = int.MinValue;
      // The areas of the comments' map are loaded with n and then passed through q with range;
      // when the result reports j, no bounds are read.
      CalcOperand ranges = new CalcOperand();
      ranges.n(this.Comments.f.av());
      ranges.q(range);
      if (!ranges.j)
      {
        CellRange5 bounds = ranges.k;
        startRow = bounds.StartRow;
        endRow = bounds.EndRow;
        startColumn = bounds.StartColumn;
        endColumn = bounds.EndColumn;
      }
      if (startRow != int.MaxValue && endRow != int.MinValue)
      {
        usedRange.Row = startRow;
        // Counts are end minus start: bounds with StartRow 3 and EndRow 7 give Row 3 and RowCount
        // 4.
        usedRange.RowCount = endRow - startRow;
      }
      if (startColumn != int.MaxValue && endColumn != int.MinValue)
      {
        usedRange.Column = startColumn;
        usedRange.ColumnCount = endColumn - startColumn;
      }
      return usedRange;
    }

    public CommentCollection Comments
    {
      get => this.comments;
      set => this.comments = value;
    }

    public void SetCommentCollection(CommentCollection collection) => this.commentCollection = collection;

    public DrawingData DrawingData
    {
      get
      {
        if (this.drawingData == null)
          this.drawingData = new DrawingData();
        return this.drawingData;
      }
      set => this.drawingData = value;
    }

    public CommentSheet(Worksheet3 worksheet) => this.worksheet = worksheet;

    public Dictionary<string, CommentShape> GetCommentsByCell()
    {
      Dictionary<string, CommentShape> dictionary = new Dictionary<string, CommentShape>();
      // Keys are the text of a one-cell CellRange5 built from each shape's y and z. Layers and
      // shapes are walked in order and the first shape for a key is kept, so later shapes with the
      // same key are dropped.
      foreach (DrawingLayer layer in this.DrawingData.e)
      {
        foreach (CommentShape shape in layer.i)
        {
          string key = new CellRange5(shape.y, shape.z, 1, 1).ToString();
          if (!dictionary.ContainsKey(key))
            dictionary[key] = shape;
        }
      }
      return dictionary;
    }

    public Shape2 Add(CellRange5 range, string text, string commentName = null)
    {
      // Add returns null and adds nothing whenever ai holds for the range, the same test under
      // which RemoveComment acts.
      if (this.Comments.f.ai(range))
        return (Shape2) null;
      LegacyComment target = new LegacyComment();
      target.h = range;
      // i is set to the last position of Comments.e, the list CopyAuthor reads an author from by
      // i. With an empty list it is -1, which CopyAuthor passes on unchanged.
      target.i = this.Comments.e.Count - 1;
      FontRun run = new FontRun();
      run.Text = text;
      target.l.Add(run);
      this.Comments.Add(target);
      object shapes = (object) this.worksheet.Shapes;
      // An empty commentName is passed on as null, the same as an omitted one.
      return !string.IsNullOrEmpty(commentName) ? ((ShapeCollection) shapes).AddCommentShape(target, text, commentName) : ((ShapeCollection) shapes).AddCommentShape(target, text, (string) null);
    }

    public void RemoveComment(CellRange5 range)
    {
      // Nothing is removed unless ai holds for the range, and the removal itself is done by the
      // worksheet's DeletePictures rather than by a call on Comments here.
      if (!this.Comments.f.ai(range))
        return;
      this.worksheet.DeletePictures(range);
    }

    public void RemoveCommentsInRanges(IEnumerable<CellRange5> ranges)
    {
      // Each range is added and its top-left cell taken out again, so merging A1:B2 clears B1, A2
      // and B2 and keeps A1. A later range that covers an earlier range's top-left cell adds that
      // cell back, since SubtractRange runs only for the range just added.
      CalcOperand cells = new CalcOperand();
      foreach (CellRange5 range in ranges)
      {
        cells.o(range);
        cells.SubtractRange(new CellRange5(range.Row, range.Column, 1, 1));
      }
      foreach (CellRange5 range in cells.ac())
        this.RemoveComment(range);
      this.Comments.InvalidateSorted();
    }

    public void InsertColumns(int index, int count)
    {
      // The map is shifted first so UpdateCommentCells reads the new positions, and the sorted
      // order is dropped last; the other five edit methods keep the same three steps in the same
      // order.
      this.Comments.f.InsertColumns(index, count);
      this.Comments.UpdateCommentCells();
      this.Comments.InvalidateSorted();
    }

    public void InsertRows(int index, int count)
    {
      this.Comments.f.InsertRows(index, count);
      this.Comments.UpdateCommentCells();
      this.Comments.InvalidateSorted();
    }

    public void DeleteColumns(int index, int count)
    {
      this.Comments.f.DeleteColumns(index, count);
      this.Comments.UpdateCommentCells();
      this.Comments.InvalidateSorted();
    }

    public void DeleteRows(int index, int count)
    {
      this.Comments.f.DeleteRows(index, count);
      this.Comments.UpdateCommentCells();
      this.Comments.InvalidateSorted();
    }

    public void InsertCells(int row, int column, int rowCount, int columnCount, bool shift)
    {
      this.Comments.f.InsertCells(row, column, rowCount, columnCount, shift);
      this.Comments.UpdateCommentCells();
      this.Comments.InvalidateSorted();
    }

    public void DeleteCells(int row, int column, int rowCount, int columnCount, bool shift)
    {
      this.Comments.f.DeleteCells(row, column, rowCount, columnCount, shift);
      this.Comments.UpdateCommentCells();
      this.Comments.InvalidateSorted();
    }

    public void FillRangeBlocks(CellRange5 source, CellRange5 destination, LegacyCommentsSheet target)
    {
      // Integer division counts whole tiles only: a 2-row source over a 5-row destination repeats
      // twice, and the last destination row is left alone. Zero source counts throw
      // DivideByZeroException.
      int rowRepeats = destination.RowCount / source.RowCount;
      int columnRepeats = destination.ColumnCount / source.ColumnCount;
      for (int rowIndex = 0; rowIndex < rowRepeats; ++rowIndex)
      {
        for (int columnIndex = 0; columnIndex < columnRepeats; ++columnIndex)
        {
          // For a source of 2 rows by 3 columns and a destination starting at 10,4, the tile at
          // rowIndex 1 and columnIndex 2 lands at row 12, column 10.
          int row = destination.Row + source.RowCount * rowIndex;
          int column = destination.Column + source.ColumnCount * columnIndex;
          this.FillRangeAt(source, row, column, target);
        }
      }
    }

    public void FillRangeAt(CellRange5 source, int row, int column, LegacyCommentsSheet target) => this.CopyComments(source, row, column, target, false);

    private void CopyComments(CellRange5 source, int row, int column, LegacyCommentsSheet target, bool move)
    {
      // Both sheets' maps go through au and are passed through ah with the destination and source
      // areas. When both then report l, nothing is copied or cleared.
      RangeMap<int> targetIndex = target.Comments.f.au();
      RangeMap<int> sourceIndex = this.Comments.f.au();
      targetIndex.ah(new CellRange5(row, column, source.RowCount, source.ColumnCount));
      sourceIndex.ah(source);
      if (targetIndex.l && sourceIndex.l)
        return;
      // The signs of these offsets choose the walk direction below.
      int rowOffset = row - source.Row;
      int columnOffset = column - source.Column;
      // Columns past the sheet end are dropped: with MaxColumns 16384, a 10-column source at
      // column 16380 walks 4 columns.
      int columnCount = Math.Min(CalcOperand.MaxColumns - source.Column, source.ColumnCount);
      RangeMap<int> columnBands = this.Comments.f.Transpose();
      // A non-positive column offset walks left to right and a positive one right to left. When
      // target is this sheet and the areas overlap, each source column is then read before a copy
      // writes over it: moving columns 2-4 by +1 copies 4 to 5, then 3 to 4, then 2 to 3.
      if (columnOffset <= 0)
      {
        int firstColumn = -1;
        if (!columnBands.l)
          firstColumn = columnBands[0].ivn;
        for (int index = 0; index < columnCount; ++index)
        {
          // A source column before the first band's ivn, or any column when the map reports l, has
          // its target column cleared and nothing copied.
          if (firstColumn < 0 || source.Column + index < firstColumn)
          {
            target.RemoveCommentsInRow(source.RowCount, row, column + index);
          }
          else
          {
            // A column with no band, or one before its band's ivn, is only cleared in the target;
            // otherwise the band is copied row by row.
            int spanIndex = columnBands.BandAt(source.Column + index);
            if (spanIndex < 0)
            {
              target.RemoveCommentsInRow(source.RowCount, row, column + index);
            }
            else
            {
              RowSpan<int> span = columnBands[spanIndex];
              if (source.Column + index < span.ivn)
                target.RemoveCommentsInRow(source.RowCount, row, column + index);
              else
                this.CopySpan(span, source, row, column, target, rowOffset, columnOffset, index, move);
            }
          }
        }
      }
      else
      {
        // Mirror of the branch above, checked against the last band's ivo because this walk starts
        // at the right.
        int lastColumn = -1;
        if (!columnBands.l)
          lastColumn = columnBands[columnBands.k - 1].ivo;
        for (int index = columnCount - 1; index >= 0; --index)
        {
          if (lastColumn < 0 || source.Column + index > lastColumn)
          {
            target.RemoveCommentsInRow(source.RowCount, row, column + index);
          }
          else
          {
            int spanIndex = columnBands.BandAt(source.Column + index);
            if (spanIndex < 0)
            {
              target.RemoveCommentsInRow(source.RowCount, row, column + index);
            }
            else
            {
              RowSpan<int> span = columnBands[spanIndex];
              if (source.Column + index < span.ivn)
                target.RemoveCommentsInRow(source.RowCount, row, column + index);
              else
                this.CopySpan(span, source, row, column, target, rowOffset, columnOffset, index, move);
            }
          }
        }
      }
    }

    private void CopySpan(RowSpan<int> span, CellRange5 source, int row, int column, LegacyCommentsSheet target, int rowOffset, int columnOffset, int columnIndex, bool move)
    {
      // When the span has no run in the source rows, the target column is only cleared.
      if (!span.e.HasRunIn(source.Row, source.RowCount))
      {
        target.RemoveCommentsInRow(source.RowCount, row, column + columnIndex);
      }
      else
      {
        // Rows follow the same rule as columns: a positive row offset walks bottom to top, so an
        // overlapping move in one sheet reads each row before writing over it.
        if (rowOffset <= 0)
        {
          for (int rowIndex = 0; rowIndex < source.RowCount; ++rowIndex)
            this.CopyComment(source, row, column, target, rowIndex, columnIndex, rowOffset, columnOffset, move);
        }
        else
        {
          for (int rowIndex = source.RowCount - 1; rowIndex >= 0; --rowIndex)
            this.CopyComment(source, row, column, target, rowIndex, columnIndex, rowOffset, columnOffset, move);
        }
      }
    }

    private void CopyComment(
      CellRange5 source,
      int row,
      int column,
      LegacyCommentsSheet target,
      int rowIndex,
      int columnIndex,
      int rowOffset,
      int columnOffset,
      bool move)
    {
      // The source comment and its picture data are read before the target cell is cleared. With
      // zero offsets in one sheet the target is the source cell, and clearing it first would lose
      // both.
      LegacyComment comment = this.GetComment(source.Row + rowIndex, source.Column + columnIndex);
      object cellData = this.GetCellData(source.Row + rowIndex, source.Column + columnIndex);
      target.RemoveComment(new CellRange5(row + rowIndex, column + columnIndex, 1, 1));
      // An empty source cell still leaves its target cell cleared.
      if (comment == null)
        return;
      LegacyComment copy = comment.a();
      // The copy keeps its size and moves by the offsets: a comment at 3,2 copied with offsets
      // 5,-1 lands at 8,1.
      copy.h = new CellRange5(copy.h.Row + rowOffset, copy.h.Column + columnOffset, copy.h.RowCount, copy.h.ColumnCount);
      // The source comment's o and the move flag go to the target together with the picture data.
      target.InsertCommentEntry(copy, cellData, comment.o, move);
      // Runs after the insert and sets the copy's i to an index that is valid in the target's
      // list.
      this.CopyAuthor(target, comment, copy);
    }

    private object GetCellData(int row, int column)
    {
      CellRange5 cell = new CellRange5(row, column, 1, 1);
      return this.worksheet.GetPicture(cell);
    }

    private void CopyAuthor(LegacyCommentsSheet target, LegacyComment source, LegacyComment copy)
    {
      // An i outside this sheet's list, such as -1, is copied unchanged.
      if (source.i < 0 || source.i >= this.Comments.e.Count)
      {
        copy.i = source.i;
        return;
      }
      string author = this.Comments.e[source.i];
      // An author already in the target's list is reused at its first index. Otherwise it is
      // appended, so a target holding two entries gives index 2.
      if (target.Comments.e.Contains(author))
      {
        copy.i = target.Comments.e.IndexOf(author);
      }
      else
      {
        target.Comments.e.Add(author);
        copy.i = target.Comments.e.Count - 1;
      }
    }

    private LegacyComment GetComment(int row, int column)
    {
      CellRange5 cell = new CellRange5(row, column, 1, 1);
      // Cells where ai does not hold give null without calling h.
      return !this.Comments.f.ai(cell) ? (LegacyComment) null : this.Comments.h(row, column);
    }

    public void CopyRange(CellRange5 source, int row, int column, LegacyCommentsSheet target)
    {
      // The comments are copied with move set, and then every source cell is cleared. When target
      // is this sheet, cells inside the destination are spared so the copies survive: moving A1:A3
      // to A2 in one sheet clears only A1.
      this.CopyComments(source, row, column, target, true);
      CellRange5 destination = new CellRange5(row, column, source.RowCount, source.ColumnCount);
      CalcOperand cells = new CalcOperand();
      cells.o(source);
      if (this == target)
        cells.SubtractRange(destination);
      foreach (CellRange5 range in cells.ac())
        this.RemoveComment(range);
    }

    public void CopyTo(LegacyCommentsSheet target)
    {
      // The check uses commentCollection, not Comments, and then copies the whole used range onto
      // the same cells of target.
      if (this.commentCollection != null && !this.commentCollection.f.l)
      {
        CellRange5 usedRange = this.UsedRange;
        this.FillRangeAt(usedRange, usedRange.Row, usedRange.Column, target);
      }
      // target must be a CommentSheet for the drawing data to be cloned across; any other
      // LegacyCommentsSheet throws InvalidCastException on the cast.
      if (this.drawingData == null)
        return;
      ((CommentSheet) target).drawingData = this.drawingData.Clone();
    }

    public void RemoveCommentsInRow(int rowCount, int row, int column)
    {
      // In the band that BandAt finds for column, every entry whose iuz lies from row to row +
      // rowCount - 1 is removed. A column with no band removes nothing.
      RangeMap<int> index = this.Comments.f.Transpose();
      int spanIndex = index.BandAt(column);
      if (spanIndex < 0)
        return;
      foreach (RangeEntry<int> entry in (IEnumerable<RangeEntry<int>>) index[spanIndex].e)
      {
        if (entry.iuz >= row && entry.iuz < row + rowCount)
          this.RemoveComment(new CellRange5(entry.iuz, column, 1, 1));
      }
    }

    public void InsertCommentEntry(LegacyComment comment, object cellData, CellRange5 sourceRange, bool move)
    {
      // The comment joins Comments before the worksheet receives its picture data.
      this.Comments.Add(comment);
      this.worksheet.AddPicture2(comment, cellData, sourceRange, move);
    }

    /// <summary>
    /// A new list is made, so later changes to names do not reach Comments.e.
    /// </summary>
    public void SetCommentNames(List<string> names) => this.Comments.e = new List<string>((IEnumerable<string>) names);

    /// <summary>
    /// Each range is removed in turn with no sorted-order reset, unlike RemoveCommentsInRanges.
    /// </summary>
    public void RemoveComment(List<CellRange5> ranges) => ranges.ForEach(new Action<CellRange5>(this.RemoveComment));

    public CommentSheet CloneForSheet(Worksheet3 worksheet)
    {
      // MemberwiseClone shares every field at first, so comments, commentCollection and
      // drawingData are deep-copied below.
      CommentSheet clone = this.MemberwiseClone() as CommentSheet;
      // The new worksheet is set before the copies are made, and each b call receives it.
      clone.worksheet = worksheet;
      if (this.comments != null)
        clone.comments = this.comments.b(worksheet);
      if (this.commentCollection != null)
        clone.commentCollection = this.commentCollection.b(worksheet);
      if (this.drawingData != null)
        clone.drawingData = this.drawingData.Clone();
      return clone;
    }
  }
}
