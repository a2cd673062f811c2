// One chart and one series under two names each: the chart shapes, pictures and series of one
// version call the chart ChartSettings and the series SeriesFormulas; Drawing/Chart2.cs and
// Drawing/ChartSeries.cs are those classes (the chart's series list, GetChartGroup(ChartType,
// AxisGroup), the series' ApplyChartType, ApplySplit, AxisGroup, XValues, Set*Formula).
global using ChartSettings = GrapeCity.Documents.Excel.Drawing.Chart2;
global using SeriesFormulas = GrapeCity.Documents.Excel.Drawing.ChartSeries;
