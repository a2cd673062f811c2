namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// How a tiled picture or a gradient is mirrored from tile to tile (ST_TileFlipMode: none,
    /// x, y, xy); the names are the file's values, which the readers parse as they are.
    /// </summary>
    internal enum FlipMode
    {
        none,
        x,
        y,
        xy,
    }

    /// <summary>
    /// The tiling of a picture fill (a:tile): its offsets (m tx, o ty, in EMUs), its scales
    /// (q sx, s sy), its mirroring (u flip) and the corner the tiles start from (w algn). Each
    /// setting has a flag telling whether the file gave it (n, p, r, t, v, x), set when the
    /// setting is; a setting the file did not give takes the format's default.
    /// </summary>
    internal class TileFill
    {
        private long tx;

        private long ty;

        private PercentageValue sx;

        private PercentageValue sy;

        private FlipMode flip;

        private RectAlignment alignment;

        public bool n;

        public bool p;

        public bool r;

        public bool t;

        public bool v;

        public bool x;

        public long m { get => tx; set { tx = value; n = true; } }

        public long o { get => ty; set { ty = value; p = true; } }

        public PercentageValue q { get => sx; set { sx = value; r = true; } }

        public PercentageValue s { get => sy; set { sy = value; t = true; } }

        public FlipMode u { get => flip; set { flip = value; v = true; } }

        public RectAlignment w { get => alignment; set { alignment = value; x = true; } }

        /// <summary>A copy of the tiling.</summary>
        public TileFill a()
        {
            return (TileFill)this.MemberwiseClone();
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The colour settings of a chartex outline format (OutlineFormat.ColorSettings), carried
    /// with it and shared by its copies. No member of it is read or written by the code.
    /// </summary>
    internal class ColorSettings
    {
    }

    /// <summary>
    /// The text settings of a chartex text format (TextFormat2.TextSettings), carried with it
    /// and shared by its copies. No member of it is read or written by the code.
    /// </summary>
    internal class TextSettings
    {
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The preset pattern of a DrawingML pattern fill (a:pattFill's prst, ST_PresetPatternVal),
    /// which the pattern fill model keeps (GradientFillModel.c); the names are the file's values,
    /// which the readers parse as they are.
    /// </summary>
    internal enum PresetGeometry
    {
        pct5,
        pct10,
        pct20,
        pct25,
        pct30,
        pct40,
        pct50,
        pct60,
        pct70,
        pct75,
        pct80,
        pct90,
        horz,
        vert,
        ltHorz,
        ltVert,
        dkHorz,
        dkVert,
        narHorz,
        narVert,
        dashHorz,
        dashVert,
        cross,
        dnDiag,
        upDiag,
        ltDnDiag,
        ltUpDiag,
        dkDnDiag,
        dkUpDiag,
        wdDnDiag,
        wdUpDiag,
        dashDnDiag,
        dashUpDiag,
        diagCross,
        smCheck,
        lgCheck,
        smGrid,
        lgGrid,
        dotGrid,
        smConfetti,
        lgConfetti,
        horzBrick,
        diagBrick,
        solidDmnd,
        openDmnd,
        dotDmnd,
        plaid,
        sphere,
        weave,
        divot,
        shingle,
        wave,
        trellis,
        zigZag,
    }
}
