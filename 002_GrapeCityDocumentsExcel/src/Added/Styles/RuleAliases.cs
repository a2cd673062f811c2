// ConditionalFormatRule is ConditionalFormat2 under another version's name (rule 1): the same
// conditional formatting rule with the same letters (a priority, bu cells, s differential format,
// y pivot flag, Id, Priority, Range, Ranges).
global using ConditionalFormatRule = GrapeCity.Documents.Excel.ConditionalFormat2;
