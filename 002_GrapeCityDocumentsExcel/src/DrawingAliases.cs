// The form controls name the culture settings of the workbook (FormatContext, with its language ids)
// LocaleSettings.
global using LocaleSettings = GrapeCity.Documents.Excel.FormatContext;



// The theme colour a colour of the drawing markup names (bg1, tx1, accent1...) is OoThemeColorKind; the
// shape and chart code names it PresetColorName.
global using PresetColorName = GrapeCity.Documents.Excel.Drawing.OOModels.OoThemeColorKind;
