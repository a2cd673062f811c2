// Joins to FontInfo2 (src/FontInfo2.cs):
// CellFontInfo (the cell view model's font: CellTextElement clones a rich text run's noi font,
// a FontInfo2, into one) is FontInfo2: the same nqm/Name, r size, h/Bold, i/Italic, Color,
// Clone, and nqj the flags of the values it sets.
global using CellFontInfo = GrapeCity.Documents.Excel.FontInfo2;
// StyleFlags (the flags those fonts carry: None, Size, Color, All) is FontProperties.
global using StyleFlags = GrapeCity.Documents.Excel.FontProperties;
