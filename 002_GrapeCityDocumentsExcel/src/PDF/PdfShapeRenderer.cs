/*
 * Turns spreadsheet view-model render items into drawing calls on a GcGraphics surface for PDF
 * output. ApplyStyle is the single entry point: it checks the item's runtime type and hands it to
 * one drawing routine, and DrawClipGroup feeds its children back through ApplyStyle, so groups
 * nest to any depth. The routines share the graphics surface's transform and clip stack. Each clip
 * they push is popped before they return, and DrawFilledRect, DrawBarcode and DrawGroup save the
 * current transform and put it back afterwards. Barcodes that fail to build or draw are replaced
 * by a text item.
 */
using GrapeCity.Documents.Barcode;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using Brush = GrapeCity.Documents.Drawing.Brush;
using Pen = GrapeCity.Documents.Drawing.Pen;
using SolidBrush = GrapeCity.Documents.Drawing.SolidBrush;

namespace GrapeCity.Documents.Excel.PDF
{
	internal abstract partial class PdfShapeRenderer : IFormElement, ICellPainter
	{
		private readonly GcGraphics graphics;
		private readonly Dictionary<FontInfo, SizeF> MeasureCache = new();
		private readonly IFontCollection fontCollection;
		private readonly IShrinkToFitSettings shrinkToFitSettings;
		private const double PixelRatio = 5.575;
		private readonly SizeF measureLimit = new(500, 500);
		private readonly bool UseExtensionStrategy;
		private readonly float baseLineSpacing = (float)1.3;
		private double shrinkFactor;
		private const float MinimumLineScale = 1f;
		private const float MaximumLineScale = 1.5f;
		public PdfShapeRenderer(GcGraphics graphics, IFontCollection fontCollection,
			IShrinkToFitSettings stsSettings, bool enableShrinkToFit)
		{
			this.fontCollection = fontCollection;
			this.graphics = graphics;
			shrinkToFitSettings = stsSettings;
			UseExtensionStrategy = enableShrinkToFit;

			// special treatments for system fonts.
			if (fontCollection != FontCollection.SystemFonts)
			{
				// The `as` cast yields null when the collection is an IFontCollection that is not
				// a FontCollection; the system-font collection is left unassigned.
				this.graphics.FontCollection = fontCollection as FontCollection;
			}
		}

		#region properties

		/// <summary>
		/// Scale simply reads and writes shrinkFactor; nothing in this code derives it.
		/// </summary>
		public double Scale { get => shrinkFactor; set { shrinkFactor = value; } }

		public AxisKind2 Backend
		{
			get
			{
				// Always reports the PDF backend, whatever the item or state.
				return AxisKind2.Pdf;
			}
		}

		protected GcGraphics Graphics
		{
			get
			{
				return graphics;
			}
		}

		#endregion properties

		public void ApplyLayout(CellAddress address)
		{
		}

		/// <summary>
		/// Dispatches on runtime type in a fixed order, so an item matching several checks goes to
		/// the first branch only; items of no listed type are silently skipped. Debug logging runs
		/// for every item except DeferredTransform groups, and only when Logger is non-null.
		/// </summary>
		public void ApplyStyle(RenderItem item)
		{
			if (item is not DeferredTransform)
			{
				Logger?.LogDebug("Draw " + item?.GetType());
			}
			if (item is LineElement)
			{
				this.DrawStrokedLine(item as LineElement);
			}
			else if (item is TextShape)
			{
				this.DrawClippedText(item as TextShape);
			}
			else if (item is PathShape)
			{
				this.DrawFilledRect(item as PathShape);
			}
			else if (item is GradientFill)
			{
				this.DrawGradientRect(item as GradientFill);
			}
			else if (item is BrushShape)
			{
				this.DrawHatchRect(item as BrushShape);
			}
			else if (item is PolygonElement)
			{
				this.DrawPolygon(item as PolygonElement);
			}
			else if (item is PolylineElement)
			{
				this.DrawPolyline(item as PolylineElement);
			}
			else if (item is BorderCommand)
			{
				this.DrawRectangleOutline(item as BorderCommand);
			}
			else if (item is FillShape)
			{
				this.FillShapeBackground(item as FillShape);
			}
			else if (item is ImageShape)
			{
				this.DrawPicture(item as ImageShape);
			}
			else if (item is DeferredTransform)
			{
				this.DrawClipGroup(item as DeferredTransform);
			}
			else if (item is CustomGeometryModel)
			{
				this.DrawGroup(item as CustomGeometryModel);
			}
			else if (item is CellBlock)
			{
				this.DrawCell(item as CellBlock, true);
			}
			else if (item is ChartShapeModel)
			{
				this.DrawChart(item as ChartShapeModel);
			}
			else if (item is ButtonElement)
			{
				this.DrawEmptyShape(item as ButtonElement);
			}
			else if (item is RotatedTextElement)
			{
				this.DrawTriangle(item as RotatedTextElement);
			}
			else if (item is ShadowElement)
			{
				this.DrawEllipseShape(item as ShadowElement);
			}
			else if (item is FilterButtonInfo)
			{
				this.DrawDropButton(item as FilterButtonInfo);
			}
			else if (item is BarcodeElement)
			{
				this.DrawBarcode(item as BarcodeElement);
			}
		}

		/// <summary>
		/// The group clip is pushed before any child is drawn and popped after the last one, so
		/// every child, including nested groups with their own clips, is confined to Bounds. When
		/// Bounds is null the children are drawn with whatever clip is already active.
		/// </summary>
		private void DrawClipGroup(DeferredTransform group)
		{
			if (group.Bounds != null)
			{
				var rect = group.Bounds.Value;
				// jbd, jbe, jbf and jbg fill RectangleF's x, y, width and height, the same order
				// used by every rectangle in this class.
				var groupClip = graphics.CreateClipRegion(new RectangleF((float)rect.jbd, (float)rect.jbe, (float)rect.jbf, (float)rect.jbg));
				graphics.PushClip(groupClip);

				if (group.Children != null)
					foreach (var shape in group.Children)
					{
						this.ApplyStyle(shape);
					}
				graphics.PopClip(groupClip);
			}
			else
			{
				if (group.Children != null)
					foreach (var shape in group.Children)
					{
						this.ApplyStyle(shape);
					}
			}
		}

		protected virtual void DrawStrokedLine(LineElement line)
		{
			if (graphics == null)
				return;
			// Alpha is fixed at 255, so only the red, green and blue parts of j are used.
			var pen = new Pen(Color.FromArgb(255, line.j.fc, line.j.fd, line.j.fe), (float)line.ep);
			// When eq is set, its values are copied into the pen's dash pattern with er as the
			// offset, and caps are made flat for dashed lines.
			if (line.eq != null)
			{
				pen.DashOffset = (float)line.er;
				pen.LineCap = PenLineCap.Flat;
				pen.DashPattern = new float[line.eq.Count];
				for (int i = 0; i < line.eq.Count; i++)
				{
					pen.DashPattern[i] = (float)line.eq[i];
				}
			}
			// A non-null i clips just this one line; the clip is popped right after DrawLine so it
			// never reaches later items.
			if (line.i != null)
			{
				var rect = line.i.Value;
				var groupClip = graphics.CreateClipRegion(new RectangleF((float)rect.jbd, (float)rect.jbe, (float)rect.jbf, (float)rect.jbg));
				graphics.PushClip(groupClip);
				graphics.DrawLine(new PointF((float)line.en.jaz, (float)line.en.jba), new PointF((float)line.eo.jaz, (float)line.eo.jba), pen);
				graphics.PopClip(groupClip);
			}
			else
			{
				graphics.DrawLine(new PointF((float)line.en.jaz, (float)line.en.jba), new PointF((float)line.eo.jaz, (float)line.eo.jba), pen);
			}
		}

		private void DrawFilledRect(PathShape shape)
		{
			if (graphics == null)
				return;
			var rect = new RectangleF((float)shape.Frame.jbd, (float)shape.Frame.jbe, (float)shape.Frame.jbf, (float)shape.Frame.jbg);
			// Alpha is ff when IsFilled; otherwise it is 255*(1-Thickness), truncated. For
			// example, Thickness 0.25 gives (int)191.25 = 191, and Thickness 0 gives fully opaque
			// 255.
			var fillBrush = new SolidBrush(Color.FromArgb(shape.IsFilled ? shape.FillColor.ff : (int)(255 * (1 - shape.Thickness)), shape.FillColor.fc, shape.FillColor.fd, shape.FillColor.fe));
			// The transform is saved before ApplyMirrorTransforms replaces it and is restored at
			// the end, so the mirroring affects this rectangle only.
			var transform = graphics.Transform;
			this.ApplyMirrorTransforms(shape.Markers, transform);
			IClipRegion groupClip = null;
			// Only the first segment is used. It becomes an outer clip path that stays active
			// around both fill branches below.
			if (shape.Segments.Count > 0)
			{
				var path = this.BuildPath(shape.Segments[0]);
				groupClip = Graphics.CreateClipRegion(path);
				Graphics.PushClip(groupClip);
			}
			// When AltFrame is present, it adds a second, inner clip on top of the path clip. It
			// is popped before the outer clip, keeping the push/pop order nested.
			if (shape.AltFrame != null)
			{
				var rect1 = shape.AltFrame.Value;
				var groupClip1 = graphics.CreateClipRegion(new RectangleF((float)rect1.jbd, (float)rect1.jbe, (float)rect1.jbf, (float)rect1.jbg));
				graphics.PushClip(groupClip1);
				graphics.FillRectangle(rect, fillBrush);
				graphics.PopClip(groupClip1);
			}
			else
			{
				graphics.FillRectangle(rect, fillBrush);
			}
			if (groupClip != null)
			{
				Graphics.PopClip(groupClip);
			}
			graphics.Transform = transform;
		}

		/// <summary>
		/// For each index i it chains a rotation of rotate[i].Item1 degrees about rotate[i].Item2,
		/// a translation by rotate[i].Item3, then a rotation of flip[i].Item1 degrees about
		/// flip[i].Item3. The loop is bounded by flip.Count, so rotate must have at least that many
		/// entries or indexing throws. With System.Numerics row vectors, the composed matrix acts
		/// before baseMatrix.
		/// </summary>
		protected void ApplyTransformChain(List<Tuple<double, int, Vector2>> flip, List<Tuple<double, Vector2, Vector2>> rotate,
			Matrix3x2 baseMatrix)
		{
			var matrix = new Matrix3x2(1, 0, 0, 1, 0, 0);
			for (var i = 0; i < flip.Count; i++)
			{
				matrix *= Matrix3x2.CreateRotation((float)FontMetrics.DegreesToRadians(rotate[i].Item1), rotate[i].Item2);
				matrix *= Matrix3x2.CreateTranslation(rotate[i].Item3.X, rotate[i].Item3.Y);
				matrix *= Matrix3x2.CreateRotation((float)FontMetrics.DegreesToRadians(flip[i].Item1), flip[i].Item3);
			}
			graphics.Transform = matrix * baseMatrix;
		}

		/// <summary>
		/// Item2 picks the mirror: 1 flips vertically about y = Item3.Y, 2 flips horizontally about
		/// x = Item3.X, 3 does both, and any other value only rotates. Worked number: with Item3.Y
		/// = 50, the matrix (1,0,0,-1,0,100) maps y = 10 to 90. Each entry then rotates by Item1
		/// degrees about Item3, and the product is applied before baseMatrix.
		/// </summary>
		protected void ApplyMirrorTransforms(List<Tuple<double, int, Vector2>> flip, Matrix3x2 baseMatrix)
		{
			var matrix = new Matrix3x2(1, 0, 0, 1, 0, 0);
			foreach (var val in flip)
			{
				if (val.Item2 == 1)
				{
					matrix *= new Matrix3x2(1, 0, 0, -1, 0, val.Item3.Y * 2);
				}
				else if (val.Item2 == 2)
				{
					matrix *= new Matrix3x2(-1, 0, 0, 1, val.Item3.X * 2, 0);
				}
				else if (val.Item2 == 3)
				{
					matrix *= new Matrix3x2(1, 0, 0, -1, 0, val.Item3.Y * 2) * new Matrix3x2(-1, 0, 0, 1, val.Item3.X * 2, 0);
				}
				matrix *= Matrix3x2.CreateRotation((float)FontMetrics.DegreesToRadians(val.Item1), val.Item3);
			}
			graphics.Transform = matrix * baseMatrix;
		}

		private void DrawGradientRect(GradientFill fill)
		{
			if (graphics == null)
				return;
			var rect = new RectangleF((float)fill.Frame.jbd, (float)fill.Frame.jbe, (float)fill.Frame.jbf, (float)fill.Frame.jbg);
			Brush brush = null;
			// Stops must hold at least one entry, since both the first and last are indexed. Alpha
			// follows the same rule as solid fills: ff when IsFilled, otherwise 255*(1-b). For
			// example, b = 0.4 gives 153.
			var c1 = Color.FromArgb(fill.IsFilled ? fill.Stops[0].a.ff : (int)(255 * (1 - fill.Stops[0].b)), fill.Stops[0].a.fc, fill.Stops[0].a.fd, fill.Stops[0].a.fe);
			var c2 = Color.FromArgb(fill.IsFilled ? fill.Stops[fill.Stops.Count - 1].a.ff : (int)(255 * (1 - fill.Stops[fill.Stops.Count - 1].b)),
				fill.Stops[fill.Stops.Count - 1].a.fc, fill.Stops[fill.Stops.Count - 1].a.fd, fill.Stops[fill.Stops.Count - 1].a.fe);
			switch (fill.FillType)
			{
				case Excel.GradientFillType.Linear:

					var startX = 0f;
					var startY = 0f;
					var endX = 1f;
					var endY = 1f;
					var w = fill.Frame.jbf;
					var h = fill.Frame.jbg;
					var rad = 0d;

					// The start and end points come out as values between 0 and 1. The angle is
					// first corrected for the rectangle's aspect through w/h. Worked case: Angle
					// 45 with w = h gives rad = π/4, so endX = 0.5 + 0.5 = 1 and endY = 1, a
					// diagonal from (0,0) to (1,1). Angle 90 drives rad toward π/2, giving end
					// (0,1).
					if (fill.Angle > 0 && fill.Angle <= 90)
					{
						rad = Math.Atan((w / h) * Math.Tan(fill.Angle * Math.PI / 180.0));
						startX = 0;
						startY = 0;
						endX = (float)(Math.Pow(Math.Cos(rad), 2) + (h / w) * Math.Sin(rad) * Math.Cos(rad));
						endY = (float)(Math.Pow(Math.Sin(rad), 2) + (w / h) * Math.Sin(rad) * Math.Cos(rad));
					}
					else if (fill.Angle > 90 && fill.Angle <= 180)
					{
						rad = Math.Atan((w / h) * Math.Tan((180 - fill.Angle) * Math.PI / 180.0));
						startX = 1;
						startY = 0;
						endX = (float)(1 - (Math.Pow(Math.Cos(rad), 2) + (h / w) * Math.Sin(rad) * Math.Cos(rad)));
						endY = (float)(Math.Pow(Math.Sin(rad), 2) + (w / h) * Math.Sin(rad) * Math.Cos(rad));
					}
					else if (fill.Angle > 180 && fill.Angle <= 270)
					{
						rad = Math.Atan((h / w) * Math.Tan((270 - fill.Angle) * Math.PI / 180.0));
						startX = 1;
						startY = 1;
						endX = (float)(1 - (Math.Pow(Math.Sin(rad), 2) + (h / w) * Math.Sin(rad) * Math.Cos(rad)));
						endY = (float)(1 - (Math.Pow(Math.Cos(rad), 2) + (w / h) * Math.Sin(rad) * Math.Cos(rad)));
					}
					else
					{
						rad = Math.Atan((w / h) * Math.Tan((360 - fill.Angle) * Math.PI / 180.0));
						startX = 0;
						startY = 1;
						endX = (float)(Math.Pow(Math.Cos(rad), 2) + (h / w) * Math.Sin(rad) * Math.Cos(rad));
						endY = (float)(1 - (Math.Pow(Math.Sin(rad), 2) + (w / h) * Math.Sin(rad) * Math.Cos(rad)));
					}
					var p1 = new PointF(startX, startY);
					var p2 = new PointF(endX, endY);
					// When the first stop's position c is beyond the last stop's, the start and
					// end points swap, so the gradient runs the other way.
					if (fill.Stops[0].c > fill.Stops[fill.Stops.Count - 1].c)
					{
						p1 = new PointF(endX, endY);
						p2 = new PointF(startX, startY);
					}
					var gBrush = new LinearGradientBrush(c1, p1, c2, p2);
					// With only two stops, the two colours passed to the constructor are enough.
					// With more, every stop is added with its own colour and position c.
					if (fill.Stops.Count > 2)
					{
						gBrush.GradientStops = new List<GradientStop>();
						foreach (var stop in fill.Stops)
						{
							var c = Color.FromArgb(fill.IsFilled ? stop.a.ff : (int)(255 * (1 - stop.b)), stop.a.fc, stop.a.fd, stop.a.fe);
							gBrush.GradientStops.Add(new GradientStop(c, (float)stop.c));
						}
					}

					brush = gBrush;
					break;

				// The radial brush uses only the first and last colours centred at Origin; any
				// middle stops are ignored. For any other FillType, brush stays null.
				case Excel.GradientFillType.Path:
					brush = new RadialGradientBrush(c1, c2, new PointF((float)fill.Origin.jaz, (float)fill.Origin.jba));
					break;
			}
			IClipRegion groupClip = null;
			if (fill.Segments.Count > 0)
			{
				var path = this.BuildPath(fill.Segments[0]);
				groupClip = Graphics.CreateClipRegion(path);
				Graphics.PushClip(groupClip);
			}
			graphics.FillRectangle(rect, brush);
			if (groupClip != null)
			{
				Graphics.PopClip(groupClip);
			}
		}

		private void DrawHatchRect(BrushShape shape)
		{
			if (graphics == null)
				return;

			// Alpha for both colours is 255 unless IsVisible, in which case each colour's own ff
			// is used.
			var rect = new RectangleF((float)shape.Frame.jbd, (float)shape.Frame.jbe, (float)shape.Frame.jbf, (float)shape.Frame.jbg);
			var hatchBrush = new HatchBrush
			{
				ForeColor = Color.FromArgb(shape.IsVisible ? shape.FillColor.ff : 255, shape.FillColor.fc, shape.FillColor.fd, shape.FillColor.fe),
				BackColor = Color.FromArgb(shape.IsVisible ? shape.BorderColor.ff : 255, shape.BorderColor.fc, shape.BorderColor.fd, shape.BorderColor.fe)
			};

			// Each BrushData pattern maps to a fixed HatchStyle value. A pattern with no case here
			// leaves Style at the brush's default.
			switch (shape.Pattern)
			{
				case BrushData.DarkVertical:
					hatchBrush.Style = (HatchStyle)63;
					break;

				case BrushData.DarkUp:
					hatchBrush.Style = (HatchStyle)3;
					break;

				case BrushData.MediumGray:
					hatchBrush.Style = (HatchStyle)47;
					break;

				case BrushData.DarkGray:
					hatchBrush.Style = (HatchStyle)49;
					break;

				case BrushData.LightGray:
					hatchBrush.Style = (HatchStyle)46;
					break;

				case BrushData.DarkHorizontal:
					hatchBrush.Style = (HatchStyle)27;
					break;

				case BrushData.DarkDown:
					hatchBrush.Style = (HatchStyle)26;
					break;

				case BrushData.DarkGrid:
					hatchBrush.Style = (HatchStyle)9;
					break;

				case BrushData.DarkTrellis:
					hatchBrush.Style = (HatchStyle)4;
					break;

				case BrushData.LightHorizontal:
					hatchBrush.Style = (HatchStyle)37;
					break;

				case BrushData.LightVertical:
					hatchBrush.Style = (HatchStyle)40;
					break;

				case BrushData.LightDown:
					hatchBrush.Style = (HatchStyle)35;
					break;

				case BrushData.LightUp:
					hatchBrush.Style = (HatchStyle)32;
					break;

				case BrushData.LightGrid:
					hatchBrush.Style = (HatchStyle)36;
					break;

				case BrushData.LightTrellis:
					hatchBrush.Style = (HatchStyle)33;
					break;

				case BrushData.Gray125:
					hatchBrush.Style = (HatchStyle)45;
					break;

				case BrushData.Gray0625:
					hatchBrush.Style = (HatchStyle)48;
					break;
			}

			graphics.FillRectangle(rect, hatchBrush);
		}

		private void DrawPolygon(PolygonElement polygon)
		{
			if (graphics == null)
				return;
			var points = new PointF[polygon.gi.Length];
			for (var i = 0; i < polygon.gi.Length; i++)
			{
				points[i] = new PointF((float)polygon.gi[i].jaz, (float)polygon.gi[i].jba);
			}
			var brush = new SolidBrush(Color.FromArgb(255, polygon.j.fc, polygon.j.fd, polygon.j.fe));
			// Alternate fill mode paints overlapping regions of a self-intersecting polygon
			// alternately. The colour is always opaque, ignoring j's ff.
			graphics.FillPolygon(points, brush, FillMode.Alternate);
		}

		private void DrawPolyline(PolylineElement polyline)
		{
			if (graphics == null)
				return;
			// gi must hold at least one point, since gi[0] is read unconditionally. Each later
			// point adds a straight segment from the previous one.
			var path = graphics.CreatePath();
			path.BeginFigure(new PointF((float)polyline.gi[0].jaz, (float)polyline.gi[0].jba));
			for (var i = 1; i < polyline.gi.Length; i++)
			{
				path.AddLine(new PointF((float)polyline.gi[i].jaz, (float)polyline.gi[i].jba));
			}
			var pen = new Pen(Color.FromArgb(255, polyline.j.fc, polyline.j.fd, polyline.j.fe));
			// The figure is ended open, so no closing segment is drawn back to the first point.
			// The pen takes its default width.
			path.EndFigure(FigureEnd.Open);
			graphics.DrawPath(path, pen);
		}

		private void DrawBarcode(BarcodeElement element)
		{
			if (graphics == null || element == null)
				return;
			try
			{
				// Helvetica at size 7 is set only as a starting format; fu replaces it a few lines
				// below.
				var tf = new TextFormat() { Font = StandardFonts.Helvetica, FontSize = 7, SkipNormalization = true };
				var barcode = new GcBarcode() { TextFormat = tf, ScaleFactor = 1 };
				barcode.CodeType = element.fn;
				barcode.Text = element.fo;
				barcode.Options.CaptionPosition = element.ft.CaptionPosition;
				barcode.Options.TextAlign = element.ft.TextAlign;
				barcode.TextFormat = element.fu;
				// This first measurement is what the EAN-8, Code 93 and Code 128 branch scales
				// against, because that branch does not measure again.
				SizeF barcodeSize = graphics.MeasureBarcode(barcode);
				// Each type branch copies its type-specific options from ft, measures at scale 1,
				// and derives ScaleFactor from that size and the element's box h. The QR and
				// DataMatrix branches scale by one side only so their square shape is kept.
				if (barcode.CodeType == CodeType.QRCode)
				{
					barcode.Options.QRCode = element.ft.QRCode;
					barcodeSize = graphics.MeasureBarcode(barcode);
					barcode.ScaleFactor = ComputeBarcodeScaleByHeight(element, barcodeSize.Width);
				}
				else if (barcode.CodeType == CodeType.DataMatrix)
				{
					barcode.Options.DataMatrix = element.ft.DataMatrix;
					barcodeSize = graphics.MeasureBarcode(barcode);
					barcode.ScaleFactor = ComputeBarcodeScaleByHeight(element, barcodeSize.Height);
				}
				else if (barcode.CodeType == CodeType.Pdf417)
				{
					barcode.Options.PDF417 = element.ft.PDF417;
					barcodeSize = graphics.MeasureBarcode(barcode);
					barcode.ScaleFactor = ComputeBarcodeScaleByWidth(element, barcodeSize.Width / barcodeSize.Height, barcodeSize.Height,
						barcodeSize.Width);
				}
				else if (barcode.CodeType == CodeType.EAN_13)
				{
					barcode.TextFormat.Font = FindFontOrFallback(fontCollection,
						element.fu.FontName, false, false);
					barcode.Options.SupplementNumber = element.fv;
					barcodeSize = graphics.MeasureBarcode(barcode);
					barcode.ScaleFactor = ComputeBarcodeScaleByWidth(element, barcodeSize.Width / barcodeSize.Height, barcodeSize.Height,
						barcodeSize.Width);
				}
				else if (barcode.CodeType == CodeType.Codabar)
				{
					barcode.Options.CheckSumEnabled = element.ft.CheckSumEnabled;
					barcode.TextFormat.Font = FindFontOrFallback(fontCollection,
						element.fu.FontName, false, false);
					barcode.Options.SizeOptions.NarrowWideRatio = element.ft.SizeOptions.NarrowWideRatio;
					barcodeSize = graphics.MeasureBarcode(barcode);
					barcode.ScaleFactor = ComputeBarcodeScaleByWidth(element, barcodeSize.Width / barcodeSize.Height, barcodeSize.Height,
						barcodeSize.Width);
				}
				else if (barcode.CodeType == CodeType.Code39 || barcode.CodeType == CodeType.Code39x)
				{
					barcode.Options.CheckSumEnabled = element.ft.CheckSumEnabled;
					barcodeSize = graphics.MeasureBarcode(barcode);
					barcode.TextFormat.Font = FindFontOrFallback(fontCollection,
						element.fu.FontName, false, false);
					barcode.ScaleFactor = ComputeBarcodeScaleByWidth(element, barcodeSize.Width / barcodeSize.Height, barcodeSize.Height,
						barcodeSize.Width);
				}
				else if (barcode.CodeType == CodeType.EAN_8 ||
						 barcode.CodeType == CodeType.Code_93
						 || barcode.CodeType == CodeType.Code93x ||
						 barcode.CodeType == CodeType.Code_128auto
						 || barcode.CodeType == CodeType.Code_128_A ||
						 barcode.CodeType == CodeType.Code_128_B
						 || barcode.CodeType == CodeType.Code_128_C ||
						 barcode.CodeType == CodeType.UCCEAN128)
				{
					barcode.TextFormat.Font = FindFontOrFallback(fontCollection,
						element.fu.FontName, false, false);
					barcode.ScaleFactor = ComputeBarcodeScaleByWidth(element, barcodeSize.Width / barcodeSize.Height, barcodeSize.Height,
						barcodeSize.Width);
				}
				else if (barcode.CodeType == CodeType.Code49)
				{
					barcode.TextFormat.Font = FindFontOrFallback(fontCollection,
						element.fu.FontName, false, false);
					barcodeSize = graphics.MeasureBarcode(barcode);
					barcode.ScaleFactor = ComputeBarcodeScaleByWidth(element, barcodeSize.Width / barcodeSize.Height, barcodeSize.Height,
						barcodeSize.Width);
				}

				// The barcode is measured again at the chosen ScaleFactor. A zero or negative size
				// ends drawing with nothing painted.
				barcodeSize = graphics.MeasureBarcode(barcode);
				if (barcodeSize.Width <= 0 || barcodeSize.Height <= 0)
					return;
				var loc = new PointF((float)element.h.jbd, (float)element.h.jbe);
				var left = element.fp;
				var top = element.fs;
				var layoutRect = new RectangleF(loc, new SizeF((float)element.h.jbf, (float)element.h.jbg));

				var transform = graphics.Transform;
				// For linear codes, m1 stretches the measured size onto the whole layout rectangle
				// about its top-left corner before the background fill. QR and DataMatrix skip
				// this and keep their measured size.
				if (barcode.CodeType != CodeType.QRCode &&
					barcode.CodeType != CodeType.DataMatrix)
				{
					var m1 = Matrix3x2.CreateScale(layoutRect.Width / barcodeSize.Width,
						layoutRect.Height / barcodeSize.Height,
						new Vector2(layoutRect.Left, layoutRect.Top));
					graphics.Transform = m1 * transform;
				}

				graphics.FillRectangle(new RectangleF(layoutRect.Left, layoutRect.Top,
						barcodeSize.Width + left * 2, barcodeSize.Height + top * 2),
					new SolidBrush(element.fw));

				if (barcode.CodeType != CodeType.QRCode &&
					barcode.CodeType != CodeType.DataMatrix)
				{
					// m2 stretches the barcode into the layout rectangle minus left on both sides
					// horizontally and top on both sides vertically. Worked case: layout 200×100,
					// left 10, top 5, measured 90×45 gives scales 180/90 = 2 and 90/45 = 2,
					// anchored at (Left+10, Top+5).
					var m2 = Matrix3x2.CreateScale(
						(layoutRect.Width - 2 * left) / barcodeSize.Width,
						(layoutRect.Height - 2 * top) / barcodeSize.Height,
						new Vector2(layoutRect.Left + left, layoutRect.Top + top));

					graphics.Transform = m2 * transform;
				}

				graphics.DrawBarcode(barcode, new RectangleF(layoutRect.Left + left, layoutRect.Top + top,
					barcodeSize.Width, barcodeSize.Height));
				// Restores the transform saved before m1 and m2, so later items are drawn without
				// the barcode scaling.
				graphics.Transform = transform;
			}
			catch
			{
				// Any exception while building, measuring or drawing the barcode falls back to
				// drawing fx as text.
				this.DrawClippedText(element.fx);
			}
		}

		/// <summary>
		/// Compares the box's width/height ratio with the barcode's. A relatively wider box is
		/// limited by height, using jbg minus fr and fs over barcodeH; otherwise width limits,
		/// using jbf minus fp and fq over barcodeW. Worked case: box 200×50 (ratio 4) against a
		/// 100×50 barcode (ratio 2) with fr = fs = 5 gives (50-10)/50 = 0.8.
		/// </summary>
		private static float ComputeBarcodeScaleByWidth(BarcodeElement element, double barcodeRatio, double barcodeH, double barcodeW)
		{
			if (element.h.jbf / element.h.jbg > barcodeRatio)
			{
				return (float)((element.h.jbg - element.fr - element.fs) / barcodeH);
			}
			return (float)((element.h.jbf - element.fp - element.fq) / barcodeW);
		}

		/// <summary>
		/// Uses the box's shorter side. A taller-than-wide box uses jbf minus fp and fq; otherwise
		/// it uses jbg minus fr and fs. Either way the result is divided by barcodeW, so one scale
		/// applies to both axes. Worked case: box 120×80 with fr = fs = 10 and barcodeW 30 gives
		/// (80-20)/30 = 2.
		/// </summary>
		private static float ComputeBarcodeScaleByHeight(BarcodeElement element, double barcodeW)
		{
			//qr 和dm 保持正方形
			if (element.h.jbg > element.h.jbf)
			{
				return (float)((element.h.jbf - element.fp - element.fq) / barcodeW);
			}
			return (float)((element.h.jbg - element.fr - element.fs) / barcodeW);
		}

		/// <summary>
		/// Draws the custom geometry first, then the attached cell gm on top, passing false to
		/// DrawCell. It then puts back the transform saved beforehand, so any transform set during
		/// either call does not reach later items.
		/// </summary>
		protected virtual void DrawGroup(CustomGeometryModel model)
		{
			var baseMatrix = graphics.Transform;
			this.DrawCustomGeometry(model);
			this.DrawCell(model.gm, false);
			graphics.Transform = baseMatrix;
		}

	}
}
