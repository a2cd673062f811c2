namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The alternate content of a timeline shape (TableSlicerShape): the shape's name, the name of
    /// its timeline (b, the tsle:timeslicer name), whether the timeline's cache stands (c: a frame
    /// without it is not written), its offset (d) and size (e) in EMUs and its graphic frame (f).
    /// </summary>
    internal class TimeSlicerFrame : AlternateContentShape
    {
        /// <summary>the timeline's name</summary>
        public string b;
        /// <summary>the timeline's cache stands</summary>
        public bool c;
        /// <summary>the offset</summary>
        public PointOffset d;
        /// <summary>the size</summary>
        public SizeExtent e;
        /// <summary>the graphic frame</summary>
        public GraphicFrame f;

        /// <summary>The shape's name (cNvPr name).</summary>
        public string Name { get; set; }

        public string DisplayName => this.b;

        public bool IsValid => this.c;

        public PointOffset Position => this.d;

        public SizeExtent Extent => this.e;

        /// <summary>A copy with its own offset, size and graphic frame (the choice and fallback are shared).</summary>
        public new TimeSlicerFrame a()
        {
            TimeSlicerFrame copy = (TimeSlicerFrame)this.MemberwiseClone();
            copy.d = this.d == null ? null : new PointOffset() { c = this.d.c, d = this.d.d };
            copy.e = this.e == null ? null : new SizeExtent() { c = this.e.c, d = this.e.d };
            copy.f = this.f?.Clone();
            return copy;
        }
    }
}
