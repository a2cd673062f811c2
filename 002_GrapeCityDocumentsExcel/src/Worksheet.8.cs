/*
 * Worksheet members that set and read cell formatting, build frozen and split pane layouts, spread
 * changes to ranges across the sheet's stores, answer IWorksheetContext queries and compute used
 * ranges. Most per-cell formatting setters create layoutEngine on first use through
 * Book.kr.alv(this) and then hand the cell to it. The lm dictionary remembers which id each number
 * format string received. Pane methods rebuild SheetView.ad (the pane model) and SheetView.ae (one
 * selection entry per pane) together. GetUsedRange gathers min and max bounds into a RangeBounds
 * from several collectors, then turns them into a CellRange.
 */
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;
using SD = System.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
  internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, IDrawingHost, IDrawingHost2, FilterContext
  {
    /// <summary>
    /// Returns null when filterSource has not been set; otherwise passes a rowCount by columnCount
    /// rectangle starting at (row, column) to filterSource.aix and returns its list.
    /// </summary>
    public IList<Tuple<SparklineGroup, Sparkline2>> GetCellPairs(int row, int column, int rowCount, int columnCount)
    {
      if (filterSource == null) return null;
      else return filterSource.aix(new CellRange(row, column, rowCount, columnCount));
    }

    /// <summary>
    /// Scans in three passes. The first keeps each Cache2.bv entry whose range, applied through p
    /// to ranges.aa(), leaves j false. The second asks Cache2.dg about every cell of the kept area.
    /// The last strips diagonal borders from the results.
    /// </summary>
    public RangeMap<PivotCell> GetFormatsForRegion(CellRange3 ranges)
    {
      // Returned empty when no entry is kept or when no cell yields a non-zero e.
      var viewUpdates = new RangeMap<PivotCell>();

      // validRanges gathers the area left by each kept check; validIndices records which bv
      // entries produced it, so dg below consults only those entries.
      var validRanges = new CellRange3();
      var validIndices = new HashSet<int>();
      int count = Cache2.bv.Count;
      for (int i = 0; i < count; i++)
      {
        var valRange = Cache2.bv[i].c.aa();
        var checkRange = ranges.aa();
        checkRange.p(valRange);
        // j false is the keep condition; an entry that leaves j true adds neither an index nor an
        // area.
        if (checkRange.j == false)
        {
          validIndices.Add(i);
          validRanges.n(checkRange);
        }
      }

      if (validIndices.Count == 0)
        return viewUpdates;

      // Each FormattedRange spans columns Start up to but excluding End and lists its row segments
      // in Formatting, so each covered cell is visited once per FormattedRange that contains it.
      foreach (FormattedRange rangeToDraw in validRanges)
      {
        for (int col = rangeToDraw.Start; col < rangeToDraw.End; col++)
        {
          foreach (IndexRange segment in rangeToDraw.Formatting)
          {
            for (int row = segment.Start; row < segment.End; row++)
            {
              // dg gets the kept indices, the cell position and the value from GetCellValue(row,
              // col, false, true). Example: with entries 0 and 2 kept, cell (4, 1) calls dg with a
              // list holding 0 and 2, then 4, 1 and the value. A result with e equal to 0 is
              // dropped.
              var viewUpdate = Cache2.dg(validIndices.ToList(), row, col, GetCellValue(row, col, false, true));
              if (viewUpdate.e != 0)
                viewUpdates.g(new CellRange(row, col, 1, 1), viewUpdate);
            }
          }
        }
      }

      // clear the diagonal border properties
      foreach (PivotCell vu in viewUpdates.d)
      {
        // Results without npe have no border data to clear.
        var draw = vu.npe;
        if (draw == null)
          continue;
        // Only a result whose nqw carries one of the three diagonal flags is changed. Its h pair
        // is reset to default, j and i become false, and only the diagonal bits are removed from
        // nop, so other border flags stay.
        if (draw.nqw != null &&
            (draw.nqw.nop & (BorderFlags.Diagonal | BorderFlags.DiagonalDown | BorderFlags.DiagonalUp)) != 0)
        {
          draw.nqw.h = default(BorderPair);
          draw.nqw.j = false;
          draw.nqw.i = false;
          draw.nqw.nop &= ~(BorderFlags.Diagonal | BorderFlags.DiagonalDown | BorderFlags.DiagonalUp);
        }
      }

      return viewUpdates;
    }

    /// <summary>
    /// Same scan as GetFormatsForRegion, except that each bv entry's own range (from c.aa()) is the
    /// value changed, through q with range. The result maps each qualifying single cell to npe.nqz,
    /// the member that SetNumberFormat fills with a format code string.
    /// </summary>
    public IntervalSet<string> GetNumberFormats2(CellRange range)
    {
      var viewFormulas = new IntervalSet<string>();

      var validRanges = new CellRange3();
      var validIndices = new HashSet<int>();
      int count = Cache2.bv.Count;
      for (int i = 0; i < count; i++)
      {
        var valRange = Cache2.bv[i].c.aa();
        valRange.q(range);
        if (valRange.j == false)
        {
          validIndices.Add(i);
          validRanges.n(valRange);
        }
      }

      if (validIndices.Count == 0)
        return viewFormulas;

      foreach (FormattedRange item in validRanges)
      {
        // j walks columns from Start to End, and i walks the rows of each Formatting segment.
        for (int j = item.Start; j < item.End; j++)
        {
          foreach (IndexRange segment in item.Formatting)
          {
            for (int i = segment.Start; i < segment.End; i++)
            {
              var viewUpdate = Cache2.dg(validIndices.ToList(), i, j, GetCellValue(i, j, false, true));
              // A cell is recorded only when e is non-zero and npe exists; cells with a null npe
              // are left out rather than stored as null.
              if (viewUpdate.e != 0 && viewUpdate.npe != null)
                viewFormulas.ac(new CellRange(i, j, 1, 1), viewUpdate.npe.nqz);
            }
          }
        }
      }

      return viewFormulas;
    }

    /// <summary>
    /// Delegates to Tables.anq with the cell position.
    /// </summary>
    public int GetRowOffset(int row, int column)
    {
      return Tables.anq(row, column);
    }

    /// <summary>
    /// Explicit IWorksheet2 entry that returns GetCell(row) as an object.
    /// </summary>
    object IWorksheet2.GetRowSpan(int row)
    {
      return GetCell(row);
    }

    /// <summary>
    /// Reads nve from the row record that Tables.ans returns.
    /// </summary>
    public AlignmentFormat GetCell(int row)
    {
      return Tables.ans(row).nve;
    }

    /// <summary>
    /// Uses the row record's s as an index into Tables.ug.uk and returns that entry's g, the same
    /// lookup GetDisplayString uses for cell ids.
    /// </summary>
    private string GetSharedString(int row)
    {
      var xf = Tables.ans(row).s;
      return Tables.ug.uk[xf].g;
    }

    /// <summary>
    /// Forwards all five values unchanged to Tables.vp.
    /// </summary>
    public void SetPrintArea(int row, int count, int xf, int flags, int level)
    {
      Tables.vp(row, count, xf, flags, level);
    }

    /// <summary>
    /// The first time a code string is seen on this sheet, a CellStyle carrying only that code
    /// (control flag FormatCode) is registered through ug.v, and the returned id is cached in lm.
    /// Later calls with the same string reuse the id without registering again. layoutEngine must
    /// be a CellStyleTable, or the cast throws InvalidCastException.
    /// </summary>
    public void SetNumberFormat(int row, int column, string xfHash)
    {
      int id;
      // Created on demand; the other per-cell setters repeat this block, so any of them can be the
      // first call.
      if (layoutEngine == null)
      {
        layoutEngine = Book.kr.alv(this);
      }
      if (!lm.ContainsKey(xfHash))
      {
        var xf = new CellStyle();
        xf.nqz = xfHash;
        xf.nqt = CellControlFlags.FormatCode;
        var reused = ((CellStyleTable)layoutEngine).ug.v(0, xf, true, false);
        lm.Add(xfHash, reused);
      }

      // The key is present here, either from an earlier call or from the Add just above.
      lm.TryGetValue(xfHash, out id);
      layoutEngine.anb(row, column, id);
    }

    public void SetQuotePrefix(int row, int column, bool quotePrefix)
    {
      if (layoutEngine == null)
      {
        layoutEngine = Book.kr.alv(this);
      }
      // Only the QuotePrefix bit is set in nqt, with the value in nra; aoe gets the same true and
      // false arguments as SetCellFormat passes by default.
      var xf = new CellStyle();
      xf.nra = quotePrefix;
      xf.nqt = CellControlFlags.QuotePrefix;
      layoutEngine.aoe(row, column, xf, true, false);
    }

    public void SetQuotePrefix(IEnumerable<CellRange> ranges, bool quotePrefix)
    {
      if (layoutEngine == null)
      {
        layoutEngine = Book.kr.alv(this);
      }
      // The style goes through SetRangeFormat; FormatCode is not set, so DrawingCollection.bbr is
      // not called.
      var xf = new CellStyle();
      xf.nra = quotePrefix;
      xf.nqt = CellControlFlags.QuotePrefix;
      SetRangeFormat(ranges, xf, true);
    }

    public void SetCellStyle(int row, int column, string style)
    {
      if (layoutEngine == null)
      {
        layoutEngine = Book.kr.alv(this);
      }
      // Applies a style by its name string through layoutEngine.ty.
      layoutEngine.ty(row, column, style);
    }

    public void SetCellStyleInfo(int row, int column, BorderInfo border)
    {
      if (layoutEngine == null)
      {
        layoutEngine = Book.kr.alv(this);
      }
      // Passes one cell's BorderInfo to layoutEngine.aoi.
      layoutEngine.aoi(row, column, border);
    }

    public void SetCellFormat(int row, int column, CellStyle flags, bool satEffective = true)
    {
      // Pivots.dc runs before the format is written.
      Pivots.dc();
      if (layoutEngine == null)
      {
        layoutEngine = Book.kr.alv(this);
      }
      layoutEngine.aoe(row, column, flags, satEffective, false);

      // Each flag test compares the masked value with the flag itself, so every bit of that flag
      // must be set.
      if ((flags.nqt & CellControlFlags.Font) == CellControlFlags.Font)
      {
        // When the font changes, the CommentItem entries that Book.aj holds for the index from
        // Pivots.bp get the new font nqu, and then ahm runs for the cell.
        var xfIndex = Pivots.bp(row, column);
        if (Book.aj.f(xfIndex))
        {
          foreach (CommentItem family in Book.aj.d(xfIndex))
          {
            // Null entries from d are skipped by the conditional access.
            family?.noi.aqr(flags.nqu, true);
          }
          layoutEngine.ahm(row, column);
        }
      }

      // A format-code change reaches DrawingCollection.bbr for this single cell only while
      // DrawingCollection.afe is true.
      if ((flags.nqt & CellControlFlags.FormatCode) == CellControlFlags.FormatCode && DrawingCollection.afe)
      {
        DrawingCollection.bbr(
          new List<CellRange>()
          {
            new CellRange(row, column, 1, 1)
          },
          flags);
      }
    }

    public void SetRangeFormat(IEnumerable<CellRange> ranges, CellStyle flags, bool satEffective = true)
    {
      // Does not create layoutEngine or call Pivots.dc. When nqt holds FormatCode, bbr is called
      // for all ranges whatever the value of DrawingCollection.afe.
      Tables.anm(ranges, flags, satEffective);

      if ((flags.nqt & CellControlFlags.FormatCode) == CellControlFlags.FormatCode)
      {
        DrawingCollection.bbr(ranges, flags);
      }
    }

    public void SetRangeStyle(IEnumerable<CellRange> ranges, BorderInfo cellFormat, bool remove = true)
    {
      // Forwards the ranges, the format, the remove flag and Book.wb to Tables.anp.
      Tables.anp(ranges, cellFormat, remove, Book.wb);
    }

    public void SetCellStyle(int row, int column, BorderInfo cellFormat, bool remove = true)
    {
      if (layoutEngine == null)
      {
        layoutEngine = Book.kr.alv(this);
      }
      // Per-cell form of SetRangeStyle, with the same arguments including Book.wb, applied through
      // layoutEngine.aof.
      layoutEngine.aof(row, column, cellFormat, remove, Book.wb);
    }

    /// <summary>
    /// Gets the freeze row number.
    /// </summary>
    public int FreezeRow
    {
      get
      {
        // SheetView.ad is the pane model; a null model or any mode other than Frozen or
        // FrozenSplit, such as Split, reports 0.
        var activeView = SheetView.ad;
        if (activeView != null)
        {
          if (activeView.e == PaneMode.Frozen || activeView.e == PaneMode.FrozenSplit)
          {
            return SheetView.ao;
          }
        }

        return 0;
      }
    }

    /// <summary>
    /// Gets the freeze column number.
    /// </summary>
    public int FreezeColumn
    {
      get
      {
        // Same rule as FreezeRow, but returns SheetView.an.
        var activeView = SheetView.ad;
        if (activeView != null)
        {
          if (activeView.e == PaneMode.Frozen || activeView.e == PaneMode.FrozenSplit)
          {
            return SheetView.an;
          }
        }

        return 0;
      }
    }

    /// <summary>
    /// Freezes panes in the worksheet.
    /// </summary>
    /// <param name="row">The row that defines the bottom boundary of the pane that will be frozen.</param>
    /// <param name="column">The column that defines the right boundary of the pane that will be frozen.</param>
    public void FreezePanes(int row, int column)
    {
      // The values are compared before clamping, so on an unfrozen sheet (-1, 0) differs from (0,
      // 0), is clamped to (0, 0), and rebuilds the single normal pane.
      var currFreezeRow = FreezeRow;
      var currFreezeColumn = FreezeColumn;

      //invoke freeze only when parameters are different from the current ones
      if (row != currFreezeRow || column != currFreezeColumn)
      {
        // Negative values become 0; if both end up 0 the call unfreezes.
        if (row < 0)
        {
          row = 0;
        }

        if (column < 0)
        {
          column = 0;
        }

        var sv = SheetView;

        if (row != 0 || column != 0)
        {
          // Old pane selections are removed before the entries for the new layout are added.
          sv.ae.Clear();

          var topCell = sv.ak;
          sv.ak = topCell;

          // A new PaneModel replaces the old one, so earlier split settings are dropped.
          sv.ad = new PaneModel();
          var activeView = sv.ad;

          activeView.e = PaneMode.Frozen;

          // Offsets are counted from the cell in sv.ak and floored at 0. Example: with sv.ak at
          // row 5, column 2, FreezePanes(8, 2) gives oab 0 and b 3 and takes the BottomLeft
          // branch; FreezePanes(3, 4) gives b 0 (from -2) and oab 2 and takes TopRight.
          activeView.oab = column - sv.ak.b;
          if (activeView.oab < 0)
          {
            activeView.oab = 0;
          }

          activeView.b = row - sv.ak.a;
          if (activeView.b < 0)
          {
            activeView.b = 0;
          }

          // c keeps the requested absolute position and gives the first row of the bottom panes
          // and the first column of the right panes.
          activeView.c = new CellAddress3 { a = row, b = column };

          // Only rows frozen: two panes, TopLeft anchored at sv.ak and BottomLeft at row c.a in
          // sv.ak's column, each selecting only its anchor cell.
          if (activeView.oab == 0 && activeView.b != 0)
          {
            activeView.d = PaneCorner.BottomLeft;

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopLeft;
              pane.b = new CellAddress3 { a = sv.ak.a, b = sv.ak.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.BottomLeft;
              pane.b = new CellAddress3 { a = activeView.c.a, b = sv.ak.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

          }
          else if (activeView.oab != 0 && activeView.b == 0)
          {
            // Only columns frozen: TopLeft at sv.ak and TopRight at column c.b in sv.ak's row.
            activeView.d = PaneCorner.TopRight;

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopLeft;
              pane.b = new CellAddress3 { a = sv.ak.a, b = sv.ak.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopRight;
              pane.b = new CellAddress3 { a = sv.ak.a, b = activeView.c.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }
          }
          else
          {
            // Reached when both offsets are non-zero, and also when both were floored to 0 though
            // row or column was not 0 (sv.ak at (5, 5) with FreezePanes(2, 3)); four single-cell
            // panes are built.
            activeView.d = PaneCorner.BottomRight;

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopLeft;
              pane.b = new CellAddress3 { a = sv.ak.a, b = sv.ak.b };
              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopRight;
              pane.b = new CellAddress3 { a = sv.ak.a, b = activeView.c.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.BottomLeft;
              pane.b = new CellAddress3 { a = activeView.c.a, b = sv.ak.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.BottomRight;
              pane.b = new CellAddress3 { a = activeView.c.a, b = activeView.c.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }
          }
        }
        else
        {
          //unfreeze
          var selections = this.Selection.d;
          // The selection and active cell are read before the pane list is cleared and become the
          // content of the one pane that replaces it; that pane's oac stays at its default.
          var activeCell = this.Selection.b;

          // With ad null, FreezeRow, FreezeColumn, SplitRow and SplitColumn all report 0.
          sv.ad = null;

          //restore normal pane
          sv.ae.Clear();
          {
            var pane = new SelectionItem();
            pane.d = selections;
            pane.b = activeCell;

            sv.ae.Add(pane);
          }
        }

      } //~ if (row != currFreezeRow ...

    }//~ FreezePanes

    /// <summary>
    /// Unfreezes panes in the worksheet.
    /// </summary>
    public void UnfreezePanes()
    {
      // Acts only while something is frozen. On a split sheet FreezeRow and FreezeColumn are 0, so
      // (0, 0) matches and the split stays.
      FreezePanes(0, 0);
    }

    /// <summary>
    /// Gets the freeze trailing row number.
    /// </summary>
    public int FreezeTrailingRow
    {
      get
      {
        // Read directly from SheetView.q, which is kept apart from the pane model that FreezePanes
        // builds.
        return SheetView.q;
      }
    }

    /// <summary>
    /// Gets the freeze trailing column number.
    /// </summary>
    public int FreezeTrailingColumn
    {
      get
      {
        return SheetView.r;
      }
    }

    /// <summary>
    /// Freezes trailing panes in the worksheet.
    /// </summary>
    /// <param name="row">The row that defines the top boundary of the pane that will be frozen.
    /// The pane that will be frozen includes this row and below.</param>
    /// <param name="column">The column that defines the left boundary of the pane that will be frozen.
    /// The pane that will be frozen includes this column and to the right.</param>
    public void FreezeTrailingPanes(int row, int column)
    {
      // Stored as given, without clamping or rebuilding panes; UnfreezeTrailingPanes writes 0 to
      // both.
      SheetView.r = column;
      SheetView.q = row;
    }

    /// <summary>
    /// Unfreezes trailing panes in the worksheet.
    /// </summary>
    public void UnfreezeTrailingPanes()
    {
      FreezeTrailingPanes(0, 0);
    }

    /// <summary>
    /// Gets or sets the color of the frozen line.
    /// </summary>
    public SD.Color FrozenLineColor
    {
      get
      {
        // Passes straight through to SheetView.u in both directions.
        return SheetView.u;
      }
      set
      {
        SheetView.u = value;
      }
    }

    /// <summary>
    /// Gets the split row number.
    /// </summary>
    public int SplitRow
    {
      get
      {
        var activeView = SheetView.ad;
        if (activeView != null)
        {
          // Only a Split pane gives a value: b divided by defaultRowHeight is turned into a row by
          // GetRowAtOffset in screen units, less 1.
          if (activeView.e == PaneMode.Split)
          {
            return this.GetRowAtOffset(activeView.b / defaultRowHeight, UnitType.Screen) - 1;
          }
        }

        return 0;
      }
    }

    /// <summary>
    /// Gets the split column number.
    /// </summary>
    public int SplitColumn
    {
      get
      {
        var activeView = SheetView.ad;
        if (activeView != null)
        {
          // Column form of SplitRow using oab and GetColumnAtOffset; here the result is not
          // reduced by 1.
          if (activeView.e == PaneMode.Split)
          {
            return this.GetColumnAtOffset(activeView.oab / defaultRowHeight, UnitType.Screen);
          }
        }

        return 0;
      }
    }

    /// <summary>
    /// Splits panes in the worksheet.
    /// </summary>
    /// <param name="row">The desired split position, in rows. For example, a value of 2 splits panes below the through the second row of cells.</param>
    /// <param name="column">The desired split position, in columns. For example, a value of 2 splits panes after the through the second column of cells.</param>
    public void SplitPanes(int row, int column)
    {
      // Uses the same early exit, clamping and three pane shapes as FreezePanes, with three
      // differences: pane sizes are distances rather than cell counts, c is relative to sv.ak, and
      // the TopLeft pane keeps the current selection and active cell.
      var currSplitRow = SplitRow;
      var currSplitColumn = SplitColumn;

      if (row != currSplitRow || column != currSplitColumn)
      {
        if (row < 0)
        {
          row = 0;
        }

        if (column < 0)
        {
          column = 0;
        }

        var sv = SheetView;

        if (row != 0 || column != 0)
        {
          // Read before the pane list is cleared so the TopLeft pane can reuse them.
          var selections = Selection.d;
          var activeCell = Selection.b;


          sv.ae.Clear();

          sv.ad = new PaneModel();
          var activeView = sv.ad;

          activeView.e = PaneMode.Split;

          // The screen-unit result of GetTextWidth is converted, at 96 pixels and 72 points per
          // inch, to twentieths of a point, and 390 is added. Example: 96 gives 96 / 96 * 72 * 20
          // = 1440, stored as 1830. The row size is GetColumnWidth(sv.ak.a, row + 1) times 20, so
          // 30 becomes 600.
          activeView.oab = column == 0 ? 0 : (int)(this.GetTextWidth(UnitType.Screen, sv.ak.b, column, false) / 96d * 72d * 20d) + 390;
          activeView.b = row == 0 ? 0 : (int)(this.GetColumnWidth(sv.ak.a, row + 1) * 20d);

          // Example: sv.ak at (5, 2) and SplitPanes(3, 0) give c = (8, 2); b is non-zero and oab
          // is 0, so the BottomLeft shape is built.
          activeView.c = new CellAddress3 { a = sv.ak.a + row, b = sv.ak.b + column };

          if (activeView.oab == 0 && activeView.b != 0)
          {
            activeView.d = PaneCorner.BottomLeft;

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopLeft;
              pane.b = activeCell;
              pane.d = selections;

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.BottomLeft;
              pane.b = new CellAddress3 { a = activeView.c.a, b = sv.ak.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

          }
          else if (activeView.oab != 0 && activeView.b == 0)
          {
            activeView.d = PaneCorner.TopRight;

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopLeft;
              pane.b = activeCell;
              pane.d = selections;

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopRight;
              pane.b = new CellAddress3 { a = sv.ak.a, b = activeView.c.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }
          }
          else
          {
            // Reached when both sizes are non-zero, and also when both come out 0, for instance
            // with column 0 and a measured row size of 0.
            activeView.d = PaneCorner.BottomRight;

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopLeft;
              pane.b = activeCell;
              pane.d = selections;

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.TopRight;
              pane.b = new CellAddress3 { a = sv.ak.a, b = activeView.c.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.BottomLeft;
              pane.b = new CellAddress3 { a = activeView.c.a, b = sv.ak.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

            {
              var pane = new SelectionItem();
              pane.oac = PaneCorner.BottomRight;
              pane.b = new CellAddress3 { a = activeView.c.a, b = activeView.c.b };

              pane.d = new List<CellRange> { new CellRange(pane.b.a, pane.b.b, 1, 1) };

              sv.ae.Add(pane);
            }

          }

        }
        else
        {
          //unsplit
          var selections = this.Selection.d;
          // Same restore as in FreezePanes: the current selection becomes the only pane and ad is
          // cleared.
          var activeCell = this.Selection.b;

          sv.ad = null;

          //restore normal pane
          sv.ae.Clear();
          {
            var pane = new SelectionItem();
            pane.d = selections;
            pane.b = activeCell;

            sv.ae.Add(pane);
          }
        }
      }
    }

    /// <summary>
    /// Unsplits panes in the worksheet. 
    /// </summary>
    public void UnsplitPanes()
    {
      // Acts only while SplitRow or SplitColumn is non-zero, so a frozen sheet's freeze is not
      // removed here.
      SplitPanes(0, 0);
    }

    /// <summary>
    /// True only if every range is flagged. Column mode asks ColumnSpans.at with the range's g and
    /// i, row mode asks RowSpans.at with h and j, and a null answer counts as not flagged. The loop
    /// stops at the first miss; an empty sequence gives true.
    /// </summary>
    public bool AreAllFlagged(IEnumerable<CellRange> ranges, bool column)
    {
      bool result = true;

      foreach (var item in ranges)
      {
        if (column)
        {
          if (ColumnSpans.at(item.g, item.i).GetValueOrDefault() == false)
          {
            result = false;
            break;
          }

          continue;
        }

        if (RowSpans.at(item.h, item.j).GetValueOrDefault() == false)
        {
          result = false;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Sets the flags AreAllFlagged reads, using the same members: g and i on ColumnSpans, h and j
    /// on RowSpans.
    /// </summary>
    public void MarkRanges(IEnumerable<CellRange> ranges, bool column)
    {
      foreach (var item in ranges)
      {
        if (column)
        {
          ColumnSpans.id(item.g, item.i);
        }
        else
        {
          RowSpans.id(item.h, item.j);
        }
      }
    }

    /// <summary>
    /// Only the Content flag triggers a callback, Hyperlinks.afx; ApplyUpdates calls this before
    /// any store is cleared.
    /// </summary>
    private void ApplyUpdateCallbacks(IEnumerable<CellRange> ranges, CellUpdateFlags what)
    {
      if ((what & CellUpdateFlags.Content) == CellUpdateFlags.Content)
      {
        Hyperlinks.afx(ranges);
      }
    }

    public void Reset()
    {
      // Delegates to Tables.ta.
      Tables.ta();
    }

    #region INVALIDATION

    public void ApplyUpdates(IEnumerable<CellRange> ranges, CellUpdateFlags what = CellUpdateFlags.All, bool relayout = true)
    {
      // The scope from Book.dn.hu is disposed when the method leaves, including on an exception.
      // Content clears each range and its drawing, hyperlink and cell stores; Style, Span and
      // Format notify their own stores; Format or Content can turn AutoFilterMode off.
      using (Book.dn.hu(true, true))
      {

        ApplyUpdateCallbacks(ranges, what);
        // Built into a list once when the caller did not pass an IList, so the loops below share
        // one enumeration; some calls still get the original ranges.
        var layoutPanes = (ranges as IList<CellRange>) ?? ranges.ToList();
        if ((what & CellUpdateFlags.Content) == CellUpdateFlags.Content)
        {
          foreach (var item in layoutPanes)
          {
            // relayout is passed on, so with false the values are cleared but RefreshRange is
            // skipped.
            ClearRange(item.g, item.h, item.i, item.j, relayout);
          }

          Drawings.ayu(layoutPanes, relayout, false);
          Hyperlinks.ip(ranges);
          CellStore.ip(ranges);
        }

        if ((what & CellUpdateFlags.Style) == CellUpdateFlags.Style)
        {
          Tables.ip(layoutPanes);
          CellFormats.asa(layoutPanes);
          Filters.asa(layoutPanes);
          Charts2.asa(layoutPanes);

          if (this.drawingHost != null)
          {
            this.drawingHost.ir(ranges);
          }

          Hyperlinks.agj(layoutPanes);
        }

        if ((what & CellUpdateFlags.Span) == CellUpdateFlags.Span)
        {
          Pivots.cg(layoutPanes);
        }

        if ((what & CellUpdateFlags.Format) == CellUpdateFlags.Format || (what & CellUpdateFlags.Content) == CellUpdateFlags.Content)
        {
          if (this.AutoFilterMode)
          {
            CellRange filterRange;
            filterRange = this.Pictures.AutoFilter.d;
            // Only the auto-filter's first row is tested: a one-row range at p and o, as wide as
            // the filter's j. Any updated range for which c reports a hit turns AutoFilterMode
            // off, and the loop does not stop early.
            int row = filterRange.p, column = filterRange.o;
            filterRange = new CellRange(row, column, 1, this.Pictures.AutoFilter.d.j);
            foreach (var cell in layoutPanes)
            {
              if (cell.c(filterRange))
              {
                this.AutoFilterMode = false;
              }
            }
          }

          IndexCellAccess.asa(layoutPanes);
        }

        // Exact equality, so a value that lacks any bit of All skips this block even when it
        // includes Content.
        if (what == CellUpdateFlags.All)
        {
          if (cellStorage != null)
          {
            cellStorage.xv(ranges);
          }

          if (filterSource != null)
          {
            filterSource.aiu(ranges);
          }

          CellValues.asa(layoutPanes);
          CellFormulas.asa(layoutPanes);
          CellFormats.asa(layoutPanes);
          Charts3.asa(layoutPanes);
          Charts2.asa(layoutPanes);
          Filters.asa(layoutPanes);
          CellFlags.aox(layoutPanes);
        }
      }
    }

    public void NotifyRanges(IEnumerable<CellRange> ranges)
    {
      // Forwards to drawingHost only if one exists; ApplyUpdates makes the same call for Style
      // changes.
      if (drawingHost != null)
      {
        drawingHost.ir(ranges);
      }
    }

    public void SetPrintRanges(IEnumerable<CellRange> ranges)
    {
      // Passes the ranges to Tables.ip, as ApplyUpdates does for Style changes.
      Tables.ip(ranges);
    }

    #endregion

    public void ClearRange(int row, int column, int rowCount, int columnCount, bool relayout = true)
    {
      // Pivots.ed runs first, then ApplyCellValue with null over the same rectangle, then
      // RefreshRange unless relayout is false.
      Pivots.ed(row, column, rowCount, columnCount);
      ApplyCellValue(new CellRange(row, column, rowCount, columnCount), null);
      if (relayout)
      {
        RefreshRange(row, column, rowCount, columnCount);
      }
    }

    public void AddPicture(System.IO.Stream stream, string imageType, double left, double top, double width, double height)
    {
      // Only the lowercase names png, jpg, jpeg and emf are matched, so "PNG" throws
      // NotSupportedException, and jpg and jpeg map to separate values. A null imageType reaches
      // default and throws NullReferenceException from ToLowerInvariant.
      Drawing.ImageType type = Drawing.ImageType.PNG;
      switch (imageType)
      {
        case "png":
          type = Drawing.ImageType.PNG;
          break;
        case "jpg":
          type = Drawing.ImageType.JPG;
          break;
        case "jpeg":
          type = Drawing.ImageType.JPEG;
          break;
        case "emf":
          type = Drawing.ImageType.EMF;
          break;
        default:
          throw new NotSupportedException(ResourceStrings.ExceptionJsonInvalidImageFormat2 + imageType.ToLowerInvariant());
      }
      Shapes.bg(stream, type, left, top, width, height, false);
    }

    public void ResetSpans()
    {
      // Delegates to Pivots.eg.
      Pivots.eg();
    }

    public void Dirty(IEnumerable<CellRange> dirtyRanges)
    {
      // The dirty ranges go only to Pivots.eh.
      Pivots.eh(dirtyRanges);
    }

    public void InvalidateCaches()
    {
      // layoutEngine is reset only if it already exists, so this call never creates one.
      Pivots.fd();
      RowSpans.bw();
      ColumnSpans.bw();
      if (layoutEngine != null)
      {
        layoutEngine.bw();
      }
    }

    public CalcEngine2 ActiveCellStore
    {
      get
      {
        // Created on first read from Book.kn.c(Host) and pointed back at this sheet through ad.
        // Every read calls dc before returning, and setting null makes the next read create a new
        // one.
        if (formatWriter == null)
        {
          formatWriter = Book.kn.c(Host);
          formatWriter.ad = this;
        }
        formatWriter.dc();
        return formatWriter;
      }
      set
      {
        formatWriter = value;
        if (formatWriter != null)
        {
          formatWriter.ad = this;
        }
      }
    }

    public DrawingLayer ActiveRowAttributes
    {
      get
      {
        // Created on first read for this sheet; assigning null makes the next read create a new
        // one.
        if (drawingLayer == null)
        {
          drawingLayer = new DrawingLayer(this);
        }
        return drawingLayer;
      }
      set
      {
        drawingLayer = value;
      }
    }

    public PivotCell FindCellResult(int row, int column)
    {
      // Finds the Cache2.bv entries that have a range in bu for which f reports the one cell.
      // Returns null if none match, or if dg's result has e equal to 0, the same test the region
      // scans use.
      var cell = new CellRange(row, column, 1, 1);
      IList<int> indices = new List<int>();
      int count = Cache2.bv.Count;
      for (int i = 0; i < count; i++)
      {
        foreach (CellRange range in Cache2.bv[i].bu)
        {
          if (cell.f(range))
          {
            indices.Add(i);
            // One match per entry is enough; the break keeps its index from being added twice.
            break;
          }
        }
      }

      if (indices.Count == 0)
        return null;

      var result = Cache2.dg(indices, row, column, GetCellValue(row, column, false, true));
      if (result.e == 0)
        return null;

      return result;
    }

    CalcEngine2 IWorksheetContext.GetSheetByAlias(HitTestArea itemType)
    {
      // Cell uses Next.kn; RowHeader and ColumnHeader use PreviousSheet?.kn and NextSheet?.kn,
      // which are null when that sheet is absent. Every other area returns null.
      switch (itemType)
      {
        case HitTestArea.Cell:
          return Next.kn;

        case HitTestArea.RowHeader:
          return PreviousSheet?.kn;

        case HitTestArea.ColumnHeader:
          return NextSheet?.kn;
      }

      return null;
    }

    void IWorksheetContext.SelectCell(CellRange3 port)
    {
      // Selection2 is set first, then Layout.kk and Layout.jt(port, true) run, then each CellRange
      // from Selection2.ac() is refreshed.
      Selection2 = port;
      var sheetPane = Layout;

      sheetPane.kk(port);
      sheetPane.jt(port, true);

      foreach (CellRange area in Selection2.ac())
      {
        RefreshRange(area.g, area.h, area.i, area.j);
      }
    }

    string IWorksheetContext.GetCellAddress(int row, int column)
    {
      // Delegates to Drawings.iw.
      return Drawings.iw(row, column);
    }

    CellRange IWorksheetContext.GetRangeByName(string tableRangeAddress)
    {
      // Checks the tables of every worksheet in Book.al in order and returns d of the first whose
      // u equals the string (ordinal, case-sensitive). No match returns CellRange.jar, the value
      // GetUsedRange starts from.
      foreach (Worksheet item in Book.al)
      {
        foreach (TableItem table in item.Drawings.Tables)
        {
          if (table.u == tableRangeAddress)
          {
            return table.d;
          }
        }
      }

      return CellRange.jar;
    }

    IList<CellRange> IWorksheetContext.GetRangeItems()
    {
      var ret = new List<CellRange>();

      // Only this sheet's tables are read, collecting b from each.
      foreach (TableItem table in Drawings.Tables)
      {
        ret.Add(table.b);
      }

      return ret;
    }

    IList<CellRange> IWorksheetContext.GetRangeList()
    {
      var ret = new List<CellRange>();

      // Like GetRangeItems, but collects e.
      foreach (TableItem table in Drawings.Tables)
      {
        ret.Add(table.e);
      }

      return ret;
    }

    void IWorksheetContext.SetCellFormula(int row, int column, string formula)
    {
      // Forwards to Tables.yp.
      Tables.yp(row, column, formula);
    }

    string IWorksheetContext.GetCellText(int row, int column)
    {
      // Reads the id's string from Tables; GetCellFormula does the same lookup through
      // EnsureSheetBook().
      return GetDisplayString(Tables, row, column);
    }

    CellRange3 IWorksheetContext.GetDocument()
    {
      // Null when flagCells is null; otherwise av() of flagCells.e.c.
      return flagCells?.e.c.av();
    }

    string IWorksheetContext.GetCellFormula(int row, int column)
    {
      return GetDisplayString(EnsureSheetBook(), row, column);
    }

    private static string GetDisplayString(CalcEngine store, int row, int column)
    {
      // A CellStyleTable is asked through am, any other engine through jd on a one-cell range. An
      // id of 0 or below returns generalFormat without reading ug.uk; id 3 returns ug.uk[3].g.
      int formatId;
      if (store is CellStyleTable)
      {
        formatId = ((CellStyleTable)store).am(row, column);
      }
      else
      {
        var cell = new CellRange(row, column, 1, 1);
        formatId = store.jd(cell);
      }

      if (formatId <= 0)
      {
        return generalFormat;
      }

      return store.ug.uk[formatId].g;
    }

    IntervalSet<string> IWorksheetContext.GetRangeStrings(CellRange range)
    {
      return GetFormatCodesInRange(EnsureSheetBook(), range);
    }

    private static IntervalSet<string> GetFormatCodesInRange(CalcEngine store, CellRange range)
    {
      // Only a CellStyleTable can answer; any other engine gives null.
      if (store is CellStyleTable)
      {
        return ((CellStyleTable)store).an(range);
      }

      return null;
    }

    CellReference IWorksheetContext.CreateShape(string formatName, double number)
    {
      // Parses formatName with the workbook culture. layoutEngine is used without being created on
      // demand, so it must already exist.
      var format = layoutEngine.ud.alj(formatName, this.Book.Culture).akq();
      // Example: 0.25 accepted by alc gives TimeSpan; 1.25 accepted by alc goes on to the ald
      // test, and a value neither test accepts gives Double.
      if (format.alc(number) && number < 1)
      {
        return CellReference.TimeSpan;
      }

      if (format.ald(number))
      {
        return CellReference.DateTime;
      }

      return CellReference.Double;
    }

    IntervalSet<int> IWorksheetContext.GetRowNumbers()
    {
      // Returns Tables.ue as is.
      return Tables.ue;
    }

    FilterRangeCollection IWorksheetContext.GetSelectionRange()
    {
      // Returns ColumnSpans.ao as is.
      return this.ColumnSpans.ao;
    }

    CellAddress3 IWorksheetContext.ActiveCell
    {
      get
      {
        // The same active cell that FreezePanes and SplitPanes carry over when they restore the
        // normal pane.
        return this.Selection.b;
      }
    }

    void IWorksheetContext.SetCellText(string tableRangeAddress, int col, string columnName)
    {
      // Takes the first table in any worksheet whose u matches. The column index is col minus
      // table.b.o, so a table starting at column 3 with col 5 picks index 2. The formula is
      // compiled with Throw, so an invalid one raises an exception. With no match, nothing
      // changes.
      foreach (Worksheet item in Book.al)
      {
        foreach (TableItem table in item.Drawings.Tables)
        {
          if (table.u == tableRangeAddress)
          {
            var column = table.o[col - table.b.o];
            column.CalculatedFormula = columnName;
            column.CompileFormulas(InvalidFormulaHandling.Throw);
            return;
          }
        }
      }
    }

    /// <summary>
    /// Gets a boolean value indicating whether any filters have been applied on this worksheet.
    /// </summary>
    public bool HasSelection()
    {
      // True when the sheet-level filter in Pictures or any table's filter k is in FilterMode;
      // false otherwise, including on a sheet with no tables.
      if (this.Pictures.FilterMode)
      {
        return true;
      }

      foreach (TableItem table in Drawings.Tables)
      {
        if (table.k.FilterMode)
        {
          return true;
        }
      }

      return false;
    }

    #region GetUsedRange

    /// <summary>
    /// Evaluates the smallest range that encloses all used ranges of the specified type.
    /// </summary>
    /// <param name="usedRangeType">An UsedRangeType enumeration to specify what type of UsedRange to evaluate.</param>
    public Drawing.IUsedRangeView GetUsedRangeView(UsedRangeType usedRangeType)
    {
      // Whole-sheet search (null range) in default mode with fromAxis false, wrapped in a
      // cell-scoped DrawingRangeView.
      return new DrawingRangeView(this, GetUsedRange(usedRangeType, null, ExportMode.Default, false), SelectionScope.Cell);
    }

    /// <summary>
    /// Evaluates the smallest range that encloses all used ranges of the specified type.
    /// </summary>
    /// <param name="usedRangeType">An UsedRangeType enumeration to specify what type of UsedRange to evaluate.</param>
    /// <param name="searchRange">Specifies the search range. If null is specified, the search range is whole worksheet.</param>
    /// <param name="binaryType">Specifies the BinaryType.</param>
    /// <param name="fromAxis">Indicates whether to find from Axis.</param>
    /// <returns>The evaluated range which could be InvalidRange if there is no used cell of the type.</returns>
    public CellRange GetUsedRange(UsedRangeType usedRangeType, CellRange? searchRange, ExportMode binaryType = ExportMode.Default, bool fromAxis = false)
    {
      var usedRange = CellRange.jar;
      // Row and RowSpan start at int.MaxValue and can only shrink through Math.Min; Column and
      // ColumnSpan start at int.MinValue and can only grow through Math.Max.
      var rangeInfo = new RangeBounds { Row = int.MaxValue, Column = int.MinValue, RowSpan = int.MaxValue, ColumnSpan = int.MinValue };

      // Axis bounds are skipped in Json mode even when Axis is requested.
      if (binaryType != ExportMode.Json && ((usedRangeType & UsedRangeType.Axis) == UsedRangeType.Axis))
      {
        CollectAxisBounds(rangeInfo, searchRange, fromAxis);
      }

      if ((usedRangeType & UsedRangeType.Data) == UsedRangeType.Data)
      {
        CollectDataBounds(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.Comment) == UsedRangeType.Comment)
      {
        CollectCommentBounds(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.Style) == UsedRangeType.Style)
      {
        // Style uses two collectors, and the first one is told whether Json mode is in use.
        ExtendBoundsByContent(rangeInfo, searchRange, binaryType == ExportMode.Json);
        ExtendBoundsByRowMetrics(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.Merge) == UsedRangeType.Merge)
      {
        ExtendBoundsByFormulas(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.ConditionalFormatting) == UsedRangeType.ConditionalFormatting)
      {
        ExtendBoundsByCells(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.DataValidation) == UsedRangeType.DataValidation)
      {
        ExtendBoundsByFormats(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.Filter) == UsedRangeType.Filter)
      {
        ExtendBoundsByLists(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.Hyperlink) == UsedRangeType.Hyperlink)
      {
        ExtendBoundsByPivots(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.PivotTable) == UsedRangeType.PivotTable)
      {
        ExtendBoundsByTables(rangeInfo, searchRange);
      }

      // Runs for every type value; it gets usedRangeType and binaryType and decides for itself
      // what to add.
      ExtendBoundsByShapes(usedRangeType, rangeInfo, searchRange, binaryType);

      if ((usedRangeType & UsedRangeType.Sort) == UsedRangeType.Sort)
      {
        ExtendBoundsByNotes(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.Sparkline) == UsedRangeType.Sparkline)
      {
        ExtendBoundsByHyperlinks(rangeInfo, searchRange);
      }

      if ((usedRangeType & UsedRangeType.Table) == UsedRangeType.Table)
      {
        ExtendBoundsByValidations(rangeInfo, searchRange);
      }

      // Each field of jar is replaced only if its sentinel changed. g is set before i because i is
      // Column minus g; h likewise comes before j. Example: Row 2 and Column 10 give g = 2 and i =
      // 8.
      if (rangeInfo.Row != int.MaxValue)
      {
        usedRange.g = rangeInfo.Row;
      }

      if (rangeInfo.Column != int.MinValue)
      {
        usedRange.i = rangeInfo.Column - usedRange.g;
      }

      if (rangeInfo.RowSpan != int.MaxValue)
      {
        usedRange.h = rangeInfo.RowSpan;
      }

      if (rangeInfo.ColumnSpan != int.MinValue)
      {
        usedRange.j = rangeInfo.ColumnSpan - usedRange.h;
      }

      return usedRange;
    }

    /// <summary>
    /// Evaluates the smallest range that encloses all used ranges of the specified type.
    /// </summary>
    /// <param name="usedRangeType">An UsedRangeType enumeration to specify what type of UsedRange to evaluate.</param>
    /// <param name="searchRange">Specifies the search range. If null is specified, the search range is whole worksheet.</param>
    public Drawing.IUsedRangeView GetJsonUsedRangeView(UsedRangeType usedRangeType, CellRange? searchRange)
    {
      // Json mode skips axis bounds and tells ExtendBoundsByContent that Json is in use.
      return new DrawingRangeView(this, GetUsedRange(usedRangeType, searchRange, ExportMode.Json, false), SelectionScope.Cell);
    }

    private void CollectAxisBounds(RangeBounds rangeInfo, CellRange? searchRange, bool skipFiltered)
    {
      // Column axis: if the range's i is positive, Row takes the minimum with p (only when p is
      // not negative) and Column the maximum with r.
      CellRange axisRange = searchRange.HasValue ? this.ColumnSpans.GetUsedRange(searchRange.Value) : this.ColumnSpans.UsedRange;

      if (axisRange.i > 0)
      {
        if (axisRange.p >= 0)
        {
          rangeInfo.Row = Math.Min(rangeInfo.Row, axisRange.p);
        }
        rangeInfo.Column = Math.Max(rangeInfo.Column, axisRange.r);
      }

      CellRange columnAxisRange;
      if (skipFiltered)
      {
        // RowSpans is cast through object to LineBuffer, which throws InvalidCastException if it
        // is not one; its d or c overloads receive the flag.
        var rowsImplForSkipped = (LineBuffer)(object)this.RowSpans;
        if (searchRange.HasValue)
        {
          columnAxisRange = rowsImplForSkipped.d(searchRange.Value, skipFiltered);
        }
        else
        {
          columnAxisRange = rowsImplForSkipped.c(skipFiltered);
        }
      }
      else
      {
        columnAxisRange = searchRange.HasValue ? this.RowSpans.GetUsedRange(searchRange.Value) : this.RowSpans.UsedRange;
      }
      // Row axis: if j is positive, RowSpan takes the minimum with o (only when o is not negative)
      // and ColumnSpan the maximum with q.
      if (columnAxisRange.j > 0)
      {
        if (columnAxisRange.o >= 0)
        {
          rangeInfo.RowSpan = Math.Min(rangeInfo.RowSpan, columnAxisRange.o);
        }
        rangeInfo.ColumnSpan = Math.Max(rangeInfo.ColumnSpan, columnAxisRange.q);
      }
    }

    private void CollectDataBounds(RangeBounds rangeInfo, CellRange? searchRange)
    {
      // The used range of Pivots, limited to searchRange when one is given, is folded in by
      // ExtendBounds.
      CellRange dataRange = searchRange.HasValue ? this.Pivots.GetUsedRange(searchRange.Value) : this.Pivots.UsedRange;

      ExtendBounds(dataRange, rangeInfo);
    }

    private void CollectCommentBounds(RangeBounds rangeInfo, CellRange? searchRange)
    {
      // Same as CollectDataBounds, but reads Formulas2.
      CellRange commentRange = searchRange.HasValue ? this.Formulas2.GetUsedRange(searchRange.Value) : this.Formulas2.UsedRange;

      ExtendBounds(commentRange, rangeInfo);
    }

    #endregion
  }
}
