namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A row as the sheet writer lists it: its 1-based number (a), the last column of its span
    /// (b), its height (c), whether its height or visibility is its own (d), whether it is hidden
    /// (e), the level it is grouped at by the outline limit (f), its outline level (g), whether
    /// it has a thick bottom border (h) and whether it is marked as smart-tagged (i).
    /// </summary>
    internal class SheetRowEntry
    {
        public int a;
        public int b;
        public double c;
        public bool d;
        public bool e;
        public int f;
        public int g;
        public bool h;
        public bool i;
    }

    /// <summary>
    /// A web image of the rich data parts: its address (e), the address of more images (f) and
    /// the image's bytes when it is stored in the package (g).
    /// </summary>
    internal class RichWebImage
    {
        public string e;
        public string f;
        public byte[] g;
    }
}
