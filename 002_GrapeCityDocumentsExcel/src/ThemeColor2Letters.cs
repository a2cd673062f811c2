namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A style colour under the names the page view model and the renderers use: Mode, nbh and
    /// noz its kind, nbi, npa and Rgb its value (an ARGB value for an RGB colour), npb its tint,
    /// npc its set components; FromString and h read a colour text as Parse does.
    /// </summary>
    internal partial struct ThemeColor2
    {
        public ColorKind Mode { get => Kind; set => Kind = value; }

        public ColorKind nbh { get => Kind; set => Kind = value; }

        public ColorKind noz { get => Kind; set => Kind = value; }

        public int nbi { get => Value; set => Value = value; }

        public int npa { get => Value; set => Value = value; }

        public int Rgb { get => Value; set => Value = value; }

        public double npb { get => Tint; set => Tint = value; }

        public ColorComponents npc { get => Flags; set => Flags = value; }

        public static ThemeColor2 FromString(string text) => Parse(text);

        public static ThemeColor2 h(string text) => Parse(text);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell's conditional format result: Prefix is its icon (what a rule draws before the
    /// text, the room the sheet's column fitting leaves for it).
    /// </summary>
    internal partial class ConditionalFormat
    {
        public IconSetSpec? Prefix { get => IconSet; set => IconSet = value; }
    }
}
