using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a hyperlink of a worksheet: a link on a range of cells to an address (a file or
    /// web address) and/or a place in the workbook (SubAddress).
    /// </summary>
    public interface IHyperlink
    {
        /// <summary>Gets or sets the address of the target document.</summary>
        string Address { get; set; }

        /// <summary>Gets or sets the location within the document (e.g. "Sheet1!A1").</summary>
        string SubAddress { get; set; }

        /// <summary>Gets or sets the tip shown when the pointer rests on the hyperlink.</summary>
        string ScreenTip { get; set; }

        /// <summary>Gets or sets the text shown for the hyperlink.</summary>
        string TextToDisplay { get; set; }

        /// <summary>Gets the range the hyperlink is on.</summary>
        IRange Range { get; }

        /// <summary>Deletes the hyperlink.</summary>
        void Delete();
    }

    /// <summary>
    /// Represents the hyperlinks of a worksheet or of a range.
    /// </summary>
    public interface IHyperlinks : IEnumerable<IHyperlink>
    {
        /// <summary>Gets the number of hyperlinks.</summary>
        int Count { get; }

        /// <summary>Gets a hyperlink by its index.</summary>
        IHyperlink this[int index] { get; }

        /// <summary>
        /// Adds a hyperlink on a range (anchor) to an address and/or a place in the workbook.
        /// </summary>
        /// <param name="Anchor">The range the hyperlink is on.</param>
        /// <param name="Address">The address of the target document.</param>
        /// <param name="SubAddress">The location within the document.</param>
        /// <param name="ScreenTip">The tip shown when the pointer rests on the hyperlink.</param>
        /// <param name="TextToDisplay">The text shown for the hyperlink.</param>
        IHyperlink Add(IRange Anchor, string Address, string SubAddress = null, string ScreenTip = null, string TextToDisplay = null);

        /// <summary>Deletes the hyperlinks (all of the sheet's, or those on the range).</summary>
        void Delete();
    }

    /// <summary>
    /// The hyperlinks of a sheet (range null) or of the cells of a range, read from and written to
    /// the sheet's hyperlink store (IHyperlinks2, the sheet model's Names).
    /// </summary>
    internal sealed class HyperlinksImpl : IHyperlinks
    {
        private readonly WorksheetImpl sheet;
        private readonly IRange range;

        public HyperlinksImpl(WorksheetImpl sheet, IRange range)
        {
            this.sheet = sheet;
            this.range = range;
        }

        private IHyperlinks2 Store
        {
            get { return this.sheet.SheetDataAccess.Names; }
        }

        /// <summary>The cell blocks of a range (its areas).</summary>
        internal static List<CellRange5> BlocksOf(IRange range)
        {
            List<CellRange5> blocks = new List<CellRange5>();
            IAreas areas = range.Areas;
            if (areas == null || areas.Count == 0)
            {
                blocks.Add(new CellRange5(range.Row, range.Column, range.RowCount, range.ColumnCount));
                return blocks;
            }
            for (int i = 0; i < areas.Count; i++)
            {
                IRange area = areas[i];
                blocks.Add(new CellRange5(area.Row, area.Column, area.RowCount, area.ColumnCount));
            }
            return blocks;
        }

        /// <summary>The hyperlinks in view: the sheet's, or those on cells of the range, in store order.</summary>
        private List<Hyperlink2> Links()
        {
            List<Hyperlink2> links = new List<Hyperlink2>();
            if (this.range == null)
            {
                links.AddRange(this.Store.Items);
                return links;
            }
            HashSet<Hyperlink2> seen = new HashSet<Hyperlink2>();
            foreach (CellRange5 block in BlocksOf(this.range))
            {
                foreach (Hyperlink2 link in this.Store.GetHyperlinks(block))
                {
                    if (seen.Add(link))
                    {
                        links.Add(link);
                    }
                }
            }
            return links;
        }

        public int Count
        {
            get { return this.Links().Count; }
        }

        public IHyperlink this[int index]
        {
            get { return new HyperlinkImpl(this.sheet, this.Links()[index]); }
        }

        public IHyperlink Add(IRange Anchor, string Address, string SubAddress = null, string ScreenTip = null, string TextToDisplay = null)
        {
            IHyperlinkInfo info = this.Store.Add(BlocksOf(Anchor), Address, SubAddress, ScreenTip, TextToDisplay);
            Hyperlink2 link = info as Hyperlink2;
            return link == null ? null : new HyperlinkImpl(this.sheet, link);
        }

        public void Delete()
        {
            if (this.range == null)
            {
                List<CellRange5> all = new List<CellRange5>();
                foreach (Hyperlink2 link in this.Store.Items)
                {
                    all.Add(link.Range);
                }
                this.Store.Remove(all);
                return;
            }
            this.Store.Remove(BlocksOf(this.range));
        }

        public IEnumerator<IHyperlink> GetEnumerator()
        {
            foreach (Hyperlink2 link in this.Links())
            {
                yield return new HyperlinkImpl(this.sheet, link);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>A hyperlink of the sheet's store seen through the public API.</summary>
    internal sealed class HyperlinkImpl : IHyperlink
    {
        private readonly WorksheetImpl sheet;
        private readonly Hyperlink2 link;

        public HyperlinkImpl(WorksheetImpl sheet, Hyperlink2 link)
        {
            this.sheet = sheet;
            this.link = link;
        }

        public string Address
        {
            get { return this.link.Address; }
            set { this.link.Address = value; }
        }

        public string SubAddress
        {
            get { return this.link.SubAddress; }
            set { this.link.SubAddress = value; }
        }

        public string ScreenTip
        {
            get { return this.link.ScreenTip; }
            set { this.link.ScreenTip = value; }
        }

        public string TextToDisplay
        {
            get { return this.link.TextToDisplay; }
            set { this.link.TextToDisplay = value; }
        }

        public IRange Range
        {
            get
            {
                CellRange5 block = this.link.Range;
                return RangeFactory.CreateBlock(this.sheet, block.Row, block.Column, block.RowCount, block.ColumnCount);
            }
        }

        public void Delete()
        {
            this.sheet.SheetDataAccess.Names.Remove(new List<CellRange5> { this.link.Range });
        }
    }
}
