/*
 * Moves a ShapeStyle2 model's fill, line and font references into editable format objects and
 * back. ApplyModel keeps the model as the source and loads each reference; BuildModel writes fresh
 * references onto that source or onto a new model. The format objects are created on first access,
 * so HasChanges only checks the ones already used before falling back to the flag bits.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;
namespace GrapeCity.Documents.Excel.Drawing;

internal class ShapeStyleState : FlagNode<ShapeStyleParts>, FormatConverter<ShapeStyle2>
{
	private ShapeFill fillFormat;

	private int fillType;

	private LineFormatImpl lineFormat;

	private int lineType;

	private FontImpl fontFormat;

	private readonly int textColorType;

	private readonly object host;

	private ShapeStyle2 source;

	public bool HasSource => source != null;

	/// <summary>
	/// Starts with no parent node; the fill and outline types may be seeded for later saves.
	/// </summary>
	public ShapeStyleState(object parent, int prevFill = 0, int prevOutline = 0, int prevTxtColor = 0)
		: base()
	{
		host = parent;
		fillType = prevFill;
		lineType = prevOutline;
		textColorType = prevTxtColor;
	}

	public ShapeFill FillFormat
	{
		get
		{
			if (fillFormat == null)
			{
				fillFormat = new ShapeFill(host, null, null, null);
			}
			return fillFormat;
		}
	}

	public LineFormatImpl LineFormat
	{
		get
		{
			if (lineFormat == null)
			{
				lineFormat = new LineFormatImpl(host, null, null);
			}
			return lineFormat;
		}
	}

	public FontImpl FontFormat
	{
		get
		{
			if (fontFormat == null)
			{
				fontFormat = new FontImpl(host, null, null);
			}
			return fontFormat;
		}
	}

	public int FillType => fillType;

	public int LineType => lineType;

	public void ApplyModel(ShapeStyle2 mDSp, DrawingContext2 ctx)
	{
		if (mDSp != null)
		{
			source = mDSp;
			ApplyFill(mDSp.f, ctx);
			ApplyLine(mDSp.e, ctx);
			ApplyFont(mDSp.h, ctx);
		}
	}

	public ShapeStyle2 BuildModel(DrawingContext2 ctx, bool cloneIfPossible = true)
	{
		ShapeStyle2 model = null;
		// A true cloneIfPossible reuses the stored source object and overwrites its f, e and h;
		// false starts from source.a() instead.
		model = ((source != null) ? (cloneIfPossible ? source : source.a()) : new ShapeStyle2());
		model.f = BuildFill(ctx);
		model.e = BuildLine(ctx);
		model.h = BuildFont(ctx);
		return model;
	}

	private void ApplyFont(FontReference f, DrawingContext2 ctx)
	{
		if (f != null)
		{
			FontFormat.LoadStyleColor(f.s, ctx);
			// Only major and minor change ThemeFont; any other value leaves it as it was.
			switch (f.t)
			{
			case SurfaceSeriesModel.major:
				FontFormat.ThemeFont = ThemeFont.Major;
				break;
			case SurfaceSeriesModel.minor:
				FontFormat.ThemeFont = ThemeFont.Minor;
				break;
			}
		}
	}

	private FontReference BuildFont(DrawingContext2 ctx)
	{
		FontReference font = new FontReference();
		font.s = FontFormat.ToStyleColor(ctx, true);
		switch (FontFormat.ThemeFont)
		{
		case ThemeFont.Major:
			font.t = SurfaceSeriesModel.major;
			break;
		case ThemeFont.Minor:
			font.t = SurfaceSeriesModel.minor;
			break;
		}
		return font;
	}

	private void ApplyLine(ColorReference2 e, DrawingContext2 ctx)
	{
		if (e != null)
		{
			lineType = (int)e.c;
			// A line type of 0 skips loading the color, so LineFormat keeps its current one.
			if (lineType != 0)
			{
				LineFormat.u.LoadFromModel(e.d, ctx);
			}
		}
	}

	private ColorReference2 BuildLine(DrawingContext2 ctx)
	{
		// The reference comes from the stored source, not from the model BuildModel started with,
		// and its d and c are overwritten in place.
		ColorReference2 line = ((source != null && source.e != null) ? source.e : new ColorReference2());
		if ((int)LineFormat.Color.ColorType == 0)
		{
			line.d = new OutlineColorChoice();
			line.d.afk = new RgbColor();
		}
		else
		{
			line.d = LineFormat.u.ToModel(ctx, true) as OutlineColorChoice;
		}
		line.c = (uint)lineType;
		return line;
	}

	private void ApplyFill(ColorReference2 f, DrawingContext2 ctx)
	{
		if (f != null)
		{
			fillType = (int)f.c;
			// Types 0 and 1000 leave the fill color untouched.
			if (fillType != 0 && fillType != 1000)
			{
				FillFormat.LoadStyleColor(f.d, ctx);
			}
		}
	}

	private ColorReference2 BuildFill(DrawingContext2 ctx)
	{
		ColorReference2 fill = ((source != null && source.f != null) ? source.f : new ColorReference2());
		// Only fill type 0 writes d; for other types d is left as it was on the reference.
		if ((int)FillFormat.Type == 0)
		{
			if ((int)FillFormat.Color.ColorType == 0)
			{
				fill.d = new OutlineColorChoice();
				fill.d.afk = new RgbColor();
			}
			else
			{
				fill.d = FillFormat.ToStyleColor(ctx, true) as OutlineColorChoice;
			}
		}
		fill.c = (uint)fillType;
		return fill;
	}

	/// <summary>
	/// Any created format reporting IsSet(false) counts as a change before the flag bits are
	/// checked.
	/// </summary>
	public override bool HasChanges(bool inclUnderlying = false)
	{
		if (fillFormat != null && fillFormat.IsSet(false))
		{
			return true;
		}
		if (lineFormat != null && lineFormat.IsSet(false))
		{
			return true;
		}
		if (fontFormat != null && fontFormat.IsSet(false))
		{
			return true;
		}
		return base.HasChanges(inclUnderlying);
	}
}
