/*
 * Keeps a worksheet's form controls consistent across three stores: the drawing shapes in Shapes,
 * the VML shapes in DrawingPart's ControlVmlDrawing lookups, and the "x14" extension items in
 * ControlExtensions. The constructor and SyncControls rebuild Shapes by walking the host's anchors
 * through groups and alternate content. AddControl and RemoveControl edit all three stores for one
 * FormContextBinding and also maintain ControlList and ControlEntries. SyncControls rebuilds
 * ControlEntries by matching extension items to shapes and VML shapes through numeric ids, then
 * removes ids that lack a drawing shape. It only binds items named in ControlsByName, which
 * nothing in this class fills.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Forms;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
  internal class ShapeControlSyncer : ControlSyncBase, IControlShapeSheet
  {
    private readonly IDrawingHost host;
    private DrawingData drawingPart;
    private IList<ShapeBody> shapes;
    private ControlExtensionList controlExtensions;
    private readonly Dictionary<string, FormControlState> controlsByName = new Dictionary<string, FormControlState>();
    private readonly List<FormControlState> controlList = new List<FormControlState>();
    private readonly List<FormContextBinding> controlEntries = new List<FormContextBinding>();
    private static readonly ILogger logger = AppLogger.CreateLogger<ShapeControlSyncer>();

    /// <summary>
    /// The cast requires the worksheet to implement IDrawingHost. Shapes are loaded immediately, so
    /// Shapes is non-null after construction.
    /// </summary>
    public ShapeControlSyncer(IWorksheet2 worksheet)
    {
      this.host = (IDrawingHost) worksheet;
      this.LoadShapes();
    }

    /// <summary>
    /// Shapes is replaced by a fresh list each time, so a shape added through AddShapeModel that is
    /// not among the host's anchors is dropped on the next reload.
    /// </summary>
    private void LoadShapes()
    {
      var elements = ((IDrawingAnchor)this.host).Layout.Anchors;
      this.Shapes = new List<ShapeBody>();
      foreach (Drawing.OOModels.DrawingAnchor element in elements)
        ShapeControlSyncer.CollectFromElement(element, this.Shapes, 0);
    }

    /// <summary>
    /// Collects the anchor's own shape, then walks element.b and element.w at the same depth.
    /// </summary>
    private static void CollectFromElement(Drawing.OOModels.DrawingAnchor element, IList<ShapeBody> target, int depth)
    {
      if (element == null)
        return;
      ShapeControlSyncer.AddShape(element.Shape, target);
      ShapeControlSyncer.CollectFromGroup(element.b, target, depth);
      ShapeControlSyncer.CollectFromGroup(element.w, target, depth);
    }

    private static void CollectFromGroup(GroupNode node, IList<ShapeBody> target, int depth)
    {
      if (node == null)
        return;
      // Depth grows by one per group container or alternate-content level, so a node under the
      // seventeenth nested level throws instead of recursing further.
      if (depth > 16)
        throw new FormatException("Internal error: Inner GroupObject is too deep.");
      ShapeBody shape = node as ShapeBody;
      if (shape != null)
      {
        ShapeControlSyncer.AddShape(shape, target);
      }
      else
      {
        GroupContainer container = node as GroupContainer;
        if (container != null)
        {
          if (container.c == null)
            return;
          foreach (GroupNode child in container.c)
            ShapeControlSyncer.CollectFromGroup(child, target, depth + 1);
        }
        else
        {
          // Node types other than shapes, containers and alternate content are skipped.
          AlternateContent alternate = node as AlternateContent;
          if (alternate == null)
            return;
          ShapeControlSyncer.CollectFromAlternate(alternate, target, depth + 1);
        }
      }
    }

    private static void CollectFromAlternate(AlternateContent alternate, IList<ShapeBody> target, int depth)
    {
      if (alternate == null)
        return;
      // Shapes from both the choice and the fallback are collected; the choice's elements continue
      // at the same depth.
      AlternateChoice choice = alternate.a;
      if (choice != null)
      {
        ShapeControlSyncer.AddShape(choice.n, target);
        ShapeControlSyncer.CollectFromElement(choice.j, target, depth);
        ShapeControlSyncer.CollectFromElement(choice.k, target, depth);
      }
      AlternateFallback fallback = alternate.b;
      if (fallback == null)
        return;
      ShapeControlSyncer.AddShape(fallback.c, target);
    }

    private static void AddShape(ShapeBody shape, IList<ShapeBody> target)
    {
      // Contains is a linear search, so loading n shapes costs O(n²) comparisons; a shape reached
      // through several paths is kept once.
      if (shape == null || target.Contains(shape))
        return;
      target.Add(shape);
    }

    public DrawingData DrawingPart
    {
      get => this.drawingPart;
      set => this.drawingPart = value;
    }

    public IList<ShapeBody> Shapes
    {
      get => this.shapes;
      set => this.shapes = value;
    }

    public ControlExtensionList ControlExtensions
    {
      get => this.controlExtensions;
      set => this.controlExtensions = value;
    }

    public Dictionary<string, FormControlState> ControlsByName => this.controlsByName;

    public List<FormControlState> ControlList => this.controlList;

    public List<FormContextBinding> ControlEntries => this.controlEntries;

    /// <summary>
    /// Each part of the binding goes to its own store; RemoveControl undoes the same five steps.
    /// </summary>
    public void AddControl(FormContextBinding binding)
    {
      this.AddShapeModel(binding.ShapeModel);
      this.AddVmlShape(binding.Drawing);
      this.AddControlExtension(binding.ShapeSettings);
      this.ControlList.Add(binding.Parent);
      this.ControlEntries.Add(binding);
    }

    private void AddShapeModel(ShapeBody shape)
    {
      if (this.Shapes == null)
        this.Shapes = new List<ShapeBody>();
      if (this.Shapes.Contains(shape))
        return;
      this.Shapes.Add(shape);
    }

    private void AddVmlShape(VmlShape vmlShape)
    {
      if (this.DrawingPart == null)
        this.DrawingPart = new DrawingData();
      DrawingData part = this.DrawingPart;
      ShapeLookup lookup = null;
      // Only the first lookup of kind ControlVmlDrawing receives new VML shapes; if none exists,
      // one is created and appended.
      foreach (ShapeLookup candidate in part.e)
      {
        if (candidate.g == DrawingKind.ControlVmlDrawing)
        {
          lookup = candidate;
          break;
        }
      }
      if (lookup == null)
      {
        lookup = new ShapeLookup()
        {
          g = DrawingKind.ControlVmlDrawing
        };
        part.e.Add(lookup);
      }
      lookup.i.Add(vmlShape);
    }

    /// <summary>
    /// Builds the chain ControlExtensions, c, First, Pairs on demand and tags the outer pair and
    /// each new pair with "x14". One pair is appended per call, so adding the same item twice
    /// stores it twice.
    /// </summary>
    private void AddControlExtension(ChartItem item)
    {
      if (this.ControlExtensions == null)
        this.ControlExtensions = new ControlExtensionList();
      ControlExtensionList extensions = this.ControlExtensions;
      if (extensions.c == null)
        extensions.c = new Pair<ChartItemCollection>();
      Pair<ChartItemCollection> c = extensions.c;
      c.Key = "x14";
      if (c.First == null)
        c.First = new ChartItemCollection();
      ChartItemCollection collection = c.First;
      if (collection.Pairs == null)
        collection.Pairs = new List<Pair<ChartItem>>();
      IList<Pair<ChartItem>> pairs = collection.Pairs;
      Pair<ChartItem> pair = new Pair<ChartItem>();
      pairs.Add(pair);
      pair.Key = "x14";
      pair.First = item;
    }

    public void SyncControls()
    {
      // Shapes are reloaded from the host first, so the id maps reflect the current layout.
      this.LoadShapes();
      if (this.ControlExtensions == null)
        return;
      // Each builder returns null only when its source store is missing, and any early return
      // leaves ControlEntries untouched.
      Dictionary<int, ShapeBody> dictionary1 = this.BuildIdToShapeMap();
      if (dictionary1 == null)
        return;
      Dictionary<string, int> dictionary2 = this.BuildNameToIdMap();
      if (dictionary2 == null)
        return;
      Dictionary<int, VmlShape> dictionary3 = this.BuildIdToVmlMap(dictionary2);
      if (dictionary3 == null)
        return;
      // Entries are rebuilt from scratch only once all three maps exist.
      this.ControlEntries.Clear();
      HashSet<int> failedIds = new HashSet<int>();
      foreach (ChartItem item in this.ControlExtensions)
      {
        FormControlState state;
        // An item is bound only when its Visible flag is false and its Name is already in
        // ControlsByName; other items are left as they are.
        if (!item.Visible && this.ControlsByName.TryGetValue(item.Name, out state))
        {
          int f = item.Id;
          ShapeBody shape;
          if (!dictionary1.TryGetValue(f, out shape))
          {
            // An id with no drawing shape is logged and queued for removal. An id that has a shape
            // but no VML shape is skipped without being removed.
            ShapeControlSyncer.logger.LogWarning("Failed to load a control (Id='{ShapeId}')", (object) f);
            failedIds.Add(item.Id);
          }
          else
          {
            VmlShape vmlShape;
            if (dictionary3.TryGetValue(f, out vmlShape))
              this.ControlEntries.Add(new FormContextBinding(vmlShape, shape, state, item));
          }
        }
      }
      this.RemoveFailed(failedIds, dictionary3);
    }

    /// <summary>
    /// SyncControls calls this only after BuildIdToVmlMap returned a map, which means DrawingPart
    /// is non-null when its e list is read.
    /// </summary>
    private void RemoveFailed(HashSet<int> ids, Dictionary<int, VmlShape> vmlShapes)
    {
      this.ControlExtensions.RemoveControls(ids);
      ShapeControlSyncer.RemoveShapes(ids, this.Shapes);
      ShapeControlSyncer.RemoveVmlShapes(ids, this.DrawingPart.e, vmlShapes);
    }

    private static void RemoveVmlShapes(HashSet<int> ids, List<ShapeLookup> lookups, Dictionary<int, VmlShape> vmlShapes)
    {
      // Unlike RemoveVmlShape, this removes the VML shape from every lookup, whatever its kind.
      foreach (int key in ids)
      {
        VmlShape vmlShape;
        if (vmlShapes.TryGetValue(key, out vmlShape))
        {
          foreach (ShapeLookup lookup in lookups)
            lookup.i.Remove(vmlShape);
        }
      }
    }

    private static void RemoveShapes(HashSet<int> ids, IList<ShapeBody> shapes)
    {
      // Iterates backwards so RemoveAt does not shift entries not yet visited; shapes without k.c
      // are kept.
      for (int index = shapes.Count - 1; index >= 0; --index)
      {
        int? m1 = shapes[index]?.k?.c?.m;
        if (m1.HasValue && ids.Contains(m1.Value))
          shapes.RemoveAt(index);
      }
    }

    /// <summary>
    /// Maps each ClientMacroObject's non-null macro.a to the owning shape's c.m id; if two shapes
    /// carry the same text, the later shape wins.
    /// </summary>
    private Dictionary<string, int> BuildNameToIdMap()
    {
      if (this.Shapes == null)
        return null;
      Dictionary<string, int> dictionary = new Dictionary<string, int>();
      foreach (ShapeBody shape in this.Shapes)
      {
        BodyModel c = shape?.k?.c;
        if (c != null)
        {
          ExtensionList l = c.l;
          if (l != null)
          {
            foreach (BlipFillItem entry in l.b)
            {
              if (entry is ClientMacroObject)
              {
                ClientMacroObject macro = (ClientMacroObject) entry;
                if (macro.a != null)
                  dictionary[macro.a] = c.m;
              }
            }
          }
        }
      }
      return dictionary;
    }

    /// <summary>
    /// Shapes lacking k.c are skipped; when a c.m id repeats, the later shape wins.
    /// </summary>
    private Dictionary<int, ShapeBody> BuildIdToShapeMap()
    {
      if (this.Shapes == null)
        return null;
      Dictionary<int, ShapeBody> dictionary = new Dictionary<int, ShapeBody>();
      foreach (ShapeBody shape in this.Shapes)
      {
        if (shape?.k?.c != null)
        {
          int m = shape.k.c.m;
          dictionary[m] = shape;
        }
      }
      return dictionary;
    }

    private Dictionary<int, VmlShape> BuildIdToVmlMap(Dictionary<string, int> nameToId)
    {
      if (this.DrawingPart == null)
        return null;
      Dictionary<int, VmlShape> dictionary = new Dictionary<int, VmlShape>();
      foreach (ShapeLookup lookup in this.DrawingPart.e)
      {
        if (lookup.g == DrawingKind.ControlVmlDrawing)
        {
          foreach (VmlShape vmlShape in lookup.i)
          {
            // The key text is ab, or aa when ab is null. A name found by BuildNameToIdMap takes
            // priority; otherwise text made of "_x0000_s" plus digits is read as the id, so
            // "_x0000_s1025" gives 1025. VML shapes matching neither are left out.
            string s = vmlShape.ab;
            if (s == null)
              s = vmlShape.aa;
            int num;
            if (s != null && nameToId.TryGetValue(s, out num))
              dictionary[num] = vmlShape;
            else if (s != null && s.StartsWith("_x0000_s") && int.TryParse(s.Substring("_x0000_s".Length), out num))
              dictionary[num] = vmlShape;
          }
        }
      }
      return dictionary;
    }

    /// <summary>
    /// Parts that are already absent from their stores are simply not found; no step throws for
    /// them except through the extension chain.
    /// </summary>
    public void RemoveControl(FormContextBinding binding)
    {
      this.RemoveShapeModel(binding.ShapeModel);
      this.RemoveVmlShape(binding.Drawing);
      this.RemoveControlExtension(binding.ShapeSettings);
      this.ControlList.Remove(binding.Parent);
      this.ControlEntries.Remove(binding);
    }

    /// <summary>
    /// Both c.First and d are searched, so an item is removed wherever it was stored, not only
    /// where AddControlExtension put it.
    /// </summary>
    private void RemoveControlExtension(ChartItem item)
    {
      if (this.ControlExtensions == null)
        return;
      ControlExtensionList extensions = this.ControlExtensions;
      Pair<ChartItemCollection> c1 = extensions.c;
      if (c1 != null)
      {
        ChartItemCollection f = c1.First;
        ShapeControlSyncer.RemoveFromCollection(item, f);
      }
      ChartItemCollection d = extensions.d;
      if (d == null)
        return;
      ShapeControlSyncer.RemoveFromCollection(item, d);
    }

    /// <summary>
    /// Items and pairs are compared with == against the given item and scanned backwards, so every
    /// match is removed, including duplicates from repeated adds.
    /// </summary>
    private static void RemoveFromCollection(ChartItem item, ChartItemCollection collection)
    {
      IList<ChartItem> d = collection.Items;
      if (d != null)
      {
        for (int index = d.Count - 1; index >= 0; --index)
        {
          if (d[index] == item)
            d.RemoveAt(index);
        }
      }
      IList<Pair<ChartItem>> c = collection.Pairs;
      if (c == null)
        return;
      for (int index = c.Count - 1; index >= 0; --index)
      {
        if (c[index].First == item)
          c.RemoveAt(index);
      }
    }

    /// <summary>
    /// Only the first ControlVmlDrawing lookup is searched, which is the one AddVmlShape inserts
    /// into.
    /// </summary>
    private void RemoveVmlShape(VmlShape vmlShape)
    {
      if (this.DrawingPart == null)
        return;
      DrawingData part = this.DrawingPart;
      ShapeLookup lookup = null;
      foreach (ShapeLookup candidate in part.e)
      {
        if (candidate.g == DrawingKind.ControlVmlDrawing)
        {
          lookup = candidate;
          break;
        }
      }
      if (lookup == null)
        return;
      lookup.i.Remove(vmlShape);
    }

    /// <summary>
    /// List.Remove drops only the first equal entry. That is enough for lists built by AddShape and
    /// AddShapeModel, since both skip duplicates.
    /// </summary>
    private void RemoveShapeModel(ShapeBody shape)
    {
      if (this.Shapes == null)
        return;
      this.Shapes.Remove(shape);
    }
  }
}
