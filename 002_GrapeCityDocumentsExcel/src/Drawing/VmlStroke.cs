namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The compound line style of a VML stroke (v:stroke linestyle, ST_StrokeLineStyle); the
    /// names are the file's values, which the VML reader parses as they are.
    /// </summary>
    internal enum StrokeDashType
    {
        single,
        thinThin,
        thinThick,
        thickThin,
        thickBetweenThin,
    }

    /// <summary>
    /// The dash style of a VML stroke (v:stroke dashstyle, ST_StrokeDashStyle); the names are the
    /// file's values, which the VML reader parses as they are.
    /// </summary>
    internal enum FillType2
    {
        solid,
        shortdash,
        shortdot,
        shortdashdot,
        shortdashdotdot,
        dot,
        dash,
        longdash,
        dashdot,
        longdashdot,
        longdashdotdot,
    }

    /// <summary>
    /// The stroke of a VML shape (v:stroke) as the comment shapes keep it: its dash style (a,
    /// DashStyle), its line style (b, Style) and its opacity (c, Opacity, in 1/65536; 0 when the
    /// file gives none). A value: the comment shapes copy it, change it and store it back.
    /// </summary>
    internal struct LineStyleData
    {
        public FillType2 a;

        public StrokeDashType b;

        public int c;

        public FillType2 DashStyle { get => a; set => a = value; }

        public StrokeDashType Style { get => b; set => b = value; }

        public int Opacity { get => c; set => c = value; }
    }
}
