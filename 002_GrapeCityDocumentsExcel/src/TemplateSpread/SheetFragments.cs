/*
 * Carries one kind of per-sheet span data along with a template region: a RangeMap of spans whose
 * entries point by index into a value table. CellFragment<T> also carries a single Value read from
 * and written back to the sheet part. CellFragment<T> holds the shared logic, and each subclass
 * only picks the Worksheet2 part it works on, with that part's Values. CommentFragment does the
 * same for hyperlinks kept under sheet.Names. LoadFrom reads from a sheet; CloneFor, ShiftRows,
 * RemapSpans and MergeFrom rework the spans; SaveTo writes them back out.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    /// <summary>
    /// Subclasses supply the sheet part through GetPart, its value table through GetValues, and a
    /// fresh instance of their own type through CreateEmpty for CloneFor.
    /// </summary>
    internal abstract class CellFragment<T> : SheetFragmentBase
    {
        
        /// <summary>
        /// SaveTo reads each entry's ivb as an index into Values.
        /// </summary>
        RangeMap<int> spans;
        
        SheetContext<T> values;
        
        /// <summary>
        /// Taken from the part's d on load and written back only when not null.
        /// </summary>
        T value;
        
public abstract CellFragment<T> CreateEmpty();
        public abstract SheetShiftBase<T> GetPart(Worksheet2 sheet);
        public abstract SheetContext<T> GetValues(Worksheet2 sheet);
        
public RangeMap<int> Spans
        {
            get
            {
                return ((this.spans));
            }
            set
            {
                this.spans = value;
            }
        }
        
public SheetContext<T> Values
        {
            get
            {
                return ((this.values));
            }
            set
            {
                this.values = value;
            }
        }

        
public T Value
        {
            get
            {
                return ((this.value));
            }
            set
            {
                this.value = value;
            }
        }

        
/// <summary>
/// GetPart is called on the sheet here and again in SaveTo, so the subclass decides both where data
/// is read and where it is written.
/// </summary>
public void LoadFrom(Worksheet2 sheet)
        {
            SheetShiftBase<T> part = this.GetPart(sheet);
            this.Spans = part.e.Model.au();
            this.Values = this.GetValues(sheet);
            this.Value = part.d;
        }

        
/// <summary>
/// The clone's spans come from Spans.au() and are passed ranges through ag, while Values and Value
/// are carried over as they are. A null Spans stays null in the clone.
/// </summary>
public SheetFragmentBase CloneFor(CalcOperand ranges)
        {
            CellFragment<T> fragment = this.CreateEmpty();
            if (this.Spans != null)
            {
                fragment.Spans = this.Spans.au();
                fragment.Spans.ag(ranges);
            }
            fragment.Values = this.Values;
            fragment.Value = this.Value;
            return fragment;
        }

        
public void RemapSpans(GrapeCity.Documents.Excel.Template.PageMapper mapper)
        {
            if (this.Spans != null)
            {
                this.Spans = mapper.MapRanges<int>(this.Spans);
            }
        }

        
/// <summary>
/// A null Value leaves the part's d unchanged, and a null Spans stops here. Otherwise each entry of
/// each band adds one CellRange5, built from the entry's iuz and d and the band's ivn and d,
/// holding the table value at the entry's ivb.
/// </summary>
public void SaveTo(Worksheet2 sheet)
        {
            SheetShiftBase<T> part = this.GetPart(sheet);
            if ((object)(this.Value) != null)
            {
                part.d = this.Value;
            }
            if (this.Spans == null)
            {
                return;
            }
            foreach (var rowSpan in this.Spans)
            {
                foreach (var entry in rowSpan.e)
                {
                    T item = this.Values.ValueAt(entry.ivb);
                    part.e.Add(new CellRange5(entry.iuz, rowSpan.ivn, entry.d, rowSpan.d), item);
                }
            }
        }

        
/// <summary>
/// Does nothing when Spans is null.
/// </summary>
public void ShiftRows(int index, int count)
        {
            this.Spans?.ar(index, count);
        }

        
/// <summary>
/// other's spans are joined in through z, or taken over when this fragment has none. Values and
/// Value are taken from other only while this fragment's own are null, so existing ones win.
/// </summary>
public void MergeFrom(SheetFragmentBase other)
        {
            if (this.Spans == null)
            {
                this.Spans = other.Spans;
            }
            else if (other.Spans != null)
            {
                this.Spans.z(other.Spans);
            }
            if (this.Values == null)
            {
                this.Values = (other as CellFragment<T>).Values;
            }
            if ((object)(this.Value) == null)
            {
                this.Value = (other as CellFragment<T>).Value;
            }
        }

        
/// <summary>
/// Overwrites target's Spans, Values and Value with this fragment's, nulls included.
/// </summary>
public void CopyTo(SheetFragmentBase target)
        {
            target.Spans = this.Spans;
            (target as CellFragment<T>).Values = this.Values;
            (target as CellFragment<T>).Value = this.Value;
        }

        
/// <summary>
/// Adds to target's part the settings of source that the change lists call for. Only the first band
/// of each map is used, and nothing is added for a map when its change list is null or empty or
/// when the map's l is true.
/// </summary>
public virtual void MergeSpanChanges(Worksheet3 source, Worksheet3 target, AnchorCollection<int> rowChanges, AnchorCollection<int> columnChanges)
        {
            // The map runs in bands of rows: the row settings (a column of cells) are read from a transposed
            // copy, the column settings (a row of cells) as they stand.
            RangeMap<int> rowMap = this.GetPart(source as Worksheet2).f.Model.au();
            rowMap.Transpose();
            
if (!rowMap.l)
            {
                AnchorCollection<int> spanList = rowMap[0].e;
                AnchorCollection<int> moved = new AnchorCollection<int>(-1, true);
                // Results for all change entries gather in moved before any is written; each moved
                // entry's ivb then picks its value from source's table.
                if (rowChanges?.RunCount > 0)
                {
                    foreach (var entry in rowChanges)
                    {
                        spanList.CopyRunsTo(entry.iuz - entry.ivb, entry.d, entry.iuz, entry.d, moved);
                    }
                }
                if (moved.RunCount > 0)
                {
                    foreach (var entry in moved)
                    {
                        T item = this.GetValues(source as Worksheet2).ValueAt(entry.ivb);
                        this.GetPart(target as Worksheet2).f.Add(new CellRange5(entry.iuz, 0, entry.d, 1), item);
                    }
                }
            }
            RangeMap<int> columnMap = this.GetPart(source as Worksheet2).g.Model.au();
            
if (!columnMap.l)
            {
                AnchorCollection<int> spanList = columnMap[0].e;
                AnchorCollection<int> moved = new AnchorCollection<int>(-1, true);
                if (columnChanges?.RunCount > 0)
                {
                    foreach (var entry in columnChanges)
                    {
                        spanList.CopyRunsTo(entry.iuz - entry.ivb, entry.d, entry.iuz, entry.d, moved);
                    }
                }
                if (moved.RunCount > 0)
                {
                    foreach (var entry in moved)
                    {
                        T item = this.GetValues(source as Worksheet2).ValueAt(entry.ivb);
                        this.GetPart(target as Worksheet2).g.Add(new CellRange5(0, entry.iuz, 1, entry.d), item);
                    }
                }
            }
        }
    }

    internal class ObjectFragment : CellFragment<object>
    {
        
public override CellFragment<object> CreateEmpty()
        {
            return new ObjectFragment();
        }

        
public override SheetShiftBase<object> GetPart(Worksheet2 sheet)
        {
            return sheet.RowOptions;
        }

        
public override SheetContext<object> GetValues(Worksheet2 sheet)
        {
            return this.GetPart(sheet).Values;
        }
    }
    
internal class ObjectTableFragment : CellFragment<object>
    {
        
public override CellFragment<object> CreateEmpty()
        {
            return new ObjectTableFragment();
        }

        
public override SheetShiftBase<object> GetPart(Worksheet2 sheet)
        {
            return sheet.ColumnOptions;
        }

        
public override SheetContext<object> GetValues(Worksheet2 sheet)
        {
            return this.GetPart(sheet).Values;
        }
    }
    
internal class ShapeFragment : CellFragment<CellStyleOptions>
    {
        
public override CellFragment<CellStyleOptions> CreateEmpty()
        {
            return new ShapeFragment();
        }

        
public override SheetShiftBase<CellStyleOptions> GetPart(Worksheet2 sheet)
        {
            return sheet.CellStyles;
        }

        
public override SheetContext<CellStyleOptions> GetValues(Worksheet2 sheet)
        {
            return this.GetPart(sheet).Values;
        }
    }
    
internal class StyleFragment : CellFragment<CellStyle>
    {
        
public override CellFragment<CellStyle> CreateEmpty()
        {
            return new StyleFragment();
        }

        
public override SheetShiftBase<CellStyle> GetPart(Worksheet2 sheet)
        {
            return sheet.CellTypes;
        }

        
public override SheetContext<CellStyle> GetValues(Worksheet2 sheet)
        {
            return this.GetPart(sheet).Values;
        }
    }
    
/// <summary>
/// Keeps hyperlink spans as a RangeMap whose keys index Notes. Both come from members of
/// sheet.Names on load, and saving adds one cloned link per range to sheet.Names.nb.
/// </summary>
internal class CommentFragment : SheetFragmentBase
    {
        
RangeMap<int> spans;
        
System.Collections.Generic.IList<Hyperlink2> notes;
        
public RangeMap<int> Spans
        {
            get
            {
                return ((this.spans));
            }
            set
            {
                this.spans = value;
            }
        }
        
public System.Collections.Generic.IList<Hyperlink2> Notes
        {
            get
            {
                return ((this.notes));
            }
            set
            {
                this.notes = value;
            }
        }

        
public void RemapSpans(GrapeCity.Documents.Excel.Template.PageMapper mapper)
        {
            if (this.Spans != null)
            {
                this.Spans = mapper.MapRanges<int>(this.Spans);
            }
        }

        
/// <summary>
/// Follows the same rule as CellFragment.MergeFrom: other's Notes are taken only when this fragment
/// has none.
/// </summary>
public void MergeFrom(SheetFragmentBase other)
        {
            if (this.Spans == null)
            {
                this.Spans = other.Spans;
            }
            else if (other.Spans != null)
            {
                this.Spans.z(other.Spans);
            }
            if (this.Notes == null)
            {
                this.Notes = (other as CommentFragment).Notes;
            }
        }

        
public void CopyTo(SheetFragmentBase target)
        {
            target.Spans = this.Spans;
            (target as CommentFragment).Notes = this.Notes;
        }

        
/// <summary>
/// The spans come from Spans.au() and are passed ranges through ag, while the Notes list is carried
/// over as it is.
/// </summary>
public SheetFragmentBase CloneFor(CalcOperand ranges)
        {
            CommentFragment fragment = new CommentFragment();
            if (this.Spans != null)
            {
                fragment.Spans = this.Spans.au();
                fragment.Spans.ag(ranges);
            }
            fragment.Notes = this.Notes;
            return fragment;
        }

        
public void LoadFrom(Worksheet2 sheet)
        {
            this.Spans = sheet.Names.nc;
            this.Notes = sheet.Names.nb;
        }

        
public void ShiftRows(int index, int count)
        {
            this.Spans?.ar(index, count);
        }

        
/// <summary>
/// Hyperlink spans do not follow row or column changes.
/// </summary>
public void MergeSpanChanges(Worksheet3 source, Worksheet3 target, AnchorCollection<int> rowChanges, AnchorCollection<int> columnChanges)
        {
        }

        
/// <summary>
/// Each pair from Spans.ay() gives a note index and its ranges, and an index at or beyond
/// Notes.Count is skipped. Every range from ac() gets a fresh Clone of the note with Range set to
/// it, so one note over three ranges adds three links.
/// </summary>
public void SaveTo(Worksheet2 sheet)
        {
            if (this.Spans == null)
            {
                return;
            }
            foreach (var pair in this.Spans.ay())
            {
                if (pair.Key < this.Notes.Count)
                {
                    foreach (var range in pair.Value.ac())
                    {
                        Hyperlink2 link = this.Notes[pair.Key].Clone();
                        link.Range = range;
                        sheet.Names.nb.Add(link);
                    }
                }
            }
        }
    }
    
internal class StringFragment : CellFragment<string>
    {
        
public override CellFragment<string> CreateEmpty()
        {
            return new StringFragment();
        }

        
public override SheetShiftBase<string> GetPart(Worksheet2 sheet)
        {
            return sheet.CellTexts;
        }

        
public override SheetContext<string> GetValues(Worksheet2 sheet)
        {
            return this.GetPart(sheet).Values;
        }

        
/// <summary>
/// Text spans are not carried across row and column changes, because this override does nothing.
/// </summary>
public override void MergeSpanChanges(Worksheet3 source, Worksheet3 target, AnchorCollection<int> rowChanges, AnchorCollection<int> columnChanges)
        {
        }
    }
    
internal class FormulaFragment : CellFragment<ExpressionValue>
    {
        
public override CellFragment<ExpressionValue> CreateEmpty()
        {
            return new FormulaFragment();
        }

        
public override SheetShiftBase<ExpressionValue> GetPart(Worksheet2 sheet)
        {
            return sheet.CellFormats;
        }

        
public override SheetContext<ExpressionValue> GetValues(Worksheet2 sheet)
        {
            return this.GetPart(sheet).Values;
        }
    }
}
