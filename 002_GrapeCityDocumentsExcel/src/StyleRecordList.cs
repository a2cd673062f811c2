/*
 * Collects style records into one growing list, where each Add method appends a single FontEntry
 * and returns its position so callers can refer back to it by index. Fonts, fills, number formats
 * and borders with zero or several elements become a StyleDetail with Items, a one-element border
 * or fill list becomes a single Item, and a CellStyle is stored as Style. Null input yields -1 and
 * leaves the list unchanged. GetRecords hands out the same list, so it reflects every later Add.
 */
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    internal class StyleRecordList
    {
        #region Variables
        
        /// <summary>
        /// Shared by every Add method; an entry's position here is the index its Add call returned,
        /// and nothing here removes or reorders entries.
        /// </summary>
        private readonly List<FontEntry> _caches = new List<FontEntry>();
        
        #endregion

        #region Public
        
        /// <summary>
        /// Returns the backing list itself under a read-only interface, not a snapshot.
        /// </summary>
        public IReadOnlyList<FontEntry> GetRecords() => _caches;

        public int AddFormats(IReadOnlyList<IFontStyle> formats)
        {
            if (formats == null)
                return -1;

            // The index is read before the add, so it equals the new entry's position: with two
            // entries stored, this returns 2.
            int index = _caches.Count;
            // Null elements are dropped and each remaining style is copied field by field into a
            // new ButtonCellType2; an empty or all-null list still appends an entry with empty
            // Items and returns its index.
            _caches.Add(
                new FontEntry()
                {
                    Detail = new StyleDetail()
                    {
                        Items =
                            formats
                                .Where(x => x != null)
                                .Select(x => new ButtonCellType2()
                                {
                                    FontName = x.FontName,
                                    FontFamily = x.FontFamily,
                                    FontSize = x.FontSize,
                                    FontColor = x.FontColor,
                                    Bold = x.Bold,
                                    Italic = x.Italic,
                                    VerticalAlign = x.VerticalAlign,
                                    Underline = x.Underline,
                                    Charset = x.Charset,
                                    Scheme = x.Scheme,
                                    Family = x.Family,
                                    Strikethrough = x.Strikethrough,
                                    Indent = x.Indent,
                                    Tint = x.Tint
                                })
                                .ToList()
                    }
                });
            return index;
        }

        public int AddStyle(CellStyle style)
        {
            if (style == null) return -1;

            int index = _caches.Count;
            // The style is stored by reference as the entry's Style, with no Detail.
            _caches.Add(new FontEntry() { Style = style });
            return index;
        }

        public int AddBorders(IReadOnlyList<BorderSource> borders)
        {
            if (borders == null)
                return -1;

            int index = _caches.Count;
            // A lone border is stored directly as Item rather than in Items; if that element is
            // null nothing is appended and -1 is returned, while the multi-element path only skips
            // nulls.
            if (borders.Count == 1)
            {
                if (borders[0] == null) return -1;
                _caches.Add(new FontEntry() { Detail = new StyleDetail() { Item = new BorderItem() { Border = borders[0] } } });
                return index;
            }
            // Zero or several borders: only each non-null border's Borders value is copied.
            _caches.Add(
                new FontEntry()
                {
                    Detail =
                        new StyleDetail()
                        {
                            Items =
                                borders
                                    .Where(x => x != null)
                                    .Select(x => new ButtonCellType2() { Borders = x.Borders })
                                    .ToList()
                        }
                });
            return index;
        }

        public int AddFills(IReadOnlyList<BorderStyleEntry> fills)
        {
            if (fills == null)
                return -1;

            int index = _caches.Count;
            // Same single-versus-list split as AddBorders, but the fill objects themselves are
            // stored rather than copied.
            if (fills.Count == 1)
            {
                if (fills[0] == null) return -1;
                _caches.Add(new FontEntry() { Detail = new StyleDetail() { Item = new BorderItem() { Fill = fills[0] } } });
                return index;
            }
            _caches.Add(
                new FontEntry()
                {
                    Detail =
                        new StyleDetail()
                        {
                            Items =
                                fills
                                    .Where(x => x != null)
                                    .Select(x => new ButtonCellType2() { Fill = x })
                                    .ToList()
                        }
                });
            return index;
        }

        public int AddNumberFormats(IReadOnlyList<IFillStyle> formats)
        {
            if (formats == null)
                return -1;

            int index = _caches.Count;
            // Copies only pattern, background and transparency from each non-null entry.
            _caches.Add(
                new FontEntry()
                {
                    Detail =
                        new StyleDetail()
                        {
                            Items =
                                formats
                                    .Where(x => x != null)
                                    .Select(x => new ButtonCellType2()
                                    {
                                        Pattern = x.Pattern,
                                        Background = x.Background,
                                        Transparency = x.Transparency
                                    })
                                    .ToList()
                        }
                });
            return index;
        }
         #endregion
    }
}
