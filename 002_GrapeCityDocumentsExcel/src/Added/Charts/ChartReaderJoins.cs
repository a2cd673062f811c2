// The chart part reader (ChartXmlReader*.cs, staged in staging.chartreader.props) names the chart
// model's classes by other names; these are the ones the model declares (by the element each reads
// and the model field each fills):
global using ColorChoice2 = GrapeCity.Documents.Excel.Drawing.OOModels.ColorReference;
global using DataPointElement = GrapeCity.Documents.Excel.Drawing.OOModels.DataPoint;
global using DoubleValue = GrapeCity.Documents.Excel.Drawing.OOModels.ffz;
global using SeriesFormatElement = GrapeCity.Documents.Excel.Drawing.OOModels.fji;
global using Scaling = GrapeCity.Documents.Excel.Drawing.OOModels.flr;
global using TickSkip = GrapeCity.Documents.Excel.Drawing.OOModels.flc;
global using UnitValue = GrapeCity.Documents.Excel.Drawing.OOModels.flf;
global using DataLabel = GrapeCity.Documents.Excel.Drawing.OOModels.fic;
global using LabelOffset = GrapeCity.Documents.Excel.Drawing.OOModels.fls;
global using LineSpacing = GrapeCity.Documents.Excel.Drawing.OOModels.gae;
global using ChartLayout = GrapeCity.Documents.Excel.Drawing.OOModels.fha;
global using TrendlineTypeElement = GrapeCity.Documents.Excel.Drawing.OOModels.fik;
global using TrendlineOrderElement = GrapeCity.Documents.Excel.Drawing.OOModels.fil;
global using TrendlinePeriodElement = GrapeCity.Documents.Excel.Drawing.OOModels.fim;
global using TrendlineLabelElement = GrapeCity.Documents.Excel.Drawing.OOModels.fin;
global using ErrorBarTypeElement = GrapeCity.Documents.Excel.Drawing.OOModels.fis;
global using ErrorDirectionElement = GrapeCity.Documents.Excel.Drawing.OOModels.fiq;
global using ErrorValueTypeElement = GrapeCity.Documents.Excel.Drawing.OOModels.fiu;
global using TextAlignmentElement = GrapeCity.Documents.Excel.Drawing.OOModels.fhy;
global using DisplayUnits = GrapeCity.Documents.Excel.Drawing.OOModels.fln;
global using DataLabelPositionElement = GrapeCity.Documents.Excel.Drawing.OOModels.DataLabelPositionValue;
global using DataTableSettings = GrapeCity.Documents.Excel.Drawing.OOModels.DataTableModel;
global using NonVisualConnectorProps = GrapeCity.Documents.Excel.Drawing.OOModels.ConnectorNonVisualData;
global using NonVisualGraphicFrameProps = GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameNonVisualData;
global using View3D = GrapeCity.Documents.Excel.Drawing.OOModels.fhh;
global using RotationXElement = GrapeCity.Documents.Excel.Drawing.OOModels.fhc;
global using HeightPercentElement = GrapeCity.Documents.Excel.Drawing.OOModels.fhd;
global using RotationYElement = GrapeCity.Documents.Excel.Drawing.OOModels.fhe;
global using DepthPercentElement = GrapeCity.Documents.Excel.Drawing.OOModels.fhf;
global using PerspectiveElement = GrapeCity.Documents.Excel.Drawing.OOModels.fhg;
