/*
 * A report node for one worksheet that finds which nodes under it cover given cell regions. On
 * first lookup it walks its node tree once and fills a flat node list and a RangeMap whose keys
 * are positions in that list. Each later lookup passes the asked regions through RangeMap calls
 * and turns each resulting entry into a ReportBinding. A sheet name other than this one is routed
 * to the sibling SheetScope of that name under Leading. The index, list and cache are built once
 * and kept, so tree changes made after the first lookup are not seen.
 */
using System.Collections.Generic;

using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.Template
{
  internal class SheetScope : ReportNode
  {
    public bool IsEnabled2
    {
      get
      {
        return this.isEnabled;
      }
      set
      {
        this.isEnabled = value;
      }
    }

    public Worksheet3 Sheet;
    public bool IsLocked3;
    public bool IsProtected;
    public LabelList<int> RowIndexes;
    public LabelList<int> ColumnIndexes;
    public bool IsSpanning;
    /// <summary>
    /// Built together with nodes; key i in this map refers to nodes[i].
    /// </summary>
    private RangeMap<int> regionIndex;
    private System.Collections.Generic.List<ReportNode> nodes;
    /// <summary>
    /// Maps a FindByRange key to the result list returned for it.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<ReportBinding>> cache;

    /// <summary>
    /// A non-empty name other than this sheet's goes to the sibling SheetScope with that name, and
    /// an unknown name yields an empty list. Results here are built fresh on every call.
    /// </summary>
    public System.Collections.Generic.List<ReportBinding> FindByName(string sheetName, RegionCollection regions, bool asRange, bool forceRange = false)
    {
      if (!string.IsNullOrEmpty(sheetName) && sheetName != this.Sheet.Name)
      {
        foreach (ReportNode child in base.Leading.Children)
        {
          var scope = child as SheetScope;

          if (scope != null && scope.Sheet.Name == sheetName)
          {
            return scope.FindByName(sheetName, regions, asRange, forceRange);
          }
        }

        return new List<ReportBinding>();
      }

      // The node list and index are built in one pass because index keys are list positions, so
      // the two must stay in step.
      if (regionIndex == null || nodes == null)
      {
        regionIndex = new RangeMap<int>();
        nodes = new List<ReportNode>();
        HashSet<ReportNode> visited = new HashSet<ReportNode>();
        CollectNodes(this, regionIndex, nodes, visited);
      }

      if (cache == null)
      {
        cache = new Dictionary<string, List<ReportBinding>>();
      }

      RangeMap<int> matches = regionIndex.au();
      matches.ag(regions);
      var bindings = new System.Collections.Generic.List<ReportBinding>();

      foreach (var pair in matches.ay())
      {
        ReportBinding binding = new ReportBinding();
        binding.Node = nodes[pair.Key];
        binding.Regions = pair.Value;

        // Target is set only when the r call passes for the node's single cell at its row and
        // column; otherwise it keeps the ReportBinding default.
        if (binding.Regions.r(new CellRegion(binding.Node.RowIndex, binding.Node.ColumnIndex, 1, 1)))
        {
          binding.Target = asRange || forceRange ? ReferenceKind.Rect : ReferenceKind.Point;
        }

        bindings.Add(binding);
      }

      return bindings;
    }

    /// <summary>
    /// Like FindByName, but for one range and with results cached by the range's text and by
    /// whether a Rect is asked for. With useOwnSheet a foreign sheet name is ignored and this sheet
    /// is searched instead.
    /// </summary>
    public System.Collections.Generic.List<ReportBinding> FindByRange(string sheetName, CellRegion range, bool asRange, bool forceRange = false, bool useOwnSheet = false)
    {
      if (!string.IsNullOrEmpty(sheetName) && sheetName != this.Sheet.Name)
      {
        if (useOwnSheet)
        {
          // The redirected call drops useOwnSheet, which it no longer needs because the names now
          // match.
          return this.FindByRange(this.Sheet.Name, range, asRange, forceRange);
        }

        foreach (ReportNode child in base.Leading.Children)
        {
          var scope = child as SheetScope;

          if (scope != null && scope.Sheet.Name == sheetName)
          {
            return scope.FindByRange(sheetName, range, asRange, forceRange);
          }
        }

        return new List<ReportBinding>();
      }

      if (regionIndex == null || nodes == null)
      {
        regionIndex = new RangeMap<int>();
        nodes = new List<ReportNode>();
        HashSet<ReportNode> visited = new HashSet<ReportNode>();
        CollectNodes(this, regionIndex, nodes, visited);
      }

      if (cache == null)
      {
        cache = new Dictionary<string, List<ReportBinding>>();
      }

      // The key is the range's text followed by |True or |False; both flags fold into one because
      // only their OR affects the result. A cached list is returned as the same instance, so a
      // caller that edits it changes later results for that key.
      var key = range.ToString() + "|" + (asRange || forceRange);
      List<ReportBinding> cached;

      if (cache.TryGetValue(key, out cached))
      {
        return cached;
      }

      // 1048576 rows and 16384 columns are the full height and width of an Excel sheet, so this
      // flags a whole-column or whole-row reference.
      bool isWholeLine = range.RowCount == 1048576 || range.ColumnCount == 16384;
      RangeMap<int> matches = regionIndex.au();
      matches.ah(range);
      var result = new System.Collections.Generic.List<ReportBinding>();

      // For a whole line, only non-sheet nodes whose own cell passes the r call are kept, all
      // marked Point; if none qualify, the general pass below runs instead.
      if (isWholeLine)
      {
        foreach (var binding in EnumerateBindings(matches))
        {
          var scope = binding.Node as SheetScope;

          if (scope == null && binding.Regions.r(new CellRegion(binding.Node.RowIndex, binding.Node.ColumnIndex, 1, 1)))
          {
            binding.Target = ReferenceKind.Point;
            result.Add(binding);
          }
        }
      }

      // General pass: every matched node is returned, but Target is set only on those whose own
      // cell passes the r call.
      if (result.Count == 0)
      {
        foreach (var binding in EnumerateBindings(matches))
        {
          if (binding.Regions.r(new CellRegion(binding.Node.RowIndex, binding.Node.ColumnIndex, 1, 1)))
          {
            binding.Target = asRange || forceRange ? ReferenceKind.Rect : ReferenceKind.Point;
          }

          result.Add(binding);
        }
      }

      cache.Add(key, result);
      return result;
    }

    /// <summary>
    /// Deferred, so each pass over the result builds new ReportBinding objects; the Target set in
    /// the whole-line pass never leaks into the general pass.
    /// </summary>
    private System.Collections.Generic.IEnumerable<ReportBinding> EnumerateBindings(RangeMap<int> matches)
    {
      foreach (var pair in matches.ay())
      {
        var binding = new ReportBinding();
        binding.Node = nodes[pair.Key];
        binding.Regions = pair.Value;
        yield return binding;
      }
    }

    /// <summary>
    /// Depth-first preorder: each entry's key is collected.Count taken before the add, so the sheet
    /// gets 0, its first child 1 and that child's first child 2. The visited set stops a node
    /// reached twice from being indexed twice. A SheetScope adds no rectangle of its own, only its
    /// primary regions.
    /// </summary>
    private void CollectNodes(ReportNode node, RangeMap<int> index, List<ReportNode> collected, HashSet<ReportNode> visited)
    {
      if (visited.Contains(node))
      {
        return;
      }

      visited.Add(node);
      RegionCollection regions = new RegionCollection();

      if (!(node is SheetScope))
      {
        regions.o(new CellRegion(node.RowIndex, node.ColumnIndex, node.RowSpan, node.ColumnSpan));
      }

      if (node.PrimaryRegions != null)
      {
        regions.n(node.PrimaryRegions.aa());
      }

      index.ad(regions, collected.Count);
      collected.Add(node);

      foreach (var child in node.Children)
      {
        CollectNodes(child, index, collected, visited);
      }
    }

    /// <summary>
    /// Backs IsEnabled2 and starts true.
    /// </summary>
    private bool isEnabled = true;
  }
}
