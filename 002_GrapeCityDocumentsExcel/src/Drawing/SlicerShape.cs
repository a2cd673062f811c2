/*
 * Places a slicer on a sheet as a drawing shape tied to an IDrawingSlicer object, and reads and
 * writes its graphic-frame model. LoadFromModel and BuildModel carry the visibility, lock and
 * client-data values between model and shape, while OnFormulaLoaded maps a grouped slicer's offset
 * into sheet points. Copying within the workbook clones the slicer object; copying to another
 * workbook also copies or reuses the workbook-level slicer cache and adds a "#N/A" defined name
 * for it. Deleting the shape passes sug to the slicer object's ahx.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;
namespace GrapeCity.Documents.Excel.Drawing;

internal class SlicerShape : Shape2
{
	private readonly IDrawingSlicer cache;

	private AlternateChartFrame frame;

	public override ShapeType Type => ShapeType.Slicer;

	/// <summary>
	/// Reads as true until a value is stored in hx.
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

	public IDrawingSlicer SlicerCache => cache;

	/// <summary>
	/// The shape takes its name from slc.qd; a zero size passes but a negative one throws after the
	/// base constructor has run, and only this overload assigns Placement.FreeFloating to ig.
	/// </summary>
	public SlicerShape(IDrawingAnchor sl, IDrawingSlicer slc, double left = 0.0, double top = 0.0, double width = 0.0, double height = 0.0)
		: base(sl, slc.qd, left, top, width, height)
	{
		if (width < 0.0 || height < 0.0)
		{
			throw new InvalidOperationException(LocalizedMessages.ExceptionShapeSize);
		}
		cache = slc;
		ig = Placement.FreeFloating;
	}

	public SlicerShape(IDrawingAnchor sl, IDrawingSlicer slc, double left, double top, double width, double height, AnchorCollection<double> w, AnchorCollection<double> h)
		: base(sl, slc.qd, left, top, width, height, w, h)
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
	/// Left empty, so a slicer name is not checked for duplicates here.
	/// </summary>
	protected override void ThrowIfNameTaken(string n)
	{
	}

	internal override void OnFormulaLoaded(OOModels.GroupNode mdShapeProps, DrawingContext2 ctx)
	{
		frame = mdShapeProps as AlternateChartFrame;
		if (s != null)
		{
			// When s is set the model must be an AlternateContentShape with a, a.f and a.f.b
			// present, since none of them is checked.
			Transform2D anchor = ((AlternateContentShape)mdShapeProps).a.f.b;
			ChildScaleX = (double)FontMetrics.PointsToEmu(ParentShapeGroup.Width) / (double)ParentShapeGroup.GroupModel.b.n.k.c;
			ChildScaleY = (double)FontMetrics.PointsToEmu(ParentShapeGroup.Height) / (double)ParentShapeGroup.GroupModel.b.n.k.d;
			if (anchor.f != null)
			{
				// Example: a child offset of 2540000 EMU, group origin 1270000 and scale 0.5 gives
				// 635000 EMU, which is 50 pt added to the group's Left.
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
			// With false the field itself is replaced by frame.Copy(), so later saves keep using
			// that copy.
			frame = (cloneIfPossible ? frame : frame.Copy());
		}
		else
		{
			// A shape with no loaded frame gets one built from its own fields passed through
			// PointsToEmu; the transform shares the same position and size objects as frame.e and
			// frame.f.
			frame = new AlternateChartFrame();
			frame.e = new PositionXY
			{
				c = FontMetrics.PointsToEmu(iz_),
				d = FontMetrics.PointsToEmu(iy_)
			};
			frame.f = new SizeWH
			{
				c = FontMetrics.PointsToEmu(m),
				d = FontMetrics.PointsToEmu(n)
			};
			frame.g = new GraphicFrame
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
					f = frame.e,
					g = frame.f,
					j = aez,
					i = aey,
					h = (int)RotationIn60000ths
				},
				c = new ShapeTextBody
				{
					b = new GraphicData
					{
						i = new SlicerProperties
						{
							b = Name
						}
					}
				}
			};
		}
		frame.a = Name;
		frame.b = cache.qd;
		// These four values are rewritten on every save; c records whether the workbook has a
		// cache entry under cache.qb, and d also needs ahs() to be false.
		ISlicerCache2 slicerCache = AnchorSheet.Workbook.kf.pv[cache.qb];
		frame.c = slicerCache != null;
		frame.d = slicerCache != null && !slicerCache.ahs();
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
		// Each missing level is created so the writes below never hit null.
		if (model.w.a == null)
		{
			model.w.a = new AlternateChoice();
		}
		if (model.w.a.f == null)
		{
			model.w.a.f = new GraphicFrame();
		}
		if (model.w.a.f.a == null)
		{
			model.w.a.f.a = new GraphicFrameNonVisualData();
		}
		if (model.w.a.f.a.c == null)
		{
			model.w.a.f.a.c = new ShapeNonVisualProps();
		}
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
		// The locks store the inverse of the two display settings; LoadFromModel inverts them
		// back.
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
		// Without the full chain down to a.f.a.c the visibility, name and display settings keep
		// their current values.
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

	protected override void OnDeleted()
	{
		if (cache != null)
		{
			cache.ahx(sug);
		}
	}

	internal override Shape2 CreateCopy(IDrawingHost host, bool fromCopy = false, int xDelta = 0, int yDelta = 0)
	{
		IDrawingAnchor worksheet = (IDrawingAnchor)host;
		// Within one workbook the copy shares the workbook cache and gets the first constructor's
		// zero size and position; fromCopy skips renaming.
		if (AnchorSheet.Workbook == worksheet.Workbook)
		{
			IDrawingSlicer cacheCopy = cache.CloneForSheet(worksheet);
			if (!fromCopy)
			{
				cacheCopy.qd = EnsureUniqueName(worksheet, cacheCopy.qd);
			}
			worksheet.le.qa.Add(cacheCopy);
			return new SlicerShape(worksheet, cacheCopy);
		}
		return CloneForSheet(worksheet);
	}

	/// <summary>
	/// Scans every worksheet of the workbook; on the first sheet that holds a shape with the name,
	/// AnchorSheet.aus gives a new name and the scan restarts, ending after a full pass with no
	/// match.
	/// </summary>
	private string EnsureUniqueName(IDrawingAnchor worksheet, string name)
	{
		bool flag = true;
		while (flag)
		{
			flag = false;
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

	/// <summary>An empty slicer shape on a sheet for the same slicer; a copy loads its model into it.</summary>
	public override Shape2 CopyTo(IDrawingHost host)
	{
		return new SlicerShape((IDrawingAnchor)host, cache);
	}

	internal override Shape2 CloneForSheet(IDrawingHost host)
	{
		IDrawingAnchor sl = (IDrawingAnchor)host;
		// The model is built first, with cloneIfPossible false, and loaded into the new shape at
		// the end so it takes this shape's saved settings.
		OOModels.DrawingAnchor mdDrawing = BuildModel(sl.Workbook, false);
		IDrawingSlicer cacheCopy = cache.CloneForSheet(sl);
		cacheCopy.qd = EnsureUniqueName(sl, cacheCopy.qd);
		if (AnchorSheet.Workbook == sl.Workbook)
		{
			ISlicerCache2 sourceCache = AnchorSheet.Workbook.kf.pv[cache.qb];
			int pz = sourceCache.pz;
			// A new workbook cache is made only when the source index pz is mapped to a different
			// index. It gets a new name from CreateCacheName and a placeholder "#N/A" defined name.
			if (pz >= 0 && AnchorSheet.aag.TryGetValue(pz, out var value) && value != pz)
			{
				sourceCache = sourceCache.aht(sl.aac);
				sourceCache.pz = value;
				SlicerCacheListBase caches = sl.Workbook.kf.pv;
				sourceCache.pw = sl.Workbook.kf.CreateCacheName(caches, sourceCache.px, null);
				caches.Add(sourceCache);
				sl.aac.CellMap.ek.Add(sourceCache.pw, "#N/A", false);
				cacheCopy.qb = sourceCache.pw;
			}
		}
		else
		{
			// The slicer's qc is resolved in the target workbook from its form in the source
			// workbook.
			cacheCopy.qc = sl.aae.sr.uh.ResolveName(cache.qc, AnchorSheet.aae.sr.uh);
			Dictionary<string, string> nameMap = AnchorSheet.aaf;
			// aaf maps source cache names to target names, so a second slicer of the same cache
			// reuses the first copy: if "X" is taken in the target, the first copy is renamed and
			// later lookups of "X" return that new name.
			if (!nameMap.TryGetValue(cache.qb, out var newName))
			{
				newName = cache.qb;
				ISlicerCache2 newCache = AnchorSheet.Workbook.kf.pv[cache.qb].aht(sl.aac);
				SlicerCacheListBase targetCaches = sl.Workbook.kf.pv;
				if (targetCaches.Contains(newName))
				{
					newName = sl.Workbook.kf.CreateCacheName(targetCaches, newCache.px, null);
					newCache.pw = newName;
				}
				int pz2 = newCache.pz;
				// An index missing from aag stays unchanged.
				if (pz2 >= 0 && AnchorSheet.aag.TryGetValue(pz2, out var mappedIndex))
				{
					newCache.pz = mappedIndex;
				}
				targetCaches.Add(newCache);
				nameMap.Add(cache.qb, newName);
				INameCollection names = sl.aac.CellMap.ek;
				if (!names.Contains(newName))
				{
					names.Add(newName, "#N/A", false);
				}
			}
			cacheCopy.qb = newName;
		}
		// Registered on the target sheet before the new shape is made from it.
		sl.le.qa.Add(cacheCopy);
		SlicerShape obj = new SlicerShape(sl, cacheCopy);
		obj.LoadFromModel(mdDrawing, sl.Workbook);
		return obj;
	}
}
