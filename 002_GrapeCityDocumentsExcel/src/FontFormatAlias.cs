// FontFormat is FontInfo2 under another version's name (the same font record: h bold, i italic,
// j underline, k strike, l vertical alignment, r size, g scheme; the run-properties writer and
// the rich text runs take it as a run's font), so the callers are pointed at FontInfo2.
global using FontFormat = GrapeCity.Documents.Excel.FontInfo2;

// FontRun is RichTextRun under another version's name (a comment's or shared string's run: its
// text and its font, nas being nar).
global using FontRun = GrapeCity.Documents.Excel.RichTextRun;
