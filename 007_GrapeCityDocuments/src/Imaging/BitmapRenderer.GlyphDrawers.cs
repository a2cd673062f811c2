/*
 * Declares private delegate signatures in BitmapRenderer for glyph drawing: two draw GlyphBitmap
 * arrays in a uint color, and two build a PathBuilder from glyph outlines.
 */
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Imaging
{
	public partial class BitmapRenderer
	{
		private delegate void GlyphBitmapDrawer(GlyphBitmap[] glyphs, GlyphRun glyphRun, uint color, float x, float y, float scale);

		/// <summary>
		/// The vertical variants also take FontTables.
		/// </summary>
		private delegate void VerticalBitmapDrawer(GlyphBitmap[] glyphs, GlyphRun glyphRun, FontTables fontTables, uint color, float x, float y, float scale);

		private delegate PathBuilder GlyphMaskRasterizer(GlyphRun glyphRun, GlyphOutlineCache outlineCache, FontTables fontTables, float x, float y, float scale, int mode);

		private delegate PathBuilder VerticalOutlineBuilder(GlyphRun glyphRun, GlyphOutlineCache outlineCache, FontTables fontTables, float x, float y, float scale, int mode);
	}
}
