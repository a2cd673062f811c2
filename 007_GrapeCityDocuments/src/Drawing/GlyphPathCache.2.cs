/*
 * Keeps one outline path per font object and glyph index, so a glyph is built once and then
 * reused. Each GetGlyphPath overload looks up, or creates, the inner table for its font key. On a
 * miss it builds the path through graphics.CreateGlyphsPath with a one-glyph buffer and stores it.
 * All three overloads share one outer dictionary, and Dispose disposes every stored path.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Numerics;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Represents a GlyphPath cache.
    /// </summary>
    /// <seealso cref="IGlyphPathCache" />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GlyphPathCache : IGlyphPathCache, IDisposable
    {
        /// <summary>
        /// Reused by every build; only slot 0 is written, right before each CreateGlyphsPath call.
        /// </summary>
        private ushort[] _glyphBuff = new ushort[1 ];
        /// <summary>
        /// Never written, so the single advance passed along stays 0.
        /// </summary>
        private float[] _advancesBuff = new float[1 ];

        /// <summary>
        /// The outer key is the font object itself under the default comparer, and the inner key is
        /// the glyph index.
        /// </summary>
        private Dictionary<Object, Dictionary<ushort, IPath>> _tables = new Dictionary<Object, Dictionary<ushort, IPath>>();

        public void Dispose( )
        {
            foreach ( var d in _tables.Values )
                foreach ( var path in d.Values )
                    path.Dispose( );

            // After this the cache cannot serve lookups, because GetGlyphPath reads _tables
            // without a null check.
            _tables = null;
        }

        public IPath GetGlyphPath( GcGraphics graphics, Font font, ushort glyphIndex )
        {
            if ( !_tables.TryGetValue( font, out Dictionary<ushort, IPath> table ) )
            {
                table = new Dictionary<ushort, IPath>();
                _tables.Add( font, table );
            }

            // Paths stored here stay owned by the cache and are disposed in Dispose, so callers
            // fill them but do not dispose them.
            if ( !table.TryGetValue( glyphIndex, out IPath path ) )
            {
                _glyphBuff[0] = glyphIndex;
                path = graphics.CreateGlyphsPath( font, _glyphBuff, _advancesBuff, 1 );
                table.Add( glyphIndex, path );
            }

            return path;
        }

        public IPath GetGlyphPath( GcGraphics graphics, CffTable font, ushort glyphIndex )
        {
            if ( !_tables.TryGetValue( font, out Dictionary<ushort, IPath> table ) )
            {
                table = new Dictionary<ushort, IPath>();
                _tables.Add( font, table );
            }

            if ( !table.TryGetValue( glyphIndex, out IPath path ) )
            {
                _glyphBuff[ 0 ] = glyphIndex;
                path = graphics.CreateGlyphsPath( font, _glyphBuff, _advancesBuff, 1 );
                table.Add( glyphIndex, path );
            }

            return path;
        }

        public IPath GetGlyphPath( GcGraphics graphics, Type1Font font, ushort glyphIndex )
        {
            if ( !_tables.TryGetValue( font, out Dictionary<ushort, IPath> table ) )
            {
                table = new Dictionary<ushort, IPath>();
                _tables.Add( font, table );
            }

            if ( !table.TryGetValue( glyphIndex, out IPath path ) )
            {
                _glyphBuff[ 0 ] = glyphIndex;
                path = graphics.CreateGlyphsPath( font, _glyphBuff, _advancesBuff, 1 );
                table.Add( glyphIndex, path );
            }

            return path;
        }

    }
}
