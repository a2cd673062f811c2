using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's custom views as the public API hands them out (Workbook.CustomViews): the
    /// custom workbook views the document keeps (customWorkbookView: name, id, the active sheet and
    /// whether hidden rows/columns and print settings belong to the view), by name (case ignored),
    /// and new ones saved from the workbook as it stands. The sheet model keeps no per-sheet view
    /// states, so a view stands for its active sheet and its flags.
    /// </summary>
    internal sealed class WorkbookCustomViews : ICustomViews
    {
        private readonly Workbook workbook;

        public WorkbookCustomViews(Workbook workbook)
        {
            this.workbook = workbook;
        }

        private List<CustomWorkbookView> Views => this.workbook.Model.PropertyLinks;

        public int Count => this.Views.Count;

        /// <summary>The first view whose name matches (case ignored), or null.</summary>
        public ICustomView this[string viewName]
        {
            get
            {
                foreach (CustomWorkbookView view in this.Views)
                {
                    if (string.Equals(view.Name, viewName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return new WorkbookCustomView(this.workbook, view);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Saves the workbook's current view under the name: a view of the same name (case ignored)
        /// is replaced; the new one takes a new id and the active sheet.
        /// </summary>
        public ICustomView Add(string viewName, bool printSettings, bool rowColSettings)
        {
            if (string.IsNullOrWhiteSpace(viewName))
            {
                throw new ArgumentException(ResourceStrings.ExceptionNullViewName2);
            }
            List<CustomWorkbookView> views = this.Views;
            for (int i = 0; i < views.Count; i++)
            {
                if (string.Equals(views[i].Name, viewName, StringComparison.OrdinalIgnoreCase))
                {
                    views.RemoveAt(i);
                    break;
                }
            }
            CustomWorkbookView added = new CustomWorkbookView();
            added.Name = viewName;
            added.Guid = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            added.IncludeHiddenRowCol = rowColSettings;
            added.IncludePrintSettings = printSettings;
            Worksheet2 active = (this.workbook.ActiveSheet as WorksheetImpl)?.SheetDataAccess as Worksheet2;
            if (active != null)
            {
                added.ActiveSheetId = active.UsedRangeCount;
            }
            views.Add(added);
            return new WorkbookCustomView(this.workbook, added);
        }

        public IEnumerator<ICustomView> GetEnumerator()
        {
            foreach (CustomWorkbookView view in this.Views.ToArray())
            {
                yield return new WorkbookCustomView(this.workbook, view);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>A custom view of the workbook (what WorkbookCustomViews hands out) over the view the document keeps.</summary>
    internal sealed class WorkbookCustomView : ICustomView
    {
        private readonly Workbook workbook;
        private readonly CustomWorkbookView view;

        public WorkbookCustomView(Workbook workbook, CustomWorkbookView view)
        {
            this.workbook = workbook;
            this.view = view;
        }

        public string Name => this.view.Name;

        public bool RowColSettings => this.view.IncludeHiddenRowCol;

        public bool PrintSettings => this.view.IncludePrintSettings;

        /// <summary>Shows the view: the sheet that was active when it was saved becomes active again.</summary>
        public void Show()
        {
            foreach (IWorksheet sheet in this.workbook.Worksheets)
            {
                if ((sheet as WorksheetImpl)?.SheetDataAccess is Worksheet2 model && model.UsedRangeCount == this.view.ActiveSheetId)
                {
                    sheet.Activate();
                    return;
                }
            }
        }

        public void Delete()
        {
            this.workbook.Model.PropertyLinks.Remove(this.view);
        }
    }
}
