namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A reference to an entry of the theme's style matrix (CT_StyleReference: lnRef, fillRef,
    /// effectRef): the entry's index (q) and the colour it is drawn in: an HSL colour (l), an sRGB
    /// colour (afq) or a chart style colour (p).
    /// </summary>
    internal class ColorReference : ShapeFillBase
    {
        /// <summary>idx</summary>
        public uint q;
        /// <summary>hslClr</summary>
        public HslColor l;
        /// <summary>scrgbClr (as a solid fill: the readers' letters, those of ColorChoice)</summary>
        public RgbColor afp;
        /// <summary>srgbClr</summary>
        public ExtendedColor afq;
        /// <summary>hslClr (as a solid fill)</summary>
        public HslColor afr;
        /// <summary>sysClr</summary>
        public SystemColor afs;
        /// <summary>schemeClr</summary>
        public PresetColor aft;
        /// <summary>prstClr</summary>
        public ColorTransforms afu;
        /// <summary>cs:styleClr</summary>
        public ColorValueModel p;

        public uint Index
        {
            get { return this.q; }
            set { this.q = value; }
        }

        public ColorValueModel StyleColor
        {
            get { return this.p; }
            set { this.p = value; }
        }
    }
}
