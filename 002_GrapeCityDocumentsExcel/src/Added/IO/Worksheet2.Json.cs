using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet state that only the JSON (SJS) sheet format carries: the header areas' own data, the
    /// report sheet's settings and the view extras. The JSON sheet reader (SheetSerializer.4/.9) sets
    /// them by key and the writer (SheetSerializer.cs) writes them back under the same keys; the other
    /// version's files name them by letters in this order (cn_ rowHeaderColCount ... dp_ hiddenRowColStyle).
    /// </summary>
    internal partial class Worksheet2
    {
        /// <summary>rowHeaderColCount (cn_): the row header's column count; null when the file sets none.</summary>
        public int? RowHeaderColumnCount { get; set; }

        /// <summary>colHeaderRowCount (co_): the column header's row count; null when the file sets none.</summary>
        public int? ColumnHeaderRowCount { get; set; }

        /// <summary>rowHeaderData (cp_): the row header's sheet data, kept as JSON text.</summary>
        public string RowHeaderData { get; set; }

        /// <summary>colHeaderData (cq_): the column header's sheet data, kept as JSON text.</summary>
        public string ColumnHeaderData { get; set; }

        /// <summary>rowHeaderSpan (cr_): the row header's spans, JSON text.</summary>
        public string RowHeaderSpan { get; set; }

        /// <summary>colHeaderSpan (cs_): the column header's spans, JSON text.</summary>
        public string ColumnHeaderSpan { get; set; }

        /// <summary>rowHeaderColInfos (ct_): the row header's columns, JSON text.</summary>
        public string RowHeaderColumnInfos { get; set; }

        /// <summary>colHeaderRowInfos (cu_): the column header's rows, JSON text.</summary>
        public string ColumnHeaderRowInfos { get; set; }

        /// <summary>rowHeaderAutoText (cv_): how the row header numbers its rows.</summary>
        public int? RowHeaderAutoText { get; set; }

        /// <summary>rowHeaderAutoTextIndex (cw_): the header column that shows the automatic text.</summary>
        public int? RowHeaderAutoTextIndex { get; set; }

        /// <summary>colHeaderAutoText (cx_): how the column header names its columns.</summary>
        public int? ColumnHeaderAutoText { get; set; }

        /// <summary>colHeaderAutoTextIndex (cy_): the header row that shows the automatic text.</summary>
        public int? ColumnHeaderAutoTextIndex { get; set; }

        /// <summary>sheetAreaOffset.left (cz_).</summary>
        public double? SheetAreaOffsetLeft { get; set; }

        /// <summary>sheetAreaOffset.top (da_).</summary>
        public double? SheetAreaOffsetTop { get; set; }

        /// <summary>selectionBackColor (db_), as the file writes it.</summary>
        public string SelectionBackColor { get; set; }

        /// <summary>selectionBorderColor (dc_), as the file writes it.</summary>
        public string SelectionBorderColor { get; set; }

        /// <summary>shapeCollectionOption.snapMode (de_).</summary>
        public int? SnapMode { get; set; }

        /// <summary>states (df_): the cells' states, JSON text.</summary>
        public string States { get; set; }

        /// <summary>defaultData (dg_): the sheet's default data, kept as JSON text until the workbook is loaded.</summary>
        public string DefaultData { get; set; }

        /// <summary>type (dh_): the sheet's kind as the file numbers it (0 a plain sheet).</summary>
        public int SheetKind { get; set; }

        /// <summary>reportName (di_): a report sheet's name.</summary>
        public string ReportName { get; set; }

        /// <summary>renderMode (dj_): how a report sheet is shown.</summary>
        public DisplayMode RenderMode { get; set; }

        /// <summary>dirtyStyle (dk_): the style a report sheet marks changed cells with, JSON text.</summary>
        public string DirtyStyle { get; set; }

        /// <summary>parameter (dl_): a report sheet's parameters, JSON text.</summary>
        public string Parameter { get; set; }

        /// <summary>parameterUI (dm_): the layout of a report sheet's parameter panel, JSON text.</summary>
        public string ParameterUI { get; set; }

        /// <summary>printAllPages (dn_).</summary>
        public bool PrintAllPages { get; set; }

        /// <summary>showHiddenRowCol (do_).</summary>
        public bool ShowHiddenRowColumn { get; set; }

        /// <summary>hiddenRowColStyle (dp_): the style hidden rows and columns show with in a report sheet.</summary>
        public HiddenRowColumnStyleEntry HiddenRowColumnStyle { get; } = new HiddenRowColumnStyleEntry();

        /// <summary>floatingObjects (lz): the sheet's floating objects, each kept as JSON text.</summary>
        public List<string> FloatingObjects { get; } = new List<string>();

        /// <summary>The row count the file declares (200 until it says otherwise).</summary>
        public int? InitialRowCount { get; private set; }

        /// <summary>The column count the file declares (20 until it says otherwise).</summary>
        public int? InitialColumnCount { get; private set; }

        public void SetInitialRowCount(int? count)
        {
            this.InitialRowCount = count;
        }

        public void SetInitialColumnCount(int? count)
        {
            this.InitialColumnCount = count;
        }
    }

    /// <summary>
    /// A report sheet's style for its hidden rows and columns: the cell format (a) and the style's own
    /// data (b: the parts a JSON style keeps besides the format).
    /// </summary>
    internal sealed class HiddenRowColumnStyleEntry
    {
        public CellFormat4 Style;

        public CellStyleOptions Data;
    }
}
