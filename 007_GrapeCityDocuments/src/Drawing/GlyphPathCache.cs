/*
 * Caches one outline path per font object and glyph index, so repeated drawing reuses paths
 * instead of rebuilding them. Three GetGlyphPath overloads, for Font, CffTable and Type1Font,
 * share one dictionary keyed by the font object, and each entry maps glyph indexes to paths. A
 * miss builds a one-glyph path through GcGraphics.CreateGlyphsPath and stores it. Stored paths are
 * disposed by Dispose, which then sets the dictionary to null, so GetGlyphPath cannot be called
 * afterwards.
 */
using GrapeCity.Documents.Text;
using System;
using System.Collections.Generic;
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace GrapeCity.Documents.Drawing
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GlyphPathCache : IGlyphPathCache, IDisposable
    {
        /// <summary>
        /// One-element buffers reused on every miss: each call overwrites _glyphBuffer[0], while
        /// _advanceBuffer is never written and keeps its default 0.
        /// </summary>
        private ushort[] _glyphBuffer = new ushort[1];
        private float[] _advanceBuffer = new float[1];
        /// <summary>
        /// Keys are typed object so all three font kinds share one map; lookups use each key's own
        /// Equals and GetHashCode.
        /// </summary>
        private Dictionary<object, Dictionary<ushort, IPath>> _pathsByFont =
            new Dictionary<object, Dictionary<ushort, IPath>>();

        /// <summary />
        public void Dispose()
        {
            foreach (var dictionary in _pathsByFont.Values)
            {
                foreach (var path in dictionary.Values)
                {
                    path.Dispose();
                }
            }

            _pathsByFont = null;
        }

        public IPath GetGlyphPath(GcGraphics graphics, Font font, ushort glyphIndex)
        {
            if (!_pathsByFont.TryGetValue(font, out var paths))
            {
                paths = new Dictionary<ushort, IPath>();
                _pathsByFont.Add(font, paths);
            }

            if (!paths.TryGetValue(glyphIndex, out var path))
            {
                _glyphBuffer[0] = glyphIndex;
                path = graphics.CreateGlyphsPath(font, _glyphBuffer, _advanceBuffer, 1);
                paths.Add(glyphIndex, path);
            }

            return path;
        }

        public IPath GetGlyphPath(GcGraphics graphics, CffTable font, ushort glyphIndex)
        {
            if (!_pathsByFont.TryGetValue(font, out var paths))
            {
                paths = new Dictionary<ushort, IPath>();
                _pathsByFont.Add(font, paths);
            }

            if (!paths.TryGetValue(glyphIndex, out var path))
            {
                _glyphBuffer[0] = glyphIndex;
                path = graphics.CreateGlyphsPath(font, _glyphBuffer, _advanceBuffer, 1);
                paths.Add(glyphIndex, path);
            }

            return path;
        }

        public IPath GetGlyphPath(GcGraphics graphics, Type1Font font, ushort glyphIndex)
        {
            if (!_pathsByFont.TryGetValue(font, out var paths))
            {
                paths = new Dictionary<ushort, IPath>();
                _pathsByFont.Add(font, paths);
            }

            if (!paths.TryGetValue(glyphIndex, out var path))
            {
                _glyphBuffer[0] = glyphIndex;
                path = graphics.CreateGlyphsPath(font, _glyphBuffer, _advanceBuffer, 1);
                paths.Add(glyphIndex, path);
            }

            return path;
        }
    }
}
