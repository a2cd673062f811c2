namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A row as the sheet writer lists it: its 1-based number (Row), the last column of its span
    /// (SpanEnd), its height (Height), whether its height or visibility is its own (IsCustom), whether it is hidden
    /// (Hidden), the level it is grouped at by the outline limit (GroupLevel), its outline level (OutlineLevel), whether
    /// it has a thick bottom border (ThickBottom) and whether it is marked as smart-tagged (SmartTagged).
    /// </summary>
    internal class SheetRowEntry
    {
        public int Row;
        public int SpanEnd;
        public double Height;
        public bool IsCustom;
        public bool Hidden;
        public int GroupLevel;
        public int OutlineLevel;
        public bool ThickBottom;
        public bool SmartTagged;
    }

    /// <summary>
    /// A web image of the rich data parts: its address (Address), the address of more images (MoreImagesAddress) and
    /// the image's bytes when it is stored in the package (Bytes).
    /// </summary>
    internal class RichWebImage
    {
        public string Address;
        public string MoreImagesAddress;
        public byte[] Bytes;
    }
}
