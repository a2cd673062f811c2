/*
 * Reads one worksheet of a JSON workbook into a Worksheet object, using child element readers and
 * property readers that share the same sheet, book context and collections owned here. While
 * reading, those readers fill the shared view settings, formula ranges, table part ids, hyperlinks
 * and extension conditional formats, and ReadAttribute and ReadProperty handle the sheet-level
 * values themselves. Complete depends on that gathered state: it merges and sorts conditional
 * formats, files relationships into the context's per-sheet lists, and publishes view settings and
 * formula ranges. The attachment helpers parse one nested JSON object by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.Forms;
using GrapeCity.Documents.Excel.Reader;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    internal class WorksheetReader : SheetPartBase
    {
        /// <summary>
        /// Static, so one logger serves every instance; it is written to only by the validation
        /// callback in IsValidRule.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.CreateLogger<WorksheetReader>();
        private readonly Worksheet sheet;
        private readonly string sheetId;
        /// <summary>
        /// Extension conditional formats keyed by rule Id, filled by ExtLstReader. Complete matches
        /// them to base data bar rules with the same Id and appends rules of other kinds as new
        /// rules.
        /// </summary>
        private Dictionary<string, ConditionalFormatRule> extConditionalFormats;
        /// <summary>
        /// Relationship ids gathered by TablePartsReader; Complete looks each one up in
        /// Relationships and files matches under this sheet in the context's TableRelationships.
        /// </summary>
        private List<string> tablePartIds;
        /// <summary>
        /// Filled by SheetDataReader; handed to the context in Complete only when it ends up
        /// non-empty.
        /// </summary>
        private IntervalSet<string> formulaRanges;
        /// <summary>
        /// One instance shared by DimensionReader, ColumnsReader, SheetDataReader and the
        /// reportLossless property branch, then copied field by field into the sheet's info entry
        /// at the end of Complete.
        /// </summary>
        private readonly ViewSettings viewSettings;
        /// <summary>
        /// Hyperlinks keyed by relationship id, filled by HyperlinksReader. Their targets stay
        /// unknown until Complete resolves each id against Relationships.
        /// </summary>
        private Dictionary<string, ImagePart2> hyperlinks;

        /// <summary>
        /// Creates every sub-reader up front and hands each one the objects it writes into, so
        /// Complete can combine what they gathered. Which readers are added depends on the
        /// IncludeFormulas option and on whether the sheet is the first in the book.
        /// </summary>
        public WorksheetReader(Worksheet sheet, DxfXmlWriter book, string sheetId)
        {
            this.extConditionalFormats = new Dictionary<string, ConditionalFormatRule>();
            this.tablePartIds = new List<string>();
            this.formulaRanges = new IntervalSet<string>();
            this.hyperlinks = new Dictionary<string, ImagePart2>();
            // Only the first sheet of the book (Index 0) gets the WorksheetAttributeReadingModule
            // further down.
            bool flag = sheet.Index == 0;
            this.sheet = sheet;
            this.sheetId = sheetId;
            // Assigned before any reader that is given base.Context is built, so those readers
            // receive the book context and not the property's earlier value.
            base.Context = book;
            // Created here so the child readers, the reportLossless branch and Complete all work
            // on the same instance.
            this.viewSettings = new ViewSettingsImpl();
            ChildReaders.Add(new DimensionReader(this.sheet, this.viewSettings));
            ChildReaders.Add(new SheetViewsReader(this.sheet, base.Context));
            ChildReaders.Add(new SheetPrReader(this.sheet, base.Context));
            ChildReaders.Add(new SheetFormatReader(this.sheet));
            ChildReaders.Add(new ColumnsReader(this.sheet, book, this.viewSettings));
            // The only reader given formulaRanges, so it alone can add to the set Complete
            // publishes.
            ChildReaders.Add(new SheetDataReader(this.sheet, this.formulaRanges, this.viewSettings) { Context = book });
            ChildReaders.Add(new ScenariosReader(this.sheet));
            ChildReaders.Add(new SheetProtectionReader(this.sheet));
            ChildReaders.Add(new AutoFilterReader(this.sheet, base.Context) { Context = book });
            ChildReaders.Add(new MergeCellsReader(this.sheet));
            ChildReaders.Add(new TablePartsReader(this.sheet, this.tablePartIds));
            ChildReaders.Add(new ConditionalFormattingReader(this.sheet, book.DifferentialFormats) { Context = base.Context });
            ChildReaders.Add(new DataValidationsReader(this.sheet) { Context = book });
            ChildReaders.Add(new HyperlinksReader(this.sheet, this.hyperlinks));
            ChildReaders.Add(new PrintOptionsReader(this.sheet));
            ChildReaders.Add(new PageMarginsReader(this.sheet));
            ChildReaders.Add(new PageSetupReader(this.sheet));
            ChildReaders.Add(new HeaderFooterReader(this.sheet));
            // Two instances of the same reader are registered, one with each value of its flag.
            ChildReaders.Add(new PageBreaksReader(this.sheet, true));
            ChildReaders.Add(new PageBreaksReader(this.sheet, false));
            ChildReaders.Add(new LegacyDrawingReader(this.sheet));
            ChildReaders.Add(new LegacyDrawingHFReader(this.sheet));
            ChildReaders.Add(new ExtLstReader(this.sheet, this.extConditionalFormats) { Context = book });
            ChildReaders.Add(new BackgroundImageReadingModule(this.sheet));
            ChildReaders.Add(new DrawingReader(this.sheet, null));
            // Defined names are read only when the load options ask for formulas.
            if (book.Options.IncludeFormulas)
            {
                PropertyReaders.Add(new DefinedNamesReader() { Context = book });
            }
            PropertyReaders.Add(new SheetReadingModule(this.sheet) { Context = book });
            PropertyReaders.Add(new SheetAreaReadingModule(this.sheet));
            PropertyReaders.Add(new MergedCellReadingModuleEx(this.sheet) { Context = book });
            PropertyReaders.Add(new ColumnsReadingModuleEx(this.sheet) { Context = book });
            PropertyReaders.Add(new RowsReadingModuleEx(this.sheet) { Context = book });
            PropertyReaders.Add(new ColumnOptionsReadingModuleEx(this.sheet) { Context = book });
            PropertyReaders.Add(new RowOptionsReadingModuleEx(this.sheet) { Context = book });
            PropertyReaders.Add(new SheetColumnHeaderReadingModule(this.sheet));
            PropertyReaders.Add(new SheetRowHeaderReadingModule(this.sheet) { Context = book });
            PropertyReaders.Add(new SheetCornerHeaderReadingModule(this.sheet) { Context = book });
            if (flag)
            {
                PropertyReaders.Add(new WorksheetAttributeReadingModule(this.sheet) { Context = book });
            }
            PropertyReaders.Add(new ConditionalFormatReadingModule(this.sheet) { Context = book });
            PropertyReaders.Add(new PivotTableReadingModule(this.sheet) { Context = book });
            PropertyReaders.Add(new SheetExtensionReadingModule(this.sheet) { Context = book });
        }

        /// <summary>
        /// Only the attribute named "order" is acted on: its value is read as an integer and stored
        /// as LayoutVersion. Any other attribute name is passed over.
        /// </summary>
        public override void ReadAttribute(JsonReader a)
        {
            string strA = a.GetValue() as string;
            if (strA == "order")
            {
                this.sheet.LayoutVersion = a.ReadInt32();
            }
        }

        /// <summary>
        /// Runs the steps that need everything the sub-readers gathered: resolve hyperlink targets,
        /// merge extension conditional formats, sort all rules by priority, file table and other
        /// relationships under this sheet in the context, copy view settings to the sheet info
        /// entry and publish formula ranges. It only reads what the sub-readers collected, and a
        /// ctrlProp relationship makes it throw unless form controls were read into the context
        /// first.
        /// </summary>
        public override void Complete()
        {
            foreach (KeyValuePair<string, ImagePart2> keyValuePair in this.hyperlinks)
            {
                // The lambda looks for a relationship whose Id equals the hyperlink's key. When
                // none exists, target stays null and the hyperlink is still given that target and
                // added to the cell store.
                PackageRelationship relationship = base.Relationships.Find((PackageRelationship x) => x.Id == keyValuePair.Key);
                string target = null;
                if (relationship != null)
                {
                    target = relationship.Target;
                }
                ImagePart2.SetTarget(keyValuePair.Value, target);
                this.sheet.CellStore.Hyperlinks.Add(keyValuePair.Value);
            }
            // Merging runs only when the extension list held rules. A base data bar rule takes the
            // listed display settings from the extension rule sharing its Id and is dropped if it
            // then fails validation; extension rules of other types are appended when valid. An
            // extension data bar with no base rule of that Id is never added.
            if (this.extConditionalFormats.Count > 0)
            {
                // Rules to drop are collected here and removed after the loop, so
                // ConditionalFormats is not modified while it is being enumerated.
                List<ConditionalFormatRule> list = new List<ConditionalFormatRule>();
                // Only data bar rules already on the sheet whose Id appears in the extension map
                // are merged; every other base rule is left as it is.
                foreach (ConditionalFormatRule rule in this.sheet.Cache2.ConditionalFormats)
                {
                    if (rule.Type == ConditionalFormatType.DataBar)
                    {
                        if (this.extConditionalFormats.ContainsKey(rule.Id))
                        {
                            DataBarRule dataBar = rule as DataBarRule;
                            DataBarRule extDataBar = this.extConditionalFormats[rule.Id] as DataBarRule;
                            dataBar.MinLength = extDataBar.MinLength;
                            dataBar.MaxLength = extDataBar.MaxLength;
                            dataBar.ShowBorder = extDataBar.ShowBorder;
                            dataBar.Gradient = extDataBar.Gradient;
                            dataBar.NegativeBarBorderColorSameAsPositive = extDataBar.NegativeBarBorderColorSameAsPositive;
                            dataBar.NegativeBarColorSameAsPositive = extDataBar.NegativeBarColorSameAsPositive;
                            dataBar.Direction = extDataBar.Direction;
                            dataBar.AxisPosition = extDataBar.AxisPosition;
                            dataBar.FillColor = extDataBar.FillColor;
                            dataBar.BorderColor = extDataBar.BorderColor;
                            dataBar.AxisColor = extDataBar.AxisColor;
                            dataBar.NegativeBorderColor = extDataBar.NegativeBorderColor;
                            dataBar.NegativeFillColor = extDataBar.NegativeFillColor;
                            // An empty extension threshold list leaves the base rule's thresholds
                            // in place; a non-empty one is assigned in their stead.
                            if (extDataBar.Thresholds.Count > 0)
                            {
                                dataBar.Thresholds = extDataBar.Thresholds;
                            }
                            // Validation runs after the merge, so it sees the extension values; an
                            // invalid rule is logged by IsValidRule and then queued for removal.
                            if (!this.IsValidRule(dataBar))
                            {
                                list.Add(dataBar);
                            }
                        }
                    }
                }
                foreach (ConditionalFormatRule item in list)
                {
                    this.sheet.Cache2.ConditionalFormats.Remove(item);
                }
                // Data bars are skipped here because they were already handled by merging into
                // base rules above.
                foreach (ConditionalFormatRule rule2 in this.extConditionalFormats.Values)
                {
                    if (rule2.Type != ConditionalFormatType.DataBar)
                    {
                        if (this.IsValidRule(rule2))
                        {
                            this.sheet.Cache2.ConditionalFormats.Add(rule2);
                        }
                    }
                }
            }
            // Rules are copied out, the collection cleared, and the sorted copies added back,
            // leaving ConditionalFormats in ascending Priority order. The comparer never returns
            // 0: it gives 1 whenever first.Priority >= second.Priority. Example: priorities 3, 1,
            // 2 come back as 1, 2, 3.
            if (this.sheet.Cache2.ConditionalFormats.Count > 0)
            {
                List<ConditionalFormatRule> list2 = new List<ConditionalFormatRule>();
                list2.AddRange(this.sheet.Cache2.ConditionalFormats);
                this.sheet.Cache2.ConditionalFormats.Clear();
                list2.Sort((ConditionalFormatRule first, ConditionalFormatRule second) => (first.Priority >= second.Priority) ? 1 : -1);
                foreach (ConditionalFormatRule rule3 in list2)
                {
                    this.sheet.Cache2.ConditionalFormats.Add(rule3);
                }
            }
            // Each collected table part id is compared with every relationship Id; a match is
            // appended to this sheet's list in TableRelationships, which is created on first use.
            // An id with no matching relationship adds nothing.
            foreach (string itemA in this.tablePartIds)
            {
                foreach (PackageRelationship itemB in base.Relationships)
                {
                    if (itemA == itemB.Id)
                    {
                        List<PackageRelationship> list3;
                        if (!base.Context.TableRelationships.TryGetValue(this.sheet, out list3))
                        {
                            list3 = new List<PackageRelationship>();
                            base.Context.TableRelationships.Add(this.sheet, list3);
                        }
                        list3.Add(itemB);
                    }
                }
            }
            // Relationships are sorted into the context's per-sheet lists by their Type URI, each
            // list created the first time this sheet needs it. Types not matched by any branch are
            // ignored.
            foreach (PackageRelationship relationship in base.Relationships)
            {
                if (relationship.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing")
                {
                    List<PackageRelationship> list4;
                    if (!base.Context.DrawingRelationships.TryGetValue(this.sheet, out list4))
                    {
                        list4 = new List<PackageRelationship>();
                        base.Context.DrawingRelationships.Add(this.sheet, list4);
                    }
                    list4.Add(relationship);
                }
                else if (relationship.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing")
                {
                    List<PackageRelationship> list5;
                    if (!base.Context.VmlDrawingRelationships.TryGetValue(this.sheet, out list5))
                    {
                        list5 = new List<PackageRelationship>();
                        base.Context.VmlDrawingRelationships.Add(this.sheet, list5);
                    }
                    list5.Add(relationship);
                }
                else if (relationship.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments")
                {
                    List<PackageRelationship> list6;
                    if (!base.Context.CommentRelationships.TryGetValue(this.sheet, out list6))
                    {
                        list6 = new List<PackageRelationship>();
                        base.Context.CommentRelationships.Add(this.sheet, list6);
                    }
                    list6.Add(relationship);
                }
                else if (string.Equals(relationship.Type, "http://schemas.microsoft.com/office/2017/10/relationships/threadedComment", StringComparison.OrdinalIgnoreCase))
                {
                    // The threaded comment type is compared ignoring case, unlike the other types,
                    // which use the ordinal, case-sensitive == comparison.
                    List<PackageRelationship> list7;
                    if (!base.Context.ThreadedCommentRelationships.TryGetValue(this.sheet, out list7))
                    {
                        list7 = new List<PackageRelationship>();
                        base.Context.ThreadedCommentRelationships.Add(this.sheet, list7);
                    }
                    list7.Add(relationship);
                }
                else if (relationship.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/ctrlProp")
                {
                    // The control's state must already be in the context under the part key
                    // derived from the relationship target; it is added to the sheet's control
                    // list and indexed by relationship id. A missing entry means the control
                    // properties part was not read before this worksheet, and reading stops with a
                    // FormatException.
                    string key = ExtValueReader.GetPartKey(relationship.Target);
                    FormControlState formControl;
                    if (base.Context.FormControls.TryGetValue(key, out formControl))
                    {
                        this.sheet.DefinedNames.Controls.Add(formControl);
                        this.sheet.DefinedNames.ControlsById.Add(relationship.Id, formControl);
                    }
                    else
                    {
                        throw new FormatException("Internal error: control properties were not read before reading worksheet. This error could happen when the sjs file was not written in standard format.");
                    }
                }
                else if (relationship.Type == "http://schemas.microsoft.com/office/2007/relationships/slicer")
                {
                    // Slicer relationships, and timeline ones after them, are filed the same way
                    // as drawings and comments, each in its own per-sheet map.
                    List<PackageRelationship> list8;
                    if (!base.Context.SlicerRelationships.TryGetValue(this.sheet, out list8))
                    {
                        list8 = new List<PackageRelationship>();
                        base.Context.SlicerRelationships.Add(this.sheet, list8);
                    }
                    list8.Add(relationship);
                }
                else if (relationship.Type == "http://schemas.microsoft.com/office/2011/relationships/timeline")
                {
                    List<PackageRelationship> list9;
                    if (!base.Context.TimelineRelationships.TryGetValue(this.sheet, out list9))
                    {
                        list9 = new List<PackageRelationship>();
                        base.Context.TimelineRelationships.Add(this.sheet, list9);
                    }
                    list9.Add(relationship);
                }
            }
            // The sheet's info entry is looked up by sheet name; only the four view settings
            // gathered during reading are copied into it.
            SheetInfoEntry sheetInfo = base.Context.SheetInfos.Find(this.sheet.Name);
            sheetInfo.ViewSettings.FirstSetting = this.viewSettings.FirstSetting;
            sheetInfo.ViewSettings.SecondSetting = this.viewSettings.SecondSetting;
            sheetInfo.ViewSettings.ThirdSetting = this.viewSettings.ThirdSetting;
            sheetInfo.ViewSettings.HiddenRowColumnStyle = this.viewSettings.HiddenRowColumnStyle;
            // Called once the sheet's rules, hyperlinks and controls are final for this reader.
            this.sheet.InvalidateCaches();
            // The context gets an entry only for sheets that actually produced formula ranges.
            if (!this.formulaRanges.IsEmpty)
            {
                base.Context.FormulaRanges.Add(this.sheet, this.formulaRanges);
            }
        }

        /// <summary>
        /// Returns the validator's verdict for the rule under the load option's
        /// InvalidFormulaHandling. The callback only logs a warning with the sheet name, the rule's
        /// range and the handling mode; both callers keep a rule only when the result is true.
        /// </summary>
        private bool IsValidRule(ConditionalFormatRule rule)
        {
            return ConditionalFormatValidator.Validate(this.sheet, rule, base.Context.Options.InvalidFormulaHandling, delegate (InvalidFormulaException e, InvalidFormulaHandling h)
            {
                WorksheetReader.logger.LogWarning(e, "Catch InvalidFormulaException in conditional format formula: sheet[{SheetName}], range[{Range}], handling[{InvalidFormulaHandling}]", new object[]
                {
                this.sheet.Name,
                rule.Range,
                h
                });
            });
        }

        /// <summary>
        /// Handles one sheet-level JSON property, chosen by name. Many values are stored as raw
        /// objects in ExtraProperties or the header fields; the outline, frozen line color and
        /// frozen trailing settings are skipped whenever the IncludeStyles option is off. Names not
        /// listed are not handled here.
        /// </summary>
        public override void ReadProperty(JsonReader reader)
        {
            string name = reader.GetPropertyName();
            switch (name)
            {
                case "tag":
                    this.sheet.Tag = ExtValueReader.ReadString(reader);
                    break;
                case "type":
                    this.sheet.JsonType = reader.ReadInt32();
                    break;
                case "gantt":
                    // Stored whole under the same key, as whatever ExtValueReader.ReadObject
                    // returns; dataRanges and templateLossless below are kept the same way.
                    this.sheet.ExtraProperties.Add("gantt", ExtValueReader.ReadObject(reader));
                    break;
                case "addition":
                    this.sheet.ExtraProperties.Add("addition", ExtValueReader.ReadObject(reader));
                    break;
                case "sheetType":
                    this.sheet.SheetType = reader.ReadInt32();
                    break;
                case "dataRanges":
                    this.sheet.ExtraProperties.Add("dataRanges", ExtValueReader.ReadObject(reader));
                    break;
                case "stateRules":
                    // The third argument tells the state rule reader whether styles are excluded
                    // from this load.
                    StateRuleReader.ReadStateRules(this.sheet, reader, !base.Context.Options.IncludeStyles);
                    break;
                case "templateLossless":
                    this.sheet.ExtraProperties.Add("templateLossless", ExtValueReader.ReadObject(reader));
                    break;
                case "attachments":
                    {
                        // Moves from the property name onto its value, since ReadAttachments
                        // expects to start on that object. A stream ending here is reported as
                        // truncated.
                        if (!reader.Read())
                        {
                            throw new FormatException("Error reading from JsonReader. File was truncated.");
                        }
                        // Unknown attachment fields go to a fresh collector that is not kept after
                        // this call.
                        JsonObjectData attachments = WorksheetReader.ReadAttachments(reader, new UnknownPropertyCollector());
                        List<AttachmentItem> list;
                        // The parsed data is applied only when the context holds attachment items
                        // for this sheet id; otherwise it is dropped. ToDictionary maps each
                        // item's Name to its Data and throws if two items share a name.
                        if (base.Context.Attachments.TryGetValue(this.sheetId, out list))
                        {
                            attachments.Apply(this.sheet.Charts3, base.Context.AttachmentStore, list.ToDictionary((AttachmentItem x) => x.Name, (AttachmentItem y) => y.Data));
                        }
                        break;
                    }
                case "sheetOptions":
                    {
                        // Values are taken from the element after it is read in full. If the value
                        // is not an object element, nothing is set or stored.
                        ReaderElement sheetOptions = reader.ReadElement() as ReaderElement;
                        if (sheetOptions != null)
                        {
                            foreach (ReaderProperty option in sheetOptions.Properties)
                            {
                                switch (option.Name)
                                {
                                    // Only left and top offsets are read; they are parsed with the
                                    // invariant culture, so a string such as "12.5" gives 12.5
                                    // whatever the machine's locale.
                                    case "sheetAreaOffset":
                                        {
                                            ReaderElement offset = option.Value as ReaderElement;
                                            if (offset != null)
                                            {
                                                foreach (ReaderProperty offsetProperty in offset.Properties)
                                                {
                                                    string offsetName = offsetProperty.Name;
                                                    if (!(offsetName == "left"))
                                                    {
                                                        if (offsetName == "top")
                                                        {
                                                            this.sheet.SheetAreaOffsetTop = new double?(Convert.ToDouble(offsetProperty.Value, System.Globalization.CultureInfo.InvariantCulture));
                                                        }
                                                    }
                                                    else
                                                    {
                                                        this.sheet.SheetAreaOffsetLeft = new double?(Convert.ToDouble(offsetProperty.Value, System.Globalization.CultureInfo.InvariantCulture));
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    case "rowHeaderVisible":
                                        // Header visibility goes through ExtValueReader.ToBoolean,
                                        // while the auto-text settings below are converted with
                                        // Convert.ToInt32 and wrapped as nullable ints.
                                        this.sheet.SheetView.RowHeaderVisible = ExtValueReader.ToBoolean(option.Value);
                                        break;
                                    case "colHeaderVisible":
                                        this.sheet.SheetView.ColumnHeaderVisible = ExtValueReader.ToBoolean(option.Value);
                                        break;
                                    case "rowHeaderAutoText":
                                        this.sheet.RowHeaderAutoText = new int?(Convert.ToInt32(option.Value));
                                        break;
                                    case "colHeaderAutoText":
                                        this.sheet.ColumnHeaderAutoText = new int?(Convert.ToInt32(option.Value));
                                        break;
                                    case "selectionBackColor":
                                        this.sheet.SelectionBackColor = option.StringValue;
                                        break;
                                    case "selectionBorderColor":
                                        this.sheet.SelectionBorderColor = option.StringValue;
                                        break;
                                    case "rowHeaderAutoTextIndex":
                                        this.sheet.RowHeaderAutoTextIndex = new int?(Convert.ToInt32(option.Value));
                                        break;
                                    case "colHeaderAutoTextIndex":
                                        this.sheet.ColumnHeaderAutoTextIndex = new int?(Convert.ToInt32(option.Value));
                                        break;
                                }
                            }
                            // The two selection colors, already copied onto the sheet, are removed
                            // before the rest of the options element is kept in ExtraProperties,
                            // so they are held in one place only; the other options stay in both.
                            sheetOptions.Properties.Remove("selectionBackColor");
                            sheetOptions.Properties.Remove("selectionBorderColor");
                            this.sheet.ExtraProperties.Add("sheetOptions", sheetOptions);
                        }
                        break;
                    }
                case "colHeaderData":
                    // Header data, spans and info blocks are stored as raw objects in the sheet's
                    // header fields and are not interpreted here.
                    this.sheet.ColumnHeaderData = ExtValueReader.ReadObject(reader);
                    break;
                case "colHeaderSpan":
                    this.sheet.ColumnHeaderSpan = ExtValueReader.ReadObject(reader);
                    break;
                case "rowHeaderData":
                    this.sheet.RowHeaderData = ExtValueReader.ReadObject(reader);
                    break;
                case "rowHeaderSpan":
                    this.sheet.RowHeaderSpan = ExtValueReader.ReadObject(reader);
                    break;
                case "rowHeaderColInfos":
                    this.sheet.RowHeaderColumnInfos = ExtValueReader.ReadObject(reader);
                    break;
                case "colHeaderRowInfos":
                    this.sheet.ColumnHeaderRowInfos = ExtValueReader.ReadObject(reader);
                    break;
                case "reportLossless":
                    {
                        // Only the listed report fields are used. parameter and parameterUI are
                        // kept as the string form of their element and are ignored when the value
                        // is not an element.
                        ReaderElement reportLossless = reader.ReadElement() as ReaderElement;
                        if (reportLossless != null)
                        {
                            foreach (ReaderProperty reportProperty in reportLossless.Properties)
                            {
                                switch (reportProperty.Name)
                                {
                                    case "parameter":
                                        if (reportProperty.Value is ReaderElement)
                                        {
                                            this.sheet.ReportParameter = ((ReaderElement)reportProperty.Value).ToString();
                                        }
                                        break;
                                    case "reportName":
                                        this.sheet.ReportName = reportProperty.StringValue;
                                        break;
                                    case "renderMode":
                                        // Parsed by name ignoring case; a name that is not an
                                        // AxisInfo member makes Enum.Parse throw.
                                        this.sheet.ReportRenderMode = (AxisInfo)Enum.Parse(typeof(AxisInfo), reportProperty.StringValue, true);
                                        break;
                                    case "parameterUI":
                                        if (reportProperty.Value is ReaderElement)
                                        {
                                            this.sheet.ReportParameterUI = ((ReaderElement)reportProperty.Value).ToString();
                                        }
                                        break;
                                    case "printAllPages":
                                        this.sheet.ReportPrintAllPages = ExtValueReader.ToBoolean(reportProperty.Value);
                                        break;
                                    case "showHiddenRowCol":
                                        this.sheet.ReportShowHiddenRowColumn = ExtValueReader.ToBoolean(reportProperty.Value);
                                        break;
                                    case "hiddenRowColStyle":
                                        // Goes to the shared view settings rather than the sheet;
                                        // Complete later copies it into the sheet info entry.
                                        this.viewSettings.HiddenRowColumnStyle = Convert.ToInt32(reportProperty.Value);
                                        break;
                                }
                            }
                        }
                        break;
                    }
                case "showRowOutline":
                    if (!base.Context.Options.IncludeStyles)
                    {
                        return;
                    }
                    this.sheet.ShowRowOutline = reader.ReadBoolean();
                    break;
                case "showColumnOutline":
                    if (!base.Context.Options.IncludeStyles)
                    {
                        return;
                    }
                    this.sheet.ShowColumnOutline = reader.ReadBoolean();
                    break;
                case "selectionPolicy":
                    // The integer is cast straight to the enum, so a number with no named member
                    // is stored as is.
                    this.sheet.Selection.Policy = (SelectionMode2)reader.ReadInt32();
                    break;
                case "selectionUnit":
                    this.sheet.Selection.Unit = (SelectionUnit)reader.ReadInt32();
                    break;
                case "frozenlineColor":
                    if (!base.Context.Options.IncludeStyles)
                    {
                        return;
                    }
                    // The color string is parsed, then resolved against the workbook's data before
                    // being set.
                    this.sheet.SheetView.FrozenLineColor = this.sheet.BookData.ResolveColor(ColorParser.Parse(reader.ReadString()));
                    break;
                case "backgroundImage":
                    {
                        // Builds a fresh settings object from the element's fields and replaces
                        // the sheet's Settings with it; a value that is not an element leaves
                        // Settings untouched.
                        ReaderElement backgroundElement = reader.ReadElement() as ReaderElement;
                        if (backgroundElement == null)
                        {
                            return;
                        }
                        ChartInfo backgroundImage = new ChartInfo();
                        foreach (ReaderProperty imageProperty in backgroundElement.Properties)
                        {
                            string imageName = imageProperty.Name;
                            if (!(imageName == "layout"))
                            {
                                if (imageName == "paintOrder")
                                {
                                    backgroundImage.PaintOrder = PaintOrderParser.Parse(imageProperty.StringValue);
                                }
                                else if (imageName == "fitScreenDPI")
                                {
                                    backgroundImage.FitScreenDpi = new bool?(ExtValueReader.ToBoolean(imageProperty.Value));
                                }
                                else if (imageName == "src")
                                {
                                    backgroundImage.SetSource(imageProperty.StringValue);
                                }
                            }
                            else
                            {
                                // layout is parsed as a PaintLayout name, ignoring case; an
                                // unknown name makes Enum.Parse throw.
                                backgroundImage.Layout = new PaintLayout?((PaintLayout)Enum.Parse(typeof(PaintLayout), imageProperty.StringValue, true));
                            }
                        }
                        this.sheet.Settings = backgroundImage;
                        break;
                    }
                case "rowHeaderColCount":
                    this.sheet.RowHeaderColumnCount = new int?(reader.ReadInt32());
                    break;
                case "colHeaderRowCount":
                    this.sheet.ColumnHeaderRowCount = new int?(reader.ReadInt32());
                    break;
                case "autoGenerateColumns":
                    this.sheet.AutoGenerateColumns = reader.ReadBoolean();
                    break;
                case "frozenTrailingRowCount":
                    if (!base.Context.Options.IncludeStyles)
                    {
                        return;
                    }
                    this.sheet.SheetView.FrozenTrailingRowCount = reader.ReadInt32();
                    break;
                case "frozenTrailingColCount":
                    if (!base.Context.Options.IncludeStyles)
                    {
                        return;
                    }
                    this.sheet.SheetView.FrozenTrailingColumnCount = reader.ReadInt32();
                    break;
                case "frozenTrailingRowStickToEdge":
                    if (!base.Context.Options.IncludeStyles)
                    {
                        return;
                    }
                    this.sheet.SheetView.FrozenTrailingRowStickToEdge = reader.ReadBoolean();
                    break;
                case "frozenTrailingColumnStickToEdge":
                    if (!base.Context.Options.IncludeStyles)
                    {
                        return;
                    }
                    this.sheet.SheetView.FrozenTrailingColumnStickToEdge = reader.ReadBoolean();
                    break;
            }
        }

        /// <summary>
        /// Parses an object of named attachments. The reader must sit on the object's start, with
        /// one Read made first if it has not started. Depth is recorded there and entries are read
        /// up to the matching end; if the stream ran out first, the depth no longer matches and a
        /// FormatException is thrown. Example: {"a":{"name":"x"}} yields one entry,
        /// Attachments["a"], with Name "x".
        /// </summary>
        private static JsonObjectData ReadAttachments(JsonReader reader, UnknownPropertyCollector collector)
        {
            if (reader.GetTokenType() == JsonTokenType.None)
            {
                reader.Read();
            }
            if (reader.GetTokenType() != JsonTokenType.StartObject)
            {
                throw new FormatException($"Error reading JObject from JsonReader. Current JsonReader item is not an object: {reader.GetTokenType()}");
            }
            JsonObjectData attachments = new JsonObjectData();
            int depth = reader.GetDepth();
            // Steps past the start token onto the first property or the closing brace.
            if (!reader.Read())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }
            WorksheetReader.ReadAttachmentEntries(reader, attachments, collector);
            if (reader.GetDepth() != depth)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }
            return attachments;
        }

        /// <summary>
        /// Loops over the object's members, leaving the reader on its closing EndObject. Each name
        /// is followed by a step to its value; null values add no entry, and a repeated name
        /// overwrites the earlier one because the indexer is used. Any token other than a name or
        /// the end throws.
        /// </summary>
        private static void ReadAttachmentEntries(JsonReader reader, JsonObjectData attachments, UnknownPropertyCollector collector)
        {
            do
            {
                switch (reader.GetTokenType())
                {
                    case JsonTokenType.PropertyName:
                    {
                        // The name is taken before Read moves the reader on to the value.
                        string text = (string)reader.GetValue();
                        if (!reader.Read())
                        {
                            throw new FormatException("Error reading from JsonReader.");
                        }
                        if (reader.GetTokenType() != JsonTokenType.Null)
                        {
                            // ReadAttachment leaves the reader on that value's EndObject, so the
                            // loop's next Read moves to the following member.
                            attachments.Attachments[text] = WorksheetReader.ReadAttachment(reader, collector);
                        }
                        break;
                    }
                    case JsonTokenType.EndObject:
                        return;
                    default:
                        throw new FormatException("Unexpected token while loading JObject.");
                }
            }
            while (reader.Read());
        }

        /// <summary>
        /// Same shape as ReadAttachments, one level down: expects the start of an attachment
        /// object, reads its fields, and checks the depth again so a truncated stream is reported
        /// instead of returning a half-filled attachment.
        /// </summary>
        private static AttachmentData ReadAttachment(JsonReader reader, UnknownPropertyCollector collector)
        {
            if (reader.GetTokenType() == JsonTokenType.None)
            {
                reader.Read();
            }
            if (reader.GetTokenType() != JsonTokenType.StartObject)
            {
                throw new FormatException($"Error reading JObject from JsonReader. Current JsonReader item is not an object: {reader.GetTokenType()}");
            }
            AttachmentData attachment = new AttachmentData();
            int depth = reader.GetDepth();
            if (!reader.Read())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }
            WorksheetReader.ReadAttachmentProperties(reader, attachment, collector);
            if (reader.GetDepth() != depth)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }
            return attachment;
        }

        /// <summary>
        /// Reads an attachment's fields until its EndObject. Only type, name and dataUrl are kept;
        /// other names go to the collector tagged SjsAttachment. A null value leaves the field
        /// unset, an object or array value throws, and any scalar is turned into a string, so
        /// "type": 3 gives Type "3".
        /// </summary>
        private static void ReadAttachmentProperties(JsonReader reader, AttachmentData attachment, UnknownPropertyCollector collector)
        {
            do
            {
                switch (reader.GetTokenType())
                {
                    case JsonTokenType.PropertyName:
                    {
                        string text = (string)reader.GetValue();
                        if (text != "type" && text != "name" && text != "dataUrl")
                        {
                            // continue in a do-while jumps to the loop condition, so the next Read
                            // runs straight after the collector returns.
                            collector.Collect("SjsAttachment", text, reader);
                            continue;
                        }
                        if (!reader.Read())
                        {
                            throw new FormatException("Error reading from JsonReader.");
                        }
                        if (reader.GetTokenType() == JsonTokenType.Null)
                        {
                            continue;
                        }
                        // Nested values are rejected, so each of the three fields ends up either a
                        // scalar's string form or unset.
                        if (reader.GetTokenType() == JsonTokenType.StartObject || reader.GetTokenType() == JsonTokenType.StartArray)
                        {
                            throw new FormatException($"Unexpected token type '{reader.GetTokenType()}'.");
                        }
                        string value = Convert.ToString(reader.GetValue());
                        if (text == "type")
                        {
                            attachment.Type = value;
                        }
                        else if (text == "name")
                        {
                            attachment.Name = value;
                        }
                        else
                        {
                            // Reached only for dataUrl, the one name left after the filter above.
                            attachment.DataUrl = value;
                        }
                        continue;
                    }
                    case JsonTokenType.EndObject:
                        return;
                    default:
                        throw new FormatException("Unexpected token while loading JObject.");
                }
            } while (reader.Read());
        }
    }
}
