namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The anchor under the names the form control and picture code use for a VML x:Anchor
    /// (FillLineFormat): the left column and its offset, the top row and its offset, the right
    /// column and its offset, the bottom row and its offset (letters i..p in x:Anchor's order).
    /// </summary>
    internal partial class ShapeAnchor2
    {
        public int LeftColumn { get { return this.fromColumn; } set { this.fromColumn = value; } }

        public double LeftOffset { get { return this.fromColumnOffset; } set { this.fromColumnOffset = value; } }

        public int TopRow { get { return this.fromRow; } set { this.fromRow = value; } }

        public double TopOffset { get { return this.fromRowOffset; } set { this.fromRowOffset = value; } }

        public int RightColumn { get { return this.toColumn; } set { this.toColumn = value; } }

        public double RightOffset { get { return this.toColumnOffset; } set { this.toColumnOffset = value; } }

        public int BottomRow { get { return this.toRow; } set { this.toRow = value; } }

        public double BottomOffset { get { return this.toRowOffset; } set { this.toRowOffset = value; } }

        public int i { get { return this.LeftColumn; } set { this.LeftColumn = value; } }

        public double j { get { return this.LeftOffset; } set { this.LeftOffset = value; } }

        public int k { get { return this.TopRow; } set { this.TopRow = value; } }

        public double l { get { return this.TopOffset; } set { this.TopOffset = value; } }

        public int m { get { return this.RightColumn; } set { this.RightColumn = value; } }

        public double n { get { return this.RightOffset; } set { this.RightOffset = value; } }

        public int o { get { return this.BottomRow; } set { this.BottomRow = value; } }

        public double p { get { return this.BottomOffset; } set { this.BottomOffset = value; } }
    }
}
