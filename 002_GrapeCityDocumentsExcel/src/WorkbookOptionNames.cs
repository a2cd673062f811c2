namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's viewer and behaviour options (the "lossless" block of the JSON package) under
    /// the letters the JSON workbook reader and writer (WorkbookPartReader, WorkbookJsonSerializer)
    /// use; each letter is the named field of WorkbookOptions2 it stands for. The letters follow
    /// the fields' declaration order, and each option's default is the field's initial value
    /// (enableAccessibility false, pivotAreaReference 1, allowUserDragDrop true, scrollPixel 5 ...).
    /// </summary>
    internal static class WorkbookOptionNames
    {
        extension(WorkbookOptions2 options)
        {
            /// <summary>enableAccessibility</summary>
            public bool b { get => options.EnableAccessibility; set => options.EnableAccessibility = value; }

            /// <summary>pivotAreaReference</summary>
            public int c { get => options.Count; set => options.Count = value; }

            /// <summary>formulaFormatHint</summary>
            public bool d { get => options.FormulaFormatHint; set => options.FormulaFormatHint = value; }

            /// <summary>allowDynamicArray</summary>
            public bool e { get => options.AllowDynamicArray; set => options.AllowDynamicArray = value; }

            /// <summary>allowInvalidFormula</summary>
            public bool f { get => options.AllowInvalidFormula; set => options.AllowInvalidFormula = value; }

            /// <summary>allowUserDragDrop</summary>
            public bool g { get => options.AllowUserDragDrop; set => options.AllowUserDragDrop = value; }

            /// <summary>allowUserDragFill</summary>
            public bool h { get => options.AllowUserDragFill; set => options.AllowUserDragFill = value; }

            /// <summary>allowUserZoom</summary>
            public bool i { get => options.AllowUserZoom; set => options.AllowUserZoom = value; }

            /// <summary>allowUserResize</summary>
            public bool j { get => options.AllowUserResize; set => options.AllowUserResize = value; }

            /// <summary>allowUndo</summary>
            public bool k { get => options.AllowUndo; set => options.AllowUndo = value; }

            /// <summary>allowContextMenu</summary>
            public bool l { get => options.AllowContextMenu; set => options.AllowContextMenu = value; }

            /// <summary>allowUserDeselect</summary>
            public bool m { get => options.AllowUserDeselect; set => options.AllowUserDeselect = value; }

            /// <summary>defaultDragFillType</summary>
            public FillMode n { get => options.Fill; set => options.Fill = value; }

            /// <summary>showDragFillSmartTag</summary>
            public bool o { get => options.ShowDragFillSmartTag; set => options.ShowDragFillSmartTag = value; }

            /// <summary>scrollbarShowMax</summary>
            public bool p { get => options.ScrollbarShowMax; set => options.ScrollbarShowMax = value; }

            /// <summary>scrollbarMaxAlign</summary>
            public bool q { get => options.ScrollbarMaxAlign; set => options.ScrollbarMaxAlign = value; }

            /// <summary>cutCopyIndicatorVisible</summary>
            public bool r { get => options.CutCopyIndicatorVisible; set => options.CutCopyIndicatorVisible = value; }

            /// <summary>cutCopyIndicatorBorderColor</summary>
            public string s { get => options.Color; set => options.Color = value; }

            /// <summary>showResizeTip</summary>
            public ResizeAxis t { get => options.Resize; set => options.Resize = value; }

            /// <summary>showDragDropTip</summary>
            public bool u { get => options.ShowDragDropTip; set => options.ShowDragDropTip = value; }

            /// <summary>showDragFillTip</summary>
            public bool v { get => options.ShowDragFillTip; set => options.ShowDragFillTip = value; }

            /// <summary>scrollIgnoreHidden</summary>
            public bool w { get => options.ScrollIgnoreHidden; set => options.ScrollIgnoreHidden = value; }

            /// <summary>showScrollTip</summary>
            public GridlineAxis x { get => options.Gridlines; set => options.Gridlines = value; }

            /// <summary>columnResizeMode</summary>
            public ViewType2 y { get => options.ViewType; set => options.ViewType = value; }

            /// <summary>rowResizeMode</summary>
            public ViewType2 z { get => options.SecondViewType; set => options.SecondViewType = value; }

            /// <summary>useTouchLayout</summary>
            public bool aa { get => options.UseTouchLayout; set => options.UseTouchLayout = value; }

            /// <summary>hideSelection</summary>
            public bool ab { get => options.HideSelection; set => options.HideSelection = value; }

            /// <summary>allowUserEditFormula</summary>
            public bool ac { get => options.AllowUserEditFormula; set => options.AllowUserEditFormula = value; }

            /// <summary>enableFormulaTextbox</summary>
            public bool ad { get => options.EnableFormulaTextbox; set => options.EnableFormulaTextbox = value; }

            /// <summary>resizeZeroIndicator</summary>
            public CalculationMode2 ae { get => options.Calculation; set => options.Calculation = value; }

            /// <summary>autoFitType</summary>
            public CopyScope af { get => options.Scope; set => options.Scope = value; }

            /// <summary>calcOnDemand</summary>
            public bool ag { get => options.CalcOnDemand; set => options.CalcOnDemand = value; }

            /// <summary>dynamicReferences</summary>
            public bool ah { get => options.DynamicReferences; set => options.DynamicReferences = value; }

            /// <summary>allowCopyPasteExcelStyle</summary>
            public bool ai { get => options.AllowCopyPasteExcelStyle; set => options.AllowCopyPasteExcelStyle = value; }

            /// <summary>allowExtendPasteRange</summary>
            public bool aj { get => options.AllowExtendPasteRange; set => options.AllowExtendPasteRange = value; }

            /// <summary>copyPasteHeaderOptions</summary>
            public HeaderMode ak { get => options.Headers; set => options.Headers = value; }

            /// <summary>allowUserDragMerge</summary>
            public bool al { get => options.AllowUserDragMerge; set => options.AllowUserDragMerge = value; }

            /// <summary>scrollByPixel</summary>
            public bool am { get => options.ScrollByPixel; set => options.ScrollByPixel = value; }

            /// <summary>scrollPixel</summary>
            public double an { get => options.Step; set => options.Step = value; }

            /// <summary>allowAutoCreateHyperlink</summary>
            public bool ao { get => options.AllowAutoCreateHyperlink; set => options.AllowAutoCreateHyperlink = value; }

            /// <summary>pasteSkipInvisibleRange</summary>
            public bool ap { get => options.PasteSkipInvisibleRange; set => options.PasteSkipInvisibleRange = value; }

            /// <summary>allowAutoExtendFilterRange</summary>
            public bool aq { get => options.AllowAutoExtendFilterRange; set => options.AllowAutoExtendFilterRange = value; }

            /// <summary>customList: the workbook's custom sort/fill lists</summary>
            public System.Collections.Generic.List<System.Collections.Generic.List<string>> ar { get => options.Lists; set => options.Lists = value; }

            /// <summary>saveChangesForSheet</summary>
            public bool @as { get => options.SaveChangesForSheet; set => options.SaveChangesForSheet = value; }

            /// <summary>sparklineExs: the extended sparkline type names</summary>
            public System.Collections.Generic.List<TextToken> at { get => options.Tokens; set => options.Tokens = value; }

            /// <summary>highlightInvalidData</summary>
            public bool au { get => options.HighlightInvalidData; set => options.HighlightInvalidData = value; }

            /// <summary>backColor</summary>
            public ThemeColor2 av { get => options.FirstColor; set => options.FirstColor = value; }

            /// <summary>grayAreaBackColor</summary>
            public ThemeColor2 aw { get => options.SecondColor; set => options.SecondColor = value; }

            /// <summary>scrollbarAppearance</summary>
            public int ax { get => options.Number; set => options.Number = value; }

            /// <summary>namedPatterns: pattern name to pattern</summary>
            public System.Collections.Generic.Dictionary<string, string> ay { get => options.Values; set => options.Values = value; }

            /// <summary>version: the file version the package was written with</summary>
            public string az { get => options.Text; set => options.Text = value; }

            /// <summary>builtInFileIcons (kept as JSON text)</summary>
            public string bf { get => options.Creator; set => options.Creator = value; }

            /// <summary>namedCellTemplates (kept as JSON text)</summary>
            public string bg { get => options.Company; set => options.Company = value; }

            /// <summary>incrementalCalculation</summary>
            public bool bh { get => options.Protected; set => options.Protected = value; }

            /// <summary>allowDragHeaderToMove</summary>
            public int bi { get => options.Revision; set => options.Revision = value; }

            /// <summary>the options this reader does not know, kept by name with their raw values</summary>
            public System.Collections.Generic.Dictionary<string, object> bj { get => options.CustomProperties; set => options.CustomProperties = value; }
        }
    }

    /// <summary>
    /// The workbook's tab strip options (WorkbookViewModel.al): what the sheet tab strip shows and
    /// allows, with the defaults the JSON writer leaves out.
    /// </summary>
    internal class TabStripOptions
    {
        /// <summary>tabNavigationVisible</summary>
        public bool h = true;

        /// <summary>tabEditable</summary>
        public bool i = true;

        /// <summary>allowSheetReorder</summary>
        public bool j = true;

        /// <summary>newTabVisible</summary>
        public bool k = true;

        /// <summary>allSheetsListVisible</summary>
        public HeaderVisibility l = HeaderVisibility.Auto;

        /// <summary>tabStripPosition</summary>
        public SpreadJSTabStripPosition m = SpreadJSTabStripPosition.Bottom;

        /// <summary>tabStripWidth (at least 80)</summary>
        public int n = 80;

        public TabStripOptions Clone() => (TabStripOptions)MemberwiseClone();
    }
}
