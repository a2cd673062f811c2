/*
 * Places a shape of type Slicer tied to an IShape2 object on a sheet and moves it to and from a
 * TimeSlicerFrame model whose graphic data carries TimelineProperties. LoadFromModel and
 * BuildModel carry visibility, lock and client-data values, OnFormulaLoaded maps a grouped shape's
 * offset into sheet points, and the copy methods clone the IShape2 object onto the target sheet's
 * lf.qj list. A copy into another workbook also copies or reuses the workbook cache in kg.qe and
 * adds a "#N/A" defined name for it; deleting the shape passes sug to the object's aid.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;
namespace GrapeCity.Documents.Excel.Drawing;

internal class TableSlicerShape : Shape2
{
	private IShape2 cache;

	private TimeSlicerFrame frame;

	public override ShapeType Type => ShapeType.Slicer;

	/// <summary>
	/// Counts as true while hx holds no value.
	/// </summary>
	public bool ShowHeader
	{
		get
		{
			if (!hx.HasValue)
			{
				return true;
			}
			return hx.Value;
		}
		set
		{
			hx = value;
		}
	}

	public bool ShowFilterButton
	{
		get
		{
			if (hw is bool)
			{
				return (bool)hw;
			}
			return true;
		}
		set
		{
			hw = value;
		}
	}

	public IShape2 SlicerCache => cache;

	/// <summary>
	/// The name comes from slc.qk; negative sizes throw after the base constructor, zero is
	/// accepted, and only this overload assigns Placement.FreeFloating to ig.
	/// </summary>
	public TableSlicerShape(IDrawingAnchor sl, IShape2 slc, double left = 0.0, double top = 0.0, double width = 0.0, double height = 0.0)
		: base(sl, slc.qk, left, top, width, height)
	{
		if (width < 0.0 || height < 0.0)
		{
			throw new InvalidOperationException(LocalizedMessages.ExceptionShapeSize);
		}
		cache = slc;
		ig = Placement.FreeFloating;
	}

	public TableSlicerShape(IDrawingAnchor sl, IShape2 slc, double left, double top, double width, double height, AnchorCollection<double> w, AnchorCollection<double> h)
		: base(sl, slc.qk, left, top, width, height, w, h)
	{
		if (width < 0.0 || height < 0.0)
		{
			throw new InvalidOperationException(LocalizedMessages.ExceptionShapeSize);
		}
		cache = slc;
	}

	public void Reinitialize(IDrawingAnchor sl, string name, double left, double top, double width, double height, AnchorCollection<double> w, AnchorCollection<double> h)
	{
		i(sl, name, left, top, width, height, w, h);
	}

	/// <summary>
	/// No IShape2 is bound here, so cache and SlicerCache stay null; OnDeleted allows for that.
	/// </summary>
	public TableSlicerShape(IDrawingAnchor sl, string name, double left, double top, double width, double height, AnchorCollection<double> w, AnchorCollection<double> h)
		: base(sl, name, left, top, width, height, w, h)
	{
	}

	/// <summary>An empty timeline shape on a sheet for the same timeline; a copy loads its model into it.</summary>
	public override Shape2 CopyTo(IDrawingHost host)
	{
		return new TableSlicerShape((IDrawingAnchor)host, cache);
	}

	internal override Shape2 CloneForSheet(IDrawingHost host)
	{
		IDrawingAnchor sl = (IDrawingAnchor)host;
		OOModels.DrawingAnchor mdDrawing = BuildModel(sl.Workbook, false);
		IShape2 cacheCopy = cache.aic(sl);
		// The name is always made unique here, unlike CreateCopy with fromCopy true.
		cacheCopy.qk = EnsureUniqueName(sl, cacheCopy.qk);
		// Inside one workbook no cache is copied or remapped; the copy keeps cache.qm.
		if (AnchorSheet.Workbook != sl.Workbook)
		{
			// A null qv stays null instead of being resolved.
			cacheCopy.qv = ((cache.qv != null) ? sl.aae.sr.uh.ResolveName(cache.qv, AnchorSheet.aae.sr.uh) : null);
			Dictionary<string, string> nameMap = AnchorSheet.aaf;
			// aaf remembers which target name each source cache got, so later slicers of the same
			// cache reuse it rather than adding another.
			if (!nameMap.TryGetValue(cache.qm, out var newName))
			{
				newName = cache.qm;
				DrawingObject tableCache = AnchorSheet.Workbook.kg.qe[cache.qm].aia(sl.aac);
				ISlicerCacheList targetCaches = sl.Workbook.kg.qe;
				// A name already in the target list is replaced by one from ahy, stored on the
				// copied cache as qf.
				if (targetCaches.Contains(newName))
				{
					newName = sl.Workbook.kg.ahy(targetCaches, tableCache.qg, null);
					tableCache.qf = newName;
				}
				targetCaches.Add(tableCache);
				nameMap.Add(cache.qm, newName);
				INameCollection names = sl.aac.CellMap.ek;
				if (!names.Contains(newName))
				{
					names.Add(newName, "#N/A", false);
				}
			}
			cacheCopy.qm = newName;
		}
		sl.lf.qj.Add(cacheCopy);
		TableSlicerShape obj = new TableSlicerShape(sl, cacheCopy);
		obj.LoadFromModel(mdDrawing, sl.Workbook);
		return obj;
	}

	private string EnsureUniqueName(IDrawingAnchor worksheet, string name)
	{
		bool flag = true;
		while (flag)
		{
			flag = false;
			// Restarts the scan over all worksheets after each rename by AnchorSheet.aus and stops
			// after a pass with no shape of that name.
			foreach (Worksheet3 sheet in worksheet.aac.Worksheets)
			{
				flag = ((ShapeCollection)sheet.Shapes).FindShapeByName(name) != null;
				if (flag)
				{
					name = AnchorSheet.aus(name);
					break;
				}
			}
		}
		return name;
	}

	internal override void OnFormulaLoaded(OOModels.GroupNode mdShapeProps, DrawingContext2 ctx)
	{
		frame = mdShapeProps as TimeSlicerFrame;
		if (s != null)
		{
			// With s set, the model must be an AlternateContentShape with a, a.f and a.f.b
			// present.
			Transform2D anchor = ((AlternateContentShape)mdShapeProps).a.f.b;
			ChildScaleX = (double)FontMetrics.PointsToEmu(ParentShapeGroup.Width) / (double)ParentShapeGroup.GroupModel.b.n.k.c;
			ChildScaleY = (double)FontMetrics.PointsToEmu(ParentShapeGroup.Height) / (double)ParentShapeGroup.GroupModel.b.n.k.d;
			if (anchor.f != null)
			{
				// Example: offset 1905000 EMU, group origin 635000 and scale 1 give 1270000 EMU,
				// which is 100 pt past the group's Left.
				Left = FontMetrics.EmuToPoints((long)((anchor.f.c - ParentShapeGroup.GroupModel.b.n.j.c) * ChildScaleX)) + ParentShapeGroup.Left;
				Top = FontMetrics.EmuToPoints((long)((anchor.f.d - ParentShapeGroup.GroupModel.b.n.j.d) * ChildScaleY)) + ParentShapeGroup.Top;
			}
			bu(anchor.g);
		}
	}

	internal override OOModels.GroupNode SaveFormula(DrawingContext2 ctx, bool cloneIfPossible = true)
	{
		if (frame != null)
		{
			// False swaps the field for frame.a(), which later saves then reuse.
			frame = (cloneIfPossible ? frame : frame.a());
		}
		else
		{
			// The new frame's transform points at the same position and size objects as frame.d
			// and frame.e.
			frame = new TimeSlicerFrame();
			frame.d = new PositionXY
			{
				c = FontMetrics.PointsToEmu(iz_),
				d = FontMetrics.PointsToEmu(iy_)
			};
			frame.e = new SizeWH
			{
				c = FontMetrics.PointsToEmu(m),
				d = FontMetrics.PointsToEmu(n)
			};
			frame.f = new GraphicFrame
			{
				a = new GraphicFrameNonVisualData
				{
					c = new ShapeNonVisualProps
					{
						m = ix_,
						n = Name,
						q = !t
					}
				},
				b = new Transform2D
				{
					f = frame.d,
					g = frame.e,
					j = aez,
					i = aey,
					h = (int)RotationIn60000ths
				},
				c = new ShapeTextBody
				{
					b = new GraphicData
					{
						j = new TimelineProperties
						{
							b = Name
						}
					}
				}
			};
		}
		frame.Name = Name;
		frame.b = cache.qk;
		DrawingObject tableCache = AnchorSheet.Workbook.kg.qe[cache.qm];
		// c only reports whether the workbook's kg.qe list yields an entry for cache.qm; the name
		// fields are rewritten on every save.
		frame.c = tableCache != null;
		return frame;
	}

	public override OOModels.DrawingAnchor BuildModel(DrawingContext2 ctx, bool cloneIfPossible = true)
	{
		OOModels.DrawingAnchor model = base.BuildModel(ctx, cloneIfPossible);
		if (model.x == null)
		{
			model.x = new ClientData();
		}
		model.x.c = r;
		model.w = SaveFormula(ctx, cloneIfPossible) as AlternateContentShape;
		if (model.w == null)
		{
			model.w = new AlternateContentShape();
		}
		if (model.w.a == null)
		{
			model.w.a = new AlternateChoice();
		}
		if (model.w.a.f == null)
		{
			model.w.a.f = new GraphicFrame();
		}
		// Missing levels, including the TimelineProperties node, are created so every write below
		// has a target.
		if (model.w.a.f.c == null)
		{
			model.w.a.f.c = new ShapeTextBody();
		}
		if (model.w.a.f.c.b == null)
		{
			model.w.a.f.c.b = new GraphicData();
		}
		if (model.w.a.f.c.b.j == null)
		{
			model.w.a.f.c.b.j = new TimelineProperties();
		}
		if (model.w.a.f.a == null)
		{
			model.w.a.f.a = new GraphicFrameNonVisualData();
		}
		if (model.w.a.f.a.c == null)
		{
			model.w.a.f.a.c = new ShapeNonVisualProps();
		}
		model.w.a.f.a.c.n = Name;
		model.w.a.f.a.c.q = !t;
		model.w.a.f.a.c.p = ht;
		model.w.a.f.a.c.o = p;
		cf(model.w.a.f.a.c);
		if (model.w.a.f.a.d == null)
		{
			model.w.a.f.a.d = new GraphicFrameProperties();
		}
		if (model.w.a.f.a.d.c == null)
		{
			model.w.a.f.a.d.c = new GraphicFrameLocks();
		}
		// Stored inverted; LoadFromModel reads them back with the same inversion.
		model.w.a.f.a.d.c.m = !ShowHeader;
		model.w.a.f.a.d.c.n = !ShowFilterButton;
		return model;
	}

	public override void LoadFromModel(OOModels.DrawingAnchor mDrawing, DrawingContext2 ctx)
	{
		base.LoadFromModel(mDrawing, ctx);
		if (mDrawing != null && mDrawing.x != null)
		{
			r = mDrawing.x.c;
		}
		// A model lacking any level down to a.f.a.c leaves the visibility, name and display
		// settings as they are.
		if (mDrawing == null || mDrawing.w == null || mDrawing.w.a == null || mDrawing.w.a.f == null || mDrawing.w.a.f.a == null || mDrawing.w.a.f.a.c == null)
		{
			return;
		}
		t = !mDrawing.w.a.f.a.c.q;
		ht = mDrawing.w.a.f.a.c.p;
		p = mDrawing.w.a.f.a.c.o;
		hz = cd(mDrawing.w.a.f.a.c.l);
		if (mDrawing.w.a.f.a.c.n != null)
		{
			cn(mDrawing.w.a.f.a.c.n);
		}
		if (mDrawing.w.a.f.a.d != null && mDrawing.w.a.f.a.d.c != null)
		{
			ShowHeader = !mDrawing.w.a.f.a.d.c.m;
			ShowFilterButton = !mDrawing.w.a.f.a.d.c.n;
		}
	}

	internal override Shape2 CreateCopy(IDrawingHost host, bool fromCopy = false, int xDelta = 0, int yDelta = 0)
	{
		IDrawingAnchor worksheet = (IDrawingAnchor)host;
		if (AnchorSheet.Workbook == worksheet.Workbook)
		{
			// Same-workbook copies clone the IShape2, rename it unless fromCopy, and get the first
			// constructor's zero position and size.
			IShape2 cacheCopy = cache.aic(worksheet);
			if (!fromCopy)
			{
				cacheCopy.qk = EnsureUniqueName(worksheet, cacheCopy.qk);
			}
			worksheet.lf.qj.Add(cacheCopy);
			return new TableSlicerShape(worksheet, cacheCopy);
		}
		return CloneForSheet(worksheet);
	}

	protected override void OnDeleted()
	{
		if (cache != null)
		{
			cache.aid(sug);
		}
	}
}
