namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Standard paper sizes a page or a document can be given; the values are those of the
    /// printing paper kinds, so that they can be matched with printer settings.
    /// </summary>
    public enum PaperKind
    {
        /// <summary>A size that is no standard paper.</summary>
        Custom = 0,
        /// <summary>Letter, 8.5 x 11 in.</summary>
        Letter = 1,
        /// <summary>Tabloid, 11 x 17 in.</summary>
        Tabloid = 3,
        /// <summary>Ledger, 17 x 11 in.</summary>
        Ledger = 4,
        /// <summary>Legal, 8.5 x 14 in.</summary>
        Legal = 5,
        /// <summary>Statement, 5.5 x 8.5 in.</summary>
        Statement = 6,
        /// <summary>Executive, 7.25 x 10.5 in.</summary>
        Executive = 7,
        /// <summary>A3, 297 x 420 mm.</summary>
        A3 = 8,
        /// <summary>A4, 210 x 297 mm.</summary>
        A4 = 9,
        /// <summary>A5, 148 x 210 mm.</summary>
        A5 = 11,
        /// <summary>B4 (JIS), 257 x 364 mm.</summary>
        B4 = 12,
        /// <summary>B5 (JIS), 182 x 257 mm.</summary>
        B5 = 13,
    }
}
