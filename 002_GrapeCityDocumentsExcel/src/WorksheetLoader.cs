/*
 * Loads one worksheet from a JSON-based part. The constructor hands the shared load options to
 * this loader and registers two groups of readers, ChildReaders and JsonReaders. All of them get
 * the worksheet, and several also get collections owned here: the view state, cell indexes, table
 * part ids, hyperlinks and extension formats. ReadAttribute and ReadProperty set top-level sheet
 * values directly. Complete then uses what the readers gathered: it resolves hyperlinks and tables
 * against Relationships, merges and sorts conditional rules, files relationships by type into
 * per-worksheet lists in the context, and passes the style indexes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Forms;
using GrapeCity.Documents.Excel.Reader;
using System.IO;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
	internal class WorksheetLoader : JsonConverterBase
	{
		/// <summary>
		/// options becomes Context for this loader and is also set on most readers, so those
		/// readers share the same settings, differential formats and relationship maps.
		/// </summary>
		public WorksheetLoader(Worksheet2 worksheet, LoadOptions options, string partName)
		{
			this.worksheet = worksheet;
			this.partName = partName;
			base.Context = options;
			// Created before any reader is registered because DimensionReader, ColumnsReader and
			// SheetDataReader take this same instance; ReadProperty and Complete use it later.
			this.viewState = new DefaultSheetViewState();
			base.ChildReaders.Add(new DimensionReader(this.worksheet, this.viewState));
			base.ChildReaders.Add(new SheetViewsReader(this.worksheet, base.Context));
			base.ChildReaders.Add(new SheetPropertiesReader(this.worksheet, base.Context));
			base.ChildReaders.Add(new SheetFormatReader(this.worksheet));
			base.ChildReaders.Add(new ColumnsReader(this.worksheet, options, this.viewState));
			// cellIndexes is filled through this reader and handed to Context.CellIndexes in
			// Complete only if it ends up non-empty.
			base.ChildReaders.Add(new SheetDataReader(this.worksheet, this.cellIndexes, this.viewState)
			{
				Context = options
			});
			base.ChildReaders.Add(new SheetProtectionReader(this.worksheet));
			base.ChildReaders.Add(new ConditionalFormattingReader(this.worksheet, options.DifferentialFormats)
			{
				Context = options
			});
			base.ChildReaders.Add(new MergeCellsReader(this.worksheet));
			// Collects relationship ids of table parts; Complete matches them against
			// Relationships.
			base.ChildReaders.Add(new TablePartsReader(this.worksheet, this.tablePartIds));
			base.ChildReaders.Add(new DataValidationsReader(this.worksheet)
			{
				Context = base.Context
			});
			base.ChildReaders.Add(new AutoFilterReader(this.worksheet, options)
			{
				Context = options
			});
			// hyperlinks is keyed by relationship id; Complete resolves each key against
			// Relationships before adding the hyperlink to the sheet.
			base.ChildReaders.Add(new HyperlinksReader(this.worksheet, this.hyperlinks));
			base.ChildReaders.Add(new PrintOptionsReader(this.worksheet));
			base.ChildReaders.Add(new PageMarginsReader(this.worksheet));
			base.ChildReaders.Add(new PageSetupReader(this.worksheet));
			base.ChildReaders.Add(new HeaderFooterReader(this.worksheet));
			// Registered twice, the two instances differing only in the boolean argument.
			base.ChildReaders.Add(new PageBreaksReader(this.worksheet, true));
			base.ChildReaders.Add(new PageBreaksReader(this.worksheet, false));
			base.ChildReaders.Add(new IgnoredErrorsReader(this.worksheet));
			base.ChildReaders.Add(new SheetBackgroundReader(this.worksheet));
			// Formats collected here are keyed by rule Id and merged into the sheet's rules in
			// Complete.
			base.ChildReaders.Add(new ExtensionFormattingReader(this.worksheet, this.extensionFormats)
			{
				Context = options
			});
			base.ChildReaders.Add(new AlternateContentReader(this.worksheet));
			base.ChildReaders.Add(new DrawingReader(this.worksheet, null));
			// Defined names are read only when formulas are included in the load settings.
			if (options.Settings.IncludeFormulas)
			{
				this.JsonReaders.Add(new DefinedNamesReader
				{
					Context = options
				});
			}
			this.JsonReaders.Add(new ColInfosReader(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new RowInfosReader(this.worksheet));
			this.JsonReaders.Add(new FloatingObjectsReader(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new OutlineColumnReader(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new GridlineReader(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new CellStatesReader(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new AutoMergeReader(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new DefaultsReader(this.worksheet));
			this.JsonReaders.Add(new DateOccurringRulesReader(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new SparklineRulesReader(this.worksheet)
			{
				Context = options
			});
			// The theme reader is added only for the worksheet whose Index is 0.
			bool flag = worksheet.Index == 0;
			if (flag)
			{
				this.JsonReaders.Add(new ThemeReader(this.worksheet)
				{
					Context = options
				});
			}
			this.JsonReaders.Add(new ShapeCollectionOptionReader(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new DefaultStyleReader2(this.worksheet)
			{
				Context = options
			});
			this.JsonReaders.Add(new DefaultDataReader(this.worksheet)
			{
				Context = options
			});
		}

		/// <summary>
		/// Only the attribute named order is handled, and it sets SheetIndex; other attributes are
		/// ignored here.
		/// </summary>
		public override void ReadAttribute(JsonReader2 reader)
		{
			bool flag = reader.GetValue() as string == "order";
			if (flag)
			{
				this.worksheet.SheetIndex = reader.ReadInt32();
			}
		}

		/// <summary>
		/// Runs its steps in a fixed order: hyperlinks, conditional rules (merge, then sort), table
		/// and other relationships, styles, and cell indexes. The sort comes after the merge so
		/// that appended extension rules are ordered too.
		/// </summary>
		public override void Complete()
		{
			foreach (KeyValuePair<string, Hyperlink2> keyValuePair in this.hyperlinks)
			{
				// Target stays null when no relationship has the hyperlink's key as Id. For
				// example, a hyperlink keyed rId5 with no rId5 relationship is parsed with a null
				// target.
				string item = null;
				Relationship relationship = base.Relationships.Find((Relationship candidate) => candidate.Id == keyValuePair.Key);
				bool flag = relationship != null;
				if (flag)
				{
					item = relationship.Target;
				}
				Hyperlink2.ParseAddress(keyValuePair.Value, item);
				this.worksheet.Names.Items.Add(keyValuePair.Value);
			}
			bool flag2 = this.extensionFormats.Count > 0;
			if (flag2)
			{
				foreach (ConditionalFormat2 rule in this.worksheet.PivotTables.Rules)
				{
					// A DataBar rule whose Id also appears among the extension formats takes the
					// extension copy's settings; the extension object itself is not added to
					// Rules.
					bool flag3 = rule.RuleType == ConditionalRuleType.DataBar && this.extensionFormats.ContainsKey(rule.Id);
					if (flag3)
					{
						DataBarFormat target = rule as DataBarFormat;
						DataBarFormat source = this.extensionFormats[rule.Id] as DataBarFormat;
						target.MinLength = source.MinLength;
						target.MaxLength = source.MaxLength;
						target.ShowBorder = source.ShowBorder;
						target.GradientFill = source.GradientFill;
						target.Direction = source.Direction;
						target.NegativeBarColorSameAsPositive = source.NegativeBarColorSameAsPositive;
						target.NegativeBarBorderColorSameAsPositive = source.NegativeBarBorderColorSameAsPositive;
						target.AxisPosition = source.AxisPosition;
						target.BorderColor = source.BorderColor;
						target.NegativeFillColor = source.NegativeFillColor;
						target.NegativeBorderColor = source.NegativeBorderColor;
						target.AxisColor = source.AxisColor;
						target.BarFillColor = source.BarFillColor;
						// ExtensionItems is replaced only when the source has items, so an empty
						// source list leaves the target's items as they were.
						bool flag4 = source.ExtensionItems.Count > 0;
						if (flag4)
						{
							target.ExtensionItems = source.ExtensionItems;
						}
					}
				}
				// Extension formats of any other type are new rules and are appended, while
				// DataBar ones were only merged above. A DataBar extension that matched no rule is
				// therefore dropped.
				foreach (ConditionalFormat2 rule2 in this.extensionFormats.Values)
				{
					bool flag5 = rule2.RuleType != ConditionalRuleType.DataBar;
					if (flag5)
					{
						this.worksheet.PivotTables.Rules.Add(rule2);
					}
				}
			}
			// Rules are rebuilt in ascending Priority; for example, priorities 3, 1, 2 are
			// re-added as 1, 2, 3. The comparer never returns 0, so equal priorities have no
			// defined relative order.
			bool flag6 = this.worksheet.PivotTables.Rules.Count > 0;
			if (flag6)
			{
				List<ConditionalFormat2> list = new List<ConditionalFormat2>();
				list.AddRange(this.worksheet.PivotTables.Rules);
				this.worksheet.PivotTables.Rules.Clear();
				list.Sort((ConditionalFormat2 first, ConditionalFormat2 second) => (first.Priority < second.Priority) ? -1 : 1);
				foreach (ConditionalFormat2 item2 in list)
				{
					this.worksheet.PivotTables.Rules.Add(item2);
				}
			}
			// Each table part id adds every relationship with that Id to this sheet's list in
			// Context.TableRelationships, creating the list on the first match; an id listed twice
			// adds its relationship twice.
			foreach (string text in this.tablePartIds)
			{
				foreach (Relationship relationship2 in base.Relationships)
				{
					bool flag7 = text == relationship2.Id;
					if (flag7)
					{
						List<Relationship> list3 = null;
						bool flag8 = !base.Context.TableRelationships.TryGetValue(this.worksheet, out list3);
						if (flag8)
						{
							list3 = new List<Relationship>();
							base.Context.TableRelationships.Add(this.worksheet, list3);
						}
						list3.Add(relationship2);
					}
				}
			}
			// Files each relationship by Type into this worksheet's list in the matching Context
			// map, creating the list when the sheet has none yet; types not named here are
			// skipped.
			foreach (Relationship relationship3 in base.Relationships)
			{
				bool flag9 = relationship3.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing";
				if (flag9)
				{
					List<Relationship> list5 = null;
					bool flag10 = !base.Context.DrawingRelationships.TryGetValue(this.worksheet, out list5);
					if (flag10)
					{
						list5 = new List<Relationship>();
						base.Context.DrawingRelationships.Add(this.worksheet, list5);
					}
					list5.Add(relationship3);
				}
				else
				{
					bool flag11 = relationship3.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing";
					if (flag11)
					{
						List<Relationship> list7 = null;
						bool flag12 = !base.Context.VmlDrawingRelationships.TryGetValue(this.worksheet, out list7);
						if (flag12)
						{
							list7 = new List<Relationship>();
							base.Context.VmlDrawingRelationships.Add(this.worksheet, list7);
						}
						list7.Add(relationship3);
					}
					else
					{
						bool flag13 = relationship3.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments";
						if (flag13)
						{
							List<Relationship> list9 = null;
							bool flag14 = !base.Context.CommentRelationships.TryGetValue(this.worksheet, out list9);
							if (flag14)
							{
								list9 = new List<Relationship>();
								base.Context.CommentRelationships.Add(this.worksheet, list9);
							}
							list9.Add(relationship3);
						}
						else
						{
							// Only this type is compared ignoring case; the others need an exact
							// match.
							bool flag15 = string.Equals(relationship3.Type, "http://schemas.microsoft.com/office/2017/10/relationships/threadedComment", StringComparison.OrdinalIgnoreCase);
							if (flag15)
							{
								List<Relationship> list11 = null;
								bool flag16 = !base.Context.ThreadedCommentRelationships.TryGetValue(this.worksheet, out list11);
								if (flag16)
								{
									list11 = new List<Relationship>();
									base.Context.ThreadedCommentRelationships.Add(this.worksheet, list11);
								}
								list11.Add(relationship3);
							}
							else
							{
								bool flag17 = relationship3.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/ctrlProp";
								if (flag17)
								{
									// Control properties are looked up by the file name of the
									// target, so they must already be in Context.ControlProperties
									// when this runs; otherwise loading fails with
									// FormatException.
									string text2 = JsonHelper.GetFileName(relationship3.Target);
									FormControlState item3;
									bool flag18 = base.Context.ControlProperties.TryGetValue(text2, out item3);
									if (flag18)
									{
										// The state is registered both in order and by
										// relationship Id.
										this.worksheet.Extents.Controls.Add(item3);
										this.worksheet.Extents.ControlsById.Add(relationship3.Id, item3);
									}
									else
									{
										throw new FormatException("Internal error: control properties were not read before reading worksheet. This error could happen when the sjs file was not written in standard format.");
									}
								}
								else
								{
									bool flag19 = relationship3.Type == "http://schemas.microsoft.com/office/2007/relationships/slicer";
									if (flag19)
									{
										List<Relationship> list13 = null;
										bool flag20 = !base.Context.SlicerRelationships.TryGetValue(this.worksheet, out list13);
										if (flag20)
										{
											list13 = new List<Relationship>();
											base.Context.SlicerRelationships.Add(this.worksheet, list13);
										}
										list13.Add(relationship3);
									}
									else
									{
										bool flag21 = relationship3.Type == "http://schemas.microsoft.com/office/2011/relationships/timeline";
										if (flag21)
										{
											List<Relationship> list15 = null;
											bool flag22 = !base.Context.TimelineRelationships.TryGetValue(this.worksheet, out list15);
											if (flag22)
											{
												list15 = new List<Relationship>();
												base.Context.TimelineRelationships.Add(this.worksheet, list15);
											}
											list15.Add(relationship3);
										}
									}
								}
							}
						}
					}
				}
			}
			// The default, header and hidden row or column style indexes collected during reading
			// go to this sheet's style builder before its end-of-load step (dn) runs.
			StyleContext styleContext = base.Context.StyleContexts.GetOrAddEntry(this.worksheet.Name);
			styleContext.Builder.DefaultStyleIndex = this.viewState.DefaultStyleIndex;
			styleContext.Builder.RowHeaderStyleIndex = this.viewState.RowHeaderStyleIndex;
			styleContext.Builder.ColumnHeaderStyleIndex = this.viewState.ColumnHeaderStyleIndex;
			styleContext.Builder.HiddenRowColumnStyleIndex = this.viewState.HiddenRowColumnStyleIndex;
			this.worksheet.ApplyLoadedStyles(this.viewState);
			this.worksheet.dn();
			// Sheets without cell indexes get no entry in Context.CellIndexes.
			bool flag23 = !this.cellIndexes.IsEmpty;
			if (flag23)
			{
				base.Context.CellIndexes.Add(this.worksheet, this.cellIndexes);
			}
		}

		/// <summary>
		/// Each case reads its own value from the reader. A null name, or a name not listed here,
		/// returns without reading anything.
		/// </summary>
		public override void ReadProperty(JsonReader2 reader)
		{
			GrapeCity.Documents.Excel.Reader.JsonObject reportOptions;
			JObjectNode fieldAttachment;
			List<AttachmentEntry> source;
			string text = reader.GetPropertyName();
			if (text == null)
			{
				return;
			}
			switch (text)
			{
			case "tag":
				this.worksheet.Tag = JsonHelper.ReadTag(reader);
				return;
			case "type":
				this.worksheet.ReadOrder = reader.ReadInt32();
				return;
			case "gantt":
				// gantt, addition, dataRanges and templateLossless are kept as raw values in
				// ExtraProperties under their own names and are not interpreted here.
				this.worksheet.ExtraProperties.Add("gantt", JsonHelper.ReadValue(reader));
				return;
			case "addition":
				this.worksheet.ExtraProperties.Add("addition", JsonHelper.ReadValue(reader));
				return;
			case "sheetType":
				this.worksheet.OutlineLevel = reader.ReadInt32();
				return;
			case "dataRanges":
				this.worksheet.ExtraProperties.Add("dataRanges", JsonHelper.ReadValue(reader));
				return;
			case "stateRules":
				// The third argument is true when styles are excluded from the load.
				StateRulesSerializer.ReadRules(this.worksheet, reader, !base.Context.Settings.IncludeStyles);
				return;
			case "templateLossless":
				this.worksheet.ExtraProperties.Add("templateLossless", JsonHelper.ReadValue(reader));
				return;
			case "frozenlineColor":
				// Here and in the other IncludeStyles checks below, this method neither reads the
				// value nor assigns it when styles are not loaded.
				if (base.Context.Settings.IncludeStyles)
				{
					// The string is parsed into a color first and then passed through the book's
					// GetColorValue before it is stored.
					this.worksheet.SheetView.FrozenLineColor = this.worksheet.Book.Events.GetColorValue(StyleConverter3.ParseColor(reader.ReadString()));
				}
				return;
			case "rowHeaderData":
				this.worksheet.TextOption1 = JsonHelper.ReadValueText(reader);
				return;
			case "colHeaderData":
				this.worksheet.TextOption2 = JsonHelper.ReadValueText(reader);
				return;
			case "rowHeaderSpan":
				this.worksheet.TextOption3 = JsonHelper.ReadValueText(reader);
				return;
			case "colHeaderSpan":
				this.worksheet.TextOption4 = JsonHelper.ReadValueText(reader);
				return;
			case "rowHeaderColCount":
				// Stored as nullable so a sheet without this property keeps null.
				this.worksheet.IntOption1 = new int?(reader.ReadInt32());
				return;
			case "colHeaderRowCount":
				this.worksheet.IntOption2 = new int?(reader.ReadInt32());
				return;
			case "rowHeaderColInfos":
				this.worksheet.TextOption5 = JsonHelper.ReadValueText(reader);
				return;
			case "colHeaderRowInfos":
				this.worksheet.TextOption6 = JsonHelper.ReadValueText(reader);
				return;
			case "frozenTrailingRowCount":
				if (base.Context.Settings.IncludeStyles)
				{
					this.worksheet.SheetView.FrozenTrailingRowCount = reader.ReadInt32();
				}
				return;
			case "frozenTrailingColCount":
				if (base.Context.Settings.IncludeStyles)
				{
					this.worksheet.SheetView.FrozenTrailingColumnCount = reader.ReadInt32();
				}
				return;
			case "frozenTrailingRowStickToEdge":
				if (base.Context.Settings.IncludeStyles)
				{
					this.worksheet.SheetView.FrozenTrailingRowStickToEdge = reader.ReadBoolean();
				}
				return;
			case "frozenTrailingColumnStickToEdge":
				if (base.Context.Settings.IncludeStyles)
				{
					this.worksheet.SheetView.FrozenTrailingColumnStickToEdge = reader.ReadBoolean();
				}
				return;
			case "showRowOutline":
				if (base.Context.Settings.IncludeStyles)
				{
					this.worksheet.ShowRowOutline = reader.ReadBoolean();
				}
				return;
			case "showColumnOutline":
				if (base.Context.Settings.IncludeStyles)
				{
					this.worksheet.ShowColumnOutline = reader.ReadBoolean();
				}
				return;
			case "selectionPolicy":
				// The number is cast straight to the enum, and the same holds for selectionUnit.
				this.worksheet.Selection.RangeType = (SelectionType)reader.ReadInt32();
				return;
			case "selectionUnit":
				this.worksheet.Selection.Scope = (CellScope)reader.ReadInt32();
				return;
			case "autoGenerateColumns":
				this.worksheet.AutoGenerateColumns = reader.ReadBoolean();
				return;
			case "sheetOptions":
			{
				// The whole object is read at once; anything that is not a JsonObject ends the
				// property with nothing set.
				GrapeCity.Documents.Excel.Reader.JsonObject sheetOptions = reader.ReadJsonObject() as GrapeCity.Documents.Excel.Reader.JsonObject;
				bool flag27 = sheetOptions == null;
				if (flag27)
				{
					return;
				}
				foreach (GrapeCity.Documents.Excel.Reader.PropertyEntry entry in sheetOptions.Entries)
				{
					switch (entry.Name)
					{
					// Only left and top are read, each parsed with the invariant culture, so a
					// value like 12.5 is read the same under any current culture; other keys are
					// ignored.
					case "sheetAreaOffset":
					{
						GrapeCity.Documents.Excel.Reader.JsonObject offset = entry.Value as GrapeCity.Documents.Excel.Reader.JsonObject;
						bool flag29 = offset == null;
						if (!flag29)
						{
							foreach (GrapeCity.Documents.Excel.Reader.PropertyEntry offsetEntry in offset.Entries)
							{
								string side = offsetEntry.Name;
								if (!(side == "left"))
								{
									bool flag30 = side == "top";
									if (flag30)
									{
										this.worksheet.DoubleOption2 = new double?(Convert.ToDouble(offsetEntry.Value, CultureInfo.InvariantCulture));
									}
								}
								else
								{
									this.worksheet.DoubleOption1 = new double?(Convert.ToDouble(offsetEntry.Value, CultureInfo.InvariantCulture));
								}
							}
						}
						break;
					}
					case "selectionBackColor":
						this.worksheet.TextOption7 = entry.AsString;
						break;
					case "selectionBorderColor":
						this.worksheet.TextOption8 = entry.AsString;
						break;
					case "rowHeaderAutoText":
						// The auto-text settings map to IntOption3 and IntOption5, and their index
						// settings to IntOption4 and IntOption6.
						this.worksheet.IntOption3 = new int?(Convert.ToInt32(entry.Value));
						break;
					case "colHeaderAutoText":
						this.worksheet.IntOption5 = new int?(Convert.ToInt32(entry.Value));
						break;
					case "rowHeaderAutoTextIndex":
						this.worksheet.IntOption4 = new int?(Convert.ToInt32(entry.Value));
						break;
					case "colHeaderAutoTextIndex":
						this.worksheet.IntOption6 = new int?(Convert.ToInt32(entry.Value));
						break;
					case "rowHeaderVisible":
						this.worksheet.SheetView.ShowRowHeaders = JsonHelper.ToBoolean(entry.Value);
						break;
					case "colHeaderVisible":
						this.worksheet.SheetView.ShowColumnHeaders = JsonHelper.ToBoolean(entry.Value);
						break;
					}
				}
				// These two entries are removed after being copied to TextOption7 and TextOption8.
				// The object kept in ExtraProperties holds every other option, including those
				// also applied above.
				sheetOptions.Entries.Remove("selectionBackColor");
				sheetOptions.Entries.Remove("selectionBorderColor");
				this.worksheet.ExtraProperties.Add("sheetOptions", sheetOptions);
				return;
			}
			case "backgroundImage":
			{
				// A missing or non-object value leaves imageData unchanged.
				GrapeCity.Documents.Excel.Reader.JsonObject backgroundImage = reader.ReadJsonObject() as GrapeCity.Documents.Excel.Reader.JsonObject;
				bool flag40 = backgroundImage == null;
				if (flag40)
				{
					return;
				}
				// Entries are applied in the order they appear and unknown names are ignored; the
				// ImageData is stored even if no entry matched.
				ImageData imageData = new ImageData();
				foreach (GrapeCity.Documents.Excel.Reader.PropertyEntry entry in backgroundImage.Entries)
				{
					string name = entry.Name;
					if (!(name == "layout"))
					{
						if (!(name == "fitScreenDPI"))
						{
							if (name == "src")
							{
								imageData.ParseDataUrl(entry.AsString);
							}
						}
						else
						{
							imageData.HasAlpha = new bool?(JsonHelper.ToBoolean(entry.Value));
						}
					}
					else
					{
						// The layout name is matched ignoring case, and Enum.Parse throws for a
						// name that is not a RepeatMode member.
						imageData.Kind = new RepeatMode?((RepeatMode)Enum.Parse(typeof(RepeatMode), entry.AsString, true));
					}
				}
				this.worksheet.imageData = imageData;
				return;
			}
			case "reportLossless":
				// As with sheetOptions, a value that is not an object ends the property with
				// nothing set.
				reportOptions = reader.ReadJsonObject() as GrapeCity.Documents.Excel.Reader.JsonObject;
				if (reportOptions == null)
				{
					return;
				}
				foreach (GrapeCity.Documents.Excel.Reader.PropertyEntry entry in reportOptions.Entries)
				{
					switch (entry.Name)
					{
					case "parameter":
						// parameter and parameterUI are stored as JSON text only when they are
						// objects; values of other kinds are skipped.
						if (entry.Value is GrapeCity.Documents.Excel.Reader.JsonObject)
						{
							this.worksheet.TextOption11 = (entry.Value as GrapeCity.Documents.Excel.Reader.JsonObject).ToString();
						}
						break;
					case "reportName":
						this.worksheet.DisplayPrefix = entry.AsString;
						break;
					case "renderMode":
						// Parsed by name, ignoring case, into CalcState; an unknown name throws.
						this.worksheet.CalcState = (DisplayMode)Enum.Parse(typeof(DisplayMode), entry.AsString, true);
						break;
					case "parameterUI":
						if (entry.Value is GrapeCity.Documents.Excel.Reader.JsonObject)
						{
							this.worksheet.TextOption12 = (entry.Value as GrapeCity.Documents.Excel.Reader.JsonObject).ToString();
						}
						break;
					case "printAllPages":
						this.worksheet.IsDirty = JsonHelper.ToBoolean(entry.Value);
						break;
					case "showHiddenRowCol":
						this.worksheet.IsLoading = JsonHelper.ToBoolean(entry.Value);
						break;
					case "hiddenRowColStyle":
						// Kept in the view state so that Complete can pass it to the style builder
						// as HiddenRowColumnStyleIndex.
						this.viewState.HiddenRowColumnStyleIndex = Convert.ToInt32(entry.Value);
						break;
					}
				}
				return;
			case "attachments":
			{
				// Moves onto the value token that ReadAttachmentNode expects; running out of input
				// here is reported as truncation.
				bool flag50 = !reader.Read();
				if (flag50)
				{
					throw new FormatException("Error reading from JsonReader. File was truncated.");
				}
				// The node is always parsed, which consumes the value. If no attachment group
				// exists for this part, the node is then discarded.
				fieldAttachment = WorksheetLoader.ReadAttachmentNode(reader, new ChartReadContext());
				bool flag51 = base.Context.AttachmentGroups.TryGetValue(this.partName, out source);
				if (!flag51)
				{
					return;
				}
				// Maps each attachment's Name to its Data; ToDictionary throws if two attachments
				// share a Name.
				Dictionary<string, byte[]> attachments = (from attachment in source
				select new
				{
					attachment.Name,
					attachment.Data
				}).ToDictionary(item => item.Name, item => item.Data);
				fieldAttachment.Apply(this.worksheet.Alignments, base.Context.DocumentParts, attachments);
				return;
			}
			}
		}

		/// <summary>
		/// Reads one JSON object into a JObjectNode. It skips an initial None token, requires
		/// StartObject, and records that depth before stepping inside. After the properties are
		/// read, the reader must sit at the same depth, on the matching EndObject, or loading
		/// fails.
		/// </summary>
		private static JObjectNode ReadAttachmentNode(JsonReader2 reader, ChartReadContext context)
		{
			bool flag = reader.GetTokenType() == JsonToken2.None;
			if (flag)
			{
				reader.Read();
			}
			bool flag2 = reader.GetTokenType() != JsonToken2.StartObject;
			if (flag2)
			{
				throw new FormatException(string.Format("Error reading JObject from JsonReader. Current JsonReader item is not an object: {0}", reader.GetTokenType()));
			}
			JObjectNode node = new JObjectNode();
			int depth = reader.GetDepth();
			bool flag3 = !reader.Read();
			if (flag3)
			{
				throw new FormatException("Error reading from JsonReader. File was truncated.");
			}
			WorksheetLoader.ReadAttachmentNodeProperties(reader, node, context);
			bool flag4 = reader.GetDepth() != depth;
			if (flag4)
			{
				throw new FormatException("Unexpected end of content while loading.");
			}
			return node;
		}

		/// <summary>
		/// Loops over name-value pairs until EndObject. A null value leaves the name out of
		/// Properties, and any token other than a property name or EndObject throws.
		/// </summary>
		private static void ReadAttachmentNodeProperties(JsonReader2 reader, JObjectNode node, ChartReadContext context)
		{
			do
			{
				switch (reader.GetTokenType())
				{
				case JsonToken2.PropertyName:
					string text = (string)reader.GetValue();
					if (!reader.Read())
					{
						throw new FormatException("Error reading from JsonReader.");
					}
					if (reader.GetTokenType() != JsonToken2.Null)
					{
						node.Properties[text] = WorksheetLoader.ReadAttachmentData(reader, context);
					}
					break;
				case JsonToken2.EndObject:
					return;
				default:
					throw new FormatException("Unexpected token while loading JObject.");
				}
			}
			while (reader.Read());
		}

		/// <summary>
		/// Same framing as ReadAttachmentNode, applied to one attachment object: the start token,
		/// the depth check and the errors match.
		/// </summary>
		private static AttachmentData2 ReadAttachmentData(JsonReader2 reader, ChartReadContext context)
		{
			bool flag = reader.GetTokenType() == JsonToken2.None;
			if (flag)
			{
				reader.Read();
			}
			bool flag2 = reader.GetTokenType() != JsonToken2.StartObject;
			if (flag2)
			{
				throw new FormatException(string.Format("Error reading JObject from JsonReader. Current JsonReader item is not an object: {0}", reader.GetTokenType()));
			}
			AttachmentData2 data = new AttachmentData2();
			int depth = reader.GetDepth();
			bool flag3 = !reader.Read();
			if (flag3)
			{
				throw new FormatException("Error reading from JsonReader. File was truncated.");
			}
			WorksheetLoader.ReadAttachmentDataProperties(reader, data, context);
			bool flag4 = reader.GetDepth() != depth;
			if (flag4)
			{
				throw new FormatException("Unexpected end of content while loading.");
			}
			return data;
		}

		/// <summary>
		/// type, name and dataUrl accept only scalar values, which are converted to strings. An
		/// object or array throws, null leaves the field as it was, and any other name goes to the
		/// context's unknown-property handler under SjsAttachment.
		/// </summary>
		private static void ReadAttachmentDataProperties(JsonReader2 reader, AttachmentData2 data, ChartReadContext context)
		{
			do
			{
				switch (reader.GetTokenType())
				{
				case JsonToken2.PropertyName:
					string propertyName = (string)reader.GetValue();
					switch (propertyName)
					{
					case "type":
						if (!reader.Read())
						{
							throw new FormatException("Error reading from JsonReader.");
						}
						if (reader.GetTokenType() != JsonToken2.Null)
						{
							if (reader.GetTokenType() == JsonToken2.StartObject || reader.GetTokenType() == JsonToken2.StartArray)
							{
								throw new FormatException(string.Format("Unexpected token type '{0}'.", reader.GetTokenType()));
							}
							data.Type = Convert.ToString(reader.GetValue());
						}
						break;
					case "name":
						if (!reader.Read())
						{
							throw new FormatException("Error reading from JsonReader.");
						}
						if (reader.GetTokenType() != JsonToken2.Null)
						{
							if (reader.GetTokenType() == JsonToken2.StartObject || reader.GetTokenType() == JsonToken2.StartArray)
							{
								throw new FormatException(string.Format("Unexpected token type '{0}'.", reader.GetTokenType()));
							}
							data.Name = Convert.ToString(reader.GetValue());
						}
						break;
					case "dataUrl":
						if (!reader.Read())
						{
							throw new FormatException("Error reading from JsonReader.");
						}
						if (reader.GetTokenType() != JsonToken2.Null)
						{
							if (reader.GetTokenType() == JsonToken2.StartObject || reader.GetTokenType() == JsonToken2.StartArray)
							{
								throw new FormatException(string.Format("Unexpected token type '{0}'.", reader.GetTokenType()));
							}
							data.DataUrl = Convert.ToString(reader.GetValue());
						}
						break;
					default:
						context.HandleUnknownProperty("SjsAttachment", propertyName, reader);
						break;
					}
					break;
				case JsonToken2.EndObject:
					return;
				default:
					throw new FormatException("Unexpected token while loading JObject.");
				}
			}
			while (reader.Read());
		}

		private readonly Worksheet2 worksheet;

		/// <summary>
		/// Key into Context.AttachmentGroups when the attachments property is read.
		/// </summary>
		private readonly string partName;

		/// <summary>
		/// Keyed by conditional rule Id. In Complete, DataBar entries only update matching rules,
		/// and all other entries are appended.
		/// </summary>
		private Dictionary<string, ConditionalFormat2> extensionFormats = new Dictionary<string, ConditionalFormat2>();

		private List<string> tablePartIds = new List<string>();

		/// <summary>
		/// Passed to SheetDataReader and registered in Context.CellIndexes only when non-empty.
		/// </summary>
		private RangeMap<string> cellIndexes = new RangeMap<string>();

		/// <summary>
		/// Shared with several readers and with ReadProperty; Complete hands its style indexes to
		/// the style builder and passes it to ApplyLoadedStyles.
		/// </summary>
		private readonly SheetViewState viewState;

		private Dictionary<string, Hyperlink2> hyperlinks = new Dictionary<string, Hyperlink2>();
	}
}
