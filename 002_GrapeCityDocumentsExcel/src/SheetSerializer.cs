/*
 * Serializes one worksheet into a JSON sheet object through a streaming JsonWriter2. WriteSheet
 * drives the process. It first measures the used extent and widens it by merged regions, then
 * writes scalar sheet settings and header data, recursing into linked header sheets. Defined
 * names, cell data with style ranges, and columns and rows follow, then optional blocks such as
 * conditional formats, tables, comments, outlines, pivot tables, floating objects, slicers, print
 * info and report-only properties. Setter-only properties store options and a resolver in private
 * fields before writing starts. Pivot tables go through a chain of helpers, from WritePivotTable
 * down to the nested filter writers, all appending to the same writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.Core;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
internal partial class SheetSerializer
{
/// <summary>
/// JSON key names for sheet properties. WriteSheet writes these same names as inline string
/// literals, so renaming a key here does not change the text WriteSheet emits; both places must be
/// kept in step.
/// </summary>
private const string NameKey = "name";

private const string IsSelectedKey = "isSelected";

private const string IndexKey = "index";

private const string OrderKey = "order";

private const string DataKey = "data";

private const string DataTableKey = "dataTable";

private const string ValueKey = "value";

private const string TagKey = "tag";

private const string FormulaKey = "formula";

private const string ColumnDataArrayKey = "columnDataArray";

private const string RowDataArrayKey = "rowDataArray";

private const string SheetTypeKey = "sheetType";

private const string TypeKey = "type";

private const string ColumnsKey = "columns";

private const string RowsKey = "rows";

private const string StyleKey = "style";

private const string AllowCellOverflowKey = "allowCellOverflow";

private const string DefaultDataNodeKey = "defaultDataNode";

private const string NamedStylesKey = "namedStyles";

private const string AutoMergeRangeInfosKey = "autoMergeRangeInfos";

private const string ValidationsKey = "validations";

private const string SizeKey = "size";

private const string SpansKey = "spans";

private const string GridlineKey = "gridline";

private const string ShowHorizontalGridlineKey = "showHorizontalGridline";

private const string ShowVerticalGridlineKey = "showVerticalGridline";

private const string SheetTabColorKey = "sheetTabColor";

private const string ConditionalFormatsKey = "conditionalFormats";

private const string TablesKey = "tables";

private const string DefaultDataValidatorKey = "DefaultDataValidator";

private const string CommentsKey = "comments";

private const string ThemeKey = "theme";

private const string NamesKey = "names";

private const string RowFilterKey = "rowFilter";

private const string AutoGenerateColumnsKey = "autoGenerateColumns";

private const string ColHeaderAutoTextKey = "colHeaderAutoText";

private const string FrozenRowCountKey = "frozenRowCount";

private const string FrozenColCountKey = "frozenColCount";

private const string ShowRowOutlineKey = "showRowOutline";

private const string ShowColumnOutlineKey = "showColumnOutline";

private const string RowOutlinesKey = "rowOutlines";

private const string ColumnOutlinesKey = "columnOutlines";

private const string SlicersKey = "slicers";

private const string ShowFormulasKey = "showFormulas";

private const string ShowZerosKey = "showZeros";

private const string CellStatesKey = "cellStates";

private const string StatesKey = "states";

private const string RowKey = "row";

private const string ColumnKey = "column";

private const string FrozenTrailingRowStickToEdgeKey = "frozenTrailingRowStickToEdge";

private const string FrozenTrailingColumnStickToEdgeKey = "frozenTrailingColumnStickToEdge";

/// <summary>
/// Keys shared with other serializers, mostly for report (template) sheets, whose extra properties
/// WriteSheet writes after closing the inner template object.
/// </summary>
internal const string BackgroundImageKey = "backgroundImage";

internal const string BackgroundImageLayoutKey = "backgroundImageLayout";

internal const string TemplateKey = "template";

internal const string ReportNameKey = "reportName";

internal const string RenderModeKey = "renderMode";

internal const string DirtyStyleKey = "dirtyStyle";

internal const string ParameterKey = "parameter";

internal const string ParameterUiKey = "parameterUI";

internal const string PrintAllPagesKey = "printAllPages";

internal const string ShowHiddenRowColKey = "showHiddenRowCol";

internal const string HiddenRowColStyleKey = "hiddenRowColStyle";

/// <summary>
/// Raw JSON written as a report sheet's dirtyStyle when the sheet has no CachedKey. WriteSheet
/// repeats this literal inline, so a change here must be copied there as well.
/// </summary>
internal const string DefaultDirtyStyleJson = "{\"vAlign\":0,\"decoration\":{\"cornerFold\":{\"size\":6,\"position\":1,\"color\":\"#FF3D00\"}}}";

private Dictionary<string, StyleReference> nodeDataMap;

private SaveOptions2 importOptions;

/// <summary>
/// May be null. WriteSheet checks it before reading ShowFooter and passes it unchanged to
/// ShapeSerializer.WriteShapes.
/// </summary>
private ViewOptions2 exportOptions;

private ReferenceResolver chartSource;

public string ThemeName;

public RangeMap<string> ExtraValues;

/// <summary>
/// Setter-only; the assigned value is kept in importOptions.
/// </summary>
public SaveOptions2 ColorTheme
{
set
{
this.importOptions = value;
}
}

public ViewOptions2 ExportOptions
{
set
{
this.exportOptions = value;
}
}

public ReferenceResolver ChartSource
{
set
{
this.chartSource = value;
}
}

/// <summary>
/// Top-level entry point. Passing a null string cache makes WriteSheet dispose the writer when it
/// finishes, so a writer serves exactly one Write call.
/// </summary>
internal void Write(Worksheet3 worksheet, JsonWriter2 writer)
{
this.WriteSheet(worksheet, writer, null);
}

/// <summary>
/// Recursive for row/column header data, where it is called with the header cell map as the string
/// cache; the top level passes null from Write. Writes one complete sheet object; at the top level it
/// disposes the writer at the end, so a writer cannot be reused after that call.
/// </summary>
internal void WriteSheet(Worksheet3 worksheet, JsonWriter2 writer, StringCache stringCache)
{
// The as-cast needs a Worksheet2. Any other Worksheet3 gives null here, and the next line then
// throws.
Worksheet2 sheet = worksheet as Worksheet2;
this.FlushPendingLayout(sheet);
// The final true argument differs from GetMaxRowColumn, which passes false. maxRow and maxColumn
// keep the raw extent, while rowCount and columnCount may be widened below.
Tuple<int, int> usedRange = sheet.GetPrintMargins(this.IsTabularLayoutSet(), this.ShouldWriteSourceRanges(sheet), this.IsLayoutOverridden(), true);
int maxRow = usedRange.Item1;
int maxColumn = usedRange.Item2;
int rowCount = maxRow;
int columnCount = maxColumn;
// Outside tabular layout, merged regions can reach past the used range, so each count takes the
// larger value. Example: a used range of 10 rows and a merge extent of 15 gives rowCount 15, while
// maxRow stays 10 and is what WriteSheetData and WriteRows receive.
if (!this.IsTabularLayoutSet())
{
Tuple<int, int> mergeExtent = sheet.GetMergeExtent();
rowCount = Math.Max(rowCount, mergeExtent.Item1);
columnCount = Math.Max(columnCount, mergeExtent.Item2);
}
// Attachments are collected only when the Alignments model count is positive. The same test near
// the end decides whether the attachments block is written, and attachments.f is passed to
// WriteSheetData in between.
JObjectNode attachments = new JObjectNode();
if (sheet.Alignments.e.Model.k > 0)
{
attachments.CollectAttachments(sheet.Alignments, null);
}
// Logs the counts after merge widening, which are the values written as rowCount and columnCount.
LoggerExtensions.LogDebug(SheetSerializer.logger, string.Concat(new string[]
{
"MaxRowColumnCount of sheet[",
sheet.Name,
"]: row[",
rowCount.ToString(),
"], column[",
columnCount.ToString(),
"]"
}), Array.Empty<object>());
// Opens the sheet object. For a report sheet, an inner template object is opened as well, and it
// is closed by the matching test near the end before reportName is written.
writer.WriteStartObject();
if (sheet.OutlineLevel == 3) // a report (template) sheet, as WorksheetPart tests it
{
writer.WritePropertyName("template");
writer.WriteStartObject();
}
writer.WriteProperty("name", sheet.Name);
writer.WriteProperty("isSelected", sheet.SheetView.l);
writer.WriteProperty("rowCount", rowCount);
writer.WriteProperty("columnCount", columnCount);
// Always written as true, whatever the sheet state.
writer.WriteProperty("allowCellOverflow", true);
if (sheet.Book.IsCalculating)
{
writer.WriteProperty("colHeaderAutoText", 1);
}
if (sheet.Tag != null)
{
SheetSerializer.WriteTag(writer, sheet.Tag);
}
if (sheet.ColumnOptions.d != null)
{
SheetSerializer.WriteAltText(writer, sheet.ColumnOptions.d);
}
// A tab color whose Kind is 0 is treated as unset, and no sheetTabColor key is written.
ThemeColor2 tabColor = sheet.Protection.Sheet;
if (tabColor.Kind != 0)
{
StyleConverter3.WriteColor(sheet.Book, "sheetTabColor", tabColor, writer, false, true, false);
}
this.WriteSheetProtection(sheet, writer);
// Header visibility flags are written only when false, so a visible header produces no key.
if (!sheet.SheetView.ShowRowHeaders)
{
writer.WriteProperty("rowHeaderVisible", sheet.SheetView.ShowRowHeaders);
}
if (!sheet.SheetView.ShowColumnHeaders)
{
writer.WriteProperty("colHeaderVisible", sheet.SheetView.ShowColumnHeaders);
}
if (sheet.IntOption1 != null)
{
writer.WriteProperty("rowHeaderColCount", sheet.IntOption1.Value);
}
if (sheet.IntOption2 != null)
{
writer.WriteProperty("colHeaderRowCount", sheet.IntOption2.Value);
}
IReadOnlyDictionary<IntPoint, string> headerMap = JObjectNode.e;
// A linked previous sheet takes precedence over the raw TextOption1 JSON. The recursive call
// writes a complete nested sheet object as the rowHeaderData value.
if (sheet.PreviousSheet != null)
{
writer.WritePropertyName("rowHeaderData");
// The non-null cache argument marks this as a nested call, so the inner WriteSheet does not
// dispose the shared writer.
this.WriteSheet(sheet.PreviousSheet, writer, headerMap);
writer.WriteEmptyProperty();
}
else if (!string.IsNullOrEmpty(sheet.TextOption1))
{
writer.WritePropertyName("rowHeaderData");
writer.WriteRaw(sheet.TextOption1);
writer.WriteEmptyProperty();
}
// Column header data comes from a linked next sheet if there is one. Otherwise it comes from
// TextOption2, possibly merged with header values from the cell formats.
if (sheet.NextSheet != null)
{
writer.WritePropertyName("colHeaderData");
this.WriteSheet(sheet.NextSheet, writer, headerMap);
writer.WriteEmptyProperty();
}
else
{
CalcOperand headerCells = sheet.CellFormats.g.Model.av();
string text = null;
// text stays null, and nothing is written, when TextOption2 is empty and headerCells.j is true.
if (!string.IsNullOrEmpty(sheet.TextOption2) || !headerCells.j)
{
// When headerCells.j is set, or the export options hide the footer, TextOption2 is passed through
// unchanged without parsing.
if (headerCells.j || (this.exportOptions != null && !this.exportOptions.ShowFooter))
{
if (sheet.TextOption2 != null)
{
text = sheet.TextOption2;
}
}
else
{
// TextOption2 is parsed as a JSON object. If it holds an array or a scalar, the cast throws.
JObject jobject = (sheet.TextOption2 != null) ? ((JObject)JsonConvert.DeserializeObject(sheet.TextOption2)) : null;
JToken jtoken = (jobject != null && jobject["dataTable"] != null) ? jobject["dataTable"] : null;
if (jtoken != null)
{
// Existing dataTable: header texts from row 0 of the cell formats are merged into row key "0". If
// that row is missing, it is created first.
JToken firstRow = jtoken["0"];
if (firstRow == null)
{
firstRow = new JObject();
((JObject)jtoken).Add(new JProperty("0", firstRow));
}
foreach (CellRun run in headerCells)
{
// run.d is exclusive. Example: a run from 2 to 4 visits columns 2 and 3, and non-empty text at
// column 3 sets dataTable["0"]["3"]["value"], replacing any earlier value there.
for (int column = run.ivk; column < run.d; column++)
{
string headerText = sheet.CellFormats.g.GetCellValue(0, column).h;
if (!string.IsNullOrEmpty(headerText))
{
if (firstRow[column.ToString()] != null)
{
firstRow[column.ToString()]["value"] = headerText;
}
else
{
((JObject)firstRow).Add(new JProperty(column.ToString(), new JObject(new object[]
{
new JProperty("value", headerText)
})));
}
}
}
}
}
else
{
// No dataTable yet: one is built by BuildPivotCacheJson and added. A new root object is created if
// TextOption2 was null.
JToken headerTable = this.BuildPivotCacheJson(sheet);
if (jobject == null)
{
jobject = new JObject();
}
jobject.Add(new JProperty("dataTable", headerTable));
}
// Re-serialized, so colHeaderData carries the merged object and not the original string.
text = JsonConvert.SerializeObject(jobject);
}
if (!string.IsNullOrEmpty(text))
{
writer.WritePropertyName("colHeaderData");
writer.WriteRaw(text);
writer.WriteEmptyProperty();
}
}
}
// Each stored header string is written with WriteRaw, so its text becomes the property value
// exactly as stored.
if (!string.IsNullOrEmpty(sheet.TextOption3))
{
writer.WritePropertyName("rowHeaderSpan");
writer.WriteRaw(sheet.TextOption3);
writer.WriteEmptyProperty();
}
if (!string.IsNullOrEmpty(sheet.TextOption4))
{
writer.WritePropertyName("colHeaderSpan");
writer.WriteRaw(sheet.TextOption4);
writer.WriteEmptyProperty();
}
if (!string.IsNullOrEmpty(sheet.TextOption5))
{
writer.WritePropertyName("rowHeaderColInfos");
writer.WriteRaw(sheet.TextOption5);
writer.WriteEmptyProperty();
}
if (!string.IsNullOrEmpty(sheet.TextOption6))
{
writer.WritePropertyName("colHeaderRowInfos");
writer.WriteRaw(sheet.TextOption6);
writer.WriteEmptyProperty();
}
// Header auto-text options are written only when the nullable value is set. colHeaderAutoText may
// already have been written above while the book was calculating.
if (sheet.IntOption3 != null)
{
writer.WriteProperty("rowHeaderAutoText", sheet.IntOption3.Value);
}
if (sheet.IntOption5 != null)
{
writer.WriteProperty("colHeaderAutoText", sheet.IntOption5.Value);
}
if (sheet.IntOption4 != null)
{
writer.WriteProperty("rowHeaderAutoTextIndex", sheet.IntOption4.Value);
}
if (sheet.IntOption6 != null)
{
writer.WriteProperty("colHeaderAutoTextIndex", sheet.IntOption6.Value);
}
if (sheet.SheetView.ShowFormulas)
{
writer.WriteProperty("showFormulas", true);
}
this.WriteSelection(sheet, writer);
this.WriteGridlines(sheet, writer);
// Sheet-scoped defined names are written through the workbook serializer into this sheet's own
// names property.
writer.WritePropertyName("names");
WorkbookJsonSerializer.WriteDefinedNames(sheet.Data.dl.ek, writer);
writer.WriteEmptyProperty();
// The style id map and style list built here are used by the data, validation and named-style
// writers, so they must exist before any of those run.
RangeMap<int> styleIds = CollectStyles(sheet, out List<CellFormat4> styles);
writer.WritePropertyName("data");
ReferenceSet references = new ReferenceSet();
// Style ranges are gathered separately for cells, rows and columns, each using the merge-widened
// rowCount and columnCount.
references.First = this.CollectStyleRanges(sheet, styleIds, ReferenceTarget.Cell, rowCount, columnCount);
references.Second = this.CollectStyleRanges(sheet, styleIds, ReferenceTarget.Row, rowCount, columnCount);
references.Third = this.CollectStyleRanges(sheet, styleIds, ReferenceTarget.Column, rowCount, columnCount);
// Cell data receives maxRow and maxColumn, not the widened counts, together with the attachment
// map and the string cache. The cache is non-null only during header recursion.
this.WriteSheetData(sheet, maxRow, maxColumn, writer, references, styleIds, attachments.f, stringCache);
writer.WriteEmptyProperty();
// Tabular layout skips validations, named styles, the auto filter and spans.
if (!this.IsTabularLayoutSet())
{
writer.WritePropertyName("validations");
StyleConverter3.WriteDataValidations(sheet, writer, styles);
writer.WriteEmptyProperty();
writer.WritePropertyName("namedStyles");
StyleConverter3.WriteStyleRanges(sheet, references, writer, styles);
writer.WriteEmptyProperty();
this.WriteAutoFilter(sheet, writer);
writer.WritePropertyName("spans");
this.WriteRangeItems(sheet, writer, rowCount, columnCount);
writer.WriteEmptyProperty();
}
writer.WritePropertyName("columns");
// The column and row anchors produced here are later used to place comments and slicers, so
// columns and rows must be written before those blocks.
this.WriteColumns(sheet, writer, out AnchorCollection<double> columnAnchors);
writer.WriteEmptyProperty();
writer.WritePropertyName("rows");
this.WriteRows(sheet, maxRow, writer, out AnchorCollection<double> rowAnchors);
writer.WriteEmptyProperty();
if (!this.IsTabularLayoutSet())
{
SparklineSerializer.WriteSparklineGroups(sheet, writer);
if (sheet.PivotTables.bv.Count > 0)
{
writer.WritePropertyName("conditionalFormats");
try
{
// A formula error is rethrown as a new InvalidFormulaException whose message embeds the original
// message.
new ConditionalFormatReader().WriteRules(sheet, writer);
}
catch (InvalidFormulaException ex)
{
throw new InvalidFormulaException("The condition format's formula is invalid! [" + ex.Message + "]");
}
writer.WriteEmptyProperty();
// Raw states JSON is written only inside this branch, right after the conditional formats.
if (sheet.TextOption9 != null)
{
writer.WritePropertyName("states");
writer.WriteRaw(sheet.TextOption9);
writer.WriteEmptyProperty();
}
}
TableCollection2 tables = sheet.Tables;
if (tables.Tables.Count > 0)
{
writer.WritePropertyName("tables");
Reader.TableReader.WriteTables(sheet, tables, writer);
writer.WriteEmptyProperty();
}
LegacyCommentsSheet legacyComments = sheet.CellComments;
CommentsSheet comments = sheet.Sparklines;
// Comments are written if either the legacy comment store or the newer collection has entries.
// Each link of the legacy chain is null-checked before Count is read.
if ((legacyComments != null && legacyComments.bl != null && legacyComments.bl.g != null && legacyComments.bl.g.Count > 0) || (comments != null && comments.bn != null && comments.bn.Count > 0))
{
writer.WritePropertyName("comments");
writer.WriteStartArray();
CommentSerializer.WriteComments(sheet, writer, columnAnchors, rowAnchors);
writer.WriteEndArray();
writer.WriteEmptyProperty();
}
WriteThreadedComments(sheet, writer);
writer.WritePropertyName("theme");
// The workbook theme is written into every sheet object, not just once per book.
ThemeSerializer.WriteTheme(sheet.Book, writer);
writer.WriteEmptyProperty();
if (!sheet.ShowRowOutline)
{
writer.WriteProperty("showRowOutline", false);
}
if (!sheet.ShowColumnOutline)
{
writer.WriteProperty("showColumnOutline", false);
}
if (sheet.Rows != null && sheet.Rows.OutlineGroups != null && (sheet.Rows.OutlineGroups as List<RowOutline>).Count > 0)
{
writer.WritePropertyName("rowOutlines");
// The same OutlineReader helper writes row outlines when the flag is true and column outlines when
// it is false.
new OutlineReader().a(sheet, writer, true);
writer.WriteEmptyProperty();
}
if (sheet.Columns != null && sheet.Columns.OutlineGroups != null && (sheet.Columns.OutlineGroups as List<RowOutline>).Count > 0)
{
writer.WritePropertyName("columnOutlines");
new OutlineReader().a(sheet, writer, false);
writer.WriteEmptyProperty();
}
// A SelectedIndex of -1 means no outline column is selected, so no outlineColumnOptions key is
// written.
if (sheet.OutlineColumn != null && sheet.OutlineColumn.SelectedIndex != -1)
{
writer.WritePropertyName("outlineColumnOptions");
this.WriteExpandableColumn(sheet.OutlineColumn, writer);
writer.WriteEmptyProperty();
}
this.WriteSheetDefaults(sheet, writer);
}
if (!this.IsTabularLayoutSet() && sheet.Conditions.Tables.Count > 0)
{
this.WritePivotTables(sheet.Conditions.Tables, writer);
}
if (sheet.SheetView.Zoom != 100)
{
// Zoom is stored as a percentage and written as a factor. Example: 150 becomes 1.5. The default of
// 100 is omitted.
writer.WriteProperty("zoomFactor", (double)sheet.SheetView.Zoom * 0.01);
}
this.WriteFrozenPane(sheet, writer);
// Always written as the integer value of the sheet's visibility.
writer.WriteProperty("visible", (int)sheet.Visible);
if (!this.IsTabularLayoutSet())
{
// Only shapes accepted by ShapeFilters.Instance.IsGroup are walked. Each one that casts to fas has
// its drawings gathered into the chart and picture lists.
IEnumerable<Shape2> shapes = sheet.Shapes.Where(ShapeFilters.Instance.IsGroup);
List<PictureShape> pictures = new List<PictureShape>();
List<ChartShape> charts = new List<ChartShape>();
if (shapes.Any<Shape2>())
{
foreach (Shape2 shape in shapes)
{
fas group = shape as fas;
if (group != null)
{
this.CollectDrawingShapes(group, charts, pictures);
}
}
}
// Entries in nameList are emitted with WriteRawValue. A raw comma goes before every entry except
// the first, and flag records whether the first has been written yet.
if (((Worksheet2)worksheet).nameList.Count > 0)
{
writer.WritePropertyName("floatingObjects");
writer.WriteStartArray();
bool flag = false;
foreach (string value in ((Worksheet2)worksheet).nameList)
{
if (flag)
{
writer.WriteRawValue(",");
}
else
{
flag = true;
}
writer.WriteRawValue(value);
}
writer.WriteEndArray();
writer.WriteEmptyProperty();
}
ShapeSerializer.WriteShapes(sheet, writer, this.exportOptions);
SlicerList sheetSlicers = sheet.Outlines.qa;
ShapeList sheetShapes = sheet.Merges.qj;
// Each slicer is paired with the first cache whose Name matches its CacheName, and each shape with
// the first drawing whose FieldName matches qm. Entries without a match are dropped, and the
// slicers block is written only when at least one pair exists.
if (sheetSlicers.Count > 0 || sheetShapes.Count > 0)
{
SlicerList slicers = new SlicerList(sheet.Book);
ShapeList shapeList = new ShapeList();
List<SlicerCache3> slicerCaches = new List<SlicerCache3>();
List<SlicerCache4> shapeCaches = new List<SlicerCache4>();
foreach (Slicer3 slicer in sheetSlicers)
{
foreach (ISlicerCache2 cacheItem in ((SlicerCacheStore)(object)sheet.Book.Charts).pv)
{
SlicerCache3 slicerCache = cacheItem as SlicerCache3;
if (slicerCache != null && slicer.CacheName == slicerCache.Name)
{
slicers.Add(slicer);
slicerCaches.Add(slicerCache);
break;
}
}
}
foreach (IShape2 shapeItem in sheetShapes)
{
foreach (DrawingObject drawingObject in sheet.Book.Pictures.qe)
{
SlicerCache4 shapeCache = drawingObject as SlicerCache4;
if (shapeCache != null && shapeItem.qm == shapeCache.FieldName)
{
shapeList.Add(shapeItem);
shapeCaches.Add(shapeCache);
break;
}
}
}
if (slicers.Count > 0 || shapeList.Count > 0)
{
writer.WritePropertyName("slicers");
new SlicerSerializer().WriteSlicers(sheet, slicers, slicerCaches, sheetShapes, shapeCaches, writer, columnAnchors, rowAnchors);
writer.WriteEmptyProperty();
}
}
}
AutoMergeRangeJson.WriteAutoMergeRanges(sheet, writer);
CellStateJson.WriteCellStates(sheet, writer);
if (this.IsLayoutUnrestricted())
{
WriteSharedFormulas(sheet, writer);
}
PageSetupSerializer.WritePrintInfo(sheet, writer);
// sheetAreaOffset contains only the offsets that are set. Example: with only DoubleOption2 set,
// the object holds just top.
if (sheet.DoubleOption1 != null || sheet.DoubleOption2 != null)
{
writer.WritePropertyName("sheetAreaOffset");
writer.WriteStartObject();
if (sheet.DoubleOption1 != null)
{
writer.WriteProperty("left", sheet.DoubleOption1.Value);
}
if (sheet.DoubleOption2 != null)
{
writer.WriteProperty("top", sheet.DoubleOption2.Value);
}
writer.WriteEndObject();
writer.WriteEmptyProperty();
}
if (sheet.imageData != null)
{
writer.WritePropertyName("backgroundImage");
writer.WriteStartObject();
if (sheet.imageData.Kind != null)
{
// Only None and Repeat produce a layout value. Other modes write no layout key.
RepeatMode layout = sheet.imageData.Kind.Value;
if (layout == RepeatMode.None)
{
writer.WriteProperty("layout", "none");
}
else if (layout == RepeatMode.Repeat)
{
writer.WriteProperty("layout", "repeat");
}
}
if (sheet.imageData.HasAlpha != null)
{
writer.WriteProperty("fitScreenDPI", sheet.imageData.HasAlpha.Value);
}
// A Uri takes precedence over embedded bytes. The bytes are converted to a data URI using the
// stored image format.
if (!string.IsNullOrEmpty(sheet.imageData.Uri))
{
writer.WriteProperty("src", sheet.imageData.Uri);
}
else if (sheet.imageData.ImageInfo != null && sheet.imageData.ImageInfo.Data != null)
{
writer.WriteProperty("src", ImageDataUris.ToDataUri(sheet.imageData.ImageInfo.Data, sheet.imageData.ImageInfo.Format));
}
writer.WriteEndObject();
writer.WriteEmptyProperty();
}
if (!sheet.SheetView.ShowScrollBars)
{
writer.WriteProperty("showZeros", false);
}
if (!sheet.AutoGenerateColumns)
{
writer.WriteProperty("autoGenerateColumns", false);
}
if (sheet.IntOption7 != null)
{
writer.WritePropertyName("shapeCollectionOption");
writer.WriteStartObject();
writer.WriteProperty("snapMode", sheet.IntOption7);
writer.WriteEndObject();
}
// Only string-valued extra properties are written, as raw JSON. The key templateLossless is
// renamed to templateSetting.
foreach (KeyValuePair<string, object> keyValuePair in sheet.ExtraProperties)
{
if (keyValuePair.Value is string)
{
if (keyValuePair.Key.Equals("templateLossless"))
{
writer.WritePropertyName("templateSetting");
}
else
{
writer.WritePropertyName(keyValuePair.Key);
}
writer.WriteRaw(keyValuePair.Value as string);
writer.WriteEmptyProperty();
}
}
RangeMap<int> defaultData = sheet.PageSetup.cg_.e.Model;
// Default cell data is written only when the PageSetup model exists and its l flag is false. It
// uses the widened counts.
if (defaultData != null && !defaultData.l)
{
writer.WritePropertyName("defaultData");
WriteCells(sheet, rowCount, columnCount, writer);
}
if (sheet.Alignments.e.Model.k > 0)
{
writer.WritePropertyName("attachments");
SheetSerializer.WriteAttachments(writer, attachments);
}
if (sheet.SheetView.RightToLeft)
{
writer.WriteProperty("rightToLeft", true);
}
if (sheet.ReadOrder != 0)
{
writer.WriteProperty("type", (int)sheet.ReadOrder);
}
// Closes the inner template object opened at the start. The report properties that follow sit
// beside template, and name is written a second time at this outer level.
if (sheet.OutlineLevel == 3) // a report (template) sheet, as WorksheetPart tests it
{
writer.WriteEndObject();
writer.WriteProperty("reportName", sheet.DisplayPrefix);
writer.WriteProperty("name", sheet.Name);
writer.WriteProperty("renderMode", sheet.CalcState.ToString());
writer.WritePropertyName("dirtyStyle");
// An empty CachedKey falls back to the same literal as DefaultDirtyStyleJson.
if (string.IsNullOrEmpty(sheet.CachedKey))
{
writer.WriteRaw("{\"vAlign\":0,\"decoration\":{\"cornerFold\":{\"size\":6,\"position\":1,\"color\":\"#FF3D00\"}}}");
}
else
{
writer.WriteRaw(sheet.CachedKey);
}
writer.WriteEmptyProperty();
if (!string.IsNullOrEmpty(sheet.TextOption11))
{
writer.WritePropertyName("parameter");
writer.WriteRaw(sheet.TextOption11);
writer.WriteEmptyProperty();
}
if (!string.IsNullOrEmpty(sheet.TextOption12))
{
writer.WritePropertyName("parameterUI");
writer.WriteRaw(sheet.TextOption12);
writer.WriteEmptyProperty();
}
if (sheet.IsDirty)
{
writer.WriteProperty("printAllPages", sheet.IsDirty);
}
// The hidden row and column style needs both a Format and an Extension. The format is wrapped in a
// new CellFormatState so the shared style-entry writer can take it.
if (sheet.DataProvider.Format != null && sheet.DataProvider.Extension != null)
{
writer.WritePropertyName("hiddenRowColStyle");
CellFormatState entry = new CellFormatState
{
Format = sheet.DataProvider.Format
};
StyleConverter3.WriteStyleEntry(sheet.Book, entry, writer, null, sheet.DataProvider.Extension);
writer.WriteEmptyProperty();
}
if (sheet.IsLoading)
{
writer.WriteProperty("showHiddenRowCol", sheet.IsLoading);
}
}
// index and order are written after any template block. order is the sheet's position from IndexOf
// in SheetTabs2, looked up separately from Index.
writer.WriteProperty("index", sheet.Index);
writer.WriteProperty("order", sheet.Book.SheetTabs2.IndexOf(sheet));
// sheetType is omitted for level 0 and is 3 for report sheets.
if (sheet.OutlineLevel != 0)
{
writer.WriteProperty("sheetType", sheet.OutlineLevel);
}
writer.WriteEndObject();
// Called after the sheet object is closed, so it runs only once the whole sheet has been written.
sheet.ResetPendingNames();
// Only the top-level call, with a null cache, disposes the writer. Nested header calls leave it
// open for the enclosing object.
if (stringCache == null)
{
writer.Dispose();
}
}

private void GetMaxRowColumn(Worksheet2 sheet, out int maxRow, out int maxColumn)
{
Tuple<int, int> usedRange = sheet.GetPrintMargins(this.IsTabularLayoutSet(), this.ShouldWriteSourceRanges(sheet), this.IsLayoutOverridden(), false);
maxRow = usedRange.Item1;
maxColumn = usedRange.Item2;
}

/// <summary>
/// Entries with null values are skipped together with their key, so WriteAttachment's null branch
/// is never reached from this loop.
/// </summary>
private static void WriteAttachments(JsonWriter2 writer, JObjectNode attachments)
{
writer.WriteStartObject();
foreach (KeyValuePair<string, AttachmentData2> keyValuePair in attachments.d)
{
if (keyValuePair.Value != null)
{
writer.WritePropertyName(keyValuePair.Key);
SheetSerializer.WriteAttachment(writer, keyValuePair.Value);
}
}
writer.WriteEndObject();
}

/// <summary>
/// Writes JSON null for a missing attachment. Otherwise each of type, name and dataUrl appears only
/// when set.
/// </summary>
private static void WriteAttachment(JsonWriter2 writer, AttachmentData2 attachment)
{
if (attachment == null)
{
writer.WriteNull();
return;
}
writer.WriteStartObject();
if (attachment.f != null)
{
writer.WriteProperty("type", attachment.f);
}
if (attachment.e != null)
{
writer.WriteProperty("name", attachment.e);
}
if (attachment.d != null)
{
writer.WriteProperty("dataUrl", attachment.d);
}
writer.WriteEndObject();
}

/// <summary>
/// Writes the pivotTables array in collection order, with one object per table.
/// </summary>
private void WritePivotTables(ObjectCollection<PivotTableModel> pivotTables, JsonWriter2 writer)
{
writer.WritePropertyName("pivotTables");
writer.WriteStartArray();
foreach (PivotTableModel pivotTable in pivotTables)
{
this.WritePivotTable(pivotTable, writer);
}
writer.WriteEndArray();
writer.WriteEmptyProperty();
}

private void WritePivotTable(PivotTableModel pivotTable, JsonWriter2 writer)
{
// For a deferred table, its Snapshot is written in place of the live model. Later lines still read
// sourceRef and Definition from the pivotTable argument itself.
PivotTableModel model = pivotTable;
if (pivotTable.IsDeferred)
{
model = model.Snapshot;
}
writer.WriteStartObject();
writer.WriteProperty("cacheId", model.SheetIndex);
writer.WriteProperty("name", model.customListName);
// An empty sourceRef is written as the style name PivotStyleLight0.
if (string.IsNullOrEmpty(model.sourceRef))
{
writer.WriteProperty("styleName", "PivotStyleLight0");
}
else
{
writer.WriteProperty("styleName", model.sourceRef);
}
writer.WriteProperty("ref", model.DataRange.ToString());
writer.WriteProperty("firstHeaderRow", model.PageSpan);
writer.WriteProperty("firstDataRow", model.RowLabelWidth);
writer.WriteProperty("firstDataCol", model.ColLabelHeight);
writer.WriteProperty("rowPageCount", model.RowNestingDepth);
writer.WriteProperty("colPageCount", model.GridDepth);
// From here on, most flags and counts are written only under a condition, either when false or
// when true and positive. Each writes the tested field's value or a fixed literal.
if (!model.showRowHeaders)
{
writer.WriteProperty("applyAlignmentFormats", model.showRowHeaders);
}
if (!model.showColHeaders)
{
writer.WriteProperty("applyBorderFormats", model.showColHeaders);
}
if (!model.showRowGrand)
{
writer.WriteProperty("applyFontFormats", model.showRowGrand);
}
if (!model.showColGrand)
{
writer.WriteProperty("applyNumberFormats", model.showColGrand);
}
if (!model.showFilters)
{
writer.WriteProperty("applyPatternFormats", model.showFilters);
}
if (model.showSubtotals)
{
writer.WriteProperty("applyWidthHeightFormats", model.showSubtotals);
}
if (model.compactLayout)
{
writer.WriteProperty("asteriskTotals", model.compactLayout);
}
writer.WriteProperty("dataCaption", model.valuesFieldName);
// The caption is omitted when it equals "Grand Total".
if (!"Grand Total".Equals(model.errorCaption))
{
writer.WriteProperty("grandTotalCaption", model.errorCaption);
}
if (model.DataCaption != null)
{
writer.WriteProperty("errorCaption", model.DataCaption);
}
if (model.IsRowOrientation)
{
writer.WriteProperty("showError", model.IsRowOrientation);
}
if (model.ValuesLabel != null)
{
writer.WriteProperty("missingCaption", model.ValuesLabel);
}
if (!model.IsColOrientation)
{
writer.WriteProperty("showMissing", false);
}
if (model.refreshOnOpenCount > 0)
{
writer.WriteProperty("updatedVersion", model.refreshOnOpenCount);
}
// Written only when positive and no greater than maxRowCount. Example: 3 with a maxRowCount of 6
// is written, while 7 with 6 is not.
if (model.pageColumns > 0 && model.pageColumns <= model.maxRowCount)
{
writer.WriteProperty("minRefreshableVersion", model.pageColumns);
}
if (model.showOutline)
{
writer.WriteProperty("printDrill", true);
}
if (!model.allowSort)
{
writer.WriteProperty("showDrill", false);
}
if (!model.allowRefresh)
{
writer.WriteProperty("showDataTips", false);
}
if (!model.fillLabels)
{
writer.WriteProperty("enableDrill", false);
}
if (!model.showCompact)
{
writer.WriteProperty("preserveFormatting", false);
}
if (model.autoRefresh)
{
writer.WriteProperty("useAutoFormatting", true);
}
if (model.PageSize > 0)
{
writer.WriteProperty("pageWrap", model.PageSize);
}
if (model.ShowGridLines)
{
writer.WriteProperty("pageOverThenDown", true);
}
if (!model.showDrillIndicators)
{
writer.WriteProperty("rowGrandTotals", false);
}
if (!model.showValuesAxis)
{
writer.WriteProperty("colGrandTotals", false);
}
if (model.rowGrandVisible)
{
writer.WriteProperty("itemPrintTitles", true);
}
if (model.saveData)
{
writer.WriteProperty("fieldPrintTitles", true);
}
if (!model.RowsHidden)
{
writer.WriteProperty("subtotalsOnTopDefault", false);
}
if (!model.ColsHidden)
{
writer.WriteProperty("enabledSubtotalsDefault", false);
}
if (model.DataHidden)
{
writer.WriteProperty("insertBlankRowDefault", true);
}
if (model.ShowPageField)
{
writer.WriteProperty("mergeItem", true);
}
if (model.maxRowCount > 0)
{
writer.WriteProperty("createdVersion", model.maxRowCount);
}
// A negative pageIndex is written as 127, and any other value as itself. Example: -1 gives an
// indent of 127, and 2 gives 2.
if (model.pageIndex < 0)
{
writer.WriteProperty("indent", 127);
}
else if (model.pageIndex >= 0)
{
writer.WriteProperty("indent", model.pageIndex);
}
if (model.dataFieldIndex > 0)
{
writer.WriteProperty("autoFormatId", model.dataFieldIndex);
}
if (model.valuesCaption != null)
{
writer.WriteProperty("colHeaderCaption", model.valuesCaption);
}
if (!model.isSingleData)
{
writer.WriteProperty("compact", false);
}
if (!model.hasGrandTotals)
{
writer.WriteProperty("compactData", false);
}
if (model.HasHiddenRow)
{
writer.WriteProperty("dataOnRows", true);
}
if (model.PageRowIndex > 0)
{
writer.WriteProperty("dataPosition", model.PageRowIndex);
}
if (model.mergeLabels)
{
writer.WriteProperty("disableFieldList", true);
}
if (model.repeatLabels)
{
writer.WriteProperty("editData", true);
}
if (!model.showErrorValues)
{
writer.WriteProperty("enableFieldProperties", false);
}
if (!model.showEmptyCells)
{
writer.WriteProperty("enableWizard", false);
}
if (model.pageOverThenDown)
{
writer.WriteProperty("gridDropZones", true);
}
if (model.printTitles)
{
writer.WriteProperty("immersive", true);
}
if (model.colGrandVisible)
{
writer.WriteProperty("mdxSubqueries", true);
}
if (!model.ShowButtons)
{
writer.WriteProperty("showHeaders", false);
}
if (model.showDataHeaders)
{
writer.WriteProperty("outline", true);
}
if (model.showEmptyRows)
{
writer.WriteProperty("outlineData", true);
}
// Written unconditionally, unlike most neighboring flags.
writer.WriteProperty("multipleFieldFilters", model.useCustomList);
if (model.pageFieldIndex > 0)
{
writer.WriteProperty("chartFormat", model.pageFieldIndex);
}
if (model.enableDrill)
{
writer.WriteProperty("fieldListSortAscending", true);
}
if (!model.autoFit)
{
writer.WriteProperty("customListSort", false);
}
if (model.rowHeaderText != null)
{
writer.WriteProperty("pageStyle", model.rowHeaderText);
}
if (model.showNumbers)
{
writer.WriteProperty("showColHeaders", true);
}
if (model.showDates)
{
writer.WriteProperty("showColStripes", true);
}
if (model.showNulls)
{
writer.WriteProperty("showLastColumn", true);
}
if (model.showMixed)
{
writer.WriteProperty("showRowHeaders", true);
}
if (model.showBlanks)
{
writer.WriteProperty("showRowStripes", true);
}
if (!string.IsNullOrEmpty(pivotTable.sourceRef) && !pivotTable.Definition.IsBuiltIn(pivotTable.sourceRef))
{
_ = pivotTable.Definition.vk.Source[pivotTable.sourceRef];
}
if (model.showTotals)
{
writer.WriteProperty("published", true);
}
if (model.drillCaption != null)
{
writer.WriteProperty("rowHeaderCaption", model.drillCaption);
}
if (!model.showFieldHeaders)
{
writer.WriteProperty("showCalcMbrs", false);
}
if (!model.showDataCaption)
{
writer.WriteProperty("showDataDropDown", false);
}
if (!model.allowFilter)
{
writer.WriteProperty("showDropZones", false);
}
if (!model.allowGroup)
{
writer.WriteProperty("showEmptyCol", false);
}
if (!model.allowLayout)
{
writer.WriteProperty("showEmptyRow", false);
}
if (!model.autoSize)
{
writer.WriteProperty("showItems", false);
}
if (!model.autoFormat)
{
writer.WriteProperty("showMemberPropertyTips", false);
}
if (!model.preserveFormatting)
{
writer.WriteProperty("showMultipleLabel", false);
}
if (model.showDrillDown)
{
writer.WriteProperty("subtotalHiddenItems", true);
}
if (model.name != null)
{
writer.WriteProperty("tag", model.name);
}
if (model.dataSourceName != null)
{
writer.WriteProperty("vacatedStyle", model.dataSourceName);
}
if (!model.showHeaders)
{
writer.WriteProperty("visualTotals", false);
}
if (model.showColTotals)
{
writer.WriteProperty("fillDownLabelsDefault", true);
}
if (model.showRowTotals)
{
writer.WriteProperty("hideValuesRow", true);
}
if (!string.IsNullOrEmpty(model.title))
{
writer.WriteProperty("altText", model.title);
}
if (!string.IsNullOrEmpty(model.altText))
{
writer.WriteProperty("altTextSummary", model.altText);
}
// The fields array is written only when fields exist. The column, row, page and data field helpers
// are always called.
if (model.fields.Count > 0)
{
this.WriteFields(model.fields, writer, model);
}
this.WriteColumnAndRowFields(model, writer);
this.WritePageFields(model.pageFields, writer);
this.WriteDataFields(model.dataFields, writer, model);
// The rowItems and columnItems arrays are opened and closed here, so both keys appear even if the
// helper writes no items.
writer.WritePropertyName("rowItems");
writer.WriteStartArray();
this.WritePivotItemIndexes(model.RowLabels, writer, model);
writer.WriteEndArray();
writer.WriteEmptyProperty();
writer.WritePropertyName("columnItems");
writer.WriteStartArray();
this.WritePivotItemIndexes(model.ColLabels, writer, model);
writer.WriteEndArray();
writer.WriteEmptyProperty();
// model.Host is cast with as, so a host that is not a Worksheet2 reaches the format writers as
// null.
this.WriteFormats(model.cellFormats, model.Host as Worksheet2, writer);
this.WritePivotConditionFormats(model.subtotalBlocks, model.Host as Worksheet2, writer);
if (model.filters.Count > 0)
{
this.WriteChartFormats(model.filters, writer);
}
this.WritePivotFilters(model.Renderer, writer);
// The stored views text is written raw, exactly as kept in caption.
if (model.caption != null)
{
writer.WritePropertyName("views");
writer.WriteRaw(model.caption);
writer.WriteEmptyProperty();
}
writer.WriteEndObject();
}

private void WritePivotFilters(PivotFilterList filters, JsonWriter2 writer)
{
// Returns without writing any key when the list is null or its count h is 0.
if (filters == null || filters.h == 0)
{
return;
}
writer.WritePropertyName("pivotFilters");
writer.WriteStartArray();
foreach (PivotFieldInfo filter in filters)
{
this.WritePivotFilter(filter, writer);
}
writer.WriteEndArray();
}

/// <summary>
/// Negative field, member property, id and hierarchy indexes mean unset and are omitted. evalOrder
/// and iMeasureFld are always written.
/// </summary>
private void WritePivotFilter(PivotFieldInfo filter, JsonWriter2 writer)
{
writer.WriteStartObject();
if (filter.Field >= 0)
{
writer.WriteProperty("fld", filter.Field);
}
if (filter.MemberPropertyField >= 0)
{
writer.WriteProperty("mpFld", filter.MemberPropertyField);
}
writer.WriteProperty("evalOrder", filter.EvalOrder);
if (filter.Id >= 0)
{
writer.WriteProperty("id", filter.Id);
}
if (filter.MeasureHierarchy >= 0)
{
writer.WriteProperty("iMeasureHier", filter.MeasureHierarchy);
}
writer.WriteProperty("iMeasureFld", filter.MeasureField);
if (filter.Name != null)
{
writer.WriteProperty("name", filter.Name);
}
if (filter.Description != null)
{
writer.WriteProperty("description", filter.Description);
}
if (filter.StringValue1 != null)
{
writer.WriteProperty("stringValue1", filter.StringValue1);
}
if (filter.StringValue2 != null)
{
writer.WriteProperty("stringValue2", filter.StringValue2);
}
// FilterTypeNames.f maps the kind to a pair, with Item1 written as conType and Item2 as operator.
// The same pair is reused as conType and compareType in the nested condition.
Tuple<int, int> typeCodes = FilterTypeNames.f(filter.Kind);
writer.WriteProperty("conType", typeCodes.Item1);
writer.WriteProperty("operator", typeCodes.Item2);
if (filter.AutoFilter != null)
{
SheetSerializer.WriteAutoFilter(filter, writer, typeCodes);
}
writer.WriteEndObject();
}

/// <summary>
/// Nests autoFilter, then a one-element filterItemMap array, then a one-element conditions array,
/// so each pivot filter carries exactly one condition.
/// </summary>
private static void WriteAutoFilter(PivotFieldInfo filter, JsonWriter2 writer, Tuple<int, int> typeCodes)
{
writer.WritePropertyName("autoFilter");
writer.WriteStartObject();
SheetSerializer.WriteFilterItemMap(filter, writer, typeCodes);
writer.WriteEndObject();
}

private static void WriteFilterItemMap(PivotFieldInfo filter, JsonWriter2 writer, Tuple<int, int> typeCodes)
{
writer.WritePropertyName("filterItemMap");
writer.WriteStartArray();
writer.WriteStartObject();
SheetSerializer.WriteFilterConditions(filter, writer, typeCodes);
writer.WriteEndObject();
writer.WriteEndArray();
}

private static void WriteFilterConditions(PivotFieldInfo filter, JsonWriter2 writer, Tuple<int, int> typeCodes)
{
writer.WritePropertyName("conditions");
writer.WriteStartArray();
writer.WriteStartObject();
writer.WriteProperty("conType", typeCodes.Item1);
writer.WriteProperty("compareType", typeCodes.Item2);
// Count, Sum and Percent kinds are written from a top filter only when exactly one item exists.
// type is 1 for top and -1 for bottom, and expected is the amount. Example: bottom 5 writes type
// -1 and expected 5.
if (filter.Kind == PivotFilterKind.Count || filter.Kind == PivotFilterKind.Sum || filter.Kind == PivotFilterKind.Percent)
{
if (filter.AutoFilter.Items != null && filter.AutoFilter.Items.Count == 1)
{
Top10Filter top10 = filter.AutoFilter.Items[0].Filter as Top10Filter;
int value = (top10.IsTop ? 1 : -1);
writer.WriteProperty("type", value);
writer.WriteProperty("expected", top10.Amount);
}
}
else
{
// Other kinds write item1 and item2 objects holding the stored string values, each only when that
// value is present.
if (filter.StringValue1 != null)
{
writer.WritePropertyName("item1");
writer.WriteStartObject();
if (filter.StringValue1 != null)
{
writer.WriteProperty("expected", filter.StringValue1);
}
writer.WriteEndObject();
}
if (filter.StringValue2 != null)
{
writer.WritePropertyName("item2");
writer.WriteStartObject();
if (filter.StringValue2 != null)
{
writer.WriteProperty("expected", filter.StringValue2);
}
writer.WriteEndObject();
}
}
writer.WriteEndObject();
writer.WriteEndArray();
}

/// <summary>
/// Each chart format becomes an object with chart, format and series, followed by its pivotArea,
/// which WritePivotArea writes with false as the flag.
/// </summary>
private void WriteChartFormats(List<PivotChartFormat> formats, JsonWriter2 writer)
{
writer.WritePropertyName("chartFormats");
writer.WriteStartArray();
foreach (PivotChartFormat format in formats)
{
writer.WriteStartObject();
writer.WriteProperty("chart", format.a);
writer.WriteProperty("format", format.b);
writer.WriteProperty("series", format.c);
writer.WritePropertyName("pivotArea");
WritePivotArea(format.d, writer, false);
writer.WriteEmptyProperty();
writer.WriteEndObject();
}
writer.WriteEndArray();
writer.WriteEmptyProperty();
}
}
}
