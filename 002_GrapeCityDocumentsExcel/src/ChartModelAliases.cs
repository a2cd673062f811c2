// The chart part readers and writers of one version name these classes of the chart model by
// letters, and some by other names (Chart2.cs's ExtensionModel, ExtensionEntry); Drawing/ChartSeries.cs names
// them as declared here.
global using fih = GrapeCity.Documents.Excel.Drawing.OOModels.MarkerElement;
global using fgr = GrapeCity.Documents.Excel.Drawing.OOModels.MultiLevelStringCache;
global using fgt = GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource;
global using fgo = GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText;
global using fgu = GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText2;
global using fiy = GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement;
global using fjb = GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement;
global using fjd = GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement;
global using fja = GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement;
global using fiz = GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement;
global using fje = GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement;
global using DataLabelsBase = GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase;
global using TrendlineModel = GrapeCity.Documents.Excel.Drawing.OOModels.TrendlineElement;
global using ErrorBarsModel = GrapeCity.Documents.Excel.Drawing.OOModels.ErrorBarsElement;
global using fjf = GrapeCity.Documents.Excel.Drawing.OOModels.RadarSeriesElement;
global using fjc = GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement;
global using BarSeriesModel = GrapeCity.Documents.Excel.Drawing.OOModels.CategoryData;
global using ScatterSeriesModel = GrapeCity.Documents.Excel.Drawing.OOModels.ScatterData;
global using DataPointIndex = GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue;
global using NamedItem = GrapeCity.Documents.Excel.Drawing.OOModels.StringPoint;
global using ExtensionModel = GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionListWithFlag;
global using ExtensionEntry = GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem;
global using fhm = GrapeCity.Documents.Excel.Drawing.OOModels.FlowEnumElement;
global using fif = GrapeCity.Documents.Excel.Drawing.OOModels.MarkerSymbolElement;
global using fig = GrapeCity.Documents.Excel.Drawing.OOModels.MarkerSizeElement;
global using fgm = GrapeCity.Documents.Excel.Drawing.OOModels.StringCache;
// The extended series' layout parts that the drawing model keeps under readable names, as the
// chartex part writer names them: parentLabelLayout, visibility, subtotals.
global using fqz = GrapeCity.Documents.Excel.Drawing.OOModels.ParentLabelLayout;
global using frc = GrapeCity.Documents.Excel.Drawing.OOModels.StatisticsVisibility;
global using fsp = GrapeCity.Documents.Excel.Drawing.OOModels.IndexList;
// The axis display units of the axis objects (AxisParts.cs): the chart model's dispUnits.
global using fpc = GrapeCity.Documents.Excel.Drawing.OOModels.DisplayUnits;
// The string references of the chart model (CT_StrRef, CT_MultiLvlStrRef) under the letters of the
// part's readers; ChartSeries.cs names them StringReference and MultiLevelStringReference.
global using fgn = GrapeCity.Documents.Excel.Drawing.OOModels.StringReference;
global using fgs = GrapeCity.Documents.Excel.Drawing.OOModels.MultiLevelStringReference;
