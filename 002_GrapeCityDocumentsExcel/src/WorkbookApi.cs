using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A worksheet of a workbook: its name and place, what is printed and how (PageSetup), its
    /// cells (Range, Rows, Columns, UsedRange), and saving it alone.
    /// </summary>
    public interface IWorksheet
    {
        /// <summary>The sheet's name, unique in its workbook.</summary>
        string Name { get; set; }

        /// <summary>The workbook the sheet belongs to.</summary>
        IWorkbook Workbook { get; }

        /// <summary>The sheet's position in the workbook's Worksheets, from 0.</summary>
        int Index { get; set; }

        Visibility Visible { get; set; }

        /// <summary>How the sheet is printed and saved as PDF.</summary>
        IPageSetup PageSetup { get; }

        /// <summary>The cells from the first to the last that hold a value or a style.</summary>
        IRange UsedRange { get; }

        /// <summary>Ranges by address or by row and column: Range["A1:B2"], Range[row, column].</summary>
        IRangeProvider Range { get; }

        IRange Rows { get; }

        IRange Columns { get; }

        IPivotTables PivotTables { get; }

        /// <summary>The sheet's shapes (pictures, charts, controls, comment shapes ...).</summary>
        Drawing.IShapes Shapes { get; }

        /// <summary>The sheet's tables.</summary>
        ITables Tables { get; }

        /// <summary>The view settings of the sheet.</summary>
        IWorksheetView SheetView { get; }

        Forms.IControlCollection Controls { get; }

        /// <summary>The data the sheet's template binds to.</summary>
        object DataSource { get; set; }

        /// <summary>Makes the sheet the workbook's active sheet.</summary>
        void Activate();

        /// <summary>Takes the sheet out of its workbook.</summary>
        void Delete();

        void Save(string path);

        void Save(string path, SaveFileFormat saveFormat);

        void Save(System.IO.Stream stream, SaveFileFormat saveFormat);

        void Save(string path, SaveOptionsBase options);

        void Save(System.IO.Stream stream, SaveOptionsBase options);

        string ToJson(SerializationOptions options = null);

        void FromJson(string json, DeserializationOptions options = null);
    }

    /// <summary>The worksheets of a workbook (or the selected ones), in their order.</summary>
    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }

        IWorksheet this[int index] { get; }

        /// <summary>The worksheet of that name (names compare without case), or null.</summary>
        IWorksheet this[string name] { get; }

        /// <summary>The position of the worksheet, or -1.</summary>
        int IndexOf(IWorksheet worksheet);

        /// <summary>Adds a new worksheet after the last one.</summary>
        IWorksheet Add();
    }

    /// <summary>A workbook: its worksheets, the active one, and reading and writing files.</summary>
    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }

        IWorksheet ActiveSheet { get; }

        /// <summary>The table styles of the workbook (built-in and custom).</summary>
        ITableStyleCollection TableStyles { get; }

        /// <summary>The slicer caches of the workbook.</summary>
        ISlicerCaches SlicerCaches { get; }

        void Open(string fileName);

        void Open(System.IO.Stream fileStream);

        void Save(string fileName);

        void Save(System.IO.Stream fileStream);

        void Save(string fileName, SaveFileFormat fileFormat);

        void Save(System.IO.Stream fileStream, SaveFileFormat fileFormat);
    }

    /// <summary>
    /// The worksheets of a workbook as its model holds them, each seen through its public
    /// worksheet (made when first asked for); or only those whose names are in a selection, the
    /// active sheet first in line when it is one of them.
    /// </summary>
    internal sealed class WorksheetCollection : IWorksheets
    {
        private readonly Workbook workbook;
        private readonly HashSet<string> selectedNames;
        private readonly string activeName;

        public WorksheetCollection(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public WorksheetCollection(Workbook workbook, HashSet<string> selectedNames, string activeName)
        {
            this.workbook = workbook;
            this.selectedNames = selectedNames;
            this.activeName = activeName;
        }

        private List<IWorksheet2> Sheets
        {
            get
            {
                List<IWorksheet2> sheets = new List<IWorksheet2>();
                foreach (IWorksheet2 sheet in this.workbook.Model.Worksheets)
                {
                    if (this.selectedNames == null || Contains(this.selectedNames, sheet.Name))
                    {
                        sheets.Add(sheet);
                    }
                }
                if (this.selectedNames != null && this.activeName != null)
                {
                    int active = sheets.FindIndex(s => string.Equals(s.Name, this.activeName, StringComparison.OrdinalIgnoreCase));
                    if (active > 0)
                    {
                        IWorksheet2 sheet = sheets[active];
                        sheets.RemoveAt(active);
                        sheets.Insert(0, sheet);
                    }
                }
                return sheets;
            }
        }

        public int Count
        {
            get { return this.selectedNames == null ? this.workbook.Model.Worksheets.Count : this.Sheets.Count; }
        }

        public IWorksheet this[int index]
        {
            get
            {
                List<IWorksheet2> sheets = this.Sheets;
                if (index < 0 || index >= sheets.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return Wrap(sheets[index]);
            }
        }

        public IWorksheet this[string name]
        {
            get
            {
                foreach (IWorksheet2 sheet in this.Sheets)
                {
                    if (string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return Wrap(sheet);
                    }
                }
                return null;
            }
        }

        public int IndexOf(IWorksheet worksheet)
        {
            List<IWorksheet2> sheets = this.Sheets;
            for (int i = 0; i < sheets.Count; i++)
            {
                if (ReferenceEquals(sheets[i].Tag2, worksheet))
                {
                    return i;
                }
            }
            return -1;
        }

        public IWorksheet Add()
        {
            return this.workbook.AddSheetInternal(this.workbook.Model.Worksheets.Count);
        }

        public IEnumerator<IWorksheet> GetEnumerator()
        {
            foreach (IWorksheet2 sheet in this.Sheets)
            {
                yield return Wrap(sheet);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private static IWorksheet Wrap(IWorksheet2 sheet)
        {
            if (sheet.Tag2 == null)
            {
                new WorksheetImpl(sheet);
            }
            return sheet.Tag2 as IWorksheet;
        }

        private static bool Contains(HashSet<string> names, string name)
        {
            if (names.Contains(name))
            {
                return true;
            }
            foreach (string item in names)
            {
                if (string.Equals(item, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
