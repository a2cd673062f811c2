/*
 * Caches the dependency entries that CalcEngine3.FindAffectedRanges computes for one formula over
 * its Area, filling them lazily on the first FindRange call. SetEntries replaces the list,
 * ResetEntries clears it, and CloneForWorkbook copies the cache to another worksheet.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class FormulaEntryCache
  {
    private IList<DependencyEntry> entries;
    public int groupIndex;
    public FormulaTarget formula; // 公式
    public bool isDirty;
    public CellRange3 Area = new CellRange3();
    public FormulaEntryCache(int groupIndex, FormulaTarget formula) 
    {
      this.groupIndex=groupIndex;this.formula=formula;
    }
    public CellRange3 FindRange(Worksheet2 source, Worksheet2 sheet)
    {
      // Null means the entries are not computed yet, so after ResetEntries the next call
      // recomputes them from the current Area and formula. The loop returns the first entry whose
      // jsu is the given sheet, or null if none matches.
      if(entries==null)
        entries=CalcEngine3.FindAffectedRanges(source, this.Area, formula);
      foreach(var r in entries)
      {
        if(r.jsu == sheet) return r.b;
      }
      return null;
    }

    public void SetEntries(IList<DependencyEntry> newEntries)
    {
      entries=newEntries;
    }

    public void ResetEntries()
    {
      entries=null;
    }

    public FormulaEntryCache CloneForWorkbook(Worksheet2 source, Worksheet2 target)
    {
      var newObj = (FormulaEntryCache)MemberwiseClone();
      if (entries != null)
      {
        newObj.entries = new List<DependencyEntry>();
        foreach (var entry in entries)
        {
          newObj.entries.Add(entry.a(source, target));
        }
      }
      if (Area != null)
        newObj.Area = Area.aa();

      // Across workbooks the formula is looked up by gi and gf in the target workbook's da, so the
      // copy points at the target's formula, or at null if that is not a FormulaTarget.
      if (!ReferenceEquals(source.Workbook, target.Workbook)) {
        int oldFormulaIndex = target.Workbook.da.FindFormulaIndex(formula.gi, formula.gf);
        newObj.formula = target.Workbook.da.GetFormula(oldFormulaIndex) as FormulaTarget;
      }
      return newObj;
    }
  }
}
