using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Model
{
    public class SheetModelTests
    {
        private static string Spans(CellRefSet set) => string.Join(" ", set.Select(s => s.iux + "-" + s.iuy));

        // Cells inserted with a right shift inside a filter range that starts at column B: the
        // criterion of column C moves with its column to D, the new column C has none.
        [Fact]
        public void FilterCriteriaFollowCellsInsertedInsideTheFilterRange()
        {
            WorksheetImpl sheet = (WorksheetImpl)new Workbook().Worksheets[0];
            sheet.Range["B1:D4"].Value = new object[,] { { "Name", "Class", "Mark" }, { "Ann", "x", 1 }, { "Bob", "y", 2 }, { "Cem", "x", 3 } };
            sheet.Range["B1:D4"].AutoFilter(1, "x");
            AutoFilterSheet filter = (AutoFilterSheet)((Worksheet2)sheet.SheetDataAccess).Hyperlinks;
            filter.InsertCells(0, 2, 4, 1, true);
            Assert.Equal("$B$1:$E$4", sheet.AutoFilter.Range.Address);
            Assert.False(sheet.AutoFilter.Filters[1].On);
            Assert.True(sheet.AutoFilter.Filters[2].On);
        }

        // The merge lookup gives the merge that covers a cell, and none for a cell outside every merge.
        [Fact]
        public void MergeLookupGivesTheCoveringMergeOrNone()
        {
            WorksheetImpl sheet = (WorksheetImpl)new Workbook().Worksheets[0];
            sheet.Range["B2:C3"].Merge();
            Worksheet2 model = (Worksheet2)sheet.SheetDataAccess;
            Assert.Equal(new CellRange5(1, 1, 2, 2), model.FindCell(2, 2));
            Assert.Null(model.FindCell(9, 9));
            Assert.True(model.GetCellRegion(9, 9).IsEmpty);
        }

        // The rows a filter hides, asked for with its header row, lie in its range: the rows above
        // a range that starts at row 3 (index 2) are not filtered.
        [Fact]
        public void FilterRowsWithTheHeaderStartAtTheFilterRange()
        {
            WorksheetImpl sheet = (WorksheetImpl)new Workbook().Worksheets[0];
            sheet.Range["B3:D6"].Value = new object[,] { { "Name", "Class", "Mark" }, { "Ann", "x", 1 }, { "Bob", "y", 2 }, { "Cem", "x", 3 } };
            sheet.Range["B3:D6"].AutoFilter(1, "x");
            Worksheet2 model = (Worksheet2)sheet.SheetDataAccess;
            ((AutoFilterSheet)model.Hyperlinks).AutoFilter.CalculateRanges(model, out var visibleRows, out var hiddenRows, true);
            Assert.Equal("3-4 5-6", string.Join(" ", visibleRows.Select(s => s.iux + "-" + s.iuy)));
            Assert.Equal("2-3 4-5", string.Join(" ", hiddenRows.Select(s => s.iux + "-" + s.iuy)));
        }

        // A text rule that begins or ends with a literal text matches text cells of either case,
        // as Excel's beginsWith and endsWith rules do.
        [Fact]
        public void TextRulesMatchTheBeginningAndTheEndOfText()
        {
            var rule = new TextRule { Kind = TextRuleOperator.BeginsWith, Text = "ap" };
            Assert.Equal((true, false), (rule.Matches(null, 0, 0, "Apple"), rule.Matches(null, 0, 0, "grape")));
            rule.Kind = TextRuleOperator.EndsWith;
            Assert.Equal((true, false), (rule.Matches(null, 0, 0, "grAP"), rule.Matches(null, 0, 0, "apple")));
        }

        // A filter range without a header row (its first row is data): rows inserted above it move
        // it down; rows deleted from above into it leave the rows below the deletion, moved up.
        [Fact]
        public void HeaderlessFilterRangeFollowsRowsInsertedAndDeletedAboveIt()
        {
            AutoFilterSheet filter = (AutoFilterSheet)((Worksheet2)((WorksheetImpl)new Workbook().Worksheets[0]).SheetDataAccess).Hyperlinks;
            filter.AutoFilterMode = true;
            filter.AutoFilter.IsDirty = true;
            filter.AutoFilter.Range = new CellRange5(5, 0, 5, 3);
            filter.ShiftRange(2, 2);
            Assert.Equal((7, 5), (filter.AutoFilter.Range.Row, filter.AutoFilter.Range.RowCount));
            filter.RemoveRows(5, 4, null);
            Assert.Equal((5, 3), (filter.AutoFilter.Range.Row, filter.AutoFilter.Range.RowCount));
        }

        // Hidden rows and the rows of a region follow inserted and deleted rows: spans after the
        // place move, a span across it is cut (insert) or shrinks (delete), touching spans join.
        [Fact]
        public void RowSetsFollowInsertedAndDeletedRows()
        {
            CellRefSet set = new CellRefSet();
            set.p(0, 5);
            set.p(10, 5);
            set.p(5, 1);
            Assert.Equal("0-6 10-15", Spans(set));
            set.InsertIndexes(3, 2);
            Assert.Equal("0-3 5-8 12-17", Spans(set));
            set.DeleteIndexes(0, 4);
            Assert.Equal("1-4 8-13", Spans(set));
            set.ClearRange(9, 2);
            Assert.Equal("1-4 8-9 11-13", Spans(set));
            Assert.Equal(6, set.Count);
            Assert.True(set.GetCoverage(1, 3));
            Assert.False(set.GetCoverage(4, 4));
            Assert.Null(set.GetCoverage(0, 3));
            CellRefSet all = new CellRefSet();
            all.p(0, 20);
            all.aa(set);
            Assert.Equal("0-1 4-8 9-11 13-20", Spans(all));
            Assert.Equal(1, set.FindSpan(9));
            Assert.False(set.b(9));
        }

        // A removal that starts inside a range and runs past its end cuts the range back to the
        // rows (columns) before the removal, never below zero.
        [Fact]
        public void RangeShrinksOnlyByTheRemovedOverlap()
        {
            CellRange5 range = new CellRange5(2, 3, 5, 4);
            range.RemoveRows(4, 10);
            Assert.Equal(2, range.RowCount);
            range.RemoveColumns(5, 10);
            Assert.Equal(2, range.ColumnCount);
        }

        // A range whose title row has a blank cell or a repeated title is still a data source.
        [Fact]
        public void ARangeWithABlankOrRepeatedTitleIsADataSource()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Range["B1"].Value = "Name";
            sheet.Range["C1"].Value = "Name";
            sheet.Range["A2"].Value = 1;
            Assert.Null(Record.Exception(() => workbook.AddDataSource("ds", sheet.Range["A1:C3"])));
        }

        // Superscript replaces subscript when switched on; switched off it leaves a subscript as it is.
        [Fact]
        public void SuperscriptReplacesSubscriptAndClearingItKeepsSubscript()
        {
            IWorksheet sheet = new Workbook().Worksheets[0];
            sheet.Range["B2:B3"].Font.Subscript = true;
            sheet.Range["B2"].Font.Superscript = true;
            sheet.Range["B3"].Font.Superscript = false;
            Assert.True(sheet.Range["B2"].Font.Superscript);
            Assert.False(sheet.Range["B2"].Font.Subscript);
            Assert.True(sheet.Range["B3"].Font.Subscript);
        }

        // The built-in number formats stand by id (index = id - 1) as the style sheet loads them (an id
        // without a code of its own, 23 to 36, shows as General);
        // a culture with another currency writes its own codes for the currency ids.
        [Fact]
        public void BuiltInFormatsStandByIdWithTheCulturesCurrency()
        {
            FormatContext invariant = FormatContext.e;
            Assert.Equal("0.00", invariant.cp[1]);
            Assert.Equal("m/d/yyyy", invariant.StandardFormats[13]);
            Assert.Equal("h:mm AM/PM", invariant.StandardFormats[17]);
            Assert.Equal("@", invariant.cp[48]);
            Assert.Equal("General", invariant.cp[26]);
            Assert.StartsWith("\"$\"#,##0.00_)", invariant.cp[6]);
            Assert.Null(invariant.CustomFormatCodes);

            Assert.Same(invariant, FormatContext.FromCulture(CultureInfo.InvariantCulture));
            FormatContext german = FormatContext.FromName("de-DE");
            Assert.Same(german, FormatContext.FromCulture(new CultureInfo("de-DE")));
            Assert.Contains("\"€\"", german.CustomFormatCodes[7]);
            Assert.Equal(german.cp[6], german.CustomFormatCodes[7]);
            Assert.Equal(",", german.i.DecimalSeparator);
            Assert.False(german.ck);
            FormatContext japanese = FormatContext.FromName("ja-JP");
            Assert.True(japanese.ck && japanese.co);
            Assert.Equal(FormatContext.LanguageCodeId.ja_JP, japanese.cl);
            Assert.Equal(".", invariant.i.DecimalSeparator);
        }

        // A deleted custom style leaves the name table with its run: the same name can be added
        // again, and the style after it keeps its own settings.
        [Fact]
        public void DeletedCustomStyleCanBeAddedAgain()
        {
            var workbook = new Workbook();
            workbook.Styles.Add("Mine");
            workbook.Styles.Add("Other").NumberFormat = "0.00";
            workbook.Styles["Mine"].Delete();
            IStyle again = workbook.Styles.Add("Mine");
            Assert.Equal("Mine", again.Name);
            Assert.Equal("General", workbook.Styles["Mine"].NumberFormat);
            Assert.Equal("0.00", workbook.Styles["Other"].NumberFormat);
        }

            // Row heights by runs: unset rows read the default; inserted rows take the height of the
        // row before them, deleted rows pull the following runs up, equal touching runs join.
        [Fact]
        public void RowHeightRunsFollowInsertedAndDeletedRows()
        {
            AnchorCollection<double> heights = new AnchorCollection<double>(-1d, false);
            heights.SetValue(2, 3, 20d);
            heights.SetValue(10, 2, 30d);
            heights.SetValue(5, 1, 20d);
            Assert.Equal("[2, 6) = 20 [10, 12) = 30", heights.ToString());
            bool isDefault;
            Assert.Equal(-1d, heights.GetValue(7, out isDefault));
            Assert.True(isDefault);
            heights.InsertAfter(3, 2, heights.GetValue(3));
            Assert.Equal("[2, 8) = 20 [12, 14) = 30", heights.ToString());
            heights.InsertAfter(0, 1);
            Assert.Equal("[3, 9) = 20 [13, 15) = 30", heights.ToString());
            heights.DeleteRange(4, 10);
            Assert.Equal("[3, 4) = 20 [4, 5) = 30", heights.ToString());
            heights.ClearRange(0, 4);
            Assert.Equal(0, heights.FindRun(0));
            Assert.Equal(-1, heights.FindRun(5));
            Assert.Equal(30d, heights.GetValue(4));
        }

        // A1 addresses: rows and columns from 0, a missing part reads -1, letters beyond Z.
        [Theory]
        [InlineData("A1", 0, 0)]
        [InlineData("$AB$12", 11, 27)]
        [InlineData("XFD1048576", 1048575, 16383)]
        [InlineData("C", -1, 2)]
        [InlineData("7", 6, -1)]
        public void ReadsA1Addresses(string address, int row, int column)
        {
            Assert.Equal(row, CellReferenceHelper.GetRow(address));
            Assert.Equal(column, CellReferenceHelper.GetColumn(address));
            if (column >= 0)
            {
                Assert.Equal(address.Replace("$", "").TrimEnd("0123456789".ToCharArray()), CellReferenceHelper.e(column));
            }
        }

        // A data table column of a type with no cell form (a Guid) imports as empty cells; the
        // other columns are written.
        [Fact]
        public void DataTableWithGuidColumnImports()
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("Id", typeof(System.Guid));
            table.Columns.Add("Count", typeof(int));
            table.Rows.Add(System.Guid.NewGuid(), 3);
            IWorksheet sheet = new Workbook().Worksheets[0];
            sheet.Range["A1"].ImportData(table, new DataImportOptions());
            Assert.Equal(3d, System.Convert.ToDouble(sheet.Range["B2"].Value));
            Assert.Null(sheet.Range["A2"].Value);
        }

        // A bound data set table with no rows leaves the sheet's table as it is: its one column is
        // not renamed after the source's two, and binding does not throw.
        [Fact]
        public void BindingAnEmptyDataSetTableKeepsTheTable()
        {
            IWorksheet sheet = new Workbook().Worksheets[0];
            ITable table = sheet.Tables.Add(sheet.Range["A1:A3"], true);
            table.BindingPath = "Pupils";
            table.AutoGenerateColumns = true;
            var data = new System.Data.DataSet();
            var pupils = new System.Data.DataTable("Pupils");
            pupils.Columns.Add("Name");
            pupils.Columns.Add("Mark", typeof(int));
            data.Tables.Add(pupils);
            sheet.DataSource = data;
            Assert.Equal("$A$1:$A$3", table.Range.Address);
        }

        // The outline column groups rows by the indent of its cells: setting it reads the cells of
        // the column row by row (a column of formats, one per row).
        [Fact]
        public void OutlineColumnReadsTheIndentOfEachRow()
        {
            WorksheetImpl sheet = (WorksheetImpl)new Workbook().Worksheets[0];
            sheet.Range["A1:A4"].Value = new object[,] { { "Year" }, { "Term" }, { "Week" }, { "Year" } };
            sheet.Range["A2"].IndentLevel = 1;
            sheet.Range["A3"].IndentLevel = 2;
            sheet.Range["B1"].IndentLevel = 3;
            sheet.OutlineColumn.ColumnIndex = 0;
            CellFormat4[,] column = sheet.GetRangeData(0, 0, 4, 1);
            Assert.Equal(new[] { 0, 1, 2, 0 }, Enumerable.Range(0, 4).Select(i => column[i, 0].Alignment?.Indent ?? 0));
            CellFormat4[,] row = sheet.GetRangeData(0, 0, 1, 2);
            Assert.Equal(3, row[0, 1].Alignment.Indent);
        }

        // A sheet that both ends of a sparkline's source name (Sheet1:Sheet1!A1:C1) is renamed at
        // both ends when it is renamed, not at the last one alone.
        [Fact]
        public void SparklineSourceTakesTheNewNameAtBothEnds()
        {
            WorksheetImpl sheet = (WorksheetImpl)new Workbook().Worksheets[0];
            sheet.Range["E1"].SparklineGroups.Add(SparkType.Line, "Sheet1:Sheet1!A1:C1");
            Sparkline2 sparkline = ((Worksheet2)sheet.SheetDataAccess).Filters.SparklineGroups[0].Sparklines[0];
            sparkline.GetCells();
            sparkline.ReplaceSheetName("Sheet1", "Data");
            Assert.Equal("Data", sparkline.GetCells()[0].SheetName);
            Assert.Equal("Data", sparkline.GetCells()[0].LastSheetName);
        }

        // A group plotted by columns over square data (A1:A3, B1:B3, C1:C3) switches to rows as a
        // group plotted by rows switches to columns: each sparkline then reads its row.
        [Fact]
        public void SparklineGroupPlottedByColumnsSwitchesToRows()
        {
            WorksheetImpl sheet = (WorksheetImpl)new Workbook().Worksheets[0];
            ISparklineGroup group = sheet.Range["E1:G1"].SparklineGroups.Add(SparkType.Line, "A1:C3");
            group.SourceData = "A1:A3,B1:B3,C1:C3";
            Assert.Equal(SparklineRowCol.ColumnsSquare, group.PlotBy);
            group.PlotBy = SparklineRowCol.RowsSquare;
            var sparklines = ((Worksheet2)sheet.SheetDataAccess).Filters.SparklineGroups[0].Sparklines;
            Assert.Equal("Sheet1!A1:C1 Sheet1!A2:C2 Sheet1!A3:C3", string.Join(" ", sparklines.Select(s => s.Cell.g(s.Range.Row, s.Range.Column))));
        }

        // The used row indexes and the row runs come from the rows: a row of its own height (row
        // 5) bounds a run with its height; a wide column (B) is no row boundary.
        [Fact]
        public void UsedRowIndexesAndRowRunsComeFromTheRows()
        {
            WorksheetImpl sheet = (WorksheetImpl)new Workbook().Worksheets[0];
            sheet.Range["5:5"].RowHeight = 30;
            sheet.Range["B:B"].ColumnWidth = 20;
            Worksheet2 model = (Worksheet2)sheet.SheetDataAccess;
            Assert.Equal(new[] { 4, 5 }, model.GetUsedIndexes(UsedRangeType.Axis));
            SheetRowEntry entry = Assert.Single(model.GetVisibleRows(new CellRange5(0, 0, 10, 3), false));
            Assert.Equal((5, 5, 30d), (entry.Row, entry.SpanEnd, entry.Height));
        }

        // A reference to another sheet of the source workbook, rebound for a sheet copied into a
        // second workbook, keeps no sheet of the source; within one workbook it keeps its sheet.
        [Fact]
        public void ReferenceReboundIntoAnotherWorkbookLeavesTheSourcesOtherSheet()
        {
            Workbook book = new Workbook();
            book.Worksheets.Add();
            IWorkbookModel2 source = ((Worksheet2)((WorksheetImpl)book.Worksheets[0]).SheetDataAccess).Book.Protection;
            IWorkbookModel2 target = ((Worksheet2)((WorksheetImpl)new Workbook().Worksheets[0]).SheetDataAccess).Book.Protection;
            IWorksheet3 other = source.FindSheet("Sheet2", false);
            SheetReference reference = new SheetReference { Sheet = other, Name = "Sheet2!A1" };
            Assert.Null(reference.RebindSheet(source.FindSheet("Sheet1", false), target.FindSheet("Sheet1", false)).Sheet);
            Assert.Same(other, reference.RebindSheet(source.FindSheet("Sheet1", false), source.FindSheet("Sheet1", false)).Sheet);
        }
    }
}
