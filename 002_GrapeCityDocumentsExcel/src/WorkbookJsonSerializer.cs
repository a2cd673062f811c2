/*
 * Converts a spreadsheet document to and from a JSON workbook layout. WriteWorkbook streams
 * workbook settings, sheets, named styles, defined names, pivot and slicer caches, and custom
 * table, slicer, timeline and pivot styles through a JsonWriter2, leaving out most settings that
 * equal their defaults. ReadWorkbook walks the same keys with a JsonTokenReader, gathering styles,
 * pictures, comments, anchors, slicer placements and pivot caches into lists that FinishReading
 * applies in a fixed order once every sheet exists. The reader starts from the same defaults the
 * writer omits, so keys left out come back unchanged. The sheetsByIndex field carries sheet order
 * from ReadSheets to FinishReading, and the two option setters decide what gets written or kept.
 */
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Imaging;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Keeps per-instance state only in the two option fields and sheetsByIndex; every other helper
  /// works on the document, the writer or the reader passed to it, and many of them are static.
  /// </summary>
  internal class WorkbookJsonSerializer
  {
    private const string ReferenceStyleKey = "referenceStyle";
    private const string VersionKey = "version";
    private const string DefaultThemeVersionKey = "defaultThemeVersion";
    private const string SheetCountKey = "sheetCount";
    private const string SheetsKey = "sheets";
    private const string NamesKey = "names";
    /// <summary>
    /// Written as the "version" value when the document's own version text is null or empty.
    /// </summary>
    private const string DefaultVersion = "11.0.0";
    private const string NumbersFitModeKey = "numbersFitMode";
    /// <summary>
    /// ApplyNamedStyles and ApplyStyleRangesOfKind compare against the same "__b" text literally:
    /// styles named with it are not registered as named styles but are applied straight from the
    /// style pool.
    /// </summary>
    public const string InternalNamePrefix = "__b";
    private const string AllowDynamicArrayKey = "allowDynamicArray";
    private const string IterativeCalculationKey = "iterativeCalculation";
    private const string IterativeMaxIterationsKey = "iterativeCalculationMaximumIterations";
    private const string IterativeMaxChangeKey = "iterativeCalculationMaximumChange";
    private const string EnableAccessibilityKey = "enableAccessibility";
    private const string PivotAreaReferenceKey = "pivotAreaReference";
    private const string FormulaFormatHintKey = "formulaFormatHint";
    private const string ScrollbarAppearanceKey = "scrollbarAppearance";
    private const string TabStripPositionKey = "tabStripPosition";
    private const string TabStripWidthKey = "tabStripWidth";
    private const string TabEditableKey = "tabEditable";
    private const string NewTabVisibleKey = "newTabVisible";
    private const string AllowSheetReorderKey = "allowSheetReorder";
    private const string TabNavigationVisibleKey = "tabNavigationVisible";
    /// <summary>
    /// IsGeneratedStyleName uses the same hyphen, written as a literal, to check that nothing
    /// follows the generated prefix but a hyphen-free suffix.
    /// </summary>
    public const string NameSeparator = "-";
    private const string SheetTabsKey = "sheetTabs";
    private const string DataManagerKey = "dataManager";
    private const string RichDataImagesKey = "richDataImages";
    private const string NamedCellTemplatesKey = "namedCellTemplates";
    private const string SheetTabCountKey = "sheetTabCount";
    private const string ActiveSheetTabIndexKey = "activeSheetTabIndex";
    private const string ExternalReferenceKey = "externalReference";
    private const string AllowDragHeaderToMoveKey = "allowDragHeaderToMove";
    /// <summary>
    /// IsGeneratedStyleName tests names against this prefix, written there as a literal with the
    /// same text.
    /// </summary>
    private const string GeneratedStylePrefix = "__b-0-";
    /// <summary>
    /// Used to report unknown workbook keys at debug level and duplicate formatStringNames entries
    /// at warning level.
    /// </summary>
    private static readonly ILogger Logger = AppLogger.CreateLogger<WorkbookJsonSerializer>();
    /// <summary>
    /// Filled by the ViewOptions setter. On reading, a true ShowValues makes ReadPivotCaches parse
    /// and then discard every pivot cache, and the value is handed to each SheetSerializer as
    /// ColorTheme.
    /// </summary>
    private SaveOptions2 saveOptions;
    /// <summary>
    /// Filled by the ExportOptions setter. On writing, ShowGrid drops the pivotCaches section,
    /// ShowComments turns each sheet into a name-only stub, and the value is passed on to each
    /// SheetSerializer.
    /// </summary>
    private ViewOptions2 viewOptions;
    private int emptyColor = ColorValue.f(0, 0, 0).k();
    /// <summary>
    /// Maps the sheet index that SheetSerializer.ReadSheetData reports to the sheet it built.
    /// ReadSheets rebuilds sheet order from it, and FinishReading and ApplyStyleRangesOfKind look
    /// sheets up in it. Nothing in this class removes entries, so it keeps every sheet read by this
    /// instance.
    /// </summary>
    private readonly Dictionary<int, Worksheet2> sheetsByIndex = new Dictionary<int, Worksheet2>();

    /// <summary>
    /// Despite its name this setter fills saveOptions, which only the reading path consults.
    /// </summary>
    public SaveOptions2 ViewOptions
    {
      set
      {
        this.saveOptions = value;
      }
    }

    /// <summary>
    /// Despite its name this setter fills viewOptions, which the writing path consults.
    /// </summary>
    public ViewOptions2 ExportOptions
    {
      set
      {
        this.viewOptions = value;
      }
    }

    /// <summary>
    /// True only when the name starts with "__b-0-" and its last hyphen is the one ending that
    /// prefix. For example "__b-0-12" passes, while "__b-0-1-2" fails because its last hyphen sits
    /// at index 7 rather than 5.
    /// </summary>
    public static bool IsGeneratedStyleName(string name)
    {
      return name.StartsWith("__b-0-", StringComparison.Ordinal) && name.LastIndexOf("-", StringComparison.Ordinal) == "__b-0-".Length - 1;
    }

    /// <summary>
    /// Takes the font of the cell format at index 0 and returns FontMetrics.IsNearInteger applied
    /// to two of that font's values.
    /// </summary>
    public static bool HasDefaultFont(SpreadsheetDocument document)
    {
      CellFormat4 format = document.Events.sr.GetFormatAt(0);
      return FontMetrics.IsNearInteger(format.Font.ncu, format.Font.r);
    }

    /// <summary>
    /// Measures the document's default column width against its PageInfo; FinishReading passes the
    /// result to ApplyDefaultWidth after shape anchors are placed.
    /// </summary>
    public static double GetDefaultColumnWidth(SpreadsheetDocument document)
    {
      return document.MeasureWidth(document.PageInfo);
    }

    /// <summary>
    /// Writes the whole workbook as one JSON object and then disposes the writer, so callers must
    /// not use the writer afterwards. Workbook settings come first, then sheets, named styles,
    /// names and caches, then sheet tabs and raw blocks, and finally the custom style lists. The
    /// order matters to the reader: sheetCount comes before sheets and "frc" must come before
    /// sheets to affect them.
    /// </summary>
    internal void WriteWorkbook(SpreadsheetDocument document, JsonWriter2 writer)
    {
      // The cache starts empty for this document; WriteSheets fills it while sheets are
      // serialized, and its entries come out later as richDataImages.
      StringCache cache = new StringCache();
      cache.Reset(document);
      // Both calls run before anything is written, so the sections below see collected drawing ids
      // and synced external references.
      document.CollectDrawingIds();
      document.SyncExternalReferences();
      writer.WriteStartObject();
      // Written on every save. ReadWorkbook resets the value to 0 before parsing, so a file
      // without this key reads back as 0.
      writer.WriteProperty("defaultThemeVersion", document.Hyperlinks.Index);
      // An empty or null version string falls back to DefaultVersion, so "version" is always
      // present.
      if (!string.IsNullOrEmpty(document.Validations.Text))
        writer.WriteProperty("version", document.Validations.Text);
      else
        writer.WriteProperty("version", "11.0.0");
      this.WriteUsers(document, writer);
      // The Protected flag travels under the "incrementalCalculation" key and is written only when
      // true; the reader assigns it back to the same flag.
      if (document.Validations.Protected)
        writer.WriteProperty("incrementalCalculation", document.Validations.Protected);
      if (document.Validations.Revision != 0)
        writer.WriteProperty("allowDragHeaderToMove", document.Validations.Revision);
      // Document properties are serialized through Newtonsoft and embedded as raw JSON, and only
      // when custom properties exist.
      if (document.CustomDocumentProperties.Count > 0)
      {
        writer.WritePropertyName("docProps");
        this.WriteDocumentProperties(writer, document);
        writer.WriteEmptyProperty();
      }
      // Creator holds JSON text captured verbatim on reading, so it is written back raw rather
      // than as a string.
      if (document.Validations.Creator != null)
      {
        writer.WritePropertyName("builtInFileIcons");
        writer.WriteRawValue(document.Validations.Creator);
        writer.WriteEmptyProperty();
      }
      // Only Manual is recorded, as 1; the reader sets Manual on 1 and leaves the mode alone for
      // any other value.
      if (document.Tables.Mode == CalculationMode.Manual)
        writer.WriteProperty("calculationMode", 1);
      // Must precede "sheets": ReadSheets uses this count, read earlier, to create placeholder
      // sheets for indexes that have no sheet object.
      writer.WriteProperty("sheetCount", document.Worksheets2.Count);
      if (document.FitMode != default(NumbersFitMode))
        writer.WriteProperty("numbersFitMode", (int) document.FitMode);
      // Written as true when either flag is set, and only then; the reader stores it into
      // AllowDynamicArray alone.
      if (document.CellMap.dv || document.Validations.AllowDynamicArray)
        writer.WriteProperty("allowDynamicArray", true);
      if (document.Validations.AllowInvalidFormula)
        writer.WriteProperty("allowInvalidFormula", true);
      // From here on, flags that default to true are written only when false, and flags that
      // default to false only when true. The reader leaves the document's defaults for any key
      // that is absent, so both sides must agree on each default.
      if (!document.Validations.AllowUserDragDrop)
        writer.WriteProperty("allowUserDragDrop", false);
      if (!document.Validations.AllowUserDragFill)
        writer.WriteProperty("allowUserDragFill", false);
      // The reader presets this flag to true, so only false needs to be stored.
      if (!document.CellMap.ed)
        writer.WriteProperty("iterativeCalculation", false);
      if (!document.Validations.AllowUserZoom)
        writer.WriteProperty("allowUserZoom", false);
      if (!document.Validations.AllowUserResize)
        writer.WriteProperty("allowUserResize", false);
      if (!document.Validations.AllowUndo)
        writer.WriteProperty("allowUndo", false);
      if (!document.Validations.AllowContextMenu)
        writer.WriteProperty("allowContextMenu", false);
      if (!document.Validations.AllowUserDeselect)
        writer.WriteProperty("allowUserDeselect", false);
      // Enum settings are written, boxed, only when they differ from the value compared here; the
      // reader casts the stored integer back to the same enum.
      if (document.Validations.Fill != FillMode.Auto)
        writer.WriteProperty("defaultDragFillType", (object) document.Validations.Fill);
      if (!document.Validations.ShowDragFillSmartTag)
        writer.WriteProperty("showDragFillSmartTag", false);
      if (!document.Validations.ScrollbarShowMax)
        writer.WriteProperty("scrollbarShowMax", false);
      if (document.Validations.ScrollbarMaxAlign)
        writer.WriteProperty("scrollbarMaxAlign", true);
      if (!document.Validations.CutCopyIndicatorVisible)
        writer.WriteProperty("cutCopyIndicatorVisible", false);
      // The comparison is ordinal and case-sensitive, so a color stored in a different letter case
      // from the literal is still written out.
      if (!document.Validations.Color.Equals("#217346"))
        writer.WriteProperty("cutCopyIndicatorBorderColor", document.Validations.Color);
      if (document.Validations.Resize != ResizeAxis.None)
        writer.WriteProperty("showResizeTip", (object) document.Validations.Resize);
      if (!document.Validations.ShowDragDropTip)
        writer.WriteProperty("showDragDropTip", false);
      if (!document.Validations.ShowDragFillTip)
        writer.WriteProperty("showDragFillTip", false);
      if (document.Validations.ScrollIgnoreHidden)
        writer.WriteProperty("scrollIgnoreHidden", true);
      if (document.Validations.Gridlines != GridlineAxis.None)
        writer.WriteProperty("showScrollTip", (object) document.Validations.Gridlines);
      if (document.Validations.ViewType != ViewType2.Normal)
        writer.WriteProperty("columnResizeMode", (object) document.Validations.ViewType);
      if (document.Validations.SecondViewType != ViewType2.Normal)
        writer.WriteProperty("rowResizeMode", (object) document.Validations.SecondViewType);
      if (document.Validations.UseTouchLayout)
        writer.WriteProperty("useTouchLayout", document.Validations.UseTouchLayout);
      if (document.Validations.HideSelection)
        writer.WriteProperty("hideSelection", document.Validations.HideSelection);
      if (!document.Validations.AllowUserEditFormula)
        writer.WriteProperty("allowUserEditFormula", document.Validations.AllowUserEditFormula);
      if (!document.Validations.EnableFormulaTextbox)
        writer.WriteProperty("enableFormulaTextbox", document.Validations.EnableFormulaTextbox);
      if (document.Validations.Calculation != CalculationMode2.Enhanced)
        writer.WriteProperty("resizeZeroIndicator", (object) document.Validations.Calculation);
      if (document.Validations.Scope != CopyScope.Cell)
        writer.WriteProperty("autoFitType", (object) document.Validations.Scope);
      if (document.Validations.CalcOnDemand)
        writer.WriteProperty("calcOnDemand", true);
      if (!document.Validations.DynamicReferences)
        writer.WriteProperty("dynamicReferences", false);
      if (!document.Validations.AllowCopyPasteExcelStyle)
        writer.WriteProperty("allowCopyPasteExcelStyle", false);
      if (document.Validations.AllowExtendPasteRange)
        writer.WriteProperty("allowExtendPasteRange", true);
      if (document.Validations.Headers != HeaderMode.AllHeaders)
        writer.WriteProperty("copyPasteHeaderOptions", (object) document.Validations.Headers);
      if (document.Validations.AllowUserDragMerge)
        writer.WriteProperty("allowUserDragMerge", true);
      if (document.Validations.ScrollByPixel)
        writer.WriteProperty("scrollByPixel", true);
      // The scroll step is compared exactly to 5.0 and written only when it differs.
      if (document.Validations.Step != 5.0)
        writer.WriteProperty("scrollPixel", document.Validations.Step);
      if (!document.Validations.AllowAutoCreateHyperlink)
        writer.WriteProperty("allowAutoCreateHyperlink", false);
      if (document.Validations.PasteSkipInvisibleRange)
        writer.WriteProperty("pasteSkipInvisibleRange", true);
      if (document.Validations.AllowAutoExtendFilterRange)
        writer.WriteProperty("allowAutoExtendFilterRange", true);
      if (document.Validations.SaveChangesForSheet)
        writer.WriteProperty("saveChangesForSheet", true);
      // The whole namedPatterns object is left out when the pattern map is null or empty.
      if (document.Validations.Values != null && document.Validations.Values.Count > 0)
        this.WriteNamedPatterns(document, writer);
      // Unlike most settings, customList is always written, even as an empty array.
      writer.WritePropertyName("customList");
      this.WriteCustomLists(document, writer);
      writer.WriteEmptyProperty();
      if (document.Validations.Tokens != null)
        this.WriteSparklineExtensions(document, writer);
      // The defaults compared here, 1000 iterations and a change of 0.01, are the values
      // ReadWorkbookProperties presets before parsing, so omitting them reproduces them.
      int maxIterations = document.CellMap.eg;
      if (maxIterations != 1000)
        writer.WriteProperty("iterativeCalculationMaximumIterations", maxIterations);
      double maxChange = document.CellMap.eh;
      if (maxChange != 0.01)
        writer.WriteProperty("iterativeCalculationMaximumChange", maxChange);
      if (document.Validations.EnableAccessibility)
        writer.WriteProperty("enableAccessibility", true);
      if (!document.Validations.FormulaFormatHint)
        writer.WriteProperty("formulaFormatHint", false);
      // Only a stored Count of 0 is written; the reader assigns whatever number it finds back to
      // Count.
      if (document.Validations.Count == 0)
        writer.WriteProperty("pivotAreaReference", 0);
      if (document.Validations.Number == 1)
        writer.WriteProperty("scrollbarAppearance", 1);
      // IsCalculating is recorded as referenceStyle 1; the reader sets it true only when it reads
      // exactly 1.
      if (document.IsCalculating)
        writer.WriteProperty("referenceStyle", 1);
      this.WriteTabStripOptions(document, writer);
      // A hidden active sheet is written as -1; the sheet-tabs block below then records where the
      // active sheet lives among the hidden tabs.
      writer.WriteProperty("activeSheetIndex", document.ActiveWorksheet2.IsHidden ? -1 : document.ActiveWorksheet2.Index);
      if (document.Validations.HighlightInvalidData)
        writer.WriteProperty("highlightInvalidData", document.Validations.HighlightInvalidData);
      // Each color is written only when its nbh byte is non-zero.
      if ((byte) document.Validations.FirstColor.nbh != 0)
        StyleConverter3.WriteColor(document, "backColor", document.Validations.FirstColor, writer, false, true, false);
      if ((byte) document.Validations.SecondColor.nbh != 0)
        StyleConverter3.WriteColor(document, "grayAreaBackColor", document.Validations.SecondColor, writer, false, true, false);
      // Only the first sheet that has a background picture supplies the image; the break below
      // stops the scan. On reading, that one image is attached to every sheet.
      foreach (Worksheet2 sheet in document.Worksheets2)
      {
        if (sheet.BackgroundPictures.Count > 0)
        {
          Shape2 picture = sheet.BackgroundPictures[0];
          IPictureFormatCore pictureFormat = picture.PictureFormat;
          writer.WriteProperty("backgroundImage", ImageDataUris.ToDataUri(pictureFormat.Fill, ChartConverter.ToImageFormat(pictureFormat.Type)));
          int layout = 0;
          // Maps layout to an integer: None 3, Center 1, Stretch 0, Zoom and ZoomToFill 2, and
          // Tile keeps 0. The reader maps 0, 1, 2 and 3 back to Stretch, Center, Zoom and None, so
          // ZoomToFill returns as Zoom and Tile as Stretch.
          switch (((PictureData) (object) picture.PictureFormat).Layout)
          {
            case ImageLayout.None:
              layout = 3;
              break;
            case ImageLayout.Center:
              layout = 1;
              break;
            case ImageLayout.Stretch:
              layout = 0;
              break;
            case ImageLayout.Zoom:
              layout = 2;
              break;
            case ImageLayout.ZoomToFill:
              layout = 2;
              break;
            case ImageLayout.Tile:
              break;
          }
          writer.WriteProperty("backgroundImageLayout", layout);
          break;
        }
      }
      // The sheets object is keyed by sheet name; each value is produced by a fresh
      // SheetSerializer that shares the string cache.
      writer.WritePropertyName("sheets");
      this.WriteSheets(document.Worksheets2, writer, cache);
      writer.WriteEmptyProperty();
      writer.WritePropertyName("namedStyles");
      this.WriteNamedStyles(document, writer);
      writer.WriteEmptyProperty();
      writer.WritePropertyName("names");
      // Defined names come from the INameCollection at CellMap.ek; WriteDefinedName filters out
      // hidden, bracketed-reference and most built-in names.
      WriteDefinedNames(document.CellMap.ek, writer);
      writer.WriteEmptyProperty();
      // Writes its own property name, and only when at least one format string name exists.
      WriteFormatStringNames(document, writer);
      // ShouldSkipPivotCaches lets the export options drop this section even when caches exist.
      if (!this.ShouldSkipPivotCaches() && document.Styles.CachesToSave.Count > 0)
      {
        writer.WritePropertyName("pivotCaches");
        this.WritePivotCaches(document.Styles.CachesToSave, writer);
        writer.WriteEmptyProperty();
      }
      // Always written, possibly as an empty array; only slicer caches bound to a table column
      // appear here.
      writer.WritePropertyName("tableSlicerCaches");
      this.WriteTableSlicerCaches((object) document.Charts as SlicerCacheStore, writer);
      writer.WriteEmptyProperty();
      // Pivot slicer caches and timeline caches share one array. The reader tells them apart by
      // whether a timeline filter key appears in the entry.
      if (document.Charts.pv.Count > 0 || document.Pictures.qe.Count > 0)
      {
        writer.WritePropertyName("slicerCaches");
        writer.WriteStartArray();
        this.WritePivotSlicerCaches((object) document.Charts as SlicerCacheStore, writer);
        this.WriteTimelineCaches((object) document.Pictures as SlicerCacheCollection3, writer);
        writer.WriteEndArray();
      }
      writer.WriteEmptyProperty();
      // Hidden sheets are written as a second sheets object under sheetTabs. The reader appends
      // them to the same index map and later moves every hidden sheet back to SheetTabs2.
      if (document.SheetTabs2 != null && document.SheetTabs2.Count > 0)
      {
        writer.WriteProperty("sheetTabCount", document.SheetTabs2.Count);
        // Written only when the active sheet is hidden. The reader adds the value to the number of
        // sheets already loaded to form the active index.
        if (document.ActiveWorksheet2.IsHidden)
          writer.WriteProperty("activeSheetTabIndex", document.ActiveWorksheet2.ColumnCount2);
        writer.WritePropertyName("sheetTabs");
        this.WriteSheets(document.SheetTabs2, writer, cache);
        writer.WriteEmptyProperty();
      }
      // Company holds raw JSON captured on reading, so it is written back raw.
      if (!string.IsNullOrEmpty(document.Validations.Company))
      {
        writer.WritePropertyName("namedCellTemplates");
        writer.WriteRaw(document.Validations.Company);
        writer.WriteEmptyProperty();
      }
      // hd holds the dataManager object as text rebuilt by the reader, and it is written back raw.
      if (document.hd != null)
      {
        writer.WritePropertyName("dataManager");
        writer.WriteRaw(document.hd);
        writer.WriteEmptyProperty();
      }
      // Must follow both WriteSheets calls, because the cache entries are collected while sheets
      // are serialized.
      if (cache.HasEntries())
      {
        writer.WritePropertyName("richDataImages");
        writer.WriteStartObject();
        foreach (KeyValuePair<string, string> entry in cache.GetEntries())
          writer.WriteProperty(entry.Key, entry.Value);
        writer.WriteEndObject();
        writer.WriteEmptyProperty();
      }
      // External references are written as an object keyed from 1 by WriteExternalReferences.
      if (document.ExternalReferences.Count > 0)
      {
        writer.WritePropertyName("externalReference");
        this.WriteExternalReferences(document, writer);
        writer.WriteEmptyProperty();
      }
      // The lookups below expect d() to return all four kind keys; a missing key would make the
      // Dictionary indexer throw KeyNotFoundException.
      TableStyleSource styleSource = ((INamedStyles) document.Metadata).StyleSet.Source;
      Dictionary<string, List<TableStyleDefinition>> stylesByKind = styleSource.d();
      List<TableStyleDefinition> slicerStyles = stylesByKind["Slicer"];
      List<TableStyleDefinition> timelineStyles = stylesByKind["Timeline"];
      List<TableStyleDefinition> tableStyles = stylesByKind["Table"];
      List<TableStyleDefinition> pivotStyles = stylesByKind["Pivot"];
      TableStyleSettings settings = document.Events.sr.NameTable.vk;
      string slicerStyleName = settings.SlicerStyleName;
      string tableStyleName = settings.TableStyleName;
      string pivotStyleName = settings.PivotStyleName;
      // Only styles with IsBanded set are emitted inside WriteCustomTableStyles, so this array can
      // be empty even when the list is not.
      if (tableStyles.Count != 0)
      {
        writer.WritePropertyName("tableStyles");
        WriteCustomTableStyles(document, tableStyles, writer);
        writer.WriteEmptyProperty();
      }
      // Any default table style other than TableStyleMedium2 (compared ignoring case) is written,
      // provided a definition with that name exists. When that definition has IsTotal set, as the
      // readers do for built-in styles, the prefix is dropped and the first letter lowered:
      // "TableStyleLight9" becomes "light9". ReadWorkbookProperties reverses this with UpperFirst.
      if (tableStyleName != null && !"TableStyleMedium2".Equals(tableStyleName, StringComparison.OrdinalIgnoreCase))
      {
        TableStyleDefinition style = styleSource[tableStyleName];
        if (style != null)
        {
          if (style.IsTotal)
          {
            tableStyleName = tableStyleName.Replace("TableStyle", "");
            tableStyleName = VisibilityConverter.LowerFirst(tableStyleName);
          }
          writer.WriteProperty("defaultTableStyle", tableStyleName);
        }
      }
      if (slicerStyles.Count != 0)
      {
        writer.WritePropertyName("slicerStyles");
        WriteSlicerStyles(document, slicerStyles, writer);
        writer.WriteEmptyProperty();
      }
      if (timelineStyles.Count != 0)
      {
        writer.WritePropertyName("timelineStyles");
        WriteTimelineStyles(document, timelineStyles, writer);
        writer.WriteEmptyProperty();
      }
      // Same pattern as the table default: SlicerStyleLight1 is left out, and a name like
      // "SlicerStyleDark2" with IsTotal set is shortened to "dark2".
      if (slicerStyleName != null && !"SlicerStyleLight1".Equals(slicerStyleName, StringComparison.OrdinalIgnoreCase))
      {
        TableStyleDefinition style = styleSource[slicerStyleName];
        if (style != null)
        {
          if (style.IsTotal)
          {
            slicerStyleName = slicerStyleName.Replace("SlicerStyle", "");
            slicerStyleName = VisibilityConverter.LowerFirst(slicerStyleName);
          }
          writer.WriteProperty("defaultSlicerStyle", slicerStyleName);
        }
      }
      if (pivotStyles.Count != 0)
      {
        writer.WritePropertyName("pivotTableStyles");
        WritePivotTableStyles(document, pivotStyles, writer);
        writer.WriteEmptyProperty();
      }
      // Same pattern again: PivotStyleLight16 is left out, and "PivotStyleMedium4" with IsTotal
      // set becomes "medium4".
      if (pivotStyleName != null && !"PivotStyleLight16".Equals(pivotStyleName, StringComparison.OrdinalIgnoreCase))
      {
        TableStyleDefinition style = styleSource[pivotStyleName];
        if (style != null)
        {
          if (style.IsTotal)
          {
            pivotStyleName = pivotStyleName.Replace("PivotStyle", "");
            pivotStyleName = VisibilityConverter.LowerFirst(pivotStyleName);
          }
          writer.WriteProperty("defaultPivotTableStyle", pivotStyleName);
        }
      }
      writer.WriteEndObject();
      // The writer is disposed here, so WriteWorkbook owns its lifetime.
      writer.Dispose();
    }

    /// <summary>
    /// Writes every pivot style passed in, with no filter, as one array of objects.
    /// </summary>
    private static void WritePivotTableStyles(SpreadsheetDocument document, List<TableStyleDefinition> styles, JsonWriter2 writer)
    {
      writer.WriteStartArray();
      foreach (TableStyleDefinition style in styles)
        WritePivotTableStyle(document, style, writer);
      writer.WriteEndArray();
    }

    /// <summary>
    /// Emits one object per pivot style: its name, then one property per recognized element holding
    /// the element's cell format. Element types with no JSON key are skipped silently.
    /// </summary>
    private static void WritePivotTableStyle(SpreadsheetDocument document, TableStyleDefinition style, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      writer.WriteProperty("name", style.Name);
      foreach (TableStyleElement element in style.Elements)
      {
        string str = string.Empty;
        uint size = 1;
        bool hasSize = false;
        string sizeName = string.Empty;
        switch (element.g)
        {
          case TableStyleElementType.WholeTable:
            str = "wholeTableStyle";
            break;
          case TableStyleElementType.HeaderRow:
            str = "headerRowStyle";
            break;
          // TotalRow and GrandTotalRow share one key. On reading, CreateStyleElement builds a
          // single element from the key, so both come back as one element type.
          case TableStyleElementType.TotalRow:
          case TableStyleElementType.GrandTotalRow:
            str = "grandTotalRowStyle";
            break;
          case TableStyleElementType.FirstColumn:
            str = "firstColumnStyle";
            break;
          case TableStyleElementType.LastColumn:
            str = "lastColumnStyle";
            break;
          case TableStyleElementType.GrandTotalColumn:
            str = "grandTotalColumnStyle";
            break;
          // Stripe elements also carry a stripe size. It is written right after the style object,
          // under a separate "...StripSize" key.
          case TableStyleElementType.FirstRowStripe:
            str = "firstRowStripeStyle";
            hasSize = true;
            size = element.h;
            sizeName = "firstRowStripSize";
            break;
          case TableStyleElementType.SecondRowStripe:
            str = "secondRowStripeStyle";
            hasSize = true;
            size = element.h;
            sizeName = "secondRowStripSize";
            break;
          case TableStyleElementType.FirstColumnStripe:
            str = "firstColumnStripeStyle";
            hasSize = true;
            size = element.h;
            sizeName = "firstColumnStripSize";
            break;
          case TableStyleElementType.SecondColumnStripe:
            str = "secondColumnStripeStyle";
            hasSize = true;
            size = element.h;
            sizeName = "secondColumnStripSize";
            break;
          case TableStyleElementType.FirstHeaderCell:
            str = "firstHeaderCellStyle";
            break;
          case TableStyleElementType.FirstSubtotalColumn:
            str = "subtotalColumn1Style";
            break;
          case TableStyleElementType.SecondSubtotalColumn:
            str = "subtotalColumn2Style";
            break;
          case TableStyleElementType.ThirdSubtotalColumn:
            str = "subtotalColumn3Style";
            break;
          case TableStyleElementType.FirstSubtotalRow:
            str = "subtotalRow1Style";
            break;
          case TableStyleElementType.SecondSubtotalRow:
            str = "subtotalRow2Style";
            break;
          case TableStyleElementType.ThirdSubtotalRow:
            str = "subtotalRow3Style";
            break;
          case TableStyleElementType.BlankRow:
            str = "blankRowStyle";
            break;
          case TableStyleElementType.FirstColumnSubheading:
            str = "columnSubheading1Style";
            break;
          case TableStyleElementType.SecondColumnSubheading:
            str = "columnSubheading2Style";
            break;
          case TableStyleElementType.ThirdColumnSubheading:
            str = "columnSubheading3Style";
            break;
          case TableStyleElementType.FirstRowSubheading:
            str = "rowSubheading1Style";
            break;
          case TableStyleElementType.SecondRowSubheading:
            str = "rowSubheading2Style";
            break;
          case TableStyleElementType.ThirdRowSubheading:
            str = "rowSubheading3Style";
            break;
          case TableStyleElementType.PageFieldLabels:
            str = "reportFilterLabelsStyle";
            break;
          case TableStyleElementType.PageFieldValues:
            str = "reportFilterValuesStyle";
            break;
        }
        // An empty key means the element type has no JSON name here, so nothing is written for it.
        if (!(str == string.Empty))
        {
          writer.WritePropertyName(str);
          WriteStyleFormat(element, writer, document);
          writer.WriteEmptyProperty();
          // The size goes out as a double. The readers convert it with Convert.ToUInt32 and apply
          // it only after all elements are read.
          if (hasSize)
            writer.WriteProperty(sizeName, (double) size);
        }
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes every slicer style passed in as one array of objects.
    /// </summary>
    private static void WriteSlicerStyles(SpreadsheetDocument document, List<TableStyleDefinition> styles, JsonWriter2 writer)
    {
      writer.WriteStartArray();
      foreach (TableStyleDefinition style in styles)
        WriteSlicerStyle(document, style, writer);
      writer.WriteEndArray();
    }

    /// <summary>
    /// Writes every timeline style passed in as one array of objects.
    /// </summary>
    private static void WriteTimelineStyles(SpreadsheetDocument document, List<TableStyleDefinition> styles, JsonWriter2 writer)
    {
      writer.WriteStartArray();
      foreach (TableStyleDefinition style in styles)
        WriteTimelineStyle(document, style, writer);
      writer.WriteEndArray();
    }

    /// <summary>
    /// Emits the style name and one property per recognized slicer element. Each value comes from
    /// WriteSlicerStyleElement, so only fill, font and border parts are kept.
    /// </summary>
    private static void WriteSlicerStyle(SpreadsheetDocument document, TableStyleDefinition style, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      string name = style.Name;
      writer.WriteProperty("name", name);
      foreach (TableStyleElement element in style.Elements)
      {
        string str = "";
        switch (element.g)
        {
          case TableStyleElementType.WholeTable:
            str = "wholeSlicerStyle";
            break;
          case TableStyleElementType.HeaderRow:
            str = "headerStyle";
            break;
          case TableStyleElementType.SelectedItemWithData:
            str = "selectedItemWithDataStyle";
            break;
          case TableStyleElementType.SelectedItemWithNoData:
            str = "selectedItemWithNoDataStyle";
            break;
          case TableStyleElementType.UnselectedItemWithData:
            str = "unSelectedItemWithDataStyle";
            break;
          case TableStyleElementType.UnselectedItemWithNoData:
            str = "unSelectedItemWithNoDataStyle";
            break;
          case TableStyleElementType.HoveredSelectedItemWithData:
            str = "hoveredSelectedItemWithDataStyle";
            break;
          case TableStyleElementType.HoveredSelectedItemWithNoData:
            str = "hoveredSelectedItemWithNoDataStyle";
            break;
          case TableStyleElementType.HoveredUnselectedItemWithData:
            str = "hoveredUnSelectedItemWithDataStyle";
            break;
          case TableStyleElementType.HoveredUnselectedItemWithNoData:
            str = "hoveredUnSelectedItemWithNoDataStyle";
            break;
        }
        if (!string.IsNullOrEmpty(str))
        {
          writer.WritePropertyName(str);
          WriteSlicerStyleElement(element, document, writer);
          writer.WriteEmptyProperty();
        }
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Timeline styles reuse the slicer keys "wholeSlicerStyle" and "headerStyle" for their
    /// whole-table and header elements; GetTimelineElementType accepts the same keys on reading.
    /// </summary>
    private static void WriteTimelineStyle(SpreadsheetDocument document, TableStyleDefinition style, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      string name = style.Name;
      writer.WriteProperty("name", name);
      foreach (TableStyleElement element in style.Elements)
      {
        string str = "";
        switch (element.g)
        {
          case TableStyleElementType.WholeTable:
            str = "wholeSlicerStyle";
            break;
          case TableStyleElementType.HeaderRow:
            str = "headerStyle";
            break;
          case TableStyleElementType.TimelineSelectionLabel:
            str = "selectionLabelStyle";
            break;
          case TableStyleElementType.TimelineTimeLevel:
            str = "timeLevelStyle";
            break;
          case TableStyleElementType.TimelinePeriodLabels1:
            str = "periodLabel1Style";
            break;
          case TableStyleElementType.TimelinePeriodLabels2:
            str = "periodLabel2Style";
            break;
          case TableStyleElementType.TimelineSelectedTimeBlock:
            str = "selectedTimeBlockStyle";
            break;
          case TableStyleElementType.TimelineUnselectedTimeBlock:
            str = "unselectedTimeBlockStyle";
            break;
          case TableStyleElementType.TimelineSelectedTimeBlockSpace:
            str = "selectedTimeBlockSpaceStyle";
            break;
        }
        if (!string.IsNullOrEmpty(str))
        {
          writer.WritePropertyName(str);
          WriteSlicerStyleElement(element, document, writer);
          writer.WriteEmptyProperty();
        }
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes only the parts whose bit is set in appliedFlags and whose object is non-null. A
    /// missing format still yields an empty object, so the property name written before it always
    /// gets a value.
    /// </summary>
    private static void WriteSlicerStyleElement(TableStyleElement element, SpreadsheetDocument document, JsonWriter2 writer)
    {
      CellFormat4 format = element.GetFormat(false);
      writer.WriteStartObject();
      if (format != null)
      {
        if ((format.appliedFlags & StyleParts.Fill) == StyleParts.Fill && format.Fill != null)
          StyleConverter3.WriteFill(document, format.Fill, writer);
        if ((format.appliedFlags & StyleParts.Font) == StyleParts.Font && format.Font != null)
        {
          StyleConverter3.WriteFont(document.Events.sr, format.Font, writer, true, false, null, false, false);
          // The font color is written separately as foreColor, and only when the font's Color
          // property flag is set.
          if ((format.Font.ncr & FontProperties.Color) == FontProperties.Color)
            StyleConverter3.WriteColor(document, "foreColor", format.Font.ncs, writer, false, false, true);
          // A Major theme font is written as "Headings" and any other non-None theme font as
          // "Body".
          if (format.Font.g != ThemeFont.None)
            writer.WriteProperty("themeFont", format.Font.g == ThemeFont.Major ? "Headings" : "Body");
        }
        if ((format.appliedFlags & StyleParts.Border) == StyleParts.Border && format.Border != null)
          StyleConverter3.WriteBorderSection(document, format.Border, writer);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Serializes the properties with a Newtonsoft JsonTextWriter into a string, then embeds that
    /// string raw. ReadDocumentProperties reverses this with a JsonTextReader.
    /// </summary>
    private void WriteDocumentProperties(JsonWriter2 writer, SpreadsheetDocument document)
    {
      DocumentPropertiesJson properties = DocumentPropertiesJson.From(document);
      using (StringWriter stringWriter = new StringWriter())
      {
        using (JsonTextWriter jsonWriter = new JsonTextWriter((TextWriter) stringWriter))
          properties.Write(jsonWriter);
        writer.WriteRawValue(stringWriter.ToString());
      }
    }

    /// <summary>
    /// Each token becomes an object with a single typeName member; ReadSparklineExtensions rebuilds
    /// one TextToken per object.
    /// </summary>
    private void WriteSparklineExtensions(SpreadsheetDocument document, JsonWriter2 writer)
    {
      writer.WritePropertyName("sparklineExs");
      writer.WriteStartArray();
      foreach (TextToken token in document.Validations.Tokens)
      {
        writer.WriteStartObject();
        writer.WriteProperty("typeName", token.Text);
        writer.WriteEndObject();
      }
      writer.WriteEndArray();
      writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Pattern keys and values go out as string properties. ReadNamedPatterns uses Dictionary.Add,
    /// so a repeated key in the file would throw on reading.
    /// </summary>
    private void WriteNamedPatterns(SpreadsheetDocument document, JsonWriter2 writer)
    {
      writer.WritePropertyName("namedPatterns");
      writer.WriteStartObject();
      foreach (KeyValuePair<string, string> pattern in (IEnumerable<KeyValuePair<string, string>>) document.Validations.Values)
        writer.WriteProperty(pattern.Key, pattern.Value);
      writer.WriteEndObject();
      writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Each custom list becomes a nested string array inside an outer array.
    /// </summary>
    private void WriteCustomLists(SpreadsheetDocument document, JsonWriter2 writer)
    {
      writer.WriteStartArray();
      foreach (List<string> customList in document.Validations.Lists)
        writer.WriteArray(customList.ToArray());
      writer.WriteEndArray();
    }

    /// <summary>
    /// Builds a table-id map only when some cache has a Filter, then writes one object for each
    /// filtered cache whose table id and column id still resolve. Caches whose table or column is
    /// gone are left out.
    /// </summary>
    private void WriteTableSlicerCaches(SlicerCacheStore store, JsonWriter2 writer)
    {
      Dictionary<int, TableDefinition> tablesById = new Dictionary<int, TableDefinition>();
      SpreadsheetDocument document = store.Workbook;
      // The outer loop only detects whether any filtered cache exists. The map of all tables by Id
      // is built once, and the break ends the scan.
      for (int index = 0; index < ((SlicerCacheStore) (object) document.Charts).pv.Count; ++index)
      {
        if ((store.pv[index] as SlicerCache3).Filter != null)
        {
          foreach (Worksheet2 sheet in document.Worksheets2)
          {
            if (sheet.Tables != null && sheet.Tables.Tables != null)
            {
              foreach (TableDefinition table in (IEnumerable<TableDefinition>) sheet.Tables.Tables)
                tablesById[table.Id] = table;
            }
          }
          break;
        }
      }
      writer.WriteStartArray();
      for (int index = 0; index < store.pv.Count; ++index)
      {
        SlicerCache3 cache = store.pv[index] as SlicerCache3;
        if (cache.Filter != null && tablesById.ContainsKey(cache.Filter.TableIndex))
        {
          TableDefinition table = tablesById[cache.Filter.TableIndex];
          var column = table.Columns.FindByIndex(cache.Filter.ColumnId);
          if (column != null)
          {
            // Table and column names are refreshed from the live table before writing, so a
            // renamed table or column is written under its current name.
            cache.Filter.CacheName = table.Name;
            cache.Filter.FieldFormulaName = column.Name;
            writer.WriteStartObject();
            writer.WriteProperty("name", cache.Name);
            writer.WriteProperty("sourceName", cache.SourceName);
            writer.WriteProperty("tableName", cache.Filter.CacheName);
            writer.WriteProperty("columnName", cache.Filter.FieldFormulaName);
            // The enum value is written plus one. ReadTableSlicerCache maps 1 to Ascending and 2
            // to Descending.
            writer.WriteProperty("sortOrder", (int) cache.Filter.SortOrder + 1);
            // IsFiltered is written inverted; the reader inverts showNoDataItems again to restore
            // it.
            writer.WriteProperty("showNoDataItems", !cache.IsFiltered);
            writer.WriteProperty("showNoDataItemsInLast", cache.ShowItemsWithNoData);
            writer.WriteProperty("visuallyNoDataItems", cache.IsNoneSortOrder);
            writer.WriteEndObject();
          }
        }
      }
      writer.WriteEndArray();
    }

    /// <summary>
    /// Only definitions with IsBanded set are written; all others in the list are skipped.
    /// </summary>
    public static void WriteCustomTableStyles(SpreadsheetDocument document, List<TableStyleDefinition> styles, JsonWriter2 writer)
    {
      writer.WriteStartArray();
      foreach (TableStyleDefinition style in styles)
      {
        if (style.IsBanded)
          WriteCustomTableStyle(document, style, writer);
      }
      writer.WriteEndArray();
    }

    /// <summary>
    /// Same shape as WritePivotTableStyle, but with table-specific keys such as footerRowStyle and
    /// highlightFirstColumnStyle; ReadTableStyle accepts exactly these keys.
    /// </summary>
    private static void WriteCustomTableStyle(SpreadsheetDocument document, TableStyleDefinition style, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      writer.WriteProperty("name", style.Name);
      foreach (TableStyleElement element in style.Elements)
      {
        string str = string.Empty;
        uint size = 1;
        bool hasSize = false;
        string sizeName = string.Empty;
        switch (element.g)
        {
          case TableStyleElementType.WholeTable:
            str = "wholeTableStyle";
            break;
          case TableStyleElementType.HeaderRow:
            str = "headerRowStyle";
            break;
          case TableStyleElementType.TotalRow:
            str = "footerRowStyle";
            break;
          case TableStyleElementType.FirstColumn:
            str = "highlightFirstColumnStyle";
            break;
          case TableStyleElementType.LastColumn:
            str = "highlightLastColumnStyle";
            break;
          case TableStyleElementType.FirstRowStripe:
            str = "firstRowStripStyle";
            hasSize = true;
            size = element.h;
            sizeName = "firstRowStripSize";
            break;
          case TableStyleElementType.SecondRowStripe:
            str = "secondRowStripStyle";
            hasSize = true;
            size = element.h;
            sizeName = "secondRowStripSize";
            break;
          case TableStyleElementType.FirstColumnStripe:
            str = "firstColumnStripStyle";
            hasSize = true;
            size = element.h;
            sizeName = "firstColumnStripSize";
            break;
          case TableStyleElementType.SecondColumnStripe:
            str = "secondColumnStripStyle";
            hasSize = true;
            size = element.h;
            sizeName = "secondColumnStripSize";
            break;
          case TableStyleElementType.FirstHeaderCell:
            str = "firstHeaderCellStyle";
            break;
          case TableStyleElementType.LastHeaderCell:
            str = "lastHeaderCellStyle";
            break;
          case TableStyleElementType.FirstTotalCell:
            str = "firstFooterCellStyle";
            break;
          case TableStyleElementType.LastTotalCell:
            str = "lastFooterCellStyle";
            break;
        }
        if (str != string.Empty)
        {
          writer.WritePropertyName(str);
          WriteStyleFormat(element, writer, document);
          writer.WriteEmptyProperty();
          if (hasSize)
            writer.WriteProperty(sizeName, (double) size);
        }
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Reads an array of table style objects, stopping at the EndArray whose depth matches the
    /// depth captured on entry, so nested arrays do not end the loop early.
    /// </summary>
    private static void ReadTableStyles(INamedStyles styles, JsonTokenReader reader)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          TableStyleDefinition style = ReadTableStyle(styles, reader);
          // A style is added only when it is not marked IsTotal (set for buildInName entries), has
          // a name other than "none" in any letter case, and is not already defined. Duplicates
          // therefore keep the existing definition.
          if (style != null && !style.IsTotal && (!string.IsNullOrEmpty(style.Name) && "none" != style.Name.ToLower()) && !styles.IsDefined(style.Name))
            styles.StyleSet.Source.Add(style);
        }
      }
    }

    /// <summary>
    /// Builds a TableStyleDefinition from one JSON object. Stripe sizes are gathered as nullable
    /// values during the loop and applied once at the end, so a size key may appear before or after
    /// its element.
    /// </summary>
    public static TableStyleDefinition ReadTableStyle(INamedStyles styles, JsonTokenReader reader)
    {
      int depth = reader.nz;
      TableStyleDefinition style = new TableStyleDefinition();
      style.IsTotal = false;
      style.IsActive = false;
      uint? firstRowStripSize = new uint?();
      uint? secondRowStripSize = new uint?();
      uint? firstColumnStripSize = new uint?();
      uint? secondColumnStripSize = new uint?();
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "name":
              reader.abq();
              string name = reader.nx as string;
              if (!string.IsNullOrEmpty(name))
              {
                style.Name = name;
                continue;
              }
              continue;
            // A built-in reference such as "light9" becomes "TableStyleLight9" and marks the style
            // IsTotal; ReadTableStyles then discards it instead of adding it.
            case "buildInName":
              reader.abq();
              string builtInName = reader.nx as string;
              if (!string.IsNullOrEmpty(builtInName))
              {
                string fullName = "TableStyle" + VisibilityConverter.UpperFirst(builtInName);
                style.IsTotal = true;
                style.Name = fullName;
                continue;
              }
              continue;
            // Each element key is kept as the element name before advancing, because
            // CreateStyleElement uses that key to pick the element type.
            case "wholeTableStyle":
            case "headerRowStyle":
            case "footerRowStyle":
            case "firstRowStripStyle":
            case "secondRowStripStyle":
            case "lastHeaderCellStyle":
            case "lastFooterCellStyle":
            case "firstColumnStripStyle":
            case "secondColumnStripStyle":
            case "highlightFirstColumnStyle":
            case "highlightLastColumnStyle":
            case "firstHeaderCellStyle":
            case "firstFooterCellStyle":
              string elementName = reader.nx as string;
              reader.abq();
              // ReadStyle consumes the whole nested style object, leaving the reader at its end
              // for the next iteration.
              StyleReference reference = SheetSerializer.ReadStyle(reader, new CellRange5?());
              TableStyleElement element = Reader.TableReader.CreateStyleElement(styles, elementName);
              element.SetFormat(reference.style, false);
              style.Elements.Add(element);
              continue;
            case "firstRowStripSize":
              reader.abq();
              firstRowStripSize = new uint?(Convert.ToUInt32(reader.nx));
              continue;
            case "secondRowStripSize":
              reader.abq();
              secondRowStripSize = new uint?(Convert.ToUInt32(reader.nx));
              continue;
            case "firstColumnStripSize":
              reader.abq();
              firstColumnStripSize = new uint?(Convert.ToUInt32(reader.nx));
              continue;
            case "secondColumnStripSize":
              reader.abq();
              secondColumnStripSize = new uint?(Convert.ToUInt32(reader.nx));
              continue;
            default:
              continue;
          }
        }
      }
      // Runs after all elements exist so each size can reach its stripe element; a size that was
      // never read stays null.
      Reader.TableReader.ApplyStripeSizes(style, firstRowStripSize, secondRowStripSize, firstColumnStripSize, secondColumnStripSize);
      return style;
    }

    /// <summary>
    /// Writes only caches without a Filter; filtered caches belong to table slicers and are written
    /// by WriteTableSlicerCaches. Each object names its pivot tables and its items' sort and
    /// visibility flags.
    /// </summary>
    private void WritePivotSlicerCaches(SlicerCacheStore store, JsonWriter2 writer)
    {
      for (int index = 0; index < store.pv.Count; ++index)
      {
        SlicerCache3 cache = store.pv[index] as SlicerCache3;
        if (cache.Filter == null)
        {
          writer.WriteStartObject();
          writer.WriteProperty("name", cache.Name);
          writer.WriteProperty("sourceName", cache.SourceName);
          // The cache id travels in SortState.SourceColumnIndex, and ReadSlicerCache stores it
          // back there.
          writer.WriteProperty("pivotCacheId", cache.SortState.SourceColumnIndex);
          writer.WritePropertyName("pivotTables");
          writer.WriteStartArray();
          if (cache.Sources != null)
          {
            for (int sourceIndex = 0; sourceIndex < cache.Sources.Count; ++sourceIndex)
            {
              writer.WriteStartObject();
              writer.WriteProperty("tabId", cache.Sources[sourceIndex].SheetId);
              writer.WriteProperty("name", cache.Sources[sourceIndex].TableName);
              writer.WriteEndObject();
            }
          }
          writer.WriteEndArray();
          writer.WriteEmptyProperty();
          writer.WritePropertyName("items");
          writer.WriteStartArray();
          if (cache.SortState.SortItems != null)
          {
            for (int itemIndex = 0; itemIndex < cache.SortState.SortItems.Count; ++itemIndex)
            {
              writer.WriteStartObject();
              // The short keys x, s and nd carry ItemIndex, Descending and IsHidden; ReadSortItem
              // reads them back under the same keys.
              writer.WriteProperty("x", cache.SortState.SortItems[itemIndex].ItemIndex);
              writer.WriteProperty("s", cache.SortState.SortItems[itemIndex].Descending);
              writer.WriteProperty("nd", cache.SortState.SortItems[itemIndex].IsHidden);
              writer.WriteEndObject();
            }
          }
          writer.WriteEndArray();
          writer.WriteEmptyProperty();
          writer.WriteProperty("sortOrder", (int) cache.SortState.Order + 1);
          writer.WriteProperty("showNoDataItems", !cache.IsFiltered);
          writer.WriteProperty("showNoDataItemsInLast", cache.ShowItemsWithNoData);
          writer.WriteProperty("visuallyNoDataItems", cache.IsNoneSortOrder);
          writer.WriteEndObject();
        }
      }
    }

    /// <summary>
    /// Writes each SlicerCache4 in the collection, skipping other entries. Filter fields are
    /// written only when a Filter exists, and a filterCondition only when the settings hold a
    /// dynamic or custom filter.
    /// </summary>
    private void WriteTimelineCaches(SlicerCacheCollection3 caches, JsonWriter2 writer)
    {
      for (int index = 0; index < caches.Caches.Count; ++index)
      {
        if (caches.Caches.ElementAt(index) is SlicerCache4 cache)
        {
          // ApplyPivotFilter runs before the cache is read for output.
          cache.ApplyPivotFilter();
          writer.WriteStartObject();
          writer.WriteProperty("name", cache.FieldName);
          writer.WriteProperty("sourceName", cache.PivotFieldName);
          writer.WritePropertyName("pivotTables");
          writer.WriteStartArray();
          if (cache.Items != null)
          {
            for (int itemIndex = 0; itemIndex < cache.Items.Count; ++itemIndex)
            {
              writer.WriteStartObject();
              writer.WriteProperty("tabId", cache.Items[itemIndex].Index);
              writer.WriteProperty("name", cache.Items[itemIndex].ItemName);
              writer.WriteEndObject();
            }
          }
          writer.WriteEndArray();
          writer.WriteEmptyProperty();
          if (cache.Filter != null)
          {
            // The keys ReadSlicerCache treats as timeline-only come from the Filter. A cache
            // without a Filter writes none of them, and so reads back as a pivot slicer cache.
            writer.WriteProperty("minimalRefreshVersion", cache.Filter.TopCount);
            writer.WriteProperty("lastRefreshVersion", cache.Filter.Rank);
            writer.WriteProperty("pivotCacheId", cache.Filter.Limit);
            writer.WriteProperty("singleRangeFilterState", cache.Filter.IsActive);
            // The operator is matched by enum name, case-sensitive here. A filter type whose name
            // has no DateFilterOperator counterpart writes no filterType at all.
            if (cache.Filter.FilterType.HasValue)
            {
              DateFilterOperator filterOperator;
              if (Enum.TryParse<DateFilterOperator>(cache.Filter.FilterType.Value.ToString(), out filterOperator))
                writer.WriteProperty("filterType", (int) filterOperator);
            }
            if (cache.Filter.ValueRange != null)
            {
              // Dates use an invariant "ddd MMM dd yyyy HH:mm:ss" pattern followed by a literal
              // "GMT+0000". The reader cuts the text at "GMT" and parses the part before it.
              writer.WriteProperty("selectionStartDate", cache.Filter.ValueRange.Start.ToString("ddd MMM dd yyyy HH:mm:ss 'GMT+0000'", (IFormatProvider) CultureInfo.InvariantCulture));
              writer.WriteProperty("selectionEndDate", cache.Filter.ValueRange.End.ToString("ddd MMM dd yyyy HH:mm:ss 'GMT+0000'", (IFormatProvider) CultureInfo.InvariantCulture));
            }
            if (cache.Filter.DynamicRange != null)
            {
              writer.WriteProperty("boundsStartDate", cache.Filter.DynamicRange.Start.ToString("ddd MMM dd yyyy HH:mm:ss 'GMT+0000'", (IFormatProvider) CultureInfo.InvariantCulture));
              writer.WriteProperty("boundsEndDate", cache.Filter.DynamicRange.End.ToString("ddd MMM dd yyyy HH:mm:ss 'GMT+0000'", (IFormatProvider) CultureInfo.InvariantCulture));
            }
          }
          if (cache.Settings != null)
          {
            AutoFilterColumn filterColumn = cache.Settings.SourceFilter;
            if (filterColumn != null && filterColumn.Items != null && filterColumn.Items.Count > 0)
            {
              FilterCriteria criteria = filterColumn.Items[0].Filter;
              // A dynamic filter writes conType 1, the operator when its name matches, a val array
              // holding one null, and isWholeDay. ReadSlicerCache reads only isWholeDay from this
              // object.
              if (criteria is DynamicFilter)
              {
                writer.WritePropertyName("filterCondition");
                writer.WriteStartObject();
                writer.WriteProperty("conType", 1);
                if (cache.Filter != null && cache.Filter.FilterType.HasValue)
                {
                  DateFilterOperator filterOperator;
                  if (Enum.TryParse<DateFilterOperator>(cache.Filter.FilterType.Value.ToString(), out filterOperator))
                    writer.WriteProperty("operator", (int) filterOperator);
                }
                writer.WritePropertyName("val");
                writer.WriteStartArray();
                writer.WriteNull();
                writer.WriteEndArray();
                writer.WriteProperty("isWholeDay", cache.Settings.ShowNoData);
                writer.WriteEndObject();
              }
              else if (criteria is CustomFilter)
              {
                writer.WritePropertyName("filterCondition");
                CustomFilter customFilter = criteria as CustomFilter;
                writer.WriteStartObject();
                writer.WriteProperty("conType", 1);
                if (cache.Filter != null && cache.Filter.FilterType.HasValue)
                {
                  DateFilterOperator filterOperator;
                  // Here the name match ignores case. When it fails, the switch below maps the
                  // eight Date* pivot filter types to their operators by hand.
                  if (Enum.TryParse<DateFilterOperator>(cache.Filter.FilterType.Value.ToString(), true, out filterOperator))
                  {
                    writer.WriteProperty("operator", (int) filterOperator);
                  }
                  else
                  {
                    PivotFilterType filterType = cache.Filter.FilterType.Value;
                    bool isDateFilter = filterType == PivotFilterType.DateEqual || filterType == PivotFilterType.DateNotEqual || filterType == PivotFilterType.DateOlderThan || filterType == PivotFilterType.DateOlderThanOrEqual || filterType == PivotFilterType.DateNewerThan || filterType == PivotFilterType.DateNewerThanOrEqual || filterType == PivotFilterType.DateBetween || filterType == PivotFilterType.DateNotBetween;
                    switch (filterType)
                    {
                      case PivotFilterType.DateEqual:
                        filterOperator = DateFilterOperator.EqualsTo;
                        break;
                      case PivotFilterType.DateNotEqual:
                        filterOperator = DateFilterOperator.NotEqualsTo;
                        break;
                      case PivotFilterType.DateOlderThan:
                        filterOperator = DateFilterOperator.Before;
                        break;
                      case PivotFilterType.DateOlderThanOrEqual:
                        filterOperator = DateFilterOperator.BeforeEqualsTo;
                        break;
                      case PivotFilterType.DateNewerThan:
                        filterOperator = DateFilterOperator.After;
                        break;
                      case PivotFilterType.DateNewerThanOrEqual:
                        filterOperator = DateFilterOperator.AfterEqualsTo;
                        break;
                      case PivotFilterType.DateBetween:
                        filterOperator = DateFilterOperator.Between;
                        break;
                      case PivotFilterType.DateNotBetween:
                        filterOperator = DateFilterOperator.NotBetween;
                        break;
                    }
                    // The mapped operator is written only for the eight date types; for anything
                    // else filterOperator keeps its default and is not used.
                    if (isDateFilter)
                      writer.WriteProperty("operator", (int) filterOperator);
                  }
                }
                if (customFilter.Conditions != null && customFilter.Conditions.Count > 0)
                {
                  writer.WritePropertyName("val");
                  writer.WriteStartArray();
                  bool first = true;
                  foreach (FilterCondition condition in customFilter.Conditions)
                  {
                    // Array items are joined with a raw comma written before every item except the
                    // first.
                    if (first)
                      first = false;
                    else
                      writer.WriteRaw(",");
                    // Each condition value is read as an OLE Automation date number using
                    // invariant culture and written as "yyyy-MM-ddTHH:mm:ss.fffZ", where T and Z
                    // are literal characters.
                    writer.WriteString(DateTime.FromOADate(Convert.ToDouble(condition.Value, (IFormatProvider) CultureInfo.InvariantCulture)).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                  }
                  writer.WriteEndArray();
                }
                writer.WriteProperty("isWholeDay", cache.Settings.ShowNoData);
                writer.WriteEndObject();
              }
            }
          }
          writer.WriteEndObject();
        }
      }
    }

    /// <summary>
    /// Keys each cache by its list position ("0", "1", ...), and the same position is written
    /// inside as cacheId. ReadPivotCache takes the id from the key first and lets a cacheId member
    /// override it.
    /// </summary>
    private void WritePivotCaches(IList<PivotCache2> caches, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      for (int index = 0; index < caches.Count; ++index)
      {
        writer.WritePropertyName(Convert.ToString(index));
        this.WritePivotCache(caches[index], index, writer);
        writer.WriteEmptyProperty();
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes one pivot cache: header flags, mostly only when they differ from defaults, then the
    /// source description, fields, calculated items and records. Fields must precede records,
    /// because the reader needs them to resolve record values.
    /// </summary>
    private void WritePivotCache(PivotCache2 cache, int cacheId, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      writer.WriteProperty("cacheId", cacheId);
      writer.WriteProperty("pivotCacheId", cache.loe);
      if (!cache.lnw)
        writer.WriteProperty("saveData", false);
      writer.WriteProperty("refreshedBy", cache.lns);
      // The refresh time is kept as an OLE Automation number and written with a literal trailing
      // Z; the reader parses it back with DateTime.Parse and converts it to an OLE Automation
      // number.
      writer.WriteProperty("refreshedDate", DateTime.FromOADate(cache.lnt).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'"));
      if (cache.lnl)
        writer.WriteProperty("backgroundQuery", cache.lnl);
      writer.WriteProperty("createdVersion", cache.lnm);
      writer.WriteProperty("refreshedVersion", cache.lnu);
      if (!cache.lnn)
        writer.WriteProperty("enableRefresh", false);
      if (cache.lno)
        writer.WriteProperty("invalid", true);
      // Written only when positive and no greater than createdVersion. For example 3 with
      // createdVersion 6 is kept, while 7 with createdVersion 6 is left out.
      if (cache.lnp > 0 && cache.lnp <= cache.lnm)
        writer.WriteProperty("minRefreshableVersion", cache.lnp);
      if (cache.lnq > 0)
        writer.WriteProperty("missingItemsLimit", cache.lnq);
      if (cache.lnr)
        writer.WriteProperty("optimizeMemory", true);
      // recordCount is the number of record rows in cache.ar.lph; the reader does not take it
      // back.
      writer.WriteProperty("recordCount", cache.ar.lph.Count);
      if (cache.lnv)
        writer.WriteProperty("refreshOnLoad", true);
      if (cache.lny)
        writer.WriteProperty("supportSubquery", true);
      if (cache.lnx)
        writer.WriteProperty("supportAdvancedDrill", true);
      if (cache.lnz)
        writer.WriteProperty("tupleCache", true);
      if (cache.loa)
        writer.WriteProperty("upgradeOnRefresh", true);
      // The enum name with its first letter lowered, such as "worksheet"; ReadPivotCache parses it
      // back ignoring case.
      writer.WriteProperty("sourceType", VisibilityConverter.LowerFirst(cache.loh.ToString()));
      switch (cache.loh)
      {
        case PivotCacheSourceType.Worksheet:
          // A named source wins: with sourceName set, sheet and ref are not written. Otherwise the
          // sheet and a non-empty ref are written.
          if (cache.bb != null)
          {
            writer.WriteProperty("sourceName", cache.bb);
            break;
          }
          if (cache.bd != null)
            writer.WriteProperty("sheet", cache.bd);
          if (!cache.bc.IsEmpty)
          {
            writer.WriteProperty("ref", cache.bc.ToString());
            break;
          }
          break;
      }
      this.WriteCacheFields(cache.be, writer);
      this.WriteCalculatedItems(cache.am, writer);
      this.WritePivotCacheRecords(cache, writer);
      writer.WriteEndObject();
    }

    private void WriteCalculatedItems(List<FormulaNode> items, JsonWriter2 writer)
    {
      writer.WritePropertyName("calculatedItems");
      writer.WriteStartArray();
      foreach (FormulaNode item in items)
        this.WriteCalculatedItem(item, writer);
      writer.WriteEndArray();
      writer.WriteEmptyProperty();
    }

    private void WriteCalculatedItem(FormulaNode item, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      writer.WriteProperty("formula", item.UnescapedText);
      writer.WritePropertyName("pivotArea");
      SheetSerializer.WritePivotArea(item.Criteria, writer, false);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes one array per record and one object per value index. Fields flagged IsDirty, which
    /// ReadCacheFields sets when a field has a non-empty entities list, write
    /// {"type":"x","value":index}. Other fields inline the item itself, and an index outside the
    /// item list yields an empty object.
    /// </summary>
    private void WritePivotCacheRecords(PivotCache2 cache, JsonWriter2 writer)
    {
      writer.WritePropertyName("pivotCacheRecords");
      writer.WriteStartArray();
      foreach (List<int> record in cache.ar.lph)
      {
        writer.WriteStartArray();
        int fieldIndex = 0;
        foreach (int itemIndex in record)
        {
          writer.WriteStartObject();
          CellFormula field = cache.be[fieldIndex];
          if (field.IsDirty)
          {
            writer.WriteProperty("type", "x");
            writer.WriteProperty("value", itemIndex);
          }
          else if (field.Items.Count > itemIndex)
          {
            CellValue2 value = field.Items[itemIndex];
            switch (value.Kind)
            {
              case PivotAxisCode.B:
                writer.WriteProperty("type", "b");
                writer.WriteProperty("value", value.BoolValue);
                break;
              case PivotAxisCode.D:
                writer.WriteProperty("type", "d");
                writer.WriteProperty("value", FormatDate(value.DateValue));
                break;
              case PivotAxisCode.E:
                writer.WriteProperty("type", "e");
                writer.WriteProperty("value", value.ErrorValue.ToString());
                break;
              case PivotAxisCode.M:
                writer.WriteProperty("type", "m");
                break;
              case PivotAxisCode.N:
                writer.WriteProperty("type", "n");
                writer.WriteProperty("value", value.NumberValue);
                break;
              case PivotAxisCode.S:
                writer.WriteProperty("type", "s");
                writer.WriteProperty("value", value.StringValue);
                break;
            }
          }
          // The field position advances once per value, so the nth value of a record is read
          // against the nth cache field.
          ++fieldIndex;
          writer.WriteEndObject();
        }
        writer.WriteEndArray();
      }
      writer.WriteEndArray();
      writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Midnight values use "M/d/yyyy" and others the sortable "s" pattern; the readers use
    /// DateTime.Parse with invariant culture on either form.
    /// </summary>
    private static string FormatDate(DateTime value)
    {
      if (value.Date == value)
        return value.ToString("M/d/yyyy");
      return value.ToString("s");
    }

    private void WriteCacheFields(List<CellFormula> fields, JsonWriter2 writer)
    {
      writer.WritePropertyName("fields");
      writer.WriteStartArray();
      foreach (CellFormula field in fields)
        this.WriteCacheField(field, writer);
      writer.WriteEndArray();
      writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Writes one cache field. Most flags appear only when they differ from their defaults, and the
    /// reader's GetValueOrDefault calls supply the same defaults back. Each JSON key pairs with one
    /// field property: containsDate with IsAbsolute, containsNumber with IsWrapped, containsInteger
    /// with IsRelative, minDate with ModifiedAt, maxDate with CreatedAt, minValue with Offset and
    /// maxValue with Scale.
    /// </summary>
    private void WriteCacheField(CellFormula field, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      writer.WriteProperty("name", StyleConverter3.DecodeControlChars(field.Text));
      if (field.Tag != null)
        writer.WriteProperty("caption", field.Tag);
      if (field.Name != null)
        writer.WriteProperty("formula", field.Name);
      // numFmtId is written for 0 and above; a negative Length means no number format id.
      if (field.Length >= 0)
        writer.WriteProperty("numFmtId", field.Length);
      if (!field.IsActive)
        writer.WriteProperty("databaseField", field.IsActive);
      if (field.Weight > 0)
        writer.WriteProperty("hierarchy", field.Weight);
      if (field.Level > 0)
        writer.WriteProperty("level", field.Level);
      if (field.Depth > 0)
        writer.WriteProperty("mappingCount", field.Depth);
      if (field.IsLocked)
        writer.WriteProperty("memberPropertyField", field.IsLocked);
      if (field.Pattern != null)
        writer.WriteProperty("propertyName", field.Pattern);
      if (field.IsVolatile)
        writer.WriteProperty("serverField", field.IsVolatile);
      if (field.Mode > 0)
        writer.WriteProperty("sqlType", field.Mode);
      if (!field.IsVisible)
        writer.WriteProperty("uniqueList", field.IsVisible);
      if (!field.IsResizable)
        writer.WriteProperty("containsSemiMixedTypes", false);
      if (!field.IsSelectable)
        writer.WriteProperty("containsNonDate", false);
      // containsDate is written only when the field holds more than one item, or exactly one item
      // that is not the missing kind M, so a field whose only item is missing writes no date flag.
      if (field.IsAbsolute && (field.Items.Count > 1 || field.Items.Count == 1 && field.Items.First<CellValue2>().Kind != PivotAxisCode.M))
        writer.WriteProperty("containsDate", true);
      if (!field.IsEditable)
        writer.WriteProperty("containsString", false);
      if (field.IsRequired)
        writer.WriteProperty("containsBlank", true);
      if (field.IsMerged)
        writer.WriteProperty("containsMixedTypes", true);
      // containsNumber and containsInteger are suppressed for date fields, which write minDate and
      // maxDate instead of numeric bounds.
      if (field.IsWrapped && !field.IsAbsolute)
        writer.WriteProperty("containsNumber", true);
      if (field.IsRelative && !field.IsAbsolute)
        writer.WriteProperty("containsInteger", true);
      if (field.IsDirty && field.IsSealed)
        writer.WriteProperty("longText", false);
      // Date fields write minDate and maxDate through FormatDate; numeric or integer fields write
      // minValue and maxValue instead.
      if (field.IsAbsolute)
      {
        writer.WriteProperty("minDate", FormatDate(field.ModifiedAt));
        writer.WriteProperty("maxDate", FormatDate(field.CreatedAt));
      }
      else if (field.IsWrapped || field.IsRelative)
      {
        writer.WriteProperty("minValue", field.Offset);
        writer.WriteProperty("maxValue", field.Scale);
      }
      // Only fields flagged IsDirty list their items as entities, matching the index-only form
      // WritePivotCacheRecords uses for them.
      if (field.IsDirty)
      {
        writer.WritePropertyName("entities");
        this.WriteSharedItems(field.Items, writer);
        writer.WriteEmptyProperty();
      }
      if (field.Shared != null)
        this.WriteFieldGroup(field.Shared, writer);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes the group under "fieldGroup". par and base appear only when positive and non-negative
    /// respectively. Range settings are written only when the hasRangeGroup flag (Descending) is
    /// set, then discrete indexes and group items.
    /// </summary>
    private void WriteFieldGroup(LookupOptions group, JsonWriter2 writer)
    {
      writer.WritePropertyName("fieldGroup");
      writer.WriteStartObject();
      if (group.ColumnIndex > 0)
        writer.WriteProperty("par", group.ColumnIndex);
      if (group.TopCount >= 0)
        writer.WriteProperty("base", group.TopCount);
      if (group.Descending)
      {
        writer.WriteProperty("hasRangeGroup", true);
        if (!group.IsEnabled)
          writer.WriteProperty("autoStart", false);
        if (!group.IgnoreCase)
          writer.WriteProperty("autoEnd", false);
        if (group.Format != GroupByType.None)
          writer.WriteProperty("groupBy", VisibilityConverter.LowerFirst(group.Format.ToString()));
        if (group.LowerBound > 0.0)
          writer.WriteProperty("startNum", group.LowerBound);
        if (group.UpperBound > 0.0)
          writer.WriteProperty("endNum", group.UpperBound);
        // startDate and endDate are written but ReadFieldGroup skips them; ApplyFieldGroupDates
        // later copies them from the base field's minDate and maxDate.
        if (group.StartDate != new DateTime())
          writer.WriteProperty("startDate", group.StartDate.ToString("s", (IFormatProvider) CultureInfo.InvariantCulture));
        if (group.EndDate != new DateTime())
          writer.WriteProperty("endDate", group.EndDate.ToString("s", (IFormatProvider) CultureInfo.InvariantCulture));
        if (group.Scale != 1.0)
          writer.WriteProperty("groupInterval", group.Scale);
      }
      if (group.ColumnIndexes.Count > 0)
      {
        writer.WritePropertyName("discreteGroup");
        writer.WriteArray(group.ColumnIndexes.ToArray());
        writer.WriteEmptyProperty();
      }
      if (group.Values.Count > 0)
      {
        writer.WritePropertyName("groupItems");
        this.WriteSharedItems(group.Values, writer);
        writer.WriteEmptyProperty();
      }
      writer.WriteEndObject();
      writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Writes each shared item as a typed object using the same b, d, e, m, n and s codes as the
    /// records. Missing items (m) carry no value.
    /// </summary>
    private void WriteSharedItems(List<CellValue2> items, JsonWriter2 writer)
    {
      writer.WriteStartArray();
      foreach (CellValue2 item in items)
      {
        writer.WriteStartObject();
        switch (item.Kind)
        {
          case PivotAxisCode.B:
            writer.WriteProperty("type", "b");
            writer.WriteProperty("value", item.BoolValue);
            break;
          case PivotAxisCode.D:
            writer.WriteProperty("type", "d");
            writer.WriteProperty("value", FormatDate(item.DateValue));
            break;
          case PivotAxisCode.E:
            writer.WriteProperty("type", "e");
            writer.WriteProperty("value", item.ErrorValue.ToString());
            break;
          case PivotAxisCode.M:
            writer.WriteProperty("type", "m");
            break;
          case PivotAxisCode.N:
            writer.WriteProperty("type", "n");
            writer.WriteProperty("value", item.NumberValue);
            break;
          case PivotAxisCode.S:
            writer.WriteProperty("type", "s");
            writer.WriteProperty("value", item.StringValue);
            break;
        }
        // ReadSharedItems restores this as IsVolatile, and ReadPivotCache then indexes those items
        // per field in cache.bg.
        if (item.IsVolatile)
          writer.WriteProperty("isCalculatedItem", true);
        writer.WriteEndObject();
      }
      writer.WriteEndArray();
    }

    /// <summary>
    /// Returns true only when export options are set and ShowGrid is on; WriteWorkbook then drops
    /// the pivotCaches section.
    /// </summary>
    private bool ShouldSkipPivotCaches()
    {
      if (this.viewOptions != null && this.viewOptions.ShowGrid)
        return true;
      return false;
    }

    /// <summary>
    /// Returns true only when save options are set and ShowValues is on. ReadPivotCaches still
    /// parses each cache, so the stream advances, but stores none.
    /// </summary>
    private bool ShouldSkipPivotCacheRead()
    {
      if (this.saveOptions != null && this.saveOptions.ShowValues)
        return true;
      return false;
    }

    /// <summary>
    /// Writes an object keyed by sheet name. Without the ShowComments export option, protected
    /// sheets are left out entirely and the rest are fully serialized; with it, every sheet becomes
    /// a stub holding only its name.
    /// </summary>
    private void WriteSheets(IEnumerable<Worksheet2> sheets, JsonWriter2 writer, StringCache cache)
    {
      writer.WriteStartObject();
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) sheets)
      {
        if (this.viewOptions == null || !this.viewOptions.ShowComments)
        {
          if (!sheet.IsProtected)
          {
            // Pivot tables flagged IsUpdated reload their fields before the sheet is written, so
            // their output matches current data.
            foreach (PivotTableModel pivot in ((PivotSheet) (object) sheet.Conditions).Tables)
            {
              if (pivot.IsUpdated)
                pivot.ReloadFields();
            }
            writer.WritePropertyName(sheet.Name);
            // A fresh SheetSerializer per sheet shares the workbook's string cache, which collects
            // images for richDataImages.
            new SheetSerializer() { ExportOptions = this.viewOptions }.WriteSheet(sheet, writer, cache);
            writer.WriteEmptyProperty();
          }
        }
        else
        {
          writer.WritePropertyName(sheet.Name);
          writer.WriteStartObject();
          writer.WriteProperty("name", sheet.Name);
          writer.WriteEndObject();
        }
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// A null collection still produces an empty array, so "names" is always a valid value.
    /// </summary>
    public static void WriteDefinedNames(INameCollection names, JsonWriter2 writer)
    {
      writer.WriteStartArray();
      if (names != null)
      {
        foreach (CellFormat5 definedName in names)
          WriteDefinedName(writer, definedName, names);
      }
      writer.WriteEndArray();
    }

    /// <summary>
    /// Skips hidden names, names whose Text contains a bracketed digit such as "[1]", and names
    /// starting with "_xlnm." unless they end with "Print_Area". "_xlnm.Print_Area" is written as
    /// "Print_Area", which ReadDefinedNames maps back.
    /// </summary>
    internal static void WriteDefinedName(JsonWriter2 writer, CellFormat5 definedName, INameCollection names)
    {
      if (definedName.IsHidden)
        return;
      if (Regex.IsMatch(definedName.Text, "\\[\\d]", RegexOptions.CultureInvariant))
        return;
      if (definedName.FontName.StartsWith("_xlnm.", StringComparison.Ordinal) && !definedName.FontName.EndsWith("Print_Area", StringComparison.Ordinal))
        return;
      writer.WriteStartObject();
      if (definedName.FontName.Equals("_xlnm.Print_Area", StringComparison.Ordinal))
        writer.WriteProperty("name", "Print_Area");
      else
        writer.WriteProperty("name", definedName.FontName);
      // The formula is produced by the collection in Json output format, not read from Text.
      writer.WriteProperty("formula", names.GetFormula(definedName.FontName, false, OutputFormat.Json, false));
      // Row and column are always written as 0; ReadDefinedNames reads neither.
      writer.WriteProperty("row", 0);
      writer.WriteProperty("col", 0);
      if (!string.IsNullOrEmpty(definedName.Color))
        writer.WriteProperty("comment", definedName.Color);
      writer.WriteProperty("isReadOnly", definedName.IsLocked);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes each entry of the style map as name, formula, optional sheetTabName and row and
    /// column. A null row or column is written as 0, and the whole section is skipped when the map
    /// is empty.
    /// </summary>
    private static void WriteFormatStringNames(SpreadsheetDocument document, JsonWriter2 writer)
    {
      Dictionary<string, FormatOptions> formatNames = SharedStyleCollector.BuildStyleMap(document);
      if (formatNames.Count <= 0)
        return;
      writer.WritePropertyName("formatStringNames");
      writer.WriteStartArray();
      foreach (FormatOptions formatName in formatNames.Values)
      {
        writer.WriteStartObject();
        writer.WriteProperty("name", formatName.f);
        writer.WriteProperty("formula", formatName.g);
        if (!string.IsNullOrEmpty(formatName.h))
          writer.WriteProperty("sheetTabName", formatName.h);
        writer.WriteProperty("row", formatName.i.GetValueOrDefault());
        writer.WriteProperty("col", formatName.j.GetValueOrDefault());
        writer.WriteEndObject();
      }
      writer.WriteEndArray();
      writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Writes the first ActiveIndex named style entries. Each state is rebuilt from the number
    /// format entry at the run's StartIndex, labeled with the run's text and normalized before
    /// StyleConverter3 writes it.
    /// </summary>
    private void WriteNamedStyles(SpreadsheetDocument document, JsonWriter2 writer)
    {
      writer.WriteStartArray();
      IWorkbookModel model = document.Events.sr;
      for (int index = 0; index < model.ActiveIndex; ++index)
      {
        RichTextRun2 run = model.RichTexts[index];
        CellFormatState state = model.NumberFormats[run.StartIndex].a(model as StyleSheet);
        state.FormatCodeText = run.Text;
        state.Format.Normalize();
        StyleConverter3.WriteStyleEntry(document, state, writer, null, null);
      }
      writer.WriteEndArray();
    }

    /// <summary>
    /// Wraps the element's cell format in its own object; element.f selects which format GetFormat
    /// returns.
    /// </summary>
    internal static void WriteStyleFormat(TableStyleElement element, JsonWriter2 writer, SpreadsheetDocument document)
    {
      writer.WriteStartObject();
      StyleConverter3.WriteCellFormat(document, element.GetFormat(element.f), null, writer, false, null);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes tab strip and scrollbar settings only where they differ from defaults. A scrollbar
    /// set to Hide is written as false and one set to Auto as the string "auto"; any other mode is
    /// left out.
    /// </summary>
    private void WriteTabStripOptions(SpreadsheetDocument document, JsonWriter2 writer)
    {
      if (document.Views.ai != 0U)
        writer.WriteProperty("startSheetIndex", (double) document.Views.ai);
      if (document.Views.ShowHorizontalScroll == VisibilityMode.Hide)
        writer.WriteProperty("showHorizontalScrollbar", false);
      else if (document.Views.ShowHorizontalScroll == VisibilityMode.Auto)
        writer.WriteProperty("showHorizontalScrollbar", "auto");
      if (document.Views.ShowVerticalScroll == VisibilityMode.Hide)
        writer.WriteProperty("showVerticalScrollbar", false);
      else if (document.Views.ShowVerticalScroll == VisibilityMode.Auto)
        writer.WriteProperty("showVerticalScrollbar", "auto");
      // TabRatio is stored in thousandths: 600 is written as 0.6, and the reader multiplies 0.6 by
      // 1000 to get 600. The value 500 is omitted.
      if (document.Views.TabRatio != 500)
        writer.WriteProperty("tabStripRatio", (double) document.Views.TabRatio / 1000.0);
      if (!document.Views.ShowSheetTabs)
        writer.WriteProperty("tabStripVisible", false);
      if (!document.Views.TabStrip.j)
        writer.WriteProperty("allowSheetReorder", false);
      if (!document.Views.TabStrip.k)
        writer.WriteProperty("newTabVisible", false);
      if (document.Views.TabStrip.l != HeaderVisibility.Auto)
        writer.WriteProperty("allSheetsListVisible", (int) document.Views.TabStrip.l);
      if (!document.Views.TabStrip.i)
        writer.WriteProperty("tabEditable", false);
      if (!document.Views.TabStrip.h)
        writer.WriteProperty("tabNavigationVisible", false);
      if (document.Views.TabStrip.m != SpreadJSTabStripPosition.Bottom)
        writer.WriteProperty("tabStripPosition", (object) document.Views.TabStrip.m);
      // A width of 80 is left out.
      if (document.Views.TabStrip.n == 80)
        return;
      writer.WriteProperty("tabStripWidth", document.Views.TabStrip.n);
    }

    /// <summary>
    /// Keys are 1-based: the first external reference is written as sheet 1.
    /// </summary>
    private void WriteExternalReferences(SpreadsheetDocument document, JsonWriter2 writer)
    {
      writer.WriteStartObject();
      for (int index = 0; index < document.ExternalReferences.Count; ++index)
        WorkbookJson.WriteSheet(index + 1, document.ExternalReferences[index], writer);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Clears the theme version so a file without defaultThemeVersion reads back as 0 rather than
    /// keeping an older value.
    /// </summary>
    internal static void ResetThemeVersion(SpreadsheetDocument document)
    {
      document.Hyperlinks.Index = 0;
    }

    /// <summary>
    /// Reads a whole workbook from the stream, then moves hidden sheets to SheetTabs2 and reports
    /// the first invalid formula of each data validation rule into errors. The StreamReader is
    /// disposed at the end, which also closes the stream.
    /// </summary>
    public void ReadWorkbook(SpreadsheetDocument document, Stream stream, IList<JsonError> errors)
    {
      ResetThemeVersion(document);
      using (StreamReader streamReader = new StreamReader(stream))
      {
        // A seekable stream is rewound first, so a stream already read from is parsed from its
        // start.
        if (stream.CanSeek)
          stream.Seek(0L, SeekOrigin.Begin);
        using (JsonTokenReader reader = new JsonTokenReader((TextReader) streamReader))
        {
          // These collections are filled while sheets are parsed and consumed by FinishReading,
          // because applying them needs every sheet, named style and row and column size in place.
          Dictionary<CellStyle, Dictionary<string, CacheSet>> styleCaches = new Dictionary<CellStyle, Dictionary<string, CacheSet>>();
          List<StyleRangeSelector> styleSelectors = new List<StyleRangeSelector>();
          Dictionary<string, StyleReference> stylePool = new Dictionary<string, StyleReference>();
          List<PageSetupData> slicerPlacements = new List<PageSetupData>();
          List<PictureModel> pictures = new List<PictureModel>();
          List<CommentRecord> comments = new List<CommentRecord>();
          List<AttributeBag> sheetAttributes = new List<AttributeBag>();
          List<AttributeBag> anchorAttributes = new List<AttributeBag>();
          Dictionary<int, PivotCache2> pivotCaches = new Dictionary<int, PivotCache2>();
          Dictionary<string, RangeMap<string>> sheetNameMaps = new Dictionary<string, RangeMap<string>>();
          List<FormatOptions> formatStringNames = new List<FormatOptions>();
          ReferenceResolver resolver = new ReferenceResolver();
          int activeSheetIndex;
          this.ReadWorkbookProperties(document, reader, styleCaches, styleSelectors, stylePool, slicerPlacements, pictures, comments, sheetAttributes, anchorAttributes, pivotCaches, sheetNameMaps, out activeSheetIndex, errors, formatStringNames, resolver);
          this.FinishReading(document, activeSheetIndex, styleCaches, styleSelectors, stylePool, slicerPlacements, pictures, comments, sheetAttributes, anchorAttributes, pivotCaches, sheetNameMaps, formatStringNames, resolver);
          // Hidden sheets are collected first and moved afterwards, so Worksheets2 is not changed
          // while it is being enumerated.
          List<Worksheet2> hiddenSheets = new List<Worksheet2>();
          foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
          {
            if (sheet.IsHidden)
              hiddenSheets.Add(sheet);
          }
          foreach (Worksheet2 sheet in hiddenSheets)
          {
            document.Worksheets2.Remove(sheet);
            document.SheetTabs2.Add(sheet);
          }
        }
      }
      // Only the first invalid formula of a rule is reported, as one DataValidationJsonError
      // carrying the sheet name and rule.y.
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        foreach (DataValidationRule rule in sheet.DataValidations.mh)
        {
          List<string> invalidFormulas = rule.a(sheet);
          if (invalidFormulas != null && invalidFormulas.Count > 0)
          {
            DataValidationJsonError validationJsonError = new DataValidationJsonError("Invalid formula", sheet.Name, rule.y, invalidFormulas[0]);
            errors.Add((JsonError) validationJsonError);
          }
        }
      }
      document.CellMap.ev();
    }

    /// <summary>
    /// Reads an array of flat objects. The loops stop at the first EndObject or EndArray they meet,
    /// which works because entries have no nested values.
    /// </summary>
    private static void ReadFormatStringNames(List<FormatOptions> formatNames, JsonTokenReader reader)
    {
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          FormatOptions formatName = new FormatOptions();
          while (reader.abq())
          {
            if (reader.nw == JsonTokenType2.EndObject)
              break;
            if (reader.nw == JsonTokenType2.PropertyName)
            {
              switch (reader.nx as string)
              {
                case "name":
                  formatName.f = reader.abs();
                  continue;
                case "formula":
                  formatName.g = reader.abs();
                  continue;
                case "sheetTabName":
                  formatName.h = reader.abs();
                  continue;
                case "row":
                  // A null row or column is stored as 0 with HasValue true, so every entry read
                  // here has both values set.
                  formatName.i = new int?(reader.abr().GetValueOrDefault());
                  continue;
                case "col":
                  formatName.j = new int?(reader.abr().GetValueOrDefault());
                  continue;
                default:
                  continue;
              }
            }
          }
          formatNames.Add(formatName);
        }
      }
    }

    /// <summary>
    /// Hides the rows that each sheet's own filter excludes, then the rows excluded by table
    /// filters, skipping tables bound to a data manager table.
    /// </summary>
    private void ApplyAutoFilters(SpreadsheetDocument document)
    {
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        IEnumerable<IndexSpan> visibleRanges;
        IEnumerable<IndexSpan> hiddenRanges;
        sheet.Hyperlinks.AutoFilter.CalculateVisibleRanges(sheet, out visibleRanges, out hiddenRanges);
        sheet.Rows.SetHidden(hiddenRanges, true);
        foreach (TableDefinition table in (IEnumerable<TableDefinition>) sheet.Tables.Tables)
        {
          if (string.IsNullOrEmpty(table.DataManagerTableBinding))
          {
            table.AutoFilter.AutoFilter.CalculateVisibleRanges(sheet, out visibleRanges, out hiddenRanges);
            sheet.Rows.SetHidden(hiddenRanges, true);
          }
        }
      }
    }

    /// <summary>
    /// Parses the top-level workbook object key by key until the EndObject at the depth captured on
    /// entry. Sheets are read as soon as "sheets" or "sheetTabs" appears, so keys they depend on,
    /// such as "frc" and "sheetCount", must come earlier in the file; the writer emits sheetCount
    /// before sheets. The background image is attached to sheets only after the loop.
    /// </summary>
    private void ReadWorkbookProperties(SpreadsheetDocument document, JsonTokenReader reader, Dictionary<CellStyle, Dictionary<string, CacheSet>> styleCaches, List<StyleRangeSelector> styleSelectors, Dictionary<string, StyleReference> stylePool, List<PageSetupData> slicerPlacements, List<PictureModel> pictures, List<CommentRecord> comments, List<AttributeBag> sheetAttributes, List<AttributeBag> anchorAttributes, Dictionary<int, PivotCache2> pivotCaches, Dictionary<string, RangeMap<string>> sheetNameMaps, out int activeSheetIndex, IList<JsonError> errors, List<FormatOptions> formatStringNames, ReferenceResolver resolver)
    {
      activeSheetIndex = 0;
      int depth = reader.nz;
      // The background image is held until every sheet has been read, then added to each of them.
      MemoryStream image = (MemoryStream) null;
      ImageType type = ImageType.PNG;
      ImageLayout layout = ImageLayout.Stretch;
      GcBitmap bitmap = (GcBitmap) null;
      // These presets equal the defaults the writer leaves out: iterative calculation on, maximum
      // change 0.01, maximum iterations 1000.
      document.Initialize();
      document.CellMap.ed = true;
      document.CellMap.eh = 0.01;
      document.CellMap.eg = 1000;
      int sheetCount = 0;
      // Set only by the "frc" key and passed to every ReadSheets call that follows it.
      bool fullRecalc = false;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "referenceStyle":
              reader.abq();
              if (Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e) != 1)
                continue;
              document.IsCalculating = true;
              continue;
            // singleCharWidth and dpi are read past and ignored.
            case "singleCharWidth":
              reader.abq();
              continue;
            case "dpi":
              reader.abq();
              continue;
            case "incrementalCalculation":
              reader.abq();
              document.Validations.Protected = Convert.ToBoolean(reader.nx);
              continue;
            case "allowDragHeaderToMove":
              reader.abq();
              document.Validations.Revision = Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e);
              continue;
            case "docProps":
              reader.abq();
              this.ReadDocumentProperties(reader, document);
              continue;
            // fullRecalc is true only when the value equals the long integer 1, so 1.0 or true
            // leave it false.
            case "frc":
              reader.abq();
              fullRecalc = object.Equals(reader.nx, (object) 1L);
              continue;
            case "builtInFileIcons":
              reader.abq();
              document.Validations.Creator = SheetSerializer.ReadJsonText(reader);
              continue;
            case "version":
              reader.abq();
              document.Validations.Text = (string) reader.nx;
              continue;
            case "users":
              reader.abq();
              this.ReadUsers(reader, document);
              continue;
            // Only the value 1 switches to Manual; any other number leaves the mode as it was.
            case "calculationMode":
              if (reader.abr().Value != 1)
                continue;
              document.Tables.Mode = CalculationMode.Manual;
              continue;
            case "defaultThemeVersion":
              reader.abq();
              document.Hyperlinks.Index = Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e);
              continue;
            case "numbersFitMode":
              document.FitMode = (NumbersFitMode) reader.abr().Value;
              continue;
            case "iterativeCalculation":
              document.CellMap.ed = reader.abv().Value;
              continue;
            case "iterativeCalculationMaximumChange":
              document.CellMap.eh = reader.abu().Value;
              continue;
            case "iterativeCalculationMaximumIterations":
              document.CellMap.eg = reader.abr().Value;
              continue;
            case "allowDynamicArray":
              document.Validations.AllowDynamicArray = reader.abv().Value;
              continue;
            case "enableAccessibility":
              document.Validations.EnableAccessibility = reader.abv().Value;
              continue;
            case "pivotAreaReference":
              document.Validations.Count = reader.abr().Value;
              continue;
            case "formulaFormatHint":
              document.Validations.FormulaFormatHint = reader.abv().Value;
              continue;
            case "scrollbarAppearance":
              document.Validations.Number = reader.abr().Value;
              continue;
            case "tabNavigationVisible":
              document.Views.TabStrip.h = reader.abv().Value;
              continue;
            case "tabStripPosition":
              // Enum.Parse is case-sensitive here and throws ArgumentException for a name the enum
              // does not define.
              document.Views.TabStrip.m = (SpreadJSTabStripPosition) Enum.Parse(typeof (SpreadJSTabStripPosition), reader.abs());
              continue;
            case "tabStripWidth":
              document.Views.TabStrip.n = reader.abr().Value;
              continue;
            case "tabEditable":
              document.Views.TabStrip.i = reader.abv().Value;
              continue;
            case "newTabVisible":
              document.Views.TabStrip.k = reader.abv().Value;
              continue;
            case "allSheetsListVisible":
              document.Views.TabStrip.l = (HeaderVisibility) reader.abr().Value;
              continue;
            case "allowSheetReorder":
              document.Views.TabStrip.j = reader.abv().Value;
              continue;
            case "namedStyles":
              reader.abq();
              ReadNamedStyles(document, reader, stylePool);
              continue;
            // Both keys feed the same sheetsByIndex map; sheetTabs entries continue numbering
            // after the visible sheets and are moved to SheetTabs2 at the end of ReadWorkbook.
            case "sheets":
            case "sheetTabs":
              reader.abq();
              this.ReadSheets(document, reader, styleCaches, styleSelectors, stylePool, slicerPlacements, pictures, comments, sheetAttributes, anchorAttributes, sheetNameMaps, errors, sheetCount, resolver, fullRecalc);
              continue;
            case "richDataImages":
              ReadRichDataImages(reader, resolver);
              continue;
            case "names":
              reader.abq();
              ReadDefinedNames(document.CellMap.ek, reader);
              continue;
            case "activeSheetIndex":
              reader.abq();
              activeSheetIndex = Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e);
              continue;
            // Zero and negative values are ignored, matching the writer, which only writes a
            // non-zero value.
            case "startSheetIndex":
              reader.abq();
              int startSheetIndex = Convert.ToInt32(reader.nx, (IFormatProvider) FormatContext.e);
              if (startSheetIndex <= 0)
                continue;
              document.Views.ai = (uint) startSheetIndex;
              continue;
            case "sparklineExs":
              reader.abq();
              this.ReadSparklineExtensions(reader, document);
              continue;
            case "showHorizontalScrollbar":
              reader.abq();
              document.Views.ShowHorizontalScroll = JsonHelper.ParseVisibility(reader.nx);
              continue;
            case "showVerticalScrollbar":
              reader.abq();
              document.Views.ShowVerticalScroll = JsonHelper.ParseVisibility(reader.nx);
              continue;
            case "tabStripRatio":
              // Multiplies by 1000 and truncates toward zero: 0.6 becomes 600 and 0.6005 also
              // becomes 600.
              document.Views.TabRatio = (int) (reader.abu().Value * 1000.0);
              continue;
            case "tabStripVisible":
              document.Views.ShowSheetTabs = reader.abv().Value;
              continue;
            case "highlightInvalidData":
              document.Validations.HighlightInvalidData = reader.abv().Value;
              continue;
            case "formatStringNames":
              ReadFormatStringNames(formatStringNames, reader);
              continue;
            case "backColor":
              string backColor = reader.abs();
              if (string.IsNullOrEmpty(backColor))
                continue;
              document.Validations.FirstColor = StyleConverter3.ParseColor(backColor);
              continue;
            case "grayAreaBackColor":
              string grayAreaBackColor = reader.abs();
              if (string.IsNullOrEmpty(grayAreaBackColor))
                continue;
              document.Validations.SecondColor = StyleConverter3.ParseColor(grayAreaBackColor);
              continue;
            // Accepts only a data URI that contains "base64" and a comma. The bytes after the last
            // comma are decoded, the image type comes from the URI header, and a bitmap is decoded
            // to learn the pixel size.
            case "backgroundImage":
              string base64String = reader.abs();
              if (string.IsNullOrEmpty(base64String))
                continue;
              int commaIndex = base64String.LastIndexOf(",", StringComparison.Ordinal);
              if (commaIndex == -1 || !base64String.Contains("base64"))
                continue;
              image = new MemoryStream(Convert.FromBase64String(base64String.Substring(commaIndex + 1)));
              type = ChartConverter.ToImageType(StyleConverter3.GetImageFormat(base64String));
              bitmap = new GcBitmap((Stream) image, 0, new Rectangle?(), false);
              bitmap.ApplyLicenseKey(PictureData.LicenseKey);
              continue;
            // Only 0 to 3 change the layout; other numbers keep the Stretch default.
            case "backgroundImageLayout":
              int? layoutValue = reader.abr();
              if (!layoutValue.HasValue)
                continue;
              switch (layoutValue.Value)
              {
                case 0:
                  layout = ImageLayout.Stretch;
                  continue;
                case 1:
                  layout = ImageLayout.Center;
                  continue;
                case 2:
                  layout = ImageLayout.Zoom;
                  continue;
                case 3:
                  layout = ImageLayout.None;
                  continue;
                default:
                  continue;
              }
            // Must be read before "sheets", because ReadSheets uses it to create placeholder
            // sheets.
            case "sheetCount":
              sheetCount = reader.abr().Value;
              continue;
            // Caches read here are linked to pivot tables by id in FinishReading.
            case "pivotCaches":
              reader.abq();
              this.ReadPivotCaches(reader, document, pivotCaches);
              continue;
            case "slicerCaches":
              reader.abq();
              this.ReadSlicerCaches(reader, document);
              continue;
            case "tableSlicerCaches":
              reader.abq();
              this.ReadTableSlicerCaches(reader, document);
              continue;
            // AppendJson writes the object's text after a leading "{" added here, and its final
            // character is then removed; the resulting text is written back raw by WriteWorkbook.
            case "dataManager":
              reader.abq();
              StringBuilder stringBuilder = new StringBuilder();
              stringBuilder.Append('{');
              SheetSerializer.AppendJson(reader, stringBuilder);
              stringBuilder.Remove(stringBuilder.Length - 1, 1);
              document.hd = stringBuilder.ToString();
              continue;
            case "namedCellTemplates":
              reader.abq();
              document.Validations.Company = SheetSerializer.ReadJsonText(reader);
              continue;
            case "sheetTabCount":
              document.FirstSheetIndex = reader.abr().Value;
              continue;
            // Adds to the number of sheets loaded so far: with 3 visible sheets already read, a
            // value of 1 gives active index 4. This relies on the writer emitting this key after
            // "sheets".
            case "activeSheetTabIndex":
              activeSheetIndex = document.Worksheets2.Count + reader.abr().Value;
              continue;
            case "externalReference":
              reader.abq();
              WorkbookJson.ReadSheets(document, reader);
              continue;
            case "allowInvalidFormula":
              document.Validations.AllowInvalidFormula = reader.abv().Value;
              continue;
            case "allowUserDragDrop":
              document.Validations.AllowUserDragDrop = reader.abv().Value;
              continue;
            case "allowUserDragFill":
              document.Validations.AllowUserDragFill = reader.abv().Value;
              continue;
            case "allowUserZoom":
              document.Validations.AllowUserZoom = reader.abv().Value;
              continue;
            case "allowUserResize":
              document.Validations.AllowUserResize = reader.abv().Value;
              continue;
            case "allowUndo":
              document.Validations.AllowUndo = reader.abv().Value;
              continue;
            case "allowContextMenu":
              document.Validations.AllowContextMenu = reader.abv().Value;
              continue;
            case "allowUserDeselect":
              document.Validations.AllowUserDeselect = reader.abv().Value;
              continue;
            case "defaultDragFillType":
              document.Validations.Fill = (FillMode) reader.abr().Value;
              continue;
            case "showDragFillSmartTag":
              document.Validations.ShowDragFillSmartTag = reader.abv().Value;
              continue;
            case "scrollbarShowMax":
              document.Validations.ScrollbarShowMax = reader.abv().Value;
              continue;
            case "scrollbarMaxAlign":
              document.Validations.ScrollbarMaxAlign = reader.abv().Value;
              continue;
            case "cutCopyIndicatorVisible":
              document.Validations.CutCopyIndicatorVisible = reader.abv().Value;
              continue;
            case "cutCopyIndicatorBorderColor":
              document.Validations.Color = reader.abs();
              continue;
            case "showResizeTip":
              document.Validations.Resize = (ResizeAxis) reader.abr().Value;
              continue;
            case "showDragDropTip":
              document.Validations.ShowDragDropTip = reader.abv().Value;
              continue;
            case "showDragFillTip":
              document.Validations.ShowDragFillTip = reader.abv().Value;
              continue;
            case "scrollIgnoreHidden":
              document.Validations.ScrollIgnoreHidden = reader.abv().Value;
              continue;
            case "showScrollTip":
              document.Validations.Gridlines = (GridlineAxis) reader.abr().Value;
              continue;
            case "columnResizeMode":
              document.Validations.ViewType = (ViewType2) reader.abr().Value;
              continue;
            case "rowResizeMode":
              document.Validations.SecondViewType = (ViewType2) reader.abr().Value;
              continue;
            case "useTouchLayout":
              document.Validations.UseTouchLayout = reader.abv().Value;
              continue;
            case "hideSelection":
              document.Validations.HideSelection = reader.abv().Value;
              continue;
            case "allowUserEditFormula":
              document.Validations.AllowUserEditFormula = reader.abv().Value;
              continue;
            case "enableFormulaTextbox":
              document.Validations.EnableFormulaTextbox = reader.abv().Value;
              continue;
            case "resizeZeroIndicator":
              document.Validations.Calculation = (CalculationMode2) reader.abr().Value;
              continue;
            case "autoFitType":
              document.Validations.Scope = (CopyScope) reader.abr().Value;
              continue;
            case "calcOnDemand":
              document.Validations.CalcOnDemand = reader.abv().Value;
              continue;
            case "dynamicReferences":
              document.Validations.DynamicReferences = reader.abv().Value;
              continue;
            case "allowCopyPasteExcelStyle":
              document.Validations.AllowCopyPasteExcelStyle = reader.abv().Value;
              continue;
            case "allowExtendPasteRange":
              document.Validations.AllowExtendPasteRange = reader.abv().Value;
              continue;
            case "copyPasteHeaderOptions":
              document.Validations.Headers = (HeaderMode) reader.abr().Value;
              continue;
            case "allowUserDragMerge":
              document.Validations.AllowUserDragMerge = reader.abv().Value;
              continue;
            case "scrollByPixel":
              document.Validations.ScrollByPixel = reader.abv().Value;
              continue;
            case "scrollPixel":
              document.Validations.Step = reader.abu().Value;
              continue;
            case "allowAutoCreateHyperlink":
              document.Validations.AllowAutoCreateHyperlink = reader.abv().Value;
              continue;
            case "pasteSkipInvisibleRange":
              document.Validations.PasteSkipInvisibleRange = reader.abv().Value;
              continue;
            case "allowAutoExtendFilterRange":
              document.Validations.AllowAutoExtendFilterRange = reader.abv().Value;
              continue;
            case "customList":
              document.Validations.Lists = this.ReadCustomLists(reader);
              continue;
            case "saveChangesForSheet":
              document.Validations.SaveChangesForSheet = reader.abv().Value;
              continue;
            case "namedPatterns":
              document.Validations.Values = this.ReadNamedPatterns(reader);
              continue;
            case "tableStyles":
              ReadTableStyles((INamedStyles) document.Metadata, reader);
              continue;
            // A short built-in name such as "light9" is expanded to "TableStyleLight9" when that
            // is a built-in style; otherwise the value is stored as given.
            case "defaultTableStyle":
              string defaultTableStyle = reader.abs();
              string builtInTableStyle = "TableStyle" + VisibilityConverter.UpperFirst(defaultTableStyle);
              if ((document.Metadata as INamedStyles).IsBuiltIn(builtInTableStyle))
                defaultTableStyle = builtInTableStyle;
              document.Events.sr.NameTable.vk.TableStyleName = defaultTableStyle;
              continue;
            case "slicerStyles":
              ReadSlicerStyles(document.Metadata as INamedStyles, reader);
              continue;
            case "timelineStyles":
              ReadTimelineStyles(document.Metadata as INamedStyles, reader);
              continue;
            case "defaultSlicerStyle":
              string defaultSlicerStyle = reader.abs();
              string builtInSlicerStyle = "SlicerStyle" + VisibilityConverter.UpperFirst(defaultSlicerStyle);
              if ((document.Metadata as INamedStyles).IsBuiltIn(builtInSlicerStyle))
                defaultSlicerStyle = builtInSlicerStyle;
              document.Events.sr.NameTable.vk.SlicerStyleName = defaultSlicerStyle;
              continue;
            case "pivotTableStyles":
              ReadPivotTableStyles(document.Metadata as INamedStyles, reader);
              continue;
            case "defaultPivotTableStyle":
              string defaultPivotStyle = reader.abs();
              string builtInPivotStyle = "PivotStyle" + VisibilityConverter.UpperFirst(defaultPivotStyle);
              if ((document.Metadata as INamedStyles).IsBuiltIn(builtInPivotStyle))
                defaultPivotStyle = builtInPivotStyle;
              document.Events.sr.NameTable.vk.PivotStyleName = defaultPivotStyle;
              continue;
            // Unknown keys are logged at debug level and their value is skipped, so a nested value
            // does not throw off the parse.
            default:
              Logger.LogDebug(string.Concat("Read unknow node: ", reader.nx?.ToString()));
              StyleConverter3.SkipCurrentToken(reader, false);
              continue;
          }
        }
      }
      // When no usable background image was read, nothing else needs doing.
      if (image == null)
        return;
      // Every sheet gets the same image at position 0,0, sized to the bitmap's pixels, or 100 by
      // 100 when no bitmap was created.
      foreach (Worksheet2 sheet in document.Worksheets2)
        ((PictureData) (object) sheet.BackgroundPictures.AddPictureDefaultSize((Stream) image, type, 0.0, 0.0, (object) bitmap == null ? 100 : bitmap.PixelWidth, (object) bitmap == null ? 100 : bitmap.PixelHeight, true).PictureFormat).Layout = layout;
    }

    /// <summary>
    /// Each property maps an image key to its base64 text; the resolver holds these aliases until
    /// FinishReading flushes its queue.
    /// </summary>
    private static void ReadRichDataImages(JsonTokenReader reader, ReferenceResolver resolver)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          string key = reader.nx as string;
          string imageBase64 = reader.abs();
          resolver.AddAlias(key, imageBase64);
        }
      }
    }

    /// <summary>
    /// Adds a pivot style only when it is not marked IsTotal, has a non-empty name and is not
    /// already defined; unlike table styles, "none" is not excluded here.
    /// </summary>
    private static void ReadPivotTableStyles(INamedStyles styles, JsonTokenReader reader)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          TableStyleDefinition style = ReadPivotTableStyle(styles, reader);
          if (style != null && !style.IsTotal && (!string.IsNullOrEmpty(style.Name) && !styles.IsDefined(style.Name)))
            styles.StyleSet.Source.Add(style);
        }
      }
    }

    /// <summary>
    /// Like ReadTableStyle but accepts the pivot element keys, sets IsActive and clears IsBanded,
    /// so WriteCustomTableStyles never writes these styles as table styles.
    /// </summary>
    internal static TableStyleDefinition ReadPivotTableStyle(INamedStyles styles, JsonTokenReader reader)
    {
      int depth = reader.nz;
      TableStyleDefinition style = new TableStyleDefinition();
      style.IsBanded = false;
      style.IsTotal = false;
      style.IsActive = true;
      uint? firstRowStripSize = new uint?();
      uint? secondRowStripSize = new uint?();
      uint? firstColumnStripSize = new uint?();
      uint? secondColumnStripSize = new uint?();
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "name":
              style.Name = reader.abs();
              continue;
            case "wholeTableStyle":
            case "lastColumnStyle":
            case "headerRowStyle":
            case "grandTotalRowStyle":
            case "firstColumnStyle":
            case "grandTotalColumnStyle":
            case "firstRowStripeStyle":
            case "rowSubheading1Style":
            case "rowSubheading2Style":
            case "rowSubheading3Style":
            case "secondRowStripeStyle":
            case "firstHeaderCellStyle":
            case "subtotalColumn1Style":
            case "subtotalColumn2Style":
            case "subtotalColumn3Style":
            case "firstColumnStripeStyle":
            case "columnSubheading1Style":
            case "columnSubheading2Style":
            case "columnSubheading3Style":
            case "secondColumnStripeStyle":
            case "reportFilterLabelsStyle":
            case "reportFilterValuesStyle":
            case "subtotalRow1Style":
            case "subtotalRow2Style":
            case "subtotalRow3Style":
            case "blankRowStyle":
              string elementName = reader.nx as string;
              reader.abq();
              StyleReference reference = SheetSerializer.ReadStyle(reader, new CellRange5?());
              TableStyleElement element = Reader.TableReader.CreateStyleElement(styles, elementName);
              element.SetFormat(reference.style, false);
              style.Elements.Add(element);
              continue;
            case "firstRowStripSize":
              reader.abq();
              firstRowStripSize = new uint?(Convert.ToUInt32(reader.nx));
              continue;
            case "secondRowStripSize":
              reader.abq();
              secondRowStripSize = new uint?(Convert.ToUInt32(reader.nx));
              continue;
            case "firstColumnStripSize":
              reader.abq();
              firstColumnStripSize = new uint?(Convert.ToUInt32(reader.nx));
              continue;
            case "secondColumnStripSize":
              reader.abq();
              secondColumnStripSize = new uint?(Convert.ToUInt32(reader.nx));
              continue;
            default:
              continue;
          }
        }
      }
      Reader.TableReader.ApplyStripeSizes(style, firstRowStripSize, secondRowStripSize, firstColumnStripSize, secondColumnStripSize);
      return style;
    }

    /// <summary>
    /// Preset flags mark a slicer style: IsHighlighted on, IsStriped off. IsTotal becomes true only
    /// if the name read turns out to be built-in.
    /// </summary>
    public static TableStyleDefinition ReadSlicerStyle(INamedStyles styles, JsonTokenReader reader)
    {
      TableStyleDefinition style = new TableStyleDefinition();
      style.IsTotal = false;
      style.IsHighlighted = true;
      style.IsStriped = false;
      style.IsActive = false;
      style.IsBanded = false;
      ReadSlicerStyleElements(styles, style, reader);
      return style;
    }

    /// <summary>
    /// Timeline styles use the opposite flags: IsStriped on, IsHighlighted off.
    /// </summary>
    public static TableStyleDefinition ReadTimelineStyle(INamedStyles styles, JsonTokenReader reader)
    {
      TableStyleDefinition style = new TableStyleDefinition();
      style.IsTotal = false;
      style.IsHighlighted = false;
      style.IsStriped = true;
      style.IsActive = false;
      style.IsBanded = false;
      ReadTimelineStyleElements(styles, style, reader);
      return style;
    }

    /// <summary>
    /// Stops at the first EndObject, which is the style's own end because ReadStyle consumes each
    /// nested element object. Elements are buffered and appended after the loop.
    /// </summary>
    private static void ReadSlicerStyleElements(INamedStyles styles, TableStyleDefinition style, JsonTokenReader reader)
    {
      List<TableStyleElement> elements = new List<TableStyleElement>();
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          string propertyName = reader.nx.ToString();
          switch (propertyName)
          {
            case "name":
              string name = reader.abs();
              style.Name = name;
              // A built-in name marks the style IsTotal, but ReadSlicerStyles still adds it.
              if (!styles.IsBuiltIn(name))
                continue;
              style.IsTotal = true;
              continue;
            case "wholeSlicerStyle":
            case "headerStyle":
            case "selectedItemWithDataStyle":
            case "selectedItemWithNoDataStyle":
            case "unSelectedItemWithDataStyle":
            case "unSelectedItemWithNoDataStyle":
            case "hoveredSelectedItemWithDataStyle":
            case "hoveredSelectedItemWithNoDataStyle":
            case "hoveredUnSelectedItemWithDataStyle":
            case "hoveredUnSelectedItemWithNoDataStyle":
              // Unlike the table readers, the reader is not advanced before ReadStyle here.
              StyleReference reference = SheetSerializer.ReadStyle(reader, new CellRange5?());
              TableStyleElement element = new TableStyleElement(styles, false)
              {
                g = GetSlicerElementType(propertyName)
              };
              element.SetFormat(reference.style, false);
              elements.Add(element);
              continue;
            default:
              continue;
          }
        }
      }
      foreach (TableStyleElement element in elements)
        style.Elements.Add(element);
    }

    private static void ReadTimelineStyleElements(INamedStyles styles, TableStyleDefinition style, JsonTokenReader reader)
    {
      List<TableStyleElement> elements = new List<TableStyleElement>();
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          string propertyName = reader.nx.ToString();
          switch (propertyName)
          {
            case "name":
              string name = reader.abs();
              style.Name = name;
              if (!styles.IsBuiltIn(name))
                continue;
              style.IsTotal = true;
              continue;
            case "wholeSlicerStyle":
            case "headerStyle":
            case "selectionLabelStyle":
            case "timeLevelStyle":
            case "periodLabel1Style":
            case "periodLabel2Style":
            case "selectedTimeBlockStyle":
            case "unselectedTimeBlockStyle":
            case "selectedTimeBlockSpaceStyle":
              StyleReference reference = SheetSerializer.ReadStyle(reader, new CellRange5?());
              TableStyleElement element = new TableStyleElement(styles, false)
              {
                g = GetTimelineElementType(propertyName)
              };
              element.SetFormat(reference.style, false);
              elements.Add(element);
              continue;
            default:
              continue;
          }
        }
      }
      foreach (TableStyleElement element in elements)
        style.Elements.Add(element);
    }

    /// <summary>
    /// Maps each JSON key back to the element type WriteSlicerStyle writes it for. Keys outside the
    /// ten slicer keys throw InvalidOperationException.
    /// </summary>
    private static TableStyleElementType GetSlicerElementType(string name)
    {
      switch (name)
      {
        case "wholeSlicerStyle":
          return TableStyleElementType.WholeTable;
        case "headerStyle":
          return TableStyleElementType.HeaderRow;
        case "selectedItemWithDataStyle":
          return TableStyleElementType.SelectedItemWithData;
        case "selectedItemWithNoDataStyle":
          return TableStyleElementType.SelectedItemWithNoData;
        case "unSelectedItemWithDataStyle":
          return TableStyleElementType.UnselectedItemWithData;
        case "unSelectedItemWithNoDataStyle":
          return TableStyleElementType.UnselectedItemWithNoData;
        case "hoveredSelectedItemWithDataStyle":
          return TableStyleElementType.HoveredSelectedItemWithData;
        case "hoveredSelectedItemWithNoDataStyle":
          return TableStyleElementType.HoveredSelectedItemWithNoData;
        case "hoveredUnSelectedItemWithDataStyle":
          return TableStyleElementType.HoveredUnselectedItemWithData;
        case "hoveredUnSelectedItemWithNoDataStyle":
          return TableStyleElementType.HoveredUnselectedItemWithNoData;
        default:
          throw new InvalidOperationException("Invalid slicer style type: " + name);
      }
    }

    /// <summary>
    /// Inverse of the key mapping in WriteTimelineStyle, including the shared "wholeSlicerStyle"
    /// and "headerStyle" keys; other keys throw InvalidOperationException.
    /// </summary>
    private static TableStyleElementType GetTimelineElementType(string name)
    {
      switch (name)
      {
        case "wholeSlicerStyle":
          return TableStyleElementType.WholeTable;
        case "headerStyle":
          return TableStyleElementType.HeaderRow;
        case "selectionLabelStyle":
          return TableStyleElementType.TimelineSelectionLabel;
        case "timeLevelStyle":
          return TableStyleElementType.TimelineTimeLevel;
        case "periodLabel1Style":
          return TableStyleElementType.TimelinePeriodLabels1;
        case "periodLabel2Style":
          return TableStyleElementType.TimelinePeriodLabels2;
        case "selectedTimeBlockStyle":
          return TableStyleElementType.TimelineSelectedTimeBlock;
        case "unselectedTimeBlockStyle":
          return TableStyleElementType.TimelineUnselectedTimeBlock;
        case "selectedTimeBlockSpaceStyle":
          return TableStyleElementType.TimelineSelectedTimeBlockSpace;
        default:
          throw new InvalidOperationException("Invalid timeline style type: " + name);
      }
    }

    /// <summary>
    /// Every slicer style read is added, with no duplicate, name or built-in check.
    /// </summary>
    private static void ReadSlicerStyles(INamedStyles styles, JsonTokenReader reader)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          TableStyleDefinition style = ReadSlicerStyle(styles, reader);
          styles.StyleSet.Source.Add(style);
        }
      }
    }

    /// <summary>
    /// Every timeline style read is added, with no duplicate, name or built-in check.
    /// </summary>
    private static void ReadTimelineStyles(INamedStyles styles, JsonTokenReader reader)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          TableStyleDefinition style = ReadTimelineStyle(styles, reader);
          styles.StyleSet.Source.Add(style);
        }
      }
    }

    /// <summary>
    /// Captures the nested value as JSON text, parses it with a Newtonsoft JsonTextReader and
    /// applies the result to the document.
    /// </summary>
    private void ReadDocumentProperties(JsonTokenReader reader, SpreadsheetDocument document)
    {
      DocumentPropertiesJson properties;
      using (StringReader stringReader = new StringReader(SheetSerializer.ReadJsonText(reader)))
      {
        using (JsonTextReader jsonReader = new JsonTextReader((TextReader) stringReader))
          properties = DocumentPropertiesJson.Read(jsonReader);
      }
      properties.ApplyTo(document);
    }

    /// <summary>
    /// Reads a flat object of key and value pairs with invariant-culture string conversion; a
    /// repeated key makes Dictionary.Add throw ArgumentException.
    /// </summary>
    private Dictionary<string, string> ReadNamedPatterns(JsonTokenReader reader)
    {
      Dictionary<string, string> patterns = new Dictionary<string, string>();
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          string key = Convert.ToString(reader.nx, (IFormatProvider) CultureInfo.InvariantCulture);
          reader.abq();
          string value = Convert.ToString(reader.nx, (IFormatProvider) CultureInfo.InvariantCulture);
          patterns.Add(key, value);
        }
      }
      return patterns;
    }

    /// <summary>
    /// A fresh token starts at each StartObject, gets typeName when present, and is appended at its
    /// EndObject; the Tokens list is created only when the first token is added.
    /// </summary>
    private void ReadSparklineExtensions(JsonTokenReader reader, SpreadsheetDocument document)
    {
      int depth = reader.nz;
      TextToken token = new TextToken();
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
          token = new TextToken();
        if (reader.nw == JsonTokenType2.EndObject)
        {
          if (document.Validations.Tokens == null)
            document.Validations.Tokens = new List<TextToken>();
          document.Validations.Tokens.Add(token);
        }
        if (reader.nw == JsonTokenType2.PropertyName && reader.nx as string == "typeName")
          token.Text = reader.abs();
      }
    }

    /// <summary>
    /// Only arrays exactly one level inside the outer array become lists, so deeper nesting is not
    /// read as separate lists.
    /// </summary>
    private List<List<string>> ReadCustomLists(JsonTokenReader reader)
    {
      List<List<string>> lists = new List<List<string>>();
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartArray && reader.nz == depth + 1)
        {
          List<string> list = this.ReadStringList(reader);
          lists.Add(list);
        }
      }
      return lists;
    }

    /// <summary>
    /// Collects string tokens until the first EndArray; numbers, booleans and nulls in the list are
    /// dropped.
    /// </summary>
    public List<string> ReadStringList(JsonTokenReader reader)
    {
      List<string> strList = new List<string>();
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray)
          break;
        if (reader.nw == JsonTokenType2.String)
          strList.Add(reader.nx.ToString());
      }
      return strList;
    }

    /// <summary>
    /// Indexes entries by name with ordinal comparison, skipping null entries and empty names. On a
    /// repeated name the first entry is kept, and a warning is logged only when formula, sheet, row
    /// or column differ.
    /// </summary>
    private static Dictionary<string, FormatOptions> BuildFormatStringNameMap(List<FormatOptions> formatNames)
    {
      Dictionary<string, FormatOptions> map = new Dictionary<string, FormatOptions>((IEqualityComparer<string>) StringComparer.Ordinal);
      foreach (FormatOptions formatName in formatNames)
      {
        if (!string.IsNullOrEmpty(formatName?.f))
        {
          FormatOptions existing;
          if (map.TryGetValue(formatName.f, out existing))
          {
            bool sameFormula = string.Equals(existing.g, formatName.g, StringComparison.Ordinal);
            bool sameSheet = string.Equals(existing.h, formatName.h, StringComparison.Ordinal);
            int? existingValue = existing.i;
            int? newValue = formatName.i;
            // Two rows match only when both have a value and the values are equal, or both are
            // null; 0 and null count as different.
            bool sameRow = existingValue.GetValueOrDefault() == newValue.GetValueOrDefault() & existingValue.HasValue == newValue.HasValue;
            newValue = existing.j;
            existingValue = formatName.j;
            bool sameColumn = newValue.GetValueOrDefault() == existingValue.GetValueOrDefault() & newValue.HasValue == existingValue.HasValue;
            if (!sameFormula || !sameSheet || !sameRow || !sameColumn)
              Logger.LogWarning("Duplicate formatStringNames entry with conflicting metadata. name={Name}. Keep first entry.", (object) formatName.f);
          }
          else
            map[formatName.f] = formatName;
        }
      }
      return map;
    }

    /// <summary>
    /// For each pooled style whose FormatCode equals a known format string name, moves the name,
    /// formula, sheet, row and column into reference.data.Format, creating data when needed, and
    /// clears FormatCode. A style using format code "Price" thus carries the named entry instead of
    /// the raw code.
    /// </summary>
    private static void ApplyFormatStringNames(Dictionary<string, StyleReference> stylePool, List<FormatOptions> formatNames)
    {
      Dictionary<string, FormatOptions> map = BuildFormatStringNameMap(formatNames);
      foreach (StyleReference reference in stylePool.Values)
      {
        CellFormat4 style = reference.style;
        CellStyleOptions data = reference.data;
        string formatCode = style != null ? style.FormatCode : (string) null;
        if (formatCode != null)
        {
          FormatOptions formatName;
          if (map.TryGetValue(formatCode, out formatName))
          {
            if (data == null)
            {
              data = new CellStyleOptions();
              reference.data = data;
            }
            data.Format = new FormatOptions()
            {
              f = formatCode,
              g = formatName.g,
              h = formatName.h,
              i = formatName.i,
              j = formatName.j
            };
            style.FormatCode = (string) null;
          }
        }
      }
    }

    /// <summary>
    /// Applies everything collected while parsing, in an order where each step needs the ones
    /// before it. Styles and names go first, then data tables and deferred sheet data, filters and
    /// row and column sizes, then shapes, slicers and comments that are placed by those sizes, and
    /// pivot links last.
    /// </summary>
    private void FinishReading(SpreadsheetDocument document, int activeSheetIndex, Dictionary<CellStyle, Dictionary<string, CacheSet>> styleCaches, List<StyleRangeSelector> styleSelectors, Dictionary<string, StyleReference> stylePool, List<PageSetupData> slicerPlacements, List<PictureModel> pictures, List<CommentRecord> comments, List<AttributeBag> sheetAttributes, List<AttributeBag> anchorAttributes, Dictionary<int, PivotCache2> pivotCaches, Dictionary<string, RangeMap<string>> sheetNameMaps, List<FormatOptions> formatStringNames, ReferenceResolver resolver)
    {
      // Flushes queued resolver work so rich-data image aliases are resolved before styles and
      // cells use them.
      resolver.FlushQueue();
      // Format string names must be moved into the pooled styles before the named styles and range
      // styles built from that pool are applied.
      ApplyFormatStringNames(stylePool, formatStringNames);
      this.ApplyNamedStyles(document, stylePool);
      this.ApplyStyleRanges(document, styleSelectors, stylePool, sheetNameMaps);
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        // ReadSheets guarantees a name map for every sheet in sheetsByIndex, so this indexer finds
        // one.
        RangeMap<string> nameMap = sheetNameMaps[sheet.Name];
        sheet.Charts.xt(nameMap, false);
      }
      // Each style's three per-sheet caches are built into tables and registered in that sheet's
      // CellTypes e, f and g lists; sheets are found by name.
      foreach (KeyValuePair<CellStyle, Dictionary<string, CacheSet>> styleEntry in styleCaches)
      {
        if (styleEntry.Key != null)
        {
          CellStyle style = styleEntry.Key;
          foreach (KeyValuePair<string, CacheSet> sheetEntry in styleEntry.Value)
          {
            document.Worksheets2[sheetEntry.Key].CellTypes.e.Add(sheetEntry.Value.Primary.BuildTable(), style);
            document.Worksheets2[sheetEntry.Key].CellTypes.f.Add(sheetEntry.Value.Secondary.BuildTable(), style);
            document.Worksheets2[sheetEntry.Key].CellTypes.g.Add(sheetEntry.Value.Tertiary.BuildTable(), style);
          }
        }
      }
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        // Hyperlinks that carry a style get it applied as an outline over their single range.
        foreach (Hyperlink2 hyperlink in sheet.Names.nb)
        {
          if (hyperlink.Style != null)
            sheet.SetRangesOutline(new List<CellRange5>()
            {
              hyperlink.Range
            }, hyperlink.Style, true);
        }
      }
      // Data tables go in before the deferred sheet JSON, and both precede filtering and sizing.
      ApplyDataTables(document);
      ApplyDeferredSheetData(document);
      Worksheet2 activeSheet;
      // The active sheet is set only when the index is within range and sheetsByIndex has an entry
      // for it; otherwise the current active sheet stays.
      if (document.Worksheets2.Count > activeSheetIndex && this.sheetsByIndex.TryGetValue(activeSheetIndex, out activeSheet))
        document.ActiveWorksheet2 = activeSheet;
      document.SaveSheetSelection();
      // Filters hide rows before row sizes are copied below, so the copies reflect the hidden
      // rows.
      this.ApplyAutoFilters(document);
      Dictionary<string, AnchorCollection<double>> rowSizes = new Dictionary<string, AnchorCollection<double>>();
      Dictionary<string, AnchorCollection<double>> columnSizes = new Dictionary<string, AnchorCollection<double>>();
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        // A default column width of -1 is replaced by 62. The existing runs are copied before
        // TrimExcess and set again afterwards, so explicit widths survive the reset.
        if (sheet.Columns.ap.DefaultValue == -1.0)
        {
          double columnWidth = 62.0;
          AnchorCollection<double> savedWidths = sheet.Columns.ap.Copy();
          sheet.Columns.ap.TrimExcess();
          sheet.Columns.ap.DefaultValue = columnWidth;
          foreach (RangeEntry<double> entry in (IEnumerable<RangeEntry<double>>) savedWidths)
            sheet.Columns.ap.SetRun(entry, true);
        }
        // Snapshots taken here are the sizes that pictures, slicers and comments are positioned
        // against.
        rowSizes.Add(sheet.Name, sheet.Rows.@as.Copy());
        columnSizes.Add(sheet.Name, sheet.Columns.ap.Copy());
      }
      this.ApplyShapeAnchors(anchorAttributes);
      document.ApplyDefaultWidth(GetDefaultColumnWidth(document));
      PictureSerializer.ApplyPictures(document, pictures, rowSizes, columnSizes);
      yd.LoadSheetShapes(document);
      this.ApplySlicers(document, slicerPlacements, rowSizes, columnSizes);
      CommentSerializer.ApplyComments(document, comments, columnSizes, rowSizes);
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        foreach (TableDefinition table in (IEnumerable<TableDefinition>) sheet.Tables.Tables)
          table.UpdateRangeRoute();
      }
      // Restore runs after shapes, comments and tables are in place and before pivot caches are
      // attached.
      document.Restore();
      ApplyFieldGroupDates(pivotCaches);
      // Pivot tables are matched to caches by their sheetIndex value used as the cache id; every
      // pivot table refreshes its renderer whether or not a cache was found.
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        foreach (PivotTableModel pivot in (IEnumerable<PivotTableModel>) sheet.Conditions.Tables)
        {
          PivotCache2 cache;
          if (pivotCaches.TryGetValue(pivot.sheetIndex, out cache))
          {
            pivot.cache = cache;
            TouchDataFields(pivot);
          }
          pivot.RefreshRenderer();
        }
      }
      LinkPivotCachesToTables(document);
      LinkTimelineCachesToFields(document);
      document.EvaluateNamedFormulas();
    }

    /// <summary>
    /// Fills group start and end dates from the base field's minimum and maximum dates, since
    /// ReadFieldGroup skips the stored dates. Only groups with a base index of 0 or more over a
    /// date field are touched, and a default date is never copied.
    /// </summary>
    private static void ApplyFieldGroupDates(Dictionary<int, PivotCache2> pivotCaches)
    {
      foreach (KeyValuePair<int, PivotCache2> entry in pivotCaches)
      {
        PivotCache2 cache = entry.Value;
        foreach (CellFormula field in cache.be)
        {
          if (field.Shared != null && field.Shared.TopCount >= 0)
          {
            CellFormula baseField = cache.be[field.Shared.TopCount];
            if (baseField.IsAbsolute)
            {
              if (baseField.ModifiedAt != new DateTime())
                field.Shared.StartDate = baseField.ModifiedAt;
              if (baseField.CreatedAt != new DateTime())
                field.Shared.EndDate = baseField.CreatedAt;
            }
          }
        }
      }
    }

    /// <summary>
    /// For each timeline cache with settings and at least one pivot table entry, finds the sheet
    /// whose SheetIndex equals the first entry's Index, then the pivot table whose customListName
    /// equals its ItemName. It stores the position of the field whose DisplayName equals
    /// PivotFieldName in Settings.ItemIndex; any failed lookup leaves the cache unchanged.
    /// </summary>
    private static void LinkTimelineCachesToFields(SpreadsheetDocument document)
    {
      foreach (DrawingObject item in (IEnumerable<DrawingObject>) document.Pictures.qe)
      {
        // The `as` cast yields null for an entry that is not a SlicerCache4.
        SlicerCache4 cache = (object) item as SlicerCache4;
        if (cache.Settings != null && cache.Items != null && cache.Items.Count > 0)
        {
          int sheetId = cache.Items[0].Index;
          Worksheet2 targetSheet = (Worksheet2) null;
          foreach (Worksheet2 sheet in document.Worksheets2)
          {
            if (sheet.SheetIndex == sheetId)
            {
              targetSheet = (object) sheet as Worksheet2;
              break;
            }
          }
          if (targetSheet != null)
          {
            PivotTableModel targetPivot = (PivotTableModel) null;
            foreach (PivotTableModel pivot in (IEnumerable<PivotTableModel>) targetSheet.Conditions.Tables)
            {
              if (pivot.customListName == cache.Items[0].ItemName)
              {
                targetPivot = pivot;
                break;
              }
            }
            if (targetPivot != null)
            {
              for (int index = 0; index < targetPivot.fields.Count; ++index)
              {
                if (targetPivot.fields[index].DisplayName == cache.PivotFieldName)
                {
                  cache.Settings.ItemIndex = index;
                  break;
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Groups caches by their source name (written as "sourceName"), then hands each table the
    /// caches whose source name equals the table name, so several caches can share one table.
    /// </summary>
    public static void LinkPivotCachesToTables(SpreadsheetDocument document)
    {
      Dictionary<string, List<PivotCache2>> cachesBySource = new Dictionary<string, List<PivotCache2>>();
      for (int index = 0; index < document.Styles.ox.Count; ++index)
      {
        PivotCache2 cache = document.Styles.ox[index];
        if (cache.bb != null)
        {
          List<PivotCache2> caches;
          if (!cachesBySource.TryGetValue(cache.bb, out caches))
          {
            caches = new List<PivotCache2>();
            cachesBySource.Add(cache.bb, caches);
          }
          caches.Add(cache);
        }
      }
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        foreach (TableDefinition table in (IEnumerable<TableDefinition>) sheet.Tables.Tables)
        {
          List<PivotCache2> caches;
          if (cachesBySource.TryGetValue(table.Name, out caches))
          {
            foreach (PivotCache2 cache in caches)
              cache.lol = table;
          }
        }
      }
    }

    /// <summary>
    /// Reads item.v on every item of every field and discards the value.
    /// </summary>
    private static void TouchDataFields(PivotTableModel pivot)
    {
      foreach (PivotField field in (IEnumerable<PivotField>) pivot.fields)
      {
        foreach (FilterItem item in (IEnumerable<FilterItem>) field.Items)
          _ = item.v;
      }
    }

    /// <summary>
    /// Sheets holding deferred JSON in TextOption10 are loaded from it, and the text is cleared so
    /// a second call does nothing.
    /// </summary>
    public static void ApplyDeferredSheetData(SpreadsheetDocument document)
    {
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        if (!string.IsNullOrEmpty(sheet.TextOption10))
        {
          SheetSerializer.LoadJson(sheet.TextOption10, sheet);
          sheet.TextOption10 = (string) null;
        }
      }
    }

    /// <summary>
    /// Each sheet gets two passes: a row pass from TextOption1, TextOption3 and IntOption1, and a
    /// column pass from TextOption2, TextOption4 and IntOption2.
    /// </summary>
    public static void ApplyDataTables(SpreadsheetDocument document)
    {
      List<PendingAttachment> pending = new List<PendingAttachment>();
      foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
      {
        ApplyDataTable(sheet.TextOption1, sheet.TextOption3, sheet, sheet.IntOption1, true, pending);
        ApplyDataTable(sheet.TextOption2, sheet.TextOption4, sheet, sheet.IntOption2, false, pending);
      }
    }

    /// <summary>
    /// Does nothing unless the JSON has a top-level "dataTable" property. The first reader only
    /// scans for that key; the text is parsed again from the start with a new reader because the
    /// token reader cannot rewind.
    /// </summary>
    private static void ApplyDataTable(string json, string rangesJson, Worksheet2 sheet, int? index, bool isRow, List<PendingAttachment> pending)
    {
      if (string.IsNullOrEmpty(json))
        return;
      bool hasDataTable = false;
      using (JsonTokenReader scanner = new JsonTokenReader((TextReader) new StringReader(json)))
      {
        while (scanner.abq())
        {
          if (scanner.nz == 1 && scanner.nw == JsonTokenType2.PropertyName && scanner.nx as string == "dataTable")
          {
            hasDataTable = true;
            break;
          }
        }
      }
      if (!hasDataTable)
        return;
      Worksheet2 target;
      using (JsonTokenReader dataReader = new JsonTokenReader((TextReader) new StringReader(json)))
        new SheetSerializer().ReadSheetData(sheet, dataReader, isRow, pending);
      // The row pass writes into PreviousSheet and the column pass into NextSheet. Listed ranges
      // are cleared there and the index is stored as DefaultRowHeight2 or ForcedColumns.
      target = isRow ? sheet.PreviousSheet : sheet.NextSheet;
      if (!string.IsNullOrEmpty(rangesJson))
      {
        using (JsonTokenReader rangeReader = new JsonTokenReader((TextReader) new StringReader(rangesJson)))
        {
          List<CellRange5> ranges = new List<CellRange5>();
          new SheetSerializer().ReadCellRanges2(rangeReader, ranges);
          foreach (CellRange5 range in ranges)
            target.ClearCells(range);
        }
      }
      if (isRow)
        target.DefaultRowHeight2 = index;
      else
        target.ForcedColumns = index;
    }

    /// <summary>
    /// Places every collected anchor in print units; useScreenUnits stays false here.
    /// </summary>
    private void ApplyShapeAnchors(List<AttributeBag> bags)
    {
      foreach (AttributeBag bag in bags)
        ApplyShapeAnchor(bag, false);
    }

    /// <summary>
    /// Converts a shape's position into cell anchors. Explicit start or end cells with offsets are
    /// used directly; otherwise left, top, width and height are walked across row heights and
    /// column widths. Offsets go from points to pixels to EMU. Without a sheet or anchor nothing
    /// happens.
    /// </summary>
    internal static void ApplyShapeAnchor(AttributeBag bag, bool useScreenUnits = false)
    {
      double? left = new double?();
      double? top = new double?();
      double? width = new double?();
      double? height = new double?();
      int? startRow = new int?();
      double? startRowOffset = new double?();
      int? startColumn = new int?();
      double? startColumnOffset = new double?();
      int? endRow = new int?();
      double? endRowOffset = new double?();
      int? endColumn = new int?();
      double? endColumnOffset = new double?();
      TwoCellAnchor anchor = (TwoCellAnchor) null;
      Worksheet2 sheet = (Worksheet2) null;
      foreach (Tuple<string, object> entry in (IEnumerable<Tuple<string, object>>) bag.Entries)
      {
        switch (entry.Item1)
        {
          case "left":
            left = entry.Item2 as double?;
            continue;
          case "top":
            top = entry.Item2 as double?;
            continue;
          case "width":
            width = entry.Item2 as double?;
            continue;
          case "height":
            height = entry.Item2 as double?;
            continue;
          case "startRow":
            startRow = entry.Item2 as int?;
            continue;
          case "startRowOffset":
            startRowOffset = entry.Item2 as double?;
            continue;
          case "startColumn":
            startColumn = entry.Item2 as int?;
            continue;
          case "startColumnOffset":
            startColumnOffset = entry.Item2 as double?;
            continue;
          case "endRow":
            endRow = entry.Item2 as int?;
            continue;
          case "endRowOffset":
            endRowOffset = entry.Item2 as double?;
            continue;
          case "endColumn":
            endColumn = entry.Item2 as int?;
            continue;
          case "endColumnOffset":
            endColumnOffset = entry.Item2 as double?;
            continue;
          case "anchor":
            anchor = entry.Item2 as TwoCellAnchor;
            continue;
          case "sheet":
            sheet = entry.Item2 as Worksheet2;
            continue;
          default:
            continue;
        }
      }
      if (sheet == null || anchor == null)
        return;
      // The chart document is reached through a different path depending on what ChartConverter.c
      // reports for the anchor.
      bool isChart = ChartConverter.c(anchor);
      ChartDocument chart = (ChartDocument) null;
      if (isChart)
        chart = anchor.w.a.f.c.b.f.e as ChartDocument;
      else
        chart = ((Drawing.OOModels.DrawingAnchor) anchor).c.c.b.f.e as ChartDocument;
      // True when the sheet's DefaultRowHeight4 differs from the Rows default converted to points;
      // default-height rows then use DefaultRowHeight4.
      bool useDefaultHeight = !(sheet.DefaultRowHeight4 == FontMetrics.PixelsToPoints(sheet.Rows.DefaultRowHeight));
      if (startRow.HasValue && startRowOffset.HasValue)
      {
        anchor.c.g = startRow.Value;
        anchor.c.h = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(startRowOffset.Value, -1));
      }
      else
      {
        // Subtracts each visible row's height until the running value drops below zero. With top
        // 50 and rows of 20 points: 50, 30, 10, then -10 at row 2, so the anchor starts in row 2
        // at offset -10 + 20 = 10 points. Zero-height rows are skipped, and if the value never
        // goes negative the start row is left as it was.
        double remaining = top.HasValue ? top.Value : 0.0;
        for (int row = 0; row < 1048576; ++row)
        {
          bool isDefault;
          double rowHeight = sheet.Rows.ah(row, out isDefault, false);
          // Rows reported as default, while Rows.IsLocked is false, take DefaultRowHeight4 or the
          // pixel height converted to points.
          if (isDefault && !sheet.Rows.IsLocked)
            rowHeight = useDefaultHeight ? sheet.DefaultRowHeight4 : FontMetrics.PixelsToPoints(rowHeight);
          if (rowHeight > 0.0)
          {
            remaining -= rowHeight;
            if (remaining < 0.0)
            {
              anchor.c.g = row;
              anchor.c.h = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(remaining + rowHeight, -1));
              break;
            }
          }
        }
      }
      if (startColumn.HasValue && startColumnOffset.HasValue)
      {
        anchor.c.e = startColumn.Value;
        anchor.c.f = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(startColumnOffset.Value, -1));
      }
      else
      {
        double remaining = left.HasValue ? left.Value : 0.0;
        for (int column = 0; column < 16384; ++column)
        {
          double columnWidth = sheet.Columns.ah(column, false);
          // With useScreenUnits the width measured for the screen replaces the default measure.
          if (useScreenUnits)
            columnWidth = sheet.Columns.am(RenderTarget.Screen, column, false);
          if (columnWidth > 0.0)
          {
            remaining -= columnWidth;
            if (remaining < 0.0)
            {
              anchor.c.e = column;
              anchor.c.f = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(remaining + columnWidth, -1));
              break;
            }
          }
        }
      }
      if (endRow.HasValue && endRowOffset.HasValue)
      {
        anchor.e.g = endRow.Value;
        anchor.e.h = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(endRowOffset.Value, -1));
      }
      else
      {
        // The end is found from top plus height, using the same walk as the start. For example top
        // 50 and height 30 ends in row 3 with offset 80 - 60 = 20 points when rows are 20 points
        // high.
        double remaining = (height.HasValue ? height.Value : 0.0) + (top.HasValue ? top.Value : 0.0);
        for (int row = 0; row < 1048576; ++row)
        {
          bool isDefault;
          double rowHeight = sheet.Rows.ah(row, out isDefault, false);
          if (isDefault && !sheet.Rows.IsLocked)
            rowHeight = useDefaultHeight ? sheet.DefaultRowHeight4 : FontMetrics.PixelsToPoints(rowHeight);
          if (rowHeight > 0.0)
          {
            remaining -= rowHeight;
            if (remaining < 0.0)
            {
              anchor.e.g = row;
              anchor.e.h = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(remaining + rowHeight, -1));
              break;
            }
          }
        }
        // Only when the end row came from the height walk: each user shape's two vertical
        // coordinates are divided by the shape height.
        if (chart.ak != null && height.HasValue)
        {
          foreach (UserShape userShape in chart.ak.c.c)
          {
            userShape.c.d /= height.Value;
            userShape.d.d /= height.Value;
          }
        }
      }
      if (endColumn.HasValue && endColumnOffset.HasValue)
      {
        anchor.e.e = endColumn.Value;
        anchor.e.f = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(endColumnOffset.Value, -1));
      }
      else
      {
        double remaining = (width.HasValue ? width.Value : 0.0) + (left.HasValue ? left.Value : 0.0);
        for (int column = 0; column < 16384; ++column)
        {
          double columnWidth = sheet.Columns.ah(column, false);
          if (useScreenUnits)
            columnWidth = sheet.Columns.am(RenderTarget.Screen, column, false);
          if (columnWidth > 0.0)
          {
            remaining -= columnWidth;
            if (remaining < 0.0)
            {
              anchor.e.e = column;
              anchor.e.f = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(remaining + columnWidth, -1));
              break;
            }
          }
        }
        // The horizontal user-shape coordinates are divided by the width only when the end column
        // came from the width walk and a width was given.
        if (chart.ak == null || !width.HasValue)
          return;
        foreach (UserShape userShape in chart.ak.c.c)
        {
          userShape.c.c /= width.Value;
          userShape.d.c /= width.Value;
        }
      }
    }

    /// <summary>
    /// Applies named styles from the pool: inheritance is resolved first, then the default style
    /// rebuilds format 0 and style record 0, and each non-internal named style is registered or
    /// merged into "Normal". "Normal" is finally merged with format 0 again.
    /// </summary>
    private void ApplyNamedStyles(SpreadsheetDocument document, Dictionary<string, StyleReference> stylePool)
    {
      // Runs over the whole pool first, so every style that is merged below already includes what
      // it inherits.
      foreach (KeyValuePair<string, StyleReference> entry in stylePool)
        entry.Value.ResolveInherited(stylePool);
      StyleSheet styleSheet = (object) document.Events.sr as StyleSheet;
      bool normalReplaced = false;
      CellFormat4 defaultFormat = (CellFormat4) null;
      foreach (KeyValuePair<string, StyleReference> entry in stylePool)
      {
        StyleReference reference = entry.Value;
        if (reference.kind == StyleTargets.DefaultStyle)
        {
          CellFormat4 format = styleSheet.GetFormatAt(0);
          // The default style starts from top vertical alignment before the pooled style is merged
          // over it.
          format.Alignment = new AlignmentInfo();
          format.Alignment.nav = VerticalAlignment.Top;
          format.Alignment.nat |= AlignmentProperties.VAlignment;
          format.Add(reference.style, true);
          // The style record points at the font, fill, border, number format and protection of the
          // merged format, but only for parts the pooled style applied.
          CellFormatRecord record = default(CellFormatRecord);
          record.nhn.IsLocked = true;
          if ((reference.style.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode)
            record.s = styleSheet.FindNameIndex(format.FormatCode);
          if ((reference.style.appliedFlags & StyleParts.Font) == StyleParts.Font)
          {
            styleSheet.Borders[0] = format.Font;
            record.nhj = 0;
          }
          if ((reference.style.appliedFlags & StyleParts.Fill) == StyleParts.Fill)
            record.nhk = styleSheet.FindOrAddFill(format.Fill);
          if ((reference.style.appliedFlags & StyleParts.Border) == StyleParts.Border)
            record.nhl = styleSheet.FindOrAddBorderIndex(format.Border);
          record.nhm = format.Alignment.b();
          record.l = true;
          if ((reference.style.appliedFlags & StyleParts.Protection) == StyleParts.Protection)
          {
            record.nhn = format.Protection;
            record.m = true;
          }
          // A sheet with no named style records gets a new one; otherwise record 0 is replaced.
          if (styleSheet.LastRow == 0)
            styleSheet.AddNamedStyle(record);
          else
            styleSheet.Styles[0] = record;
        }
        // Names starting with "__b" are internal and are applied straight from the pool by
        // ApplyStyleRangesOfKind instead.
        if (reference.kind == StyleTargets.NameStyle && reference.name != null && !reference.name.StartsWith("__b", StringComparison.Ordinal))
        {
          bool isNew = false;
          CellFormatState state = styleSheet.GetNamedValue(reference.name, false);
          if (state == null)
          {
            state = new CellFormatState();
            state.FormatCodeText = reference.name;
            isNew = true;
          }
          state.IncludeQuotePrefix = true;
          state.Format = reference.style;
          // A style that applies a font gets the Scheme property flag added to its font.
          if ((state.Format.appliedFlags & StyleParts.Font) == StyleParts.Font && (state.Format.Font.ncr & FontProperties.Scheme) != FontProperties.Scheme)
            state.Format.Font.ncr |= FontProperties.Scheme;
          // The format of named style 0 is looked up once, on first need, and merged under every
          // named style.
          if (defaultFormat == null)
            defaultFormat = styleSheet.FindNamedStyleById(0, false).Format;
          state.Format.Add(defaultFormat, false);
          // Each of the six include flags is set from one applied-part bit, in the pairing below.
          StyleParts parts = reference.style.appliedFlags;
          state.IncludeAlignment = (parts & StyleParts.FormatCode) == StyleParts.FormatCode;
          state.IncludeBorder = (parts & StyleParts.Font) == StyleParts.Font;
          state.IncludeProtection = (parts & StyleParts.Fill) == StyleParts.Fill;
          state.IncludeFill = (parts & StyleParts.Border) == StyleParts.Border;
          state.IncludeFont = (parts & StyleParts.Alignment) == StyleParts.Alignment;
          state.IncludeFormatCode = (parts & StyleParts.Protection) == StyleParts.Protection;
          if (isNew)
            styleSheet.ContainsValue(state, true);
          // "Normal" merges into the existing Normal state and replaces entry 0 of NumberFormats
          // and RichTexts; other styles are appended, with the run pointing at the last column
          // index.
          if ("Normal".Equals(reference.name))
          {
            CellFormatState normal = styleSheet.GetNamedValue("Normal", false);
            normal.Format.Add(state.Format, true);
            state = normal;
            CellRefEntry cellRef = styleSheet.CreateCellRef(state, false);
            styleSheet.NumberFormats[0] = cellRef;
            RichTextRun2 run = styleSheet.CreateNamedStyleRef(state);
            styleSheet.RichTexts[0] = run;
            styleSheet.NamedValues["Normal"] = state;
            normalReplaced = true;
          }
          else
          {
            CellRefEntry cellRef = styleSheet.CreateCellRef(state, true);
            styleSheet.AddNumberFormat(cellRef);
            RichTextRun2 run = styleSheet.CreateNamedStyleRef(state);
            run.StartIndex = styleSheet.FirstColumn - 1;
            styleSheet.AddRichText(run);
            styleSheet.NamedValues[reference.name] = state;
          }
        }
      }
      // Whenever a "Normal" state exists, its format is merged with format 0, passing true for
      // overwrite only when Normal was not replaced above, and entry 0 is rebuilt from it.
      CellFormatState normalState = (CellFormatState) null;
      if (styleSheet.NamedValues.TryGetValue("Normal", out normalState))
      {
        normalState.Format.Add(styleSheet.GetFormatAt(0), !normalReplaced);
        styleSheet.NumberFormats[0] = styleSheet.CreateCellRefForStyle(normalState);
        styleSheet.NamedValues["Normal"] = normalState;
      }
    }

    /// <summary>
    /// Sums the sizes before index with GetRowHeightRange, converts them to points and adds offset
    /// only when the item at index has a non-zero size. A zero-size target therefore places the
    /// shape at its start without the offset.
    /// </summary>
    internal double GetColumnOffset(Worksheet2 sheet, int index, double offset)
    {
      double position = FontMetrics.PixelsToPoints(sheet.GetRowHeightRange(0, index));
      if (sheet.GetRowHeightRange(index, 1) > 0.0)
        position += offset;
      return position;
    }

    /// <summary>
    /// Same rule in screen points: the summed height of rows 0 to index, plus offset only when row
    /// index is taller than zero.
    /// </summary>
    internal double GetRowOffset(Worksheet2 sheet, int index, double offset)
    {
      double position = sheet.GetHeightInPointsRange(RenderTarget.Screen, 0, index);
      if (sheet.GetHeightInPointsRange(RenderTarget.Screen, index, 1) > 0.0)
        position += offset;
      return position;
    }

    /// <summary>
    /// Drops slicer caches with no source items and their names, resolves table and column ids for
    /// table slicers, and registers caches with tables or pivot tables. It then adds timeline and
    /// slicer shapes at their saved placements and makes sure each cache name exists as a "#N/A"
    /// defined name.
    /// </summary>
    private void ApplySlicers(SpreadsheetDocument document, List<PageSetupData> placements, Dictionary<string, AnchorCollection<double>> rowSizes, Dictionary<string, AnchorCollection<double>> columnSizes)
    {
      if (document.Charts.pv != null)
      {
        // Walks backwards so RemoveAt does not shift entries not yet visited.
        for (int index = document.Charts.pv.Count - 1; index >= 0; --index)
        {
          ISlicerItemSource source = document.Charts.pv[index].py;
          if (source == null || source.Count == 0)
          {
            string name = document.Charts.pv[index].pw;
            if (document.CellMap.ek.Contains(name))
              document.CellMap.ek.RemoveName(name);
            document.Charts.pv.RemoveAt(index);
          }
        }
      }
      // Table slicers saved by name get their table id and column options back from the first
      // sheet whose table has the stored name.
      foreach (ISlicerCache2 item in document.Charts.pv)
      {
        if (item is SlicerCache3 cache)
        {
          foreach (Worksheet2 sheet in (IEnumerable<Worksheet2>) document.Worksheets2)
          {
            if (cache.Filter != null && !string.IsNullOrEmpty(cache.Filter.CacheName))
            {
              TableDefinition table = sheet.Tables.Tables[cache.Filter.CacheName];
              if (table != null)
              {
                cache.Filter.TableIndex = table.Id;
                cache.Filter.ColumnId = table.Columns[cache.Filter.FieldFormulaName].Options;
                break;
              }
            }
          }
        }
      }
      foreach (ISlicerCache2 item in document.Charts.pv)
      {
        if (item is SlicerCache3 cache)
        {
          if (cache.Filter != null)
          {
            cache.Table.AddSlicerCache(cache);
          }
          else if (cache.Tables != null)
          {
            foreach (PivotTableModel pivot in cache.Tables)
              pivot.Subscribe(cache);
          }
        }
      }
      IWorkbook workbook = (IWorkbook) document.Workbook;
      foreach (DrawingObject item in (IEnumerable<DrawingObject>) document.Pictures.qe)
      {
        // Every timeline needs a defined name; a missing one is added with the formula "#N/A".
        if (!document.CellMap.ek.Contains(item.qf))
          document.CellMap.ek.Add(item.qf, "#N/A", false);
        foreach (IShape2 shape in (IEnumerable<IShape2>) item.qi)
        {
          PageSetupData placement = (PageSetupData) null;
          // Timeline placements are recognized by HeaderLeft equal to the shape name with Draft
          // set; slicer placements below use HeaderCenter and Draft cleared.
          foreach (PageSetupData candidate in placements)
          {
            if (candidate.HeaderLeft == shape.qk && candidate.Draft)
            {
              placement = candidate;
              break;
            }
          }
          if (placement != null)
          {
            Worksheet2 sheet = document.Worksheets2[shape.qx.Name];
            // Shapes already on the sheet by name, or held inside a group shape, are not added a
            // second time.
            if (!sheet.Shapes.ShapeNameList.Contains(shape.qk))
            {
              bool grouped = false;
              foreach (Shape2 existing in sheet.Shapes)
              {
                if ((object) existing is fas)
                {
                  fas group = (fas) (object) existing;
                  if (group.GroupItems.FindByName(group.GroupItems, shape.qk) != null)
                  {
                    grouped = true;
                    break;
                  }
                }
              }
              if (!grouped)
              {
                // Every index field other than -1 is turned into an absolute offset in points;
                // each extent is the end offset minus its start.
                if (placement.FirstPageNumber != -1)
                  placement.MarginTop = this.GetColumnOffset(sheet, placement.FirstPageNumber, placement.HeaderMargin);
                if (placement.PagesWide != -1)
                  placement.MarginLeft = this.GetRowOffset(sheet, placement.PagesWide, placement.FooterMargin);
                if (placement.ScalePercent != -1)
                  placement.MarginRight = this.GetColumnOffset(sheet, placement.ScalePercent, placement.PaperWidth) - placement.MarginTop;
                if (placement.FitToPages != -1)
                  placement.MarginBottom = this.GetRowOffset(sheet, placement.FitToPages, placement.PaperHeight) - placement.MarginLeft;
                ISheet rows = sheet.Rows;
                // Copies of the saved sizes with the ao entries set to 0 are passed on, so the
                // shared snapshot stays unchanged for later shapes.
                AnchorCollection<double> rowHeights = rowSizes[shape.qx.Name].Copy();
                rowHeights.SetValues(rows.ao, 0.0);
                ISheet columns = sheet.Columns;
                AnchorCollection<double> columnWidths = columnSizes[shape.qx.Name].Copy();
                columnWidths.SetValues(columns.ao, 0.0);
                Shape2 added = ((ShapeCollection) shape.qx.Shapes).AddShapeFromEtsWithOffsets(shape, placement.MarginLeft, placement.MarginTop, placement.MarginBottom, placement.MarginRight, columnWidths, rowHeights);
                TableSlicerShape slicerShape = (TableSlicerShape) (object) added;
                slicerShape.Locked = placement.BlackAndWhite;
                slicerShape.Visible = placement.Landscape;
                slicerShape.ShowHeader = placement.CenterHorizontally;
                slicerShape.ShowFilterButton = placement.CenterVertically;
                added.PlacementOption = StyleConverter3.GetPlacement(placement.PrintGridlines, placement.PrintHeadings);
              }
            }
          }
        }
      }
      // Slicer shapes are placed the same way, once for each slicer of every cache that has a
      // placement.
      foreach (ISlicerCache slicerCache in workbook.SlicerCaches)
      {
        PageSetupData placement = (PageSetupData) null;
        foreach (PageSetupData candidate in placements)
        {
          if (candidate.HeaderCenter == slicerCache.Name && !candidate.Draft)
          {
            placement = candidate;
            break;
          }
        }
        if (placement != null)
        {
          foreach (Slicer2 container in slicerCache.Slicers)
          {
            Worksheet2 sheet = document.Worksheets2[container.SlicerData.TableName];
            if (!sheet.Shapes.ShapeNameList.Contains(container.SlicerData.Name))
            {
              bool grouped = false;
              foreach (Shape2 existing in sheet.Shapes)
              {
                if ((object) existing is fas)
                {
                  fas group = (fas) (object) existing;
                  if (group.GroupItems.FindByName(group.GroupItems, container.SlicerData.Name) != null)
                  {
                    grouped = true;
                    break;
                  }
                }
              }
              if (!grouped)
              {
                if (placement.FirstPageNumber != -1)
                  placement.MarginTop = this.GetColumnOffset(sheet, placement.FirstPageNumber, placement.HeaderMargin);
                if (placement.PagesWide != -1)
                  placement.MarginLeft = this.GetRowOffset(sheet, placement.PagesWide, placement.FooterMargin);
                if (placement.ScalePercent != -1)
                  placement.MarginRight = this.GetColumnOffset(sheet, placement.ScalePercent, placement.PaperWidth) - placement.MarginTop;
                if (placement.FitToPages != -1)
                  placement.MarginBottom = this.GetRowOffset(sheet, placement.FitToPages, placement.PaperHeight) - placement.MarginLeft;
                ISheet rows = sheet.Rows;
                AnchorCollection<double> rowHeights = rowSizes[container.SlicerData.TableName].Copy();
                rowHeights.SetValues(rows.ao, 0.0);
                ISheet columns = sheet.Columns;
                AnchorCollection<double> columnWidths = columnSizes[container.SlicerData.TableName].Copy();
                columnWidths.SetValues(columns.ao, 0.0);
                Shape2 shape = sheet.Shapes.AddShapeFromEtlWithOffsets(container.SlicerData, placement.MarginLeft, placement.MarginTop, placement.MarginBottom, placement.MarginRight, columnWidths, rowHeights);
                SlicerShape slicerShape = (SlicerShape) shape;
                slicerShape.Locked = placement.BlackAndWhite;
                slicerShape.Visible = placement.Landscape;
                slicerShape.ShowHeader = placement.CenterHorizontally;
                slicerShape.ShowFilterButton = placement.CenterVertically;
                shape.PlacementOption = StyleConverter3.GetPlacement(placement.PrintGridlines, placement.PrintHeadings);
              }
            }
          }
        }
      }
      // After shapes are placed, every table or pivot slicer cache also gets a "#N/A" defined name
      // if it lacks one.
      INameCollection names = document.CellMap.ek;
      foreach (ISlicerCache2 item in document.Charts.pv)
      {
        SlicerCache3 cache = (object) item as SlicerCache3;
        if (cache != null && !names.Contains(cache.Name))
          names.Add(cache.Name, "#N/A", false);
      }
    }

    /// <summary>
    /// Splits selectors by scope and applies columns, then rows, then cells, so the narrowest scope
    /// is applied last. A selector whose scope has several bits takes part in each matching pass.
    /// </summary>
    private void ApplyStyleRanges(SpreadsheetDocument document, List<StyleRangeSelector> selectors, Dictionary<string, StyleReference> stylePool, Dictionary<string, RangeMap<string>> sheetNameMaps)
    {
      List<StyleRangeSelector> rowStyles = selectors.Where<StyleRangeSelector>((Func<StyleRangeSelector, bool>) (selector => (selector.Scope & StyleTargets.RowStyle) == StyleTargets.RowStyle)).ToList<StyleRangeSelector>();
      List<StyleRangeSelector> columnStyles = selectors.Where<StyleRangeSelector>((Func<StyleRangeSelector, bool>) (selector => (selector.Scope & StyleTargets.ColumnStyle) == StyleTargets.ColumnStyle)).ToList<StyleRangeSelector>();
      List<StyleRangeSelector> cellStyles = selectors.Where<StyleRangeSelector>((Func<StyleRangeSelector, bool>) (selector => (selector.Scope & StyleTargets.CellStyle) == StyleTargets.CellStyle)).ToList<StyleRangeSelector>();
      this.ApplyStyleRangesOfKind(document, columnStyles, stylePool, StyleTargets.ColumnStyle, sheetNameMaps);
      this.ApplyStyleRangesOfKind(document, rowStyles, stylePool, StyleTargets.RowStyle, sheetNameMaps);
      this.ApplyStyleRangesOfKind(document, cellStyles, stylePool, StyleTargets.CellStyle, sheetNameMaps);
    }

    /// <summary>
    /// Applies one scope's selectors to their sheets. Named styles are applied by name, falling
    /// back to "Normal". Pooled styles are applied directly, followed by overlapping table formats,
    /// validation rules, style data and number formats.
    /// </summary>
    private void ApplyStyleRangesOfKind(SpreadsheetDocument document, List<StyleRangeSelector> selectors, Dictionary<string, StyleReference> stylePool, StyleTargets kind, Dictionary<string, RangeMap<string>> sheetNameMaps)
    {
      Dictionary<string, CalcOperand> tableRangesBySheet = new Dictionary<string, CalcOperand>();
      foreach (StyleRangeSelector selector in selectors)
      {
        if (!string.IsNullOrEmpty(selector.Name))
        {
          // First throws InvalidOperationException when no loaded sheet has the selector's name.
          Worksheet2 sheet = this.sheetsByIndex.First<KeyValuePair<int, Worksheet2>>((Func<KeyValuePair<int, Worksheet2>, bool>) (pair => pair.Value.Name == selector.Name)).Value;
          if (sheet != null)
          {
            CalcOperand ranges = selector.GetStyleRanges(kind);
            if ((selector.Scope & StyleTargets.NameStyle) == StyleTargets.NameStyle && !selector.Description.StartsWith("__b", StringComparison.Ordinal))
            {
              CellFormatState namedStyle = sheet.Book.Events.GetNamedStyle(selector.Description);
              sheet.Charts.@and(ranges.ac(), namedStyle == null ? "Normal" : selector.Description);
            }
            else
            {
              StyleReference reference;
              if (stylePool.TryGetValue(selector.Description, out reference))
              {
                // When the style is based on a named style with a positive index, that index is
                // stored in the style's Indent.
                int baseIndex = sheet.Book.Events.sr.IndexOfName(reference.basedOnName);
                if (baseIndex > 0)
                  reference.style.Indent = baseIndex;
                sheet.Charts.ApplyStyleToRange(ranges, reference.style);
                // The union of a sheet's table ranges is built once per sheet and cached. Table
                // formats inside the styled ranges are cloned, trimmed and applied after the range
                // style.
                if (selector.Name != null)
                {
                  CalcOperand tableRanges;
                  if (!tableRangesBySheet.TryGetValue(selector.Name, out tableRanges))
                  {
                    tableRanges = new CalcOperand();
                    foreach (TableDefinition table in (IEnumerable<TableDefinition>) sheet.Tables.Tables)
                      tableRanges.o(table.Range);
                    tableRangesBySheet.Add(selector.Name, tableRanges);
                  }
                  if (!tableRanges.j)
                  {
                    CellFormatList<CellFormat4> tableFormats = sheet.Tables.GetStyleFormats(tableRanges, !(kind == StyleTargets.CellStyle), true);
                    tableFormats.KeepRegion(ranges);
                    foreach (KeyValuePair<CellFormat4, CalcOperand> formatEntry in tableFormats.GetValueRegions())
                    {
                      CellFormat4 format = formatEntry.Key.Clone();
                      format.ClearUnusedParts();
                      sheet.Charts.ApplyStyle(formatEntry.Value, format, kind != StyleTargets.CellStyle, false);
                    }
                  }
                }
                // reference.f is compared with the sheet's rules using Equals; a new rule gets
                // these ranges and is added, while an equal rule has the ranges merged into its
                // list.
                if (reference.f != null)
                {
                  DataValidationRule existingRule = (DataValidationRule) null;
                  foreach (DataValidationRule rule in (IEnumerable<DataValidationRule>) sheet.DataValidations.mh)
                  {
                    if (rule.Equals(reference.f))
                    {
                      existingRule = rule;
                      break;
                    }
                  }
                  if (existingRule == null)
                  {
                    ((DataValidationRule) reference.f).k = CellRangeList.FromGrid(ranges);
                    sheet.DataValidations.mh.Add(reference.f as DataValidationRule);
                  }
                  else
                    ListUtils.b<CellRange5>(existingRule.k, CellRangeList.FromGrid(ranges));
                }
                if (reference.data != null)
                {
                  if (kind == StyleTargets.CellStyle)
                    sheet.CellStyles.e.Add(ranges, reference.data);
                  else if (kind == StyleTargets.RowStyle)
                    sheet.CellStyles.f.Add(ranges, reference.data);
                  else if (kind == StyleTargets.ColumnStyle)
                    sheet.CellStyles.g.Add(ranges, reference.data);
                }
                if (reference.numberFormat != null)
                {
                  if (kind == StyleTargets.CellStyle)
                    sheet.CellTypes.e.Add(ranges, reference.numberFormat);
                  else if (kind == StyleTargets.RowStyle)
                    sheet.CellTypes.f.Add(ranges, reference.numberFormat);
                  else if (kind == StyleTargets.ColumnStyle)
                    sheet.CellTypes.g.Add(ranges, reference.numberFormat);
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Each property of the sheets object becomes a new Worksheet2 filled by
    /// SheetSerializer.ReadSheetData. Sheets are stored under the index the reader reports,
    /// placeholders are created for missing indexes below sheetCount, and Worksheets2 is rebuilt in
    /// index order.
    /// </summary>
    private void ReadSheets(
      SpreadsheetDocument document,
      JsonTokenReader reader,
      Dictionary<CellStyle, Dictionary<string, CacheSet>> styleCaches,
      List<StyleRangeSelector> styleSelectors,
      Dictionary<string, StyleReference> stylePool,
      List<PageSetupData> slicerPlacements,
      List<PictureModel> pictures,
      List<CommentRecord> comments,
      List<AttributeBag> sheetAttributes,
      List<AttributeBag> anchorAttributes,
      Dictionary<string, RangeMap<string>> sheetNameMaps,
      IList<JsonError> errors,
      int sheetCount,
      ReferenceResolver resolver,
      bool fullRecalc)
    {
      int depth = reader.nz;
      int sheetIndex = 0;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          Worksheet2 sheet = new Worksheet2();
          document.Worksheets2.Add(sheet);
          ((IValueProvider) document.Workbook).GetValue(sheet);
          RangeMap<string> nameMap = new RangeMap<string>();
          Dictionary<CellStyle, CacheSet> styleCache = new Dictionary<CellStyle, CacheSet>();
          SheetSerializer serializer = new SheetSerializer();
          serializer.ColorTheme = this.saveOptions;
          serializer.ChartSource = resolver;
          // Starts from the number of sheets already read; ReadSheetData may change it by ref, and
          // a duplicate index makes Dictionary.Add throw.
          sheetIndex = this.sheetsByIndex.Count;
          serializer.ReadSheetData(sheet, reader, styleCache, styleSelectors, stylePool, slicerPlacements, pictures, comments, anchorAttributes, sheetAttributes, nameMap, ref sheetIndex, errors, fullRecalc);
          this.sheetsByIndex.Add(sheetIndex, sheet);
          sheetNameMaps.Add(sheet.Name, nameMap);
          // Each sheet's style caches are merged into one map keyed by style, then by sheet name.
          foreach (KeyValuePair<CellStyle, CacheSet> entry in styleCache)
          {
            Dictionary<string, CacheSet> cachesBySheet;
            if (!styleCaches.TryGetValue(entry.Key, out cachesBySheet))
            {
              cachesBySheet = new Dictionary<string, CacheSet>();
              styleCaches.Add(entry.Key, cachesBySheet);
            }
            cachesBySheet.Add(sheet.Name, entry.Value);
          }
        }
      }
      // With sheetCount 3 and sheets stored at indexes 0 and 2, a placeholder named "Sheet2" is
      // created for index 1.
      for (int key = 0; key < sheetCount; ++key)
      {
        if (!this.sheetsByIndex.ContainsKey(key))
        {
          int number = key + 1;
          Worksheet2 sheet = document.CreateSheet(key, number, "Sheet" + number.ToString(), true);
          ((IValueProvider) document.Workbook).GetValue(sheet);
          this.sheetsByIndex.Add(key, sheet);
        }
      }
      foreach (KeyValuePair<int, Worksheet2> entry in this.sheetsByIndex)
      {
        if (!sheetNameMaps.ContainsKey(entry.Value.Name))
          sheetNameMaps.Add(entry.Value.Name, new RangeMap<string>());
      }
      // Worksheets2 is cleared and refilled in ascending index order, with UsedRangeCount set to
      // position plus one.
      document.Worksheets2.Clear();
      List<Worksheet2> orderedSheets = this.sheetsByIndex.OrderBy<KeyValuePair<int, Worksheet2>, int>((Func<KeyValuePair<int, Worksheet2>, int>) (pair => pair.Key)).Select<KeyValuePair<int, Worksheet2>, Worksheet2>((Func<KeyValuePair<int, Worksheet2>, Worksheet2>) (pair => pair.Value)).ToList<Worksheet2>();
      for (int index = 0; index < orderedSheets.Count; ++index)
      {
        Worksheet2 sheet = orderedSheets[index];
        sheet.UsedRangeCount = index + 1;
        document.Worksheets2.Add(sheet);
      }
    }

    /// <summary>
    /// Reads the pivotCaches object keyed by id, keeps the caches unless ShouldSkipPivotCacheRead
    /// says otherwise, and appends them to ox in ascending id order; a repeated id makes
    /// Dictionary.Add throw.
    /// </summary>
    private void ReadPivotCaches(JsonTokenReader reader, SpreadsheetDocument document, Dictionary<int, PivotCache2> pivotCaches)
    {
      PivotCacheSet caches = (PivotCacheSet) (object) document.Styles;
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          int cacheId;
          PivotCache2 cache = this.ReadPivotCache(reader, caches, out cacheId);
          if (!this.ShouldSkipPivotCacheRead())
            pivotCaches.Add(cacheId, cache);
        }
      }
      List<int> cacheIds = new List<int>((IEnumerable<int>) pivotCaches.Keys);
      cacheIds.Sort();
      foreach (int cacheId in cacheIds)
        caches.ox.Add(pivotCaches[cacheId]);
    }

    /// <summary>
    /// Each array entry becomes a pivot slicer cache (SlicerCache3) or a timeline cache
    /// (SlicerCache4), whichever ReadSlicerCache returns.
    /// </summary>
    private void ReadSlicerCaches(JsonTokenReader reader, SpreadsheetDocument document)
    {
      SlicerCacheStore store = (SlicerCacheStore) (object) document.Charts;
      SlicerCacheCollection3 timelineCaches = (SlicerCacheCollection3) (object) document.Pictures;
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          object cache = this.ReadSlicerCache(reader, document);
          if (cache is SlicerCache3)
            store.pv.Add((ISlicerCache2) (cache as SlicerCache3));
          else
            timelineCaches.Caches.Add((DrawingObject) (cache as SlicerCache4));
        }
      }
    }

    /// <summary>
    /// Reads one slicer cache entry. If any timeline filter key appears, the result is a
    /// SlicerCache4 built from name, source, pivot tables, filter and settings. Otherwise it is a
    /// SlicerCache3 with sort state, flags and pivot table sources.
    /// </summary>
    private object ReadSlicerCache(JsonTokenReader reader, SpreadsheetDocument document)
    {
      string name = (string) null;
      string sourceName = (string) null;
      SlicerSortOrder sortOrder = SlicerSortOrder.Ascending;
      bool? hideNoDataItems = new bool?();
      bool? showNoDataItemsInLast = new bool?();
      bool? visuallyNoDataItems = new bool?();
      int? pivotCacheId = new int?();
      List<Tuple<int, string>> pivotTables = new List<Tuple<int, string>>();
      SlicerSortState sortState = new SlicerSortState();
      SlicerFilter filter = (SlicerFilter) null;
      SlicerDisplaySettings settings = (SlicerDisplaySettings) null;
      // Created up front because a filterCondition needs it as its settings owner before the
      // result type is known.
      SlicerCache4 timelineCache = new SlicerCache4(document);
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "name":
              name = reader.abs();
              continue;
            case "sourceName":
              sourceName = reader.abs();
              continue;
            // Only 1 and 2 change the order; other values keep Ascending.
            case "sortOrder":
              switch (Convert.ToInt32(reader.abs()))
              {
                case 1:
                  sortOrder = SlicerSortOrder.Ascending;
                  continue;
                case 2:
                  sortOrder = SlicerSortOrder.Descending;
                  continue;
                default:
                  continue;
              }
            case "showNoDataItems":
              bool? showNoDataItems = reader.abv();
              // The JSON flag is inverted into hideNoDataItems; a missing boolean value throws
              // InvalidOperationException from Value.
              hideNoDataItems = new bool?(!showNoDataItems.Value);
              continue;
            case "showNoDataItemsInLast":
              showNoDataItemsInLast = new bool?(reader.abv().Value);
              continue;
            case "visuallyNoDataItems":
              visuallyNoDataItems = new bool?(reader.abv().Value);
              continue;
            case "pivotCacheId":
              pivotCacheId = new int?(reader.abr().Value);
              continue;
            case "pivotTables":
              reader.abq();
              this.ReadPivotTableRefs(reader, pivotTables);
              continue;
            case "items":
              reader.abq();
              this.ReadSortItems(reader, sortState);
              continue;
            case "minimalRefreshVersion":
              if (filter == null)
                filter = new SlicerFilter();
              filter.TopCount = reader.abr().Value;
              continue;
            case "lastRefreshVersion":
              if (filter == null)
                filter = new SlicerFilter();
              filter.Rank = reader.abr().Value;
              continue;
            case "singleRangeFilterState":
              if (filter == null)
                filter = new SlicerFilter();
              filter.IsActive = reader.abv().Value;
              continue;
            case "filterType":
              if (filter == null)
                filter = new SlicerFilter();
              // The stored integer is cast to a date operator. A matching pivot filter type name
              // is used directly; otherwise the eight date operators map by hand and any other
              // value leaves FilterType unset.
              DateFilterOperator filterOperator = (DateFilterOperator) reader.abr().Value;
              PivotFilterType filterType;
              if (Enum.TryParse<PivotFilterType>(filterOperator.ToString(), true, out filterType))
              {
                filter.FilterType = new PivotFilterType?(filterType);
                continue;
              }
              bool isDateOperator = filterOperator >= DateFilterOperator.EqualsTo && filterOperator <= DateFilterOperator.NotBetween;
              if (filterOperator == DateFilterOperator.EqualsTo)
                filterType = PivotFilterType.DateEqual;
              else if (filterOperator == DateFilterOperator.NotEqualsTo)
                filterType = PivotFilterType.DateNotEqual;
              else if (filterOperator == DateFilterOperator.Before)
                filterType = PivotFilterType.DateOlderThan;
              else if (filterOperator == DateFilterOperator.BeforeEqualsTo)
                filterType = PivotFilterType.DateOlderThanOrEqual;
              else if (filterOperator == DateFilterOperator.After)
                filterType = PivotFilterType.DateNewerThan;
              else if (filterOperator == DateFilterOperator.AfterEqualsTo)
                filterType = PivotFilterType.DateNewerThanOrEqual;
              else if (filterOperator == DateFilterOperator.Between)
                filterType = PivotFilterType.DateBetween;
              else if (filterOperator == DateFilterOperator.NotBetween)
                filterType = PivotFilterType.DateNotBetween;
              if (!isDateOperator)
                continue;
              filter.FilterType = new PivotFilterType?(filterType);
              continue;
            case "selectionStartDate":
              if (filter == null)
                filter = new SlicerFilter();
              if (filter.ValueRange == null)
                filter.ValueRange = new DateRange();
              string selectionStart = reader.abs();
              // Everything from "GMT" on is cut off and the rest parsed with the invariant
              // pattern; text without "GMT" makes Substring throw.
              filter.ValueRange.Start = DateTime.ParseExact(selectionStart.Substring(0, selectionStart.IndexOf("GMT")).Trim(), "ddd MMM dd yyyy HH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
              continue;
            case "selectionEndDate":
              if (filter == null)
                filter = new SlicerFilter();
              if (filter.ValueRange == null)
                filter.ValueRange = new DateRange();
              string selectionEnd = reader.abs();
              filter.ValueRange.End = DateTime.ParseExact(selectionEnd.Substring(0, selectionEnd.IndexOf("GMT")).Trim(), "ddd MMM dd yyyy HH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
              continue;
            case "boundsStartDate":
              if (filter == null)
                filter = new SlicerFilter();
              if (filter.DynamicRange == null)
                filter.DynamicRange = new DateRange();
              string boundsStart = reader.abs();
              DateTime boundsStartDate = DateTime.ParseExact(boundsStart.Substring(0, boundsStart.IndexOf("GMT")).Trim(), "ddd MMM dd yyyy HH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
              // Bounds are widened to whole years: a start in year Y becomes 1 January of Y, and
              // an end in year Y becomes 1 January of Y + 1.
              filter.DynamicRange.Start = new DateTime(boundsStartDate.Year, 1, 1, 0, 0, 0);
              continue;
            case "boundsEndDate":
              if (filter == null)
                filter = new SlicerFilter();
              if (filter.DynamicRange == null)
                filter.DynamicRange = new DateRange();
              string boundsEnd = reader.abs();
              DateTime boundsEndDate = DateTime.ParseExact(boundsEnd.Substring(0, boundsEnd.IndexOf("GMT")).Trim(), "ddd MMM dd yyyy HH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
              filter.DynamicRange.End = new DateTime(boundsEndDate.Year + 1, 1, 1, 0, 0, 0);
              continue;
            // Only isWholeDay is taken from the condition object; operator and val are read past.
            case "filterCondition":
              if (settings == null)
                settings = new SlicerDisplaySettings(timelineCache);
              if (!reader.abq() || reader.nw != JsonTokenType2.StartObject)
                continue;
              int conditionDepth = reader.nz;
              while (reader.abq())
              {
                if (reader.nw == JsonTokenType2.EndObject && reader.nz == conditionDepth)
                  break;
                if (reader.nw == JsonTokenType2.PropertyName && reader.nx as string == "isWholeDay")
                  settings.ShowNoData = reader.abv().Value;
              }
              continue;
            default:
              continue;
          }
        }
      }
      if (filter != null)
      {
        // A missing pivotCacheId becomes 0.
        filter.Limit = pivotCacheId.GetValueOrDefault();
        timelineCache.FieldName = name;
        timelineCache.PivotFieldName = sourceName;
        timelineCache.Items = new List<PivotFieldItem>();
        foreach (Tuple<int, string> pivotTable in pivotTables)
          timelineCache.Items.Add(new PivotFieldItem()
          {
            Index = pivotTable.Item1,
            ItemName = pivotTable.Item2
          });
        timelineCache.Filter = filter;
        timelineCache.Settings = settings;
        return (object) timelineCache;
      }
      // Missing flags become false through GetValueOrDefault.
      SlicerCache3 slicerCache = new SlicerCache3(document);
      slicerCache.Name = name;
      slicerCache.SourceName = sourceName;
      slicerCache.SortState = sortState;
      slicerCache.SortState.Order = sortOrder;
      slicerCache.IsFiltered = hideNoDataItems.GetValueOrDefault();
      slicerCache.ShowItemsWithNoData = showNoDataItemsInLast.GetValueOrDefault();
      slicerCache.IsNoneSortOrder = visuallyNoDataItems.GetValueOrDefault();
      slicerCache.SortState.SourceColumnIndex = pivotCacheId.GetValueOrDefault();
      slicerCache.Sources = new List<SlicerCacheSource>();
      foreach (Tuple<int, string> pivotTable in pivotTables)
        slicerCache.Sources.Add(new SlicerCacheSource()
        {
          SheetId = pivotTable.Item1,
          TableName = pivotTable.Item2
        });
      return (object) slicerCache;
    }

    /// <summary>
    /// Reads sort item objects until the EndArray at the depth captured on entry.
    /// </summary>
    private void ReadSortItems(JsonTokenReader reader, SlicerSortState sortState)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          SlicerSortItem item = this.ReadSortItem(reader);
          sortState.SortItems.Add(item);
        }
      }
    }

    /// <summary>
    /// Reads x, s and nd into one sort item; other keys are ignored.
    /// </summary>
    private SlicerSortItem ReadSortItem(JsonTokenReader reader)
    {
      SlicerSortItem item = new SlicerSortItem();
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "x":
              item.ItemIndex = reader.abr().Value;
              continue;
            case "s":
              item.Descending = reader.abv().Value;
              continue;
            case "nd":
              item.IsHidden = reader.abv().Value;
              continue;
            default:
              continue;
          }
        }
      }
      return item;
    }

    /// <summary>
    /// Collects tabId and name pairs until the matching EndArray.
    /// </summary>
    private void ReadPivotTableRefs(JsonTokenReader reader, List<Tuple<int, string>> pivotTables)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          Tuple<int, string> pivotTable = this.ReadPivotTableRef(reader);
          pivotTables.Add(pivotTable);
        }
      }
    }

    /// <summary>
    /// A missing tabId stays 0 and a missing name stays null.
    /// </summary>
    private Tuple<int, string> ReadPivotTableRef(JsonTokenReader reader)
    {
      int tabId = 0;
      string name = (string) null;
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "tabId":
              tabId = reader.abr().Value;
              continue;
            case "name":
              name = reader.abs();
              continue;
            default:
              continue;
          }
        }
      }
      return new Tuple<int, string>(tabId, name);
    }

    /// <summary>
    /// Every entry becomes a table slicer cache; table and column ids are resolved later in
    /// ApplySlicers.
    /// </summary>
    private void ReadTableSlicerCaches(JsonTokenReader reader, SpreadsheetDocument document)
    {
      SlicerCacheStore store = (SlicerCacheStore) (object) document.Charts;
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          SlicerCache3 cache = this.ReadTableSlicerCache(reader, document);
          store.pv.Add((ISlicerCache2) cache);
        }
      }
    }

    /// <summary>
    /// The Filter is created before reading, which is what later marks this cache as a table
    /// slicer.
    /// </summary>
    private SlicerCache3 ReadTableSlicerCache(JsonTokenReader reader, SpreadsheetDocument document)
    {
      SlicerCache3 cache = new SlicerCache3(document);
      cache.Filter = new SlicerCacheFilter();
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "name":
              cache.Name = reader.abs();
              continue;
            case "sourceName":
              cache.SourceName = reader.abs();
              continue;
            case "tableName":
              cache.Filter.CacheName = reader.abs();
              continue;
            case "columnName":
              cache.Filter.FieldFormulaName = reader.abs();
              continue;
            case "sortOrder":
              switch (Convert.ToInt32(reader.abs()))
              {
                case 1:
                  cache.Filter.SortOrder = SlicerSortOrder.Ascending;
                  continue;
                case 2:
                  cache.Filter.SortOrder = SlicerSortOrder.Descending;
                  continue;
                default:
                  continue;
              }
            case "showNoDataItems":
              cache.IsFiltered = !reader.abv().Value;
              continue;
            case "showNoDataItemsInLast":
              cache.ShowItemsWithNoData = reader.abv().Value;
              continue;
            case "visuallyNoDataItems":
              cache.IsNoneSortOrder = reader.abv().Value;
              continue;
            default:
              continue;
          }
        }
      }
      return cache;
    }

    /// <summary>
    /// Reads one pivot cache object. The id comes from its property key and can be overridden by
    /// "cacheId". Records are parsed after the loop when they appeared before any field, and items
    /// flagged as calculated are indexed per field at the end.
    /// </summary>
    private PivotCache2 ReadPivotCache(JsonTokenReader reader, PivotCacheSet caches, out int cacheId)
    {
      PivotCache2 cache = new PivotCache2(caches, null);
      cache.lof = true;
      int depth = reader.nz;
      // At entry the reader sits on the cache's property name, such as "2", which is converted to
      // the id.
      cacheId = Convert.ToInt32(reader.nx);
      string deferredRecords = (string) null;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "cacheId":
              reader.abq();
              cacheId = Convert.ToInt32(reader.nx);
              continue;
            case "pivotCacheId":
              cache.loe = reader.abr().Value;
              continue;
            case "name":
              reader.abq();
              continue;
            case "sourceName":
              cache.bb = reader.abs();
              continue;
            case "sourceType":
              cache.loh = (PivotCacheSourceType) Enum.Parse(typeof (PivotCacheSourceType), reader.abs(), true);
              continue;
            case "sheet":
              string sheet = reader.abs();
              if (!string.IsNullOrEmpty(sheet) && sheet.StartsWith("="))
                sheet = sheet.Substring(1);
              cache.bd = sheet;
              continue;
            case "ref":
              cache.bc = CellRange5.Parse(reader.abs());
              continue;
            case "fields":
              this.ReadCacheFields(reader, cache);
              continue;
            case "calculatedItems":
              this.ReadCalculatedItems(reader, cache);
              continue;
            // With no fields yet, the records are kept as JSON text and parsed after the loop,
            // because values are resolved against field item lists.
            case "pivotCacheRecords":
              reader.abq();
              if (cache.be.Count == 0)
              {
                deferredRecords = SheetSerializer.ReadJsonString(reader, true);
                continue;
              }
              this.ReadPivotCacheRecords(reader, cache);
              continue;
            // TDc, rid and name values are read past and ignored; "ulc" is skipped as a whole
            // token.
            case "TDc":
              reader.abq();
              continue;
            case "backgroundQuery":
              reader.abq();
              cache.lnl = Convert.ToBoolean(reader.nx);
              continue;
            case "createdVersion":
              reader.abq();
              cache.lnm = Convert.ToInt32(reader.nx);
              continue;
            case "enableRefresh":
              reader.abq();
              cache.lnn = Convert.ToBoolean(reader.nx);
              continue;
            case "rid":
              reader.abq();
              continue;
            case "invalid":
              reader.abq();
              cache.lno = Convert.ToBoolean(reader.nx);
              continue;
            case "minRefreshableVersion":
              reader.abq();
              cache.lnp = Convert.ToInt32(reader.nx);
              continue;
            case "missingItemsLimit":
              reader.abq();
              cache.lnq = Convert.ToInt32(reader.nx);
              continue;
            case "optimizeMemory":
              reader.abq();
              cache.lnr = Convert.ToBoolean(reader.nx);
              continue;
            case "refreshedBy":
              cache.lns = reader.abs();
              continue;
            case "refreshedDate":
              cache.lnt = DateTime.Parse(reader.abs(), (IFormatProvider) CultureInfo.InvariantCulture).ToOADate();
              continue;
            case "refreshedVersion":
              reader.abq();
              cache.lnu = Convert.ToInt32(reader.nx);
              continue;
            case "refreshOnLoad":
              reader.abq();
              cache.lnv = Convert.ToBoolean(reader.nx);
              continue;
            case "saveData":
              reader.abq();
              cache.lnw = Convert.ToBoolean(reader.nx);
              continue;
            case "supportAdvancedDrill":
              reader.abq();
              cache.lnx = Convert.ToBoolean(reader.nx);
              continue;
            case "supportSubquery":
              reader.abq();
              cache.lny = Convert.ToBoolean(reader.nx);
              continue;
            case "tupleCache":
              reader.abq();
              cache.lnz = Convert.ToBoolean(reader.nx);
              continue;
            case "upgradeOnRefresh":
              reader.abq();
              cache.loa = Convert.ToBoolean(reader.nx);
              continue;
            case "ulc":
              StyleConverter3.SkipCurrentToken(reader, false);
              continue;
            default:
              continue;
          }
        }
      }
      if (!string.IsNullOrEmpty(deferredRecords))
      {
        // A new reader over the saved text is advanced once onto the outer array before the
        // records are parsed.
        JsonTokenReader recordReader = new JsonTokenReader((TextReader) new StringReader(deferredRecords));
        recordReader.abq();
        this.ReadPivotCacheRecords(recordReader, cache);
      }
      // Calculated items are collected per field as item index and value pairs in bg, so their
      // positions are known without another scan.
      for (int fieldIndex = 0; fieldIndex < cache.be.Count; ++fieldIndex)
      {
        for (int itemIndex = 0; itemIndex < cache.be[fieldIndex].EffectiveItems.Count; ++itemIndex)
        {
          CellValue2 item = cache.be[fieldIndex].EffectiveItems[itemIndex];
          if (item.IsVolatile)
          {
            if (!cache.bg.ContainsKey(fieldIndex))
              cache.bg.Add(fieldIndex, new List<KeyValuePair<int, CellValue2>>());
            cache.bg[fieldIndex].Add(new KeyValuePair<int, CellValue2>(itemIndex, item));
          }
        }
      }
      return cache;
    }

    /// <summary>
    /// Turns each record array into a list of item indexes, adding new values to the matching
    /// field's item list. Equal values, as CellValue2 equality decides, reuse one index. Two
    /// records holding the string "A" in field 0 give that field one item and the records [0] and
    /// [0].
    /// </summary>
    private void ReadPivotCacheRecords(JsonTokenReader reader, PivotCache2 cache)
    {
      // One lookup per cache field. Values beyond the last field are parsed but not recorded,
      // because of the length checks below.
      Dictionary<CellValue2, int>[] lookups = new Dictionary<CellValue2, int>[cache.be.Count];
      for (int index = 0; index < lookups.Length; ++index)
        lookups[index] = new Dictionary<CellValue2, int>();
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartArray)
        {
          List<int> record = new List<int>();
          int fieldIndex = 0;
          int recordDepth = reader.nz;
          while (reader.abq())
          {
            if (reader.nw == JsonTokenType2.EndArray && recordDepth == reader.nz)
              break;
            if (reader.nw == JsonTokenType2.StartObject)
            {
              CellValue2 value = new CellValue2();
              while (reader.abq())
              {
                if (reader.nw == JsonTokenType2.EndObject)
                  break;
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                  switch (reader.nx as string)
                  {
                    case "type":
                      switch (reader.abs())
                      {
                        case "b":
                          value.Kind = PivotAxisCode.B;
                          continue;
                        case "d":
                          value.Kind = PivotAxisCode.D;
                          continue;
                        case "e":
                          value.Kind = PivotAxisCode.E;
                          continue;
                        // A missing value has nothing to read, so it is indexed as soon as its
                        // type is seen.
                        case "m":
                          value.Kind = PivotAxisCode.M;
                          if (lookups.Length <= fieldIndex)
                            continue;
                          int missingIndex;
                          if (!lookups[fieldIndex].TryGetValue(value, out missingIndex))
                          {
                            List<CellValue2> items = cache.be[fieldIndex].Items;
                            items.Add(value);
                            missingIndex = items.Count - 1;
                            lookups[fieldIndex].Add(value, missingIndex);
                          }
                          record.Add(missingIndex);
                          continue;
                        case "n":
                          value.Kind = PivotAxisCode.N;
                          continue;
                        case "s":
                          value.Kind = PivotAxisCode.S;
                          continue;
                        // Type x stores an index directly. The two reads pass the "value" key and
                        // reach the number, which is parsed as an unsigned integer; a negative
                        // index throws.
                        case "x":
                          reader.abq();
                          reader.abq();
                          record.Add((int) uint.Parse(reader.nx.ToString()));
                          continue;
                        default:
                          continue;
                      }
                    // The value token's text is converted by kind; an unparsable number leaves
                    // NumberValue unset.
                    case "value":
                      reader.abs();
                      switch (value.Kind)
                      {
                        case PivotAxisCode.B:
                          value.BoolValue = Convert.ToBoolean(reader.nx);
                          break;
                        case PivotAxisCode.D:
                          value.DateValue = DateTime.Parse(reader.nx as string, (IFormatProvider) CultureInfo.InvariantCulture);
                          break;
                        case PivotAxisCode.E:
                          CalcError calcError;
                          CalcErrors.TryParseErrorText(reader.nx as string, out calcError);
                          value.ErrorValue = calcError;
                          break;
                        case PivotAxisCode.N:
                          double number;
                          if (double.TryParse(reader.nx as string, NumberStyles.Float, (IFormatProvider) CultureInfo.InvariantCulture, out number))
                            value.NumberValue = number;
                          break;
                        case PivotAxisCode.S:
                          value.StringValue = reader.nx as string;
                          break;
                      }
                      if (lookups.Length <= fieldIndex)
                        continue;
                      int valueIndex;
                      if (!lookups[fieldIndex].TryGetValue(value, out valueIndex))
                      {
                        List<CellValue2> items = cache.be[fieldIndex].Items;
                        items.Add(value);
                        valueIndex = items.Count - 1;
                        lookups[fieldIndex].Add(value, valueIndex);
                      }
                      record.Add(valueIndex);
                      continue;
                    default:
                      continue;
                  }
                }
              }
            }
            // The field position advances once per entry of the record, so values must appear in
            // field order.
            ++fieldIndex;
          }
          cache.ar.lph.Add(record);
        }
      }
    }

    /// <summary>
    /// Reads each field object into a CellFormula numbered by its position. Fields with a formula
    /// lose their items, and named fields are also added to bf.
    /// </summary>
    private void ReadCacheFields(JsonTokenReader reader, PivotCache2 cache)
    {
      int depth = reader.nz;
      int fieldIndex = -1;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          ++fieldIndex;
          CellFormula field = new CellFormula(cache, fieldIndex);
          while (reader.abq())
          {
            if (reader.nw == JsonTokenType2.EndObject)
              break;
            if (reader.nw == JsonTokenType2.PropertyName)
            {
              switch (reader.nx as string)
              {
                case "name":
                  field.Text = reader.abs();
                  continue;
                case "mi":
                  reader.abq();
                  continue;
                case "containsNumber":
                  field.IsWrapped = reader.abv().GetValueOrDefault();
                  continue;
                case "containsString":
                  // The flags that default to true use GetValueOrDefault(true), so an explicit
                  // null reads as true.
                  field.IsEditable = reader.abv().GetValueOrDefault(true);
                  continue;
                case "containsInteger":
                  field.IsRelative = reader.abv().GetValueOrDefault();
                  continue;
                case "containsDate":
                  field.IsAbsolute = reader.abv().GetValueOrDefault();
                  continue;
                case "containsNonDate":
                  field.IsSelectable = reader.abv().GetValueOrDefault(true);
                  continue;
                case "containsBlank":
                  field.IsRequired = reader.abv().GetValueOrDefault();
                  continue;
                case "containsMixedTypes":
                  field.IsMerged = reader.abv().GetValueOrDefault();
                  continue;
                case "containsSemiMixedTypes":
                  field.IsResizable = reader.abv().GetValueOrDefault(true);
                  continue;
                case "minValue":
                  reader.abq();
                  field.Offset = Convert.ToDouble(reader.nx, (IFormatProvider) CultureInfo.InvariantCulture);
                  continue;
                case "maxValue":
                  reader.abq();
                  field.Scale = Convert.ToDouble(reader.nx, (IFormatProvider) CultureInfo.InvariantCulture);
                  continue;
                case "minDate":
                  field.ModifiedAt = DateTime.Parse(reader.abs(), (IFormatProvider) CultureInfo.InvariantCulture);
                  continue;
                case "maxDate":
                  field.CreatedAt = DateTime.Parse(reader.abs(), (IFormatProvider) CultureInfo.InvariantCulture);
                  continue;
                case "caption":
                  field.Tag = reader.abs();
                  continue;
                case "formula":
                  string formula = reader.abs();
                  if (formula != null && formula.StartsWith("="))
                    formula = formula.Substring(1);
                  field.Name = formula;
                  continue;
                case "databaseField":
                  reader.abq();
                  field.IsActive = Convert.ToBoolean(reader.nx);
                  continue;
                case "hierarchy":
                  reader.abq();
                  field.Weight = Convert.ToInt32(reader.nx);
                  continue;
                case "level":
                  reader.abq();
                  field.Level = Convert.ToInt32(reader.nx);
                  continue;
                case "mappingCount":
                  reader.abq();
                  field.Depth = Convert.ToInt32(reader.nx);
                  continue;
                case "memberPropertyField":
                  reader.abq();
                  field.IsLocked = Convert.ToBoolean(reader.nx);
                  continue;
                case "numFmtId":
                  reader.abq();
                  field.Length = Convert.ToInt32(reader.nx);
                  continue;
                case "propertyName":
                  field.Pattern = reader.abs();
                  continue;
                case "serverField":
                  reader.abq();
                  field.IsVolatile = Convert.ToBoolean(reader.nx);
                  continue;
                case "sqlType":
                  reader.abq();
                  field.Mode = Convert.ToInt32(reader.nx);
                  continue;
                case "uniqueList":
                  reader.abq();
                  field.IsVisible = Convert.ToBoolean(reader.nx);
                  continue;
                // A non-empty entities list flags the field IsDirty, which makes the writer store
                // its record values as indexes.
                case "entities":
                  field.Items = this.ReadSharedItems(reader);
                  if (field.Items.Count <= 0)
                    continue;
                  field.IsDirty = true;
                  continue;
                case "fieldGroup":
                  reader.abq();
                  field.Shared = this.ReadFieldGroup(reader);
                  continue;
                default:
                  continue;
              }
            }
          }
          // Fields with a formula keep no items.
          if (field.Name != null)
            field.Items.Clear();
          cache.be.Add(field);
          if (field.HasName)
            cache.bf.Add(field);
        }
      }
    }

    /// <summary>
    /// Reads formula and pivotArea for each calculated item and adds it to cache.am.
    /// </summary>
    private void ReadCalculatedItems(JsonTokenReader reader, PivotCache2 cache)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          FormulaNode item = new FormulaNode(cache);
          while (reader.abq())
          {
            if (reader.nw == JsonTokenType2.EndObject)
              break;
            if (reader.nw == JsonTokenType2.PropertyName)
            {
              switch (reader.nx as string)
              {
                case "formula":
                  // Single quotes are doubled, so "Q1'A" becomes "Q1''A".
                  item.rawText = reader.abs().Replace("'", "''");
                  continue;
                case "pivotArea":
                  item.Criteria = SheetSerializer.ReadPivotArea(reader);
                  continue;
                default:
                  continue;
              }
            }
          }
          cache.am.Add(item);
        }
      }
    }

    /// <summary>
    /// Reads one field group. startDate and endDate are read past here and restored later by
    /// ApplyFieldGroupDates from the base field.
    /// </summary>
    private LookupOptions ReadFieldGroup(JsonTokenReader reader)
    {
      int depth = reader.nz;
      LookupOptions group = new LookupOptions();
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "par":
              reader.abq();
              group.ColumnIndex = Convert.ToInt32(reader.nx);
              continue;
            case "base":
              reader.abq();
              group.TopCount = Convert.ToInt32(reader.nx);
              continue;
            case "hasRangeGroup":
              reader.abq();
              group.Descending = Convert.ToBoolean(reader.nx);
              continue;
            case "autoStart":
              reader.abq();
              group.IsEnabled = Convert.ToBoolean(reader.nx);
              continue;
            case "autoEnd":
              reader.abq();
              group.IgnoreCase = Convert.ToBoolean(reader.nx);
              continue;
            case "groupBy":
              group.Format = (GroupByType) Enum.Parse(typeof (GroupByType), reader.abs(), true);
              continue;
            case "startNum":
              reader.abq();
              group.LowerBound = Convert.ToDouble(reader.nx, (IFormatProvider) CultureInfo.InvariantCulture);
              continue;
            case "endNum":
              reader.abq();
              group.UpperBound = Convert.ToDouble(reader.nx, (IFormatProvider) CultureInfo.InvariantCulture);
              continue;
            case "startDate":
              reader.abq();
              continue;
            case "endDate":
              reader.abq();
              continue;
            case "groupInterval":
              reader.abq();
              group.Scale = Convert.ToDouble(reader.nx, (IFormatProvider) CultureInfo.InvariantCulture);
              continue;
            case "discreteGroup":
              group.ColumnIndexes = StyleConverter3.ReadIntList(reader);
              continue;
            case "groupItems":
              group.Values = this.ReadSharedItems(reader);
              continue;
            default:
              continue;
          }
        }
      }
      return group;
    }

    /// <summary>
    /// Reads typed shared items. An item is added only when its EndObject is reached, and an error
    /// value may be plain text or an object with a "_calcError" member.
    /// </summary>
    private List<CellValue2> ReadSharedItems(JsonTokenReader reader)
    {
      List<CellValue2> items = new List<CellValue2>();
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          CellValue2 item = new CellValue2();
          while (reader.abq())
          {
            if (reader.nw == JsonTokenType2.EndObject)
            {
              items.Add(item);
              break;
            }
            if (reader.nw == JsonTokenType2.PropertyName)
            {
              switch (reader.nx as string)
              {
                case "type":
                  switch (reader.abs())
                  {
                    case "b":
                      item.Kind = PivotAxisCode.B;
                      continue;
                    case "d":
                      item.Kind = PivotAxisCode.D;
                      continue;
                    case "e":
                      item.Kind = PivotAxisCode.E;
                      continue;
                    case "m":
                      item.Kind = PivotAxisCode.M;
                      continue;
                    case "n":
                      item.Kind = PivotAxisCode.N;
                      continue;
                    case "s":
                      item.Kind = PivotAxisCode.S;
                      continue;
                    default:
                      continue;
                  }
                case "value":
                  reader.abq();
                  switch (item.Kind)
                  {
                    case PivotAxisCode.B:
                      item.BoolValue = Convert.ToBoolean(reader.nx);
                      continue;
                    case PivotAxisCode.D:
                      item.DateValue = DateTime.Parse(reader.nx as string, (IFormatProvider) CultureInfo.InvariantCulture);
                      continue;
                    case PivotAxisCode.E:
                      CalcError calcError = CalcError.None;
                      if (reader.nw == JsonTokenType2.StartObject)
                      {
                        while (reader.abq())
                        {
                          if (reader.nw == JsonTokenType2.EndObject)
                            break;
                          if (reader.nw == JsonTokenType2.PropertyName && reader.nx as string == "_calcError")
                            CalcErrors.TryParseErrorText(reader.abs(), out calcError);
                        }
                      }
                      else
                        CalcErrors.TryParseErrorText(reader.nx as string, out calcError);
                      item.ErrorValue = calcError;
                      continue;
                    case PivotAxisCode.N:
                      item.NumberValue = Convert.ToDouble(reader.nx, (IFormatProvider) CultureInfo.InvariantCulture);
                      continue;
                    case PivotAxisCode.S:
                      item.StringValue = reader.nx as string;
                      continue;
                    default:
                      continue;
                  }
                case "isCalculatedItem":
                  item.IsVolatile = reader.abv().Value;
                  continue;
                default:
                  continue;
              }
            }
          }
        }
      }
      return items;
    }

    /// <summary>
    /// Adds each named style to the pool under its name, marked NameStyle; the first style read
    /// with a given name is kept and later ones are dropped.
    /// </summary>
    internal static void ReadNamedStyles(SpreadsheetDocument document, JsonTokenReader reader, Dictionary<string, StyleReference> stylePool)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          StyleReference reference = SheetSerializer.ReadStyle(reader, new CellRange5?());
          if (!stylePool.ContainsKey(reference.name))
          {
            reference.kind = StyleTargets.NameStyle;
            stylePool.Add(reference.name, reference);
          }
        }
      }
    }

    /// <summary>
    /// Reads defined names, stripping a leading "=" from formulas. "Print_Area", in any letter
    /// case, becomes "_xlnm.Print_Area": empty text removes it, an existing one gets the new
    /// formula and otherwise it is added. Any other name already present gets "_" appended before
    /// it is normalized and added.
    /// </summary>
    internal static void ReadDefinedNames(INameCollection names, JsonTokenReader reader)
    {
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          CellFormat5 definedName = new CellFormat5();
          int objectDepth = reader.nz;
          while (reader.abq())
          {
            if (reader.nw == JsonTokenType2.EndObject && objectDepth == reader.nz)
              break;
            if (reader.nw == JsonTokenType2.PropertyName)
            {
              switch (reader.nx as string)
              {
                case "name":
                  definedName.FontName = reader.abs();
                  continue;
                case "formula":
                  string formula = reader.abs();
                  // A name object without a formula makes StartsWith throw on null.
                  if (formula.StartsWith("="))
                    formula = formula.Substring(1);
                  definedName.Text = formula;
                  continue;
                case "comment":
                  definedName.Color = reader.abs();
                  continue;
                case "isReadOnly":
                  bool? isReadOnly = reader.abv();
                  if (!isReadOnly.HasValue)
                    continue;
                  definedName.IsLocked = isReadOnly.Value;
                  continue;
                default:
                  continue;
              }
            }
          }
          if (string.Equals("Print_Area", definedName.FontName, StringComparison.OrdinalIgnoreCase))
          {
            definedName.FontName = "_xlnm.Print_Area";
            if (string.IsNullOrEmpty(definedName.Text))
              names.RemoveName("_xlnm.Print_Area");
            else if (names.Contains("_xlnm.Print_Area"))
              names["_xlnm.Print_Area"].Text = "=" + definedName.Text;
            else
              names.Add(definedName);
          }
          else
          {
            if (names.Contains(definedName.FontName))
              definedName.FontName += "_";
            definedName.Text = names.Normalize(definedName.Text);
            names.Add(definedName);
          }
        }
      }
    }

    /// <summary>
    /// Updates an existing name from JSON. A new name already used by another entry gets "_"
    /// appended, so renaming to an existing "Tax" yields "Tax_". When the object ends with a
    /// changed name, AddLink records the old and new names.
    /// </summary>
    internal static void RenameDefinedName(CellFormat5 definedName, INameCollection names, JsonTokenReader reader)
    {
      string originalName = definedName.FontName;
      int depth = reader.nz;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
        {
          if (!(originalName != definedName.FontName))
            break;
          names.AddLink(originalName, definedName.FontName, true);
          break;
        }
        if (reader.nw == JsonTokenType2.PropertyName)
        {
          switch (reader.nx as string)
          {
            case "name":
              string newName = reader.abs();
              if (!(definedName.FontName != newName))
                continue;
              if (((IEnumerable<CellFormat5>) names).Any<CellFormat5>((Func<CellFormat5, bool>) (existing => existing.FontName == newName)))
                newName += "_";
              definedName.FontName = newName;
              continue;
            case "formula":
              string formula = reader.abs();
              if (formula.StartsWith("="))
                formula = formula.Substring(1);
              definedName.Text = formula;
              continue;
            case "comment":
              definedName.Color = reader.abs();
              continue;
            default:
              continue;
          }
        }
      }
    }

    /// <summary>
    /// Writes users only when the list is non-empty. Id, Guid, Visibility, Comment, Name and
    /// Formula are written as id, userId, providerId, color, name and email, each only when
    /// non-null.
    /// </summary>
    private void WriteUsers(SpreadsheetDocument document, JsonWriter2 writer)
    {
      List<DefinedName2> users = document.ObjectModel.Names.Items;
      if (users == null || users.Count == 0)
        return;
      writer.WritePropertyName("users");
      writer.WriteStartArray();
      foreach (DefinedName2 user in users)
      {
        writer.WriteStartObject();
        if (user.Id != null)
          writer.WriteProperty("id", user.Id);
        if (user.Guid != null)
          writer.WriteProperty("userId", user.Guid);
        if (user.Visibility != null)
          writer.WriteProperty("providerId", user.Visibility);
        if (user.Comment != null)
          writer.WriteProperty("color", user.Comment);
        if (user.Name != null)
          writer.WriteProperty("name", user.Name);
        if (user.Formula != null)
          writer.WriteProperty("email", user.Formula);
        writer.WriteEndObject();
      }
      writer.WriteEndArray();
      writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Reads user objects with keys matched ignoring case, the reverse of WriteUsers; a user whose
    /// Id is already known is not added again.
    /// </summary>
    private void ReadUsers(JsonTokenReader reader, SpreadsheetDocument document)
    {
      DefinedNameScope scope = document.ObjectModel;
      while (reader.abq())
      {
        if (reader.nw == JsonTokenType2.EndArray)
          break;
        if (reader.nw == JsonTokenType2.StartObject)
        {
          DefinedName2 user = new DefinedName2();
          while (reader.abq())
          {
            if (reader.nw == JsonTokenType2.EndObject)
              break;
            if (reader.nw == JsonTokenType2.PropertyName)
            {
              string str = reader.nx.ToString();
              if (string.Equals(str, "id", StringComparison.OrdinalIgnoreCase))
                user.Id = reader.abs();
              else if (string.Equals(str, "name", StringComparison.OrdinalIgnoreCase))
                user.Name = reader.abs();
              else if (string.Equals(str, "userId", StringComparison.OrdinalIgnoreCase))
                user.Guid = reader.abs();
              else if (string.Equals(str, "providerId", StringComparison.OrdinalIgnoreCase))
                user.Visibility = reader.abs();
              else if (string.Equals(str, "color", StringComparison.OrdinalIgnoreCase))
                user.Comment = reader.abs();
              else if (string.Equals(str, "email", StringComparison.OrdinalIgnoreCase))
                user.Formula = reader.abs();
            }
          }
          if (scope.FindName(user.Id) == null)
            scope.Names.Items.Add(user);
        }
      }
    }
  }
}
