using GrapeCity.Documents.Excel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Calculation
{
    // The formula engine as the attendance sheet runs it (COUNTIF of "P"/"A"/"L" over a row,
    // ROUND(100*AH7/(AH7+AI7+AJ7),1), ROUND(AVERAGE(...),1)), on a workbook built in memory.
    public class FormulaEngineTests
    {
        private readonly IWorksheet sheet = new Workbook().Worksheets[0];

        private object Calc(string formula)
        {
            this.sheet.Range["A1"].Formula = formula;
            return this.sheet.Range["A1"].Value;
        }

        [Fact]
        public void OperatorsConcatenateAndCompare()
        {
            // Unary minus binds before ^, ^ before * and /, those before + and -; % is a hundredth.
            Assert.Equal(20d, this.Calc("=-2^2+10-2*-3"));
            Assert.Equal(64d, this.Calc("=2^3^2"));
            Assert.Equal(7d, this.Calc("=2+3*4^2/8-1"));
            Assert.Equal(0.06, (double)this.Calc("=2*3%"), 12);
            // & writes numbers in full and logicals in capitals.
            Assert.Equal("Total: 0.67", this.Calc("=\"Total: \"&ROUND(2/3,2)"));
            Assert.Equal("x0.001TRUE", this.Calc("=\"x\"&0.001&TRUE"));
            // Text compares without case; numbers sort before text; a number is no text.
            Assert.Equal(true, this.Calc("=\"a\"<\"B\""));
            Assert.Equal(true, this.Calc("=\"abc\"=\"ABC\""));
            Assert.Equal(true, this.Calc("=1<\"a\""));
            Assert.Equal(false, this.Calc("=1=\"1\""));
            // Arithmetic reads numeric text, and fails on other text.
            Assert.Equal(2d, this.Calc("=\"1\"+1"));
            Assert.Equal(CalcError.Value, this.Calc("=\"a\"+1"));
        }

        [Fact]
        public void CountIfRoundAndEmptyCells()
        {
            object[,] marks = { { "P", "A", "p", "L", 5d, 10d, "7", 4.99 } };
            this.sheet.Range["C2:J2"].Value = marks;
            // A text criterion matches without case; ">=5" counts numbers only (not the text "7").
            Assert.Equal(2d, this.Calc("=COUNTIF(C2:J2,\"P\")"));
            Assert.Equal(2d, this.Calc("=COUNTIF(C2:J2,\">=5\")"));
            Assert.Equal(6d, this.Calc("=COUNTIF(C2:J2,\"<>P\")"));
            // ROUND rounds halves away from zero, on the decimal value.
            Assert.Equal(1.01, this.Calc("=ROUND(1.005,2)"));
            Assert.Equal(-3d, this.Calc("=ROUND(-2.5,0)"));
            Assert.Equal(1200d, this.Calc("=ROUND(1234.5,-2)"));
            Assert.Equal(33.3, this.Calc("=ROUND(100*G2/(G2+H2),1)"));
            Assert.Equal(6.7, this.Calc("=ROUND(AVERAGE(G2:J2),1)"));
            // An empty cell reads as 0 and as "".
            Assert.Equal(1d, this.Calc("=Z99+1"));
            Assert.Equal(true, this.Calc("=Z99=\"\""));
            Assert.Equal("x", this.Calc("=Z99&\"x\""));
        }

        [Fact]
        public void LookupWildcardsIgnoreCase()
        {
            // A wildcard of MATCH, VLOOKUP and HLOOKUP matches text without regard to case.
            this.sheet.Range["C2:C4"].Value = new object[,] { { "xyz" }, { "abc" }, { "def" } };
            this.sheet.Range["C6:E6"].Value = new object[,] { { "xyz", "abc", "def" } };
            Assert.Equal(2d, this.Calc("=MATCH(\"AB*\",C2:C4,0)"));
            Assert.Equal("abc", this.Calc("=VLOOKUP(\"A?C\",C2:C4,1,FALSE)"));
            Assert.Equal("abc", this.Calc("=HLOOKUP(\"*B*\",C6:E6,1,FALSE)"));
        }

        [Fact]
        public void ErrorsPropagate()
        {
            this.sheet.Range["B1"].Formula = "=1/0";
            Assert.Equal(CalcError.Div0, this.sheet.Range["B1"].Value);
            Assert.Equal(CalcError.Div0, this.Calc("=B1+1"));
            Assert.Equal(CalcError.Div0, this.Calc("=ROUND(B1,1)"));
            Assert.Equal(CalcError.Div0, this.Calc("=SUM(C1:D1,B1)"));
            Assert.Equal(CalcError.Div0, this.Calc("=B1&\"x\""));
            Assert.Equal(CalcError.Div0, this.Calc("=B1=1"));
        }

        [Fact]
        public void DateAndTextSplitGiveErrorsInsteadOfThrowing()
        {
            // DATE outside the years 1900-9999 after rolling months and days over is #NUM!.
            Assert.Equal(CalcError.Num, this.Calc("=DATE(9999,13,1)"));
            Assert.Equal(CalcError.Num, this.Calc("=DATE(2020,1,-10000000)"));
            // TEXTSPLIT ignoring empties: only delimiters is #VALUE!, and a dropped empty line
            // does not shift the rows after it.
            Assert.Equal(CalcError.Value, this.Calc("=TEXTSPLIT(\",,\",\",\",,TRUE,0,\"-\")"));
            Assert.Equal("c", this.Calc("=INDEX(TEXTSPLIT(\"a,b;;c,d\",\",\",\";\",TRUE,0,\"-\"),2,1)"));
        }

        [Fact]
        public void TrailingArgumentsLeftOutTakeTheirDefaults()
        {
            // TAKE without its column count keeps every column; LEFT without its count takes one
            // character.
            this.sheet.Range["C1:D4"].Value = new object[,] { { 1d, 2d }, { 3d, 4d }, { 5d, 6d }, { 7d, 8d } };
            Assert.Equal(2d, this.Calc("=COLUMNS(TAKE(C1:D4,2))"));
            Assert.Equal(4d, this.Calc("=INDEX(TAKE(C1:D4,2),2,2)"));
            Assert.Equal("a", this.Calc("=LEFT(\"abc\")"));
        }

        [Fact]
        public void TextSplitMatchModeOneIgnoresCaseAndKeepsIt()
        {
            // Delimiters of either case split the text, and the pieces keep the text's case.
            Assert.Equal("One", this.Calc("=INDEX(TEXTSPLIT(\"OneXTwo\",\"x\",,,1,\"-\"),1,1)"));
            Assert.Equal("b", this.Calc("=INDEX(TEXTSPLIT(\"aXbxC\",\"X\",,,1,\"-\"),1,2)"));
        }

        [Fact]
        public void FDistCumulativeIsTheLowerTail()
        {
            // F.DIST(x, d1, d2, TRUE) is P(F <= x); F.DIST.RT is the rest.
            Assert.Equal(0.9276767777118597, (double)this.Calc("=F.DIST(3,4,10,TRUE)"), 10);
            Assert.Equal(0.0723232222881403, (double)this.Calc("=F.DIST.RT(3,4,10)"), 10);
        }

        [Fact]
        public void NpvSkipsTextAndLogicalsInCellsButCountsThemTyped()
        {
            // A cell of text or a logical given on its own is passed over, as in a range, and
            // takes no period; typed, TRUE counts as 1 and "121" as a number.
            this.sheet.Range["C1:C4"].Value = new object[,] { { 110d }, { "n/a" }, { true }, { 121d } };
            Assert.Equal(200d, (double)this.Calc("=NPV(0.1,C1,C2,C3,C4)"), 10);
            Assert.Equal(200d, (double)this.Calc("=NPV(0.1,C1:C4)"), 10);
            Assert.Equal(100d + 1 / 1.21 + 121 / 1.331, (double)this.Calc("=NPV(0.1,110,TRUE,\"121\")"), 10);
        }

        [Fact]
        public void PermutProbAndPercentOfReadTheirArguments()
        {
            // PERMUT truncates its arguments; PROB takes ten 0.1s as summing to 1; text that is
            // no number is #VALUE! in PERCENTOF.
            Assert.Equal(20d, this.Calc("=PERMUT(5.5,2)"));
            Assert.Equal(1d, (double)this.Calc("=PROB({1,2,3,4,5,6,7,8,9,10},{0.1,0.1,0.1,0.1,0.1,0.1,0.1,0.1,0.1,0.1},1,10)"), 12);
            Assert.Equal(CalcError.Value, this.Calc("=PERCENTOF(\"abc\",10)"));
        }

        [Fact]
        public void DependentsRecalculateWhenAPrecedentChanges()
        {
            this.sheet.Range["G1"].Value = 5;
            this.sheet.Range["H1"].Value = 10;
            this.sheet.Range["A1"].Formula = "=G1+H1";
            this.sheet.Range["A2"].Formula = "=A1*2";
            this.sheet.Range["A3"].Formula = "=COUNTIF(G1:H1,\">=5\")";
            Assert.Equal((15d, 30d, 2d), ((double)this.sheet.Range["A1"].Value, (double)this.sheet.Range["A2"].Value, (double)this.sheet.Range["A3"].Value));

            // A value changed, then one cleared: the formulas that read them, and those that read those.
            this.sheet.Range["G1"].Value = 20;
            Assert.Equal((30d, 60d), ((double)this.sheet.Range["A1"].Value, (double)this.sheet.Range["A2"].Value));
            this.sheet.Range["H1"].Value = null;
            Assert.Equal((20d, 40d, 1d), ((double)this.sheet.Range["A1"].Value, (double)this.sheet.Range["A2"].Value, (double)this.sheet.Range["A3"].Value));

            // A precedent that becomes a formula.
            this.sheet.Range["H1"].Formula = "=2*3";
            Assert.Equal((26d, 52d, 2d), ((double)this.sheet.Range["A1"].Value, (double)this.sheet.Range["A2"].Value, (double)this.sheet.Range["A3"].Value));

            // Precedents that are formulas to the right or below are calculated before the cells
            // that read them (a chain and a formula filled upwards).
            this.sheet.Range["B5"].Formula = "=C5+1";
            this.sheet.Range["C5"].Formula = "=G1";
            this.sheet.Range["D6"].Value = 1;
            this.sheet.Range["D1:D5"].Formula = "=D2+1";
            this.sheet.Range["G1"].Value = 7;
            this.sheet.Range["D6"].Value = 10;
            Assert.Equal((8d, 15d, 13d), ((double)this.sheet.Range["B5"].Value, (double)this.sheet.Range["D1"].Value, (double)this.sheet.Range["A1"].Value));

            // A full recalculation walks the value cells of the sheet too, and keeps the results.
            ((Workbook)this.sheet.Workbook).Calculate();
            Assert.Equal((26d, 8d, 15d), ((double)this.sheet.Range["A2"].Value, (double)this.sheet.Range["B5"].Value, (double)this.sheet.Range["D1"].Value));
        }

        // An array result: a window over a grid reads and enumerates the outer grid's cells
        // inside the window, its clone is a copy, and a grid built from an array knows its used
        // bounds.
        [Fact]
        public void GridWindowsReadTheOuterGridAndArraysKeepTheirBounds()
        {
            var outer = new CellGrid3(3, 3);
            outer[1, 1] = new CalcValue { Number = 5 };
            outer[1, 2] = new CalcValue { Number = 6 };
            outer[2, 0] = new CalcValue { Number = 9 };
            var window = new SubGrid(outer, 1, 2, 1, 2);
            Assert.Equal(new[] { 5d, 6d, 0d, 0d }, System.Linq.Enumerable.Select(window.AllCells, v => v.Number));
            Assert.Equal(new[] { 5d, 6d }, System.Linq.Enumerable.Select(window.RowRange(0, 1), v => v.Number));
            CellGrid3 clone = window.Clone();
            clone[0, 0] = new CalcValue { Number = 7 };
            Assert.Equal(5d, outer[1, 1].Number);

            CellGrid3 grid = CellGrid3.FromArray(new CalcValue[,] { { default(CalcValue), new CalcValue { Number = 1 } } });
            Assert.Equal((0, 0, 1, 1), (grid.MinRow, grid.MaxRow, grid.MinColumn, grid.MaxColumn));
        }

        [Fact]
        public void XMatchNextLargerOrSmallerTextOverFormulaResults()
        {
            // The same texts as constants (C) and as formula results (D): match mode 1 takes the
            // smallest text above "bc", -1 the largest below it, whichever way the cells hold them.
            this.sheet.Range["C2:C4"].Value = new object[,] { { "aa" }, { "bb" }, { "cc" } };
            this.sheet.Range["D2"].Formula = "=\"aa\"";
            this.sheet.Range["D3"].Formula = "=\"bb\"";
            this.sheet.Range["D4"].Formula = "=\"cc\"";
            Assert.Equal(3d, this.Calc("=XMATCH(\"bc\",C2:C4,1)"));
            Assert.Equal(3d, this.Calc("=XMATCH(\"bc\",D2:D4,1)"));
            Assert.Equal(2d, this.Calc("=XMATCH(\"bc\",C2:C4,-1)"));
            Assert.Equal(2d, this.Calc("=XMATCH(\"bc\",D2:D4,-1)"));
        }

        [Fact]
        public void ArrayConstantTextKeepsItsDoubledQuote()
        {
            // A doubled quote inside a text item of an array constant is one quote in the value,
            // and the formula text reads back as it was written.
            Assert.Equal("a\"b", this.Calc("=INDEX({\"a\"\"b\",\"c\"},1,1)"));
            Assert.Equal("=INDEX({\"a\"\"b\",\"c\"},1,1)", this.sheet.Range["A1"].Formula);
        }

        [Fact]
        public void MathTextAndXmlFunctions()
        {
            // ASINH of a large negative number keeps its digits; ln(x + √(x² + 1)) cancels to ln 0.
            Assert.Equal(-19.11382792451231, (double)this.Calc("=ASINH(-100000000)"), 10);
            // COMBIN truncates both arguments: COMBIN(5.9, 2.1) is COMBIN(5, 2).
            Assert.Equal(10d, this.Calc("=COMBIN(5.9,2.1)"));
            // HARMEAN of a zero, in a reference or as a value, is #NUM!.
            this.sheet.Range["C1:C3"].Value = new object[,] { { 1d }, { 0d }, { 4d } };
            Assert.Equal(CalcError.Num, this.Calc("=HARMEAN(C1:C3)"));
            Assert.Equal(CalcError.Num, this.Calc("=HARMEAN(1,0,4)"));
            // UNIQUE compares text without case.
            Assert.Equal(2d, this.Calc("=ROWS(UNIQUE({\"a\";\"A\";\"b\"},FALSE,FALSE))"));
            // FILTERXML reads the document's prefixes.
            Assert.Equal(7d, this.Calc("=FILTERXML(\"<a xmlns:p=\"\"urn:x\"\"><p:b>7</p:b></a>\",\"//p:b\")"));
        }

        [Fact]
        public void LinestAndGrowth()
        {
            // y 1, 3, 5, 8 over x1 1, 2, 3, 5 and x2 2, 1, 7, 3: by rows the same fit as by columns.
            this.sheet.Range["C1:F3"].Value = new object[,] { { 1d, 3d, 5d, 8d }, { 1d, 2d, 3d, 5d }, { 2d, 1d, 7d, 3d } };
            this.sheet.Range["C5:E8"].Value = new object[,] { { 1d, 1d, 2d }, { 3d, 2d, 1d }, { 5d, 3d, 7d }, { 8d, 5d, 3d } };
            Assert.Equal((double)this.Calc("=INDEX(LINEST(C5:C8,D5:E8,TRUE,FALSE),1,1)"), (double)this.Calc("=INDEX(LINEST(C1:F1,C2:F3,TRUE,FALSE),1,1)"), 12);
            // Without a constant, r² is 1 - SSresid / Σy²: 1 - (17/39) / 99.
            Assert.Equal(3844d / 3861d, (double)this.Calc("=INDEX(LINEST(C5:C8,D5:D8,FALSE,TRUE),3,1)"), 12);
            // GROWTH of a zero y is #NUM!, in a column and in a row.
            this.sheet.Range["C6"].Value = 0;
            this.sheet.Range["D1"].Value = 0;
            Assert.Equal(CalcError.Num, this.Calc("=SUM(GROWTH(C5:C8,D5:D8,D5:D8,TRUE))"));
            Assert.Equal(CalcError.Num, this.Calc("=SUM(GROWTH(C1:F1,C2:F3,C2:F3,TRUE))"));
        }
    }
}
