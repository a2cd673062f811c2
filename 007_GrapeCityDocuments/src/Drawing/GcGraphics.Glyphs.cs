using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Caches the outline path of each glyph, by font and glyph index, for a graphics surface.
    /// </summary>
    public interface IGlyphPathCache
    {
        IPath GetGlyphPath(GcGraphics graphics, Font font, ushort glyphIndex);

        IPath GetGlyphPath(GcGraphics graphics, CffTable font, ushort glyphIndex);

        IPath GetGlyphPath(GcGraphics graphics, Type1Font font, ushort glyphIndex);
    }

    public abstract partial class GcGraphics
    {
        /// <summary>
        /// The glyph path cache of the surface, or null when the surface keeps none (glyph runs
        /// are then built as one path each time they are drawn).
        /// </summary>
        public virtual IGlyphPathCache GetGlyphPathCache() => null;

        #region glyph paths
        public IPath CreateGlyphsPath(Font font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            var path = CreatePath();
            GlyphsRenderer.BuildGlyphsPath(path, font, glyphs, glyphAdvances, length);
            return path;
        }

        public IPath CreateGlyphsPath(CffTable font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            var path = CreatePath();
            GlyphsRenderer.BuildGlyphsPath(path, font, glyphs, glyphAdvances, length);
            return path;
        }

        public IPath CreateGlyphsPath(Type1Font font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            var path = CreatePath();
            GlyphsRenderer.BuildGlyphsPath(path, font, glyphs, glyphAdvances, length);
            return path;
        }

        public IPath CreateVertGlyphsPath(Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy, int length)
        {
            var path = CreatePath();
            GlyphsRenderer.BuildVertGlyphsPath(path, font, glyphs, glyphAdvances, glyphVx, glyphVy, length);
            return path;
        }

        public IPath CreateVertGlyphsPath(CffTable font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy, int length)
        {
            var path = CreatePath();
            GlyphsRenderer.BuildVertGlyphsPath(path, font, glyphs, glyphAdvances, glyphVx, glyphVy, length);
            return path;
        }

        public IPath CreateVertGlyphsPath(Type1Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy, int length)
        {
            var path = CreatePath();
            GlyphsRenderer.BuildVertGlyphsPath(path, font, glyphs, glyphAdvances, glyphVx, glyphVy, length);
            return path;
        }
        #endregion

        #region drawing glyphs
        /// <summary>
        /// Fills the glyphs' outlines: glyph units are ems, placed along the baseline by their
        /// advances, under <paramref name="matrix"/> (which maps ems to the page).
        /// </summary>
        public virtual void DrawGlyphs(Font font, ushort[] glyphs, float[] glyphAdvances, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            GlyphsRenderer.DrawGlyphs(this, font, glyphs, glyphAdvances, glyphUtf16, length, color, matrix);
        }

        public virtual void DrawGlyphs(CffTable font, ushort[] glyphs, float[] glyphAdvances, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            GlyphsRenderer.DrawGlyphs(this, font, glyphs, glyphAdvances, glyphUtf16, length, color, matrix);
        }

        public virtual void DrawGlyphs(Type1Font font, ushort[] glyphs, float[] glyphAdvances, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            GlyphsRenderer.DrawGlyphs(this, font, glyphs, glyphAdvances, glyphUtf16, length, color, matrix);
        }

        public virtual void DrawVertGlyphs(Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            GlyphsRenderer.DrawVertGlyphs(this, font, glyphs, glyphAdvances, glyphVx, glyphVy, glyphUtf16, length, color, matrix);
        }

        public virtual void DrawVertGlyphs(CffTable font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            GlyphsRenderer.DrawVertGlyphs(this, font, glyphs, glyphAdvances, glyphVx, glyphVy, glyphUtf16, length, color, matrix);
        }

        public virtual void DrawVertGlyphs(Type1Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            GlyphsRenderer.DrawVertGlyphs(this, font, glyphs, glyphAdvances, glyphVx, glyphVy, glyphUtf16, length, color, matrix);
        }
        #endregion

        #region glyph helpers
        /// <summary>Replaces the glyph indices the font does not have by 0 (.notdef).</summary>
        internal static void SanitizeGlyphs(Font font, ushort[] glyphs, int length) => Sanitize(glyphs, length, font.NumGlyphs);

        internal static void SanitizeGlyphs(CffTable font, ushort[] glyphs, int length) => Sanitize(glyphs, length, font.CharStrings.Length);

        internal static void SanitizeGlyphs(Type1Font font, ushort[] glyphs, int length) => Sanitize(glyphs, length, font.Glyphs.Length);

        static void Sanitize(ushort[] glyphs, int length, int count)
        {
            for (int i = 0; i < length; i++)
                if (glyphs[i] >= count)
                    glyphs[i] = 0;
        }

        /// <summary>Loads the tables that scaled glyph outlines are read from.</summary>
        internal static void LoadRequiredTables(FontTables tables)
        {
            tables.LoadTables(TableTag.GlyfDraw, TableTag.hmtx);
        }

        /// <summary>
        /// Loads the glyph's points into the cache, scaled to its size, and returns the glyph's
        /// contours (null for a glyph without outline).
        /// </summary>
        internal static GlyfTable.ContourRange[] BuildGlyphContours(FontTables tables, ushort glyphIndex, GlyphOutlineCache cache)
        {
            return cache.LoadGlyph(tables.GlyfDrawData, glyphIndex);
        }
        #endregion
    }
}
