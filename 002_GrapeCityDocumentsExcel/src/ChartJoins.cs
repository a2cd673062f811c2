// One chart and one series under two names each: the chart shapes, pictures and series of one
// version call the chart ChartSettings and the series SeriesFormulas; Drawing/Chart2.cs and
// Drawing/ChartSeries.cs are those classes (the chart's series list, GetChartGroup(ChartType,
// AxisGroup), the series' ApplyChartType, ApplySplit, AxisGroup, XValues, Set*Formula).
global using ChartSettings = GrapeCity.Documents.Excel.Drawing.Chart2;
global using SeriesFormulas = GrapeCity.Documents.Excel.Drawing.ChartSeries;
// The chart option builder of the other version names the series ewh and the chart group ChartGroupItem.
global using ewh = GrapeCity.Documents.Excel.Drawing.ChartSeries;
// The series reads its chart group (ChartSeries.SplitSettings, Chart2.GetChartGroup) as BarGroupModel.
global using BarGroupModel = GrapeCity.Documents.Excel.Drawing.ChartGroupItem;
