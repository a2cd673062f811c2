namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The view settings the JSON sheet keeps beside the xlsx ones (SheetSerializer reads and
    /// writes them): right to left, the frozen line's colour, the frozen trailing rows and columns
    /// and whether they stick to the view's edge, and the horizontal and vertical gridlines apart
    /// (null: as ShowGridlines). Copied with the view by its Clone (member-wise).
    /// </summary>
    internal partial class ViewOptions
    {
        public bool RightToLeft;
        public ColorValue FrozenLineColor = ColorValue.mre;
        public int FrozenTrailingRowCount;
        public int FrozenTrailingColumnCount;
        public bool FrozenTrailingRowStickToEdge;
        public bool FrozenTrailingColumnStickToEdge;
        public bool? ShowHorizontalGridlines;
        public bool? ShowVerticalGridlines;
    }
}
