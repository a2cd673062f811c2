/*
 * Turns glyph runs into vector outlines from TrueType glyf data or CFF/CFF2 char strings, and
 * fills COLR color glyphs with CPAL palette colors. Each run-level method walks the glyph list
 * through NextGlyph, keeps a pen position, and loads any font table it lacks through
 * FontTables.LoadTables. It then computes each glyph's origin and hands the outline to
 * AddGlyphContours (quadratic contours) or AppendCharStringPath (cubic commands). Horizontal runs
 * move the pen along x, backward for right-to-left runs. Vertical runs move it down y and place
 * each glyph from a vertical origin. Color fills reuse one PathBuilder per run, clearing it per
 * glyph or layer, and paint through FillPath or FillRegion.
 */
using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Localization;
using GrapeCity.Documents.Text;
using Region = GrapeCity.Documents.Drawing.Region;

namespace GrapeCity.Documents.Imaging
{
	public partial class BitmapRenderer
	{
		#region ** color glyph implementation

		// TrueType glyf path.
		internal static void AddContoursScaled(GlyphOutlineCache cache, PathBuilder builder, GlyfTable.ContourRange[] contours, float originX, float originY, float scale)
		{
			// Converts one glyph's contours, read from the cache's points and on-curve flags, into
			// closed figures. Each point maps to (originX - point.Y, originY - point.X) and is
			// then multiplied by 1/scale, so the axes are swapped and reflected around the origin.
			// The origin is first multiplied by scale and rounded, which snaps it to whole steps
			// of 1/scale in output space: originX 10.3 with scale 2 becomes 20.6, rounds to 21,
			// and yields an effective origin of 10.5.
			originX *= scale;
			originY *= scale;
			// From here on, scale holds the reciprocal and is applied to every emitted coordinate,
			// including the start point computed below.
			scale = 1 / scale;
			// Adding or subtracting one half before the int cast rounds half away from zero: 20.6
			// becomes 21.1 and truncates to 21, while -20.6 becomes -21.1 and truncates to -21.
			originX = (int)(originX >= 0 ? originX + .5f : originX - .5f);
			originY = (int)(originY >= 0 ? originY + 0.5f : originY - 0.5f);

			// Contour ranges are inclusive index pairs into these two cache arrays; IsOnCurve
			// reads the flag for a given point index.
			uint[] flags = cache.OnCurveFlags;
			PointF[] points = cache.Points;
			for (int i = 0; i < contours.Length; i++)
			{
				GlyfTable.ContourRange contour = contours[i];
				int first = contour.StartIndex;
				int last = contour.EndIndex;
				float x, y;
				// A figure must begin on an on-curve point. The first point is used if it is
				// on-curve and is then excluded from the loop. Otherwise the last point is used
				// and excluded. If both are off-curve, their midpoint serves as the implied
				// on-curve start and every point stays in the loop.
				if (ContourFlags.IsOnCurve(flags, first))
				{
					PointF firstPoint = points[first];
					// Example: with a rounded origin of (21, 40), a point (4, 6) gives (21 - 6, 40
					// - 4) = (15, 36), and after the multiply by 0.5 below, (7.5, 18).
					x = originX - firstPoint.Y;
					y = originY - firstPoint.X;
					first++;
				}
				else if (ContourFlags.IsOnCurve(flags, last))
				{
					PointF lastPoint = points[last];
					x = originX - lastPoint.Y;
					y = originY - lastPoint.X;
					last--;
				}
				else
				{
					PointF firstPoint = points[first], lastPoint = points[last];
					x = originX - (firstPoint.Y + lastPoint.Y) * .5f;
					y = originY - (firstPoint.X + lastPoint.X) * .5f;
				}
				x *= scale;
				y *= scale;

				builder.BeginFigure(x, y);
				// Each on-curve point adds a line. Each off-curve point adds a quadratic Bezier
				// that ends at the next point when that point is on-curve, at the midpoint with
				// the next point when it is off-curve, or at the figure's start when it is the
				// last point of the range.
				for (int k = first; k <= last; k++)
				{
					PointF point = points[k]; // current pos.
					float px = (originX - point.Y) * scale;
					float py = (originY - point.X) * scale;

					if (ContourFlags.IsOnCurve(flags, k))
					{
						builder.AddLine(px, py);
					}
					else
					{
						if (k < last)
						{
							PointF nextPoint = points[k + 1]; // next pos.
							float gx = (originX - nextPoint.Y) * scale;
							float gy = (originY - nextPoint.X) * scale;

							if (ContourFlags.IsOnCurve(flags, k + 1))
							{
								builder.AddQuadraticBezier(new PointF(px, py), new PointF(gx, gy));
								// The next point was used as the curve's end, so it is skipped to
								// avoid emitting a zero-length line to it.
								k++;
							}
							else
							{
								// mid value pt.
								builder.AddQuadraticBezier(new PointF(px, py), new PointF((px + gx) / 2, (py + gy) / 2));
							}
						}
						else
						{
							// The last off-curve control closes back to the start point, which is
							// why x and y were scaled before the loop.
							builder.AddQuadraticBezier(new PointF(px, py), new PointF(x, y));
						}
					}
				}
				// Passing true closes the figure, joining the final point to the start.
				builder.EndFigure(true);
			}
		}

		// Returns glyf path.
		private static PathBuilder GetTrueTypeRunPath(GlyphRun run, FontTables tables, float scale)
		{
			// Builds one path for a horizontal TrueType run. Each glyph's outline is added at its
			// pen position plus XPlacement, with y origin -scale * YPlacement, so a positive
			// YPlacement raises the glyph in the y-down output. The builder is sized at two per
			// glyph.
			int glyphsCount = run.GlyphCount;
			PathBuilder path = new PathBuilder(glyphsCount * 2, false);

			// The drawable glyf data is loaded on first use and read again from tables after
			// LoadTables.
			GlyfTable glyfTable = tables.GlyfDrawData;
			if (glyfTable == null)
			{
				tables.LoadTables(TableTag.GlyfDraw);
				glyfTable = tables.GlyfDrawData;
			}

			var g = run.FirstGlyph;
			float currentPosition = 0f;
			bool rtl = run.RightToLeft;
			// Glyphs are walked through NextGlyph, and the loop is bounded by GlyphCount rather
			// than by a null link.
			for (int i = 0; i < glyphsCount; i++)
			{
				// In right-to-left runs the pen moves leftward: the glyph is placed at the
				// position minus its XAdvance width, and the XPlacement offset is mirrored.
				float p = currentPosition;
				// Example with scale 0.01, GlyphAdvance 1000, XAdvance 1000 and XPlacement 50 at
				// pen 0. Left-to-right places the origin at 0.5 and moves the pen to 10.
				// Right-to-left places it at -10 - 0.5 = -10.5 and moves the pen to -10.
				float or = scale * g.XPlacement;
				if (!rtl)
					currentPosition += scale * g.GlyphAdvance;
				else
				{
					currentPosition -= scale * g.GlyphAdvance;
					p -= scale * g.XAdvance;
					or = -or;
				}
				var glyph = glyfTable.GpGlyphEntries[g.GlyphIndex];
				// Glyph entries can be null; such glyphs add no contours, but the pen has already
				// moved, so following glyphs keep their positions.
				if (glyph != null)
				{
					AddGlyphContours(glyph, path, scale, p + or, -scale * g.YPlacement);
				}
				g = g.NextGlyph;
			}
			return path;
		}

		// Returns glyf path.
		private static PathBuilder GetTrueTypeVerticalRunPath(GlyphRun run, FontTables tables, float scale)
		{
			// Builds one path for a vertical TrueType run: the pen moves down the y axis by
			// GlyphAdvance, while x stays at XPlacement plus the optional half-width shift.
			int glyphsCount = run.GlyphCount;
			PathBuilder path = new PathBuilder(glyphsCount * 2, false);

			GlyfTable glyfTable = tables.GlyfDrawData;
			VerticalMetricsTable verticalMetrics = tables.VerticalMetrics;
			// If glyf data is missing, glyf and vmtx are loaded together. Otherwise vmtx is loaded
			// only when the font reports a vhea table, so fonts without one keep verticalMetrics
			// null.
			if (glyfTable == null)
			{
				tables.LoadTables(TableTag.GlyfDraw, TableTag.vmtx);
				glyfTable = tables.GlyfDrawData;
				verticalMetrics = tables.VerticalMetrics;
			}
			else if (verticalMetrics == null && tables.Font.HasVheaTable)
			{
				tables.LoadTables(TableTag.vmtx);
				verticalMetrics = tables.VerticalMetrics;
			}

			var g = run.FirstGlyph;
			// vertOrigin1 starts at the font's HorizontalAscender and keeps that value for every
			// glyph when there are no vertical metrics.
			int or = 0, vertOrigin1 = tables.Font.HorizontalAscender;
			float currentPosition = 0f;
			for (int i = 0; i < glyphsCount; i++)
			{

				// The half-width offset applies only to glyphs flagged EmulatedUpright; every other
				// glyph gets 0.
				if ((g.Flags & GlyphFlags.EmulatedUpright) != 0)
				{
					// Integer division truncates toward zero: a HorizontalAdvance of 1001 gives
					// -500.
					or = -g.HorizontalAdvance / 2;
				}
				else
				{
					or = 0;
				}
				var glyphIndex = g.GlyphIndex;
				var glyph = glyfTable.GpGlyphEntries[glyphIndex];
				if (glyph != null)
				{
					if (verticalMetrics != null)
						vertOrigin1 = verticalMetrics.d(glyphIndex) + glyph.MaxY;
					// The y origin maps glyph y = vertOrigin1 onto the pen position. With ascender
					// 800, scale 0.01 and no YPlacement, originY is 8 + pen, and a point at y 800
					// lands at 8 - 8 + pen = pen.
					AddGlyphContours(glyph, path, scale, (g.XPlacement + or) * scale, (g.YPlacement + vertOrigin1) * scale + currentPosition);
				}
				// The advance is applied even for null glyph entries, so empty glyphs still take
				// up vertical space.
				currentPosition += scale * g.GlyphAdvance;
				g = g.NextGlyph;
			}
			return path;
		}

		/// <summary>
		/// Appends every contour of a glyf glyph as a closed figure, mapping font units by x =
		/// originX + X * scale and y = originY - Y * scale, which flips the y-up font space to
		/// y-down. It follows the same on-curve/off-curve rules as AddContoursScaled, without axis
		/// swapping or origin rounding. Example: origin (5, 8), scale 0.01 and point (100, 700)
		/// give (6, 1).
		/// </summary>
		internal static void AddGlyphContours(GlyfTable.GlyfGlyph glyph, PathBuilder builder, float scale, float originX, float originY)
		{
			// UpdatePointCash is called before Contours, Flags, GetX and GetY are read.
			glyph.UpdatePointCash();
			var contours = glyph.Contours;

			for (int i = 0; i < contours.Length; i++)
			{
				GlyfTable.ContourRange contour = contours[i];
				int fi = contour.StartIndex;
				int fj = contour.EndIndex;

				uint[] flags = glyph.Flags;

				/* First point */
				float x, y;
				// Start point choice: the first point if on-curve (then skipped), else the last
				// point if on-curve (then excluded), else the implied midpoint of the two
				// off-curve ends.
				if (ContourFlags.IsOnCurve(flags, fi))
				{
					x = originX + glyph.GetX(fi) * scale;
					y = originY - glyph.GetY(fi) * scale;
					fi++;
				}
				else if (ContourFlags.IsOnCurve(flags, fj))
				{
					x = originX + glyph.GetX(fj) * scale;
					y = originY - glyph.GetY(fj) * scale;
					fj--;
				}
				else
				{
					x = originX + (glyph.GetX(fi) + glyph.GetX(fj)) * scale / 2;
					y = originY - (glyph.GetY(fi) + glyph.GetY(fj)) * scale / 2;
				}

				builder.BeginFigure(x, y);
				for (int k = fi; k <= fj; k++)
				{
					float rx = originX + glyph.GetX(k) * scale; // current pos.
					float ry = originY - glyph.GetY(k) * scale;

					if (ContourFlags.IsOnCurve(flags, k))
					{
						builder.AddLine(rx, ry);
					}
					else
					{
						// An off-curve point before the range end curves to the next point if that
						// point is on-curve, consuming it. Otherwise it curves to the midpoint
						// with the next off-curve point. The final off-curve point curves back to
						// the start.
						if (k < fj)
						{
							float nx = originX + glyph.GetX(k + 1) * scale; // next pos.
							float ny = originY - glyph.GetY(k + 1) * scale;

							if (ContourFlags.IsOnCurve(flags, k + 1))
							{
								builder.AddQuadraticBezier(new PointF(rx, ry), new PointF(nx, ny));
								k++;
							}
							else
							{
								builder.AddQuadraticBezier(new PointF(rx, ry), new PointF((rx + nx) / 2, (ry + ny) / 2));
							}
						}
						else
						{
							builder.AddQuadraticBezier(new PointF(rx, ry), new PointF(x, y));
						}
					}
				}

				builder.EndFigure(true);
			}
		}

		/// <summary>
		/// Draws a horizontal run of COLR glyphs whose outlines come from glyf data. Glyphs with no
		/// base glyph record are filled once in foreColor with the pen. Glyphs with a record are
		/// drawn as their layer glyphs, each filled in its palette color at the base glyph's
		/// origin, in record order and without the pen.
		/// </summary>
		private void FillColorLayerRun(GlyphRun run, FontTables tables, float scale, uint foreColor, CpalPalette palette, Matrix3x2 transform, Pen pen)
		{
			// One builder is shared by every fill in the run; FillGlyph clears it before each
			// glyph.
			PathBuilder glyphPath = new PathBuilder(16, false);
			GlyfTable glyfTable = tables.GlyfDrawData;
			ColrTable colrTable = tables.ColorTable;
			// Glyf and COLR are loaded together only when COLR has not been loaded yet.
			if (colrTable == null)
			{
				tables.LoadTables(TableTag.GlyfDraw, TableTag.COLR);
				glyfTable = tables.GlyfDrawData;
				colrTable = tables.ColorTable;
			}
			var layers = colrTable.LayerRecords;
			uint[] colors = palette.Colors;
			int paletteLength = colors.Length;
			var g2 = run.FirstGlyph;
			float currentPosition = 0f;
			var glyphCount = run.GlyphCount;
			bool rtl = run.RightToLeft;
			for (int i = 0; i < glyphCount; i++)
			{
				// Pen and XPlacement handling mirrors GetTrueTypeRunPath, so right-to-left glyphs
				// sit at the pen minus XAdvance with XPlacement negated.
				float p = currentPosition;
				float or = scale * g2.XPlacement;
				if (!rtl)
					currentPosition += scale * g2.GlyphAdvance;
				else
				{
					currentPosition -= scale * g2.GlyphAdvance;
					p -= scale * g2.XAdvance;
					or = -or;
				}
				p += or;
				// Despite its name, ox is the y origin: -scale * YPlacement.
				float ox = -scale * g2.YPlacement;

				var baseIndex = colrTable.FindBaseGlyph(g2.GlyphIndex);
				if (baseIndex < 0)
				{
					// simple glyph; not v2.
					FillGlyph(glyfTable.GpGlyphEntries[g2.GlyphIndex], glyphPath, scale, p, ox, foreColor, transform, pen);
				}
				else
				{
					var baseGlyph = colrTable.BaseGlyphs[baseIndex];
					var lim = baseGlyph.FirstLayer;
					// Layers run from FirstLayer through FirstLayer + LayerCount - 1; a LayerCount
					// of zero draws nothing for the glyph.
					for (int j = lim + baseGlyph.LayerCount, layerIndex = lim; layerIndex < j; layerIndex++)
					{
						var layer = layers[layerIndex];
						uint rgb;
						var paletteIndex = layer.PaletteIndex;
						// 0xffff selects the run's foreColor; any other index must be below the
						// palette length. With 4 colors, index 3 reads colors[3], while index 4
						// throws and ends drawing of the run.
						if (paletteIndex == 0xffff)
						{
							rgb = foreColor; // foreground color index.
						}
						else if (paletteIndex < paletteLength)
						{
							rgb = colors[paletteIndex];
						}
						else
							throw new Exception(string.Format(Strings.PaletteIndexOutOfRange, paletteIndex, paletteLength));
						// Layer glyph indices address glyf entries directly; a null entry is
						// skipped by FillGlyph.
						FillGlyph(glyfTable.GpGlyphEntries[layer.GlyphIndex], glyphPath, scale, p, ox, rgb, transform, null);
					}
				}
				g2 = g2.NextGlyph;
			}
		}

		/// <summary>
		/// Vertical counterpart of FillColorLayerRun: positions follow GetTrueTypeVerticalRunPath,
		/// and the COLR layer handling is the same.
		/// </summary>
		private void FillColorLayerVerticalRun(GlyphRun run, FontTables tables, float scale, uint foreColor, CpalPalette palette, Matrix3x2 transform, Pen pen)
		{
			PathBuilder glyphPath = new PathBuilder(16, false);
			GlyfTable glyfTable = tables.GlyfDrawData;
			VerticalMetricsTable verticalMetrics = tables.VerticalMetrics;
			ColrTable colrTable = tables.ColorTable;
			// When COLR is missing, glyf, vmtx and COLR are loaded together. Otherwise vmtx alone
			// is loaded if it is missing and the font has a vhea table.
			if (colrTable == null)
			{
				tables.LoadTables(TableTag.GlyfDraw, TableTag.vmtx, TableTag.COLR);
				glyfTable = tables.GlyfDrawData;
				verticalMetrics = tables.VerticalMetrics;
				colrTable = tables.ColorTable;
			}
			else if (verticalMetrics == null && tables.Font.HasVheaTable)
			{
				tables.LoadTables(TableTag.vmtx);
				verticalMetrics = tables.VerticalMetrics;
			}
			var layers = colrTable.LayerRecords;
			uint[] colors = palette.Colors;
			int paletteLength = colors.Length;
			var g2 = run.FirstGlyph;
			int vertOrigin2 = 0, vertOrigin3 = tables.Font.HorizontalAscender;
			float currentPosition = 0f;
			for (int i = 0, glyphCount = run.GlyphCount; i < glyphCount; i++)
			{
				// Only EmulatedUpright glyphs are shifted left by half their HorizontalAdvance;
				// others get no shift.
				if ((g2.Flags & GlyphFlags.EmulatedUpright) != 0)
				{
					vertOrigin2 = -g2.HorizontalAdvance / 2;
				}
				else
				{
					vertOrigin2 = 0;
				}
				int glyphIndex = g2.GlyphIndex;
				var glyph = glyfTable.GpGlyphEntries[glyphIndex];
				// The glyph, including every COLR layer, is drawn only when the base glyph has a
				// glyf entry, and that entry's MaxY sets the origin for all its layers.
				if (glyph != null)
				{
					if (verticalMetrics != null)
						vertOrigin3 = verticalMetrics.d(glyphIndex) + glyph.MaxY;
					float p = (g2.XPlacement + vertOrigin2) * scale;
					float ox = (g2.YPlacement + vertOrigin3) * scale + currentPosition;
					var baseIndex = colrTable.FindBaseGlyph(glyphIndex);
					if (baseIndex < 0)
					{
						// simple glyph; not v2.
						FillGlyph(glyph, glyphPath, scale, p, ox, foreColor, transform, pen);
					}
					else
					{
						var baseGlyph = colrTable.BaseGlyphs[baseIndex];
						var lim = baseGlyph.FirstLayer;
						for (int j = lim + baseGlyph.LayerCount, layerIndex = lim; layerIndex < j; layerIndex++)
						{
							var layer = layers[layerIndex];
							uint rgb;
							var paletteIndex = layer.PaletteIndex;
							if (paletteIndex == 0xffff)
							{
								rgb = foreColor; // foreground color index.
							}
							else if (paletteIndex < paletteLength)
							{
								rgb = colors[paletteIndex];
							}
							else
								throw new Exception(string.Format(Strings.PaletteIndexOutOfRange, paletteIndex, paletteLength));
							FillGlyph(glyfTable.GpGlyphEntries[layer.GlyphIndex], glyphPath, scale, p, ox, rgb, transform, null);
						}
					}
				}
				// The pen advances downward for every glyph, drawn or not.
				currentPosition += scale * g2.GlyphAdvance;
				g2 = g2.NextGlyph;
			}
		}

		/// <summary>
		/// Fills one glyf glyph at (x, y) after applying mat. With no pen, only the interior is
		/// filled. With a pen, the widened outline is unioned with the interior, so the glyph grows
		/// by the stroke and both parts are filled in the same color.
		/// </summary>
		private void FillGlyph(GlyfTable.GlyfGlyph glyph, PathBuilder gp, float scale, float x, float y, uint rgb, Matrix3x2 mat, Pen pen)
		{
			// A null entry draws nothing and leaves the builder untouched.
			if (glyph == null)
				return;

			// Clearing is required because the builder is shared across glyphs and layers; without
			// it, earlier outlines would be filled again.
			gp.Clear();
			AddGlyphContours(glyph, gp, scale, x, y);
			// Winding fill keeps overlapping same-direction contours of one glyph filled.
			var path = gp.ToPath(FillMode.Winding, mat);
			if (pen == null)
			{
				FillPath(path, rgb);
			}
			else
			{
				var rg = new Region(path.Widen(pen), false);
				rg.CombineWithPath(path, RegionCombineMode.Union, false);
				FillRegion(rg, rgb);
			}
		}

		// Returns glyph path.
		private static PathBuilder GetCffRunPath(GlyphRun run, FontTables tables, float scale)
		{
			// Builds one path for a horizontal CFF or CFF2 run, using the same pen, right-to-left
			// and placement rules as GetTrueTypeRunPath.
			int glyphsCount = run.GlyphCount;
			PathBuilder path = new PathBuilder(glyphsCount * 2, false);

			CffTable cffTable = tables.CompactFontData;
			CffFont cff2Font = tables.CompactFont2Data;
			// CFF2 is loaded when the font has it; CFF is loaded only otherwise. After this, a
			// non-null cff2Font takes precedence for every glyph.
			if (cff2Font == null && tables.Font.HasCFF2)
			{
				tables.LoadTables(TableTag.CFF2);
				cff2Font = tables.CompactFont2Data;
			}
			else if (cffTable == null)
			{
				tables.LoadTables(TableTag.CFF);
				cffTable = tables.CompactFontData;
			}

			var g = run.FirstGlyph;
			float currentPosition = 0f;
			bool rtl = run.RightToLeft;
			for (int i = 0; i < glyphsCount; i++)
			{
				CharStringCommand[] outlines = null;
				float p, or;
				// CFF2 char strings can be null and then yield no outlines. In the CFF case, the
				// glyph's char string is parsed with ParseSafe and whatever command array it
				// returns is used.
				if (cff2Font != null)
				{
					var charString = cff2Font.CharStrings[g.GlyphIndex];
					if (charString != null)
						outlines = charString.GetOutlines(cff2Font);
				}
				else
					outlines = cffTable.CharStrings[g.GlyphIndex].ParseSafe(cffTable);

				p = currentPosition;
				or = scale * g.XPlacement;
				if (!rtl)
					currentPosition += scale * g.GlyphAdvance;
				else
				{
					currentPosition -= scale * g.GlyphAdvance;
					p -= scale * g.XAdvance;
					or = -or;
				}
				// Glyphs without outlines add nothing, but the pen has already advanced.
				if (outlines != null)
				{
					AppendCharStringPath(outlines, path, scale, p + or, -scale * g.YPlacement);
				}
				g = g.NextGlyph;
			}
			return path;
		}

		// Returns glyph path, vertical layout.
		private static PathBuilder GetCffVerticalRunPath(GlyphRun run, FontTables tables, float scale)
		{
			// Builds one path for a vertical CFF or CFF2 run. Each glyph's y origin comes from
			// VORG, from vertical metrics added to the glyph's top, or from the ascender.
			int glyphsCount = run.GlyphCount;
			PathBuilder path = new PathBuilder(glyphsCount * 2, false);

			CffTable cffTable = tables.CompactFontData;
			CffFont cff2Font = tables.CompactFont2Data;
			VerticalOriginTable vertOrigins = tables.VerticalOrigins;
			VerticalMetricsTable verticalMetrics = tables.VerticalMetrics;
			// Loading order: CFF2 with VORG and vmtx when the font has CFF2. Otherwise CFF with
			// both when CFF is missing. Otherwise VORG and vmtx one by one, gated by HasTable22
			// and HasVheaTable respectively.
			if (cff2Font == null && tables.Font.HasCFF2)
			{
				tables.LoadTables(TableTag.CFF2, TableTag.VORG, TableTag.vmtx);
				cff2Font = tables.CompactFont2Data;
				vertOrigins = tables.VerticalOrigins;
				verticalMetrics = tables.VerticalMetrics;
			}
			else if (cffTable == null)
			{
				tables.LoadTables(TableTag.CFF, TableTag.VORG, TableTag.vmtx);
				cffTable = tables.CompactFontData;
				vertOrigins = tables.VerticalOrigins;
				verticalMetrics = tables.VerticalMetrics;
			}
			else
			{
				if (vertOrigins == null && tables.Font.HasTable22)
				{
					tables.LoadTables(TableTag.VORG);
					vertOrigins = tables.VerticalOrigins;
				}
				if (verticalMetrics == null && tables.Font.HasVheaTable)
				{
					tables.LoadTables(TableTag.vmtx);
					verticalMetrics = tables.VerticalMetrics;
				}
			}

			var g = run.FirstGlyph;
			int or = 0;
			float currentPosition = 0f;
			for (int i = 0; i < glyphsCount; i++)
			{

				if ((g.Flags & GlyphFlags.EmulatedUpright) != 0)
				{
					or = -g.HorizontalAdvance / 2;
				}
				else
				{
					or = 0;
				}

				var index = g.GlyphIndex;
				CharStringCommand[] outlines = null;
				// vertOrigin1 starts at 0, so a CFF2 glyph with no char string gets 0 before the
				// adjustment below.
				float vertOrigin1 = 0;
				if (cff2Font != null)
				{
					var charString = cff2Font.CharStrings[index];
					if (charString != null)
					{
						outlines = charString.GetOutlines(cff2Font);
						// The glyph's top, MaxY for CFF2 or YMax for CFF, is read from the char
						// string after its outlines are produced.
						vertOrigin1 = charString.MaxY;
					}
				}
				else
				{
					var bold = cffTable.CharStrings[index];
					var commands = bold.ParseSafe(cffTable);
					outlines = commands;
					vertOrigin1 = bold.YMax;
				}

				// The VORG origin replaces the top; vertical metrics add to it; with neither, the
				// font's HorizontalAscender is used.
				if (vertOrigins != null)
					vertOrigin1 = vertOrigins.GetVertOriginY(index);
				else if (verticalMetrics != null)
					vertOrigin1 += verticalMetrics.d(index);
				else
					vertOrigin1 = tables.Font.HorizontalAscender;

				if (outlines != null)
				{
					// Example: VORG value 880, scale 0.01, YPlacement 0 and pen 20 give a y origin
					// of 8.8 + 20 = 28.8, and a point at y 880 lands at 20.
					AppendCharStringPath(outlines, path, scale, (g.XPlacement + or) * scale, (g.YPlacement + vertOrigin1) * scale + currentPosition);
				}

				// Advances are added for every glyph, so the pen moves down even when no outlines
				// were found.
				currentPosition += scale * g.GlyphAdvance;
				g = g.NextGlyph;
			}
			return path;
		}

		// Returns strike out path.
		private static PathBuilder GetTrueTypeStrikeThroughPath(GlyphRun run, FontTables tables, float scale, float offset)
		{
			// Builds one horizontal segment per vertical TrueType glyph. The segment spans the
			// glyph's HorizontalAdvance, is centered on XPlacement, and sits at the glyph's y
			// origin minus offset. Example: advance 1000, scale 0.01 and XPlacement 0 give a
			// segment from -5 to 5.
			int glyphsCount = run.GlyphCount;
			PathBuilder path = new PathBuilder(glyphsCount * 2, false);

			GlyfTable glyfTable = tables.GlyfDrawData;
			VerticalMetricsTable verticalMetrics = tables.VerticalMetrics;
			if (glyfTable == null)
			{
				tables.LoadTables(TableTag.GlyfDraw, TableTag.vmtx);
				glyfTable = tables.GlyfDrawData;
				verticalMetrics = tables.VerticalMetrics;
			}
			else if (verticalMetrics == null && tables.Font.HasVheaTable)
			{
				tables.LoadTables(TableTag.vmtx);
				verticalMetrics = tables.VerticalMetrics;
			}

			var g = run.FirstGlyph;
			int vertOrigin1 = tables.Font.HorizontalAscender;
			float currentPosition = 0f;
			for (int i = 0; i < glyphsCount; i++)
			{
				int aw = g.HorizontalAdvance;
				// Every glyph is centered here, whether or not it is EmulatedUpright.
				int halfWidth = -aw / 2;
				var glyphIndex = g.GlyphIndex;
				var glyph = glyfTable.GpGlyphEntries[glyphIndex];
				// Glyphs without a glyf entry get no segment but still advance the pen.
				if (glyph != null)
				{
					if (verticalMetrics != null)
						vertOrigin1 = verticalMetrics.d(glyphIndex) + glyph.MaxY;
					float p = (g.XPlacement + halfWidth) * scale;
					// Subtracting offset moves the segment up in y-down space relative to the
					// glyph's vertical origin.
					float r = (g.YPlacement + vertOrigin1) * scale + currentPosition - offset;
					path.BeginFigure(p, r);
					path.AddLine(aw * scale + p, r);
					// false leaves each segment open, so it stays a single line rather than a
					// closed shape.
					path.EndFigure(false);
				}
				currentPosition += scale * g.GlyphAdvance;
				g = g.NextGlyph;
			}
			return path;
		}

		// Returns strike out path.
		private static PathBuilder GetCffStrikeThroughPath(GlyphRun run, FontTables tables, float scale, float offset)
		{
			// CFF counterpart of GetTrueTypeStrikeThroughPath; unlike it, every glyph gets a
			// segment, including ones whose char string is missing.
			int glyphCount = run.GlyphCount;
			PathBuilder path = new PathBuilder(glyphCount * 2, false);

			CffTable cffTable = tables.CompactFontData;
			CffFont cff2Font = tables.CompactFont2Data;
			VerticalOriginTable vertOrigins = tables.VerticalOrigins;
			VerticalMetricsTable verticalMetrics = tables.VerticalMetrics;
			if (cff2Font == null && tables.Font.HasCFF2)
			{
				tables.LoadTables(TableTag.CFF2, TableTag.VORG, TableTag.vmtx);
				cff2Font = tables.CompactFont2Data;
				vertOrigins = tables.VerticalOrigins;
				verticalMetrics = tables.VerticalMetrics;
			}
			else if (cffTable == null)
			{
				tables.LoadTables(TableTag.CFF, TableTag.VORG, TableTag.vmtx);
				cffTable = tables.CompactFontData;
				vertOrigins = tables.VerticalOrigins;
				verticalMetrics = tables.VerticalMetrics;
			}
			else
			{
				if (vertOrigins == null && tables.Font.HasTable22)
				{
					tables.LoadTables(TableTag.VORG);
					vertOrigins = tables.VerticalOrigins;
				}
				if (verticalMetrics == null && tables.Font.HasVheaTable)
				{
					tables.LoadTables(TableTag.vmtx);
					verticalMetrics = tables.VerticalMetrics;
				}
			}

			var g = run.FirstGlyph;
			float currentPosition = 0f;
			for (int i = 0; i < glyphCount; i++)
			{
				int aw = g.HorizontalAdvance;
				int halfWidth = -aw / 2;
				ushort index = g.GlyphIndex;
				float vertOrigin1 = 0;

				// The outlines are not used; only MaxY or YMax is read after the GetOutlines or
				// ParseSafe call, in the same order as GetCffVerticalRunPath.
				if (cff2Font != null)
				{
					var charString = cff2Font.CharStrings[index];
					if (charString != null)
					{
						charString.GetOutlines(cff2Font);
						vertOrigin1 = charString.MaxY;
					}
				}
				else
				{
					var bold = cffTable.CharStrings[index];
					bold.ParseSafe(cffTable);
					vertOrigin1 = bold.YMax;
				}

				if (vertOrigins != null)
					vertOrigin1 = vertOrigins.GetVertOriginY(index);
				else if (verticalMetrics != null)
					vertOrigin1 += verticalMetrics.d(index);
				else
					vertOrigin1 = tables.Font.HorizontalAscender;

				// The y origin matches GetCffVerticalRunPath, so the segment lines up with the
				// outline drawn there.
				float p = (g.XPlacement + halfWidth) * scale;
				float r = (g.YPlacement + vertOrigin1) * scale + currentPosition - offset;
				path.BeginFigure(p, r);
				path.AddLine(aw * scale + p, r);
				path.EndFigure(false);
				currentPosition += scale * g.GlyphAdvance;
				g = g.NextGlyph;
			}
			return path;
		}

		/// <summary>
		/// Appends CFF char-string commands as x = EndX * scale + x and y = y - EndY * scale,
		/// flipping font y-up to output y-down. Curves become cubic Beziers, lines become lines,
		/// and each move starts a new figure. Commands of other types add nothing.
		/// </summary>
		internal static void AppendCharStringPath(CharStringCommand[] commands, PathBuilder builder, float scale, float x, float y)
		{
			for (int i = 0; i < commands.Length; i++)
			{
				var command = commands[i];
				if (command is CubicCurveCommand curve)
				{
					builder.AddCubicBezier(new PointF(curve.Control1X * scale + x, y - curve.Control1Y * scale), new PointF(curve.Control2X * scale + x, y - curve.Control2Y * scale),
						new PointF(curve.EndX * scale + x, y - curve.EndY * scale));
				}
				else if (command is LineCommand)
				{
					builder.AddLine(command.EndX * scale + x, y - command.EndY * scale);
				}
				else if (command is MoveCommand)
				{
					// Before a new figure begins, an open one is closed if it has segments, or
					// canceled if it holds only its start point, so stray moves leave no empty
					// figures.
					if (builder.FigureStarted)
					{
						if (builder.FigureHasSegments)
							builder.EndFigure(true);
						else
							builder.CancelFigure();
					}
					builder.BeginFigure(command.EndX * scale + x, y - command.EndY * scale);
				}

			}
			// The last open figure is closed or canceled the same way, leaving no figure in
			// progress for the next glyph.
			if (builder.FigureStarted)
			{
				if (builder.FigureHasSegments)
					builder.EndFigure(true);
				else
					builder.CancelFigure();
			}
		}

		/// <summary>
		/// Horizontal CFF counterpart of FillColorLayerRun: positions and COLR layer rules are the
		/// same, but each glyph or layer is resolved by index through FillCffGlyph.
		/// </summary>
		private void FillCffColorLayerRun(GlyphRun run, FontTables tables, float scale, uint foreColor, CpalPalette palette, Matrix3x2 transform, Pen pen)
		{
			PathBuilder glyphPath = new PathBuilder(16, false);
			ColrTable colrTable = tables.ColorTable;
			if (colrTable == null)
			{
				// CFF, CFF2 and COLR are requested together when COLR is missing.
				tables.LoadTables(TableTag.CFF, TableTag.CFF2, TableTag.COLR);
				colrTable = tables.ColorTable;
			}
			var layers = colrTable.LayerRecords;
			uint[] colors = palette.Colors;
			int palLen = colors.Length;
			var g2 = run.FirstGlyph;
			float currentPosition = 0f;
			var glyphCount = run.GlyphCount;
			bool rtl = run.RightToLeft;
			for (int i = 0; i < glyphCount; i++)
			{
				float p = currentPosition;
				float or = scale * g2.XPlacement;
				if (!rtl)
					currentPosition += scale * g2.GlyphAdvance;
				else
				{
					currentPosition -= scale * g2.GlyphAdvance;
					p -= scale * g2.XAdvance;
					or = -or;
				}
				p += or;
				float ox = -scale * g2.YPlacement;

				var baseIndex = colrTable.FindBaseGlyph(g2.GlyphIndex);
				if (baseIndex < 0)
				{
					// simple glyph; not v2.
					FillCffGlyph(tables, g2.GlyphIndex, glyphPath, scale, p, ox, foreColor, transform, pen);
				}
				else
				{
					var baseGlyph = colrTable.BaseGlyphs[baseIndex];
					var lim = baseGlyph.FirstLayer;
					for (int j = lim + baseGlyph.LayerCount, layerIndex = lim; layerIndex < j; layerIndex++)
					{
						var layer = layers[layerIndex];
						uint rgb;
						int paletteIndex = layer.PaletteIndex;
						// 0xffff means foreColor; an index at or above palLen throws.
						if (paletteIndex == 0xffff)
						{
							rgb = foreColor; // foreground color index.
						}
						else if (paletteIndex < palLen)
						{
							rgb = colors[paletteIndex];
						}
						else
							throw new Exception(string.Format(Strings.PaletteIndexOutOfRange, paletteIndex, palLen));
						// Layers are filled in record order at the base glyph's origin, always
						// without the pen.
						FillCffGlyph(tables, layer.GlyphIndex, glyphPath, scale, p, ox, rgb, transform, null);
					}
				}
				g2 = g2.NextGlyph;
			}
		}

		/// <summary>
		/// Vertical CFF counterpart of FillCffColorLayerRun. The y origin is computed as in
		/// GetCffVerticalRunPath for every glyph, drawn or not.
		/// </summary>
		private void FillCffColorLayerVerticalRun(GlyphRun run, FontTables tables, float scale, uint foreColor, CpalPalette palette, Matrix3x2 transform, Pen pen)
		{
			PathBuilder glyphPath = new PathBuilder(0xC, false);
			CffTable cffTable = tables.CompactFontData;
			CffFont cff2Font = tables.CompactFont2Data;
			VerticalOriginTable vertOrigins = tables.VerticalOrigins;
			VerticalMetricsTable verticalMetrics = tables.VerticalMetrics;
			ColrTable colrTable = tables.ColorTable;
			if (colrTable == null)
			{
				// When COLR is missing, all five tables are requested in one call. Otherwise VORG
				// and vmtx are filled in only if absent and the font reports them.
				tables.LoadTables(TableTag.CFF, TableTag.CFF2, TableTag.VORG, TableTag.vmtx, TableTag.COLR);
				cffTable = tables.CompactFontData;
				cff2Font = tables.CompactFont2Data;
				vertOrigins = tables.VerticalOrigins;
				verticalMetrics = tables.VerticalMetrics;
				colrTable = tables.ColorTable;
			}
			else
			{
				if (vertOrigins == null && tables.Font.HasTable22)
				{
					tables.LoadTables(TableTag.VORG);
					vertOrigins = tables.VerticalOrigins;
				}
				if (verticalMetrics == null && tables.Font.HasVheaTable)
				{
					tables.LoadTables(TableTag.vmtx);
					verticalMetrics = tables.VerticalMetrics;
				}
			}

			var layers = colrTable.LayerRecords;
			uint[] colors = palette.Colors;
			int palLen = colors.Length;
			var g2 = run.FirstGlyph;
			int vertOrigin2 = 0;
			float currentPosition = 0f;
			for (int i = 0, glyphsCount = run.GlyphCount; i < glyphsCount; i++)
			{
				if ((g2.Flags & GlyphFlags.EmulatedUpright) != 0)
				{
					vertOrigin2 = -g2.HorizontalAdvance / 2;
				}
				else
				{
					vertOrigin2 = 0;
				}

				var index = g2.GlyphIndex;
				float vertOrigin3 = 0;
				// The char string is processed here only to read its top; FillCffGlyph produces
				// the outlines again when drawing.
				if (cff2Font != null)
				{
					var charString = cff2Font.CharStrings[index];
					if (charString != null)
					{
						charString.GetOutlines(cff2Font);
						vertOrigin3 = charString.MaxY;
					}
				}
				else
				{
					var bold = cffTable.CharStrings[index];
					bold.ParseSafe(cffTable);
					vertOrigin3 = bold.YMax;
				}

				if (vertOrigins != null)
					vertOrigin3 = vertOrigins.GetVertOriginY(index);
				else if (verticalMetrics != null)
					vertOrigin3 += verticalMetrics.d(index);
				else
					vertOrigin3 = tables.Font.HorizontalAscender;

				// Each layer uses the base glyph's origin, derived from the base glyph's top
				// rather than the layer glyph's.
				float p = (g2.XPlacement + vertOrigin2) * scale;
				float ox = (g2.YPlacement + vertOrigin3) * scale + currentPosition;
				var baseIndex = colrTable.FindBaseGlyph(g2.GlyphIndex);
				if (baseIndex < 0)
				{
					// simple glyph; not v2.
					FillCffGlyph(tables, g2.GlyphIndex, glyphPath, scale, p, ox, foreColor, transform, pen);
				}
				else
				{
					var baseGlyph = colrTable.BaseGlyphs[baseIndex];
					var lim = baseGlyph.FirstLayer;
					for (int j = lim + baseGlyph.LayerCount, layerIndex = lim; layerIndex < j; layerIndex++)
					{
						var layer = layers[layerIndex];
						uint rgb;
						int paletteIndex = layer.PaletteIndex;
						if (paletteIndex == 0xffff)
						{
							rgb = foreColor; // foreground color index.
						}
						else if (paletteIndex < palLen)
						{
							rgb = colors[paletteIndex];
						}
						else
							throw new Exception(string.Format(Strings.PaletteIndexOutOfRange, paletteIndex, palLen));
						FillCffGlyph(tables, layer.GlyphIndex, glyphPath, scale, p, ox, rgb, transform, null);
					}
				}
				currentPosition += scale * g2.GlyphAdvance;
				g2 = g2.NextGlyph;
			}
		}
		/// <summary>
		/// Fills one CFF or CFF2 glyph by index after applying transform. CFF2 is used whenever
		/// CompactFont2Data is loaded, CFF otherwise. A glyph with no outlines fills nothing. The
		/// pen handling matches FillGlyph: no pen fills the interior, while a pen unions the
		/// widened outline with the interior.
		/// </summary>
		private void FillCffGlyph(FontTables tables, int glyphIndex, PathBuilder builder, float scale, float x, float y, uint color, Matrix3x2 transform, Pen pen)
		{
			// Clearing comes first because the builder is shared across the run's glyphs and
			// layers.
			builder.Clear();
			CharStringCommand[] outlines = null;
			CffFont cff2Font = tables.CompactFont2Data;
			if (cff2Font != null)
			{
				var charString = cff2Font.CharStrings[glyphIndex];
				if (charString != null)
				{
					outlines = charString.GetOutlines(cff2Font);
				}
			}
			else
			{
				var cffCharString = tables.CompactFontData.CharStrings[glyphIndex];
				var commands = cffCharString.ParseSafe(tables.CompactFontData);
				outlines = commands;
			}

			if (outlines != null)
			{
				AppendCharStringPath(outlines, builder, scale, x, y);
				var path = builder.ToPath(FillMode.Winding, transform);
				if (pen == null)
				{
					FillPath(path, color);
				}
				else
				{
					var rg = new Region(path.Widen(pen), false);
					rg.CombineWithPath(path, RegionCombineMode.Union, false);
					FillRegion(rg, color);
				}
			}

		}
		#endregion
	}
}
