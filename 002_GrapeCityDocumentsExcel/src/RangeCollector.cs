/*
 * Works out which cells one formula target reads and, in the other direction, which of the
 * target's own cells are affected when given cells change. The target formula's tree is walked
 * recursively, following defined names with a visited set against cycles. The references found are
 * deduplicated and grouped per worksheet into absolute ranges, offset ranges and relative
 * rectangles, cached in Regions. BuildResults and GetSheetResult project those groups forward from
 * AllCells, while GetVisibleArea maps changed cells back onto AllCells. ClearCache drops both
 * caches, and CloneForSheet carries them over to another sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel;

internal class RangeCollector
{
    /// <summary>
    /// Built on first read of Regions and reset to null by ClearCache.
    /// </summary>
    private IList<SheetRangeSet>? regions = null;
    /// <summary>
    /// Built by GetSheetResult from AllCells; ClearCache resets it, but changing AllCells alone
    /// does not.
    /// </summary>
    private IList<DependencyEntry>? results = null;
    public int SheetIndex;
    public FormulaTarget Target;
    public Worksheet2 Sheet;
    public bool IsCloned = false;
    public IList<SheetRangeSet> Regions
    {
        get
        {
            regions ??= this.BuildRegions();
            return regions;
        }
    }

    /// <summary>
    /// The target's own cells: the starting point for BuildResults and the bound used by
    /// GetVisibleArea when a change touches the whole target.
    /// </summary>
    public CellRange3 AllCells = new CellRange3();
    public RangeCollector(int sheetIndex, FormulaTarget target, Worksheet2 sheet) { SheetIndex = sheetIndex; Target = target; Sheet = sheet; }
    /// <summary>
    /// Besides the two local caches, resets arrayDependents on the SheetCalcCache of every sheet in
    /// the workbook, so array dependencies are rebuilt as well.
    /// </summary>
    public void ClearCache() { regions = null; results = null; foreach (Worksheet2 sheet in Sheet.Workbook.cz) ((SheetCalcCache)sheet.dn).arrayDependents = null; }
    /// <summary>
    /// Groups each distinct reference by the sheets it names, creating one SheetRangeSet per sheet
    /// on first use; the order of the returned list follows the dictionary's values.
    /// </summary>
    private IList<SheetRangeSet> BuildRegions()
    {
        Dictionary<Worksheet2, SheetRangeSet> bySheet = new Dictionary<Worksheet2, SheetRangeSet>();
        foreach (CellResult reference in this.CollectReferences())
        {
            // Only references whose iwd is zero or less are placed into regions; the rest are
            // ignored here.
            if (reference.iwd <= 0)
            {
                foreach (string sheetName in this.GetSheetNames(reference.iwe, reference.iwf))
                {
                    Worksheet2 sheet = Sheet.Workbook.cz[sheetName];
                    // A sheet name that no longer resolves is skipped rather than failing the
                    // whole build.
                    if (sheet != null)
                    {
                        SheetRangeSet? set = null;
                        if (!bySheet.TryGetValue(sheet, out set))
                            bySheet.Add(sheet, set = new SheetRangeSet { jst = sheet });
                        CellRange range = default(CellRange);
                        // References with q set, or with r set and both the Row and Column flags
                        // in iwg, become fixed ranges; every other reference becomes a
                        // RelativeRect.
                        if (reference.q || reference.r && (reference.iwg & CellResultKind.Row) == CellResultKind.Row && (reference.iwg & CellResultKind.Column) == CellResultKind.Column)
                        {
                            range.g = reference.m;
                            range.h = reference.n;
                            // Converts inclusive end coordinates to counts: with m=2, o=5 the
                            // range gets g=2 and i=4; with n=3, p=4 it gets h=3 and j=2.
                            range.i = reference.o - range.g + 1;
                            range.j = reference.p - range.h + 1;
                            // Ranges with q go to c, which BuildResults adds as they stand and
                            // GetVisibleArea treats as hitting the whole target; the others go to
                            // b as offsets.
                            if (reference.q)
                                set.c.Add(range);
                            else
                                set.b.Add(range);
                        }
                        else
                        {
                            // Ends are stored one past the inclusive end, so o=5 gives d=6.
                            RelativeRect rect = new RelativeRect { a = reference.n, c = reference.m, b = reference.p + 1, d = reference.o + 1 };
                            // Each flag is the negation of the reference's own flag; BuildResults
                            // keeps a bound as stored when its flag is true and adds the target
                            // cell position when it is false.
                            rect.e = !reference.t;
                            rect.f = !reference.w;
                            rect.g = !reference.s;
                            rect.h = !reference.v;
                            set.d.Add(rect);
                        }
                    }
                }
            }
        }
        return bySheet.Values.ToList();
    }
    /// <summary>
    /// With no last name, yields the first name unchecked; otherwise yields every sheet name from
    /// first to last by sheet position, inclusive.
    /// </summary>
    private IEnumerable<string> GetSheetNames(string first, string last)
    {
        if (last == null)
        {
            yield return first;
            yield break;
        }
        int firstIndex = Sheet.Workbook.cz.er(Sheet.Workbook.cz[first]);
        int lastIndex = Sheet.Workbook.cz.er(Sheet.Workbook.cz[last]);
        // If either name is unknown, or first sits after last, nothing is yielded.
        if (firstIndex != -1 && lastIndex != -1)
            for (int index = firstIndex; index <= lastIndex; ++index)
                yield return Sheet.Workbook.cz[index].Name;
    }
    private IEnumerable<CellResult> CollectReferences()
    {
        // The set removes duplicates by CellResult equality, so a cell read many times produces
        // one region entry.
        HashSet<CellResult> references = new HashSet<CellResult>();
        FormulaTarget target = Target;
        foreach (CellResult reference in this.CollectFromFormula(target.t, Sheet, null)) references.Add(reference);
        return references;
    }
    private IEnumerable<CellResult> CollectFromName(Worksheet2 sheet, DefinedName name, HashSet<DefinedName>? visited = null)
    {
        if (name != null)
        {
            // A name reached straight from the target formula starts its own set, which is then
            // shared down that chain of expansion, so a cycle of names stops at the first repeat.
            visited ??= new HashSet<DefinedName>();
            if (!visited.Contains(name))
            {
                visited.Add(name);
                foreach (CellResult reference in this.CollectFromFormula(name.p as Formula2, sheet, visited))
                    yield return reference;
            }
        }
    }
    private IEnumerable<CellResult> CollectFromFormula(Formula2 formula, Worksheet2 sheet, HashSet<DefinedName>? visited)
    {
        if (formula != null)
        {
            foreach (CellResult found in this.CollectFromNode(formula.m, sheet, visited, false))
            {
                CellResult reference = found;
                // References with ab set are dropped before the sheet name is filled in.
                if (reference.ab)
                    continue;
                // An unqualified reference defaults to the sheet the formula is evaluated on; for
                // a name expanded through a qualified reference that is the named sheet.
                if (string.IsNullOrEmpty(reference.iwe))
                    reference.iwe = sheet.Name;
                yield return reference;
            }
        }
    }
    private IEnumerable<CellResult> CollectFromNode(FormulaReference node, Worksheet2 sheet, HashSet<DefinedName>? visited, bool skipArrayRef)
    {
        if (node != null)
        {
            // Array references yield their stored result and stop; their children are not walked.
            if (node is ArrayRef arrayRef)
            {
                // skipArrayRef is true only for children of a NameRef whose g reports hc.
                if (!skipArrayRef)
                    yield return arrayRef.n;
                yield break;
            }
            if (node is Area3D2 area)
            {
                // A 3-D area is resolved by the workbook in one call and yields one result.
                yield return Sheet.Workbook.dz(area.w, area.x, area.y, area.z, out _, out _);
                yield break;
            }
            if (node is NameRef nameRef)
            {
                // An unbound name is looked up first in the sheet's scope, then in the workbook's
                // scope, so a sheet-level name hides a workbook name with the same text.
                if (nameRef.g == null)
                {
                    DefinedName? name = sheet.dn.ey(nameRef.c);
                    if (name == null)
                        name = sheet.Workbook.da.ey(nameRef.c);
                    if (name != null)
                    {
                        foreach (CellResult reference in this.CollectFromName(sheet, name, visited))
                            yield return reference;
                    }
                }
                foreach (FormulaReference child in node.p)
                {
                    if (child != null)
                    {
                        foreach (CellResult reference in this.CollectFromNode(child, sheet, visited, nameRef.g?.hc ?? false))
                            yield return reference;
                    }
                }
                foreach (FormulaReference child in node.q)
                {
                    if (child != null)
                    {
                        foreach (CellResult reference in this.CollectFromNode(child, sheet, visited, false))
                            yield return reference;
                    }
                }
                yield break;
            }
            // Expansion only happens when e is null and either f is clear or g is set; children in
            // q are walked in every case.
            if (node is CellRef2 cellRef)
            {
                if (cellRef.e == null && (!cellRef.f || cellRef.g))
                {
                    DefinedName? name = null;
                    // When a is positive a workbook-level result is yielded before any name
                    // lookup.
                    if (cellRef.a > 0)
                        yield return sheet.Workbook.ej(cellRef.a, cellRef.c, cellRef.d);
                    Worksheet2? namedSheet;
                    if (!string.IsNullOrEmpty(cellRef.c))
                    {
                        if ((namedSheet = sheet.Workbook.cz[cellRef.c]) != null)
                        {
                            // Reassigning sheet means the name and the q children below are walked
                            // against the named sheet, not the original one.
                            sheet = namedSheet;
                            name = sheet.dn.ey(cellRef.d);
                        }
                    }
                    else
                    {
                        // Without a sheet qualifier, sheet scope wins over workbook scope, as for
                        // NameRef.
                        name = sheet.dn.ey(cellRef.d) ?? sheet.Workbook.da.ey(cellRef.d);
                    }
                    if (name != null)
                    {
                        foreach (CellResult reference in this.CollectFromName(sheet, name, visited))
                            yield return reference;
                    }
                }
                foreach (FormulaReference child in node.q)
                {
                    if (child != null)
                    {
                        foreach (CellResult reference in this.CollectFromNode(child, sheet, visited, false))
                            yield return reference;
                    }
                }
                yield break;
            }
            foreach (FormulaReference child in node.p)
            {
                if (child != null)
                {
                    foreach (CellResult reference in this.CollectFromNode(child, sheet, visited, false))
                        yield return reference;
                }
            }
            foreach (FormulaReference child in node.q)
            {
                if (child != null)
                {
                    foreach (CellResult reference in this.CollectFromNode(child, sheet, visited, false))
                        yield return reference;
                }
            }
        }
    }
    /// <summary>
    /// Returns null both for a sheet the target never reads and for one whose entry was dropped by
    /// BuildResults.
    /// </summary>
    public CellRange3 GetSheetResult(Worksheet2 sheet)
    {
        results ??= this.BuildResults(AllCells);
        foreach (DependencyEntry entry in results)
            if (entry.jsu == sheet)
                return entry.b;
        return null;
    }
    /// <summary>
    /// Maps target cells forward to the cells they read, one entry per region sheet: offset ranges
    /// shift the cells, relative rectangles are applied per row span, and absolute ranges are added
    /// as they are.
    /// </summary>
    public IList<DependencyEntry> BuildResults(CellRange3 cells)
    {
        List<DependencyEntry> entries = new List<DependencyEntry>();
        foreach (SheetRangeSet set in this.Regions)
        {
            DependencyEntry entry = new DependencyEntry { jsu = set.jst, b = new CellRange3() };
            foreach (CellRange offset in set.b)
            {
                CellRange3 shifted = cells.aa();
                // Shifts by the offset's start and grows by its size minus one, matching the
                // counts set in BuildRegions.
                shifted.x(offset.g, offset.h, offset.i - 1, offset.j - 1);
                foreach (FormattedRange column in shifted)
                {
                    FilterRangeCollection overflow = new FilterRangeCollection();
                    FilterRangeCollection wrapped = new FilterRangeCollection();
                    foreach (IndexRange span in column.Formatting)
                        if (span.Start >= 1048576)
                        {
                            overflow.p(span.Start, span.Length);
                            wrapped.p(span.Start % 1048576, span.Length % 1048576);
                        }
                    column.Formatting.aa(overflow);
                    column.Formatting.r(wrapped);
                }
                entry.b.n(shifted);
            }
            foreach (RelativeRect rect in set.d)
            {
                // Each target row span in each target column yields one read range, so a rectangle
                // is applied once per span, not once per cell.
                for (int columnIndex = 0; columnIndex < cells.i; columnIndex++)
                {
                    FormattedRange column = cells[columnIndex];
                    for (int spanIndex = 0; spanIndex < column.Formatting.g; spanIndex++)
                    {
                        int firstRow = rect.g ? rect.c : rect.c + column.Formatting[spanIndex].Start;
                        int lastRow = rect.h ? rect.d : rect.d - 1 + column.Formatting[spanIndex].End;
                        int firstColumn = rect.e ? rect.a : rect.a + column.Start;
                        int lastColumn = rect.f ? rect.b : rect.b - 1 + column.End;
                        // Width and height here are end minus start, built from bounds worked out
                        // above for absolute or relative sides.
                        entry.b.o(new CellRange { h = firstColumn, g = firstRow, j = (lastColumn - firstColumn), i = (lastRow - firstRow) });
                    }
                }
            }
            foreach (CellRange absolute in set.c)
                entry.b.o(absolute);
            // Entries whose accumulated range reports j are left out of the result.
            if (!entry.b.j)
                entries.Add(entry);
        }
        return entries;
    }
    /// <summary>
    /// Maps changed cells on sheet back to the target cells that read them; a sheet the target
    /// never reads yields an empty range.
    /// </summary>
    public CellRange3 GetVisibleArea(Worksheet2 sheet, CellRange3 cells, bool strict = false)
    {
        SheetRangeSet? set = null;
        foreach (SheetRangeSet candidate in this.Regions)
            if (candidate.jst == sheet)
            {
                set = candidate;
                break;
            }
        if (set == null)
            return new CellRange3();
        bool whole = false;
        CellRange3 area = new CellRange3();
        // Any changed cell in an absolute range affects every target cell, so the whole of
        // AllCells is returned.
        foreach (CellRange absolute in set.c)
            if (cells.r(absolute))
            {
                area = AllCells.aa();
                whole = true;
                break;
            }
        if (!whole)
            foreach (CellRange offset in set.b)
            {
                // Unless strict, an offset range that includes its own origin counts as hitting
                // everything, as does a shift that would run past the sheet's edge.
                if (!strict && Math.Abs(offset.g) <= offset.i && Math.Abs(offset.h) <= offset.j || ExceedsSheetBounds(AllCells, offset))
                {
                    area = AllCells.aa();
                    whole = true;
                    break;
                }
                CellRange3 shifted = cells.aa();
                // Inverts the offset: a range with g=-2, i=3 reads rows r-2 to r, so a change at
                // row r affects targets from r to r+2; the shift is 2-3+1=0 and the growth is 2.
                shifted.x(-offset.g - offset.i + 1, -offset.h - offset.j + 1, offset.i - 1, offset.j - 1);
                area.n(shifted);
            }
        if (!whole)
        {
            if (set.d.Count > 0)
            {
                // Relative sides of each rectangle are anchored to the bounds of AllCells before
                // being intersected with the changed cells.
                CellRange bounds = AllCells.k;
                foreach (RelativeRect rect in set.d)
                {
                    int firstColumn = rect.a;
                    int lastColumn = rect.b;
                    int firstRow = rect.c;
                    int lastRow = rect.d;
                    if (!rect.e)
                        firstColumn = bounds.o + firstColumn;
                    if (!rect.g)
                        firstRow = bounds.p + firstRow;
                    if (!rect.f)
                        lastColumn = bounds.q + lastColumn;
                    if (!rect.h)
                        lastRow = bounds.r + lastRow;
                    CellRange rectRange = new CellRange
                    {
                        h = firstColumn,
                        g = firstRow,
                        j = (lastColumn - firstColumn),
                        i = (lastRow - firstRow),
                    };
                    CellRange3 hits = cells.aa();
                    hits.q(rectRange);
                    for (int columnIndex = 0; columnIndex < hits.i; columnIndex++)
                    {
                        FormattedRange column = hits[columnIndex];
                        for (int spanIndex = 0; spanIndex < column.Formatting.g; spanIndex++)
                        {
                            CellRange hit = new CellRange
                            {
                                h = column.Start,
                                j = column.Length,
                                g = column.Formatting[spanIndex].Start,
                                i = column.Formatting[spanIndex].Length,
                            };
                            int newFirstColumn = 0;
                            int newLastColumn = 0;
                            int newFirstRow = 0;
                            int newLastRow = 0;
                            // A fixed side means the read range does not move with the target, so
                            // the target side it limits opens out to the bound; a relative side is
                            // inverted from the hit.
                            if (rect.e)
                                newLastColumn = bounds.q;
                            else
                                newLastColumn = hit.q - rect.a;
                            if (rect.f)
                                newFirstColumn = bounds.o;
                            else
                                newFirstColumn = hit.o - rect.b + 1;
                            if (rect.g)
                                newLastRow = bounds.r;
                            else
                                newLastRow = hit.r - rect.c;
                            if (rect.h)
                                newFirstRow = bounds.p;
                            else
                                newFirstRow = hit.p - rect.d + 1;
                            CellRange dependent = new CellRange { h = newFirstColumn, g = newFirstRow, j = newLastColumn - newFirstColumn, i = newLastRow - newFirstRow };
                            // Ranges for which dependent.s holds are not added.
                            if (!dependent.s)
                                area.o(dependent);
                        }
                    }
                }
            }
            // Only the non-whole path is passed through p with AllCells; on the whole path area
            // already is AllCells.
            area.p(AllCells.aa());
        }
        // When Target.fz is set, extra ranges from the sheet are added whole wherever they meet
        // the area, using the same r test as for absolute ranges.
        if (Target.fz)
        {
            IEnumerable<CellRange> extra = Sheet.gy(SheetIndex);
            if (extra != null)
            {
                foreach (CellRange range in extra)
                    if (area.r(range))
                        area.o(range);
            }
        }
        return area;
    }
    /// <summary>
    /// Reports whether the offset's r and q, added to any row or column of cells, reach Excel's
    /// 1,048,576-row or 16,384-column limit; it stops at the first one that does.
    /// </summary>
    private static bool ExceedsSheetBounds(CellRange3 cells, CellRange offset)
    {
        bool exceeds = false;
        foreach (FormattedRange column in cells)
        {
            bool found = false;
            foreach (IndexRange span in column.Formatting)
                if (span.Start + offset.r >= 1048576 || span.End + offset.r >= 1048576)
                {
                    found = true;
                    exceeds = true;
                    break;
                }
            if (found)
                break;
            if (column.Start + offset.q >= 16384 || column.End + offset.q >= 16384)
            {
                exceeds = true;
                break;
            }
        }
        return exceeds;
    }
    public RangeCollector CloneForSheet(Worksheet2 source, Worksheet2 target)
    {
        // The memberwise copy shares the lists with this instance, so the cached regions and
        // results are rebuilt below as new lists of items mapped from source to target.
        RangeCollector clone = (RangeCollector)this.MemberwiseClone();
        clone.Sheet = target;
        clone.IsCloned = this.IsCloned;
        // Caches not yet built stay null and are built lazily by the clone later.
        if (regions != null)
        {
            clone.regions = new List<SheetRangeSet>();
            foreach (SheetRangeSet set in this.regions)
                clone.regions.Add(set.a(source, target));
        }
        if (results != null)
        {
            clone.results = new List<DependencyEntry>();
            foreach (DependencyEntry entry in this.results)
                clone.results.Add(entry.a(source, target));
        }
        if (AllCells != null)
            clone.AllCells = AllCells.aa();
        // Across workbooks, the sheet index and target are looked up again in the target workbook,
        // so the clone does not point into the source workbook.
        if (source.Workbook != target.Workbook)
        {
            clone.SheetIndex = target.Workbook.da.gm(this.Target.gi, this.Target.gf);
            clone.Target = target.Workbook.da.gi(clone.SheetIndex) as FormulaTarget;
        }
        return clone;
    }
}
