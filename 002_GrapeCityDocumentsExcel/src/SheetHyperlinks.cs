/*
 * Keeps a worksheet's hyperlinks in a HyperlinkCollection that is created on first use. Cell
 * hyperlinks carry a Range and have IsExternal false. Shape hyperlinks carry a Shape and have
 * IsExternal true, and most range operations skip them. The Add overloads derive display text,
 * normalise the address and either update an existing entry or append a new one. Insert and delete
 * helpers rewrite each Range as a single cell. CopyTo and MoveTo work on clones, offset them and
 * append them to the target sheet's collection after clearing the destination there.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GrapeCity.Documents.Drawing;
namespace GrapeCity.Documents.Excel
{
    internal class SheetHyperlinks : IHyperlinks2, IFilterSheet
    {
        public SheetHyperlinks(Worksheet3 worksheet)
        {
            this.worksheet = worksheet;
        }

        private readonly Worksheet3 worksheet;

        private HyperlinkCollection hyperlinksCollection;

        /// <summary>
        /// Items and Links create and return the same collection. GetHyperlinks, Clear and CloneFor
        /// read the field directly, so they never create it.
        /// </summary>
        public IList<Hyperlink2> Items
        {
            get
            {
                if (hyperlinksCollection == null)
                    hyperlinksCollection = new HyperlinkCollection();
                return hyperlinksCollection;
            }
        }

        public HyperlinkCollection Links
        {
            get
            {
                if (hyperlinksCollection == null)
                    hyperlinksCollection = new HyperlinkCollection();
                return hyperlinksCollection;
            }
        }

        public Worksheet3 Owner
        {
            get
            {
                return worksheet;
            }
        }
        #region IEnumerable Members

        /// <summary>
        /// Lazily yields each hyperlink whose Range lies wholly inside range. Because it enumerates
        /// the live list, adding or removing items while iterating the result throws.
        /// </summary>
        public IEnumerable<Hyperlink2> GetHyperlinks(CellRange5 range)
        {
            if (hyperlinksCollection == null)
            {
                yield break;
            }
            foreach (Hyperlink2 hyperlink in hyperlinksCollection)
            {
                if (range.ContainsRange(hyperlink.Range))
                {
                    yield return hyperlink;
                }
            }
        }
        #endregion
        public CellRange5 UsedRange
        {
            get
            {
                // Bounds the search to the full sheet size of 1,048,576 rows by 16,384 columns.
                return GetUsedRange(new CellRange5(0, 0, 1048576, 16384));
            }
        }

        /// <summary>
        /// The Range of each non-external hyperlink is passed to the operand's o, then boundRange
        /// to q. When j is false, k supplies the result as Row=StartRow and
        /// RowCount=EndRow-StartRow (StartRow 2, EndRow 5 gives Row 2, RowCount 3), and likewise
        /// for columns. Otherwise CellRange5.Empty is returned.
        /// </summary>
        public CellRange5 GetUsedRange(CellRange5 boundRange)
        {
            CellRange5 XLUsedRange = CellRange5.Empty;
            int num = int.MaxValue;
            int num2 = int.MinValue;
            int num3 = int.MaxValue;
            int num4 = int.MinValue;
            CalcOperand cSSAreaCollection = new CalcOperand();
            foreach (Hyperlink2 hyperLink in Items)
            {
                if (!hyperLink.IsExternal)
                {
                    cSSAreaCollection.o(hyperLink.Range);
                }
            }
            cSSAreaCollection.q(boundRange);
            if (!cSSAreaCollection.j)
            {
                CellRange5 smallIntegerRect = cSSAreaCollection.k;
                num = Math.Min(num, smallIntegerRect.StartRow);
                num2 = Math.Max(num2, smallIntegerRect.EndRow);
                num3 = Math.Min(num3, smallIntegerRect.StartColumn);
                num4 = Math.Max(num4, smallIntegerRect.EndColumn);
            }
            if (num != int.MaxValue && num2 != int.MinValue)
            {
                XLUsedRange.Row = num;
                XLUsedRange.RowCount = num2 - num;
            }
            if (num3 != int.MaxValue && num4 != int.MinValue)
            {
                XLUsedRange.Column = num3;
                XLUsedRange.ColumnCount = num4 - num3;
            }
            return XLUsedRange;
        }

        /// <summary>
        /// An empty textToDisplay is derived: address alone gives address, subAddress alone gives
        /// subAddress, and both give "address - subAddress". With neither, it throws before any
        /// cell is touched. Returns the hyperlink for the first rect, or null when rects is empty.
        /// </summary>
        public IHyperlinkInfo Add(IList<CellRange5> rects, string address, string subAddress, string screenTip, string textToDisplay)
        {
            IHyperlinkInfo first;
            if (string.IsNullOrEmpty(textToDisplay))
            {
                bool noAddress = string.IsNullOrEmpty(address);
                bool noSubAddress = string.IsNullOrEmpty(subAddress);
                if (!noAddress && noSubAddress)
                {
                    textToDisplay = address;
                }
                else if (noAddress && !noSubAddress)
                {
                    textToDisplay = subAddress;
                }
                else if (!noAddress)
                {
                    textToDisplay = string.Concat(address, " - ", subAddress);
                }
                else
                {
                    throw new ArgumentException("At least one of 'address' or 'subAddress' must be provided when 'textToDisplay' is empty.");
                }
            }
            first = null;
            foreach (CellRange5 rect in rects)
            {
                // Passes the display text with the top-left row and column of each rect to the
                // worksheet before the hyperlink itself is stored.
                worksheet.th(rect.Row, rect.Column, textToDisplay, true, false);
                IHyperlinkInfo added = Add(rect, address, subAddress, screenTip, textToDisplay);
                if (first == null)
                {
                    first = added;
                }
            }
            return first;
        }

        /// <summary>
        /// The parameters land in differently named properties: Address goes to SubAddress,
        /// SubAddress to Target, ScreenTip to TextToDisplay, and TextToDisplay to Description.
        /// Validate relies on this mapping to re-add a hyperlink from its own properties.
        /// </summary>
        public IHyperlinkInfo Add(CellRange5 rect, string Address, string SubAddress, string ScreenTip, string TextToDisplay)
        {
            // This call assigns text to the range but does not take entries out of Items. An
            // existing hyperlink on exactly this range is then found by TryGetByKey and updated in
            // place.
            RemoveAt(rect);
            if (Address != null && Address.IndexOf("www.", StringComparison.Ordinal) >= 0 && Address.IndexOf("http", StringComparison.Ordinal) < 0)
            {
                Address = "http://" + Address;
            }
            else if (Address != null && System.IO.Path.IsPathRooted(Address))
            {
                string node = "file:///";
                if (Address.Contains("/"))
                {
                    node = "file://";

                }
                Address = node + Address.Replace('\\', System.IO.Path.DirectorySeparatorChar).Replace('/', System.IO.Path.DirectorySeparatorChar);
            }
            
            // The lookup is keyed by the exact range, so an overlapping but different range
            // creates a new entry. An update writes SubAddress into both Target and ScreenTip, or
            // empties both when it is null or empty. A new entry keeps the empty ScreenTip from
            // the constructor.
            if (this.Links.TryGetByKey(rect, out Hyperlink2 re))
            {
                re.SubAddress = Address;
                re.TextToDisplay = ScreenTip;
                re.Description = TextToDisplay;
                if (SubAddress == "" || SubAddress == null)
                {
                    re.Target = "";
                    re.ScreenTip = "";
                }
                else
                {
                    re.Target = SubAddress;
                    re.ScreenTip = SubAddress;
                }
                return re;
            }
            else
            {
                Hyperlink2 item = new Hyperlink2
                {
                    Range = rect,
                    SubAddress = Address,
                    Target = SubAddress,
                    TextToDisplay = ScreenTip,
                    Description = TextToDisplay
                };
                Items.Add(item);
                return item;
            }
        }

        /// <summary>
        /// Only an empty string triggers derived text; a null textToDisplay is stored as null.
        /// Unlike the cell overload, file paths are not converted. shape must not be null.
        /// </summary>
        public IHyperlinkInfo Add(GrapeCity.Documents.Excel.Drawing.Shape2 shape, string address, string subAddress, string screenTip, string textToDisplay)
        {
            if (textToDisplay == "")
            {
                if (!string.IsNullOrEmpty(address) && string.IsNullOrEmpty(subAddress))
                {
                    textToDisplay = address;
                }
                else if (string.IsNullOrEmpty(address) && !string.IsNullOrEmpty(subAddress))
                {
                    textToDisplay = subAddress;
                }
                else
                {
                    if (string.IsNullOrEmpty(address) && string.IsNullOrEmpty(subAddress))
                    {
                        throw new ArgumentException("At least one of 'address' or 'subAddress' must be provided when 'textToDisplay' is empty.");
                    }
                    textToDisplay= address + " - " + subAddress;
                }
            }
            if (address != null && address.IndexOf("www.", StringComparison.Ordinal) >= 0 && address.IndexOf("http", StringComparison.Ordinal) < 0)
            {
                address = string.Concat("http://", address);
            }

            // Reuses the external entry whose Shape equals this shape, updating its fields the
            // same way as the cell overload. Otherwise a new entry is appended and linked back
            // through shape.HyperlinkRecord.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].IsExternal && shape.Equals(Items[i].Shape))
                {
                    Items[i].SubAddress = address;
                    Items[i].TextToDisplay = screenTip;
                    Items[i].Description = textToDisplay;
                    if (subAddress == "" || subAddress == null)
                    {
                        Items[i].Target = "";
                        Items[i].ScreenTip = "";
                    }
                    else
                    {
                        Items[i].Target = subAddress;
                        Items[i].ScreenTip = subAddress;
                    }

                    return Items[i];
                }
            }
            Hyperlink2 hyperlinkData = new Hyperlink2()
            {
                Shape = shape,
                SubAddress = address,
                Target = subAddress,
                TextToDisplay = screenTip,
                Description = textToDisplay,
                IsExternal = true
            };
            Items.Add(hyperlinkData);
            shape.HyperlinkRecord = hyperlinkData;
            return hyperlinkData;
        }

        /// <summary>
        /// Appends as given, with no address normalisation and no replacement of an entry on the
        /// same range.
        /// </summary>
        public void Add(Hyperlink2 hyperLinkData)
        {
            Items.Add(hyperLinkData);
        }
        /// <summary>
        /// Passes insertRange to AssignText on the worksheet operations, with the value from
        /// context.sr.apr() after calling context.sr.apq(). The hyperlink collection itself is not
        /// changed here.
        /// </summary>
        public void RemoveAt(CellRange5 insertRange)
        {
            WorkbookContext context = (WorkbookContext)worksheet.Workbook.kh;
            IWorksheetOperations operations = (IWorksheetOperations)worksheet.kh;
            context.sr.apq();
            operations.AssignText(new List<CellRange5> { insertRange }, context.sr.apr());
        }
        /// <summary>
        /// Keeps one hyperlink for the given ranges. It picks the clone whose Range IsBefore all
        /// others, removes every hyperlink intersecting the found ranges, then re-adds the picked
        /// one on the first cell of the first range. Clones are used so the picked data survives
        /// the removal. With no hyperlinks found it returns before reading range.
        /// </summary>
        public void Validate(IEnumerable<CellRange5> range)
        {
            int num = 0;
            IList<Hyperlink2> hyperlinks = GetHyperlinksFromRange(range);
            if (hyperlinks.Count == 0) return;
            for (int i = 0; i < hyperlinks.Count; i++)
            {
                if (hyperlinks[i].Range.IsBefore(hyperlinks[num].Range))
                {
                    num = i;
                }
            }
            for (int i = 0; i < hyperlinks.Count; i++)
            {
                RemoveInRange(hyperlinks[i].Range);
            }
            // The first range is shrunk to 1 row by 1 column, which places the kept hyperlink on
            // that range's top-left cell.
            var topLeftCellRange = range.ToList()[0];
            topLeftCellRange.RowCount = 1;
            topLeftCellRange.ColumnCount = 1;
            Add(topLeftCellRange,
                hyperlinks[num].SubAddress,
                hyperlinks[num].Target,
                hyperlinks[num].TextToDisplay,
                hyperlinks[num].Description);
        }

        /// <summary>
        /// Returns clones, not the stored objects, so callers can change their Range freely. A
        /// hyperlink contained in two of the given ranges appears twice.
        /// </summary>
        private IList<Hyperlink2> GetHyperlinksFromRange(IEnumerable<CellRange5> range)
        {
            IList<Hyperlink2> HyperlinksFromRange;

            HyperlinksFromRange = new List<Hyperlink2>();
            foreach (var item in range)
            {
                foreach (var hyperlink in this.Items)
                {
                    if (item.ContainsRange(hyperlink.Range))
                    {
                        HyperlinksFromRange.Add(hyperlink.Clone());
                    }
                }
            }
            return HyperlinksFromRange;
        }
        public void Remove(IEnumerable<CellRange5> range)
        {
            foreach (var aRange in range)
            {
                RemoveInRange(aRange);
            }
        }

        /// <summary>
        /// CellRange5.Empty is a request to clear every hyperlink. Otherwise any hyperlink whose
        /// Range intersects XLRect is removed, scanning backwards so RemoveAt indices stay valid.
        /// </summary>
        internal void RemoveInRange(CellRange5 XLRect)
        {
            if (XLRect.Equals(CellRange5.Empty))
            {
                Items.Clear();
            }
            else
            {
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    if (XLRect.Intersects(Items[i].Range))
                    {
                        Items.RemoveAt(i);
                    }
                }
            }
        }
        /// <summary>
        /// Detaches each matching hyperlink from its shape before removing it, so the shape no
        /// longer points at a deleted entry.
        /// </summary>
        public void Remove(GrapeCity.Documents.Excel.Drawing.Shape2 shape)
        {
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                if (shape.Equals(Items[i].Shape))
                {
                    Items[i].Shape.HyperlinkRecord = null;
                    Items.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Moves every hyperlink at or below row index down by count, and resets its Range to a
        /// single cell.
        /// </summary>
        public void OffsetRows(int index, int count)
        {
            foreach (var hyperlink in Items)
            {
                if (index <= hyperlink.Range.Row)
                {
                    hyperlink.Range = new CellRange5(hyperlink.Range.Row + count, hyperlink.Range.Column, 1, 1);
                }
            }
        }

        /// <summary>
        /// Compares and shifts by column: hyperlinks at or right of column index move right by
        /// count, as single cells.
        /// </summary>
        public void ResizeRows(int index, int count)
        {
            foreach (var hyperlink in Items)
            {
                if (index <= hyperlink.Range.Column)
                {
                    hyperlink.Range = new CellRange5(hyperlink.Range.Row, hyperlink.Range.Column + count, 1, 1);
                }
            }
        }

        /// <summary>
        /// Works on rows. With index 5 and count 2, hyperlinks on rows 5 and 6 are removed and one
        /// on row 9 moves to row 7. The loop runs backwards because entries are removed during it.
        /// </summary>
        public void OffsetColumns(int index, int count)
        {
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                var hyperlink = Items[i];
                if (hyperlink.Range.Row >= index)
                {
                    if (hyperlink.Range.Row < index + count)
                    {
                        Items.Remove(hyperlink);
                    }
                    else
                    {
                        hyperlink.Range = new CellRange5(hyperlink.Range.Row - count, hyperlink.Range.Column, 1, 1);
                    }
                }
            }
        }

        /// <summary>
        /// The same removal and shift as OffsetColumns, applied to columns.
        /// </summary>
        public void ResizeColumns(int index, int count)
        {
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                var hyperlink = Items[i];
                if (hyperlink.Range.Column >= index)
                {
                    if (hyperlink.Range.Column < index + count)
                    {
                        Items.Remove(hyperlink);
                    }
                    else
                    {
                        hyperlink.Range = new CellRange5(hyperlink.Range.Row, hyperlink.Range.Column - count, 1, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Tiles source over destination as many whole times as fit, using integer division. For a
        /// 2-row source and a 5-row destination, copies go to destination.Row and
        /// destination.Row+2, and the fifth row gets none. A source with zero rows or columns
        /// throws DivideByZeroException.
        /// </summary>
        public void CopyTo(CellRange5 source, CellRange5 destination, IHyperlinks2 act)
        {
            int multi_x = destination.RowCount / source.RowCount;
            int multi_y = destination.ColumnCount / source.ColumnCount;

            for (int x = 0; x < multi_x; x++)
            {
                for (int y = 0; y < multi_y; y++)
                {
                    int X = destination.Row + source.RowCount * x;
                    int Y = destination.Column + source.ColumnCount * y;
                    CopyTo(source, X, Y, act);
                }
            }
        }

        /// <summary>
        /// Clones are taken before the destination is cleared, so a destination overlapping the
        /// source in the same sheet still copies the original links. act must be a SheetHyperlinks
        /// or the cast throws. Shape hyperlinks are skipped. Each clone keeps its size and is
        /// offset by the distance from source to the target cell.
        /// </summary>
        public void CopyTo(CellRange5 source, int rowIndex, int colIndex, IHyperlinks2 act)
        {
            var sourceHyperlinks = GetHyperlinksFromRange(new List<CellRange5>
            {
                source
            });

            CellRange5 destination = new CellRange5(rowIndex, colIndex, source.RowCount, source.ColumnCount);
            ((SheetHyperlinks)act).RemoveInRange(destination);

            int dx = rowIndex - source.Row;
            int dy = colIndex - source.Column;
            foreach (var hyperlink in sourceHyperlinks)
            {
                if (hyperlink.IsExternal)
                    continue;
                hyperlink.Range = new CellRange5(hyperlink.Range.Row + dx, hyperlink.Range.Column + dy, hyperlink.Range.RowCount, hyperlink.Range.ColumnCount);
                act.Items.Add(hyperlink);
            }

        }
        /// <summary>
        /// With bInsert true, hyperlinks in rows sourceRow to sourceRow+rowCount-1, at or right of
        /// sourceCol, move right by colCount. With bInsert false, hyperlinks in columns sourceCol
        /// to sourceCol+colCount-1, at or below sourceRow, move down by rowCount. Moved entries
        /// become single cells.
        /// </summary>
        public void IsInRange(int sourceRow, int sourceCol, int rowCount, int colCount, bool bInsert)
        {
            if (bInsert)
            {
                foreach (var hyperlink in Items)
                {
                    if (hyperlink.Range.Column >= sourceCol)
                    {
                        if (hyperlink.Range.Row >= sourceRow)
                        {
                            if (hyperlink.Range.Row < sourceRow + rowCount)
                            {
                                hyperlink.Range = new CellRange5(hyperlink.Range.Row, hyperlink.Range.Column + colCount, 1, 1);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var hyperlink in Items)
                {
                    if (hyperlink.Range.Row >= sourceRow)
                    {
                        if (hyperlink.Range.Column >= sourceCol)
                        {
                            if (hyperlink.Range.Column < sourceCol + colCount)
                            {
                                hyperlink.Range = new CellRange5(hyperlink.Range.Row + rowCount, hyperlink.Range.Column, 1, 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The removal counterpart of IsInRange: within the same band, hyperlinks inside the
        /// deleted block are removed and those beyond it shift back. For example, with bInsert
        /// true, sourceCol 2 and colCount 3, columns 2 to 4 are removed and column 6 becomes column
        /// 3.
        /// </summary>
        public void IsOverlapping(int sourceRow, int sourceCol, int rowCount, int colCount, bool bInsert)
        {
            if (bInsert)
            {
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    var hyperlink = Items[i];
                    if (hyperlink.Range.Column >= sourceCol)
                    {
                        if (hyperlink.Range.Row >= sourceRow)
                        {
                            if (hyperlink.Range.Row < sourceRow + rowCount)
                            {
                                if (hyperlink.Range.Column < sourceCol + colCount)
                                {
                                    Items.Remove(hyperlink);
                                }
                                else
                                {
                                    hyperlink.Range = new CellRange5(hyperlink.Range.Row, hyperlink.Range.Column - colCount, 1, 1);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    var hyperlink = Items[i];
                    if (hyperlink.Range.Row >= sourceRow)
                    {
                        if (hyperlink.Range.Column >= sourceCol)
                        {
                            if (hyperlink.Range.Column < sourceCol + colCount)
                            {
                                if (hyperlink.Range.Row < sourceRow + rowCount)
                                {
                                    Items.Remove(hyperlink);
                                }
                                else
                                {
                                    hyperlink.Range = new CellRange5(hyperlink.Range.Row - rowCount, hyperlink.Range.Column, 1, 1);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Works like the single-target CopyTo but also removes the source links. The destination
        /// in act is cleared first, then the source here, and the clones taken beforehand survive
        /// both removals.
        /// </summary>
        public void MoveTo(CellRange5 source, int rowIndex, int colIndex, IHyperlinks2 act)
        {
            var sourceHyperlinks = GetHyperlinksFromRange(new List<CellRange5>
            {
                source
            });

            CellRange5 destination = new CellRange5(rowIndex, colIndex, source.RowCount, source.ColumnCount);
            ((SheetHyperlinks)act).RemoveInRange(destination);
            RemoveInRange(source);

            int dx = rowIndex - source.Row;
            int dy = colIndex - source.Column;
            foreach (var hyperlink in sourceHyperlinks)
            {
                if (hyperlink.IsExternal)
                    continue;
                hyperlink.Range = new CellRange5(hyperlink.Range.Row + dx, hyperlink.Range.Column + dy, hyperlink.Range.RowCount, hyperlink.Range.ColumnCount);
                act.Items.Add(hyperlink);
            }

        }

        /// <summary>
        /// exists key-value
        /// key is the cell range
        /// value is the index in the hyperlink list
        /// </summary>
        public RangeMap<int> RangeIndexes
        {
            // A new map is built on every read, so callers should keep the result rather than read
            // the property in a loop. The values are positions in Items, which count external
            // entries too, so indices can skip numbers.
            get
            {
                RangeMap<int> cssRangeInt = new RangeMap<int>();
                for (int i = 0; i < this.Items.Count; i++)
                {
                    if (!this.Items[i].IsExternal)
                    {
                        cssRangeInt.ac(this.Items[i].Range, i);
                    }
                }
                return cssRangeInt;
            }
        }


        /// <summary>
        /// This does not empty the collection. It splits every hyperlink into single-cell clones
        /// over rows StartRow to EndRow-1 and columns StartColumn to EndColumn-1, then rebuilds
        /// Links from them. For example, rows 0 to 2 and columns 0 to 1 give cells (0,0) and (1,0).
        /// A hyperlink whose range yields no cell under these bounds is dropped.
        /// </summary>
        public void Clear()
        {
            if (hyperlinksCollection != null)
            {
                IList<Hyperlink2> HyperLinkList = new List<Hyperlink2>();
                foreach (var hyperLink in hyperlinksCollection)
                {
                    for (int i = hyperLink.Range.StartRow; i < hyperLink.Range.EndRow; i++)
                    {
                        for (int j = hyperLink.Range.StartColumn; j < hyperLink.Range.EndColumn; j++)
                        {
                            Hyperlink2 hyperLinkTemp = hyperLink.Clone();
                            hyperLinkTemp.Range = new CellRange5(i, j, 1, 1);
                            HyperLinkList.Add(hyperLinkTemp);
                        }
                    }
                }
                Links.Clear();
                foreach (var hyperLink in HyperLinkList)
                {
                    Links.Add(hyperLink);
                }
            }
        }

        /// <summary>
        /// The copy targets actSheet and holds clones of cell hyperlinks only; shape hyperlinks are
        /// not carried over. When this sheet never created its collection, the copy has none
        /// either.
        /// </summary>
        public SheetHyperlinks CloneFor(Worksheet3 actSheet)
        {
            SheetHyperlinks XLHyperlinks = new SheetHyperlinks(actSheet);
            if (hyperlinksCollection != null)
            {
                XLHyperlinks.hyperlinksCollection = new HyperlinkCollection();
                foreach (var item in hyperlinksCollection)
                {
                    if (!item.IsExternal)
                    {
                        XLHyperlinks.hyperlinksCollection.Add(item.Clone());
                    }
                }
            }
            return XLHyperlinks;
        }

        /// <summary>
        /// The explicit interface member returns the same result as CloneFor.
        /// </summary>
        IHyperlinks2 IHyperlinks2.Clone(Worksheet3 actSheet)
        {
            return this.CloneFor(actSheet);
        }

    }
}
