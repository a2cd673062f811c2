// Other versions' names of the style records, pointed at the records that stand:
// AlignmentFormat is AlignmentInfo (the same alignment part of a cell format: horizontal and
// vertical alignment, indent, wrap, shrink, rotation; its letters nok/nol/nom are nat/nau/nav),
// and AlignmentFlags is AlignmentProperties (the same flags of the set parts).
global using AlignmentFormat = GrapeCity.Documents.Excel.AlignmentInfo;
global using AlignmentFlags = GrapeCity.Documents.Excel.AlignmentProperties;
// Gradient2 is PageMargins: the JSON page-setup reader (PageSetupSerializer.ReadMargins) fills a
// sheet's print margins through it by PageMargins' letters (c top, d bottom, nnv left, b right,
// e header, f footer), and the sheet view model keeps its margins under that name.
global using Gradient2 = GrapeCity.Documents.Excel.PageMargins;
