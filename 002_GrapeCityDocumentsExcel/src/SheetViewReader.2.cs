/*
 * Reads one sheet view record into a ViewOptions object, and Apply adds it to
 * sheet.Columns2.Items. Reset creates the view and registers a new PaneReader and SelectionReader
 * bound to it, so pane and selection records write into this view. ReadAttribute copies attributes
 * onto the view's properties. Apply does nothing when styles are excluded. Otherwise, when Pane is
 * set and no selection read is anchored TopLeft, Apply first adds a TopLeft selection at cell (0,
 * 0).
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class SheetViewReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;

        private ViewOptions view;

        public SheetViewReader(Worksheet2 sheet)
        {
            this.sheet = sheet;
            b = "sheetView";
            c = 4;
        }

        public override void Reset()
        {
            view = new ViewOptions(sheet);
            // Both child readers are built around this view object, so the pane and selection data
            // they read end up in the view Apply stores.
            f.Add(new PaneReader(view));
            f.Add(new SelectionReader(view));
        }

        public override void Apply()
        {
            // When styles are excluded, the view is never added. Since SheetViewsReader.Reset
            // clears the list, Items can end up empty.
            if (!base.a.bs.IncludeStyles)
            {
                return;
            }
            bool hasTopLeft = false;
            foreach (Selection2 item in view.Selections)
            {
                if (item.Anchor == PaneRegion.TopLeft)
                {
                    hasTopLeft = true;
                    break;
                }
            }
            // The added selection has its active cell at (0, 0) and a single range covering just
            // that cell.
            if (!hasTopLeft && view.Pane != null)
            {
                Selection2 selection = new Selection2
                {
                    Anchor = PaneRegion.TopLeft,
                    ActiveCell = new IntPoint(0, 0),
                    Ranges = new System.Collections.Generic.List<CellRange5>
                    {
                        new CellRange5(0, 0, 1, 1)
                    }
                };
                view.Selections.Add(selection);
            }
            sheet.Columns2.Items.Add(view);
        }
        public override void ReadAttribute(JsonReader2 reader)
        {
            string text = reader.aah() as string;
            switch (text)
            {
                case "windowProtection":
                    view.ShowRuler = reader.aac();
                    break;
                case "showFormulas":
                    view.ShowFormulaBar = reader.aac();
                    break;
                case "showGridLines":
                    view.Visible = reader.aac();
                    // One attribute sets three properties: Visible, plus PrintGridlines and
                    // PrintHeadings copied from it.
                    view.PrintGridlines = view.Visible;
                    view.PrintHeadings = view.Visible;
                    break;
                case "showRowColHeaders":
                    view.ShowHeaders = reader.aac();
                    break;
                case "showZeros":
                    view.ShowScrollBars = reader.aac();
                    break;
                case "rightToLeft":
                    view.ShowPageBreaks = reader.aac();
                    break;
                case "tabSelected":
                    view.ShowZeroValues = reader.aac();
                    break;
                case "showRuler":
                    view.ShowTabs = reader.aac();
                    break;
                case "showOutlineSymbols":
                    view.ShowOutline = reader.aac();
                    break;
                case "defaultGridColor":
                    view.ShowComments = reader.aac();
                    break;
                case "showWhiteSpace":
                    view.ShowObjects = reader.aac();
                    break;
                case "view":
                    // An unknown view name makes Enum.Parse throw ArgumentException, which is not
                    // caught here, unlike for zoomScale.
                    view.SetViewModeRaw((ViewMode)Enum.Parse(typeof(ViewMode), reader.aaf(), ignoreCase: true));
                    break;
                case "topLeftCell":
                    {
                        string text2 = reader.aaf();
                        // Row and column come from the same cell reference and are stored in
                        // Margins in that order.
                        view.Margins = new IntPoint(CellReferenceHelper.GetRow(text2), CellReferenceHelper.GetColumn(text2));
                        break;
                    }
                case "colorId":
                    view.RowHeight = reader.aad();
                    break;
                case "zoomScale":
                    // If SetZoomRaw rejects the value with ArgumentException, the attribute is
                    // skipped. Other exceptions pass through.
                    try
                    {
                        view.SetZoomRaw(reader.aad());
                    }
                    catch (ArgumentException)
                    {
                        // ignore
                    }
                    break;
                case "zoomScaleNormal":
                    view.NormalZoom = reader.aad();
                    // zoomScaleNormal is the only attribute that also clears UseDefaults.
                    view.UseDefaults = false;
                    break;
                case "zoomScaleSheetLayoutView":
                    view.PageBreakZoom = reader.aad();
                    break;
                case "zoomScalePageLayoutView":
                    view.PageLayoutZoom = reader.aad();
                    break;
                case "workbookViewId":
                    view.ZoomScaleLayout = reader.aad();
                    break;
            }
        }
    }
}
