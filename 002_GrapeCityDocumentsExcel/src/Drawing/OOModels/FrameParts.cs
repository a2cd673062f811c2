namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The frame properties of a graphic frame (xdr:cNvGraphicFramePr): its locks (c) and its
    /// extension list (d).
    /// </summary>
    internal class GraphicFrameProperties
    {
        /// <summary>graphicFrameLocks</summary>
        public GraphicFrameLocks c;
        /// <summary>extLst</summary>
        public ExtensionList d;

        public GraphicFrameLocks Locks
        {
            get { return this.c; }
            set { this.c = value; }
        }
    }

    /// <summary>
    /// What a graphic frame may not be made to do (a:graphicFrameLocks): grouped (i), drilled
    /// into (j), selected (k), have its aspect changed (l), moved (m), resized (n).
    /// </summary>
    internal class GraphicFrameLocks
    {
        /// <summary>noGrp</summary>
        public bool i;
        /// <summary>noDrilldown</summary>
        public bool j;
        /// <summary>noSelect</summary>
        public bool k;
        /// <summary>noChangeAspect</summary>
        public bool l;
        /// <summary>noMove</summary>
        public bool m;
        /// <summary>noResize</summary>
        public bool n;
        /// <summary>extLst</summary>
        public ExtensionList h;

        public ExtensionList ExtensionList
        {
            get { return this.h; }
            set { this.h = value; }
        }

        public bool NoMove
        {
            get { return this.m; }
            set { this.m = value; }
        }

        public bool NoResize
        {
            get { return this.n; }
            set { this.n = value; }
        }
    }

    /// <summary>
    /// The frame part a drawing element carries and hands on to its copies; nothing reads into
    /// it.
    /// </summary>
    internal class ChartFrame
    {
        public ChartFrame Clone()
        {
            return (ChartFrame)this.MemberwiseClone();
        }
    }
}
