using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet's JSON-only settings the workbook JSON keeps for the round trip: the row and column
    /// header sheets as read (their data, spans, infos and counts, raw JSON), the header auto text,
    /// the sheet area offset, the selection colours, the shape snap mode, the cell states, the
    /// report template's settings (type, name, render mode, dirty style, parameters, printing of all
    /// pages, hidden rows' and columns' style) and the floating objects kept as JSON. The readers set
    /// them by name (WorksheetLoader, SheetSerializer.ReadSheetProperties), the writers read them by
    /// their letters (cn_ .. dp_, lz: SheetSerializer, WorksheetPart), which stand here over the
    /// same stores; CopyTo copies them with the sheet.
    /// </summary>
    internal partial class Worksheet2
    {
        public string RowHeaderData;
        public string ColumnHeaderData;
        public string RowHeaderSpan;
        public string ColumnHeaderSpan;
        public string RowHeaderColumnInfos;
        public string ColumnHeaderRowInfos;
        public int? RowHeaderColumnCount;
        public int? ColumnHeaderRowCount;
        public int? RowHeaderAutoText;
        public int? RowHeaderAutoTextIndex;
        public int? ColumnHeaderAutoText;
        public int? ColumnHeaderAutoTextIndex;
        public double? SheetAreaOffsetLeft;
        public double? SheetAreaOffsetTop;
        public string SelectionBackColor;
        public string SelectionBorderColor;
        public int? SnapMode;

        /// <summary>The cell states ("states") as read, raw JSON.</summary>
        public string States;

        /// <summary>The sheet's JSON read ahead of its workbook's parts, loaded once they stand (WorkbookJsonSerializer.ApplyDeferredSheetData).</summary>
        public string DeferredJson;

        /// <summary>The sheet's "type" (0 the plain sheet).</summary>
        public int SheetKind;

        public string ReportName;
        public DisplayMode RenderMode;
        public string DirtyStyle;
        public string Parameter;
        public string ParameterUI;
        public bool PrintAllPages;
        public bool ShowHiddenRowColumn;

        /// <summary>The style the report template gives its hidden rows and columns.</summary>
        public readonly HiddenRowColumnStyle HiddenRowColumnStyle = new HiddenRowColumnStyle();

        /// <summary>The floating objects the JSON workbook kept as they were read, raw JSON each.</summary>
        public readonly List<string> FloatingObjects = new List<string>();

        public string RowHeaderColInfos { get => RowHeaderColumnInfos; set => RowHeaderColumnInfos = value; }
        public string ColHeaderRowInfos { get => ColumnHeaderRowInfos; set => ColumnHeaderRowInfos = value; }
        public string ColHeaderData { get => ColumnHeaderData; set => ColumnHeaderData = value; }
        public string ColHeaderSpan { get => ColumnHeaderSpan; set => ColumnHeaderSpan = value; }
        public int? RowHeaderColCount { get => RowHeaderColumnCount; set => RowHeaderColumnCount = value; }
        public int? ColHeaderRowCount { get => ColumnHeaderRowCount; set => ColumnHeaderRowCount = value; }
        public int? ColHeaderAutoText { get => ColumnHeaderAutoText; set => ColumnHeaderAutoText = value; }
        public int? ColHeaderAutoTextIndex { get => ColumnHeaderAutoTextIndex; set => ColumnHeaderAutoTextIndex = value; }
        public int TypeValue { get => SheetKind; set => SheetKind = value; }
        public string ReportParameter { get => Parameter; set => Parameter = value; }
        public string ReportParameterUI { get => ParameterUI; set => ParameterUI = value; }
        public bool ShowHiddenRowCol { get => ShowHiddenRowColumn; set => ShowHiddenRowColumn = value; }

        public int? cn_ { get => RowHeaderColumnCount; set => RowHeaderColumnCount = value; }
        public int? co_ { get => ColumnHeaderRowCount; set => ColumnHeaderRowCount = value; }
        public string cp_ { get => RowHeaderData; set => RowHeaderData = value; }
        public string cq_ { get => ColumnHeaderData; set => ColumnHeaderData = value; }
        public string cr_ { get => RowHeaderSpan; set => RowHeaderSpan = value; }
        public string cs_ { get => ColumnHeaderSpan; set => ColumnHeaderSpan = value; }
        public string ct_ { get => RowHeaderColumnInfos; set => RowHeaderColumnInfos = value; }
        public string cu_ { get => ColumnHeaderRowInfos; set => ColumnHeaderRowInfos = value; }
        public int? cv_ { get => RowHeaderAutoText; set => RowHeaderAutoText = value; }
        public int? cw_ { get => RowHeaderAutoTextIndex; set => RowHeaderAutoTextIndex = value; }
        public int? cx_ { get => ColumnHeaderAutoText; set => ColumnHeaderAutoText = value; }
        public int? cy_ { get => ColumnHeaderAutoTextIndex; set => ColumnHeaderAutoTextIndex = value; }
        public double? cz_ { get => SheetAreaOffsetLeft; set => SheetAreaOffsetLeft = value; }
        public double? da_ { get => SheetAreaOffsetTop; set => SheetAreaOffsetTop = value; }
        public string db_ { get => SelectionBackColor; set => SelectionBackColor = value; }
        public string dc_ { get => SelectionBorderColor; set => SelectionBorderColor = value; }
        public Dictionary<string, object> dd_ => this.ExtendedProperties;
        public int? de_ { get => SnapMode; set => SnapMode = value; }
        public string df_ { get => States; set => States = value; }
        public string dg_ { get => DeferredJson; set => DeferredJson = value; }
        public int dh_ { get => SheetKind; set => SheetKind = value; }
        public string di_ { get => ReportName; set => ReportName = value; }
        public DisplayMode dj_ { get => RenderMode; set => RenderMode = value; }
        public string dk_ { get => DirtyStyle; set => DirtyStyle = value; }
        public string dl_ { get => Parameter; set => Parameter = value; }
        public string dm_ { get => ParameterUI; set => ParameterUI = value; }
        public bool dn_ { get => PrintAllPages; set => PrintAllPages = value; }
        public bool do_ { get => ShowHiddenRowColumn; set => ShowHiddenRowColumn = value; }
        public HiddenRowColumnStyle dp_ => HiddenRowColumnStyle;
        public List<string> lz => FloatingObjects;
    }

    /// <summary>
    /// The style a report template gives its hidden rows and columns: the cell format (Style, a)
    /// and the JSON style data beside it (Data, b), both null until the sheet JSON gives them.
    /// </summary>
    internal sealed class HiddenRowColumnStyle
    {
        public CellFormat4 Style;
        public CellStyleOptions Data;

        public CellFormat4 a { get => Style; set => Style = value; }
        public CellStyleOptions b { get => Data; set => Data = value; }
    }
}
