// The form controls name the culture settings of the workbook (FormatContext, with its language ids)
// LocaleSettings.
global using LocaleSettings = GrapeCity.Documents.Excel.FormatContext;
