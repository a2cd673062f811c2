/*
 * Keeps a sheet's drawing objects in one raw, ordered list, with a name list stored beside it.
 * Count, the indexers and enumeration use a cached, filtered view of that list. The constructor
 * subscribes to the layout's row, column, range and format events, so shapes re-anchor when cells
 * move. Every Add method goes through AddShape, which keeps ordinary shapes ahead of the first
 * top-layer shape. LoadFromWorksheet builds shapes from the layout anchors and VML layers, then
 * resolves connectors and theme styles. SyncToWorkbook renumbers ShapeIds and writes the shapes
 * back into anchors and VML layers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel.Drawing
{
  internal partial class ShapeCollection : ChartBase, IEnumerable<Shape2>, IEnumerable
  {
    /// <summary>
    /// Raw list of every shape kind, including notes, threaded comments and generic shapes; its
    /// order is the drawing order that ResetZOrderAscending numbers.
    /// </summary>
    private readonly List<Shape2> shapes;
    /// <summary>
    /// Each name is inserted at the same index as its shape; GenerateUniqueName checks new names
    /// against this list.
    /// </summary>
    private readonly List<string> shapeNames;
    /// <summary>
    /// Filtered view built by BuildVisibleShapes; it is rebuilt lazily by VisibleShapes and never
    /// updated in place.
    /// </summary>
    private List<Shape2> cachedShapes;
    /// <summary>
    /// Raw count at the last rebuild, so that adds or removes made through ShapeList without
    /// setting isShapesDirty still force a rebuild.
    /// </summary>
    private int cachedCount;
    /// <summary>
    /// Set by AddShape and RemoveShape; VisibleShapes clears it after rebuilding.
    /// </summary>
    internal bool isShapesDirty;
    /// <summary>
    /// Next ShapeId handed out by AssignZOrder; it is reset at the start of each ResetZOrder walk.
    /// </summary>
    private int nextZOrder;
    private readonly IDrawingAnchor sheet;

    public ShapeCollection(IDrawingAnchor sheet)
    {
      this.shapes = new List<Shape2>();
      this.shapeNames = new List<string>();
      this.sheet = sheet;
      // These handlers move, resize or refresh every shape when the sheet's rows, columns, ranges
      // or formats change.
      sheet.Layout.RowColumnChanged += OnRowColumnChanged;
      sheet.Layout.RowColumnChanging += this.OnRowColumnChanging;
      sheet.Layout.RangeShifted += OnRangeShifted;
      sheet.Layout.FormatChanged += this.OnFormatChanged;
    }

    internal IDrawingAnchor Sheet
    {
      get
      {
        return sheet;
      }
    }

    private List<Shape2> VisibleShapes
    {
      get
      {
        // A shape added or removed directly through ShapeList changes the raw count, so it is
        // caught here even though the dirty flag was not set.
        if (this.cachedShapes == null || this.isShapesDirty || this.shapes.Count != this.cachedCount)
        {
          this.cachedCount = this.shapes.Count;
          this.cachedShapes = this.BuildVisibleShapes();
          this.isShapesDirty = false;
        }

        return this.cachedShapes;
      }
    }

    /// <summary>
    /// Returns the raw list, not a copy; changes made through it bypass shapeNames and are only
    /// noticed by VisibleShapes through the count check.
    /// </summary>
    internal List<Shape2> ShapeList
    {
      get
      {
        return this.shapes;
      }
    }

    internal List<string> ShapeNameList
    {
      get
      {
        return this.shapeNames;
      }
    }

    /// <summary>
    /// Returns the number of shapes in the collection.
    /// </summary>
    public int Count
    {
      get
      {
        // Counts only visible shapes, so it can be smaller than ShapeList.Count when notes or
        // threaded comments exist.
        return VisibleShapes.Count;
      }
    }

    /// <summary>
    /// The getter always returns None, and the setter ignores the value it is given.
    /// </summary>
    public virtual AutoShapeType AutoShapeType
    {
      get
      {
        return AutoShapeType.None;
      }
      set
      {
      }
    }

    /// <summary>
    /// GenericShape, note and threaded comment entries stay in the raw list for saving but are left out of
    /// Count, the indexers and enumeration.
    /// </summary>
    private List<Shape2> BuildVisibleShapes()
    {
      List<Shape2> lst = new List<Shape2>();
      foreach (var shape in this.shapes)
      {
        if (shape is GenericShape)
          continue;
        if (shape is CommentShape2 || shape is ThreadedCommentShape)
          continue;

        lst.Add(shape);
      }

      return lst;
    }

    /// <summary>
    /// Returns the cell range covered by the shape kinds selected in a, merged with b when b is
    /// given. Json mode skips shapes that are not JSON-exportable. Graphics mode uses print bounds
    /// mapped for Pdf and keeps only shapes that are displayed and printable. Every other mode maps
    /// the transformed bounds for Screen. With no qualifying shapes and no b, the result is
    /// CellRange5.Empty.
    /// </summary>
    internal CellRange5 GetUsedRange(UsedRangeType a, CellRange5? b, ExportMode c = ExportMode.Default)
    {
      List<Shape2> usedShapes = this.GetShapesOfType(a);

      var r = CellRange5.Empty;
      // These sentinels mean "not set". Only one bounds rectangle is ever folded in, so min and
      // max against them just copy its values: mn_x and mn_gx hold rows, mn_y and mn_gy hold
      // columns.
      int mn_x = Int32.MaxValue;
      int mn_gx = Int32.MinValue;

      int mn_y = Int32.MaxValue;
      int mn_gy = Int32.MinValue;
      var ub = new CalcOperand();

      foreach (var shape in usedShapes)
      {
        if ((c == ExportMode.Json))
        {
          if (!shape.IsJsonExportable)
            continue;
        }

        // Anchor row or column plus offset is turned into points, giving the rectangle the anchors
        // describe.
        double top = shape.RowToPoints(shape.TopRow, shape.TopOffset);
        double left = shape.ColumnToPoints(shape.LeftColumn, shape.LeftOffset);

        double bottom = shape.RowToPoints(shape.BottomRow, shape.BottomOffset);
        double right = shape.ColumnToPoints(shape.RightColumn, shape.RightOffset);

        LayoutRect orig_rect = new LayoutRect(
          left,
          top,
          Math.Abs(right - left),
          Math.Abs(bottom - top)
          );
        // Width and height are absolute values, so this skips only shapes whose two anchors land
        // on the same point on one axis.
        if (orig_rect.Width <= 0 || orig_rect.Height <= 0)
          continue;

        // The anchor rectangle is fitted against the shape's stored position and size, and then
        // transformed, so the bounds reflect the shape's transform.
        var fitted_rect = shape.FitToBounds(orig_rect, new LayoutRect(shape.Left, shape.Top, shape.Width, shape.Height));

        var rc = shape.TransformBounds(fitted_rect);
        if (c == ExportMode.Graphics)
        {
          if (!shape.IsDisplayed || !shape.IsPrintable)
            continue;
          LayoutRect bounds = shape.PrintBounds;
          CellRange5 cells = sheet.ToCellRange(bounds, RenderTarget.Pdf);
          ub.Add(cells);
        }
        else
        {
          CellRange5 cells = sheet.ToCellRange(rc, RenderTarget.Screen);
          ub.Add(cells);
        }
      }

      // b is merged even when no shape qualified, so the result can be b alone.
      if (b.HasValue)
      {
        ub.Add(b.Value);
      }

      if (!ub.IsEmpty)
      {
        var rect = ub.Bounds;
        mn_x = Math.Min(mn_x, rect.StartRow);
        mn_gx = Math.Max(mn_gx, rect.EndRow);

        mn_y = Math.Min(mn_y, rect.StartColumn);
        mn_gy = Math.Max(mn_gy, rect.EndColumn);
      }
      // RowCount and ColumnCount are End minus Start, taken from the merged bounds. When nothing
      // was added, r stays CellRange5.Empty.
      if (mn_x != Int32.MaxValue && mn_gx != Int32.MinValue)
      {
        // For example, merged bounds with StartRow 2 and EndRow 7 give Row 2 and RowCount 5.
        r.Row = mn_x;
        r.RowCount = mn_gx - mn_x;
      }

      if (mn_y != Int32.MaxValue && mn_gy != Int32.MinValue)
      {
        r.Column = mn_y;
        r.ColumnCount = mn_gy - mn_y;
      }

      return r;
    }

    /// <summary>
    /// When all five flags are set, this returns the raw list itself, kinds that match no flag
    /// included, so callers must not modify the result. Otherwise each flag is mapped to ShapeType
    /// values, and shapes are kept by exact type match.
    /// </summary>
    private List<Shape2> GetShapesOfType(UsedRangeType a)
    {
      if ((a & UsedRangeType.Chart) == UsedRangeType.Chart &&
          (a & UsedRangeType.Comment) == UsedRangeType.Comment &&
          (a & UsedRangeType.Slicer) == UsedRangeType.Slicer &&
          (a & UsedRangeType.Shape) == UsedRangeType.Shape &&
          (a & UsedRangeType.Picture) == UsedRangeType.Picture)
      {
        return this.shapes;
      }

      var lst = new List<ShapeType>();

      if ((a & UsedRangeType.Chart) == UsedRangeType.Chart)
        lst.Add(ShapeType.Chart);

      if ((a & UsedRangeType.Comment) == UsedRangeType.Comment)
      {
        lst.Add(ShapeType.Comment);
      }

      if ((a & UsedRangeType.Slicer) == UsedRangeType.Slicer)
        lst.Add(ShapeType.Slicer);

      // The Shape flag alone covers seven shape types, including groups, form controls and lines.
      if ((a & UsedRangeType.Shape) == UsedRangeType.Shape)
      {
        lst.Add(ShapeType.AutoShape);
        lst.Add(ShapeType.Group);
        lst.Add(ShapeType.FormControl);
        lst.Add(ShapeType.TextBox);
        lst.Add(ShapeType.Callout);
        lst.Add(ShapeType.FreeForm);
        lst.Add(ShapeType.Line);
      }

      if ((a & UsedRangeType.Picture) == UsedRangeType.Picture)
      {
        lst.Add(ShapeType.Picture);
        lst.Add(ShapeType.Graphic);
      }

      var ls = new List<Shape2>();
      foreach (var shape in this.shapes)
      {
        if (lst.Contains(shape.Type))
        {
          ls.Add(shape);
        }
      }

      return ls;
    }

    private void OnFormatChanged(object sender, FormatChangeArgs e)
    {
      // Forwarding happens only when the change includes the number-format part, and only to
      // top-level charts; charts inside groups are not reached.
      if (e.Format != null && (e.Format.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode)
      {
        foreach (var shape in this.shapes)
        {
          if (shape is ChartShape chart)
          {
            chart.Core.Model.OnFormatChanged(e.Key, e.Format);
          }
        }
      }
    }

    private void OnRowColumnChanging(object sender, RowColumnChangeArgs e)
    {
      foreach (var shape in this.shapes)
      {
        // This runs before rows or columns move, so each shape's pending layout is settled against
        // the old grid first.
        shape.RefreshPendingLayout();
      }
    }

    private void OnRowColumnChanged(object sender, RowColumnChangeArgs e)
    {
      // Every shape in the raw list is re-anchored, notes and threaded comments included; charts
      // also get the changed ranges for their data references.
      foreach (var shape in this.shapes)
      {
        if (shape is ChartShape)
        {
          ((ChartShape)shape).Core.Model.OnRangesChanged(e.Ranges);
        }
        else if (shape is CommentShape2)
        {
          // Notes react only to hide and unhide; inserts and deletes reach them only through the
          // anchor update below.
          if (e.Kind == VisibilityChange.Hidden || e.Kind == VisibilityChange.UnHidden)
          {
            ((CommentShape2)shape).UpdateVisibility(e.Ranges, e.Kind);
          }
        }

        UpdateShapeAnchor(e, shape);
      }
    }

    /// <summary>
    /// Re-anchors one shape after a row or column change. How it does so depends on the placement
    /// option. MoveAndSize applies the insert or delete, refreshes the anchor and rescales any
    /// picture crop. FreeFloating re-applies its current bounds. Move shifts its anchors and
    /// recomputes size and position from them.
    /// </summary>
    private void UpdateShapeAnchor(RowColumnChangeArgs e, Shape2 shape)
    {
      if (shape == null)
        return;

      LayoutRect oldBounds;
      // Group children are processed before the group itself, so the group's own update sees
      // children already moved.
      if (shape is ShapeGroup)
      {
        foreach (Shape2 child in shape.GroupItems.Items)
        {
          UpdateShapeAnchor(e, child);
        }
      }

      // The old size is captured before the change, because the crop rescale below needs both the
      // old and the new size.
      oldBounds = new LayoutRect(shape.Left, shape.Top, shape.Width, shape.Height);
      if (shape.PlacementOption == Placement.MoveAndSize)
      {
        ICrop crop = null;
        if (shape is PictureShape)
        {
          // The crop is read before the shape is resized.
          crop = shape.PictureFormat.Crop;
        }

        if (e.Kind == VisibilityChange.Insert)
        {
          shape.OnRowsColumnsInserted(e.Ranges, shape.PlacementOption);
        }
        else if (e.Kind == VisibilityChange.Delete)
        {
          shape.OnRowsColumnsDeleted(e.Ranges, shape.PlacementOption);
        }

        // The anchor is not refreshed while the workbook's cell map reports it is calculating.
        if (!sheet.Book.CellMap.IsCalculating)
        {
          shape.UpdateAnchor();
        }

        if (crop != null)
        {
          // Crop values scale by the ratio of new size to old size. For example, a width going
          // from 100 to 150 turns PictureOffsetX 10 into 15 and PictureWidth 80 into 120.
          crop.PictureOffsetX = crop.PictureOffsetX / oldBounds.Width * shape.Width;
          crop.PictureOffsetY = crop.PictureOffsetY / oldBounds.Height * shape.Height;
          crop.PictureWidth = crop.PictureWidth / oldBounds.Width * shape.Width;
          crop.PictureHeight = crop.PictureHeight / oldBounds.Height * shape.Height;
          return;
        }
      }
      else
      {
        if (shape.PlacementOption == Placement.FreeFloating)
        {
          // A free-floating shape keeps its absolute position; re-applying its own current values
          // lets its anchor cells follow the shifted grid.
          shape.SetBounds(shape.Top, shape.Left, shape.Height, shape.Width);
          return;
        }

        if (shape.PlacementOption == Placement.Move)
        {
          if (e.Kind == VisibilityChange.Insert)
          {
            shape.OnRowsColumnsInserted(e.Ranges, shape.PlacementOption);
          }
          else if (e.Kind == VisibilityChange.Delete)
          {
            shape.OnRowsColumnsDeleted(e.Ranges, shape.PlacementOption);
          }

          // Size is recomputed before position, both from the anchors just shifted.
          shape.RecalculateSizeFromAnchors();
          shape.RecalculatePositionFromAnchors();
        }
      }
    }

    /// <summary>
    /// Applies the same placement rules as UpdateShapeAnchor, but for a shifted range and
    /// direction. Unlike that method, it does not descend into groups, does not skip during
    /// calculation and does not rescale crops.
    /// </summary>
    private void OnRangeShifted(object sender, RangeShiftArgs e)
    {
      foreach (var shape in this.shapes)
      {
        if (shape is ChartShape)
        {
          ((ChartShape)shape).Core.Model.OnRangesChanged(new List<CellReference>() { e.Range });
        }

        Shape2 current = shape;
        if (current != null)
        {
          if (current.PlacementOption == Placement.MoveAndSize)
          {
            if (e.Kind == VisibilityChange.Insert)
            {
              current.OnRangeInserted(e.Range, e.Direction, current.PlacementOption);
            }
            else if (e.Kind == VisibilityChange.Delete)
            {
              current.OnRangeDeleted(e.Range, e.Direction, current.PlacementOption);
            }

            current.UpdateAnchor();
          }
          else if (current.PlacementOption == Placement.FreeFloating)
          {
            current.SetBounds(current.Top, current.Left, current.Height, current.Width);
          }
          else if (current.PlacementOption == Placement.Move)
          {
            if (e.Kind == VisibilityChange.Insert)
            {
              current.OnRangeInserted(e.Range, e.Direction, current.PlacementOption);
            }
            else if (e.Kind == VisibilityChange.Delete)
            {
              current.OnRangeDeleted(e.Range, e.Direction, current.PlacementOption);
            }

            current.RecalculateSizeFromAnchors();
            current.RecalculatePositionFromAnchors();
          }
        }
      }
    }

    /// <summary>
    /// The name is checked against every shape name in the raw list, whatever the shape kind.
    /// </summary>
    internal string GenerateName(string f)
    {
      return GenerateUniqueName(f, this.shapeNames);
    }

    internal string GenerateUniqueName(string f, List<string> g)
    {
      // Counting starts at the list size plus one. For example, with names "Chart 1", "Chart 2"
      // and "Chart 4", it tries "Chart 4", finds it taken and returns "Chart 5". Because all kinds
      // share the list, the first chart on a sheet holding two pictures is "Chart 3".
      int now_no = g.Count + 1;
      string nu = null;
      do
      {
        nu = f + now_no++;
      } while (g.Contains(nu));

      string s = nu;
      return s;
    }

    internal string GenerateAutoShapeName(AutoShapeType h)
    {
      // The enum member's name followed by a space is used as the prefix.
      return this.GenerateUniqueName(h.ToString() + " ", this.shapeNames);
    }

    internal string GenerateAutoShapeNameIn(AutoShapeType h, List<string> now)
    {
      return this.GenerateUniqueName(h.ToString() + " ", now);
    }

    internal string GenerateChartName()
    {
      return this.GenerateName("Chart ");
    }

    internal string GenerateCommentName()
    {
      return this.GenerateName("Comment ");
    }

    internal string GenerateThreadedCommentName()
    {
      return this.GenerateName("CommentThreaded ");
    }

    internal string GenerateSlicerName()
    {
      return this.GenerateName("Slicer ");
    }

    internal string GeneratePictureName(bool is_vector = false)
    {
      if (is_vector)
        return this.GenerateName("Graphic ");
      else
        return this.GenerateName("Picture ");
    }

    internal string GenerateGroupName()
    {
      return this.GenerateName("Group ");
    }

    internal string GenerateConnectorName(ConnectorType v)
    {
      return GenerateConnectorNameIn(v, this.shapeNames);
    }

    internal string GenerateConnectorNameIn(ConnectorType v, List<string> ch0)
    {
      string h = "";
      // Any other connector type leaves the prefix empty, so only a space and the counter remain.
      if (v == ConnectorType.Elbow)
        h = "Elbow Connector";
      else if (v == ConnectorType.Curve)
        h = "Curved Connector";
      else if (v == ConnectorType.Straight)
        h = "Straight Arrow Connector";

      return GenerateUniqueName(h + " ", ch0);
    }

    /// <summary>
    /// Renumbers ShapeIds from 2 in raw-list order; SyncToWorkbook calls it before writing anchors.
    /// </summary>
    public void ResetZOrderAscending()
    {
      this.nextZOrder = 2;
      foreach (var shape in this.shapes)
      {
        AssignZOrder(shape);
      }
    }

    public void ResetZOrderDescending()
    {
      // Uses the same walk as the ascending reset, from a different starting id.
      this.nextZOrder = -1000000;
      foreach (var shape in this.shapes)
      {
        AssignZOrder(shape);
      }
    }

    /// <summary>
    /// Group members are numbered before the group itself. For example, starting at 2, the order
    /// [A, Group{B, C}, D] gives A=2, B=3, C=4, Group=5 and D=6. Form controls keep their ids and
    /// do not use up a number.
    /// </summary>
    private void AssignZOrder(Shape2 shape)
    {
      if (shape is ShapeGroup)
      {
        AssignGroupZOrder(shape.GroupItems);
        ((ShapeGroup)shape).ShapeId = this.nextZOrder++;
        return;
      }

      if (shape.Type != ShapeType.FormControl)
      {
        shape.ShapeId = this.nextZOrder++;
      }
    }

    private void AssignGroupZOrder(GroupItemCollection items)
    {
      foreach (Shape2 shape in (IEnumerable<Shape2>)items)
      {
        AssignZOrder(shape);
      }
    }

    /// <summary>
    /// Walks top-level shapes and nested groups and lets each connector resolve its start against
    /// the context; LoadFromWorksheet calls it only after every shape exists.
    /// </summary>
    private void ApplyConnectors(DrawingContext2 context)
    {
      foreach (var shape in this.shapes)
      {
        if (shape is ShapeGroup)
        {
          ApplyGroupConnectors(shape as ShapeGroup, context);
        }
        else if (shape is ConnectorShape)
        {
          ((ConnectorShape)shape).ApplyConnectorStart(context);
        }
      }
    }

    private void ApplyGroupConnectors(Shape2 parent_shape, DrawingContext2 context)
    {
      foreach (Shape2 shape in (IEnumerable<Shape2>)parent_shape.GroupItems)
      {
        if (shape is ShapeGroup)
        {
          ApplyGroupConnectors(shape, context);
        }
        else if (shape is ConnectorShape)
        {
          ((ConnectorShape)shape).ApplyConnectorStart(context);
        }
      }
    }

    private Shape2 FindInChart(ChartShape chart, string name)
    {
      // Shapes held by a chart are searched through its Series collection, descending into any
      // groups found there.
      foreach (Shape2 shape in chart.Core.Series)
      {
        if (shape.Name == name)
          return shape;

        if (shape is ShapeGroup)
        {
          var sp = FindInGroup(shape, name);
          if (sp != null)
            return sp;
        }
      }

      return null;
    }

    /// <summary>
    /// Depth-first search in which a member's own name is checked before descending into it; the
    /// first match wins.
    /// </summary>
    private Shape2 FindInGroup(Shape2 parent_shape, string name)
    {
      foreach (Shape2 shape in (IEnumerable<Shape2>)parent_shape.GroupItems)
      {
        if (shape.Name == name)
          return shape;

        if (shape is ShapeGroup)
        {
          var sp = FindInGroup(shape, name);
          if (sp != null)
            return sp;
        }
      }

      return null;
    }

    /// <summary>
    /// Same walk as FindInGroup, matching on ShapeId instead of name.
    /// </summary>
    private Shape2 FindInGroupById(Shape2 parent_shape, int index)
    {
      foreach (Shape2 shape in (IEnumerable<Shape2>)parent_shape.GroupItems)
      {
        if (shape.ShapeId == index)
          return shape;

        if (shape is ShapeGroup)
        {
          var sp = FindInGroupById(shape, index);
          if (sp != null)
            return sp;
        }
      }

      return null;
    }

    internal bool HasHiddenShapes
    {
      get
      {
        // Enumerates only the visible view, so notes and threaded comments never count here.
        foreach (Shape2 shape in this)
        {
          if (!shape.IsDrawingShape)
            return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Rebuilds the sheet's saved drawing data from the raw list. Empty VML layers are dropped and
    /// ShapeIds renumbered. A chart sheet writes only its sheet chart. Other sheets write linked
    /// pictures, notes and threaded comments into VML layers and every drawing shape into the
    /// layout anchors. b is passed through to the linked-picture conversion.
    /// </summary>
    internal void SyncToWorkbook(DrawingContext2 a, int b)
    {
      DrawingLayout layout = sheet.Layout;
      layout.Anchors.Clear();
      List<DrawingLayer> vml_rc = sheet.VmlDrawing.Layers.Items;
      List<DrawingLayer> cells_vml_rc = sheet.LegacyVmlDrawing.Layers.Items;
      List<DrawingLayer> picture_rc = sheet.Layout.LinkedPictureLayers.Items;
      DrawingLayer vml, vml_threaded, vml_picture;
      int shape_id;

      // The loop walks backwards, so RemoveAt does not shift the next layer into the index just
      // checked.
      for (int i = vml_rc.Count - 1; i >= 0; i--)
      {
        if (vml_rc[i].Kind == DrawingKind.Empty)
          vml_rc.RemoveAt(i);
      }

      for (int i = cells_vml_rc.Count - 1; i >= 0; i--)
      {
        if (cells_vml_rc[i].Kind == DrawingKind.Empty)
          cells_vml_rc.RemoveAt(i);
      }

      ResetZOrderAscending();

      vml = null;
      vml_threaded = null;
      vml_picture = null;
      // This counter numbers only linked-picture VML shapes, separately from the ShapeIds assigned
      // above.
      shape_id = 1;

      if (sheet.IsChartSheet)
      {
        Shape2 sheet_chart = null;
        foreach (var shape in this.shapes)
        {
          ChartShape chart = shape as ChartShape;
          if (chart != null && chart.IsChartSheetChart)
          {
            sheet_chart = chart;
            break;
          }
        }

        // A chart sheet with no chart flagged as the sheet chart cannot be written, so this
        // throws.
        if (sheet_chart == null)
          throw new InvalidOperationException(LocalizedMessages.ExceptionChartSheetHasNoChart);

        layout.Anchors.Add(sheet_chart.BuildModel(a, true));
        return;
      }

      foreach (var shape in this.shapes)
      {
        // This check does not exclude the branches below, so a linked picture that is also a
        // drawing shape gets a drawing anchor too.
        if (shape is PictureShape && shape.IsLinkedPicture)
        {
          if (vml_picture == null)
          {
            vml_picture = new DrawingLayer();
            vml_picture.Kind = DrawingKind.LinkedPictureVmlDrawing;
            picture_rc.Add(vml_picture);
          }

          CommentShape wsdr = (shape as PictureShape).ToVmlShape(shape_id, vml_picture, b);
          shape_id++;
          picture_rc[picture_rc.Count - 1].Shapes.Add(wsdr);
        }

        if (shape is CommentShape2)
        {
          CommentShape2 comment = shape as CommentShape2;
          ShapeContainer rs = ((FormatConverter<ShapeContainer>)comment).BuildModel(a, true);
          // The first note creates a new VML layer; later entries go to whichever layer is last in
          // the list.
          if (vml == null)
          {
            vml = new DrawingLayer();
            vml.Shapes.Add(rs.Shape);
            vml_rc.Add(vml);
          }
          else
          {
            vml_rc[vml_rc.Count - 1].Shapes.Add(rs.Shape);
          }

          // The anchors returned by the build are stored on the cell comment; LoadFromWorksheet
          // hands them back when rebuilding the note.
          comment.Comment.Anchors = rs.Anchors;
        }
        else if (shape is ThreadedCommentShape)
        {
          ShapeEntry rs = ((FormatConverter<ShapeEntry>)(shape as ThreadedCommentShape)).BuildModel(a, true);
          if (vml_threaded == null)
          {
            vml_threaded = new DrawingLayer();
            vml_threaded.Shapes.Add(rs.Shape);
            vml_rc.Add(vml_threaded);
          }
          else
          {
            vml_rc[vml_rc.Count - 1].Shapes.Add(rs.Shape);
          }
        }
        else if (shape.IsDrawingShape)
        {
          OOModels.DrawingAnchor rs = shape.BuildModel(a, true);
          layout.Anchors.Add(rs);
        }
      }
    }

    /// <summary>
    /// Builds shapes from the sheet's saved data. Anchors the converter cannot turn into a shape
    /// are skipped. Notes and threaded comments come from the VML layers. Connectors are resolved,
    /// and theme fill and line styles applied, only after every shape is in the list.
    /// </summary>
    internal void LoadFromWorksheet(DrawingContext2 a)
    {
      bool has_top_layer;
      Dictionary<string, CellComment> dict;
      FormatStyleList styles;

      foreach (OOModels.DrawingAnchor oo_parent in sheet.Layout.Anchors)
      {
        Shape2 shape = AnchorFlagsConverter.CreateShape(sheet, oo_parent, null);
        if (shape != null)
        {
          this.AddShapeInternal(shape);
        }
      }

      // If any loaded shape is top-layer, notes and threads added below are inserted before it;
      // otherwise they are appended.
      has_top_layer = false;
      foreach (var shape in this.shapes)
      {
        if (shape.IsTopLayer)
        {
          has_top_layer = true;
          break;
        }
      }

      dict = this.GetCommentsByCell();

      foreach (DrawingLayer layer in sheet.VmlDrawing.Layers.Items)
      {
        foreach (CommentShape comment in layer.Shapes)
        {
          // A VML shape is matched to a cell comment through the string form of a one-cell range,
          // the same form GetCommentsByCell uses as its keys.
          string key = new CellRange5(comment.Row, comment.Column, 1, 1).ToString();
          if (dict.ContainsKey(key))
          {
            if (comment.ClientData?.ObjectType == "Note")
            {
              var comment_obj = dict[key];
              var shape = new CommentShape2(sheet, comment_obj);
              ((FormatConverter<ShapeContainer>)shape).ApplyModel(new ShapeContainer() { Shape = comment, Anchors = comment_obj.Anchors }, sheet.Workbook);
              this.AddShape(shape, has_top_layer);
            }
          }
        }
      }

      // The same layers are scanned again for threads, so a cell holding both a note and a thread
      // yields both shapes.
      foreach (DrawingLayer layer in sheet.VmlDrawing.Layers.Items)
      {
        foreach (CommentShape comment in layer.Shapes)
        {
          CommentThread comment_obj = this.FindThreadedComment(comment.Row, comment.Column);
          if (comment_obj != null)
          {
            var shape = new ThreadedCommentShape(sheet, comment_obj);
            ((FormatConverter<ShapeEntry>)shape).ApplyModel(new ShapeEntry() { Shape = comment, Name = comment_obj.ShapeName }, sheet.Workbook);
            this.AddShape(shape, has_top_layer);
          }
        }
      }

      ApplyConnectors(a);

      styles = sheet.GetThemeScheme().FormatScheme.Scheme;
      foreach (var shape in this.shapes)
      {
        this.ApplyThemeStyles(styles, shape, a);
      }
    }

    /// <summary>
    /// Group members are styled one by one. Fill index 0 or 1000 clears the fill. Indices 2 to 999
    /// use FillStyles, and indices above 1001 use BackgroundFillStyles after subtracting 1000; 1
    /// and 1001 change nothing. For example, 1003 selects BackgroundFillStyles[2]. Line index 0
    /// clears the line; any other index selects LineStyles[index - 1].
    /// </summary>
    private void ApplyThemeStyles(FormatStyleList styles, Shape2 shape, DrawingContext2 context)
    {
      if (shape is ShapeGroup)
      {
        foreach (Shape2 child in (IEnumerable<Shape2>)shape.GroupItems)
        {
          this.ApplyThemeStyles(styles, child, context);
        }
      }
      else
      {
        if (!shape.StyleReference.HasSource)
          return;

        int fill_index = shape.StyleReference.FillType;
        if (fill_index == 0 || fill_index == 1000)
        {
          ((ShapeColor)shape.StyleReference.FillFormat.Color).BeginUpdate();
          shape.StyleReference.FillFormat.Color.ColorType = SolidColorType.None;
          ((ShapeColor)shape.StyleReference.FillFormat.Color).EndUpdate();
        }
        else if (styles != null)
        {
          if (fill_index < 1000 && fill_index != 1)
          {
            shape.StyleReference.FillFormat.ApplyFillStyle(styles.FillStyles[fill_index - 1] as OOModels.ShapeFillBase, context, true);
          }

          if (fill_index > 1001)
          {
            fill_index -= 1000;
            shape.StyleReference.FillFormat.ApplyFillStyle(styles.BackgroundFillStyles[fill_index - 1] as OOModels.ShapeFillBase, context, true);
          }
        }

        int line_index = shape.StyleReference.LineType;
        if (line_index == 0)
        {
          ((ShapeColor)shape.StyleReference.LineFormat.Color).BeginUpdate();
          shape.StyleReference.LineFormat.Color.ColorType = SolidColorType.None;
          ((ShapeColor)shape.StyleReference.LineFormat.Color).EndUpdate();
          // This return only ends the current shape; the line-style lookup is skipped because
          // there is no line.
          return;
        }

        if (styles != null)
        {
          shape.StyleReference.LineFormat.ApplyLineStyle((styles.LineStyles[line_index - 1] as OOModels.AxisStyleSettings).ToLineFormat(), context, true);
        }
      }
    }

    /// <summary>
    /// When several comments share a range string, the first one enumerated is kept.
    /// </summary>
    private Dictionary<string, CellComment> GetCommentsByCell()
    {
      var dict = new Dictionary<string, CellComment>();
      foreach (CellComment comment in sheet.Comments)
      {
        if (!dict.ContainsKey(comment.Range.ToString()))
        {
          dict.Add(comment.Range.ToString(), comment);
        }
      }

      return dict;
    }

    /// <summary>
    /// Returns the first thread whose range starts at the given cell, or null.
    /// </summary>
    private CommentThread FindThreadedComment(int row, int column)
    {
      foreach (CommentThread comment in sheet.CommentsThreaded)
      {
        if (comment.Range.Row == row)
        {
          if (comment.Range.Column == column)
            return comment;
        }
      }

      return null;
    }

    /// <summary>
    /// Searches the raw list, so notes and threads can be found by name. A top-level name is
    /// checked before charts and groups are searched, and the first match wins.
    /// </summary>
    internal Shape2 FindShapeByName(string name)
    {
      foreach (var shape in this.shapes)
      {
        if (shape.Name == name)
          return shape;

        if (shape is ChartShape)
        {
          var sp = FindInChart(shape as ChartShape, name);
          if (sp != null)
            return sp;
        }

        if (shape is ShapeGroup)
        {
          var sp = FindInGroup(shape, name);
          if (sp != null)
            return sp;
        }
      }

      return null;
    }

    /// <summary>
    /// Charts are not searched, only top-level shapes and nested groups.
    /// </summary>
    internal Shape2 FindShapeById(int n)
    {
      foreach (var shape in this.shapes)
      {
        if (shape.ShapeId == n)
          return shape;

        if (shape is ShapeGroup)
        {
          var sp = FindInGroupById(shape, n);
          if (sp != null)
            return sp;
        }
      }

      return null;
    }

    internal void RemoveShape(Shape2 a)
    {
      // A grouped shape is removed only from its parent group; the raw list and the name list are
      // left unchanged.
      if (a.ParentGroup != null)
      {
        a.ParentGroup.GroupItems.Remove(a);
        return;
      }

      this.shapes.Remove(a);
      this.isShapesDirty = true;
      // List.Remove drops only the first matching name.
      this.shapeNames.Remove(a.Name);
    }

    /// <summary>
    /// Returns the first note anchored at the given row and column, or null.
    /// </summary>
    internal Shape2 FindCommentShape(int n, int table_index)
    {
      foreach (var shape in this.shapes)
      {
        var c = shape as CommentShape2;
        if (c != null)
        {
          if (c.Comment.Range.Row == n)
          {
            if (c.Comment.Range.Column == table_index)
              return shape;
          }
        }
      }
      return null;
    }

    internal void RemoveCommentShapes(int n, int table_index)
    {
      if (this.shapes == null)
        return;

      for (int c = 0; c < this.shapes.Count; c++)
      {
        var i = this.shapes[c] as CommentShape2;
        if (i != null)
        {
          if (i.Comment.Range.Row == n)
          {
            if (i.Comment.Range.Column == table_index)
              RemoveShape(i);
          }
        }
      }
    }

    internal Shape2 AddCommentShape(CellComment comment, string no, string name = null)
    {
      // A missing or empty name is replaced by a generated "Comment " name.
      Shape2 cms = new CommentShape2(sheet, string.IsNullOrEmpty(name) ? GenerateCommentName() : name, comment, no);
      this.AddShapeInternal(cms);

      return cms;
    }

    internal Shape2 FindThreadedCommentShape(int n, int table_index)
    {
      foreach (var shape in this.shapes)
      {
        var c = shape as ThreadedCommentShape;
        if (c != null)
        {
          if (c.CommentThread.Range.Row == n)
          {
            if (c.CommentThread.Range.Column == table_index)
              return shape;
          }
        }
      }

      return null;
    }

    internal void RemoveThreadedCommentShapes(int n, int table_index)
    {
      if (this.shapes == null)
        return;

      for (int c = 0; c < this.shapes.Count; c++)
      {
        var i = this.shapes[c] as ThreadedCommentShape;
        if (i != null)
        {
          if (i.CommentThread.Range.Row == n)
          {
            if (i.CommentThread.Range.Column == table_index)
            {
              RemoveShape(i);
              this.shapeNames.Remove(i.Name);
            }
          }
        }
      }
    }

    internal Shape2 AddThreadedCommentShape(CommentThread _comment, string no, string name = null)
    {
      // A missing or empty name is replaced by a generated "CommentThreaded " name.
      Shape2 cms = new ThreadedCommentShape(sheet, string.IsNullOrEmpty(name) ? GenerateThreadedCommentName() : name, _comment, no);
      this.AddShapeInternal(cms);

      return cms;
    }

    internal void NotifyCellsChanged(IEnumerable<CellRange5> sp)
    {
      // Walking from the end means that removing the current shape during its own callback does
      // not skip the shapes still to be visited.
      for (int i = this.shapes.Count - 1; i >= 0; i--)
      {
        this.shapes[i].OnCellsChanged(sp);
      }
    }

    /// <summary>
    /// Tiles the source area across the target area using integer division. For example, a 2x3
    /// source into a 5x6 target gives ct 2 and ce 2, so four copies start at rows Row and Row+2 and
    /// columns Column and Column+3; the leftover fifth row gets no copy.
    /// </summary>
    internal void CopyShapesToRange(CellRange5 old_area, CellRange5 new_area, IDrawingAnchor c, bool move = false)
    {
      int ct = new_area.RowCount / old_area.RowCount;
      int ce = new_area.ColumnCount / old_area.ColumnCount;

      for (int a1 = 0; a1 < ct; a1++)
      {
        for (int a2 = 0; a2 < ce; a2++)
        {
          int r = new_area.Row + old_area.RowCount * a1;
          int c3 = new_area.Column + old_area.ColumnCount * a2;

          CopyShapesToCell(old_area, r, c3, c, move);
        }
      }
    }

    /// <summary>
    /// ほかのシートのシェイプを対象範囲に複製する。
    /// </summary>
    /// <param name="sh">複製先のシート</param>
    /// <param name="new_row">新しいセル範囲の先頭行</param>
    /// <param name="new_column">新しいセル範囲の先頭列</param>
    internal void CopyShapesToCell(CellRange5 old_area, int new_row, int new_column, IDrawingAnchor sh, bool move = false)
    {
      // The count is taken before the loop, so shapes appended to this list while copying are not
      // visited.
      int cnt = this.shapes.Count;
      var to_delete = new List<Shape2>();
      for (int ig = 0; ig < cnt; ig++)
      {
        var shape = this.shapes[ig];
        // Notes and threaded comments are never copied here.
        if (shape is CommentShape2)
          continue;
        if (shape is ThreadedCommentShape)
          continue;

        var onik = GetCellRanges(shape);
        // A shape is copied when any of its inner cell ranges, as computed by GetCellRanges, lies
        // inside the source area.
        if (onik.Any((z) => old_area.ContainsRange(z)))
        {
          var s = shape.CopyTo(new RenderArea(old_area.Row, old_area.Column, old_area.RowCount, old_area.ColumnCount), new_column, new_row, sh, ig + 1, move);
          if (move)
          {
            // Originals moved to another sheet are collected and deleted only after the loop, so
            // the list is not changed while it is being walked.
            if (sh != sheet)
            {
              to_delete.Add(shape);
            }
          }

          if (s != null)
          {
            var p = s as PictureShape;
            var f = shape.PictureFormat as PictureData;
            // A background picture keeps its background flag, layout and z-order, and goes into
            // the target's background pictures instead of its shapes.
            if (p != null && f != null && f.IsBackground)
            {
              var target_format = (PictureData)p.PictureFormat;
              target_format.IsBackground = f.IsBackground;
              target_format.Layout = f.Layout;
              target_format.ZOrder = f.ZOrder;
              sh.BackgroundPictures.AddShapeItem(s);
            }
            else if (shape != s)
            {
              sh.Shapes.AddShapeItem(s);
            }
            s.OnCopied();
          }
        }
      }

      foreach (var deleteShape in to_delete)
      {
        deleteShape.Delete(true);
      }
    }

    /// <summary>
    /// Returns the cells a shape covers, used to test whether it lies inside an area. An end anchor
    /// with offset 0 sits on the cell edge, so that cell is excluded. On any axis spanning three or
    /// more cells, the outer cells are trimmed. For example, TopRow 2 with BottomRow 6 at offset 0,
    /// and LeftColumn 1 with RightColumn 4 at offset 5, give r=4, s=4 and the range (3, 2, 2, 2).
    /// </summary>
    internal static List<CellRange5> GetCellRanges(Shape2 a)
    {
      var l = new List<CellRange5>();

      int n = a.BottomOffset == 0.0 ? a.BottomRow - 1 : a.BottomRow;
      int m = a.RightOffset == 0.0 ? a.RightColumn - 1 : a.RightColumn;
      int b = a.TopRow;
      int c = a.LeftColumn;
      int r = n - a.TopRow + 1;
      int s = m - a.LeftColumn + 1;

      if (r >= 3 && s >= 3)
      {
        l.Add(new CellRange5(b + 1, c + 1, r - 2, s - 2));
      }
      else if (r == 1 && s >= 3)
      {
        l.Add(new CellRange5(b, c + 1, r, s - 2));
      }
      else if (s == 1 && r >= 3)
      {
        l.Add(new CellRange5(b + 1, c, r - 2, s));
      }
      else if (r == 2 && s >= 3)
      {
        // With two rows, each row is kept as its own one-row range, trimmed only on columns.
        l.Add(new CellRange5(b, c + 1, 1, s - 2));
        l.Add(new CellRange5(b + 1, c + 1, 1, s - 2));
      }
      else if (s == 2 && r >= 3)
      {
        l.Add(new CellRange5(b + 1, c, r - 2, 1));
        l.Add(new CellRange5(b + 1, c + 1, r - 2, 1));
      }
      else if (s <= 2 && r <= 2)
      {
        // Shapes spanning at most two cells on both axes yield one single-cell range per covered
        // cell.
        for (int ny = b; ny < b + r; ny++)
        {
          for (int nx = c; nx < c + s; nx++)
          {
            l.Add(new CellRange5(ny, nx, 1, 1));
          }
        }
      }
      return l;
    }

    internal void AddShapeItem(Shape2 shape)
    {
      this.AddShapeInternal(shape);
    }

    public Shape2 AddChart(ChartType v, double x, double y, double x2, double y2)
    {
      return this.AddNamedChart(null, v, x, y, x2, y2);
    }

    public Shape2 AddNamedChart(string name, ChartType v, double x, double y, double x2, double y2)
    {
      if (string.IsNullOrEmpty(name))
        name = this.GenerateName("Chart ");

      Shape2 shape = new ChartShape(sheet, name, v, x, y, x2, y2);
      if (sheet.IsChartSheet)
      {
        shape.IsChartSheetChart = true;
      }

      this.AddShapeInternal(shape);

      return shape;
    }

    internal void AddShapeInternal(Shape2 a)
    {
      this.AddShape(a, true);
    }

    /// <summary>
    /// When b is true, a top-layer shape goes to the end and any other shape goes before the first
    /// top-layer shape. When b is false, the shape is always appended. The name is inserted at the
    /// same index, and the visible cache is marked stale.
    /// </summary>
    private void AddShape(Shape2 a, bool b)
    {
      int index;
      if (b)
      {
        if (a.IsTopLayer)
        {
          index = this.shapes.Count;
        }
        else
        {
          index = FindInsertIndex(this.shapes);
        }
      }
      else
      {
        index = this.shapes.Count;
      }

      this.shapes.Insert(index, a);
      this.isShapesDirty = true;
      this.shapeNames.Insert(index, a.Name);
    }

    /// <summary>
    /// Returns the index of the first top-layer shape, or the count if there is none. For example,
    /// [A, B(top), C] gives 1.
    /// </summary>
    public static int FindInsertIndex(List<Shape2> a)
    {
      var index = a.Count;
      for (int i = 0; i < a.Count; i++)
      {
        if (a[i].IsTopLayer)
        {
          index = i;
          break;
        }
      }

      return index;
    }

    public Shape2 AddPicture(string a, double b, double c, double d, double e, bool y = false)
    {
      return this.AddNamedPicture(null, a, b, c, d, e, y);
    }

    public Shape2 AddNamedPicture(string name, string path, double x, double y, double rwidth, double rheight, bool is_background = false)
    {
      // Whether the image is SVG is judged from the path, and that choice selects a "Graphic " or
      // "Picture " default name.
      bool is_svg = !string.IsNullOrEmpty(path) && AnchorFlagsConverter.GetImageType(path) == ImageType.SVG;
      name = this.GetPictureName(name, is_background, is_svg);

      // A negative width or height means the image's own size is used for that dimension.
      GetImageSize(null, path, ref rwidth, ref rheight);

      Shape2 picture = PictureShape.CreateFromFile(sheet, name, path, x, y, rwidth, rheight, is_background);
      this.AddShapeInternal(picture);
      return picture;
    }

    private string GetPictureName(string name, bool is_background, bool is_vector = false)
    {
      if (String.IsNullOrEmpty(name))
      {
        if (is_background)
        {
          // Background pictures get their own name prefix, even when they are SVG.
          name = this.GenerateName(BackPicture_Default);
        }
        else if (is_vector)
        {
          name = this.GenerateName("Graphic ");
        }
        else
        {
          name = this.GenerateName("Picture ");
        }
      }

      return name;
    }

    public Shape2 AddPictureFromStream(Stream a, ImageType v, double x, double y, double r, double bw, bool background_picture = false)
    {
      return this.AddNamedPictureFromStream(null, a, v, x, y, r, bw, background_picture);
    }

    public Shape2 AddNamedPictureFromStream(string name, Stream sc, ImageType v, double x, double y, double r, double bw, bool background_picture = false)
    {
      bool is_vector = v == ImageType.SVG;
      name = this.GetPictureName(name, background_picture, is_vector);

      GetImageSize(sc, null, ref r, ref bw);

      Shape2 cms = PictureShape.CreateFromStream(sheet, name, sc, v, x, y, r, bw, background_picture);
      this.AddShapeInternal(cms);
      return cms;
    }

    private void GetImageSize(Stream sc, string path, ref double r, ref double bw)
    {
      // The image is loaded only when at least one dimension is negative. For example, r = -1 and
      // bw = 50 keep 50 and take the width from the image.
      if (r < 0 || bw < 0)
      {
        var image = sc != null
            ? GrapeCity.Documents.Drawing.Image.FromStream(sc, false, 0)
            : GrapeCity.Documents.Drawing.Image.FromFile(path, default(GrapeCity.Documents.Drawing.ImageBinding), 0);
        if (r < 0)
          r = image.Width;
        if (bw < 0)
          bw = image.Height;
      }
    }

    const string BackPicture_Default = "BackgroundPicture ";

    /// <summary>
    /// The ready-made placement collections are passed straight to the picture.
    /// </summary>
    internal Shape2 AddPictureFromMemory(string text_name, MemoryStream cs, ImageType rep_type, double rx, double ry, double rwidth, double rheight, AnchorCollection<double> dims, AnchorCollection<double> dimw)
    {
      if (String.IsNullOrEmpty(text_name))
      {
        if (rep_type == ImageType.SVG)
          text_name = this.GenerateName("Graphic ");
        else
          text_name = this.GenerateName("Picture ");
      }

      Shape2 picture = PictureShape.CreateWithPlacement(sheet, text_name, cs, rep_type, rx, ry, rwidth, rheight, dims, dimw);
      this.AddShapeInternal(picture);

      return picture;
    }

    internal Shape2 AddPictureAutoSize(string name, string text, double rx, double ry, double? width = default, double? height = default)
    {
      // When neither size is given, the size comes from the range the formula evaluates to, capped
      // at 40 rows and 30 columns.
      if (!width.HasValue && !height.HasValue)
      {
        var dims = PictureData.EvaluateFormula(sheet, text);
        height = (sheet as Worksheet3).GetRowSum(dims.StartRow, Math.Min(dims.RowCount, 40), false);
        width = (sheet as Worksheet3).GetColumnWidthInUnits(RenderTarget.Pdf, dims.StartColumn, Math.Min(dims.ColumnCount, 30), false);
      }
      name = this.GetPictureName(name, false, false);
      Shape2 picture = PictureShape.CreateFromFileDefault(sheet, name, text, rx, ry, width.Value, height.Value);
      this.AddShapeInternal(picture);
      return picture;
    }

    public Shape2 AddAutoShape(AutoShapeType autoShapeType, double x, double y, double rwidth, double rheight)
    {
      return this.AddNamedAutoShape(null, autoShapeType, x, y, rwidth, rheight);
    }

    /// <summary>
    /// オブジェクトを作りシェイプを介して返す
    /// </summary>
    public Shape2 AddNamedAutoShape(string name, AutoShapeType autoShapeType, double x, double y, double rwidth, double rheight)
    {
      // The enum's default value is not accepted as a shape type.
      if (autoShapeType == default(AutoShapeType))
        throw new ArgumentException(LocalizedMessages.ExceptionInvalidValue + autoShapeType.ToString());

      if (string.IsNullOrEmpty(name))
      {
        name = this.GenerateAutoShapeName(autoShapeType);
      }

      Shape2 auto_shape = new AutoShapeElement(sheet, name, autoShapeType, x, y, rwidth, rheight);

      this.AddShapeInternal(auto_shape);
      return auto_shape;
    }

    /// <summary>
    /// グループシェイプを作る
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="rwidth"></param>
    /// <param name="rheight"></param>
    public ShapeGroup AddGroup(double x, double y, double rwidth, double rheight)
    {
      // Group names always use the "Group " counter; no name parameter is taken.
      ShapeGroup a = new ShapeGroup(sheet, GenerateName("Group "), x, y, rwidth, rheight);

      this.AddShapeInternal(a);

      return a;
    }

    /// <summary>
    /// 図形を追加する
    /// </summary>
    /// <param name="a"></param>
    public void AddExistingShape(Shape2 a)
    {
      this.AddShapeInternal(a);
    }

    public Shape2 AddConnector(ConnectorType v, double x, double y, double rwidth, double rheight)
    {
      return this.AddNamedConnector(null, v, x, y, rwidth, rheight);
    }

    public Shape2 AddNamedConnector(string name, ConnectorType v, double x, double y, double rwidth, double rheight)
    {
      if (string.IsNullOrEmpty(name))
      {
        name = this.GenerateConnectorName(v);
      }

      Shape2 cms = new ConnectorShape(sheet, name, v, x, y, rwidth, rheight);

      this.AddShapeInternal(cms);

      return cms;
    }

    internal Shape2 AddShapeFromEtl(IDrawingSlicer backing, double x, double y, double rwidth, double rheight)
    {
      // These four methods wrap the backing object in a slicer shape and add it with the normal
      // layer ordering.
      Shape2 slicer = new SlicerShape(sheet, backing, x, y, rwidth, rheight);
      this.AddShapeInternal(slicer);
      return slicer;
    }

    internal Shape2 AddShapeFromEts(IShape2 backing, double x, double y, double rwidth, double rheight)
    {
      Shape2 slicer = new TableSlicerShape(sheet, backing, x, y, rwidth, rheight);
      this.AddShapeInternal(slicer);
      return slicer;
    }

    internal Shape2 AddShapeFromEtlWithOffsets(IDrawingSlicer backing, double x, double y, double rwidth, double rheight, AnchorCollection<double> dims, AnchorCollection<double> dimw)
    {
      Shape2 slicer = new SlicerShape(sheet, backing, x, y, rwidth, rheight, dims, dimw);
      this.AddShapeInternal(slicer);
      return slicer;
    }

    internal Shape2 AddShapeFromEtsWithOffsets(IShape2 backing, double x, double y, double rwidth, double rheight, AnchorCollection<double> dims, AnchorCollection<double> dimw)
    {
      Shape2 slicer = new TableSlicerShape(sheet, backing, x, y, rwidth, rheight, dims, dimw);
      this.AddShapeInternal(slicer);
      return slicer;
    }

    /// <summary>
    /// Gets the shape specified by the index.
    /// </summary>
    /// <value>オブジェクト名またはインデックス番号</value>
    [IndexerName("g")]
    public Shape2 this[int index]
    {
      get
      {
        // Indexes the visible view, so notes and threaded comments cannot be reached by number.
        var draws = VisibleShapes;
        if (index < 0 || index >= draws.Count)
          throw new IndexOutOfRangeException();
        return draws[index];
      }
    }

    /// <summary>
    /// Gets the shape specified by the index.
    /// </summary>
    /// <value>オブジェクト名またはインデックス番号</value>
    [IndexerName("g")]
    public Shape2 this[string name]
    {
      get
      {
        // Unlike the number indexer, this searches the raw list, groups and chart contents, so a
        // note is reachable by its name.
        var shape = FindShapeByName(name);
        if (shape == null)
          throw new IndexOutOfRangeException();
        return shape;
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return VisibleShapes.GetEnumerator();
    }

    public Shape2 AddChartDefaultSize(ChartType v, double x, double y, double rwidth, double bw)
    {
      // The DefaultSize methods convert each point value to pixels with FontMetrics before
      // delegating.
      return this.AddChart(v, FontMetrics.PointsToPixels(x, -1), FontMetrics.PointsToPixels(y, -1), FontMetrics.PointsToPixels(rwidth, -1), FontMetrics.PointsToPixels(bw, -1));
    }

    public Shape2 AddNamedChartDefaultSize(string path, double x, double y, double r, double bw)
    {
      // Despite the chart-style name, this adds a picture from the path.
      return this.AddPicture(path, FontMetrics.PointsToPixels(x, -1), FontMetrics.PointsToPixels(y, -1), FontMetrics.PointsToPixels(r, -1), FontMetrics.PointsToPixels(bw, -1), false);
    }

    public Shape2 AddPictureDefaultSize(Stream st, ImageType v, double x, double y, double r, double bw, bool background_picture = false)
    {
      return this.AddPictureFromStream(st, v, FontMetrics.PointsToPixels(x, -1), FontMetrics.PointsToPixels(y, -1), FontMetrics.PointsToPixels(r, -1), FontMetrics.PointsToPixels(bw, -1), background_picture);
    }

    public Shape2 AddAutoShapeDefaultSize(AutoShapeType autoShapeType, double x, double y, double rwidth, double rheight)
    {
      return this.AddAutoShape(autoShapeType, FontMetrics.PointsToPixels(x, -1), FontMetrics.PointsToPixels(y, -1), FontMetrics.PointsToPixels(rwidth, -1), FontMetrics.PointsToPixels(rheight, -1));
    }

    public Shape2 AddConnectorDefaultSize(ConnectorType v, double x, double y, double rwidth, double bw)
    {
      return this.AddConnector(v, FontMetrics.PointsToPixels(x, -1), FontMetrics.PointsToPixels(y, -1), FontMetrics.PointsToPixels(rwidth, -1), FontMetrics.PointsToPixels(bw, -1));
    }

    public IEnumerator<Shape2> GetEnumerator()
    {
      return VisibleShapes.GetEnumerator();
    }

    /// <summary>
    /// Each clone is added to a new collection for target. Cloned notes and threaded comments are
    /// also registered with the target sheet, so that they save with their cells. Shapes whose
    /// CloneForSheet returns null are dropped.
    /// </summary>
    public ShapeCollection CloneTo(IDrawingAnchor target, bool moveing = false)
    {
      // The new collection subscribes to the target's layout events in its constructor. Clones go
      // through AddShapeInternal, so the layer ordering rules apply again.
      var r = new ShapeCollection(target);
      for (int i = 0; i < this.shapes.Count; i++)
      {
        var shape = this.shapes[i];

        var sp = shape.CloneForSheet(target);
        if (sp != null)
        {
          r.AddShapeInternal(sp);
          if (shape is CommentShape2)
            target.Comments.Add(((CommentShape2)sp).Comment);
          if (shape is ThreadedCommentShape)
            target.AddThreadedComment((GrapeCity.Documents.Excel.CommentThread)((ThreadedCommentShape)sp).CommentThread);
        }
      }
      return r;
    }
  }
}
