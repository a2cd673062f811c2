// The chart part readers and writers of one version name these classes of the chart model by
// letters, and some by other names (Chart2.cs's ExtensionModel, ExtensionEntry); Drawing/ChartSeries.cs names
// them as declared here.
global using MarkerElement = GrapeCity.Documents.Excel.Drawing.OOModels.MarkerElement;
global using MultiLevelStringCache = GrapeCity.Documents.Excel.Drawing.OOModels.MultiLevelStringCache;
global using SeriesDataSource = GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource;
global using SeriesText = GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText;
global using SeriesText2 = GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText2;
global using LineSeriesElement = GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement;
global using BarSeriesElement = GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement;
global using PieSeriesElement = GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement;
global using CategorySeriesElement = GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement;
global using ScatterSeriesElement = GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement;
global using BubbleSeriesElement = GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement;
global using DataLabelsBase = GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase;
global using TrendlineModel = GrapeCity.Documents.Excel.Drawing.OOModels.TrendlineElement;
global using ErrorBarsModel = GrapeCity.Documents.Excel.Drawing.OOModels.ErrorBarsElement;
global using RadarSeriesElement = GrapeCity.Documents.Excel.Drawing.OOModels.RadarSeriesElement;
global using PictureSeriesElement = GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement;
global using BarSeriesModel = GrapeCity.Documents.Excel.Drawing.OOModels.CategoryData;
global using ScatterSeriesModel = GrapeCity.Documents.Excel.Drawing.OOModels.ScatterData;
global using DataPointIndex = GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue;
global using NamedItem = GrapeCity.Documents.Excel.Drawing.OOModels.StringPoint;
global using ExtensionModel = GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionListWithFlag;
global using ExtensionEntry = GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem;
global using FlowEnumElement = GrapeCity.Documents.Excel.Drawing.OOModels.FlowEnumElement;
global using MarkerSymbolElement = GrapeCity.Documents.Excel.Drawing.OOModels.MarkerSymbolElement;
global using MarkerSizeElement = GrapeCity.Documents.Excel.Drawing.OOModels.MarkerSizeElement;
global using fgm = GrapeCity.Documents.Excel.Drawing.OOModels.StringCache;
// The extended series' layout parts that the drawing model keeps under readable names, as the
// chartex part writer names them: parentLabelLayout, visibility, subtotals.
global using ParentLabelLayout = GrapeCity.Documents.Excel.Drawing.OOModels.ParentLabelLayout;
global using StatisticsVisibility = GrapeCity.Documents.Excel.Drawing.OOModels.StatisticsVisibility;
global using IndexList = GrapeCity.Documents.Excel.Drawing.OOModels.IndexList;
// The axis display units of the axis objects (AxisParts.cs): the chart model's dispUnits.
// The string references of the chart model (CT_StrRef, CT_MultiLvlStrRef) under the letters of the
// part's readers; ChartSeries.cs names them StringReference and MultiLevelStringReference.
global using StringReference = GrapeCity.Documents.Excel.Drawing.OOModels.StringReference;
global using MultiLevelStringReference = GrapeCity.Documents.Excel.Drawing.OOModels.MultiLevelStringReference;
