using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One column run of a cell region (CalcOperand): the columns from ivk up to ivl (not
    /// included), all holding the same rows, e. After CalcOperand.Transpose (rows first) the roles of
    /// rows and columns swap: the run is then a run of rows and e holds columns.
    /// </summary>
    internal class CellRun
    {
        private CellRefSet rows = new CellRefSet();

        /// <summary>The first column.</summary>
        public int ivk { get; set; }

        /// <summary>The column after the last one.</summary>
        public int ivl { get; set; }

        /// <summary>The number of columns; setting it moves ivl.</summary>
        public int d
        {
            get { return this.ivl - this.ivk; }
            set { this.ivl = this.ivk + value; }
        }

        /// <summary>The rows of every column of the run.</summary>
        public CellRefSet e
        {
            get { return this.rows; }
            set { this.rows = value ?? new CellRefSet(); }
        }

        public int Start
        {
            get { return this.ivk; }
        }

        public int End
        {
            get { return this.ivl; }
        }

        public int StartColumn
        {
            get { return this.ivk; }
        }

        public int EndColumn
        {
            get { return this.ivl; }
        }

        public IEnumerable<IndexSpan> Items
        {
            get { return this.rows; }
        }

        public IEnumerable<IndexSpan> RowSpans
        {
            get { return this.rows; }
        }

        public IEnumerable<IndexSpan> Spans
        {
            get { return this.rows; }
        }

        /// <summary>Sets the columns: from start up to end (not included).</summary>
        public void SetColumns(int start, int end)
        {
            this.ivk = start;
            this.ivl = end;
        }

        public CellRun Clone()
        {
            return new CellRun { ivk = this.ivk, ivl = this.ivl, e = this.rows.ae() };
        }

        public override string ToString()
        {
            return "[" + this.ivk + ", " + this.ivl + ") x " + this.rows;
        }
    }
}
