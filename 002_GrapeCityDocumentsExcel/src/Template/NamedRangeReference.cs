/*
 * Evaluates a multi-part name reference by describing a lookup from the root node's options and
 * the current page group, then querying the data source with the stored name parts. A set target
 * sheet narrows the query to that sheet's current cached row. A source filter adds the workbook
 * found along the template's links.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using System;
  using System.Collections.Generic;
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class NamedRangeReference : FormulaArgument
  {
    private string[] names;
    public string[] Names
    {
      get
      {
        return this.names;
      }
    }

    public NamedRangeReference(string[] names)
    {
      this.names = names;
    }

    public IReadOnlyList<CellValue2> Evaluate(FormulaContext context)
    {
      EvalSettings settings = context.PageSetup.CreateValue();
      // Returns null without querying when either parent of the page group has an error, so a
      // failed parent shows up as a missing value.
      if (context.PageSetup.RowParent != null && context.PageSetup.RowParent.HasError || context.PageSetup.ColumnParent != null && context.PageSetup.ColumnParent.HasError)
        return null;
      if (context.TargetSheet != null)
      {
        SortableDataSource cache = context.TargetSheet.Cache;
        int index = context.Index;
        // RowMap translates the index into a source row after sorting: Index 2 with RowMap[2] = 0
        // queries source row 0; without a map the index is used directly.
        if (cache.RowMap != null)
        {
          index = cache.RowMap[index];
        }
        // The row-set settings keep the original Right and Left links, so the parent context still
        // reaches the query.
        settings = new RowSetExpression(cache.Source, index)
        {
          Right = settings.Right,
          Left = settings.Left
        };
      }
      var lookup = new LookupContext();
      lookup.UseDefaultSort = context.IsFullRender;
      lookup.Value = context.RootNode.RawValue;
      lookup.Options = context.Options;
      // Group-key ordering applies only at worksheet level or when the group does not expand;
      // other groups query unsorted.
      if (context.PageSetup.Definition.NodeType == ScopeLevel.Worksheet || context.PageSetup.Definition.Direction == ExpansionDirection.None)
      {
        lookup.SortOrder = context.RootNode.GroupKey;
      }
      else
      {
        lookup.SortOrder = SortOrder2.None;
      }
      if (context.IsPreview)
      {
        lookup.ResultMode = context.RootNode.Border;
      }
      else
      {
        lookup.ResultMode = GroupMode.List;
      }
      lookup.SourceFilter = context.RootNode.Header;
      lookup.IndexFilter = context.RootNode.Footer;
      lookup.DataSourceScope = context.Data;
      if (lookup.SourceFilter != null)
      {
        settings.State = this.FindWorkbook(context.PageSetup.Definition);
      }
      return context.Data.Query(this.names, 0, lookup, settings);
    }

    /// <summary>
    /// Depth-first search, Trailing before Leading, for the first sheet scope; returns null when
    /// none is reachable.
    /// </summary>
    private IWorkbook2 FindWorkbook(ReportNode node)
    {
      SheetScope scope = node as SheetScope;
      if (scope != null)
      {
        return scope.Sheet.Workbook;
      }
      if (node.Trailing != null)
      {
        IWorkbook2 workbook = this.FindWorkbook(node.Trailing);
        if (workbook != null)
        {
          return workbook;
        }
      }
      if (node.Leading != null)
      {
        IWorkbook2 workbook = this.FindWorkbook(node.Leading);
        if (workbook != null)
        {
          return workbook;
        }
      }
      return null;
    }
  }
}
