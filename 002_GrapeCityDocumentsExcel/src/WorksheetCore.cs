/*
 * Sits between a workbook and its formula engine, exposing workbook state under the
 * IWorkbookModel2 and IIndexedValues members and forwarding sheet-name, sheet-index and reference
 * lookups to the workbook. Shared lookup structures are created on first use: the string table,
 * the object table, the border and fill tables, the rich-run and phonetic maps built over the
 * string table, and the calc engine. Sheets queued through Register are processed by Flush, which
 * clears their selected ranges and recalculates their dirty cells; TrackChanges and RemapIndexes
 * flush before doing their own work. RemapIndexes compacts the string table by marking every text
 * id still held by a cell or formula result, rewriting each stored id through the returned map,
 * and then moving rich-run and phonetic entries the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Functions;

namespace GrapeCity.Documents.Excel
{
    internal partial class WorksheetCore : IWorkbookModel2, IIndexedValues
    {
        /// <summary>
        /// The owning workbook, set once in the constructor; most properties and sheet lookups read
        /// from or delegate to it.
        /// </summary>
        private readonly IWorkbook3 workbook;
        private StringTable stringTable;
        private DynamicTable fonts;
        /// <summary>
        /// Created on the first read of Names; IsProtected's getter reads this field directly so
        /// that it never forces creation.
        /// </summary>
        private ICalcEngine calcEngine;
        private WorksheetCollectionView sheetCollectionView;
        /// <summary>
        /// Both maps are created on first use over the string table, and RemapIndexes trims or
        /// remaps them only if they already exist.
        /// </summary>
        private RichRunMap richRunMap;
        private PhoneticMap phoneticMap;
        /// <summary>
        /// isFlushing guards FlushPending against re-entry; hasPending is set by Register and
        /// cleared once the queue has been processed, so Flush does nothing otherwise.
        /// </summary>
        private bool isCalculating;
        private bool isFlushing;
        private bool hasPending;
        private bool trackChanges;
        private Dictionary<int, int> sheetIndexes;
        private bool structureLocked;
        private ValueTable metadata;
        private ScopedCache recalcScope = new ScopedCache();
        /// <summary>
        /// Sheets queued by Register, waiting for the next Flush; nothing here prevents the same
        /// sheet from being queued twice, and a duplicate is then processed twice.
        /// </summary>
        private readonly List<Worksheet4> pendingSheets = new List<Worksheet4>();
        /// <summary>
        /// Thread-safe lazies, so concurrent first reads still build only one table each; both are
        /// built by CreateContentTable.
        /// </summary>
        private Lazy<DynamicTable> borders = new Lazy<DynamicTable>(CreateContentTable, true);
        private Lazy<DynamicTable> fills = new Lazy<DynamicTable>(CreateContentTable, true);

        public Dictionary<string, int> NameIndex
        {
            get
            {
                return workbook.NameIndexMap;
            }
        }

        public bool TrackChanges
        {
            get
            {
                return trackChanges;
            }
            set
            {
                // Setting the current value again does nothing; on a real change the queued sheets
                // are processed before the flag switches.
                if (trackChanges != value)
                {
                    Flush();
                    trackChanges = value;
                }
            }
        }

        public Dictionary<int, int> SheetIndexes
        {
            get
            {
                return sheetIndexes;
            }
            set
            {
                sheetIndexes = value;
            }
        }

        public bool IsStructureLocked
        {
            get
            {
                return structureLocked;
            }
            set
            {
                structureLocked = value;
            }
        }

        public ValueTable Metadata
        {
            get
            {
                return metadata;
            }
            set
            {
                metadata = value;
            }
        }

        /// <summary>The rich value records and structures (Metadata) under the letter the workbook loader reads them by.</summary>
        public ValueTable u
        {
            get { return this.Metadata; }
            set { this.Metadata = value; }
        }

        /// <summary>The table of the cells' objects (Fonts, IWorkbookModel2's da) as the loader and the spill store register objects in it.</summary>
        public DynamicTable da => this.Fonts;

        public ICalcEngine Names
        {
            get
            {
                // Built once from the workbook options, with Host set to this core so the engine
                // reaches sheets and names through IWorkbookModel2.
                if (calcEngine == null)
                {
                    calcEngine = workbook.Options.es();
                    calcEngine.Host = this;
                }
                return calcEngine;
            }
        }

        public IRecalcScope Themes
        {
            get
            {
                return recalcScope;
            }
        }

        public StringTable Calculation
        {
            get
            {
                if (stringTable == null)
                {
                    stringTable = new StringTable();
                }
                return stringTable;
            }
        }

        public DynamicTable Fonts
        {
            get
            {
                if (fonts == null)
                {
                    // The object table gets the ItemProperties and KeyedValue types registered on
                    // creation; GetObject and GetBool read entries from it by index.
                    fonts = new DynamicTable();
                    fonts.AddType(typeof(ItemProperties));
                    fonts.AddType(typeof(KeyedValue));
                }
                return fonts;
            }
        }

        public DynamicTable Borders
        {
            get
            {
                return borders.Value;
            }
        }

        public DynamicTable Fills
        {
            get
            {
                return fills.Value;
            }
        }

        public string SheetName
        {
            get
            {
                return workbook.Name;
            }
        }

        public string SheetCodeName
        {
            get
            {
                return workbook.FullName;
            }
        }

        public bool IsProtected
        {
            get
            {
                // Returns false while no engine exists; the setter goes through Names and
                // therefore creates the engine if needed.
                return calcEngine != null && calcEngine.AllowVolatile;
            }
            set
            {
                Names.AllowVolatile = value;
            }
        }

        public IWorksheetCollection2 Worksheets
        {
            get
            {
                return workbook.Worksheets;
            }
        }

        public IWorksheetCollection2 SheetTabs
        {
            get
            {
                return workbook.SheetTabs;
            }
        }

        public IWorksheet3 ActiveSheet
        {
            get
            {
                return workbook.ActiveWorksheet;
            }
        }

        public FormatContext Styles
        {
            get
            {
                return workbook.Culture;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return workbook.IsProtected;
            }
        }

        public IWorkbook3 SheetData
        {
            get
            {
                return workbook;
            }
        }

        public RichRunMap RangeFilter
        {
            get
            {
                if (richRunMap == null)
                {
                    // Building this map also creates the string table through Calculation if it
                    // does not exist yet.
                    richRunMap = new RichRunMap(Calculation);
                }
                return richRunMap;
            }
        }

        public PhoneticMap RangeSorter
        {
            get
            {
                if (phoneticMap == null)
                {
                    phoneticMap = new PhoneticMap(Calculation);
                }
                return phoneticMap;
            }
        }

        public int SheetCount
        {
            get
            {
                return workbook.ActiveSheetIndex;
            }
        }

        public bool HasChanges
        {
            get
            {
                return workbook.IsReadOnly;
            }
        }

        public WorksheetCore(IWorkbook3 workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// Factory for the border and fill lazies; each call returns a new table with ContentEntry
        /// registered.
        /// </summary>
        private static DynamicTable CreateContentTable()
        {
            DynamicTable table = new DynamicTable();
            table.AddType(typeof(ContentEntry));
            return table;
        }

        IEnumerable<IWorksheet3> IWorkbookModel2.EnumerateSheets(bool includeHeaders)
        {
            foreach (Worksheet4 sheet in EnumerateSheets2(includeHeaders))
            {
                yield return sheet;
            }
        }

        /// <summary>
        /// Yields Worksheets first and then SheetTabs, each sheet followed, when includeHeaders is
        /// true, by its non-null row header area and then its column header area. For example, one
        /// sheet that has both header areas yields three items.
        /// </summary>
        public IEnumerable<Worksheet4> EnumerateSheets2(bool includeHeaders)
        {
            foreach (Worksheet4 sheet in Worksheets)
            {
                yield return sheet;
                if (includeHeaders)
                {
                    if (sheet.RowHeaderArea != null)
                    {
                        yield return sheet.RowHeaderArea;
                    }
                    if (sheet.ColumnHeaderArea != null)
                    {
                        yield return sheet.ColumnHeaderArea;
                    }
                }
            }
            foreach (Worksheet4 sheet in SheetTabs)
            {
                yield return sheet;
                if (includeHeaders)
                {
                    if (sheet.RowHeaderArea != null)
                    {
                        yield return sheet.RowHeaderArea;
                    }
                    if (sheet.ColumnHeaderArea != null)
                    {
                        yield return sheet.ColumnHeaderArea;
                    }
                }
            }
        }

        IWorksheet3 IWorkbookModel2.FindSheet(string name, bool includeHeaders)
        {
            return FindSheet2(name, includeHeaders);
        }

        /// <summary>
        /// Tries the exact name first; a header area is looked up only when that fails and
        /// includeHeaders is true.
        /// </summary>
        public Worksheet4 FindSheet2(string name, bool includeHeaders)
        {
            Worksheet4 sheet = Worksheets[name];
            if (sheet != null || !includeHeaders)
            {
                return sheet;
            }
            // Names of two characters or fewer cannot carry a base name in front of the two-letter
            // suffix.
            if (name.Length <= 2)
            {
                return null;
            }
            // The suffix match ignores case, so "Sheet1RH" looks up "Sheet1" and returns its
            // RowHeaderArea, which may itself be null.
            string suffix = name.Substring(name.Length - 2, 2).ToLower();
            if (suffix == "rh" || suffix == "ch")
            {
                name = name.Substring(0, name.Length - 2);
                sheet = Worksheets[name];
                if (sheet == null)
                {
                    return null;
                }
                if (suffix == "rh")
                {
                    return sheet.RowHeaderArea;
                }
                return sheet.ColumnHeaderArea;
            }
            return null;
        }

        /// <summary>
        /// Wraps the found item's Workbook.SheetName in brackets, for example "Data" becomes
        /// "[Data]"; the result is an empty string when nothing is found.
        /// </summary>
        public string GetFormula(int index, string name)
        {
            IWorksheet3 sheet = workbook.GetNamedItem(index, name);
            if (sheet != null)
            {
                return "[" + sheet.Workbook.SheetName + "]";
            }
            return string.Empty;
        }

        public CellReference CreateSheetRef(int index, string name, string reference)
        {
            return workbook.AddSheet(index, name, reference);
        }

        public bool IsSameSheet(int index, string name, string other)
        {
            return workbook.IsNameValid(index, name, other);
        }

        public CellReference CopySheet(int index, string name, TableArea area, string first, string last, out int start, out int count)
        {
            return workbook.AddSheetFromTemplate(index, name, area, first, last, out start, out count);
        }

        public string GetDefinedName(int index, string name)
        {
            return workbook.GetSheetName(index, name);
        }

        public IWorksheet3 GetSheetByIndex(int index, string name)
        {
            return workbook.GetNamedItem(index, name);
        }

        public int GetSheetIndex(int index, string name)
        {
            return workbook.GetSheetIndex(index, name);
        }

        public string GetSheetName(int index, int sheetIndex)
        {
            // The cast throws InvalidCastException when the workbook is some other IWorkbook3
            // implementation; ContainsSheet and AddSheet cast the same way.
            return ((SpreadsheetDocument)workbook).GetSheetNameAt(index, sheetIndex);
        }

        public int GetSheetId(string name)
        {
            return workbook.FindSheetIndex(name);
        }

        public Worksheet4 CreateSheet(HitTestArea area)
        {
            return new Worksheet4(this, area);
        }

        public void Flush()
        {
            if (hasPending)
            {
                FlushPending();
            }
        }

        /// <summary>
        /// A queued sheet is processed on the next Flush, not immediately.
        /// </summary>
        public void Register(Worksheet4 sheet)
        {
            pendingSheets.Add(sheet);
            hasPending = true;
        }

        private void FlushPending()
        {
            // A Flush that arrives while the queue is being processed returns at once, so the list
            // is never changed while it is being enumerated.
            if (isFlushing)
            {
                return;
            }
            isFlushing = true;
            try
            {
                foreach (Worksheet4 sheet in pendingSheets)
                {
                    sheet.SelectedRanges = null;
                    sheet.CalculateDirty();
                }
                // The queue is cleared only after every sheet has been processed; if one throws,
                // finally still resets isFlushing, but the queue and hasPending remain set, so the
                // next Flush processes all of them again.
                pendingSheets.Clear();
                hasPending = false;
            }
            finally
            {
                isFlushing = false;
            }
        }

        /// <summary>
        /// Resets the engine (creating it if needed), then runs two separate passes over all sheets
        /// and header areas so that every sheet has reset its calculation before any sheet's
        /// calculator runs kl().
        /// </summary>
        public void RefreshSheets()
        {
            Names.Reset();
            foreach (Worksheet4 sheet in EnumerateSheets2(true))
            {
                sheet.ResetCalculation();
            }
            foreach (Worksheet4 sheet in EnumerateSheets2(true))
            {
                sheet.Calculator.kl();
            }
        }

        public bool ContainsSheet(string name)
        {
            return ((SpreadsheetDocument)workbook).HasTable(name);
        }

        public CellReference AddSheet(string name, TableArea area, string first, string last, out int start, out int count)
        {
            return ((SpreadsheetDocument)workbook).GetTableRange(name, area, first, last, out start, out count);
        }

        public FormulaSheetBase CreateSnapshot()
        {
            return new RangeCursor(this);
        }

        /// <summary>
        /// A reference that names both a first and a last sheet becomes a MultiAreaReference; any
        /// other reference goes through ReferenceRange.Create with the flag.
        /// </summary>
        public RangeReference RemoveSheet(CellReference reference, bool flag = false)
        {
            if (!string.IsNullOrEmpty(reference.SheetName) && !string.IsNullOrEmpty(reference.LastSheetName))
            {
                return new MultiAreaReference(reference);
            }
            return ReferenceRange.Create(reference, flag);
        }

        /// <summary>
        /// Resolves the name through AddSheet. Only for index 0 does an invalid result become a
        /// CellRange4 carrying a Ref error; for other indexes it is passed on. The end bound is
        /// start + count, so start 5 with count 3 gives 5 and 8.
        /// </summary>
        public RangeReference InsertSheet(int index, string name, TableArea area, string first, string last)
        {
            int start, count;
            CellReference reference = AddSheet(name, area, first, last, out start, out count);
            if (index == 0 && reference.IsInvalid)
            {
                CellRange4 error = new CellRange4(null, true);
                error.OnSetError(CalcError.Ref);
                return error;
            }
            reference.SheetIndex = index;
            return new ExternalReference(index, name, area, first, last, reference, start, start + count);
        }

        /// <summary>
        /// The target is cast to WorksheetCore, so any other IWorkbookModel2 implementation throws
        /// InvalidCastException.
        /// </summary>
        public int MoveSheet(int index, IWorkbookModel2 target)
        {
            return SheetData.SetSheetValue(index, ((WorksheetCore)target).SheetData);
        }

        public void RemapIndexes(bool flag = false)
        {
            // Queued sheets are recalculated first, so the marking below sees their current
            // formula results.
            Flush();
            // One flag per string-table entry; reading Calculation creates the table if it is
            // missing, which the later use of the field depends on.
            bool[] used = new bool[Calculation.Count];
            foreach (Worksheet4 sheet in EnumerateSheets2(true))
            {
                for (int column = 0; column < sheet.ColumnCount; column++)
                {
                    CellValueStore store = sheet.Columns[column];
                    if (store == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < store.TextCount; i++)
                    {
                        used[store.TextIds[i]] = true;
                    }
                    if (store.FormulaCount <= 0)
                    {
                        continue;
                    }
                    // Reset for each column and set only when a formula result holds a string id;
                    // the rewrite pass skips the formula values of columns where it stayed false.
                    store.modified = false;
                    for (int i = 0; i < store.FormulaCount; i++)
                    {
                        CellValue3 value = store.FormulaValues[i];
                        if (value.ValueKind == CellValueType2.Text)
                        {
                            // A text formula result keeps its string id in numberValue, which is
                            // why it is cast to int here.
                            used[(int)value.numberValue] = true;
                            store.modified = true;
                        }
                        else if (value.ValueKind == CellValueType2.Array && value.Matrix != null)
                        {
                            int rows = value.Matrix.GetLength(0);
                            int columns = value.Matrix.GetLength(1);
                            for (int row = 0; row < rows; row++)
                            {
                                for (int col = 0; col < columns; col++)
                                {
                                    CalcValue item = value.Matrix[row, col];
                                    // A negative TextIndex means the item holds no string and is
                                    // not marked.
                                    if (item.Kind == CellValueType2.Text && item.TextIndex >= 0)
                                    {
                                        used[item.TextIndex] = true;
                                        store.modified = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Compact receives the used flags and returns an old-to-new index map, or null. The
            // rich-run and phonetic maps drop unused entries even when the map is null; only the
            // rewrite step is skipped in that case.
            int[] map = stringTable.Compact(used, flag);
            if (richRunMap != null)
            {
                richRunMap.DropUnused(used);
            }
            if (phoneticMap != null)
            {
                phoneticMap.DropUnused(used);
            }
            if (map == null)
            {
                return;
            }

            // Second pass over the same sheets and columns: each stored id is looked up as
            // map[old]. If map[2] is 1, for example, a cell holding id 2 is rewritten to 1, and
            // entries that did not move are left untouched.
            foreach (Worksheet4 sheet in EnumerateSheets2(true))
            {
                for (int column = 0; column < sheet.ColumnCount; column++)
                {
                    CellValueStore store = sheet.Columns[column];
                    if (store == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < store.TextCount; i++)
                    {
                        int oldIndex = store.TextIds[i];
                        int newIndex = map[oldIndex];
                        if (newIndex != oldIndex)
                        {
                            store.TextIds[i] = newIndex;
                        }
                    }
                    if (store.FormulaCount <= 0 || !store.modified)
                    {
                        continue;
                    }
                    for (int i = 0; i < store.FormulaCount; i++)
                    {
                        CellValue3 value = store.FormulaValues[i];
                        if (value.ValueKind == CellValueType2.Text)
                        {
                            int oldIndex = (int)value.numberValue;
                            int newIndex = map[oldIndex];
                            if (newIndex != oldIndex)
                            {
                                // Assigned through the array element rather than through the local
                                // value.
                                store.FormulaValues[i].numberValue = newIndex;
                            }
                        }
                        else if (value.ValueKind == CellValueType2.Array && value.Matrix != null)
                        {
                            CellGrid3 matrix = value.Matrix;
                            int rows = matrix.GetLength(0);
                            int columns = matrix.GetLength(1);
                            for (int row = 0; row < rows; row++)
                            {
                                for (int col = 0; col < columns; col++)
                                {
                                    CalcValue item = matrix[row, col];
                                    if (item.Kind != CellValueType2.Text || item.TextIndex < 0)
                                    {
                                        continue;
                                    }
                                    int oldIndex = item.TextIndex;
                                    int newIndex = map[oldIndex];
                                    if (newIndex != oldIndex)
                                    {
                                        // The old item is replaced by a new default CalcValue
                                        // whose only field set is the new TextIndex.
                                        CalcValue replacement = default(CalcValue);
                                        replacement.TextIndex = newIndex;
                                        matrix[row, col] = replacement;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Collects only the ids that moved; with a map of {0, 1, 1}, for example, changes is
            // {2 → 1}. The maps are updated only when at least one id moved.
            Dictionary<int, int> changes = new Dictionary<int, int>();
            for (int i = 0; i < map.Length; i++)
            {
                if (map[i] != i)
                {
                    changes[i] = map[i];
                }
            }
            if (changes.Count > 0)
            {
                if (richRunMap != null)
                {
                    richRunMap.ApplyMoves(changes);
                }
                if (phoneticMap != null)
                {
                    phoneticMap.ApplyMoves(changes);
                }
            }
        }

        object IIndexedValues.GetObject(int index)
        {
            return Fonts.GetValue(index);
        }

        string IIndexedValues.GetString(int index)
        {
            return Calculation.e(index);
        }

        /// <summary>
        /// A negative index returns false without a lookup; any other index is tested through
        /// FontMetrics.IsReferenceValue on its object-table entry.
        /// </summary>
        public bool GetBool(int index)
        {
            if (index < 0)
            {
                return false;
            }
            return FontMetrics.IsReferenceValue(((IIndexedValues)this).GetObject(index));
        }

        public void SetActiveSheet(RangeReference reference)
        {
            // Only ReferenceRange instances get ApplyUsedRange; other RangeReference kinds are
            // ignored.
            ReferenceRange range = reference as ReferenceRange;
            if (range != null)
            {
                range.ApplyUsedRange();
            }
        }

        /// <summary>
        /// True only when the name, upper-cased with the invariant culture, is a key in
        /// FunctionRegistry.FunctionsByName; for example "sum" is checked as "SUM". Null or empty
        /// names return false.
        /// </summary>
        public bool IsValidSheetName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            return FunctionRegistry.FunctionsByName.ContainsKey(name.ToUpperInvariant());
        }

        /// <summary>
        /// The operand must be a CachedFormula, or the cast throws. The result is a new instance
        /// with the same source, argument list, name and Context.
        /// </summary>
        public Operand ApplyOptions(Operand operand)
        {
            CachedFormula source = (CachedFormula)operand;
            return new CachedFormula(source.Source, source.ArgList, source.GetName()) { Context = source.Context };
        }

        ISheetCollection IWorkbookModel2.Sheets
        {
            get
            {
                // The view is created once and then reused; it reads the sheets live, so later
                // changes to them show through it.
                if (sheetCollectionView == null)
                {
                    sheetCollectionView = new WorksheetCollectionView(this);
                }
                return sheetCollectionView;
            }
        }

        public bool IsCalculating
        {
            get
            {
                return isCalculating;
            }
            set
            {
                isCalculating = value;
            }
        }

        public IWebRequestHandler WebRequestHandler
        {
            get
            {
                return WebRequestHandlers.WebRequestHandler;
            }
        }

        public IAIModelRequestHandler AIModelRequestHandler
        {
            get
            {
                return AIHandlerHolder.Handler;
            }
        }

        /// <summary>
        /// Read-only view over owner.Worksheets alone; sheets in SheetTabs are not part of it. Each
        /// member reads the collection at call time. ContainsSheet compares by reference identity,
        /// and IndexOfSheet passes null to IndexOf when the argument is not a Worksheet4.
        /// </summary>
        private class WorksheetCollectionView : ISheetCollection, IEnumerable<IWorksheet3>, IEnumerable
        {
            private readonly WorksheetCore owner;

            public WorksheetCollectionView(WorksheetCore owner)
            {
                this.owner = owner;
            }

            public bool ContainsSheet(IWorksheet3 sheet)
            {
                foreach (Worksheet4 item in owner.Worksheets)
                {
                    if (ReferenceEquals(item, sheet))
                    {
                        return true;
                    }
                }
                return false;
            }

            public int Count
            {
                get
                {
                    return owner.Worksheets.Count;
                }
            }

            public int IndexOfSheet(IWorksheet3 sheet)
            {
                return owner.Worksheets.IndexOf(sheet as Worksheet4);
            }

            public IWorksheet3 this[int index]
            {
                get
                {
                    return owner.Worksheets[index];
                }
            }

            public IWorksheet3 this[string worksheetName]
            {
                get
                {
                    return owner.Worksheets[worksheetName];
                }
            }

            public IEnumerator<IWorksheet3> GetEnumerator()
            {
                foreach (Worksheet4 sheet in owner.Worksheets)
                {
                    yield return sheet;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                foreach (Worksheet4 sheet in owner.Worksheets)
                {
                    yield return sheet;
                }
            }
        }
    }
}
