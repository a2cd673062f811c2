namespace GrapeCity.Documents.Excel
{
    /// <summary>
    ///  Document reader for Excel.
    /// </summary>
    internal class WorkbookPartReader : SheetPartBase
    {
        private const string BookViewsTag = "bookViews";

        private const string SheetsTag = "sheets";

        private const string SheetTag = "sheet";

        private const string CalcPrTag = "calcPr";

        private const string RelationshipTag = "Relationship";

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

        /// <summary>
        /// Read the workbook from a stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public override void ReadFromStream(System.IO.Stream stream)
        {
            using(JsonReader reader = JsonReaderFactory.Create(stream)){
                reader.ReadAsElements = true;
                reader.Read();
                GrapeCity.Documents.Excel.Reader.ReaderElement root = reader.GetRoot() as GrapeCity.Documents.Excel.Reader.ReaderElement;
                GrapeCity.Documents.Excel.Reader.ReaderList children = root.Properties["c_"] as GrapeCity.Documents.Excel.Reader.ReaderList;
                if (children != null)
                {
                    ReadWorkbookElements(children);
                }

                GrapeCity.Documents.Excel.Reader.ReaderElement rels = root.Properties["rels"] as GrapeCity.Documents.Excel.Reader.ReaderElement;
                if (rels != null)
                {
                    ReadRelationships(rels);
                }

                foreach (SheetInfo sheet in base.Context.Sheets)
                {
                    // This loop must come after both the children and rels are read. Each sheet's
                    // r:id, captured in ReadSheet, is looked up among the relationships, so every
                    // sheet needs a relationship with a matching Id.
                    sheet.Target = base.Context.Relationships[sheet.RelationshipId].Target;
                }

                // Lossless settings are read last, once sheets and relationships are resolved.
                var lossless = root.Properties["lossless"];
                if (lossless != null)
                {
                    this.ReadLosslessSettings(lossless);
                }
            }
        }

        /// <summary>
        /// Applies the lossless viewer settings one property at a time. For scalar settings, a
        /// later property with the same name overwrites the earlier one. A value that is not an
        /// object does nothing.
        /// </summary>
        private void ReadLosslessSettings(object value)
        {
            Workbook2 workbook = base.Context.Workbook;
            GrapeCity.Documents.Excel.Reader.ReaderElement element = value as GrapeCity.Documents.Excel.Reader.ReaderElement;
            if (element != null)
            {
                foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in element.Properties)
                {
                    if (property.Name == "allowDynamicArray")
                    {
                        workbook.Settings.AllowDynamicArray = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "scrollbarAppearance")
                    {
                        base.Context.Workbook.Settings.ScrollbarAppearance = (int)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "numbersFitMode")
                    {
                        // The number is cast without a range check, so a value outside the enum is
                        // stored as it is. The same holds for the other enum casts in this method.
                        base.Context.Workbook.NumbersFitMode = (NumbersFitMode)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "allowInvalidFormula")
                    {
                        base.Context.Workbook.Settings.AllowInvalidFormula = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowSheetReorder")
                    {
                        workbook.View.TabStrip.AllowSheetReorder = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "showHorizontalScrollbar")
                    {
                        workbook.View.ShowHorizontalScroll = ExtValueReader.ToScrollVisibility(property.Value);
                    }
                    else if (property.Name == "showVerticalScrollbar")
                    {
                        workbook.View.ShowVerticalScroll = ExtValueReader.ToScrollVisibility(property.Value);
                    }
                    else if (property.Name == "tabStripVisible")
                    {
                        workbook.View.ShowSheetTabs = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "tabStripRatio")
                    {
                        // The ratio is a fraction scaled to thousandths and truncated: 0.6 gives
                        // 600, and 0.6009 also gives 600.
                        workbook.View.TabRatio = ((int)(property.DoubleValue * 1000d));
                    }
                    else if (property.Name == "tabStripWidth")
                    {
                        workbook.View.TabStrip.Width = property.IntValue;
                    }
                    else if (property.Name == "tabEditable")
                    {
                        workbook.View.TabStrip.Editable = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "newTabVisible")
                    {
                        workbook.View.TabStrip.NewTabVisible = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allSheetsListVisible")
                    {
                        workbook.View.TabStrip.AllSheetsListMode = (AllSheetsListMode)property.IntValue;
                    }
                    else if (property.Name == "tabNavigationVisible")
                    {
                        workbook.View.TabStrip.NavigationVisible = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "backColor")
                    {
                        // An empty or missing colour leaves the current BackColor as it was. The
                        // same applies to grayAreaBackColor.
                        string backColor = property.StringValue;
                        if (!string.IsNullOrEmpty(backColor))
                        {
                            workbook.Settings.BackColor = ColorParser.ParseColor(backColor);
                        }
                    }
                    else if (property.Name == "highlightInvalidData")
                    {
                        workbook.Settings.HighlightInvalidData = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "grayAreaBackColor")
                    {
                        string grayAreaColor = property.StringValue;
                        if (!string.IsNullOrEmpty(grayAreaColor))
                        {
                            workbook.Settings.GrayAreaBackColor = ColorParser.ParseColor(grayAreaColor);
                        }
                    }
                    else if (property.Name == "version")
                    {
                        GrapeCity.Documents.Excel.Reader.ReaderElement version = property.Value as GrapeCity.Documents.Excel.Reader.ReaderElement;
                        if(version != null){
                            if (version.Properties.Contains("fileVer"))
                            {
                                // A fileVer that is present but not a string still overwrites
                                // FileVersion, with null.
                                string fileVersion = version.Properties["fileVer"] is string ? version.Properties["fileVer"] as string : null;
                                workbook.FileVersion = fileVersion;
                            }

                            // Producer detection needs both proName and proVer. With only one of
                            // them, neither Producer nor ProducerVersion is touched.
                            if (version.Properties.Contains("proName") && version.Properties.Contains("proVer"))
                            {
                                string productName = version.Properties["proName"] is string ? version.Properties["proName"] as string : null;
                                string productVersion = version.Properties["proVer"] is string ? version.Properties["proVer"] as string : null;
                                // Names are compared ignoring case. A name that matches neither
                                // value leaves Producer as it was, but the version is still
                                // parsed.
                                if (string.Equals(productName, "Document Solution for Excel-net", System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    base.Context.Producer = ProducerKind.GcExcel;
                                }
                                else if (string.Equals(productName, "sjs", System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    base.Context.Producer = ProducerKind.SpreadJS;
                                }

                                try
                                {
                                    // Version.Parse throws on null, on text with fewer than two
                                    // parts, or on non-numeric parts. The catch turns each of
                                    // these into a null version, so a bad value never stops
                                    // reading.
                                    base.Context.ProducerVersion = System.Version.Parse(productVersion);
                                }
                                catch (System.Exception)
                                {
                                    base.Context.ProducerVersion = null;
                                }

                                // Marks the features as not current when a SpreadJS file is older
                                // than 17.0.0 or a GcExcel file is older than 7.1.0. A null
                                // version or any other producer never clears the flag. Version
                                // treats unset parts as -1, so "17.0" (Build -1) still counts as
                                // older than 17.0.0, while "17.0.0" does not.
                                if ((base.Context.Producer == ProducerKind.SpreadJS && base.Context.ProducerVersion != (System.Version)null && base.Context.ProducerVersion < new System.Version(17, 0, 0)) || (base.Context.Producer == ProducerKind.GcExcel && base.Context.ProducerVersion != (System.Version)null && base.Context.ProducerVersion < new System.Version(7, 1, 0)))
                                {
                                    base.Context.Features.IsCurrentVersion = false;
                                }
                            }
                        }
                    }
                    else if (property.Name == "scenarioAdditionalInfo")
                    {
                        // ScenarioInfo is replaced even with null when the value is not an object
                        // or yields nothing usable.
                        workbook.Settings.ScenarioInfo = ReadScenarioInfo(property.Value);
                    }
                    else if (property.Name == "allowUserDragDrop")
                    {
                        workbook.Settings.AllowUserDragDrop = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowUserDragFill")
                    {
                        workbook.Settings.AllowUserDragFill = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowUserZoom")
                    {
                        workbook.Settings.AllowUserZoom = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowUserResize")
                    {
                        workbook.Settings.AllowUserResize = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowUndo")
                    {
                        workbook.Settings.AllowUndo = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowContextMenu")
                    {
                        workbook.Settings.AllowContextMenu = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowUserDeselect")
                    {
                        workbook.Settings.AllowUserDeselect = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "DefaultDragFillType")
                    {
                        workbook.Settings.DefaultDragFillType = (DragFillType)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "showDragFillSmartTag")
                    {
                        workbook.Settings.ShowDragFillSmartTag = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "scrollbarShowMax")
                    {
                        workbook.Settings.ScrollbarShowMax = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "scrollbarMaxAlign")
                    {
                        workbook.Settings.ScrollbarMaxAlign = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "cutCopyIndicatorVisible")
                    {
                        workbook.Settings.CutCopyIndicatorVisible = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "CutCopyIndicatorBorderColor")
                    {
                        workbook.Settings.CutCopyIndicatorBorderColor = property.Value.ToString();
                    }
                    else if (property.Name == "showResizeTip")
                    {
                        workbook.Settings.ShowResizeTip = (ResizeTipMode)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "showDragDropTip")
                    {
                        workbook.Settings.ShowDragDropTip = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "showDragFillTip")
                    {
                        workbook.Settings.ShowDragFillTip = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "scrollIgnoreHidden")
                    {
                        workbook.Settings.ScrollIgnoreHidden = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "showScrollTip")
                    {
                        workbook.Settings.ShowScrollTip = (ScrollTipMode)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "columnResizeMode")
                    {
                        workbook.Settings.ColumnResizeMode = (ResizeMode)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "rowResizeMode")
                    {
                        workbook.Settings.RowResizeMode = (ResizeMode)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "useTouchLayout")
                    {
                        workbook.Settings.UseTouchLayout = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "hideSelection")
                    {
                        workbook.Settings.HideSelection = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowUserEditFormula")
                    {
                        workbook.Settings.AllowUserEditFormula = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "enableFormulaTextbox")
                    {
                        workbook.Settings.EnableFormulaTextbox = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "resizeZeroIndicator")
                    {
                        workbook.Settings.ResizeZeroIndicator = (ResizeIndicatorMode)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "autoFitType")
                    {
                        workbook.Settings.AutoFitType = (AutoFitType)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "calcOnDemand")
                    {
                        workbook.Settings.CalcOnDemand = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "dynamicReferences")
                    {
                        workbook.Settings.DynamicReferences = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowCopyPasteExcelStyle")
                    {
                        workbook.Settings.AllowCopyPasteExcelStyle = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowExtendPasteRange")
                    {
                        workbook.Settings.AllowExtendPasteRange = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "CopyPasteHeaderOptions")
                    {
                        workbook.Settings.CopyPasteHeaderOptions = (CopyPasteHeaderOption)System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "allowUserDragMerge")
                    {
                        workbook.Settings.AllowUserDragMerge = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "scrollByPixel")
                    {
                        workbook.Settings.ScrollByPixel = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "scrollPixel")
                    {
                        workbook.Settings.ScrollPixel = System.Convert.ToDouble(property.Value, (System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (property.Name == "allowAutoCreateHyperlink")
                    {
                        workbook.Settings.AllowAutoCreateHyperlink = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "enableAccessibility")
                    {
                        workbook.Settings.EnableAccessibility = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "pivotAreaReference")
                    {
                        workbook.Settings.PivotAreaReference = System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "formulaFormatHint")
                    {
                        workbook.Settings.FormulaFormatHint = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "pasteSkipInvisibleRange")
                    {
                        workbook.Settings.PasteSkipInvisibleRange = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "allowAutoExtendFilterRange")
                    {
                        workbook.Settings.AllowAutoExtendFilterRange = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "saveChangesForSheet")
                    {
                        workbook.Settings.SaveChangesForSheet = ExtValueReader.ToBoolean(property.Value);
                    }
                    else if (property.Name == "backgroundImage" && base.Context.OpenOptions.IncludeStyles)
                    {
                        string imageData = property.StringValue;
                        if (!string.IsNullOrEmpty(imageData))
                        {
                            // Expects a data URI such as "data:image/png;base64,<payload>". The
                            // payload is everything after the last comma, and "base64" must appear
                            // somewhere in the string; otherwise nothing is set. Text after the
                            // comma that is not valid base64 makes FromBase64String throw
                            // FormatException.
                            int commaIndex = imageData.LastIndexOf(",", System.StringComparison.Ordinal);
                            if (commaIndex != -1 && imageData.Contains("base64"))
                            {
                                base.Context.BackgroundImage.Stream = new System.IO.MemoryStream(System.Convert.FromBase64String(imageData.Substring(commaIndex + 1)));
                                base.Context.BackgroundImage.ImageType = GrapeCity.Documents.Excel.Drawing.AnchorHelper.ToImageType(ColorParser.GetImageFormat(imageData));
                                base.Context.BackgroundImage.Bitmap = new GrapeCity.Documents.Imaging.GcBitmap(base.Context.BackgroundImage.Stream, 0, default(System.Nullable<System.Drawing.Rectangle>), false);
                                base.Context.BackgroundImage.Bitmap.ApplyLicenseKey(GrapeCity.Documents.Excel.Drawing.PictureFormat.LicenseKey);
                            }
                        }
                    }
                    else
                    {
                        if (property.Name == "backgroundImageLayout")
                        {
                            if (property.Value == null)
                            {
                                continue;
                            }

                            // Only 0 to 3 map to a layout; any other number leaves Layout
                            // unchanged, and a non-numeric value makes Convert.ToInt32 throw. Each
                            // continue moves on to the next property and skips the rest of the
                            // chain.
                            switch (System.Convert.ToInt32(property.Value))
                            {
                                case 0:
                                    base.Context.BackgroundImage.Layout = GrapeCity.Documents.Excel.Drawing.ImageLayout.Stretch;
                                    continue;
                                case 1:
                                    base.Context.BackgroundImage.Layout = GrapeCity.Documents.Excel.Drawing.ImageLayout.Center;
                                    continue;
                                case 2:
                                    base.Context.BackgroundImage.Layout = GrapeCity.Documents.Excel.Drawing.ImageLayout.Zoom;
                                    continue;
                                case 3:
                                    base.Context.BackgroundImage.Layout = GrapeCity.Documents.Excel.Drawing.ImageLayout.None;
                                    continue;
                            }

                            continue;
                        }

                        if (property.Name == "customList")
                        {
                            // The value and each entry are cast directly, so any other shape
                            // throws InvalidCastException instead of being skipped.
                            foreach (GrapeCity.Documents.Excel.Reader.ReaderList list in (GrapeCity.Documents.Excel.Reader.ReaderList)property.Value)
                            {
                                System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();
                                foreach (object item in list)
                                {
                                    // Each item is stored through ToString, so a number becomes
                                    // its text. Items keep their order within each list.
                                    items.Add(item.ToString());
                                }

                                workbook.Settings.CustomLists.Add(items);
                            }

                            continue;
                        }

                        if (property.Name == "namedPatterns")
                        {
                            foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty pattern in ((GrapeCity.Documents.Excel.Reader.ReaderElement)property.Value).Properties)
                            {
                                workbook.Settings.NamedPatterns.Add(pattern.Name, pattern.StringValue);
                            }

                            continue;
                        }

                        if (property.Name == "sparklineExs")
                        {
                            foreach (object entry in (GrapeCity.Documents.Excel.Reader.ReaderList)property.Value)
                            {
                                SparklineEntry sparkline = new SparklineEntry();
                                GrapeCity.Documents.Excel.Reader.ReaderElement entryElement = entry as GrapeCity.Documents.Excel.Reader.ReaderElement;
                                if(entryElement != null){
                                    foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty entryProperty in entryElement.Properties)
                                    {
                                        if (entryProperty.Name == "typeName")
                                        {
                                            sparkline.TypeName = entryProperty.StringValue;
                                        }
                                    }

                                    // The list is created on first use, so SparklineExs stays null
                                    // when no entry is an object. Entries that are not objects are
                                    // skipped.
                                    if (workbook.Settings.SparklineExs == null)
                                    {
                                        workbook.Settings.SparklineExs = new System.Collections.Generic.List<SparklineEntry>();
                                    }

                                    workbook.Settings.SparklineExs.Add(sparkline);
                                }
                            }

                            continue;
                        }

                        if (property.Name == "tabStripPosition")
                        {
                            workbook.View.TabStrip.Position = (SpreadJSTabStripPosition)System.Convert.ToInt32(property.Value);
                        }
                        else if (property.Name == "dataManager")
                        {
                            if (property.Value is GrapeCity.Documents.Excel.Reader.ReaderElement)
                            {
                                // Kept as the element's text form, not as parsed settings.
                                workbook.DataManager = ((GrapeCity.Documents.Excel.Reader.ReaderElement)property.Value).ToString();
                            }
                        }
                        else if (property.Name == "namedCellTemplates")
                        {
                            if (property.Value is GrapeCity.Documents.Excel.Reader.ReaderElement)
                            {
                                workbook.Settings.NamedCellTemplates = property.Value.ToString();
                            }
                        }
                        else if (property.Name == "builtInFileIcons")
                        {
                            GrapeCity.Documents.Excel.Reader.ReaderElement icons = property.Value as GrapeCity.Documents.Excel.Reader.ReaderElement;
                            if(icons != null){
                                System.Collections.Generic.Dictionary<string, string> iconMap = new System.Collections.Generic.Dictionary<string, string>();
                                foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty icon in icons.Properties)
                                {
                                    // Assigned through the indexer, so a repeated icon name keeps
                                    // the last value.
                                    iconMap[icon.Name] = icon.StringValue;
                                }

                                workbook.Settings.BuiltInFileIcons = iconMap;
                            }
                        }
                        else if (property.Name == "focusCell")
                        {
                            this.ReadFocusCell(property.Value);
                        }
                        else if (property.Name == "incrementalCalculation")
                        {
                            workbook.Settings.IncrementalCalculation = ExtValueReader.ToBoolean(property.Value);
                        }
                        else if (property.Name == "allowDragHeaderToMove")
                        {
                            workbook.Settings.AllowDragHeaderToMove = (int)System.Convert.ToInt32(property.Value);
                        }
                        else if (property.Name == "renamedStylesMap")
                        {
                            System.Collections.Generic.Dictionary<string, string> stylesMap = new System.Collections.Generic.Dictionary<string, string>();
                            foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty style in ((GrapeCity.Documents.Excel.Reader.ReaderElement)property.Value).Properties)
                            {
                                // Add throws on a repeated style name. Values that are not strings
                                // are stored as null.
                                stylesMap.Add(style.Name, style.Value as string);
                            }

                            // An empty map leaves any existing RenamedStyles untouched.
                            if (stylesMap.Count > 0)
                            {
                                base.Context.RenamedStyles = stylesMap;
                            }
                        }
                        else if (property.Name == "formatStringNames")
                        {
                            this.ReadFormatStringNames(property.Value);
                        }
                        else
                        {
                            // Any name not matched above is kept here unchanged. A new setting
                            // needs its own branch before this else, or it is stored as an extra
                            // property instead of being applied.
                            workbook.Settings.ExtraProperties.Add(property.Name, property.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the focus cell options. A value that is not an object leaves the current FocusCell
        /// untouched.
        /// </summary>
        private void ReadFocusCell(object value)
        {
            GrapeCity.Documents.Excel.Reader.ReaderElement element = value as GrapeCity.Documents.Excel.Reader.ReaderElement;
            if (element == null)
            {
                return;
            }

            ColorOptions options = new ColorOptions();
            foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in element.Properties)
            {
                if (property.Name == "enabled")
                {
                    // The nullable fields keep "absent" distinct from false or 0. Only properties
                    // present in the object are set.
                    options.Enabled = new System.Nullable<bool>(ExtValueReader.ToBoolean(property.Value));
                }
                else if (property.Name == "color")
                {
                    // A null value stays null instead of going through StringValue.
                    options.Color = property.Value == null ? null : property.StringValue;
                }
                else if (property.Name == "opacity")
                {
                    options.Opacity = new System.Nullable<double>(System.Convert.ToDouble(property.Value, (System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            // FocusCell is replaced even when the object has none of the known properties.
            base.Context.Workbook.Settings.FocusCell = options;
        }

        /// <summary>
        /// Collects the format string entries into FormatStringNames. A value that is not a list is
        /// ignored.
        /// </summary>
        private void ReadFormatStringNames(object value)
        {
            GrapeCity.Documents.Excel.Reader.ReaderList list = value as GrapeCity.Documents.Excel.Reader.ReaderList;
            if (list == null)
            {
                return;
            }

            foreach (object item in list)
            {
                GrapeCity.Documents.Excel.Reader.ReaderElement element = item as GrapeCity.Documents.Excel.Reader.ReaderElement;
                if (element != null)
                {
                    ImageProperties info = new ImageProperties();
                    foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in element.Properties)
                    {
                        // Maps name, formula, sheetTabName, row and col onto Key, Label, Note,
                        // Index and Count. Other properties are ignored, and Index and Count stay
                        // null when row or col is absent.
                        switch (property.Name)
                        {
                            case "name":
                                info.Key = property.StringValue;
                                break;
                            case "formula":
                                info.Label = property.StringValue;
                                break;
                            case "sheetTabName":
                                info.Note = property.StringValue;
                                break;
                            case "row":
                                info.Index = new System.Nullable<int>(property.IntValue);
                                break;
                            case "col":
                                info.Count = new System.Nullable<int>(property.IntValue);
                                break;
                        }
                    }

                    // Entries without a name are skipped. The first entry for a name wins and
                    // later duplicates are ignored.
                    if (!string.IsNullOrEmpty(info.Key) && !base.Context.FormatStringNames.ContainsKey(info.Key))
                    {
                        base.Context.FormatStringNames[info.Key] = info;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the scenario set from appliedScenarios, activeScenario and baseValues. Each of
        /// the three is optional, and a part with the wrong shape is skipped.
        /// </summary>
        private static ScenarioSet ReadScenarioInfo(object value)
        {
            GrapeCity.Documents.Excel.Reader.ReaderElement element = value as GrapeCity.Documents.Excel.Reader.ReaderElement;
            if (element == null)
            {
                return null;
            }

            ScenarioSet scenarios = new ScenarioSet();
            GrapeCity.Documents.Excel.Reader.ReaderElement applied = element.Properties["appliedScenarios"] as GrapeCity.Documents.Excel.Reader.ReaderElement;
            if (applied != null)
            {
                foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty entry in applied.Properties)
                {
                    // A repeated scenario name keeps the last value.
                    scenarios.AppliedScenarios[entry.Name] = ExtValueReader.ToBoolean(entry.Value);
                }
            }

            object active = element.Properties["activeScenario"];
            if (active != null)
            {
                scenarios.ActiveScenario = active.ToString();
            }

            GrapeCity.Documents.Excel.Reader.ReaderElement baseValues = element.Properties["baseValues"] as GrapeCity.Documents.Excel.Reader.ReaderElement;
            if (baseValues != null)
            {
                foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty sheetEntry in baseValues.Properties)
                {
                    GrapeCity.Documents.Excel.Reader.ReaderElement sheetValues = sheetEntry.Value as GrapeCity.Documents.Excel.Reader.ReaderElement;
                    if (sheetValues != null)
                    {
                        System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, object>> rows = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, object>>();
                        foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty rowEntry in sheetValues.Properties)
                        {
                            // Row and column keys are property names parsed as integers with
                            // FormatContext.Culture. A key that does not parse, such as "a1",
                            // is skipped together with its contents.
                            if (int.TryParse(rowEntry.Name, System.Globalization.NumberStyles.Integer, (System.IFormatProvider)FormatContext.Culture, out int row))
                            {
                                GrapeCity.Documents.Excel.Reader.ReaderElement rowValues = rowEntry.Value as GrapeCity.Documents.Excel.Reader.ReaderElement;
                                if (rowValues != null)
                                {
                                    System.Collections.Generic.Dictionary<int, object> columns = new System.Collections.Generic.Dictionary<int, object>();
                                    foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty cellEntry in rowValues.Properties)
                                    {
                                        if (int.TryParse(cellEntry.Name, System.Globalization.NumberStyles.Integer, (System.IFormatProvider)FormatContext.Culture, out int column)){
                                            GrapeCity.Documents.Excel.Reader.ReaderElement cell = cellEntry.Value as GrapeCity.Documents.Excel.Reader.ReaderElement;
                                            if(cell != null){
                                                // Nested objects and arrays are flattened to text by
                                                // NormalizeValue; plain values are kept as read.
                                                columns[column] = NormalizeValue(cell.Properties["value"]);
                                            }
                                        }
                                    }

                                    // Rows with no usable cells are dropped. Sheets with no usable
                                    // rows are dropped below, so BaseValues only ever holds
                                    // non-empty maps.
                                    if (columns.Count > 0)
                                    {
                                        rows[row] = columns;
                                    }
                                }
                            }
                        }

                        if (rows.Count > 0)
                        {
                            scenarios.BaseValues[sheetEntry.Name] = rows;
                        }
                    }
                }
            }

            // Returns null instead of an empty set, so callers can treat scenario info with
            // nothing usable as absent.
            if (!scenarios.IsEmpty)
            {
                return scenarios;
            }

            return null;
        }

        /// <summary>
        /// Flattens nested objects and arrays to their text form so that base values only hold
        /// plain values or strings.
        /// </summary>
        private static object NormalizeValue(object value)
        {
            if (value is GrapeCity.Documents.Excel.Reader.ReaderElement || value is GrapeCity.Documents.Excel.Reader.ReaderList)
            {
                return value.ToString();
            }

            return value;
        }

        /// <summary>
        /// Dispatches each workbook child by name and ignores unknown names and non-element items.
        /// Sheet targets are resolved after this returns, so the order of these children does not
        /// affect them.
        /// </summary>
        private void ReadWorkbookElements(GrapeCity.Documents.Excel.Reader.ReaderList elements)
        {
            foreach (object item in elements)
            {
                GrapeCity.Documents.Excel.Reader.ReaderElement element = item as GrapeCity.Documents.Excel.Reader.ReaderElement;
                if (element != null)
                {
                    if (element.Name == "bookViews")
                    {
                        this.ReadBookViews(element);
                    }
                    else if (element.Name == "sheets")
                    {
                        this.ReadSheets(element);
                    }
                    else if (element.Name == "calcPr")
                    {
                        ReadCalcProperties(element);
                    }
                    else if (element.Name == "definedNames")
                    {
                        ReadDefinedNames(element);
                    }
                    else if (element.Name == "pivotCaches")
                    {
                        ReadPivotCaches(element);
                    }
                    else if (element.Name == "externalReferences")
                    {
                        ReadExternalReferences(element);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one BookView per child element, in document order. Children that are not elements
        /// are skipped.
        /// </summary>
        private void ReadBookViews(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            BookViewCollection views = new BookViewCollection();
            if (element.Children != null)
            {
                foreach (object item in element.Children)
                {
                    GrapeCity.Documents.Excel.Reader.ReaderElement viewElement = item as GrapeCity.Documents.Excel.Reader.ReaderElement;
                    if (viewElement != null)
                    {
                        BookView view = new BookView();
                        foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in viewElement.Properties)
                        {
                            if (property.Name == "tabRatio")
                            {
                                view.TabRatio = System.Convert.ToInt32(property.Value);
                            }

                            switch (property.Name)
                            {
                                case "visibility":
                                    // Enum.Parse ignores case and also accepts a numeric string.
                                    // An unknown name throws ArgumentException.
                                    view.Visibility = (Visibility)System.Enum.Parse(typeof(Visibility), property.StringValue, true);
                                    break;
                                case "minimized":
                                    view.Minimized = property.BoolValue;
                                    break;
                                case "showHorizontalScroll":
                                    view.ShowHorizontalScroll = ExtValueReader.ToScrollVisibility(property.Value);
                                    break;
                                case "showVerticalScroll":
                                    view.ShowVerticalScroll = ExtValueReader.ToScrollVisibility(property.Value);
                                    break;
                                case "showSheetTabs":
                                    view.ShowSheetTabs = property.BoolValue;
                                    break;
                                case "xWindow":
                                    view.XWindow = property.IntValue;
                                    break;
                                case "yWindow":
                                    view.YWindow = property.IntValue;
                                    break;
                                case "windowWidth":
                                    // The int is reinterpreted as uint, so in an unchecked context
                                    // -1 becomes 4294967295. windowHeight and firstSheet below
                                    // behave the same way.
                                    view.WindowWidth = (uint)property.IntValue;
                                    break;
                                case "windowHeight":
                                    view.WindowHeight = (uint)property.IntValue;
                                    break;
                                case "tabRatio":
                                    // This runs after the tabRatio assignment above for the same
                                    // key, so the rounded value is the one kept. Math.Round rounds
                                    // halves to even: 600.5 gives 600, 601.5 gives 602.
                                    view.TabRatio = (int)System.Math.Round(property.DoubleValue);
                                    break;
                                case "firstSheet":
                                    view.FirstSheet = (uint)property.IntValue;
                                    break;
                                case "activeTab":
                                    view.ActiveTab = property.IntValue;
                                    break;
                                case "autoFilterDateGrouping":
                                    view.AutoFilterDateGrouping = property.BoolValue;
                                    break;
                            }
                        }

                        // A negative activeTab is clamped to 0, the first tab.
                        if (view.ActiveTab < 0)
                        {
                            view.ActiveTab = 0;
                        }

                        views.Views.Add(view);
                    }
                }
            }

            // BookViews is replaced even when there are no child views, which leaves an empty
            // collection.
            base.Context.Workbook.BookViews = views;
        }

        private void ReadSheets(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            if (element.Children != null)
            {
                foreach (object item in element.Children)
                {
                    GrapeCity.Documents.Excel.Reader.ReaderElement sheetElement = item as GrapeCity.Documents.Excel.Reader.ReaderElement;
                    // Only children named "sheet" are read; other elements are ignored.
                    if (sheetElement != null && sheetElement.Name == "sheet")
                    {
                        ReadSheet(sheetElement);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one sheet entry. Properties that are absent leave the SheetInfo defaults in place.
        /// </summary>
        private void ReadSheet(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            SheetInfo sheet = new SheetInfo();
            foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in element.Properties)
            {
                if (property.Name == "r:id")
                {
                    sheet.RelationshipId = property.Value as string;
                }
                else if (property.Name == "name")
                {
                    sheet.Name = property.Value as string;
                }
                else if (property.Name == "sheetId")
                {
                    sheet.SheetId = System.Convert.ToInt32(property.Value);
                }
                else if (property.Name == "lossless")
                {
                    GrapeCity.Documents.Excel.Reader.ReaderElement lossless = property.Value as GrapeCity.Documents.Excel.Reader.ReaderElement;
                    if (lossless != null)
                    {
                        foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty entry in lossless.Properties)
                        {
                            if (entry.Name == "tabSelected")
                            {
                                // tabSelected must be a string holding an integer. "1" selects the
                                // tab and any other number does not. A non-string value reaches
                                // int.Parse as null and throws.
                                sheet.TabSelected = int.Parse(entry.Value as string) == 1;
                            }
                        }
                    }
                }
                else if (property.Name == "state")
                {
                    // Only "hidden" and "veryHidden" are stored. Any other state leaves State at
                    // its default.
                    if (property.Value != null && property.Value is string && property.Value as string == "hidden" || property.Value as string == "veryHidden")
                    {
                        sheet.State = property.Value as string;
                    }
                }
            }

            // Sheets are appended in document order, and that order is what the targets are
            // resolved in later.
            base.Context.Sheets.Add(sheet);
        }

        private void ReadCalcProperties(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            Workbook2 workbook = base.Context.Workbook;
            CalcProperties calc = base.Context.Workbook.Calculation;
            foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in element.Properties)
            {
                // calcId is skipped, and any other name not listed below is ignored.
                if (!(property.Name == CalcIdKey))
                {
                    if (property.Name == "iterate")
                    {
                        // Only a value that converts to 1 turns iteration on, and a JSON true
                        // converts to 1. A 0 or any other number leaves Iterate as it was instead
                        // of clearing it.
                        if (System.Convert.ToInt32(property.Value) == 1)
                        {
                            calc.Iterate = true;
                        }
                    }
                    else if (property.Name == "iterateCount")
                    {
                        calc.IterateCount = System.Convert.ToInt32(property.Value);
                    }
                    else if (property.Name == "iterateDelta")
                    {
                        // Invariant culture makes "0.001" parse the same under any thread culture.
                        // scrollPixel and opacity are read the same way.
                        calc.IterateDelta = System.Convert.ToDouble(property.Value, (System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (property.Name == "refMode")
                    {
                        // Only the exact, case-sensitive "R1C1" switches the reference style. Any
                        // other value leaves it unchanged.
                        if (property.Value != null && property.Value is string && property.Value as string == "R1C1")
                        {
                            calc.UseR1C1 = true;
                        }
                    }
                    else if (property.Name == "calcMode" && property.Value != null && property.Value is string && property.Value as string == "manual")
                    {
                        // Only "manual" changes the mode. Every other value keeps the current
                        // mode.
                        workbook.CalcOptions.Mode = CalculationMode.Manual;
                    }
                }
            }
        }

        private void ReadDefinedNames(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            // Nothing is added when the element has no child names.
            if (element.Children == null || element.Children.Count == 0)
            {
                return;
            }

            foreach (object item in element.Children)
            {
                ReadDefinedName(item as GrapeCity.Documents.Excel.Reader.ReaderElement);
            }
        }

        private void ReadDefinedName(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            // Names without localSheetid are grouped under key -1; the others are grouped under
            // the sheet index given.
            int sheetIndex = -1;
            DefinedName name = new DefinedName();
            foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in element.Properties)
            {
                switch (property.Name)
                {
                    case "name":
                        name.Name = property.StringValue;
                        break;
                    case "localSheetid":
                        sheetIndex = property.IntValue;
                        break;
                    case "hidden":
                        name.Hidden = property.BoolValue;
                        break;
                    case "comment":
                        name.Comment = property.StringValue;
                        break;
                    case "isReadOnly":
                        name.IsReadOnly = property.BoolValue;
                        break;
                }
            }

            // The formula text is expected as the first child. A non-string first child leaves
            // Formula null.
            name.Formula = element.Children[0] as string;
            if (!base.Context.DefinedNames.TryGetValue(sheetIndex, out System.Collections.Generic.List<DefinedName> names))
            {
                names = new System.Collections.Generic.List<DefinedName>();
                base.Context.DefinedNames.Add(sheetIndex, names);
            }

            names.Add(name);
        }

        private void ReadPivotCaches(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            foreach (object item in element.Children)
            {
                ReadPivotCache(item as GrapeCity.Documents.Excel.Reader.ReaderElement);
            }
        }

        private void ReadPivotCache(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            string relationshipId = null;
            int cacheId = -1;
            foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in element.Properties)
            {
                switch (property.Name)
                {
                    case "cacheId":
                        cacheId = property.IntValue;
                        break;
                    case "r:id":
                        relationshipId = property.StringValue;
                        break;
                }
            }

            // A cache without cacheId is stored under -1, and one without r:id maps to null.
            base.Context.PivotCacheIds.Add(cacheId, relationshipId);
        }

        /// <summary>
        /// Reads every Relationship child of rels. Other elements are ignored, and a missing Id,
        /// Type or Target stays null.
        /// </summary>
        private void ReadRelationships(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            GrapeCity.Documents.Excel.Reader.ReaderList children = element.Properties["c_"] as GrapeCity.Documents.Excel.Reader.ReaderList;
            if (children != null)
            {
                foreach (object item in children)
                {
                    GrapeCity.Documents.Excel.Reader.ReaderElement relElement = item as GrapeCity.Documents.Excel.Reader.ReaderElement;
                    if (relElement != null && relElement.Name == "Relationship")
                    {
                        PackageRelationship relationship = new PackageRelationship();
                        foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in relElement.Properties)
                        {
                            if (property.Name == "Id")
                            {
                                relationship.Id = property.Value as string;
                            }
                            else if (property.Name == "Type")
                            {
                                relationship.Type = property.Value as string;
                            }
                            else if (property.Name == "Target")
                            {
                                relationship.Target = property.Value as string;
                            }
                        }

                        // Relationships are keyed by Id. The person relationship type is matched
                        // ignoring case, and if several match, the last one is kept.
                        base.Context.Relationships.Add(relationship.Id, relationship);
                        if (string.Equals(relationship.Type, "http://schemas.microsoft.com/office/2017/10/relationships/person", System.StringComparison.OrdinalIgnoreCase))
                        {
                            base.Context.PersonRelationship = relationship;
                        }
                    }
                }
            }
        }

        private void ReadExternalReferences(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            foreach (object item in element.Children)
            {
                ReadExternalReference(item as GrapeCity.Documents.Excel.Reader.ReaderElement);
            }
        }

        private void ReadExternalReference(GrapeCity.Documents.Excel.Reader.ReaderElement element)
        {
            string relationshipId = null;
            foreach (GrapeCity.Documents.Excel.Reader.ReaderProperty property in element.Properties)
            {
                if (property.Name == "r:id")
                {
                    relationshipId = property.StringValue;
                }
            }

            // An external reference without r:id is added as null.
            base.Context.ExternalReferenceIds.Add(relationshipId);
        }
    }
}
