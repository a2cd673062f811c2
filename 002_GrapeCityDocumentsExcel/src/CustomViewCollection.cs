/*
 * Lists, finds and creates the workbook's custom views, all stored in workbookData.wt. The indexer
 * and the enumerator hand out new CustomView wrappers around stored entries. Add validates the
 * name and sheets, removes any same-named view with its per-sheet states, records a new entry
 * under a fresh id and calls SaveSheetState on every worksheet. SaveSheetState snapshots each
 * sheet's view, filter, row/column and print settings into a SheetViewState and registers defined
 * names that CustomView.ApplyState reads back.
 */
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    internal class CustomViewCollection : ICustomViews, IEnumerable<ICustomView>
    {
        private WorkbookData workbookData;

        internal CustomViewCollection(Workbook workbook)
        {
            workbookData = workbook.w_;
        }

        /// <summary>
        /// Compares names with the current culture, ignoring case, and returns the first hit.
        /// Returns null when no name matches.
        /// </summary>
        public ICustomView this[string viewName]
        {
            get
            {
                foreach (var item in workbookData.wt)
                {
                    if (string.Equals(item.k, viewName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return new CustomView(workbookData, item);
                    }
                }

                return null;
            }
        }

        public int Count => workbookData.wt.Count;

        /// <summary>
        /// Throws ArgumentException for a null, empty or whitespace name. It also throws when any
        /// sheet has entries in Drawings.Tables or Hyperlinks.Tables. Both checks run before
        /// anything changes.
        /// </summary>
        public ICustomView Add(string viewName, bool printSettings, bool rowColSettings)
        {
            if (string.IsNullOrWhiteSpace(viewName))
            {
                throw new ArgumentException(ResourceStrings.ExceptionNullViewName2);
            }

            foreach (IRangeHost sheet in workbookData.Worksheets)
            {
                if (sheet.Drawings.Tables.Count > 0 || sheet.Hyperlinks.Tables.Count > 0)
                {
                    throw new ArgumentException(ResourceStrings.ExceptionCustomViewInvalidOperation2);
                }
            }

            // An existing view whose name matches (ordinal, ignoring case) is replaced: its states
            // are taken off every sheet and the entry is removed. The loop breaks right after
            // Remove, so enumeration of wt does not continue past the change.
            foreach (var item in workbookData.wt)
            {
                if (string.Equals(item.k, viewName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (IRangeHost sheet in workbookData.Worksheets)
                    {
                        SheetViewState state = this.FindState(item.l, sheet.PaneInfo.b);
                        if (state != null)
                        {
                            sheet.PaneInfo.b.Remove(state);
                        }
                    }

                    workbookData.wt.Remove(item);
                    break;
                }
            }

            // A new upper-case Guid string gives each view a distinct id. Both the entry and every
            // sheet state receive it through NameBuilder.a, which is what lets CustomView find the
            // states by comparing ids.
            string text = Guid.NewGuid().ToString().ToUpperInvariant();
            // The view remembers the sheet active at this moment, and CustomView.Show reactivates
            // it by SheetId.
            var viewData = new CustomViewData(viewName, NameBuilder.a(text), workbookData.ActiveSheet.SheetId, printSettings, rowColSettings);
            workbookData.wt.Add(viewData);
            foreach (var item2 in workbookData.Worksheets)
            {
                // Every worksheet gets a state whatever the flags are, so Show and Delete find one
                // on each sheet that existed when the view was added.
                this.SaveSheetState(item2 as Worksheet, text, printSettings, rowColSettings);
            }

            return new CustomView(workbookData, viewData);
        }

        /// <summary>
        /// Count is read once, so the enumerator walks the first count entries present when
        /// enumeration starts and builds a fresh wrapper for each.
        /// </summary>
        public IEnumerator<ICustomView> GetEnumerator()
        {
            int count = Count;
            for (int i = 0; i < count; i++)
            {
                yield return new CustomView(workbookData, workbookData.wt[i]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The state is filled in stages. View fields, visibility, selection and split panes are
        /// always saved. Filter and row/column data are saved when rowColSettings is set, and print
        /// area, titles, breaks and remaining print settings when printSettings is set. The state
        /// is appended to sheet.PaneInfo.b last.
        /// </summary>
        private void SaveSheetState(Worksheet sheet, string viewId, bool printSettings, bool rowColSettings)
        {
            SheetViewState state = new SheetViewState(sheet);
            state.ai = NameBuilder.a(viewId);
            // viewId is replaced by the NameBuilder.a form stored in state.ai, so every defined
            // name below is built from the id that FindState matches.
            viewId = state.ai;
            state.ax = sheet.SheetView.al;
            state.an = sheet.SheetView.am;
            state.ar = sheet.SheetView.g;
            state.ap = sheet.SheetView.f;
            state.@as = sheet.SheetView.aj;
            state.at = sheet.SheetView.m;
            state.al = sheet.SheetView.n;
            state.au = sheet.SheetView.j;
            state.av = sheet.Visible;
            state.bg = sheet.Selection.a();
            state.ao = sheet.AutoFilterMode;
            if (sheet.SheetView.ad != null)
            {
                // The split values are copied out of az.c into oab and b, which ApplyState later
                // passes to SplitPanes.
                state.az = sheet.SheetView.ad.a();
                state.az.oab = state.az.c.a;
                state.az.b = state.az.c.b;
            }

            if (rowColSettings)
            {
                // Filter data is only saved while AutoFilterMode is on, and a FilterData-kind name
                // records the address of the filter range. ApplyState auto-fits instead when
                // state.ay is null.
                if (sheet.AutoFilterMode)
                {
                    state.af = sheet.Pictures.FilterMode;
                    state.ay = sheet.Pictures.AutoFilter.e();
                    var filterName = new DefinedName();
                    filterName.l = NameBuilder.b(viewId, DefinedNameKind.FilterData);
                    filterName.m = sheet.Layout.ll(sheet.Pictures.AutoFilter.d.ToString());
                    filterName.o = true;
                    sheet.Layout.em.Add(filterName);
                }

                if (sheet.ColumnSpans.ao.f != null && sheet.ColumnSpans.ao.f.Length != 0)
                {
                    state.ak = true;
                    FilterRangeCollection ranges = sheet.ColumnSpans.ao;
                    CellRange filterRange = sheet.Pictures.AutoFilter.d;
                    var builder = new StringBuilder();
                    for (int i = 0; i < ranges.g; i++)
                    {
                        // Only entries with jbp below filterRange.g or jbq above filterRange.r are
                        // written to the Rows-kind name; the rest are skipped. For jbp 4 and c 3,
                        // the reference has m 4 and o 6, with n 0 and p 16383.
                        if (ranges[i].jbp < filterRange.g || ranges[i].jbq > filterRange.r)
                        {
                            var reference = default(CellResult);
                            reference.m = ranges[i].jbp;
                            reference.o = ranges[i].jbp + ranges[i].c - 1;
                            reference.n = 0;
                            reference.p = 16383;
                            reference.iwe = sheet.Name;
                            reference.x = true;
                            if (builder.Length > 0)
                            {
                                builder.Append(',');
                            }

                            builder.Append(reference.g(0, 0, null));
                        }
                    }

                    // The Rows-kind name is only added when at least one entry passed the check.
                    // ak is set either way, so ApplyState may find no name and then leaves
                    // ColumnSpans as it is.
                    if (builder.Length > 0)
                    {
                        var rowsName = new DefinedName();
                        rowsName.l = NameBuilder.b(viewId, DefinedNameKind.Rows);
                        rowsName.m = builder.ToString();
                        rowsName.o = true;
                        sheet.Layout.em.Add(rowsName);
                    }
                }

                if (sheet.RowSpans.ao.f != null && sheet.RowSpans.ao.f.Length != 0)
                {
                    state.aj = true;
                    FilterRangeCollection columnRanges = sheet.RowSpans.ao;
                    var columnBuilder = new StringBuilder();
                    // Unlike the row loop, every column entry is written, with m 0 and o 1048575,
                    // and n to p running from jbp to jbp + c - 1. Entries are comma-separated.
                    for (int j = 0; j < columnRanges.g; j++)
                    {
                        var columnReference = default(CellResult);
                        columnReference.n = columnRanges[j].jbp;
                        columnReference.p = columnRanges[j].jbp + columnRanges[j].c - 1;
                        columnReference.m = 0;
                        columnReference.o = 1048575;
                        columnReference.iwe = sheet.Name;
                        columnReference.x = true;
                        if (columnBuilder.Length > 0)
                        {
                            columnBuilder.Append(',');
                        }

                        columnBuilder.Append(columnReference.g(0, 0, null));
                    }

                    if (columnBuilder.Length > 0)
                    {
                        var colsName = new DefinedName();
                        colsName.l = NameBuilder.b(viewId, DefinedNameKind.Cols);
                        colsName.m = columnBuilder.ToString();
                        colsName.o = true;
                        sheet.Layout.em.Add(colsName);
                    }
                }
            }

            if (printSettings)
            {
                if (!string.IsNullOrEmpty(sheet.Layout.eu))
                {
                    state.am = true;
                    var printAreaName = new DefinedName();
                    printAreaName.l = NameBuilder.b(viewId, DefinedNameKind.PrintArea);
                    printAreaName.m = sheet.Layout.ll(sheet.Layout.eu);
                    printAreaName.o = true;
                    sheet.Layout.em.Add(printAreaName);
                }

                if (!string.IsNullOrEmpty(sheet.Layout.ew) || !string.IsNullOrEmpty(sheet.Layout.ev))
                {
                    // Print titles are joined into one string. A row part "A" and column part "B"
                    // give "A,B", and a single part present gives that part alone with no comma.
                    string data = sheet.Layout.ll(sheet.Layout.ew);
                    string data2 = sheet.Layout.ll(sheet.Layout.ev);
                    string text = "";
                    if (!string.IsNullOrEmpty(data))
                    {
                        text = string.IsNullOrEmpty(data2) ? data : data + ",";
                    }

                    text += data2;
                    var titlesName = new DefinedName();
                    titlesName.l = NameBuilder.b(viewId, DefinedNameKind.PrintTitles);
                    titlesName.m = text;
                    titlesName.o = true;
                    sheet.Layout.em.Add(titlesName);
                }

                // Break lists are saved as element-wise copies made by a(), and only when
                // non-empty. ApplyState clears the sheet's list when none was saved.
                if (sheet.CellStoreAccess.zt != null && sheet.CellStoreAccess.zt.Count > 0)
                {
                    List<ObjectSettings> rowBreaks = new List<ObjectSettings>();
                    foreach (ObjectSettings item in sheet.CellStoreAccess.zt)
                    {
                        rowBreaks.Add(item.a());
                    }

                    state.bb = rowBreaks;
                }

                if (sheet.CellStoreAccess.zu != null && sheet.CellStoreAccess.zu.Count > 0)
                {
                    List<ObjectSettings> columnBreaks = new List<ObjectSettings>();
                    foreach (ObjectSettings item2 in sheet.CellStoreAccess.zu)
                    {
                        columnBreaks.Add(item2.a());
                    }

                    state.ba = columnBreaks;
                }

                // zp is read without a null check and is always saved in this branch, which is
                // what lets ApplyState dereference state.bf.
                state.bf = sheet.CellStoreAccess.zp.a();
                if (sheet.CellStoreAccess.zo != null)
                {
                    state.bc = sheet.CellStoreAccess.zo.a();
                }

                // Besides copying the data, aq is set whenever zq exists, and ah is set only when
                // SheetSettings.m.b is also true.
                if (sheet.CellStoreAccess.zq != null)
                {
                    state.aq = true;
                    if (sheet.SheetSettings.m.b)
                    {
                        state.ah = true;
                    }

                    state.bd = sheet.CellStoreAccess.zq.a();
                }

                if (sheet.CellStoreAccess.zr != null)
                {
                    state.be = sheet.CellStoreAccess.zr.a();
                }
            }

            // Appended after all defined names were added, so each Add call gives every sheet
            // exactly one new state.
            sheet.PaneInfo.b.Add(state);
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
    }
}
