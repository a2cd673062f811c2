namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The shading method of a VML gradient fill (v:fill method, ST_FillMethod); the names are
    /// the file's values ("linear sigma" as linear_sigma), which the VML reader parses as they are.
    /// </summary>
    internal enum ShadowType
    {
        none,
        linear,
        sigma,
        any,
        linear_sigma,
    }

    /// <summary>
    /// The fill of a VML shape (v:fill) as the comment shapes keep it. The letters follow the
    /// order of the element's attributes in the VML schema (type, on, color, opacity, color2, src,
    /// ..., colors, angle, alignshape, focus, focussize, focusposition, method, ..., title,
    /// o:opacity2, recolor, rotate, r:id / o:relid), which is the order in which the VML reader
    /// (CreateFill) and the comment shapes (CommentShape2.BuildFill: Type, Opacity, Color2, Colors,
    /// Angle, Focus, FocusSize, FocusPosition, Method, Recolor, Rotate, RelationshipId, Image)
    /// use them; the picture a frame, tile or pattern fill shows is kept with it (ba), as the
    /// reader hands it over by the fill's relationship id (az).
    /// </summary>
    internal class FillData
    {
        /// <summary>type (solid unless the file says otherwise)</summary>
        public FillKind ac = FillKind.solid;

        /// <summary>color</summary>
        public string ae;

        /// <summary>opacity in 1/65536 (65536 opaque); -1 when the file gives none</summary>
        public int af = -1;

        /// <summary>color2 (a colour, or "fill darken(n)" for a one-colour gradient)</summary>
        public string ag;

        /// <summary>colors: the gradient's "position colour" list, ';'-separated</summary>
        public string an;

        /// <summary>angle in degrees</summary>
        public double ao;

        /// <summary>focus (a percentage, e.g. "50%")</summary>
        public string aq;

        /// <summary>focussize</summary>
        public string ar;

        /// <summary>focusposition (e.g. ".5,.5")</summary>
        public string @as;

        /// <summary>method</summary>
        public ShadowType at = ShadowType.none;

        /// <summary>title</summary>
        public string av;

        /// <summary>o:opacity2</summary>
        public string aw;

        /// <summary>recolor</summary>
        public bool ax;

        /// <summary>rotate</summary>
        public bool ay;

        /// <summary>the relationship id of the fill's picture (o:relid / r:id)</summary>
        public string az;

        /// <summary>the fill's picture</summary>
        public OOModels.ImageSource2 ba;

        public FillKind Type { get => ac; set => ac = value; }

        public string Color { get => ae; set => ae = value; }

        public int Opacity { get => af; set => af = value; }

        public string Color2 { get => ag; set => ag = value; }

        public string Colors { get => an; set => an = value; }

        public double Angle { get => ao; set => ao = value; }

        public string Focus { get => aq; set => aq = value; }

        public string FocusSize { get => ar; set => ar = value; }

        public string FocusPosition { get => @as; set => @as = value; }

        public ShadowType Method { get => at; set => at = value; }

        public string Title { get => av; set => av = value; }

        public string Opacity2 { get => aw; set => aw = value; }

        public bool Recolor { get => ax; set => ax = value; }

        public bool Rotate { get => ay; set => ay = value; }

        public string RelationshipId { get => az; set => az = value; }

        public OOModels.ImageSource2 Image { get => ba; set => ba = value; }
    }
}
