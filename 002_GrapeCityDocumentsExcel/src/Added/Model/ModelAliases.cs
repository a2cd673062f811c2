// Joins (rule 1): names other versions of the code give to model types that stand.
// ConverterSettings is FormatContext: the same static e (the invariant format), Invariant,
// Culture, i (its number format provider) and LanguageCodeId.
global using ConverterSettings = GrapeCity.Documents.Excel.FormatContext;
