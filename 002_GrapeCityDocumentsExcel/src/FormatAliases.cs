// TextFormatService (the TEXT function's cache of number formats) is NumberFormatCache, the workbook's cache of
// number formats by code and culture, under another version's name.
global using TextFormatService = GrapeCity.Documents.Excel.NumberFormatCache;

// ArgbColor is ColorValue under another version's name (an ARGB colour with Black, White and
// FromArgb(a, r, g, b)).
global using ArgbColor = GrapeCity.Documents.Excel.ColorValue;

// TextMetrics is the view model's MeasuredSize under another version's name (a measured text
// size: jbb width, jbc height, made from two lengths).
global using TextMetrics = GrapeCity.Documents.Excel.ViewModel.MeasuredSize;
