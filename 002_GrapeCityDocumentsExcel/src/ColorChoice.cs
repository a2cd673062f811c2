// The bullet colour reader (ShapeDrawingBuilder.GetBulletColor) names the paragraph's bullet colour
// (a ColorChoice) ColorModel and reads its scheme and RGB colours in the chart style's terms.
global using ColorModel = GrapeCity.Documents.Excel.ColorChoice;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A DrawingML colour (one of a:scrgbClr, a:srgbClr, a:hslClr, a:sysClr, a:schemeClr,
    /// a:prstClr, as the element names it): afp..afu, which the shape readers also name g..l.
    /// </summary>
    internal class ColorChoice
    {
        public RgbColor afp;

        public ExtendedColor afq;

        public HslColor afr;

        public SystemColor afs;

        public Drawing.OOModels.PresetColor aft;

        public Drawing.OOModels.ColorTransforms afu;

        public RgbColor g { get => afp; set => afp = value; }

        public ExtendedColor h { get => afq; set => afq = value; }

        public HslColor i { get => afr; set => afr = value; }

        public SystemColor j { get => afs; set => afs = value; }

        public Drawing.OOModels.PresetColor k { get => aft; set => aft = value; }

        public Drawing.OOModels.ColorTransforms l { get => afu; set => afu = value; }

        /// <summary>The scheme colour (aft) in the chart style's terms: its name and its lumMod/lumOff, or null.</summary>
        public Drawing.OOModels.SchemeColor SchemeColor
        {
            get
            {
                if (aft == null)
                {
                    return null;
                }
                return new Drawing.OOModels.SchemeColor
                {
                    bf = aft.bf,
                    @as = aft.LumModSequence.ConvertAll(m => new Drawing.OOModels.ColorModifierModel { b = m.b }),
                    at = aft.LumOffSequence.ConvertAll(m => new Drawing.OOModels.ColorModifierModel { b = m.b }),
                };
            }
        }

        /// <summary>The sRGB colour (afq) in the chart style's terms, or null.</summary>
        public Drawing.OOModels.OoRgbColor RgbColor
        {
            get { return afq == null ? null : new Drawing.OOModels.OoRgbColor { bj = afq.ValHex }; }
        }

        /// <summary>Whether a colour of some kind is given.</summary>
        public bool IsEmpty => afp == null && afq == null && afr == null && afs == null && aft == null && afu == null;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A DrawingML colour as the shape JSON reader keeps it (the same six choices under the
    /// letters afk..afp: scrgb, srgb, hsl, sys, scheme, preset).
    /// </summary>
    internal class ColorEntry
    {
        public RgbColor afk;

        public ExtendedColor afl;

        public HslColor afm;

        public SystemColor afn;

        public Drawing.OOModels.PresetColor afo;

        public Drawing.OOModels.ColorTransforms afp;

        /// <summary>
        /// The scheme colour (afo) in the chart style's terms (its name and lumMod/lumOff); setting
        /// one gives the entry that scheme colour.
        /// </summary>
        public Drawing.OOModels.SchemeColor SchemeColor
        {
            get
            {
                if (afo == null)
                {
                    return null;
                }
                return new Drawing.OOModels.SchemeColor
                {
                    bf = afo.bf,
                    @as = afo.LumModSequence.ConvertAll(m => new Drawing.OOModels.ColorModifierModel { b = m.b }),
                    at = afo.LumOffSequence.ConvertAll(m => new Drawing.OOModels.ColorModifierModel { b = m.b }),
                };
            }
            set
            {
                if (value == null)
                {
                    afo = null;
                    return;
                }
                afo = new Drawing.OOModels.PresetColor { bf = value.bf };
                if (value.@as != null)
                {
                    afo.LumModSequence.AddRange(value.@as.ConvertAll(m => new Drawing.OOModels.PercentageTransform { b = m.b }));
                }
                if (value.at != null)
                {
                    afo.LumOffSequence.AddRange(value.at.ConvertAll(m => new Drawing.OOModels.PercentageTransform { b = m.b }));
                }
            }
        }

        /// <summary>The sRGB colour (afl) in the chart style's terms; setting one gives the entry that colour.</summary>
        public Drawing.OOModels.OoRgbColor RgbColor
        {
            get { return afl == null ? null : new Drawing.OOModels.OoRgbColor { bj = afl.ValHex }; }
            set { afl = value == null ? null : new ExtendedColor { ValHex = value.bj }; }
        }
    }

    /// <summary>A pair of DrawingML colours (a duotone's two colours), in order: the readers fill the two slots.</summary>
    internal class ColorList
    {
        public ColorEntry[] c = new ColorEntry[2];
    }

    /// <summary>A colour change of a picture (a:clrChange): the colour replaced (d), its replacement (e), and whether alpha counts (f).</summary>
    internal class ColorChange
    {
        public ColorChoice d;

        public ColorChoice e;

        public bool f = true;
    }
}
