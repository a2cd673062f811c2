// Joins: names other versions of the code give to model types that stand.
// ConverterSettings is FormatContext: the same static e (the invariant format), Invariant,
// Culture, i (its number format provider) and LanguageCodeId.
global using ConverterSettings = GrapeCity.Documents.Excel.FormatContext;
// SheetOptions (Worksheet2's Workbook2 field) is NumberFormatCache, the workbook's number format cache:
// the same aky(formatCode, culture) -> TextFormatter.
global using SheetOptions = GrapeCity.Documents.Excel.NumberFormatCache;
// CultureComparer (the pivot fields' item comparer, Workbook.Culture.h) is FormatContext's
// TextComparer: the culture's string comparison.
global using CultureComparer = GrapeCity.Documents.Excel.FormatContext.TextComparer;
// StringCollator (PivotFieldView's item comparer, c(x, y)) is the same TextComparer.
global using StringCollator = GrapeCity.Documents.Excel.FormatContext.TextComparer;
// SparklineExValueBase (the base of SparklineInfoEx.cs's sparkline JSON values, which write
// ToJsonString) is RawJsonBase, the cell value kept as its own JSON text (GetRawJson /
// ToJsonString), the base SparklineExValueItem.cs names.
global using SparklineExValueBase = GrapeCity.Documents.Excel.RawJsonBase;
// AlignmentRecord (Worksheet2.Alignments' per-cell value, SpreadsheetDocument.FormatCache's item) is
// the cell's attached file as the sheet JSON keeps it, AttachmentData2 (Type, Name, DataUrl): the
// attachments object maps an id to one, a cell's "d" names the id.
global using AlignmentRecord = GrapeCity.Documents.Excel.AttachmentData2;
