/*
 * Draws picture, fill, custom-geometry and chart shapes onto the renderer's graphics for PDF
 * output. Each drawing method saves graphics.Transform, applies the shape's mirror transforms
 * through ApplyMirrorTransforms and restores the saved transform at the end, so one shape's flips
 * never reach the next. When a shape has segments, the first one becomes a clip path that is
 * pushed before drawing and popped afterwards. Pictures are decoded from a stream or bytes; ICO
 * and SVG data are turned into bitmaps, except stretched SVG, which is drawn as vectors. Custom
 * geometry is rebuilt command by command into paths that are filled and stroked, and charts are
 * laid out and rendered by a FlexDV engine in a frame-relative coordinate space.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using GrapeCity.DataVisualization.Chart;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Svg;
using GrapeCity.Documents.Text;
using Newtonsoft.Json;
using Path = System.IO.Path;

namespace GrapeCity.Documents.Excel.PDF
{
	internal abstract partial class PdfShapeRenderer : IFormElement, ICellPainter
	{
		public AxisKind2 Backend { get; }
		/// <summary>
		/// Fills the whole frame with a brush built from the fill format at normal fill mode and
		/// sized to the frame; does nothing when no graphics is attached.
		/// </summary>
		void FillShapeBackground(FillShape a)
		{
			if (graphics == null)
			{
				return;
			}
			System.Drawing.RectangleF cv = new System.Drawing.RectangleF((float)a.Frame.jbd, (float)a.Frame.jbe, (float)a.Frame.jbf, (float)a.Frame.jbg);
			GrapeCity.Documents.Drawing.Brush cw = CreateBrush(a.FillFormat, GrapeCity.Documents.Excel.Drawing.OOModels.FillModes.norm, a.Frame.jbf, a.Frame.jbg, false);
			System.Numerics.Matrix3x2 cx = graphics.Transform;
			ApplyMirrorTransforms(a.Markers, cx);
			GrapeCity.Documents.Drawing.IClipRegion cy = null;
			// Only the first segment shapes the clip; any further segments are ignored here.
			if (a.Segments.Count > 0)
			{
				GrapeCity.Documents.Drawing.IPath cz = BuildPath(a.Segments[0]);
				cy = Graphics.CreateClipRegion(cz);
				Graphics.PushClip(cy);
			}
			// With an AltFrame the full frame is still filled, but a second clip limits the paint
			// to the part of the frame inside AltFrame.
			if (a.AltFrame.HasValue)
			{
				Box da = a.AltFrame.Value;
				GrapeCity.Documents.Drawing.IClipRegion db = graphics.CreateClipRegion(new System.Drawing.RectangleF((float)da.jbd, (float)da.jbe, (float)da.jbf, (float)da.jbg));
				graphics.PushClip(db);
				graphics.FillRectangle(cv, cw);
				graphics.PopClip(db);
			}
			else
			{
				graphics.FillRectangle(cv, cw);
			}
			if (cy != null)
			{
				Graphics.PopClip(cy);
			}
			graphics.Transform = cx;
		}
		/// <summary>
		/// Returns early for a missing graphics or a frame with zero or negative width or height.
		/// </summary>
		protected virtual void DrawPicture(ImageShape a)
		{
			if (graphics == null || a.Frame.jbf <= 0 || a.Frame.jbg <= 0)
			{
				return;
			}
			RectangleF cv = new RectangleF();
			ImageAlign cw = new ImageAlign();
			RectangleF? cx = null;
			// In ImageAlign's argument order, cy goes to both stretch flags, cz to
			// keep-aspect-ratio and da to both tile flags, while db picks centred or top-left
			// alignment; for example Zoom gives a centred, stretched image with its aspect kept,
			// and None gives an unscaled top-left one.
			bool cy = true;
			bool cz = false;
			bool da = false;
			bool db = true;
			switch (a.fk)
			{
				case ImageLayout.None:
					db = false;
					cy = false;
					break;
				case ImageLayout.Center:
					cy = false;
					break;
				case ImageLayout.Zoom:
					cz = true;
					break;
				case ImageLayout.ZoomToFill:
					cz = true;
					break;
				case ImageLayout.Tile:
					cy = false;
					cz = true;
					da = true;
					break;
			}
			cv = new RectangleF((float)a.Frame.jbd, (float)a.Frame.jbe, (float)a.Frame.jbf, (float)a.Frame.jbg);
			if (db)
			{
				cw = new ImageAlign(ImageAlignHorz.Center, ImageAlignVert.Middle, cy, cy, cz, da, da);
			}
			else
			{
				cw = new ImageAlign(ImageAlignHorz.Left, ImageAlignVert.Top, cy, cy, cz, da, da);
			}
			// ex, when present, is passed to DrawImage as the clip rectangle and is also the area
			// the background brush fills.
			if (a.ex.HasValue)
			{
				RectangleF dh = new RectangleF((float)a.ex.Value.jbd, (float)a.ex.Value.jbe, (float)a.ex.Value.jbf,
					(float)a.ex.Value.jbg);
				cx = dh;
			}
			IImage dc = null;
			// A stream wins over raw bytes; ICO and SVG bytes are not decoded here but converted
			// below.
			if (a.fb != null)
			{
				dc = GrapeCity.Documents.Drawing.Image.FromStream(a.fb);
			}
			else if (a.fl != ImageType.ICO && a.fl != ImageType.SVG && a.fa != null)
			{
				dc = GrapeCity.Documents.Drawing.Image.FromBytes(a.fa);
			}
			
			GcBitmap dd = null;
			// The grayscale branch needs a decoded image; when dd stays null, dc is drawn as
			// decoded.
			if (a.ez && dc != null)
			{
				dd = dc.ToGcBitmap(out bool di);
				dd.ApplyLicenseKey(PictureFormat.LicenseKey);
				dd.ApplyEffect(GrayscaleEffect.Get());
			}
			else if (a.fl == ImageType.ICO && a.fa != null)
			{
				dd = ConvertIcoToBitmap(a);
			}
			else if (a.fl == ImageType.SVG && a.fa != null)
			{
				dd = RenderSvgToBitmap(a);
			}
			Matrix3x2 de = graphics.Transform;
			ApplyMirrorTransforms(a.Markers, de);
			IClipRegion df = null;
			if (a.Segments.Count > 0)
			{
				GrapeCity.Documents.Drawing.IPath dk = BuildPath(a.Segments[0]);
				df = Graphics.CreateClipRegion(dk);
				Graphics.PushClip(df);
			}
			// The fill goes under the picture only for non-SVG images with an ex rectangle, and
			// the brush is sized from ey rather than from the frame.
			if (a.FillFormat != null && a.fl != ImageType.SVG && cx.HasValue)
			{
				GrapeCity.Documents.Drawing.Brush dl = CreateBrush(a.FillFormat, GrapeCity.Documents.Excel.Drawing.OOModels.FillModes.norm,
					a.ey.jbf, a.ey.jbg, a.ez);
				if (dl != null)
				{
					graphics.FillRectangle(cx.Value, dl);
				}
			}
			// ZoomToFill grows the destination along one axis so that the aspect-kept image covers
			// the frame. For a 200x100 frame and a 100x100 image, @do is 2 and dp is 1, so the
			// height becomes 100*2/1 = 200 and the destination is 200x200; the overflow is limited
			// only by the clips in force.
			if (a.fk == ImageLayout.ZoomToFill && (dc != null || dd != null))
			{
				float @do = cv.Width / (dc != null ? dc.Width : dd.Width);
				float dp = cv.Height / (dc != null ? dc.Height : dd.Height);
				if (@do > dp)
				{
					cv = new RectangleF(cv.X, cv.Y, cv.Width, cv.Height * @do / dp);
				}
				else
				{
					cv = new RectangleF(cv.X, cv.Y, cv.Width * dp / @do, cv.Height);
				}
			}
			// Stretched SVG is drawn as vectors: ds is the SVG's own coordinate space, from its
			// viewBox or its intrinsic size, and PreserveAspectRatio None lets it stretch to cv.
			if (a.fl == ImageType.SVG && a.fk == ImageLayout.Stretch)
			{
				GcSvgDocument dq = GcSvgDocument.FromStream(new MemoryStream(a.fa));
				SvgSvgElement dr = dq.RootSvg;
				RectangleF ds;
				if (dr.ViewBox.HasValue)
				{
					ds = dr.ViewBox.Value.ToRectangleF();
				}
				else
				{
					// An empty intrinsic size gets a default viewBox before the size is read
					// again.
					if (dq.GetIntrinsicSize(SvgLengthUnits.CSS_PX).IsEmpty)
					{
						dr.ViewBox = new SvgViewBox(0, 0, 500, 500);
					}
					SizeF dv = dq.GetIntrinsicSize(SvgLengthUnits.CSS_PX);
					ds = new RectangleF(0, 0, dv.Width, dv.Height);
				}
				dr.PreserveAspectRatio = SvgPreserveAspectRatio.None;

				// The clip rectangle is moved into SVG user space: origin offsets are added
				// unscaled and sizes are scaled by ds over cv. For cv 0,0,200,100, cx 50,0,100,100
				// and ds 0,0,400,200, this gives x 50, y 0, width 200 and height 200. A new Guid
				// gives the clipPath an id no other element in the document shares.
				if (cx != null)
				{
					SvgElement dx = new SvgClipPathElement();
					dx.ID = Guid.NewGuid().ToString();
					SvgRectElement dy = new SvgRectElement();
					dy.X = (cx.Value.X - cv.X) != 0
						? new SvgLength(ds.X + cx.Value.X - cv.X, SvgLengthUnits.Number)
						: new SvgLength(ds.X, SvgLengthUnits.Number);
					dy.Y = (cx.Value.Y - cv.Y) != 0
						? new SvgLength(ds.Y + cx.Value.Y - cv.Y, SvgLengthUnits.Number)
						: new SvgLength(ds.Y, SvgLengthUnits.Number);
					dy.Width = (cx.Value.Width - cv.Width) != 0
						? new SvgLength(cx.Value.Width / cv.Width * ds.Width, SvgLengthUnits.Number)
						: new SvgLength(ds.Width, SvgLengthUnits.Number);
					dy.Height = (cx.Value.Height - cv.Height) != 0
						? new SvgLength(cx.Value.Height / cv.Height * ds.Height, SvgLengthUnits.Number)
						: new SvgLength(ds.Height, SvgLengthUnits.Number);
					dx.Children.Add(dy);
					dr.Children.Add(dx);
					dr.ClipPath = new SvgReference(dx.ID);
				}
				if (a.ez)
				{
					ConvertChildrenToGrayscale(dr.Children);
				}

				graphics.DrawSvg(dq, cv);

			}
			else if (dd == null)
			{
				graphics.DrawImage(dc, cv, cx, cw, (float)(1 - a.fc));
			}
			else
			{
				graphics.DrawImage(dd, cv, cx, cw, (float)(1 - a.fc));
			}
			if (df != null)
			{
				graphics.PopClip(df);
			}
			graphics.Transform = de;
		}
		/// <summary>
		/// Picks the icon frame with the largest pixel area, keeping the earlier frame on ties;
		/// frames of 16x16, 48x48 and 32x32 select index 1.
		/// </summary>
		protected GcBitmap ConvertIcoToBitmap(ImageShape a)
		{
			using (GcIco dj = new GcIco(a.fa))
			{
				int dk = 0;
				for (int dl = 0; dl < dj.Frames.Count; dl++)
				{
					if (dj.Frames[dl].ToGcBitmap(true).Width * dj.Frames[dl].ToGcBitmap(true).Height >
						 dj.Frames[dk].ToGcBitmap(true).Width * dj.Frames[dk].ToGcBitmap(true).Height)
					{
						dk = dl;
					}
				}
				GcBitmap dm = new GcIco(a.fa).Frames[dk].ToGcBitmap(true);
				dm.ApplyLicenseKey(PictureFormat.LicenseKey);
				return dm;
			}
		}
		/// <summary>
		/// Rasterises the SVG at three times its intrinsic size on a white background, with DPI
		/// raised to 96*3 so that the physical size is unchanged. Adding 0.95 before truncating
		/// rounds most fractions up: 100.1 px becomes 300.3 + 0.95, so 301.
		/// </summary>
		protected GcBitmap RenderSvgToBitmap(ImageShape a)
		{
			var svg = GcSvgDocument.FromStream(new MemoryStream(a.fa));
			var svgSvgElement = svg.RootSvg;
			if (svg.GetIntrinsicSize(SvgLengthUnits.CSS_PX).IsEmpty)
				svgSvgElement.ViewBox = new SvgViewBox(0, 0, 500, 500);
			var sizeF = svg.GetIntrinsicSize(SvgLengthUnits.CSS_PX);
			float zoomFactor = 3f;
			var gcBitmap = new GcBitmap((int)(sizeF.Width * zoomFactor + 0.95f),
				(int)(sizeF.Height * zoomFactor + 0.95f),
				true, 96 * zoomFactor, 96 * zoomFactor);
			gcBitmap.ApplyLicenseKey(PictureFormat.LicenseKey);
			using (var gcBitmapGraphics = gcBitmap.CreateGraphics(System.Drawing.Color.White))
				gcBitmapGraphics.DrawSvg(svg, new PointF(0, 0));
			return gcBitmap;
		}
		/// <summary>
		/// Only data URIs whose text before the first ';' contains image/ followed by letters are
		/// handled. Percent-encoded text is unescaped, and the base64 after the last comma is
		/// decoded, turned grayscale and stored back as an embedded bitmap reference; any other
		/// href is left unchanged.
		/// </summary>
		void ResolveSvgImageHref(SvgImageElement a)
		{
			string href = a.Href.ToString();
			if (string.IsNullOrEmpty(href))
			{
				return;
			}
			byte[] bytes = new byte[] { };
			if (!string.IsNullOrEmpty(href) && MatchImageMime(href)?.Success == true)
			{
				if (href.Contains("%"))
				{
					href = Uri.UnescapeDataString(href);
				}
				int num = href.LastIndexOf(",", StringComparison.Ordinal);
				bytes = Convert.FromBase64String(href.Substring(num + 1));
			}
			if (bytes.Length == 0)
			{
				return;
			}
			GcBitmap b = GrapeCity.Documents.Drawing.Image.FromBytes(bytes).ToGcBitmap();
			b.ApplyEffect(GrayscaleEffect.Get());
			a.Href = new SvgReference(b, true);
		}
		/// <summary>
		/// Returns null when there is no ';', which callers treat as no match through ?.;
		/// "data:image/png;base64,..." is cut to "data:image/png" and matches with group "png".
		/// </summary>
		static Match MatchImageMime(string a)
		{
			int cv = a.IndexOf(";", StringComparison.Ordinal);
			if (cv == -1)
			{
				return null;
			}

			a = a.Substring(0, cv);
			return Regex.Match(a, "image/([a-zA-Z]+)", RegexOptions.CultureInvariant);
		}
		
		/// <summary>
		/// Draws nothing by default.
		/// </summary>
		protected virtual void DrawEmptyShape(ButtonElement a)
		{
		}
		/// <summary>
		/// Mirror transforms apply only when go is set. Each path model becomes its own IPath, and
		/// cz tracks the current point, which arcs need as their start.
		/// </summary>
		protected virtual void DrawCustomGeometry(CustomGeometryModel a)
		{
			System.Numerics.Matrix3x2 cv = Graphics.Transform;
			if (a.go)
			{
				ApplyMirrorTransforms(a.Markers, cv);
			}
			foreach (GeometryPathModel cx in a.gj)
			{
				GrapeCity.Documents.Drawing.IPath cy = graphics.CreatePath();

				System.Drawing.PointF cz = PointF.Empty;
				foreach (PathCommandModel db in cx.e)
				{
					switch (db.a)
					{
						case PathCommand.MoveTo:
							{
								PointCommandModel dc = (PointCommandModel)db;

								cz = new System.Drawing.PointF((float)(UnitConverter.l((long)dc.b)), (float)(UnitConverter.l((long)dc.c)));
								cy.BeginFigure(cz);
								break;
							}
						// Angles are stored in 60000ths of a degree. A sweep of exactly ±360 is
						// cut to ±359.9 because an end-point arc whose end equals its start draws
						// nothing. Arcs with a zero radius are skipped and cz stays where it was.
						case PathCommand.ArcTo:
							{
								ArcCommandModel dd = (ArcCommandModel)db;
								Double eb = dd.g / 60000D;
								Double de = dd.h / 60000D;
								if (de == 360)
								{
									de = 359.9;
								}
								if (de == -360)
								{
									de = -359.9;
								}
								Double df = UnitConverter.s(eb);
								Double dg = UnitConverter.s(de);
								Double dh = UnitConverter.l((long)dd.e);
								Double di = UnitConverter.l((long)dd.f);
								if (dh != 0 && di != 0)
								{
									GrapeCity.Documents.Drawing.ArcSegment dj = new GrapeCity.Documents.Drawing.ArcSegment();
									dj.RotationAngle = (float)dd.i;
									dj.SweepDirection = de >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
									dj.Size = new System.Drawing.SizeF((float)dh, (float)di);
									dj.ArcSize = Math.Abs(de) > 180 ? ArcSize.Large : ArcSize.Small;
									// The computed end point becomes both the arc's target and the
									// new current point.
									System.Drawing.PointF dk = ComputeArcPoint(cz.X, cz.Y, dh, di, UnitConverter.s(dj.RotationAngle), df, dg);
									dj.Point = dk;
									cy.AddArc(dj);
									cz = dk;
								}
								break;
							}
						case PathCommand.LnTo:
							{
								PointCommandModel dl = (PointCommandModel)db;
								cz = new System.Drawing.PointF((float)(UnitConverter.l((long)dl.b)), (float)(UnitConverter.l((long)dl.c)));
								cy.AddLine(cz);
								break;
							}
						// Quadratic curves carry a control point and an end point, and cubic
						// curves carry two control points and an end point; the last point becomes
						// current.
						case PathCommand.QuadBezTo:
							{
								BezierCommandModel ee = (BezierCommandModel)db;
								System.Tuple<double, double> dm = ee.d[0];
								System.Drawing.PointF dn = new System.Drawing.PointF((float)UnitConverter.l((long)dm.Item1), (float)UnitConverter.l((long)dm.Item2));
								System.Tuple<double, double> @do = ee.d[1];
								System.Drawing.PointF dp = new System.Drawing.PointF((float)UnitConverter.l((long)@do.Item1), (float)UnitConverter.l((long)@do.Item2));
								cy.AddQuadraticBezier(dn, dp);
								cz = dp;
								break;
							}
						case PathCommand.CubicBezTo:
							{
								BezierCommandModel ef = (BezierCommandModel)db;
								System.Tuple<double, double> dq = ef.d[0];
								System.Drawing.PointF dr = new System.Drawing.PointF((float)UnitConverter.l((long)dq.Item1), (float)UnitConverter.l((long)dq.Item2));
								System.Tuple<double, double> ds = ef.d[1];
								System.Drawing.PointF dt = new System.Drawing.PointF((float)UnitConverter.l((long)ds.Item1), (float)UnitConverter.l((long)ds.Item2));
								System.Tuple<double, double> du = ef.d[2];
								System.Drawing.PointF dv = new System.Drawing.PointF((float)UnitConverter.l((long)du.Item1), (float)UnitConverter.l((long)du.Item2));
								cy.AddBezier(dr, dt, dv);
								cz = dv;
								break;
							}
						case PathCommand.Close:
							cy.EndFigure(FigureEnd.Closed);
							cy.Close();
							break;
					}
				}
				// Filling needs a nonzero fill mode d, which is also handed to CreateBrush, a
				// closed path and a visible fill. Textured or picture fills with gn set go through
				// PaintImageFill instead of a brush.
				if (cx.d != 0 && cy.IsClosed && a.FillFormat != null && a.FillFormat.Visible)
				{
					if (a.gn != null && (a.FillFormat.Type == GrapeCity.Documents.Excel.Drawing.FillType.Textured || a.FillFormat.Type == GrapeCity.Documents.Excel.Drawing.FillType.Picture))
					{
						PaintImageFill(a, cy);
					}
					else
					{
						GrapeCity.Documents.Drawing.Brush dx = CreateBrush(a.FillFormat, cx.d, a.Frame.jbf, a.Frame.jbg, false);
						if (dx != null)
						{
							graphics.FillPath(cy, dx);
						}
					}
				}
				// Stroking is separate from filling, so an open path can still be outlined when
				// cx.b is set and the line is visible.
				if (cx.b && a.gk.Visible)
				{
					GrapeCity.Documents.Drawing.Pen ea = CreatePen(a.gk, a.gl, cx.c);
					if (ea != null)
					{
						graphics.DrawPath(cy, ea);
					}
				}
			}
			Graphics.Transform = cv;
		}
		/// <summary>
		/// The transform is pre-multiplied by a translation to the frame origin, so the chart
		/// engine works in frame-relative coordinates. Plugins must be registered before FlexDV is
		/// built, and Layout must run before Render.
		/// </summary>
		void DrawChart(ChartShapeModel a)
		{
			ISize cv = DrawingFactory.buildSize(a.Frame.jbf, a.Frame.jbg);
			Matrix3x2 cw = graphics.Transform;
			graphics.Transform = Matrix3x2.CreateTranslation((float)a.Frame.e, (float)a.Frame.g) * cw;
			PluginCollection cx = new PluginCollection();
			SjsLegendViewManagerPlugin cy = new SjsLegendViewManagerPlugin();
			cx.register(a.ge);
			cx.register(a.gd);
			cx.register(a.gb);
			cx.register(a.gc);
			cx.register(new TrendlineExpressionPlugin(), true);
			cx.register(ExcelIntervalHiddenAxisPlugin.defaultPlugin, true);
			// The legend initializer is added only when l.b exceeds 1.
			if (a.ga.l.b > 1)
			{
				cx.register(new _ExcelLegendInitializerBuilder(), true);
			}
			if (a.ga.j == ChartType.Waterfall)
			{
				cx.register(ExcelWaterfallOverlayPlugin.defaultPlugin);
			}
			ChartRenderEngine cz = new ChartRenderEngine(graphics, fontCollection, a.Frame);
			FlexDV da = new FlexDV(a.fz, cv, cz, cx, null);
			if (a.ga.j == ChartType.Waterfall)
			{
				MarkWaterfallTotals(a, da);
			}
			ChartSettings db = a.ga;
			// Legend items are hidden by index, and the loop stops at the shorter of the two
			// lists, so mismatched counts do not overrun.
			if (db.ae && da.Model.plotAreas.Count > 0 && da.Model.plotAreas[0].legends.Count > 0 && da.Model.plotAreas[0].legends[0] is IItemizedLegendModel)
			{
				for (int dd = Math.Min(db.q.c.gx_.Count, ((IItemizedLegendModel)da.Model.plotAreas[0].legends[0]).items.Count), de = 0; de < dd; de++)
				{
					if (db.q.c.gx_[de].gy_)
					{
						((IItemizedLegendModel)da.Model.plotAreas[0].legends[0]).items[de].visible = false;
					}
				}
			}
			da.Layout();
			da.Render();
			cx.unregister(a.ge);
			cx.unregister(a.gd);
			cx.unregister(a.gb);
			cx.unregister(a.gc);
			cx.unregister(cy);
			da.Dispose();
			graphics.Transform = cw;
		}
		/// <summary>
		/// Returns when there are no series settings. Otherwise every point in the first plot whose
		/// meta entry has o set is relabelled as a Total bar.
		/// </summary>
		static void MarkWaterfallTotals(ChartShapeModel a, FlexDV b)
		{
			if (a.ga.l == null || a.ga.l.b == 0)
			{
				return;
			}
			List<IPointModel> cv = b.Model.plotAreas[0].plotsPanes[0].plots[0].points;
			PointMetaCollection cw = a.ga.l[0].dx;
			for (int cx = 0; cx < cw.a; cx++)
			{
				if (cw[cx].o && cv[cx] is IWaterfallPointModel cy)
				{
					cy.waterfallType = "Total";
				}
			}
		}
	}
}
