// A shape's hyperlink record on its sheet (Shape2.Tag, made from the shape's a:hlinkClick and kept in
// the sheet's hyperlinks, IDrawingHost.py.nn) is the sheet's hyperlink record, Hyperlink2, as
// SheetHyperlinks.Add(shape, ...) makes it (and Shape2.x holds it); ImagePart2 is its other name.
global using ImagePart2 = GrapeCity.Documents.Excel.Hyperlink2;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A shape's hyperlink (a:hlinkClick of its cNvPr) under the letters the shape reads and writes
    /// it by: o the target (an address, with "#" and the location in the document when it has one),
    /// r the tip shown over it, v the text it shows.
    /// </summary>
    internal partial class Hyperlink2
    {
        public string o { get => this.Target; set => this.Target = value; }

        public string r { get => this.ScreenTip; set => this.ScreenTip = value; }

        public string v { get => this.TextToDisplay; set => this.TextToDisplay = value; }
    }

    /// <summary>
    /// A shape's hyperlink record on its sheet (Shape2.Tag) under the letters the shape fills it by,
    /// stored crosswise as the sheet's records are (SheetHyperlinks.Add(shape, ...)): nb the
    /// address (SubAddress), nd the address as entered (Address), nf the shape, ng the screen tip
    /// (TextToDisplay), nh the location in the document (Target), ni the text to display
    /// (Description), nj the link is on a shape (IsExternal).
    /// </summary>
    internal partial class Hyperlink2
    {
        public string nb { get => this.SubAddress; set => this.SubAddress = value; }

        public string nd { get => this.Address; set => this.Address = value; }

        public GrapeCity.Documents.Excel.Drawing.Shape2 nf { get => this.Shape; set => this.Shape = value; }

        public string ng { get => this.TextToDisplay; set => this.TextToDisplay = value; }

        public string nh { get => this.Target; set => this.Target = value; }

        public string ni { get => this.Description; set => this.Description = value; }

        public bool nj { get => this.IsExternal; set => this.IsExternal = value; }
    }

    /// <summary>The sheet's hyperlink records as a shape registers its own among them (IDrawingHost.py.nn).</summary>
    internal partial interface IHyperlinks2
    {
        System.Collections.Generic.IList<Hyperlink2> nn => this.Items;
    }
}
