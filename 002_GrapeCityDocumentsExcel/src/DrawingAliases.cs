// The form controls name the culture settings of the workbook (FormatContext, with its language ids)
// LocaleSettings.
global using LocaleSettings = GrapeCity.Documents.Excel.FormatContext;

// The page setup interface (IPageSetup) is named IPageSetup in the page layout code of another version.
global using IPageSetup = GrapeCity.Documents.Excel.IPageSetup;

// How a path of a shape is filled (none, normal, lighter or darker) is the drawing model's FillModes;
// the PDF renderer of another version names it FillModes.
global using FillModes = GrapeCity.Documents.Excel.Drawing.OOModels.FillModes;

// The theme colour a colour of the drawing markup names (bg1, tx1, accent1...) is OoThemeColorKind; the
// shape and chart code names it PresetColorName.
global using PresetColorName = GrapeCity.Documents.Excel.Drawing.OOModels.OoThemeColorKind;
