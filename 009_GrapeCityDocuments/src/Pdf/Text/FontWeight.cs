namespace GrapeCity.Documents.Pdf.Text
{
    /// <summary>
    /// The weight (thickness of strokes) of a font, as the FontWeight entry of a font descriptor
    /// gives it: 100 to 900, where 400 is normal and 700 bold.
    /// </summary>
    public enum FontWeight
    {
        /// <summary>100.</summary>
        Thin = 100,
        /// <summary>200.</summary>
        ExtraLight = 200,
        /// <summary>300.</summary>
        Light = 300,
        /// <summary>400, the weight of regular text.</summary>
        Normal = 400,
        /// <summary>500.</summary>
        Medium = 500,
        /// <summary>600.</summary>
        SemiBold = 600,
        /// <summary>700.</summary>
        Bold = 700,
        /// <summary>800.</summary>
        ExtraBold = 800,
        /// <summary>900.</summary>
        Black = 900,
    }

    /// <summary>
    /// The width of the glyphs of a font relative to its normal width, as the FontStretch entry of
    /// a font descriptor names it; the values are the width classes 1 to 9 of OpenType fonts.
    /// </summary>
    public enum FontStretch
    {
        /// <summary>50% of normal width.</summary>
        UltraCondensed = 1,
        /// <summary>62.5% of normal width.</summary>
        ExtraCondensed = 2,
        /// <summary>75% of normal width.</summary>
        Condensed = 3,
        /// <summary>87.5% of normal width.</summary>
        SemiCondensed = 4,
        /// <summary>The normal width.</summary>
        Normal = 5,
        /// <summary>112.5% of normal width.</summary>
        SemiExpanded = 6,
        /// <summary>125% of normal width.</summary>
        Expanded = 7,
        /// <summary>150% of normal width.</summary>
        ExtraExpanded = 8,
        /// <summary>200% of normal width.</summary>
        UltraExpanded = 9,
    }
}
