/*
 * Holds one evaluated instance of a report template in the expansion tree: its computed value or
 * per-row values, its place in a parent group, and its child groups keyed by template. Calculate
 * evaluates hidden formula templates once. It produces either a single value or one value per row
 * against a sibling's cached data, then recurses into children and sorts the node's own cache.
 * CreateResult walks the row and column parent chains to assemble linked evaluation settings.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using System;
  using System.Collections.Generic;
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal partial class EvalNode
  {
    private ReportNode template;
    /// <summary>
    /// Calculate compares this with ExpandState.Calculated, so any state at or past it prevents
    /// re-evaluation.
    /// </summary>
    private ExpandState state;
    private bool isVolatile;
    private int row;
    private int column;
    /// <summary>
    /// Per-row data for nodes that own rows; related nodes write computed columns into it, and
    /// parent-relation nodes sort it after calculation.
    /// </summary>
    private SortableDataSource cache;
    /// <summary>
    /// Set when the template evaluates row by row: one entry per row of the target node, null where
    /// a row produced nothing.
    /// </summary>
    private IReadOnlyList<CellValue2> values;
    private CellValue2 value;
    private GroupNode parent;
    public Dictionary<EvalNode, Dictionary<EvalNode, List<GroupNode>>> Edges;
    private bool hasError;
    public ReportNode Template
    {
      get
      {
        return this.template;
      }

      private set
      {
        this.template = value;
      }
    }

    public ExpandState State
    {
      get
      {
        return this.state;
      }

      set
      {
        this.state = value;
      }
    }

    public bool IsVolatile
    {
      get
      {
        return this.isVolatile;
      }

      set
      {
        this.isVolatile = value;
      }
    }

    public int Row
    {
      get
      {
        return this.row;
      }

      set
      {
        this.row = value;
      }
    }

    public int Column
    {
      get
      {
        return this.column;
      }

      set
      {
        this.column = value;
      }
    }

    public SortableDataSource Cache
    {
      get
      {
        return this.cache;
      }

      set
      {
        this.cache = value;
      }
    }

    public IReadOnlyList<CellValue2> Values
    {
      get
      {
        return this.values;
      }

      set
      {
        this.values = value;
      }
    }

    public CellValue2 Value
    {
      get
      {
        return this.value;
      }

      set
      {
        this.value = value;
      }
    }

    public GroupNode Parent
    {
      get
      {
        return this.parent;
      }

      set
      {
        this.parent = value;
      }
    }

    /// <summary>
    /// Child groups keyed by each group's Definition template; one template may map to several
    /// groups, and duplicates are not checked.
    /// </summary>
    private Dictionary<ReportNode, IList<GroupNode>> links = new Dictionary<ReportNode, IList<GroupNode>>();
    public IDictionary<ReportNode, IList<GroupNode>> Links
    {
      get
      {
        return this.links;
      }
    }

    /// <summary>
    /// Prefers the evaluated content and falls back to the template's raw value. With options plus
    /// a Key or Title, it formats the value and wraps it: Key "(", formatted "12" and Title ")"
    /// give "(12)". A null value still yields Key plus Title.
    /// </summary>
    public object ResultValue
    {
      get
      {
        object result = null;
        if (this.Value != null)
        {
          result = this.Value.Content;
        }
        else if (this.Template.RawValue != null)
        {
          result = this.Template.RawValue;
        }
        if (this.Template.Options != null)
        {
          if (this.Template.Key != null || this.Template.Title != null)
          {
            result = ValueFormatter.Format(result, this.Template.Validation);
            result = this.Template.Key + (result != null ? result.ToString() : null) + this.Template.Title;
          }
        }
        return result;
      }
    }

    public override string ToString()
    {
      string text = "Template:" + this.Template.ToString();
      if (this.Value != null && this.Value.Content != null)
      {
        text = text + ",Value:" + this.Value.Content?.ToString();
      }
      if (this.Parent != null)
      {
        // Position among the parent's children; a node that is not found also reports 0.
        int position = 0;
        for (int index = 0; index < this.Parent.Children.Count; index++)
        {
          if (this.Parent.Children[index] == this)
          {
            position = index;
            break;
          }
        }
        text = text + ",Index:" + position;
      }
      return text;
    }

    /// <summary>
    /// Flattens the children of every linked group, template by template, in the dictionary's
    /// enumeration order.
    /// </summary>
    public IEnumerable<EvalNode> Children
    {
      get
      {
        foreach (IList<GroupNode> groups in this.links.Values)
        {
          foreach (GroupNode group in groups)
          {
            foreach (EvalNode child in group.Children)
            {
              yield return child;
            }
          }
        }
      }
    }

    /// <summary>
    /// Row parent of the owning group; null for a node without a parent group, as is RightSibling.
    /// </summary>
    public EvalNode LeftSibling
    {
      get
      {
        return this.Parent?.RowParent;
      }
    }

    public EvalNode RightSibling
    {
      get
      {
        return this.Parent?.ColumnParent;
      }
    }

    public bool HasError
    {
      get
      {
        return this.hasError;
      }

      internal set
      {
        this.hasError = value;
      }
    }

    public EvalNode(ReportNode template)
    {
      this.Template = template;
    }

    /// <summary>
    /// Only a group that names this node as its row or column parent may be linked; any other group
    /// throws InvalidOperationException.
    /// </summary>
    public void AddLink(GroupNode link)
    {
      if (link.RowParent != this && link.ColumnParent != this)
      {
        throw new InvalidOperationException();
      }
      IList<GroupNode> list = null;
      if (!this.links.TryGetValue(link.Definition, out list))
      {
        list = new List<GroupNode>();
        this.links.Add(link.Definition, list);
      }
      list.Add(link);
    }

    public void RemoveLink(GroupNode link)
    {
      if (link.RowParent == this || link.ColumnParent == this)
      {
        throw new InvalidOperationException();
      }
      IList<GroupNode> list = null;
      if (this.links.TryGetValue(link.Definition, out list))
      {
        list.Remove(link);
      }
    }

    /// <summary>
    /// Data-field and sheet-level nodes start from their evaluated value's settings, or from
    /// defaults if they are unevaluated; an evaluated value without settings makes the whole result
    /// null. The row parent's recursive result is then attached as Right and the column parent's as
    /// Left, up to the root. A null result from a parent leaves that slot unchanged.
    /// </summary>
    public EvalSettings CreateResult()
    {
      EvalSettings result;
      if (this.Template.Role == FieldRole.DataField || this.Template.IsSheetLevel)
      {
        if (this.Value == null)
        {
          result = new DefaultEvalSettings();
        }
        else
        {
          if (this.Value.Settings == null)
          {
            return null;
          }
          result = this.Value.Settings;
        }
      }
      else
      {
        result = new DefaultEvalSettings();
      }
      if (this.LeftSibling != null)
      {
        var leftResult = this.LeftSibling.CreateResult();
        if (leftResult != null)
        {
          result.Right = leftResult;
        }
      }
      if (this.RightSibling != null)
      {
        var rightResult = this.RightSibling.CreateResult();
        if (rightResult != null)
        {
          result.Left = rightResult;
        }
      }
      return result;
    }

    public void Calculate(IDataSource dataSource, bool recursive, bool fullRender, ParserOptions options)
    {
      if (this.State < ExpandState.Calculated)
      {
        // Marked before evaluating, so a reference that leads back to this node during its own
        // evaluation skips it instead of recursing without end.
        this.State = ExpandState.Calculated;
        // Only formula templates that are not visible are evaluated here; every other node just
        // recurses.
        if (this.Template.Options != null && !this.Template.IsVisible)
        {
          // Related templates evaluate once per row of the target node, setting context.Index to
          // each row in turn; the target's Values must already be set.
          if (this.Template.Relation != NodeRelation.None)
          {
            var context = new FormulaContext(this, dataSource, fullRender, false, options);
            context.TargetSheet = this;
            if (this.Template.Relation == NodeRelation.Child)
            {
              // A child-relation template reads rows from its row parent, or from its column
              // parent when there is none.
              context.TargetSheet = this.LeftSibling ?? this.RightSibling;
            }
            CellValue2[] results = new CellValue2[context.TargetSheet.Values.Count];
            for (int index = 0; index < context.TargetSheet.Values.Count; index++)
            {
              context.Index = index;
              IReadOnlyList<CellValue2> evaluated = this.Template.Options.Evaluate(context);
              // Rows with an empty result stay null in the array.
              if (evaluated != null && evaluated.Count > 0)
              {
                results[index] = evaluated[0];
              }
            }
            List<CellValue2> list = new List<CellValue2>(results);
            this.Values = list;
            // Storing the column in the target's cache lets later row lookups and sorting see it.
            context.TargetSheet.Cache.SetColumnValues(this.Template, list);
          }
          else
          {
            IReadOnlyList<CellValue2> evaluated = this.Template.Options.Evaluate(new FormulaContext(this, dataSource, fullRender, false, options));
            if (evaluated != null && evaluated.Count > 0)
            {
              this.Value = evaluated[0];
            }
            else
            {
              // An unrelated formula with no result marks the node as errored, which
              // NamedRangeReference checks on group parents.
              this.HasError = true;
            }
          }
        }
      }
      if (recursive && this.Children != null)
      {
        foreach (EvalNode child in this.Children)
        {
          child.Calculate(dataSource, recursive, fullRender, options);
        }
      }
      // Sorting runs after the recursive pass, so columns written by children during it are
      // included.
      if (this.Template.Relation == NodeRelation.Parent && this.Cache != null)
      {
        this.Cache.SortRows(this.Template);
      }
    }
  }
}
