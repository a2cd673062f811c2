/*
 * The plain enums here take implicit values 0, 1, 2 by position, so Symbol26 is 26 and reordering
 * members renumbers stored values. StyleFlags is the one Flags enum, with explicit powers of two
 * that can be combined with |.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum ItemKind
    {
        None,
        Single,
        Multiple,
    }

    internal enum LevelKind
    {
        Level0,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
    }

    internal enum FieldKind
    {
        Field0,
        Field1,
        Field2,
        Field3,
        Field4,
        Field5,
        Field6,
        Field7,
        Field8,
        Field9,
        Field10,
        Field11,
        Field12,
        Field13,
    }

    internal enum AlignKind
    {
        Left,
        Center,
        Right,
    }

    internal enum ToggleKind
    {
        Off,
        On,
    }

    /// <summary>
    /// Composite values are plain bit unions of the flags their names list.
    /// </summary>
    [System.Flags]
    internal enum StyleFlags
    {
        /// <summary>
        /// None = 0 names the empty set, so default(StyleFlags) prints as "None".
        /// </summary>
        None = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strike = 8,
        /// <summary>
        /// This value equals Bold|Italic (1|2).
        /// </summary>
        BoldItalic = 3,
        /// <summary>
        /// This value is 5, which combines Bold and Underline.
        /// </summary>
        BoldUnderline = 5,
        /// <summary>
        /// 15 is Bold|Italic|Underline|Strike; with Flags, a value that exactly matches a member,
        /// such as 3 or 15, prints as that single name rather than a comma list.
        /// </summary>
        AllEmphasis = 15,
    }

    internal enum SymbolKind
    {
        Symbol0,
        Symbol1,
        Symbol2,
        Symbol3,
        Symbol4,
        Symbol5,
        Symbol6,
        Symbol7,
        Symbol8,
        Symbol9,
        Symbol10,
        Symbol11,
        Symbol12,
        Symbol13,
        Symbol14,
        Symbol15,
        Symbol16,
        Symbol17,
        Symbol18,
        Symbol19,
        Symbol20,
        Symbol21,
        Symbol22,
        Symbol23,
        Symbol24,
        Symbol25,
        Symbol26,
    }

    internal enum SwitchKind
    {
        Off,
        On,
    }
}
