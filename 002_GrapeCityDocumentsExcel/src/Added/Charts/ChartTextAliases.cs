// The rich text title of a series (ChartSeries.cs's ewz) is the chart text block the axis parts
// of euj.cs hold in their text frames (FormatBlock): made on the chart's shape with the chart's
// default font, its plain text e, loaded from and written to the c:tx rich text (SeriesText).
global using ewz = GrapeCity.Documents.Excel.Drawing.FormatBlock;
