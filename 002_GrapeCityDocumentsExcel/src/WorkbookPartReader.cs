/*
 * Reads the JSON form of a workbook part into the shared reader state reached through base.a. Read
 * parses the whole stream into a JsonObject and then works in a fixed order: first the child array
 * under "c_" (book views, sheets, calculation settings, defined names, pivot caches, external
 * references), then the "rels" relationships, then a pass that copies each sheet's relationship
 * Target onto the sheet, and last the "lossless" options. The order matters because the Target
 * pass looks up base.a.bd by the r:id each ReadSheet call stored, and base.a.bd is filled only by
 * ReadRelationships. Options that ReadOptions does not recognise are kept as custom properties
 * rather than dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Imaging;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    internal class WorkbookPartReader : JsonConverterBase
    {
        /// <summary>
        /// JSON property names; every comparison against them in this reader uses == or switch, so
        /// matching is exact and case-sensitive.
        /// </summary>
        private const string BookViewsKey = "bookViews";

        private const string SheetsKey = "sheets";

        private const string SheetKey = "sheet";

        private const string CalcPropertiesKey = "calcPr";

        private const string RelationshipKey = "Relationship";

        /// <summary>
        /// Key of the array that holds child elements, both at the root and inside the rels object.
        /// </summary>
        private const string ChildrenKey = "c_";

        private const string TabRatioKey = "tabRatio";

        private const string CalcIdKey = "calcId";

        private const string IterateKey = "iterate";

        private const string IterateCountKey = "iterateCount";

        private const string IterateDeltaKey = "iterateDelta";

        private const string RelationshipIdKey = "r:id";

        private const string NameKey = "name";

        private const string SheetIdKey = "sheetId";

        private const string LosslessKey = "lossless";

        private const string TabSelectedKey = "tabSelected";

        private const string RelsKey = "rels";

        private const string IdKey = "Id";

        private const string TypeKey = "Type";

        private const string TargetKey = "Target";

        public override void Read(Stream stream)
        {
            using (JsonReader2 reader = JsonReaderFactory.a(stream))
            {
                reader.nj = true;
                reader.aab();
                var root = reader.aag() as GrapeCity.Documents.Excel.Reader.JsonObject;

                // A section whose value is not an array or object, as expected, yields null from
                // the as cast and is skipped.
                var children = root.Entries[WorkbookPartReader.ChildrenKey] as GrapeCity.Documents.Excel.Reader.JsonArray;
                if (children != null)
                {
                    this.ReadWorkbookParts(children);
                }

                var relationships = root.Entries[WorkbookPartReader.RelsKey] as GrapeCity.Documents.Excel.Reader.JsonObject;
                if (relationships != null)
                {
                    this.ReadRelationships(relationships);
                }

                // This pass must come after ReadRelationships: each sheet's a value, its r:id, is
                // the key into base.a.bd, and the matching relationship's Target is copied to
                // sheet.e, so every sheet's r:id needs a matching relationship by this point.
                foreach (var sheet in base.a.be)
                {
                    sheet.e = base.a.bd[sheet.a].Target;
                }

                // Options are read last, after sheets and relationships are in place.
                var lossless = root.Entries[WorkbookPartReader.LosslessKey];
                if (lossless != null)
                {
                    this.ReadOptions(lossless);
                }
            }
        }
        
        /// <summary>
        /// Applies each entry of the lossless options object to the workbook, its views, its
        /// validations or base.a by exact name match; document is the same object as
        /// base.a.Workbook, so both spellings write to one workbook.
        /// </summary>
        private void ReadOptions(object options)
        {
            var document = base.a.Workbook;
            var json = options as GrapeCity.Documents.Excel.Reader.JsonObject;
            // A lossless value that is not a JSON object is ignored as a whole.
            if (json != null)
            {
                foreach (var entry in json.Entries)
                {
                    if (entry.Name == "allowDynamicArray")
                    {
                        document.Validations.AllowDynamicArray = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "scrollbarAppearance")
                    {
                        base.a.Workbook.Validations.Number = Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "numbersFitMode")
                    {
                        // Numeric options are converted with Convert.ToInt32 and cast straight to
                        // their enum, so a number outside the enum's named values is stored as it
                        // is.
                        base.a.Workbook.FitMode = (NumbersFitMode)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "allowInvalidFormula")
                    {
                        base.a.Workbook.Validations.AllowInvalidFormula = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowSheetReorder")
                    {
                        document.Views.TabStrip.j = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "showHorizontalScrollbar")
                    {
                        document.Views.ShowHorizontalScroll = JsonHelper.ParseVisibility(entry.Value);
                    }
                    else if (entry.Name == "showVerticalScrollbar")
                    {
                        document.Views.ShowVerticalScroll = JsonHelper.ParseVisibility(entry.Value);
                    }
                    else if (entry.Name == "tabStripVisible")
                    {
                        document.Views.ShowSheetTabs = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "tabStripRatio")
                    {
                        // A ratio of 0.5 becomes 500, and 0.6234 becomes 623, because the int cast
                        // truncates toward zero.
                        document.Views.TabRatio = (int)(entry.AsDouble * 1000);                           // swap back SetTabStripRatio ,scale range (0 to 1)
                    }
                    else if (entry.Name == "tabStripWidth")
                    {
                        document.Views.TabStrip.n = entry.AsInt;
                    }
                    else if (entry.Name == "tabEditable")
                    {
                        document.Views.TabStrip.i = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "newTabVisible")
                    {
                        document.Views.TabStrip.k = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allSheetsListVisible")
                    {
                        document.Views.TabStrip.l = (HeaderVisibility)entry.AsInt;
                    }
                    else if (entry.Name == "tabNavigationVisible")
                    {
                        document.Views.TabStrip.h = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "backColor")
                    {
                        // A null or empty color string leaves FirstColor unchanged instead of
                        // being parsed.
                        var backColor = entry.AsString;
                        if (!string.IsNullOrEmpty(backColor))
                        {
                            document.Validations.FirstColor = StyleConverter3.ParseColor(backColor);
                        }
                    }
                    else if (entry.Name == "highlightInvalidData")
                    {
                        document.Validations.HighlightInvalidData = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "grayAreaBackColor")
                    {
                        var grayAreaColor = entry.AsString;
                        if (!string.IsNullOrEmpty(grayAreaColor))
                        {
                            document.Validations.SecondColor = StyleConverter3.ParseColor(grayAreaColor);
                        }
                    }
                    else if (entry.Name == "version")
                    {
                        // A version value that is not a JSON object is ignored.
                        var version = entry.Value as GrapeCity.Documents.Excel.Reader.JsonObject;
                        if (version != null)
                        {
                            if (version.Entries.ContainsKey("fileVer"))
                            {
                                // fileVer is stored only when it is a string; a value of any other
                                // type sets LocaleTag to null.
                                var fileVersion = version.Entries["fileVer"] is string ? version.Entries["fileVer"] as string : null;
                                document.LocaleTag = fileVersion;
                            }

                            // Producer detection needs both proName and proVer; with either one
                            // missing, Producer, ProducerVersion and the feature flag are all left
                            // untouched.
                            if (version.Entries.ContainsKey("proName") && version.Entries.ContainsKey("proVer"))
                            {
                                var productName = version.Entries["proName"] is string ? version.Entries["proName"] as string : null;
                                var productVersion = version.Entries["proVer"] is string ? version.Entries["proVer"] as string : null;

                                // Names are compared ignoring case; a name that matches neither
                                // keeps whatever Producer was already set.
                                if (string.Equals(productName, "Document Solution for Excel-net", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    base.a.Producer = WorkbookProducer.GcExcel;
                                }
                                else if (string.Equals(productName, "sjs", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    base.a.Producer = WorkbookProducer.SpreadJS;
                                }

                                // Version.Parse throws on null, on text such as "16" with fewer
                                // than two parts, and on non-numeric parts; each of those leaves
                                // ProducerVersion null, which also skips the check below.
                                try
                                {
                                    base.a.ProducerVersion = Version.Parse(productVersion);
                                }
                                catch (Exception)
                                {
                                    base.a.ProducerVersion = null;
                                }

                                // Workaround for files written by older SpreadJS or GcExcel versions
                                if ((base.a.Producer == WorkbookProducer.SpreadJS && base.a.ProducerVersion != null && base.a.ProducerVersion < new Version(17, 0, 0)) ||
                                    (base.a.Producer == WorkbookProducer.GcExcel && base.a.ProducerVersion != null && base.a.ProducerVersion < new Version(7, 1, 0)))
                                {
                                    // SpreadJS 16.2.0 is below 17.0.0 and turns Features.b off,
                                    // while 17.0.0 itself does not; for GcExcel the boundary is
                                    // 7.1.0, so 7.0.5 turns it off.
                                    base.a.Features.b = false;
                                }
                            }
                        }
                    }
                    else if (entry.Name == "allowUserDragDrop")
                    {
                        document.Validations.AllowUserDragDrop = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowUserDragFill")
                    {
                        document.Validations.AllowUserDragFill = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowUserZoom")
                    {
                        document.Validations.AllowUserZoom = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowUserResize")
                    {
                        document.Validations.AllowUserResize = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowUndo")
                    {
                        document.Validations.AllowUndo = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowContextMenu")
                    {
                        document.Validations.AllowContextMenu = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowUserDeselect")
                    {
                        document.Validations.AllowUserDeselect = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "DefaultDragFillType")
                    {
                        document.Validations.Fill = (FillMode)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "showDragFillSmartTag")
                    {
                        document.Validations.ShowDragFillSmartTag = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "scrollbarShowMax")
                    {
                        document.Validations.ScrollbarShowMax = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "scrollbarMaxAlign")
                    {
                        document.Validations.ScrollbarMaxAlign = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "cutCopyIndicatorVisible")
                    {
                        document.Validations.CutCopyIndicatorVisible = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "CutCopyIndicatorBorderColor")
                    {
                        // The border color is kept as the value's ToString text without parsing.
                        document.Validations.Color = entry.Value.ToString();
                    }
                    else if (entry.Name == "showResizeTip")
                    {
                        document.Validations.Resize = (ResizeAxis)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "showDragDropTip")
                    {
                        document.Validations.ShowDragDropTip = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "showDragFillTip")
                    {
                        document.Validations.ShowDragFillTip = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "scrollIgnoreHidden")
                    {
                        document.Validations.ScrollIgnoreHidden = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "showScrollTip")
                    {
                        document.Validations.Gridlines = (GridlineAxis)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "columnResizeMode")
                    {
                        document.Validations.ViewType = (ViewType2)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "rowResizeMode")
                    {
                        document.Validations.SecondViewType = (ViewType2)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "useTouchLayout")
                    {
                        document.Validations.UseTouchLayout = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "hideSelection")
                    {
                        document.Validations.HideSelection = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowUserEditFormula")
                    {
                        document.Validations.AllowUserEditFormula = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "enableFormulaTextbox")
                    {
                        document.Validations.EnableFormulaTextbox = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "resizeZeroIndicator")
                    {
                        document.Validations.Calculation = (CalculationMode2)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "autoFitType")
                    {
                        document.Validations.Scope = (CopyScope)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "calcOnDemand")
                    {
                        document.Validations.CalcOnDemand = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "dynamicReferences")
                    {
                        document.Validations.DynamicReferences = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowCopyPasteExcelStyle")
                    {
                        document.Validations.AllowCopyPasteExcelStyle = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowExtendPasteRange")
                    {
                        document.Validations.AllowExtendPasteRange = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "CopyPasteHeaderOptions")
                    {
                        document.Validations.Headers = (HeaderMode)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "allowUserDragMerge")
                    {
                        document.Validations.AllowUserDragMerge = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "scrollByPixel")
                    {
                        document.Validations.ScrollByPixel = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "scrollPixel")
                    {
                        // The pixel step is parsed with the invariant culture, so "0.5" reads the
                        // same under any machine locale.
                        document.Validations.Step = Convert.ToDouble(entry.Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (entry.Name == "allowAutoCreateHyperlink")
                    {
                        document.Validations.AllowAutoCreateHyperlink = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "enableAccessibility")
                    {
                        document.Validations.EnableAccessibility = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "pivotAreaReference")
                    {
                        document.Validations.Count = Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "formulaFormatHint")
                    {
                        document.Validations.FormulaFormatHint = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "pasteSkipInvisibleRange")
                    {
                        document.Validations.PasteSkipInvisibleRange = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowAutoExtendFilterRange")
                    {
                        document.Validations.AllowAutoExtendFilterRange = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "saveChangesForSheet")
                    {
                        document.Validations.SaveChangesForSheet = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "backgroundImage" && base.a.bs.IncludeStyles)
                    {
                        // This branch runs only when base.a.bs.IncludeStyles is set; otherwise a
                        // backgroundImage entry falls through every branch to the final else and
                        // is stored in CustomProperties.
                        var image = entry.AsString;
                        if (!string.IsNullOrEmpty(image))
                        {
                            // The value is expected as a data URL: for
                            // data:image/png;base64,<data> only <data>, the text after the last
                            // comma, is decoded, while the image format is judged from the whole
                            // string; strings with no comma or without base64 are skipped.
                            var commaIndex = image.LastIndexOf(",", StringComparison.Ordinal);
                            if (commaIndex != -1 && image.Contains("base64"))
                            {
                                // Data is set before Image because the GcBitmap is built from that
                                // same stream; the license key is applied to the bitmap right
                                // after it is created.
                                base.a.BackgroundPicture.Data = new MemoryStream(Convert.FromBase64String(image.Substring(commaIndex + 1)));
                                base.a.BackgroundPicture.ImageType = ChartConverter.ToImageType(StyleConverter3.GetImageFormat(image));
                                base.a.BackgroundPicture.Image = new GcBitmap(base.a.BackgroundPicture.Data);
                                base.a.BackgroundPicture.Image.ApplyLicenseKey(PictureData.LicenseKey);
                            }
                        }
                    }
                    else if (entry.Name == "backgroundImageLayout")
                    {
                        if (entry.Value != null)
                        {
                            // Only 0 to 3 map to a layout, in the order Stretch, Center, Zoom,
                            // None; any other number, or a null value, leaves Layout as it was.
                            switch (Convert.ToInt32(entry.Value))
                            {
                                case 0:
                                    base.a.BackgroundPicture.Layout = GrapeCity.Documents.Excel.Drawing.ImageLayout.Stretch;
                                    break;
                                case 1:
                                    base.a.BackgroundPicture.Layout = GrapeCity.Documents.Excel.Drawing.ImageLayout.Center;
                                    break;
                                case 2:
                                    base.a.BackgroundPicture.Layout = GrapeCity.Documents.Excel.Drawing.ImageLayout.Zoom;
                                    break;
                                case 3:
                                    base.a.BackgroundPicture.Layout = GrapeCity.Documents.Excel.Drawing.ImageLayout.None;
                                    break;
                            }
                        }
                    }
                    else if (entry.Name == "customList")
                    {
                        // Each element of customList must itself be an array: the typed foreach
                        // casts every element to JsonArray, and each inner value is stored through
                        // ToString as part of one custom list.
                        var list = entry.Value as GrapeCity.Documents.Excel.Reader.JsonArray;

                        foreach (GrapeCity.Documents.Excel.Reader.JsonArray items in list)
                        {
                            var cl = new List<string>();
                            foreach (var item in items)
                            {
                                cl.Add(item.ToString());
                            }
                            document.Validations.Lists.Add(cl);
                        }
                    }
                    else if (entry.Name == "namedPatterns")
                    {
                        // Each pattern is added under its entry name with its string value.
                        foreach (var pattern in (entry.Value as GrapeCity.Documents.Excel.Reader.JsonObject).Entries)
                        {
                            document.Validations.Values.Add(pattern.Name, pattern.AsString);
                        }
                    }
                    else if (entry.Name == "sparklineExs")
                    {
                        foreach (var item in (entry.Value as GrapeCity.Documents.Excel.Reader.JsonArray))
                        {
                            // Only typeName is kept from each sparkline entry; non-object entries
                            // are skipped, and the Tokens list is created when the first group is
                            // added.
                            var sparkGroup = new TextToken();
                            var sparkJson = item as GrapeCity.Documents.Excel.Reader.JsonObject;
                            if (sparkJson != null)
                            {
                                foreach (var property in sparkJson.Entries)
                                {
                                    if (property.Name == "typeName")
                                    {
                                        sparkGroup.Text = property.AsString;
                                    }
                                }

                                if (document.Validations.Tokens == null)
                                {
                                    document.Validations.Tokens = new List<TextToken>();
                                }
                                document.Validations.Tokens.Add(sparkGroup);
                            }
                        }
                    }
                    else if (entry.Name == "tabStripPosition")
                    {
                        document.Views.TabStrip.m = (SpreadJSTabStripPosition)Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "dataManager")
                    {
                        if (entry.Value is GrapeCity.Documents.Excel.Reader.JsonObject dataManager)
                        {
                            // The data manager, named cell templates and file icons are kept only
                            // as their ToString text, and only when the value is a JSON object.
                            document.hd = dataManager.ToString();
                        }
                    }
                    else if (entry.Name == "namedCellTemplates")
                    {
                        if (entry.Value is GrapeCity.Documents.Excel.Reader.JsonObject cellTemplates)
                        {
                            document.Validations.Company = cellTemplates.ToString();
                        }
                    }
                    else if (entry.Name == "builtInFileIcons")
                    {
                        var fileIcons = entry.Value as GrapeCity.Documents.Excel.Reader.JsonObject;
                        if (fileIcons != null)
                        {
                            document.Validations.Creator = fileIcons.ToString();
                        }

                    }
                    else if (entry.Name == "incrementalCalculation")
                    {
                        document.Validations.Protected = JsonHelper.k(entry.Value);
                    }
                    else if (entry.Name == "allowDragHeaderToMove")
                    {
                        document.Validations.Revision = Convert.ToInt32(entry.Value);
                    }
                    else if (entry.Name == "renamedStylesMap")
                    {
                        // Non-string style values become null through the as cast; an empty object
                        // leaves base.a.ci unchanged, because the dictionary is assigned only when
                        // it has entries.
                        var dic = new Dictionary<string, string>();
                        foreach (var style in (entry.Value as GrapeCity.Documents.Excel.Reader.JsonObject).Entries)
                        {
                            dic.Add(style.Name, style.Value as string);
                        }
                        if (dic.Count > 0)
                        {
                            base.a.ci = dic;
                        }
                    }
                    else if (entry.Name == "formatStringNames")
                    {
                        ReadFormatStringNames(entry.Value);
                    }
                    else
                    {
                        // Every option name not matched above is kept here with its raw value.
                        document.Validations.CustomProperties.Add(entry.Name, entry.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the formatStringNames array into base.a.cj, keyed by name; a non-array value is
        /// ignored, and so is any item that is not a JSON object.
        /// </summary>
        private void ReadFormatStringNames(object value)
        {
            var array = value as GrapeCity.Documents.Excel.Reader.JsonArray;
            if (array == null)
                return;

            foreach (var item in array)
            {
                var formatJson = item as GrapeCity.Documents.Excel.Reader.JsonObject;
                if (formatJson != null)
                {
                    var format = new FormatOptions();
                    foreach (var property in formatJson.Entries)
                    {
                        switch (property.Name)
                        {
                            case WorkbookPartReader.NameKey:
                                // Only name, formula, sheetTabName, row and col are read; other
                                // properties of a format entry are ignored.
                                format.f = property.AsString;
                                break;
                            case "formula":
                                format.g = property.AsString;
                                break;
                            case "sheetTabName":
                                format.h = property.AsString;
                                break;
                            case "row":
                                format.i = property.AsInt;
                                break;
                            case "col":
                                format.j = property.AsInt;
                                break;
                        }
                    }

                    // Entries without a name are dropped, and the first entry wins on duplicates:
                    // for two items both named Price, the values of the first one are kept.
                    if (!string.IsNullOrEmpty(format.f) && !base.a.cj.ContainsKey(format.f))
                    {
                        base.a.cj[format.f] = format;
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches each object in the root child array by its Name; items that are not objects,
        /// and parts with any other name, are skipped.
        /// </summary>
        private void ReadWorkbookParts(GrapeCity.Documents.Excel.Reader.JsonArray parts)
        {
            foreach (var item in parts)
            {
                var part = item as GrapeCity.Documents.Excel.Reader.JsonObject;
                if (part != null)
                {
                    if (part.Name == WorkbookPartReader.BookViewsKey)
                    {
                        this.ReadBookViews(part);
                    }
                    else if (part.Name == WorkbookPartReader.SheetsKey)
                    {
                        this.ReadSheets(part);
                    }
                    else if (part.Name == WorkbookPartReader.CalcPropertiesKey)
                    {
                        this.ReadCalcProperties(part);
                    }
                    else if (part.Name == "definedNames")
                    {
                        this.ReadDefinedNames(part);
                    }
                    else if (part.Name == "pivotCaches")
                    {
                        this.ReadPivotCaches(part);
                    }
                    else if (part.Name == "externalReferences")
                    {
                        this.ReadExternalReferences(part);
                    }
                }
            }
        }

        /// <summary>
        /// Views3 is always replaced, even by an empty collection when bookViews has no items.
        /// </summary>
        private void ReadBookViews(GrapeCity.Documents.Excel.Reader.JsonObject bookViews)
        {
            var views = new BookViewCollection();
            if (bookViews.Items != null)
            {
                foreach (var item in bookViews.Items)
                {
                    var viewJson = item as GrapeCity.Documents.Excel.Reader.JsonObject;
                    if (viewJson != null)
                    {
                        // Properties the switch does not list are ignored, and a view with no
                        // properties is still added with its defaults.
                        var view = new WorkbookViewModel();
                        foreach (var property in viewJson.Entries)
                        {
                            // tabRatio is converted here and again in the switch below; the switch
                            // runs later, so its rounded double is the value kept, and 600.6 ends
                            // as 601.
                            if (property.Name == WorkbookPartReader.TabRatioKey)
                            {
                                view.TabRatio = Convert.ToInt32(property.Value);
                            }

                            switch (property.Name)
                            {
                                case "visibility":
                                    // Visibility is parsed ignoring case, so both visible and
                                    // Visible match; text that names no Visibility member makes
                                    // Enum.Parse throw.
                                    view.Visibility = (Visibility)Enum.Parse(typeof(Visibility), property.AsString, true);
                                    break;
                                case "minimized":
                                    view.Minimized = property.AsBool;
                                    break;
                                case "showHorizontalScroll":
                                    view.ShowHorizontalScroll = JsonHelper.ParseVisibility(property.Value);
                                    break;
                                case "showVerticalScroll":
                                    view.ShowVerticalScroll = JsonHelper.ParseVisibility(property.Value);
                                    break;
                                case "showSheetTabs":
                                    view.ShowSheetTabs = property.AsBool;
                                    break;
                                case "xWindow":
                                    view.XWindow = property.AsInt;
                                    break;
                                case "yWindow":
                                    view.YWindow = property.AsInt;
                                    break;
                                case "windowWidth":
                                    view.WindowWidth = (uint)property.AsInt;
                                    break;
                                case "windowHeight":
                                    view.WindowHeight = (uint)property.AsInt;
                                    break;
                                case WorkbookPartReader.TabRatioKey:
                                    view.TabRatio = (int)Math.Round(property.AsDouble);
                                    break;
                                case "firstSheet":
                                    view.ai = (uint)property.AsInt;
                                    break;
                                case "activeTab":
                                    view.aj = property.AsInt;
                                    break;
                                case "autoFilterDateGrouping":
                                    view.AutoFilterDateGrouping = property.AsBool;
                                    break;
                            }
                        }

                        // A negative activeTab, such as -1, is clamped to 0, so the stored tab
                        // index is never below zero.
                        if (view.aj < 0)
                        {
                            view.aj = 0;
                        }

                        views.Items.Add(view);
                    }
                }
            }

            base.a.Workbook.Views3 = views;
        }

        private void ReadSheets(GrapeCity.Documents.Excel.Reader.JsonObject sheets)
        {
            if (sheets.Items != null)
            {
                foreach (var item in sheets.Items)
                {
                    var sheet = item as GrapeCity.Documents.Excel.Reader.JsonObject;
                    // Only objects named sheet are read; other items in the sheets list are
                    // ignored.
                    if (sheet != null && sheet.Name == WorkbookPartReader.SheetKey)
                    {
                        this.ReadSheet(sheet);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one SheetInfo per sheet element and appends it to base.a.be in document order;
        /// the r:id stored in a is what Read later uses to find the sheet's Target.
        /// </summary>
        private void ReadSheet(GrapeCity.Documents.Excel.Reader.JsonObject sheetJson)
        {
            var sheet = new SheetInfo();
            foreach (var property in sheetJson.Entries)
            {
                if (property.Name == WorkbookPartReader.RelationshipIdKey)
                {
                    // A non-string r:id or name becomes null through the as cast.
                    sheet.a = property.Value as string;
                }
                else if (property.Name == WorkbookPartReader.NameKey)
                {
                    sheet.b = property.Value as string;
                }
                else if (property.Name == WorkbookPartReader.SheetIdKey)
                {
                    // sheetId goes through Convert.ToInt32, so a numeric string such as "3" is
                    // accepted as well as a number.
                    sheet.c = Convert.ToInt32(property.Value);
                }
                else if (property.Name == WorkbookPartReader.LosslessKey)
                {
                    var lossless = property.Value as GrapeCity.Documents.Excel.Reader.JsonObject;
                    if (lossless != null)
                    {
                        foreach (var option in lossless.Entries)
                        {
                            if (option.Name == WorkbookPartReader.TabSelectedKey)
                            {
                                // tabSelected is expected as an integer string: "1" gives true,
                                // any other integer gives false, and a non-string or non-numeric
                                // value makes int.Parse throw.
                                sheet.d = int.Parse(option.Value as string) == 1;
                            }
                        }
                    }
                }
                else if (property.Name == "state")
                {
                    // Only hidden and veryHidden are kept in f; visible or any other state leaves
                    // f unset.
                    if (property.Value != null && property.Value is string && (property.Value as string == "hidden" || property.Value as string == "veryHidden"))
                    {
                        sheet.f = property.Value as string;
                    }
                }
            }

            base.a.be.Add(sheet);
        }

        private void ReadCalcProperties(GrapeCity.Documents.Excel.Reader.JsonObject calcProperties)
        {
            var document = base.a.Workbook;
            var calc = base.a.Workbook.CellMap;

            foreach (var property in calcProperties.Entries)
            {
                if (property.Name == WorkbookPartReader.CalcIdKey)
                {
                    // Ignore.
                }
                else if (property.Name == WorkbookPartReader.IterateKey)
                {
                    // Iteration is switched on only for the value 1; 0 or any other number leaves
                    // IsTraced as it was rather than clearing it.
                    if (Convert.ToInt32(property.Value) == 1)
                    {
                        calc.IsTraced = true;
                    }
                }
                else if (property.Name == WorkbookPartReader.IterateCountKey)
                {
                    calc.MaxDepth = Convert.ToInt32(property.Value);
                }
                else if (property.Name == WorkbookPartReader.IterateDeltaKey)
                {
                    // The invariant culture makes "0.001" parse the same under every machine
                    // locale.
                    calc.Tolerance = Convert.ToDouble(property.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (property.Name == "refMode")
                {
                    // Only the exact string R1C1 sets AllowVolatile; A1 or a missing value leaves
                    // it unchanged.
                    if (property.Value != null && property.Value is string && property.Value as string == "R1C1")
                    {
                        calc.AllowVolatile = true;
                    }
                }
                else if (property.Name == "calcMode")
                {
                    // Only manual changes the calculation mode; other modes keep the workbook's
                    // current one.
                    if (property.Value != null && property.Value is string && property.Value as string == "manual")
                    {
                        document.Tables.Mode = CalculationMode.Manual;
                    }
                }
            }
        }

        private void ReadDefinedNames(GrapeCity.Documents.Excel.Reader.JsonObject definedNames)
        {
            if (definedNames.Items == null || definedNames.Items.Count == 0)
            {
                return;
            }

            foreach (var item in definedNames.Items)
            {
                ReadDefinedName(item as GrapeCity.Documents.Excel.Reader.JsonObject);
            }
        }

        /// <summary>
        /// Builds one defined name from its attributes and files it under its localSheetid in
        /// base.a.bl; the name's text comes from the element's first item, not from an attribute.
        /// </summary>
        private void ReadDefinedName(Reader.JsonObject definedName)
        {

            // Names without a localSheetid attribute are grouped under the key -1.
            var localSheetidIndex = -1;
            var name = new CellFormat5();

            foreach (var attribute in definedName.Entries)
            {
                // Attributes go into CellFormat5 fields as mapped here: name to FontName, hidden
                // to IsBold, comment to Color and isReadOnly to IsLocked.
                switch (attribute.Name)
                {
                    case "name":
                        name.FontName = attribute.AsString;
                        break;
                    case "localSheetid":
                        localSheetidIndex = attribute.AsInt;
                        break;
                    case "hidden":
                        name.IsBold = attribute.AsBool;
                        break;
                    case "comment":
                        name.Color = attribute.AsString;
                        break;
                    case "isReadOnly":
                        name.IsLocked = attribute.AsBool;
                        break;
                }
            }

            // The first item must be the text; an item of any other type stores null as the text.
            name.Text = definedName.Items[0] as string;

            List<CellFormat5> names;
            // The list for a key is created on first use, so names that share a localSheetid land
            // in one list in document order.
            if (!base.a.bl.TryGetValue(localSheetidIndex, out names))
            {
                names = new List<CellFormat5>();
                base.a.bl.Add(localSheetidIndex, names);
            }

            names.Add(name);
        }

        private void ReadPivotCaches(GrapeCity.Documents.Excel.Reader.JsonObject pivotCaches)
        {
            foreach (var item in pivotCaches.Items)
            {
                this.ReadPivotCache(item as GrapeCity.Documents.Excel.Reader.JsonObject);
            }
        }

        private void ReadPivotCache(GrapeCity.Documents.Excel.Reader.JsonObject pivotCache)
        {
            string relationshipId = null;
            // A cache without cacheId is added under -1, and one without r:id is added with a null
            // relationship id.
            int cacheId = -1;
            foreach (var property in pivotCache.Entries)
            {
                switch (property.Name)
                {
                    case "cacheId":
                        cacheId = property.AsInt;
                        break;
                    case WorkbookPartReader.RelationshipIdKey:
                        relationshipId = property.AsString;
                        break;
                }
            }

            base.a.bm.Add(cacheId, relationshipId);
        }

        /// <summary>
        /// Fills base.a.bd with every Relationship object, keyed by its Id; objects with another
        /// name and non-object items are skipped.
        /// </summary>
        private void ReadRelationships(GrapeCity.Documents.Excel.Reader.JsonObject relationships)
        {
            var children = relationships.Entries[WorkbookPartReader.ChildrenKey] as GrapeCity.Documents.Excel.Reader.JsonArray;
            if (children != null)
            {
                foreach (var item in children)
                {
                    var relationshipJson = item as GrapeCity.Documents.Excel.Reader.JsonObject;
                    if (relationshipJson != null && relationshipJson.Name == WorkbookPartReader.RelationshipKey)
                    {
                        var relationship = new Relationship();
                        // Properties other than Id, Type and Target are ignored; a missing one
                        // stays null, and that includes Id, which is then used as the key.
                        foreach (var property in relationshipJson.Entries)
                        {
                            if (property.Name == WorkbookPartReader.IdKey)
                            {
                                relationship.Id = property.Value as string;
                            }
                            else if (property.Name == WorkbookPartReader.TypeKey)
                            {
                                relationship.Type = property.Value as string;
                            }
                            else if (property.Name == WorkbookPartReader.TargetKey)
                            {
                                relationship.Target = property.Value as string;
                            }
                        }

                        base.a.bd.Add(relationship.Id, relationship);

                        // The relationship whose Type equals the person relationship URI, ignoring
                        // case, is also kept in base.a.bo; if several match, the last one read is
                        // kept.
                        if (string.Equals(relationship.Type, "http://schemas.microsoft.com/office/2017/10/relationships/person", StringComparison.OrdinalIgnoreCase))
                        {
                            base.a.bo = relationship;
                        }
                    }
                }
            }
        }

        private void ReadExternalReferences(GrapeCity.Documents.Excel.Reader.JsonObject externalReferences)
        {
            foreach (var item in externalReferences.Items)
            {
                this.ReadExternalReference(item as GrapeCity.Documents.Excel.Reader.JsonObject);
            }
        }

        /// <summary>
        /// Records the r:id of one external reference in base.a.bt, or null when the attribute is
        /// absent; if r:id appears more than once, the last value is kept.
        /// </summary>
        private void ReadExternalReference(GrapeCity.Documents.Excel.Reader.JsonObject externalReference)
        {
            string value = null;
            foreach (var att in externalReference.Entries)
            {
                if (att.Name == WorkbookPartReader.RelationshipIdKey)
                {
                    value = att.AsString;
                }
            }

            base.a.bt.Add(value);
        }
    }
}
