/*
 * Wraps one custom view entry of the workbook and applies or removes it. Each sheet keeps a list
 * of SheetViewState objects in PaneInfo.b, matched to this view by comparing viewData.l with
 * state.ai, ignoring case. Show activates the sheet recorded in viewData.o and replays each
 * sheet's saved state, with the row/column and print parts gated by the RowColSettings and
 * PrintSettings flags. Delete removes those per-sheet states and then the entry itself from
 * workbookData.wt.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class CustomView : ICustomView
    {
        private WorkbookData workbookData;

        private CustomViewData viewData;

        internal CustomView(WorkbookData workbookData, CustomViewData viewData)
        {
            this.workbookData = workbookData;
            this.viewData = viewData;
        }

        public string Name => viewData.k;

        public bool RowColSettings => viewData.m;

        public bool PrintSettings => viewData.n;

        /// <summary>
        /// Sheet states are removed first, then the entry. Sheets without a state for this view are
        /// left as they are.
        /// </summary>
        public void Delete()
        {
            foreach (IRangeHost item in workbookData.Worksheets)
            {
                SheetViewState state = this.FindState(viewData.l, item.PaneInfo.b);
                if (state != null)
                {
                    item.PaneInfo.b.Remove(state);
                }
            }

            workbookData.wt.Remove(viewData);
        }

        public void Show()
        {
            // Falls back to sheet index 0 when no sheet id matches, so the workbook needs at least
            // one worksheet.
            int num = this.GetActiveSheetIndex();
            workbookData.ActiveSheet = workbookData.Worksheets[num];
            foreach (IRangeHost item in workbookData.Worksheets)
            {
                SheetViewState state = this.FindState(viewData.l, item.PaneInfo.b);
                if (state != null)
                {
                    this.ApplyState(item, state);
                }
            }
        }

        /// <summary>
        /// Returns the Index of the first worksheet whose SheetId equals viewData.o, or 0 when none
        /// does.
        /// </summary>
        private int GetActiveSheetIndex()
        {
            foreach (IRangeHost item in workbookData.Worksheets)
            {
                if (item.SheetId == viewData.o)
                {
                    return item.Index;
                }
            }

            return 0;
        }

        private SheetViewState FindState(string viewId, List<SheetViewState> states)
        {
            foreach (var item in states)
            {
                if (string.Equals(viewId, item.ai, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Restores in a fixed order. View fields, visibility, autofilter mode, selection and split
        /// panes are always restored. Then the row/column part runs when viewData.m is set, and the
        /// print part when viewData.n is set. Each assignment mirrors a read in
        /// CustomViewCollection.SaveSheetState.
        /// </summary>
        private void ApplyState(IRangeHost sheet, SheetViewState state)
        {
            sheet.SheetView.al = state.ax;
            sheet.SheetView.am = state.an;
            sheet.SheetView.g = state.ar;
            sheet.SheetView.f = state.ap;
            sheet.SheetView.aj = state.@as;
            sheet.SheetView.m = state.at;
            sheet.SheetView.n = state.al;
            sheet.SheetView.j = state.au;
            sheet.Visible = state.av;
            sheet.AutoFilterMode = state.ao;
            SelectionItem selection = state.bg.a();
            sheet.Selection.b = selection.b;
            sheet.Selection.c = selection.c;
            sheet.Selection.oac = selection.oac;
            sheet.Selection.d = selection.d;
            if (state.az != null)
            {
                // Passes the oab and b values that SaveSheetState copied out of az.c.
                sheet.SplitPanes(state.az.oab, state.az.b);
            }

            if (viewData.m)
            {
                // A state saved with filter data gets one ApplyFilter call per item in state.ay.b,
                // with the item's c flag negated. A state without it triggers AutoFitAll instead.
                if (state.ay != null)
                {
                    foreach (ControlItem item in state.ay.b)
                    {
                        sheet.ApplyFilter(state.ay.d, item.b, item.ncr, !item.c, state.ay.e);
                    }
                }
                else
                {
                    sheet.AutoFitAll();
                }

                // When ak is set, the Rows-kind defined name written by SaveSheetState is looked
                // up. If it exists, ColumnSpans.ao is reset with n() and bd runs for each
                // reference the name resolves to. If the name is missing, nothing changes. Without
                // the flag, only the reset runs.
                if (state.ak)
                {
                    string text = NameBuilder.b(viewData.l, DefinedNameKind.Rows);
                    if (sheet.Layout.em.lr(text))
                    {
                        string text2 = sheet.Layout.em.md(text, autoCorrect: false, TextSourceKind.General, false);
                        IEnumerable<CellResult> enumerable = sheet.Layout.ln(text2);
                        sheet.ColumnSpans.ao.n();
                        foreach (CellResult item2 in enumerable)
                        {
                            sheet.ColumnSpans.bd(item2.m, item2.y, reverse: true, onlyRow: false);
                        }
                    }
                }
                else
                {
                    sheet.ColumnSpans.ao.n();
                }

                // Mirrors the Rows block for the Cols-kind name, which drives RowSpans. This
                // pairing matches how SaveSheetState built these names.
                if (state.aj)
                {
                    string text3 = NameBuilder.b(viewData.l, DefinedNameKind.Cols);
                    if (sheet.Layout.em.lr(text3))
                    {
                        string text4 = sheet.Layout.em.md(text3, autoCorrect: false, TextSourceKind.General, false);
                        IEnumerable<CellResult> enumerable2 = sheet.Layout.ln(text4);
                        sheet.RowSpans.ao.n();
                        foreach (CellResult item3 in enumerable2)
                        {
                            sheet.RowSpans.bd(item3.n, item3.z, reverse: true, onlyRow: false);
                        }
                    }
                }
                else
                {
                    sheet.RowSpans.ao.n();
                }
            }

            if (viewData.n)
            {
                string text5 = NameBuilder.b(viewData.l, DefinedNameKind.PrintArea);
                // The print area is only assigned when the PrintArea-kind name exists; otherwise
                // sheet.Layout.eu keeps its current value. This differs from the print titles
                // below, which are set to null when their name is missing.
                if (sheet.Layout.em.lr(text5))
                {
                    sheet.Layout.eu = sheet.Layout.em.md(text5, autoCorrect: false, TextSourceKind.General, false);
                }

                string text6 = NameBuilder.b(viewData.l, DefinedNameKind.PrintTitles);
                if (sheet.Layout.em.lr(text6))
                {
                    string text7 = sheet.Layout.em.md(text6, autoCorrect: false, TextSourceKind.General, false);
                    // Both ew and ev come from the same combined text that SaveSheetState joined
                    // with a comma. lm is given a different DefinedNameType for each.
                    sheet.Layout.ew = sheet.Layout.lm(DefinedNameType.PrintTitleRows, text7, false, false);
                    sheet.Layout.ev = sheet.Layout.lm(DefinedNameType.PrintTitleColumns, text7, false, false);
                }
                else
                {
                    sheet.Layout.ew = null;
                    sheet.Layout.ev = null;
                }

                // Saved break lists are copied item by item with a(). With no saved breaks, the
                // sheet's current list, if any, is cleared.
                if (state.bb != null && state.bb.Count > 0)
                {
                    List<ObjectSettings> rowBreaks = new List<ObjectSettings>();
                    foreach (ObjectSettings item4 in state.bb)
                    {
                        rowBreaks.Add(item4.a());
                    }

                    sheet.CellStoreAccess.zt = rowBreaks;
                }
                else
                {
                    sheet.CellStoreAccess.zt?.Clear();
                }

                if (state.ba != null && state.ba.Count > 0)
                {
                    List<ObjectSettings> columnBreaks = new List<ObjectSettings>();
                    foreach (ObjectSettings item5 in state.ba)
                    {
                        columnBreaks.Add(item5.a());
                    }

                    sheet.CellStoreAccess.zu = columnBreaks;
                }
                else
                {
                    sheet.CellStoreAccess.zu?.Clear();
                }

                // state.bf is dereferenced without a check. SaveSheetState sets it in its
                // printSettings branch.
                sheet.CellStoreAccess.zp = state.bf.a();
                // Each optional print setting saved as null is reset to null here instead of
                // keeping the sheet's current value.
                if (state.bc != null)
                {
                    sheet.CellStoreAccess.zo = state.bc.a();
                }
                else
                {
                    sheet.CellStoreAccess.zo = null;
                }

                if (state.bd != null)
                {
                    sheet.CellStoreAccess.zq = state.bd.a();
                }
                else
                {
                    sheet.CellStoreAccess.zq = null;
                }

                if (state.be != null)
                {
                    sheet.CellStoreAccess.zr = state.be.a();
                }
                else
                {
                    sheet.CellStoreAccess.zr = null;
                }
            }
        }
    }
}
