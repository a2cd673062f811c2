/*
 * Builds a CalcOperand of style ranges from the Styles store for one requested kind of target.
 * Cell styles get a freshly built operand, while row and column requests return the store's own
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
  internal class StyleRangeSelector
  {
    private string name;
    private string description;
    private StyleTargets scope;
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }
    public string Description
    {
      get
      {
        return this.description;
      }
      set
      {
        this.description = value;
      }
    }

    public StyleTargets Scope
    {
      get
      {
        return this.scope;
      }
      set
      {
        this.scope = value;
      }
    }

    public CalcOperand GetStyleRanges(StyleTargets targets)
    {
      CalcOperand ranges = null;
      // Flags are tested in the order cell, row, column, so a mask with several flags set yields
      // only the first match. A mask with none of these flags returns null.
      if ((targets & StyleTargets.CellStyle) == StyleTargets.CellStyle)
      {
        List<int> list = this.Styles.CellStyles.Keys.ToList<int>();
        // Sorting the keys adds the runs in ascending order; key 3, for example, yields
        // SetColumns(3, 4), a one-column span.
        list.Sort();
        ranges = new CalcOperand();
        foreach (int num in list)
        {
          CellRun run = new CellRun();
          run.SetColumns(num, num + 1);
          run.e = this.Styles.CellStyles[num].ae();
          ranges.Add(run, true);
        }
      }
      else if ((targets & StyleTargets.RowStyle) == StyleTargets.RowStyle)
      {
        ranges = this.Styles.RowStyles;
      }
      else if ((targets & StyleTargets.ColumnStyle) == StyleTargets.ColumnStyle)
      {
        ranges = this.Styles.ColumnStyles;
      }
      return ranges;
    }

    public StyleStore Styles = new StyleStore();
  }
}
