/*
 * Wraps internal workbook model objects in the public interfaces for defined names, calculation
 * and data options, auto filters, icon sets, cell padding and decorations, label options and
 * outline groups. Each wrapper keeps a reference to a model object or collection and reads or
 * writes it on every access. The exceptions are DataOptions, which keeps its own flag, and
 * LabelOptions, which keeps its own format, while ExcelOptions, AutoFilter, Filters and
 * LabelOptions cache child wrappers built on first use. The defined-name wrappers treat hidden
 * entries of the name collection as invisible: counts, lookups, indexing and Clear skip them, and
 * DefinedName's RefersTo, RefersToR1C1 and Comment setters and Delete throw on them. Filter
 * wrappers are built per column on first access and convert stored criteria into public types when
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Exposes one entry of an INameCollection as IName. The entry's FontName serves as the name
    /// and its Color as the comment, and formula reads and writes go through the collection, keyed
    /// by that name.
    /// </summary>
    internal class DefinedName : IName
    {
        public string Name
        {
            get
            {
                return _name.FontName;
            }
            set
            {
                // The comparison is ordinal and case-sensitive, so assigning the same name does
                // nothing, while a change in case alone, such as "Total" to "total", still calls
                // AddLink with the old and new names.
                if (value != _name.FontName)
                    _names.AddLink(_name.FontName, value, false);
            }
        }
        public string RefersTo
        {
            get
            {
                // GetFormula is called with false for the A1 form (the R1C1 getter passes true),
                // and a leading "=" is added. The formula is requested by the current Name, so a
                // rename is picked up.
                return "=" + _names.GetFormula(Name, false, OutputFormat.General, false);
            }
            set
            {
                // Hidden entries, which DefinedNames counts and lookups skip, cannot be given a
                // new formula through this wrapper.
                if (_name.IsHidden)
                    throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionDefinedNameTableName);
                // The formula is written by name through AddHidden with the R1C1 flag false;
                // RefersToR1C1 makes the same call with true.
                _names.AddHidden(Name, value, false, false, false);
            }
        }
        public string RefersToR1C1
        {
            get
            {
                return "=" + _names.GetFormula(Name, true, OutputFormat.General, false);
            }
            set
            {
                if (_name.IsHidden)
                    throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionDefinedNameTableName);
                _names.AddHidden(Name, value, true, false, false);
            }
        }
        public string Comment
        {
            get
            {
                // The comment is written directly on the entry rather than through the collection,
                // unlike the formula setters.
                return _name.Color;
            }
            set
            {
                if (_name.IsHidden)
                    throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionDefinedNameTableName);
                _name.Color = value;
            }
        }

        public void Delete()
        {
            if (_name.IsHidden)
                throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionDefinedNameTableName);
            // The entry is removed first as an object and then by name. If its text still contains
            // LAMBDA in any letter case, the name is then passed to MarkHidden, as
            // DefinedNames.Add does for new names.
            _names.RemoveName(_name);
            _names.Delete(_name.FontName);
            if (_name.Text.IndexOf("LAMBDA", StringComparison.OrdinalIgnoreCase) >= 0)
                _names.MarkHidden(_name.FontName);
        }

        public void FromJson(string json)
        {
            // The JSON string is encoded as UTF-8 into a memory stream so that JsonTokenReader can
            // read it through a StreamReader. The stream is disposed when the serializer call
            // returns.
            using (var stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
            {
                var reader = new JsonTokenReader(new System.IO.StreamReader(stream));
                // The serializer gets this entry and its collection so it can update the entry
                // from the JSON tokens.
                WorkbookJsonSerializer.RenameDefinedName(this._name, this._names, reader);
            }
        }

        public string ToJson()
        {
            var json = JsonWriterFactory.CreateStringWriter();
            // The string writer collects the serialized entry, and ToString returns the text.
            WorkbookJsonSerializer.WriteDefinedName(json, this._name, this._names);
            return json.ToString();
        }

        private readonly CellFormat5 _name;
        private readonly INameCollection _names;

        public DefinedName(CellFormat5 name, INameCollection names)
        {
            _name = name;
            _names = names;
        }
    }

    /// <summary>
    /// Presents the visible (not hidden) entries of an INameCollection as INames. Every member
    /// walks the collection and filters out hidden entries instead of keeping its own list.
    /// </summary>
    internal class DefinedNames : INames
    { 
        public int Count
        {
            get
            {
                // Counted in a full pass on each call; for example, three entries with one hidden
                // give 2.
                int c = 0;
                foreach (var p in _names)
                {
                    if (!p.IsHidden)
                        c++;
                }
                return c;
            }
        }

        public IName Add(string name, string refersTo)
        {
            // The add, the Delete by name and the optional MarkHidden all run inside one
            // calc-engine scope, which is disposed on return or on an exception.
            using (_calcEngine.BeginScope(true, true))
            {
                _names.Add(name, refersTo, false);
                _names.Delete(name);
                // Formulas containing LAMBDA in any case are marked hidden right after the add.
                // They are then skipped by Count, Contains and the indexers, though the returned
                // wrapper still points at the entry.
                if (refersTo.IndexOf("LAMBDA", StringComparison.OrdinalIgnoreCase) >= 0)
                    _names.MarkHidden(name);
                // The wrapper is built from _names[name] after the add, so it refers to the entry
                // the collection now holds under that name.
                return new DefinedName(_names[name], _names);
            }
        }

        public bool Contains(string name)
        {
            foreach (var p in _names)
            {
                // The match ignores case, so "Sales" finds "SALES"; a hidden entry with a matching
                // name still yields false.
                if (string.Equals(p.FontName, name, StringComparison.OrdinalIgnoreCase) && !p.IsHidden)
                    return true;
            }
            return false;
        }

        public IName this[string name]
        {
            get
            {
                // Contains is checked first, so hidden or missing names raise
                // ArgumentOutOfRangeException and never reach the collection's own indexer.
                if (Contains(name))
                    return new DefinedName(_names[name], _names);

                throw new ArgumentOutOfRangeException("name", name, "Name not found.");
            }
        }

        public IName this[int index]
        {
            get
            {
                // The index counts visible entries only, in enumeration order. With entries A, B
                // (hidden) and C, index 0 gives A and index 1 gives C; a negative or too large
                // index never matches and ends in the exception.
                int i = 0;
                foreach (var p in _names)
                {
                    if (p.IsHidden)
                        continue;

                    if (i == index)
                        return new DefinedName(p, _names);

                    i++;
                }

                throw new ArgumentOutOfRangeException("index", index, "Index is out of range.");
            }
        }

        public void Clear()
        {
            // Visible entries are gathered first, as objects for RemoveName and as names for
            // RemoveNames, and removed only after the enumeration has finished. Hidden entries
            // stay.
            HashSet<string> set = new HashSet<string>();
            List<CellFormat5> list = new List<CellFormat5>();
            foreach (var p in _names)
            {
                if (p.IsHidden)
                    continue;

                list.Add(p);
                set.Add(p.FontName);
            }

            foreach (var p in list)
                _names.RemoveName(p);

            _names.RemoveNames(set);
        }

        public void FromJson(string json)
        {
            // Visible names are cleared before reading, so the JSON replaces them rather than
            // merging with them; hidden entries are kept.
            Clear();
            using (var stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
            {
                var reader = new JsonTokenReader(new System.IO.StreamReader(stream));
                WorkbookJsonSerializer.ReadDefinedNames(this._names, reader);
            }
        }

        public string ToJson()
        {
            var json = JsonWriterFactory.CreateStringWriter();
            // Unlike the single-entry writer, this call takes the collection first and the writer
            // second.
            WorkbookJsonSerializer.WriteDefinedNames(this._names, json);
            return json.ToString();
        }

        /// <summary>
        /// Only Add uses the engine, to open its scope.
        /// </summary>
        private readonly ICalcEngine _calcEngine;
        private readonly INameCollection _names;

        public DefinedNames(INameCollection names, ICalcEngine calcEngine)
        {
            _calcEngine = calcEngine;
            _names = names;
        }
    }

    /// <summary>
    /// Creates the formula and data option wrappers on first access and returns the same instances
    /// afterwards, so the flag held inside DataOptions persists across gets.
    /// </summary>
    internal class ExcelOptions : IExcelOptions
    {
        public IFormulaOptions Formulas
        {
            get
            {
                if (_formulas == null)
                    _formulas = new FormulaOptions(_wb);
                return _formulas;
            }
        }
        public IDataOptions Data
        {
            get
            {
                if (_data == null)
                    _data = new DataOptions(_wb);
                return _data;
            }
        }

        internal ExcelOptions(Workbook wb)
        {
            _wb = wb;
        }

        private readonly Workbook _wb;
        private FormulaOptions _formulas;
        private DataOptions _data;
    }

    /// <summary>
    /// Each property reads and writes the workbook model directly on every access and holds no
    /// state of its own. No range checks are made here, so any value given is passed on.
    /// </summary>
    internal class FormulaOptions : IFormulaOptions
    {
        public bool EnableIterativeCalculation
        {
            get
            {
                // Iterative calculation is stored in the model's Formulas.IsTraced flag.
                return _wb.Model.Formulas.IsTraced;
            }
            set
            {
                _wb.Model.Formulas.IsTraced = value;
            }
        }

        public int MaximumIterations
        {
            get
            {
                // The iteration limit maps to Formulas.MaxDepth.
                return _wb.Model.Formulas.MaxDepth;
            }
            set
            {
                _wb.Model.Formulas.MaxDepth = value;
            }
        }

        public double MaximumChange
        {
            get
            {
                // The maximum change maps to Formulas.Tolerance.
                return _wb.Model.Formulas.Tolerance;
            }
            set
            {
                _wb.Model.Formulas.Tolerance = value;
            }
        }

        public CalculationMode CalculationMode
        {
            get
            {
                // CalculationMode reads and writes the Mode of _wb.Model.xz.
                return _wb.Model.xz.Mode;
            }
            set
            {
                _wb.Model.xz.Mode = value;
            }
        }

        internal FormulaOptions(Workbook wb)
        {
            _wb = wb;
        }

        private readonly Workbook _wb;
    }

    /// <summary>
    /// Keeps its own copy of the pivot date/time grouping flag and also writes every assignment to
    /// _wb.Model.xx.
    /// </summary>
    internal class DataOptions : IDataOptions
    {
        public bool AutomaticGroupDateTimeInPivotTable
        {
            get
            {
                // The getter returns the local field, not the model, so a new DataOptions reports
                // true until it is set, whatever the model holds.
                return _automaticGroupDT;
            }
            set
            {
                _automaticGroupDT = value;
                _wb.Model.xx = value;
            }
        }

        internal DataOptions(Workbook wb)
        {
            _wb = wb;
        }

        private readonly Workbook _wb;
        /// <summary>
        /// Defaults to true. Because ExcelOptions caches this instance, the value lasts as long as
        /// that options object.
        /// </summary>
        private bool _automaticGroupDT = true;
    }

    /// <summary>
    /// Presents the auto filter stored on the sheet's SheetDataAccess.Hyperlinks. State is read
    /// from there on each access, except for the Filters and Sort wrappers, which are created once.
    /// </summary>
    internal class AutoFilter : IAutoFilter
    {
        public bool FilterMode
        {
            get
            {
                return this._ws.SheetDataAccess.Hyperlinks.FilterMode;
            }
        }

        public IFilters Filters
        {
            get
            {
                if (_filters == null)
                {
                    // The AutoFilter object current at first access is captured, and later gets
                    // return this same wrapper over it.
                    _filters = new Filters(this._ws, _ws.SheetDataAccess.Hyperlinks.AutoFilter);
                }
                return _filters;
            }
        }

        public IRange Range
        {
            get
            {
                // A new range is built on each read from the auto filter's stored range, with cell
                // selection scope.
                return RangeFactory.CreateFromItem(_ws, _ws.SheetDataAccess.Hyperlinks.AutoFilter.Range, SelectionScope.Cell);
            }
        }

        public ISort Sort
        {
            get
            {
                if (_sort == null)
                {
                    // ConfiguredSort is given the same auto filter object and is cached like
                    // Filters.
                    _sort = new ConfiguredSort(_ws, _ws.SheetDataAccess.Hyperlinks.AutoFilter);
                }
                return _sort;
            }
        }

        public void ApplyFilter()
        {
            // Applying the filter means recalculating the sheet data; no filter state is changed
            // here.
            this._ws.SheetDataAccess.Recalculate();
        }

        /// <summary>
        /// Requires SheetDataAccess to be a Worksheet2; any other type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public void ShowAllData()
        {
            ((Worksheet2)this._ws.SheetDataAccess).ClearFilters();
        }

        public AutoFilter(WorksheetImpl ws)
        {
            this._ws = ws;
        }

        private readonly WorksheetImpl _ws;

        private Filters _filters;
        private ISort _sort;
    }


    /// <summary>
    /// Exposes one IFilter per column of an auto filter range, with Count taken from
    /// _filter.Range.j, and builds the per-column wrappers on the first index access.
    /// </summary>
    internal class Filters : IFilters
    {
        public int Count
        {
            get
            {
                return _filter.Range.j;
            }
        }

        public IFilter this[int index]
        {
            get
            {
                // The index is checked against the current Count before the list is built, so an
                // out-of-range index never triggers the build.
                if (index < 0 || index >= Count)
                    throw new System.ArgumentOutOfRangeException("index", index, "Index is out of range.");

                // The list is built once: one Filter2 per column, then each stored filter column
                // is placed at its ColumnIndex. For a 3-column range with items for columns 0 and
                // 2, slot 1 keeps a null Column, so its On is false and its Criteria1 throws.
                if (_fs == null)
                {
                    _fs = new List<Filter2>();
                    for (int i = 0, c = _filter.Range.j; i < c; i++)
                    {
                        _fs.Add(new Filter2(this._ws));
                    }

                    // A ColumnIndex outside 0 to Count-1 makes the list indexer throw
                    // ArgumentOutOfRangeException.
                    foreach (var fc in _filter.Items)
                    {
                        _fs[fc.ColumnIndex].Column = fc;
                    }
                }
                return _fs[index];
            }
        }

        public Filters(WorksheetImpl ws, AutoFilterColumn f)
        {
            _ws = ws;
            _filter = f;
        }

        private readonly AutoFilterColumn _filter;
        private IList<Filter2> _fs;
        private readonly WorksheetImpl _ws;
    }


    internal partial class Filter2 : IFilter, IFormatTarget
    {
        /// <summary>
        /// Filter2 reads one auto-filter column. This is the stored FilterColumn, set by Filters,
        /// and it is null when the column has no filter entry.
        /// </summary>
        public FilterColumn Column
        {
            get => _filterBase;
            set => _filterBase = value;
        }
        public object Criteria1
        {
            get
            {
                // The criteria and Operator throw InvalidOperationException when there is no
                // column or no filter on it; On checks the same condition without throwing.
                if (_filterBase == null || _filterBase.Filter == null)
                    throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionFilterNoFilter);
                // The first criterion is stored in Filter.qz and passed through convert; Criteria2
                // does the same with Filter.ra.
                return convert(_filterBase.Filter.qz);
            }
        }

        public object Criteria2
        {
            get
            {
                if (_filterBase == null || _filterBase.Filter == null)
                    throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionFilterNoFilter);
                return convert(_filterBase.Filter.ra);
            }
        }

        /// <summary>
        /// Turns a stored criterion into a public value. Icon specs become Icon2, theme colors
        /// become System.Drawing.Color resolved through the workbook, a SortFormat becomes an
        /// InteriorImpl over this filter, and a value set of a ValuesFilter may collapse to one
        /// string. Any other value is returned unchanged.
        /// </summary>
        private object convert(object value)
        {
            if (value is IconSetSpec)
            {
                var spec = (IconSetSpec)value;
                value = new Icon2(spec.Icon, spec.IconIndex);
            }
            else if (value is ThemeColor2)
            {
                var color = (ThemeColor2)value;
                value = (System.Drawing.Color)ToColor(color);
            }
            else if (value is SortFormat)
            {
                // InteriorImpl receives this object as its IFormatTarget, so reads and writes of
                // the interior go through GetStyle and ApplyStyle below.
                value = new InteriorImpl(this);
            }
            else if (_filterBase.Filter is ValuesFilter && value is System.Collections.Generic.HashSet<object>)
            {
                var valuesFilter = _filterBase.Filter as ValuesFilter;
                var set = (System.Collections.Generic.HashSet<object>)value;
                // Blanks are represented by the "=" entry.
                if (valuesFilter.IncludeBlanks)
                    set.Add("=");

                // A single value is returned as a string with a leading "=": {"5"} gives "=5",
                // {"=x"} stays "=x", and an empty set with IncludeBlanks gives "=". Two or more
                // values, such as {"5"} plus blanks, come back as the set.
                if (set.Count == 1)
                {
                    string s = set.First().ToString();
                    if (!s.StartsWith("=", StringComparison.Ordinal))
                        s = "=" + s;
                    value = s;
                }
            }
            return value;
        }

        public bool On
        {
            get
            {
                return _filterBase != null && _filterBase.Filter != null;
            }
        }

        public AutoFilterOperator Operator
        {
            get
            {
                if (_filterBase == null || _filterBase.Filter == null)
                    throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionFilterNoFilter);
                // The operator is read from Filter.rb after the same no-filter check.
                return _filterBase.Filter.rb;
            }
        }

        /// <summary>
        /// The parent workbook serves as the culture provider for the IFormatTarget contract.
        /// </summary>
        public ICultureProvider Engine
        {
            get
            {
                return _ws.ParentWorkbook;
            }
        }

        public Filter2(WorksheetImpl ws)
        {
            _ws = ws;
        }

        /// <summary>
        /// Only a color filter whose first criterion is a SortFormat takes a style. For that
        /// filter, pv.Fill is added to the SortFormat, FormatIndex is reset to -1 and the sheet is
        /// recalculated. Other filters ignore the call once the no-filter check passes.
        /// </summary>
        public void ApplyStyle(CellFormat4 pv, bool b = true)
        {
            if (_filterBase == null || _filterBase.Filter == null)
                throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionFilterNoFilter);
            if (_filterBase.Filter is ColorFilter && _filterBase.Filter.qz is SortFormat)
            {
                ((SortFormat)_filterBase.Filter.qz).Add(pv.Fill, true);
                ((ColorFilter)_filterBase.Filter).FormatIndex = -1;
                _ws.SheetDataAccess.Recalculate();
            }
        }

        /// <summary>
        /// Returns a CellFormat4 whose only applied part is the Fill, holding the color filter's
        /// SortFormat itself; for other filter kinds it returns null.
        /// </summary>
        public CellFormat4 GetStyle()
        {
            if (_filterBase == null || _filterBase.Filter == null)
                throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionFilterNoFilter);

            CellFormat4 pv = null;
            if (_filterBase.Filter is ColorFilter && _filterBase.Filter.qz is SortFormat)
            {
                SortFormat pt = (SortFormat)_filterBase.Filter.qz;
                pv = new CellFormat4();
                pv.Fill = pt;
                pv.appliedFlags = StyleParts.Fill;
            }
            return pv;
        }

        /// <summary>
        /// Left empty; the IFormatTarget contract requires it.
        /// </summary>
        public void ClearTarget(BorderSides sides)
        {
        }

        /// <summary>
        /// Theme colors are resolved by the parent workbook's GetModelStyle; convert uses this for
        /// ThemeColor2 criteria.
        /// </summary>
        public ColorValue ToColor(ThemeColor2 v)
        {
            return _ws.ParentWorkbook.GetModelStyle(v);
        }

        FilterColumn _filterBase;
        readonly WorksheetImpl _ws;
    }

    /// <summary>
    /// Hands out icon set wrappers by type or by name. Each access creates a new IconSet, and these
    /// compare equal by type.
    /// </summary>
    internal class IconSets2 : IIconSets
    {
        /// <summary>
        /// Count is the number of preset entries in IconSetCatalog and does not depend on any
        /// workbook.
        /// </summary>
        public int Count => IconSetCatalog.Presets.Length;

        public IIconSet this[IconSetType index]
        {
            get
            {
                // The public enum is cast to the internal IconSetType2 by numeric value, with no
                // range check.
                return new IconSet((IconSetType2)index);
            }
        }

        public IIconSet this[string Index]
        {
            // The string is mapped to an icon set type through IconSetCatalog.ParseIconSet, and the cast
            // follows that result without a range check.
            get => new IconSet((IconSetType2)IconSetCatalog.ParseIconSet(Index));
        }
    }

    /// <summary>
    /// A value wrapper over an icon set type. Count and icons come from IconSetCatalog, and
    /// equality and the hash code use only the type, so two instances for the same type are
    /// interchangeable as dictionary keys.
    /// </summary>
    internal class IconSet : IIconSet
    {
        internal IconSetType2 iconSetType;

        public IconSet(IconSetType2 iconSetType)
        {
            this.iconSetType = iconSetType;
        }

        public int Count
        {
            // Looked up in the catalog on each call.
            get { return IconSetCatalog.GetItems(iconSetType).Length; }
        }

        public IconSetType ID
        {
            get { return (IconSetType)iconSetType; }
            // Setting ID changes the type in place, which changes Equals and GetHashCode, so an
            // instance in use as a hash key must not be changed.
            set { iconSetType = (IconSetType2)value; }
        }

        public IIcon this[int index]
        {
            get
            {
                // The index is not checked against Count; the Icon2 simply records the type and
                // the index.
                return new Icon2(iconSetType, index);
            }
        }

        public IconSet Clone()
        {
            return new IconSet(iconSetType);
        }

        public override bool Equals(object obj)
        {
            IconSet that = obj as IconSet;
            if (that == null)
                return false;

            return iconSetType == that.iconSetType;
        }

        public override int GetHashCode()
        {
            return iconSetType.GetHashCode();
        }
    }


    /// <summary>
    /// An immutable pair of icon set type and index. Parent builds a new IconSet on each call,
    /// equal to any other IconSet for the same type.
    /// </summary>
    internal class Icon2 : IIcon
    {
        public int Index
        {
            get
            {
                return _index;
            }
        }

        public IIconSet Parent
        {
            get
            {
                return new IconSet(_iconSetType);
            }
        }

        public IconSetType2 IconSetType
        {
            get { return _iconSetType; }
        }

        public Icon2(IconSetType2 iconSetType, int index)
        {
            _iconSetType = iconSetType;
            _index = index;
        }

        public Icon2 Clone()
        {
            return new Icon2(_iconSetType, _index);
        }

        readonly IconSetType2 _iconSetType;
        readonly int _index;

        public override bool Equals(object obj)
        {
            Icon2 that = obj as Icon2;
            if (that == null)
                return false;

            return _iconSetType == that._iconSetType && _index == that._index;
        }

        public override int GetHashCode()
        {
            // The hash combines both fields with XOR, consistent with Equals comparing both.
            return _iconSetType.GetHashCode() ^ _index.GetHashCode();
        }
    }

    /// <summary>
    /// A public read-only view of a PaddingParser. The four sides are read from it on each access,
    /// and there are no public setters.
    /// </summary>
    public class CellPadding : ICellPadding
    {
        private PaddingParser _padding;

        internal PaddingParser Padding
        {
            get { return _padding; }
            set { _padding = value; }
        }

        public int Left { 
            get => _padding.Left; 
        }

        public int Right { 
            get => _padding.Right; 
        }

        public int Top
        {
            get => _padding.Top;
        }

        public int Bottom
        {
            get => _padding.Bottom;
        }

        public CellPadding(int all)
        {
            _padding = new PaddingParser(all);
        }

        /// <summary>
        /// The arguments run top, right, bottom, left, clockwise from the top, and are passed to
        /// PaddingParser in that order.
        /// </summary>
        public CellPadding(int top, int right, int bottom, int left)
        {
            _padding = new PaddingParser(top, right, bottom, left);
        }

        internal CellPadding(PaddingParser padding)
        {
            Padding = padding;
        }
    }


    /// <summary>
    /// A public corner fold over a CornerFold2 record that stores the color as a hex string in e,
    /// the position as an int in f and the size in d.
    /// </summary>
    public class CornerFold : ICornerFold
    {
        private CornerFold2 _cornerFold;

        public CornerFold(System.Drawing.Color color, CornerPosition position, int size)
        {
            _cornerFold = new CornerFold2
            {
                e = CornerFold.ToHex(color),
                f = (int)position,
                d = size
            };
        }

        internal CornerFold(CornerFold2 cornerFold)
        {
            _cornerFold = cornerFold;
        }

        public System.Drawing.Color Color
        {
            get { return ColorUtilities.StringToColor(_cornerFold.e); }
            internal set { _cornerFold.e = ToHex(value); }
        }

        public CornerPosition Position
        {
            get
            {
                // A missing position reads as CornerPosition.None, and a missing size reads as 0.
                return _cornerFold.f != null ? (CornerPosition)_cornerFold.f.Value : CornerPosition.None;
            }
            internal set { _cornerFold.f = (int)value; }
        }

        public int Size
        {
            get { return _cornerFold.d != null ? (int)_cornerFold.d.Value : 0; }
            internal set { _cornerFold.d = value; }
        }
        /// <summary>
        /// Opaque colors give #rrggbb and others append the alpha last as #rrggbbaa, all in
        /// lowercase: opaque red is "#ff0000", and red with alpha 128 is "#ff000080".
        /// CellDecoration uses the same conversion.
        /// </summary>
        internal static string ToHex(System.Drawing.Color color)
        {
            if (color.A == 255)
                return $"#{color.R:x2}{color.G:x2}{color.B:x2}";
            return $"#{color.R:x2}{color.G:x2}{color.B:x2}{color.A:x2}";
        }
    }

    /// <summary>
    /// A public icon over an IconImage record holding the source in e, the width in f, the height
    /// in g and the position in h.
    /// </summary>
    public class CellDecorationIcon : ICellDecorationIcon
    {
        IconImage icon;

        public CellDecorationIcon(string src, int width, int height, IconPosition position)
        {
            this.icon = new IconImage
            {
                e = src,
                f = width,
                g = height,
                h = (int)position,
            };
        }

        internal CellDecorationIcon(IconImage icon)
        {
            this.icon = icon;
        }

        public string Src
        {
            get { return icon.e; }
            internal set { icon.e = value; }
        }

        public int Width
        {
            // An unset width or height reads as 12, and an unset position reads as value 0.
            get => (int)(icon.f ?? 12);
            internal set => icon.f = value;
        }

        public int Height
        {
            get => (int)(icon.g ?? 12);
            internal set => icon.g = value;
        }

        public IconPosition Position
        {
            get => (IconPosition)(icon.h ?? 0);
            internal set => icon.h = (int)value;
        }
    }

    /// <summary>
    /// Holds a corner fold and a list of icons in a BorderSource. The public constructors copy the
    /// given interface values into new model records instead of keeping the passed objects.
    /// </summary>
    public class CellDecoration : ICellDecoration
    {
        internal BorderSource style;

        public CellDecoration(ICornerFold cornerFold, IReadOnlyList<ICellDecorationIcon> icons)
        {
            style = new BorderSource();
            // A null corner fold leaves style.CornerFold unset, so the CornerFold getter returns
            // null.
            if (cornerFold != null)
            {
                style.CornerFold = new CornerFold2
                {
                    e = Excel.CornerFold.ToHex(cornerFold.Color),
                    f = (int)cornerFold.Position,
                    d = cornerFold.Size
                };
            }
            if (icons != null)
            {
                System.Collections.Generic.List<IconImage> c = new System.Collections.Generic.List<IconImage>();
                foreach (var icon in icons)
                {
                    // Null icons are kept as null entries so the remaining icons keep their
                    // positions in the list.
                    if (icon != null)
                    {
                        c.Add(new IconImage
                        {
                            e = icon.Src,
                            f = icon.Width,
                            g = icon.Height,
                            h = (int)icon.Position
                        });
                    }
                    else
                    {
                        c.Add(null);
                    }
                }
                style.Icons = c;
            }
        }

        /// <summary>
        /// These convenience constructors pass null for the missing part.
        /// </summary>
        public CellDecoration(ICornerFold cornerFold) : this(cornerFold, null)
        {
        }

        public CellDecoration(IReadOnlyList<ICellDecorationIcon> icons) : this(null, icons)
        {
        }

        internal CellDecoration(BorderSource style)
        {
            this.style = style;
        }

        public ICornerFold CornerFold
        {
            get
            {
                if (style?.CornerFold == null)
                    return null;
                // A new CornerFold wrapper is returned over the stored CornerFold2 on each read.
                return new CornerFold(style.CornerFold);
            }
            internal set
            {
                if (style == null)
                    style = new BorderSource();

                // The setter copies the value's color, position and size rather than storing the
                // object.
                style.CornerFold = new CornerFold2
                {
                    e = Excel.CornerFold.ToHex(value.Color),
                    f = (int)value.Position,
                    d = value.Size
                };
            }
        }

        public IReadOnlyList<ICellDecorationIcon> Icons
        {
            get
            {
                // Returns null when no icons are stored; otherwise a new list of wrappers is built
                // on each read.
                if (style?.Icons == null)
                    return null;
                var icons = new List<ICellDecorationIcon>();
                foreach (var icon in style.Icons)
                {
                    icons.Add(new CellDecorationIcon(icon));
                }
                return icons;
            }
            internal set
            {
                if (style == null)
                    style = new BorderSource();

                var icons = new List<IconImage>();
                foreach (var icon in value)
                {
                    icons.Add(new IconImage
                    {
                        e = icon.Src,
                        f = icon.Width,
                        g = icon.Height,
                        h = (int)icon.Position
                    });
                }
                style.Icons = icons;
            }
        }
    }

    internal partial class LabelOptions : ILabelOptions, IFormatTarget
    {
        /// <summary>
        /// LabelOptions edits a label style record in place: its setters write to style and then
        /// call context.j(). The font field holds the LabelFont created on first access, and
        /// options holds the CellFormat4 that GetStyle returns and ApplyStyle merges into.
        /// </summary>
        internal IFont font;
        internal AutoIo.WorksheetStyles.LabelOptions style;
        internal RangeImpl context;
        internal CellFormat4 options;

        internal LabelOptions(AutoIo.WorksheetStyles.LabelOptions style, RangeImpl context)
        {
            this.style = style;
            this.context = context;
            // style.h is converted once, here. With no style or no font, the converted font is
            // null, and ApplyStyle fills in a default later.
            options = new CellFormat4 { Font = style?.h?.ToCellFont() };
        }

        public LabelAlignment Alignment
        {
            get
            {
                // An unset alignment reads as topLeft.
                if (style.f == null)
                    return LabelAlignment.topLeft;
                return (LabelAlignment)style.f.Value;
            }
            set
            {
                style.f = (int)value;
                context.j();
            }
        }

        public LabelVisibility Visibility
        {
            get
            {
                // An unset visibility reads as auto. The stored form is converted with
                // ElementModel.ToInt and written back with ElementModel.FromInt.
                if (style.g == null)
                    return LabelVisibility.auto;
                return (LabelVisibility)ElementModel.ToInt(style.g);
            }
            set
            {
                style.g = ElementModel.FromInt((int)value);
                context.j();
            }
        }

        public System.Drawing.Color ForeColor
        {
            get
            {
                // The string stored in style.i is parsed as a ThemeColor2 and resolved through the
                // workbook before the cast to System.Drawing.Color.
                var v = ThemeColor2.Parse(style.i);
                return (System.Drawing.Color)ToColor(v);
            }
            set
            {
                // The new color is wrapped as an RGB ThemeColor2 with all components, then written
                // as an RGB string built from its value and tint.
                ThemeColor2 v = new ThemeColor2 { Kind = ColorKind.RGB, Value = ((ColorValue)value).fl, Flags = ColorComponents.All };
                string val = StyleConverter3.ToRgbString(ColorValue.b(v.Value), v.Tint);
                style.i = val;
                context.j();
            }
        }

        public IFont Font
        {
            get
            {
                // Created once. LabelFont's constructor also fills style.h with a Calibri 11
                // default when no font is stored.
                if (font == null)
                    font = new LabelFont(this.style, this.context);
                return font;
            }
        }

        public Margin Margin
        {
            get
            {
                // With no stored margin, the getter returns Margin(0). Otherwise the stored text
                // is read through Margin.a, and the setter stores m.b.ToString().
                if (style.j == null)
                    return new Margin(0);
                return Margin.a(style.j);
            }
            set
            {
                Margin m = value;
                style.j = m.b.ToString();
                context.j();
            }
        }

        public ICultureProvider Engine
        {
            get
            {
                return this.context.br_.ParentWorkbook;
            }
        }

        public void ApplyStyle(CellFormat4 pv, bool b = true)
        {
            // When b is false, pv is compacted before its font is merged.
            if (!b)
                pv.Compact();

            // options.Font is null when the style had no font at construction; it then starts from
            // the same Calibri 11 default that LabelFont uses before merging.
            if (options.Font == null)
                options.Font = new AutoIo.Styles.FontInfo2 { g = 11.0, h = new string[] { "Calibri" } }.ToCellFont();
            // The incoming font is merged into options.Font using the same flag b, and then
            // context.j() is called.
            options.Font.Add(pv.Font, b);
            context.j();
        }

        public CellFormat4 GetStyle()
        {
            return options;
        }

        public void ClearTarget(BorderSides sides)
        {
        }

        public ColorValue ToColor(ThemeColor2 v)
        {
            return context.br_.ParentWorkbook.GetModelStyle(v);
        }

        /// <summary>
        /// Only Bold, Italic, Name and Size are backed by the label's font record; every other
        /// IFont member returns a fixed value and ignores assignments.
        /// </summary>
        private class LabelFont : IFont
        {
            private RangeImpl _context;
            AutoIo.WorksheetStyles.LabelOptions _style;

            public LabelFont(AutoIo.WorksheetStyles.LabelOptions style, RangeImpl context)
            {
                _style = style;
                if (_style.h == null)
                    _style.h = new AutoIo.Styles.FontInfo2 { g = 11.0, h = new string[] { "Calibri" } };
                _context = context;
                // j is called on the context once at construction, after any default font has been
                // stored.
                _context.j();
            }

            private AutoIo.Styles.FontInfo2 CurrentFont
            {
                get
                {
                    // Recreates the Calibri 11 default if style.h was cleared after construction.
                    if (_style.h == null)
                    {
                        _style.h = new AutoIo.Styles.FontInfo2 { g = 11.0, h = new string[] { "Calibri" } };
                    }
                    return _style.h;
                }
            }

            public bool Bold { get { return CurrentFont.f; } set { CurrentFont.f = value; _context.j(); } }
            public bool Italic { get { return CurrentFont.e; } set { CurrentFont.e = value; _context.j(); } }
            /// <summary>
            /// Name reads and writes the first entry of the font-name array; any other entries are
            /// left as they are.
            /// </summary>
            public string Name { get { return CurrentFont.h[0]; } set { CurrentFont.h[0] = value; _context.j(); } }
            public double Size { get { return CurrentFont.g; } set { CurrentFont.g = value; _context.j(); } }
            public bool Strikethrough { get { return false; } set { } }
            public bool Subscript { get { return false; } set { } }
            public bool Superscript { get { return false; } set { } }
            public double TintAndShade { get { return 0; } set { } }
            public ThemeColor ThemeColor { get { return ThemeColor.None; } set { } }
            public UnderlineType Underline { get { return UnderlineType.None; } set { } }
            public ThemeFont ThemeFont { get { return ThemeFont.None; } set { } }
            public System.Drawing.Color Color { get { return System.Drawing.Color.Empty; } set { } }
            public int ColorIndex { get { return 0; } set { } }
        }
    }

    /// <summary>
    /// Maps outline settings onto the sheet data: the summary column side is kept in
    /// ProtectDrawingObjects and the summary row side in ProtectContents. Group trees are read from
    /// the row and column outline collections.
    /// </summary>
    internal class Outline2 : IOutline
    {
        public SummaryColumn SummaryColumn
        {
            get
            {
                // True reads as Right and false as Left; the setter ignores values other than
                // Right and Left.
                if (this._ws.SheetDataAccess.ProtectDrawingObjects)
                    return SummaryColumn.Right;
                return SummaryColumn.Left;
            }
            set
            {
                switch (value)
                {
                    case SummaryColumn.Right:
                        this._ws.SheetDataAccess.ProtectDrawingObjects = true;
                        break;
                    case SummaryColumn.Left:
                        this._ws.SheetDataAccess.ProtectDrawingObjects = false;
                        break;
                }
            }
        }

        public SummaryRow SummaryRow
        {
            get
            {
                // True reads as Below and false as Above; the setter ignores other values.
                if (_ws.SheetDataAccess.ProtectContents)
                    return SummaryRow.Below;
                return SummaryRow.Above;
            }
            set
            {
                switch (value)
                {
                    case SummaryRow.Below:
                        _ws.SheetDataAccess.ProtectContents = true;
                        break;
                    case SummaryRow.Above:
                        _ws.SheetDataAccess.ProtectContents = false;
                        break;
                }
            }
        }

        public System.Collections.Generic.List<IGroupInfo> RowGroupInfo
        {
            get
            {
                List<IGroupInfo> list = new List<IGroupInfo>();
                // Only level-1 nodes are returned; deeper groups are reached through each
                // GroupInfo's Children.
                foreach (var info in _ws.SheetDataAccess.Rows.ak)
                {
                    if (info.Level == 1)
                        list.Add(new GroupInfo(info));
                }
                return list;
            }
        }

        public System.Collections.Generic.List<IGroupInfo> ColumnGroupInfo
        {
            get
            {
                List<IGroupInfo> list = new List<IGroupInfo>();
                // Columns are read through a cast to Worksheet2, which throws InvalidCastException
                // for other sheet types; rows need no cast.
                foreach (var info in ((Worksheet2)_ws.SheetDataAccess).Columns.ak)
                {
                    if (info.Level == 1)
                        list.Add(new GroupInfo(info));
                }
                return list;
            }
        }

        public void ShowLevels(int rowLevel = 0, int colLevel = 0)
        {
            // The levels are passed to the sheet's ResetCell (each axis's ToggleGroupsAt) minus one, so the default 0 becomes -1; for example
            // rowLevel 2 is sent as 1. A change notification is raised afterwards.
            this._ws.SheetDataAccess.ResetCell(rowLevel - 1, colLevel - 1);
            this._ws.ParentWorkbook.RaiseChanged();
        }

        public Outline2(WorksheetImpl ws)
        {
            this._ws = ws;
        }

        private readonly WorksheetImpl _ws;
    }

    /// <summary>
    /// A live wrapper over a RowOutline node, used for both row and column groups. Its properties
    /// read the node on each access, and Collapse and Expand act on the node directly.
    /// </summary>
    internal class GroupInfo : IGroupInfo
    {
        public int StartIndex
        {
            get => _node.Start;
        }          

        public int EndIndex
        {
            get => _node.End;
        }          

        public int Level
        {
            get => _node.Level;
        }        
             
        public bool IsCollapsed
        {
            get => _node.IsCollapsed;
        }

        public IGroupInfo Parent
        {
            get
            {
                // A top-level node has no parent and yields null; otherwise a new wrapper is made.
                if (this._node.Parent != null)
                    return new GroupInfo(this._node.Parent);
                return null;
            }
        }

        public System.Collections.Generic.List<IGroupInfo> Children
        {
            get
            {
                // A node without children gives null rather than an empty list.
                if (_node.Children == null || _node.Children.Count == 0)
                    return null;

                var list = new List<IGroupInfo>();
                foreach (var r in _node.Children)
                {
                    list.Add(new GroupInfo(r));
                }
                return list;
            }
        }

        public void Collapse()
        {
            _node.Collapse();
        }

        public void Expand()
        {
            // Expand passes true to the node's Expand.
            _node.Expand(true);
        }

        private RowOutline _node;

        public GroupInfo(RowOutline node)
        {
            _node = node;
        }
    }
}
