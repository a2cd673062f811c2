using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A colour modifier of a chart colour style (a:lumMod, a:lumOff ...): its value in
    /// thousandths of a percent (b; 60000 is 60%).
    /// </summary>
    internal class ColorModifierModel
    {
        public int b;

        public int Value { get => b; set => b = value; }

        public ColorModifierModel Clone() => (ColorModifierModel)MemberwiseClone();
    }

    /// <summary>An RGB colour of a chart colour style (a:srgbClr): its red, green and blue bytes (bj).</summary>
    internal class OoRgbColor
    {
        public byte[] bj;

        public byte[] Value { get => bj; set => bj = value; }

        /// <summary>The red, green and blue bytes (as the bullet colour reader names them).</summary>
        public byte[] Bytes { get => bj; set => bj = value; }

        public OoRgbColor Clone()
        {
            var copy = (OoRgbColor)MemberwiseClone();
            copy.bj = (byte[])bj?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A theme colour of a chart colour style (a:schemeClr): the scheme colour (bf) and its
    /// luminance modulation (@as, a:lumMod) and offset (at, a:lumOff), by which a tint is kept.
    /// </summary>
    internal class SchemeColor
    {
        public OoThemeColorKind bf;

        public List<ColorModifierModel> @as;

        public List<ColorModifierModel> at;

        public OoThemeColorKind Value { get => bf; set => bf = value; }

        /// <summary>The scheme colour (bf) as the chart colour style names it.</summary>
        public OoThemeColorKind ThemeColor { get => bf; set => bf = value; }

        /// <summary>a:lumMod as the chart colour style names it.</summary>
        public List<ColorModifierModel> LumMods { get => @as; set => @as = value; }

        /// <summary>a:lumOff as the chart colour style names it.</summary>
        public List<ColorModifierModel> LumOffs { get => at; set => at = value; }

        /// <summary>a:lumMod (also LuminanceModulations).</summary>
        public List<ColorModifierModel> LumMod { get => @as; set => @as = value; }

        public List<ColorModifierModel> LuminanceModulations { get => @as; set => @as = value; }

        /// <summary>a:lumOff (also LuminanceOffsets).</summary>
        public List<ColorModifierModel> LumOff { get => at; set => at = value; }

        public List<ColorModifierModel> LuminanceOffsets { get => at; set => at = value; }

        public SchemeColor Clone()
        {
            var copy = (SchemeColor)MemberwiseClone();
            copy.@as = @as?.ConvertAll(m => m.Clone());
            copy.at = at?.ConvertAll(m => m.Clone());
            return copy;
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// An automatic numbering bullet of a paragraph (a:buAutoNum): the numbering scheme (Type,
    /// also Scheme) and the number the paragraphs start at (StartAt, 1 by default).
    /// </summary>
    internal class AutoNumber
    {
        public AutoNumberScheme Type { get; set; }

        public AutoNumberScheme Scheme
        {
            get => Type;
            set => Type = value;
        }

        public int StartAt { get; set; } = 1;

        public AutoNumber Clone() => (AutoNumber)MemberwiseClone();
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The fill a form control's colour comes from: its colour text (i) and whether the fill is
    /// switched off (j, set to a non-zero value when it is).
    /// </summary>
    internal class FillSource
    {
        public string i;

        public double? j;

        public string Color { get => i; set => i = value; }
    }
}
