// TextFormatService (the TEXT function's cache of number formats) is bqy, the workbook's cache of
// number formats by code and culture, under another version's name (rule 1).
global using TextFormatService = GrapeCity.Documents.Excel.bqy;
