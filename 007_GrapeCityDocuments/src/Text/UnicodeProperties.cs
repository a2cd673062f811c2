namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The Unicode bidirectional character types (UAX #9).
    /// </summary>
    public enum BidiClass : byte
    {
        /// <summary>Left to right.</summary>
        L,
        /// <summary>Right to left.</summary>
        R,
        /// <summary>Arabic letter.</summary>
        AL,
        /// <summary>European number.</summary>
        EN,
        /// <summary>European number separator.</summary>
        ES,
        /// <summary>European number terminator.</summary>
        ET,
        /// <summary>Arabic number.</summary>
        AN,
        /// <summary>Common number separator.</summary>
        CS,
        /// <summary>Nonspacing mark.</summary>
        NSM,
        /// <summary>Boundary neutral.</summary>
        BN,
        /// <summary>Paragraph separator.</summary>
        B,
        /// <summary>Segment separator.</summary>
        S,
        /// <summary>White space.</summary>
        WS,
        /// <summary>Other neutral.</summary>
        ON,
        LRE,
        LRO,
        RLE,
        RLO,
        PDF,
        LRI,
        RLI,
        FSI,
        PDI,
    }

    /// <summary>
    /// The Unicode general categories.
    /// </summary>
    public enum GeneralCategory : byte
    {
        Lu, Ll, Lt, Lm, Lo,
        Mn, Mc, Me,
        Nd, Nl, No,
        Pc, Pd, Ps, Pe, Pi, Pf, Po,
        Sm, Sc, Sk, So,
        Zs, Zl, Zp,
        Cc, Cf, Cs, Co, Cn,
    }

    /// <summary>
    /// The Unicode vertical orientation of characters in vertical text (UAX #50).
    /// </summary>
    public enum VerticalOrientation : byte
    {
        /// <summary>Rotated 90 degrees clockwise.</summary>
        R,
        /// <summary>Upright.</summary>
        U,
        /// <summary>Transformed (a vertical form of the glyph), else rotated.</summary>
        Tr,
        /// <summary>Transformed, else upright.</summary>
        Tu,
    }

    /// <summary>
    /// The rules word boundaries are found by.
    /// </summary>
    public enum WordBoundaryRules
    {
        /// <summary>The Unicode word boundary rules (UAX #29).</summary>
        Unicode,
        /// <summary>Words are separated by white space only.</summary>
        Simplified,
    }
}
