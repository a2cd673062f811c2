// The rich text title of a series (ChartSeries.cs's FormatBlock) is the chart text block the axis parts
// of AxisParts.cs hold in their text frames (FormatBlock): made on the chart's shape with the chart's
// default font, its plain text e, loaded from and written to the c:tx rich text (SeriesText).
global using FormatBlock = GrapeCity.Documents.Excel.Drawing.FormatBlock;
// The chart model's numbers (CT_NumDataSource, CT_NumRef, CT_NumData, CT_NumVal) stood twice, under the
// chart part's letters and under the names ChartSeries.cs reads them by (TextBodyModels.cs), member for
// member the same: one class each, the named ones.
global using NumberSource = GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource;
global using NumberReference = GrapeCity.Documents.Excel.Drawing.OOModels.NumberReference;
global using NumberCache = GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache;
global using LabeledItem = GrapeCity.Documents.Excel.Drawing.OOModels.CachedValue;
