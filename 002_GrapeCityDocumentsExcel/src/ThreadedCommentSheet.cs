/*
 * Holds a sheet's comment threads in a cell grid built over a per-workbook value store. GetIndex
 * exposes the grid's range map, whose entries lead back to the threads through values. A list of
 * the threads sorted by anchor row, then column, is built on demand and dropped by the calls that
 * add, remove or move threads. Row, column and cell edits shift the map, and then RebuildFromCells
 * rewrites each thread's range and its replies from the thread's new place. Copy, fill and move
 * use the same column and row walk as the legacy comment sheet. Each copied thread gets fresh ids,
 * and its author names are added to the target workbook.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class ThreadedCommentSheet : CommentsSheet, IFilterSheet, IThreadedCommentSheet, IThreadedCommentHost
  {
    private Worksheet3 worksheet;
    private DrawingData drawingData;
    /// <summary>
    /// values is made before grid because the grid is built over it. grid is not readonly, and
    /// GetIndex rebuilds it over the same values when it is null.
    /// </summary>
    private readonly SheetContext<CommentThread> values;
    private CellGrid2<CommentThread> grid;
    /// <summary>
    /// Cache behind Comments; null means the next read rebuilds it.
    /// </summary>
    private List<CommentThread> sortedComments;

    public ThreadedCommentSheet(Worksheet3 worksheet)
    {
      this.worksheet = worksheet;
      this.values = new SheetContext<CommentThread>(worksheet.Workbook);
      this.grid = new CellGrid2<CommentThread>(this.values);
    }

    public DrawingData DrawingData
    {
      get
      {
        if (this.drawingData == null)
          this.drawingData = new DrawingData();
        return this.drawingData;
      }
    }

    public Shape2 Add(CellRange5 cellRect, string text, string name = null)
    {
      // A linear scan over the threads: one whose Anchor equals cellRect blocks the add, and null
      // is returned.
      foreach (CommentThread comment in this.Comments)
      {
        if (cellRect.Equals(comment.Anchor))
          return (Shape2) null;
      }
      // name is used twice: GetName looks it up in the workbook's kk scope for the author Id, and
      // it is passed on as the shape name.
      DefinedName2 author = ((DefinedNameScope) this.worksheet.Workbook.kk).GetName(name);
      CommentThread commentThreadedData = new CommentThread(text, cellRect, (CommentThread) null, author.Id);
      this.grid.Add(commentThreadedData.Anchor, commentThreadedData);
      this.InvalidateSortedComments();
      object shapes = (object) this.worksheet.Shapes;
      return name != null ? ((ShapeCollection) shapes).AddThreadedCommentShape(commentThreadedData, text, name) : ((ShapeCollection) shapes).AddThreadedCommentShape(commentThreadedData, text, (string) null);
    }

    public Worksheet3 GetWorksheet() => this.worksheet;

    public void SetWorksheet(Worksheet3 worksheet) => this.worksheet = worksheet;

    public List<CommentThread> Comments
    {
      get
      {
        // Built from the map's e() indices, each read from values, then sorted by anchor row and,
        // on equal rows, by column. Anchors 2,5 and 1,9 and 2,1 come out as 1,9 then 2,1 then 2,5.
        if (this.sortedComments == null)
        {
          this.sortedComments = new List<CommentThread>();
          this.GetIndex().e().ToList().ForEach(new Action<int>(this.AddSortedComment));
          this.sortedComments.Sort((first, second) =>
          {
            CellRange5 firstAnchor = first.Anchor;
            CellRange5 secondAnchor = second.Anchor;
            return firstAnchor.Row != secondAnchor.Row ? firstAnchor.Row.CompareTo(secondAnchor.Row) : firstAnchor.Column.CompareTo(secondAnchor.Column);
          });
        }
        // The cached list itself is returned, so positions from Count, GetCommentAt(int) and
        // IndexOf hold only until the next change drops it.
        return this.sortedComments;
      }
    }
    /// <summary>
    /// Both interface views return the same cached list instance.
    /// </summary>
    List<CommentThread> IThreadedCommentSheet.bn => this.Comments;
    List<CommentThread> CommentsSheet.bn => this.Comments;

    /// <summary>
    /// Reads the map directly, so it does not build the sorted cache.
    /// </summary>
    public bool IsEmpty => this.GetIndex().l;

    private void InvalidateSortedComments() => this.sortedComments = (List<CommentThread>) null;

    /// <summary>The areas are merged: each keeps only the thread of its top-left cell.</summary>
    public void Merge(IEnumerable<CellRange5> areas) => this.RemoveCommentsInRanges(areas);

    public void RemoveCommentsInRanges(IEnumerable<CellRange5> ranges)
    {
      // Same corner-keeping rule as Merge: for A1:B2, cells B1, A2 and B2 lose their threads and
      // A1 keeps its own. A later range covering an earlier range's corner adds that corner back.
      CalcOperand cells = new CalcOperand();
      foreach (CellRange5 range in ranges)
      {
        cells.o(range);
        cells.SubtractRange(new CellRange5(range.Row, range.Column, 1, 1));
      }
      foreach (CellRange5 range in cells.ac())
        this.RemoveComment(range);
      this.InvalidateSortedComments();
    }

    /// <summary>
    /// The search area is the whole sheet of 1048576 rows by 16384 columns.
    /// </summary>
    public CellRange5 UsedRange => this.GetUsedRange(new CellRange5(0, 0, 1048576, 16384));

    public CellRange5 GetUsedRange(CellRange5 range)
    {
      // Same sentinel scheme as the legacy sheet: bounds are read only when j is not set, and
      // RowCount is EndRow minus StartRow.
      CellRange5 usedRange = CellRange5.Empty;
      int startRow = int.MaxValue;
      int endRow = int.MinValue;
      int startColumn = int.MaxValue;
      int endColumn = int.MinValue;
      CalcOperand ranges = new CalcOperand();
      ranges.n(this.GetIndex().av());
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
        usedRange.RowCount = endRow - startRow;
      }
      if (startColumn != int.MaxValue && endColumn != int.MinValue)
      {
        usedRange.Column = startColumn;
        usedRange.ColumnCount = endColumn - startColumn;
      }
      return usedRange;
    }

    public void RemoveComment(CellRange5 range)
    {
      // Nothing happens unless ai holds. The shape is deleted through the worksheet and the sorted
      // cache dropped, with no call on the map here, unlike RemoveCommentAt.
      if (!this.GetIndex().ai(range))
        return;
      this.worksheet.DeleteShapeAt(range);
      this.InvalidateSortedComments();
    }

    public void InsertColumns(int index, int count)
    {
      // Each structural edit shifts the map first. RebuildFromCells then resets every thread's
      // Range and replies to its shifted cell and drops the cache.
      this.GetIndex().InsertColumns(index, count);
      this.RebuildFromCells();
    }

    public void InsertRows(int index, int count)
    {
      this.GetIndex().InsertRows(index, count);
      this.RebuildFromCells();
    }

    public void DeleteColumns(int index, int count)
    {
      this.GetIndex().DeleteColumns(index, count);
      this.RebuildFromCells();
    }

    public void DeleteRows(int index, int count)
    {
      this.GetIndex().DeleteRows(index, count);
      this.RebuildFromCells();
    }

    public void InsertCells(int row, int column, int rowCount, int columnCount, bool shift)
    {
      this.GetIndex().InsertCells(row, column, rowCount, columnCount, shift);
      this.RebuildFromCells();
    }

    public void DeleteCells(int row, int column, int rowCount, int columnCount, bool shift)
    {
      this.GetIndex().DeleteCells(row, column, rowCount, columnCount, shift);
      this.RebuildFromCells();
    }

    public void FillRangeBlocks(CellRange5 source, CellRange5 destination, CommentsSheet target)
    {
      // Only whole tiles are filled, as in the legacy sheet, and zero source counts throw
      // DivideByZeroException.
      int rowRepeats = destination.RowCount / source.RowCount;
      int columnRepeats = destination.ColumnCount / source.ColumnCount;
      for (int rowIndex = 0; rowIndex < rowRepeats; ++rowIndex)
      {
        for (int columnIndex = 0; columnIndex < columnRepeats; ++columnIndex)
        {
          int row = destination.Row + source.RowCount * rowIndex;
          int column = destination.Column + source.ColumnCount * columnIndex;
          this.FillRangeAt(source, row, column, target);
        }
      }
    }

    public void FillRangeAt(CellRange5 source, int row, int column, CommentsSheet target) => this.CopyComments(source, row, column, target, false);

    private void CopyComments(CellRange5 source, int row, int column, CommentsSheet target, bool move)
    {
      RangeMap<int> targetIndex = target.GetIndex().au();
      RangeMap<int> sourceIndex = this.GetIndex().au();
      targetIndex.ah(new CellRange5(row, column, source.RowCount, source.ColumnCount));
      sourceIndex.ah(source);
      if (targetIndex.l && sourceIndex.l)
        return;
      // The signs of these offsets choose the column and row walk directions.
      int rowOffset = row - source.Row;
      int columnOffset = column - source.Column;
      // 16384 is the same column limit used by UsedRange: a source at column 16380 with 10 columns
      // walks 4.
      int columnCount = Math.Min(16384 - source.Column, source.ColumnCount);
      RangeMap<int> columnBands = this.GetIndex().Transpose();
      // Non-positive offsets walk forwards and positive ones backwards, so an overlapping move
      // inside one sheet reads each column before overwriting it.
      if (columnOffset <= 0)
      {
        int firstColumn = -1;
        if (!columnBands.l)
          firstColumn = columnBands[0].ivn;
        for (int index = 0; index < columnCount; ++index)
        {
          // A column before the first band's ivn, or any column when the map reports l, is only
          // cleared in the target.
          if (firstColumn < 0 || source.Column + index < firstColumn)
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
      else
      {
        // The backward walk compares each column against the last band's ivo.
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

    public void RemoveCommentsInRow(int rowCount, int row, int column)
    {
      // Removes the entries in column's band whose iuz falls from row to row + rowCount - 1; a
      // column with no band removes nothing.
      RangeMap<int> index = this.GetIndex().Transpose();
      int spanIndex = index.BandAt(column);
      if (spanIndex < 0)
        return;
      foreach (RangeEntry<int> entry in (IEnumerable<RangeEntry<int>>) index[spanIndex].e)
      {
        if (entry.iuz >= row && entry.iuz < row + rowCount)
          this.RemoveComment(new CellRange5(entry.iuz, column, 1, 1));
      }
    }

    private void CopySpan(
      RowSpan<int> span,
      CellRange5 source,
      int row,
      int column,
      CommentsSheet target,
      int rowOffset,
      int columnOffset,
      int columnIndex,
      bool move)
    {
      if (!span.e.HasRunIn(source.Row, source.RowCount))
      {
        target.RemoveCommentsInRow(source.RowCount, row, column + columnIndex);
      }
      else
      {
        // A positive row offset walks bottom to top, for the same overlap reason as columns.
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
      CommentsSheet target,
      int rowIndex,
      int columnIndex,
      int rowOffset,
      int columnOffset,
      bool move)
    {
      // The source thread and shape are read before the target cell is cleared, because with zero
      // offsets in one sheet they are the same cell.
      CommentThread comment = this.GetComment(source.Row + rowIndex, source.Column + columnIndex);
      object cellData = this.GetCellData(source.Row + rowIndex, source.Column + columnIndex);
      target.RemoveComment(new CellRange5(row + rowIndex, column + columnIndex, 1, 1));
      if (comment == null)
        return;
      CommentThread copy = comment.Copy();
      // The copy moves by the offsets and keeps its size: anchor 4,4 with offsets -2,3 gives 2,7.
      copy.Range = new CellRange5(copy.Anchor.Row + rowOffset, copy.Anchor.Column + columnOffset, copy.Anchor.RowCount, copy.Anchor.ColumnCount);
      // The new Id is set before UpdateReplies, because each reply's Title is taken from
      // thread.Id.
      copy.Id = Guid.NewGuid().ToString();
      this.UpdateReplies(copy);
      // comment.Anchor, the source position, is passed on as sourceRange.
      target.InsertCommentThread(copy, cellData, comment.Anchor, move);
      this.CopyAuthors(target, copy);
    }

    private void CopyAuthors(CommentsSheet target, CommentThread comment)
    {
      // A copy within the same sheet adds no author names.
      if (this == target)
        return;
      string author = comment.Author;
      // The author's name is looked up in the source workbook's kk scope, and a clone is appended
      // to the target's list only when no name there has the same Id. Each reply's author goes
      // through the same check. target must be a ThreadedCommentSheet for the cast.
      DefinedName2 name = ((DefinedNameScope) this.GetWorksheet().Workbook.kk).FindName(author);
      DefinedNameScope targetNames = (DefinedNameScope) ((ThreadedCommentSheet) target).worksheet.Workbook.kk;
      if (targetNames.FindName(name.Id) == null)
      {
        targetNames.GetNameList().Add(name.Clone());
      }
      foreach (CommentThread reply in (IEnumerable<CommentThread>) comment.Replies)
      {
        author = reply.Author;
        DefinedName2 replyName = ((DefinedNameScope) this.GetWorksheet().Workbook.kk).FindName(author);
        if (targetNames.FindName(replyName.Id) == null)
          targetNames.GetNameList().Add(replyName.Clone());
      }
    }

    private object GetCellData(int row, int column)
    {
      CellRange5 cell = new CellRange5(row, column, 1, 1);
      return this.worksheet.GetShape(cell);
    }

    private CommentThread GetComment(int row, int column)
    {
      CellRange5 cell = new CellRange5(row, column, 1, 1);
      // Returns null where ai fails, unlike GetCommentAt(CellRange5), which reads the grid without
      // that check.
      return !this.GetIndex().ai(cell) ? (CommentThread) null : this.grid.GetCellValue(row, column);
    }

    public void CopyRange(CellRange5 source, int row, int column, CommentsSheet target)
    {
      this.CopyComments(source, row, column, target, true);
      CellRange5 destination = new CellRange5(row, column, source.RowCount, source.ColumnCount);
      CalcOperand cells = new CalcOperand();
      cells.o(source);
      if (this == target)
        cells.SubtractRange(destination);
      foreach (CellRange5 range in cells.ac())
        this.RemoveComment(range);
    }

    /// <summary>
    /// The clone gets its own values, grid and sorted cache holding copies of the comments, and a
    /// copy of the drawing data.
    /// </summary>
    public ThreadedCommentSheet CloneForSheet(Worksheet3 worksheet)
    {
      // A fresh sheet gets its own values and grid. AddCommentThread adds the copies without
      // shapes, and their Ids stay as in the source until RegenerateIds runs.
      ThreadedCommentSheet clone = new ThreadedCommentSheet(worksheet);
      clone.drawingData = this.drawingData?.Clone();
      foreach (CommentThread comment in this.Comments)
        clone.AddCommentThread(comment.Copy());
      return clone;
    }

    public void RegenerateIds()
    {
      foreach (CommentThread commentThreadedData in this.Comments)
      {
        // Each thread gets a new Id, and UpdateReplies then gives its replies new Ids and points
        // their Title at it.
        commentThreadedData.Id = Guid.NewGuid().ToString();
        this.UpdateReplies(commentThreadedData);
      }
    }

    /// <summary>The threads of the area's cells are removed (the area is cleared).</summary>
    public void Remove(CellRange5 area) => this.RemoveComment(area);

    public void RemoveComments(List<CellRange5> ranges)
    {
      foreach (CellRange5 range in ranges)
        this.RemoveComment(range);
    }

    public CommentThread GetCommentAt(CellRange5 range) => this.grid.GetCellValue(range.Row, range.Column);

    public void AddCommentThread(CommentThread comment)
    {
      this.grid.Add(comment.Anchor, comment);
      this.InvalidateSortedComments();
    }

    public void AddCommentWithShape(CommentThread comment)
    {
      // The grid entry comes first, then a shape with no name.
      this.AddCommentThread(comment);
      ((ShapeCollection) this.worksheet.Shapes).AddThreadedCommentShape(comment, comment.Text, (string) null);
    }

    private void UpdateReplies(CommentThread thread)
    {
      // Every reply takes the thread's anchor, a new Id and the thread's Id as Title, so this must
      // run after the thread's own Id is final.
      CellRange5 anchor = thread.Anchor;
      foreach (CommentThread reply in thread.Replies)
      {
        reply.Range = anchor;
        reply.Id = Guid.NewGuid().ToString();
        reply.Title = thread.Id;
      }
    }

    /// <summary>
    /// MemberwiseClone shares values, grid, sortedComments and drawingData with this sheet, unlike
    /// CloneForSheet.
    /// </summary>
    public ThreadedCommentSheet Clone() => this.MemberwiseClone() as ThreadedCommentSheet;

    public int Count => this.Comments.Count;

    public CommentThread GetCommentAt(int index) => this.Comments[index];

    public void Add(CommentThread commentThreadedData) => this.AddCommentThread(commentThreadedData);

    public int IndexOf(CommentThread comment) => this.Comments.IndexOf(comment);

    public CommentThread FindCommentById(string id)
    {
      foreach (CommentThread comment in this.Comments)
      {
        if (comment.Id.Equals(id))
          return comment;
      }
      return (CommentThread) null;
    }

    public void RebuildFromCells()
    {
      // Each entry's value, read from values by ivb, gets a one-cell Range at the entry's iuz row
      // and the span's ivn column, and its replies follow it.
      for (int index = 0; index < this.GetIndex().k; ++index)
      {
        RowSpan<int> span = this.GetIndex()[index];
        foreach (RangeEntry<int> entry in (IEnumerable<RangeEntry<int>>) span.e)
        {
          CommentThread comment = this.values.ValueAt(entry.ivb);
          comment.Range = new CellRange5(entry.iuz, span.ivn, 1, 1);
          this.UpdateReplies(comment);
        }
      }
      this.InvalidateSortedComments();
    }

    public RangeMap<int> GetIndex()
    {
      // Recreates the grid over the existing values when grid is null.
      if (this.grid == null)
        this.grid = new CellGrid2<CommentThread>(this.values);
      return this.grid.Model;
    }

    public void InsertCommentThread(CommentThread comment, object cellData, CellRange5 sourceRange, bool move)
    {
      // The thread goes into the grid directly, then the worksheet adds its shape from cellData
      // and sourceRange.
      this.grid.Add(comment.Anchor, comment);
      this.InvalidateSortedComments();
      this.worksheet.AddShape(comment, cellData, sourceRange, move);
    }

    public void RemoveCommentAt(CellRange5 range)
    {
      // Removes the range from the map through ak and drops the cache, deleting no shape.
      if (!this.GetIndex().ai(range))
        return;
      this.GetIndex().ak(range);
      this.InvalidateSortedComments();
    }

    private void AddSortedComment(int index) => this.sortedComments.Add(this.values.ValueAt(index));
  }
}
