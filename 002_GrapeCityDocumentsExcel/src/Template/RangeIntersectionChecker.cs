/*
 * Keeps report nodes in a tree ordered by range containment, under a root node with no cell, and
 * rejects ranges that partly overlap a stored one. Add checks for such overlap first. It then
 * attaches the new node beneath the deepest stored node whose range holds the cell's row and
 * column and that is not its descendant, and moves under the new node any children of that parent
 * whose ranges it contains.
 */
using System;
using System.Collections.Generic;

using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.Template
{
  internal class RangeIntersectionChecker
  {
    public RangeNode rootNode = new RangeNode(null);

    public void Add(ReportNode cell)
    {
      var intersecting = FindIntersecting(rootNode, cell);

      if (intersecting != null)
      {
        throw new ArgumentException($@"Range of cell {CellInfo.CellIndexToName(intersecting.Cell.RowIndex, intersecting.Cell.ColumnIndex)} is intersect with range of cell {CellInfo.CellIndexToName(cell.RowIndex, cell.ColumnIndex)}");
      }

      var node = new RangeNode(cell);
      var parent = FindParent(rootNode, cell);

      if (parent == null)
      {
        parent = rootNode;
      }

      foreach (var child in parent.Children)
      {
        if (cell.Bounds.Contains(child.Cell.Bounds))
        {
          node.Children.Add(child);
        }
      }

      // Removal runs in its own loop because changing parent.Children inside the loop above would
      // break its enumeration.
      foreach (var child in node.Children)
      {
        parent.Children.Remove(child);
      }

      parent.Children.Add(node);
    }

    public ReportNode FindContaining(ReportNode cell)
    {
      var parent = FindParent(rootNode, cell);

      if (parent != null)
      {
        return parent.Cell;
      }

      return null;
    }

    /// <summary>
    /// A match on the cell's own node ends that branch, so a cell never becomes its own parent;
    /// children are checked first, so the deepest match wins.
    /// </summary>
    private RangeNode FindParent(RangeNode node, ReportNode cell)
    {
      if (node.Cell == cell)
      {
        return null;
      }

      foreach (var child in node.Children)
      {
        var found = FindParent(child, cell);

        if (found != null)
        {
          return found;
        }
      }

      if (node.Cell != null && node.Cell.Bounds.ContainsCell(cell.ColumnIndex, cell.RowIndex) && !WorkbookTemplateProcessor.IsDescendant(cell, node.Cell))
      {
        return node;
      }

      return null;
    }

    private RangeNode FindIntersecting(RangeNode node, ReportNode cell)
    {
      foreach (var child in node.Children)
      {
        var found = FindIntersecting(child, cell);

        if (found != null)
        {
          return found;
        }
      }

      if (node.Cell != null && node.Cell.Bounds.Intersects(cell.Bounds) && !node.Cell.Bounds.Contains(cell.Bounds) && !cell.Bounds.Contains(node.Cell.Bounds))
      {
        return node;
      }

      return null;
    }
  }
}
