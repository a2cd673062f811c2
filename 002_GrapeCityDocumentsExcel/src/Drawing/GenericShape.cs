using System;
using System.Globalization;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Resources;
namespace GrapeCity.Documents.Excel.Drawing;

/// <summary>
/// Shape backed by alternate content data that it keeps from load and writes back when the model is
/// built.
/// </summary>
internal partial class GenericShape : Shape2
{
	private AlternateContentShape content;

	public GenericShape(IDrawingAnchor sl)
		: base(sl)
	{
	}

	public GenericShape(IDrawingAnchor sl, string name, double left = 0.0, double top = 0.0, double width = 0.0, double height = 0.0)
		: base(sl, name, left, top, width, height)
	{
	}

	internal override void OnFormulaLoaded(OOModels.GroupNode mdShapeProps, DrawingContext2 ctx)
	{
		// The data is kept even when s is null, so BuildDrawingData can still return it unchanged.
		content = mdShapeProps as AlternateContentShape;
		if (s == null)
		{
			return;
		}
		if (mdShapeProps is AlternateContentShape shapeData && shapeData.a != null && shapeData.a.f != null && shapeData.a.f.b != null)
		{
			Transform2D frame = shapeData.a.f.b;
			// The scale factors ChildScaleX and ChildScaleY are the parent's point size in EMU divided by its stored
			// extent; for example 100 pt (1270000 EMU) over an extent of 635000 gives a factor of
			// 2.
			ChildScaleX = (double)FontMetrics.PointsToEmu(ParentShapeGroup.Width) / (double)ParentShapeGroup.GroupModel.b.n.k.c;
			ChildScaleY = (double)FontMetrics.PointsToEmu(ParentShapeGroup.Height) / (double)ParentShapeGroup.GroupModel.b.n.k.d;
			if (frame.f != null)
			{
				// The offset from the parent's child origin is scaled to the parent's size, turned
				// into points, then shifted by the parent's own Left and Top.
				Left = FontMetrics.EmuToPoints((long)((frame.f.c - ParentShapeGroup.GroupModel.b.n.j.c) * ChildScaleX)) + ParentShapeGroup.Left;
				Top = FontMetrics.EmuToPoints((long)((frame.f.d - ParentShapeGroup.GroupModel.b.n.j.d) * ChildScaleY)) + ParentShapeGroup.Top;
			}
			bu(frame.g);
		}
	}

	internal override OOModels.GroupNode SaveFormula(DrawingContext2 ctx, bool cloneIfPossible = true)
	{
		if (s != null && content != null && content.a != null && content.a.f != null && content.a.f.b != null)
		{
			// Position and size are written back into the kept frame only when the full chain down
			// to b exists; otherwise the data goes out as it was loaded.
			content.a.f.b.f = bx(Left, Top);
			content.a.f.b.g = bv(Width, Height);
		}
		if (content != null)
		{
			// A false value returns a copy (Clone), so the caller cannot change the shape's
			// own data.
			if (!cloneIfPossible)
			{
				return content.Clone();
			}
			return content;
		}
		// A shape with no loaded alternate content writes no drawing data.
		return null;
	}

	protected override void ThrowIfNameTaken(string n)
	{
		if (!ay(n))
		{
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, LocalizedMessages.ExceptionInvalidArgumentDuplicateName, "shape", n, sug.Name));
		}
	}

	/// <summary>An empty shape of this kind on a sheet; a copy loads its model into it.</summary>
	public override Shape2 CopyTo(IDrawingHost host)
	{
		return new GenericShape((IDrawingAnchor)host);
	}

	internal override Shape2 CloneForSheet(IDrawingHost host)
	{
		IDrawingAnchor sl = (IDrawingAnchor)host;
		GenericShape obj = new GenericShape(sl);
		OOModels.DrawingAnchor mdDrawing = BuildModel(AnchorSheet.Workbook, true);
		obj.LoadFromModel(mdDrawing, sl.Workbook);
		return obj;
	}
}
