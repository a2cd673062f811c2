/*
 * Evaluates a cell reference resolved into template paths. Each path first climbs from the current
 * sheet node by direction steps, then descends through linked groups by node steps. Only nodes
 * reached by every path are kept. These are calculated on demand and their values gathered,
 * narrowed to the current row when they belong to the target sheet.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class PathReference : FormulaArgument
  {
    private List<List<PathSegment2>> paths;
    public List<List<PathSegment2>> Paths
    {
      get
      {
        return this.paths;
      }
    }

    public PathReference(List<List<PathSegment2>> paths)
    {
      this.paths = paths;
    }

    public IReadOnlyList<CellValue2> Evaluate(FormulaContext context)
    {
      var results = new List<CellValue2>();
      HashSet<EvalNode> matches = null;
      foreach (var path in this.paths)
      {
        EvalNode current = context.Sheet;
        GroupNode group = context.PageSetup;
        if (group == null)
        {
          // Falls back to the sheet node's own group when no page group is set.
          group = current.Parent;
        }
        var found = new HashSet<EvalNode>();
        int index;
        for (index = 0; index < path.Count; index++)
        {
          DirectionStep step = path[index] as DirectionStep;
          if (step == null)
          {
            break;
          }
          if (step.Direction == PathDirection.Root)
          {
            current = group.RowParent;
          }
          else if (step.Direction == PathDirection.Top)
          {
            current = group.ColumnParent;
          }
          else
          {
            // Left steps climb until a sheet-level node is reached, updating the group after each
            // move.
            while (!current.Template.IsSheetLevel)
            {
              if (current.LeftSibling != null)
              {
                current = group.RowParent;
              }
              else
              {
                current = group.ColumnParent;
              }
              group = current.Parent;
            }
          }
          group = current.Parent;
        }
        // index now points at the first non-direction segment, so collection starts with the node
        // steps.
        this.CollectNodes(found, current, path, index);
        if (matches == null)
        {
          matches = found;
        }
        else
        {
          // Later paths narrow the set to nodes every path found, e.g. {A,B} then {B,C} leaves
          // {B}.
          var intersection = new HashSet<EvalNode>();
          foreach (var match in matches)
          {
            if (found.Contains(match))
            {
              intersection.Add(match);
            }
          }
          matches = intersection;
        }
      }
      if (matches == null)
      {
        // No paths means no matches, giving an empty list.
        return results;
      }
      foreach (var node in matches)
      {
        // Non-recursive; a node already calculated skips re-evaluation through its state check.
        node.Calculate(context.Data, false, context.IsFullRender, context.Options);
        if (context.TargetSheet != null)
        {
          EvalNode owner = node;
          if (node.Template.Relation == NodeRelation.Child)
          {
            owner = node.LeftSibling ?? node.RightSibling;
          }
          // Per-row results owned by the target sheet contribute only the value at the current
          // Index; other nodes contribute all their values or their single Value.
          if (owner == context.TargetSheet)
          {
            if (node.Values != null)
            {
              results.Add(node.Values[context.Index]);
            }
            else
            {
              results.Add(node.Value);
            }
          }
          else if (node.Values != null)
          {
            results.AddRange(node.Values);
          }
          else
          {
            results.Add(node.Value);
          }
        }
        else if (node.Values != null)
        {
          results.AddRange(node.Values);
        }
        else
        {
          results.Add(node.Value);
        }
      }
      return results;
    }

    private void CollectNodes(HashSet<EvalNode> found, EvalNode node, List<PathSegment2> path, int index)
    {
      // All node steps are consumed, so this node is a match.
      if (index == path.Count)
      {
        found.Add(node);
        return;
      }
      NodeStep step = path[index] as NodeStep;
      // A node without a link group for the step's template ends this branch with no match.
      if (node.Links.ContainsKey(step.Node))
      {
        foreach (var group in node.Links[step.Node])
        {
          foreach (var child in group.Children)
          {
            this.CollectNodes(found, child, path, index + 1);
          }
        }
      }
    }
  }
}
