/*
 * Converts a worksheet's slicers and timelines to and from JSON. WriteSlicers writes one array
 * with an object per slicer and then one per timeline. Each object carries the drawing's position,
 * built from column widths and row heights, plus its anchor cells, offsets, placement flags and
 * the element's own settings. ReadSlicers walks such an array and parses each object through
 * ReadSlicerData. It finds or creates a table slicer cache when none is named, then registers the
 * slicer or timeline with the sheet and stores its geometry in a PageSetupData list. RestoreSlicer
 * applies one object's JSON to an existing slicer and shape, and ReadStyle handles the style
 * value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
	internal class SlicerSerializer
	{
		/// <summary>
		/// JSON property names. The writers use these constants, but ReadSlicerData matches literal
		/// strings with the same text, so renaming a key here must be repeated in its switch.
		/// </summary>
		public const string NameKey = "name";
		private const string XKey = "x";
		private const string YKey = "y";
		private const string WidthKey = "width";
		private const string HeightKey = "height";
		private const string SourceNameKey = "sourceName";
		private const string NameInFormulaKey = "nameInFormula";
		private const string CaptionNameKey = "captionName";
		private const string ColumnCountKey = "columnCount";
		private const string ItemHeightKey = "itemHeight";
		private const string ShowHeaderKey = "showHeader";
		private const string SortStateKey = "sortState";
		private const string DisableResizingAndMovingKey = "disableResizingAndMoving";
		private const string ShowNoDataItemsKey = "showNoDataItems";
		private const string VisuallyNoDataItemsKey = "visuallyNoDataItems";
		private const string ShowNoDataItemsInLastKey = "showNoDataItemsInLast";
		private const string StyleKey = "style";
		private const string DynamicMoveKey = "dynamicMove";
		private const string DynamicSizeKey = "dynamicSize";
		private const string IsLockedKey = "isLocked";
		private const string FixedPositionKey = "fixedPosition";
		private const string TableNameKey = "tableName";
		private const string ColumnNameKey = "columnName";
		public const string WholeSlicerStyle = "wholeSlicerStyle";
		public const string HeaderStyle = "headerStyle";
		public const string SelectedItemWithDataStyle = "selectedItemWithDataStyle";
		public const string SelectedItemWithNoDataStyle = "selectedItemWithNoDataStyle";
		public const string UnSelectedItemWithDataStyle = "unSelectedItemWithDataStyle";
		public const string UnSelectedItemWithNoDataStyle = "unSelectedItemWithNoDataStyle";
		public const string HoveredSelectedItemWithDataStyle = "hoveredSelectedItemWithDataStyle";
		public const string HoveredSelectedItemWithNoDataStyle = "hoveredSelectedItemWithNoDataStyle";
		public const string HoveredUnSelectedItemWithDataStyle = "hoveredUnSelectedItemWithDataStyle";
		public const string HoveredUnSelectedItemWithNoDataStyle = "hoveredUnSelectedItemWithNoDataStyle";
		private const string ForeColorKey = "foreColor";

		/// <summary>
		/// Slicers are paired with caches by index, and timelines with timelineCaches the same way,
		/// so each cache list needs at least as many entries as its partner. All slicers come
		/// before all timelines in the one array; readers tell them apart by the "type" property.
		/// </summary>
		public void WriteSlicers(Worksheet2 sheet, SlicerList slicers, List<SlicerCache3> caches, ShapeList timelines, List<SlicerCache4> timelineCaches, JsonWriter2 writer, AnchorCollection<double> columnWidths,
			AnchorCollection<double> rowHeights)
		{
			writer.WriteStartArray();
			for (int i = 0; i < slicers.Count; i++)
			{
				WriteSlicer(sheet, slicers[i], caches[i], writer, columnWidths, rowHeights);
			}

			for (int i = 0; i < timelines.Count; i++)
			{
				// Each timeline entry must be a ShapeItem: the as-cast gives null otherwise, and
				// WriteTimeline then fails on timeline.Name.
				WriteTimeline(sheet, timelines[i] as ShapeItem, timelineCaches[i], writer, columnWidths, rowHeights);
			}

			writer.WriteEndArray();
		}

		/// <summary>
		/// Writes one object typed "timeline". The drawing shape is looked up by the timeline's
		/// name, so a shape with that exact name must exist. Timeline settings travel in
		/// ShapeItem's general properties: Label, Id, Visible, Selectable, Locked, Printable,
		/// LastModified, ZIndex and Comment. ReadSlicers reverses this same mapping.
		/// </summary>
		void WriteTimeline(Worksheet2 sheet, ShapeItem timeline, SlicerCache4 cache, JsonWriter2 writer, AnchorCollection<double> columnWidths, AnchorCollection<double> rowHeights)
		{
			IWorksheetDrawing iw = sheet.Tag2 as IWorksheetDrawing;
			writer.WriteStartObject();
			writer.WriteProperty(NameKey, timeline.Name);
			writer.WriteProperty("type", "timeline");
			ShapeFormat s = (ShapeFormat)iw.Shapes[timeline.Name];
			// x and y are the summed widths and heights up to the anchor's left and top edges;
			// width and height are differences of those sums. For example, left 48 and right 240
			// give width 192.
			double left = s.Inner.SumColumnWidthsToLeft(columnWidths);
			double right = s.Inner.SumColumnWidthsToRightEdge(columnWidths);
			double top = s.Inner.SumRowHeightsToTop(rowHeights);
			double bottom = s.Inner.SumRowHeightsToBottom(rowHeights);
			writer.WriteProperty(XKey, left);
			writer.WriteProperty(YKey, top);
			writer.WriteProperty(WidthKey, right - left);
			writer.WriteProperty(HeightKey, bottom - top);
			writer.WriteProperty("startRow", s.Inner.TopRow);
			writer.WriteProperty("startColumn", s.Inner.LeftColumn);
			writer.WriteProperty("endRow", s.Inner.BottomRow);
			writer.WriteProperty("endColumn", s.Inner.RightColumn);
			// Anchor offsets are held in pixels and written in points.
			writer.WriteProperty("startRowOffset", FontMetrics.PixelsToPoints(s.Inner.TopOffset));
			writer.WriteProperty("startColumnOffset", FontMetrics.PixelsToPoints(s.Inner.LeftOffset));
			writer.WriteProperty("endRowOffset", FontMetrics.PixelsToPoints(s.Inner.BottomOffset));
			writer.WriteProperty("endColumnOffset", FontMetrics.PixelsToPoints(s.Inner.RightOffset));
			// Any placement outside these three cases writes neither flag, so a reader keeps
			// SlicerData's defaults of true for both.
			switch (s.Inner.PlacementOption)
			{
				case Placement.MoveAndSize:
					writer.WriteProperty(DynamicMoveKey, true);
					writer.WriteProperty(DynamicSizeKey, true);
					break;
				case Placement.Move:
					writer.WriteProperty(DynamicMoveKey, true);
					writer.WriteProperty(DynamicSizeKey, false);
					break;
				case Placement.FreeFloating:
					writer.WriteProperty(DynamicMoveKey, false);
					writer.WriteProperty(DynamicSizeKey, false);
					break;
			}

			// The cache field name is written under both keys; on read only slicerCacheName
			// reaches the timeline, stored in its Tag.
			writer.WriteProperty(NameInFormulaKey, cache.FieldName);
			writer.WriteProperty("slicerCacheName", cache.FieldName);
			// The frame shape must be a TableSlicerShape. Its ShowFilterButton and ShowHeader
			// carry allowResize and allowMove, and on read they land in CenterVertically and
			// CenterHorizontally.
			TableSlicerShape onFrame = (TableSlicerShape)s.jx_;
			writer.WriteProperty("allowResize", onFrame.ShowFilterButton);
			writer.WriteProperty("allowMove", onFrame.ShowHeader);
			writer.WriteProperty("isVisible", onFrame.Visible);
			writer.WriteProperty(IsLockedKey, onFrame.Locked);
			writer.WriteProperty(CaptionNameKey, timeline.Label);
			// Id is shifted by one; ReadSlicers subtracts it again, so Id 0 is written as level 1.
			writer.WriteProperty("level", timeline.Id + 1);
			writer.WriteProperty(ShowHeaderKey, timeline.Visible);
			writer.WriteProperty("showHorizontalScrollbar", timeline.Selectable);
			writer.WriteProperty("showSelectionLabel", timeline.Locked);
			writer.WriteProperty("showTimeLevel", timeline.Printable);
			// scrollPosition is written only when a value exists, as UTC text with milliseconds
			// and a trailing Z. On read it goes back through DateTime.Parse with the invariant
			// culture.
			if (timeline.LastModified.HasValue)
			{
				writer.WriteProperty("scrollPosition", timeline.LastModified.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
			}
			// Like level, ZIndex is written plus one and read back minus one.
			writer.WriteProperty("selectionLevel", timeline.ZIndex + 1);
			writer.WriteProperty(StyleKey, timeline.Comment ?? "TimeSlicerStyleLight1");
			writer.WriteEndObject();
		}


		/// <summary>
		/// Writes one pivot or table slicer with the same geometry block as WriteTimeline. Flags
		/// are paired across names: slicer.IsLocked goes to isSelected, ShowHeader to multiSelect,
		/// and IsSelected to disableResizingAndMoving. ReadSlicers and RestoreSlicer mirror these
		/// pairings exactly, so both sides must change together.
		/// </summary>
		internal void WriteSlicer(Worksheet2 sheet, Slicer3 slicer, SlicerCache3 cache, JsonWriter2 writer, AnchorCollection<double> columnWidths, AnchorCollection<double> rowHeights)
		{
			IWorksheetDrawing iw = sheet.Tag2 as IWorksheetDrawing;
			writer.WriteStartObject();
			writer.WriteProperty(NameKey, slicer.Name);
			ShapeFormat s = (ShapeFormat)iw.Shapes[slicer.Name];
			double left = s.Inner.SumColumnWidthsToLeft(columnWidths);
			double right = s.Inner.SumColumnWidthsToRightEdge(columnWidths);
			double top = s.Inner.SumRowHeightsToTop(rowHeights);
			double bottom = s.Inner.SumRowHeightsToBottom(rowHeights);
			writer.WriteProperty(XKey, left);
			writer.WriteProperty(YKey, top);
			writer.WriteProperty(WidthKey, right - left);
			writer.WriteProperty(HeightKey, bottom - top);
			writer.WriteProperty("startRow", s.Inner.TopRow);
			writer.WriteProperty("startColumn", s.Inner.LeftColumn);
			writer.WriteProperty("endRow", s.Inner.BottomRow);
			writer.WriteProperty("endColumn", s.Inner.RightColumn);
			writer.WriteProperty("startRowOffset", FontMetrics.PixelsToPoints(s.Inner.TopOffset));
			writer.WriteProperty("startColumnOffset", FontMetrics.PixelsToPoints(s.Inner.LeftOffset));
			writer.WriteProperty("endRowOffset", FontMetrics.PixelsToPoints(s.Inner.BottomOffset));
			writer.WriteProperty("endColumnOffset", FontMetrics.PixelsToPoints(s.Inner.RightOffset));
			switch (s.Inner.PlacementOption)
			{
				case Placement.MoveAndSize:
					writer.WriteProperty(DynamicMoveKey, true);
					writer.WriteProperty(DynamicSizeKey, true);
					break;
				case Placement.Move:
					writer.WriteProperty(DynamicMoveKey, true);
					writer.WriteProperty(DynamicSizeKey, false);
					break;
				case Placement.FreeFloating:
					writer.WriteProperty(DynamicMoveKey, false);
					writer.WriteProperty(DynamicSizeKey, false);
					break;
			}

			writer.WriteProperty(NameInFormulaKey, cache.Name);
			writer.WriteProperty("slicerCacheName", cache.Name);
			SlicerShape onFrame = (SlicerShape)s.jx_;
			writer.WriteProperty("allowResize", onFrame.ShowFilterButton);
			writer.WriteProperty("allowMove", onFrame.ShowHeader);
			writer.WriteProperty("isVisible", onFrame.Visible);
			writer.WriteProperty("isSelected", slicer.IsLocked);
			writer.WriteProperty("multiSelect", slicer.ShowHeader);
			writer.WriteProperty(IsLockedKey, onFrame.Locked);
			writer.WriteProperty(DisableResizingAndMovingKey, slicer.IsSelected);
			// A cache without a Filter is reported as a pivot slicer; one with a Filter is a table
			// slicer.
			if (cache.Filter == null)
			{
				writer.WriteProperty("type", "pivot");
			}
			else
			{
				writer.WriteProperty("type", "table");
			}

			writer.WriteProperty(CaptionNameKey, slicer.Caption);
			// slicer.Level carries the column count.
			writer.WriteProperty(ColumnCountKey, slicer.Level);
			// slicer.Id holds the item height in EMU. It is converted to points, then through
			// PixelsToPoints, and 4 is subtracted, with 0 as the floor. A converted value of 25
			// gives 21, SlicerData's default; 3 would give 0. Readers add 4 back before converting
			// the other way.
			writer.WriteProperty(ItemHeightKey, Math.Max(0, FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(slicer.Id)) - 4));
			writer.WriteProperty(ShowHeaderKey, slicer.Visible);
			writer.WriteProperty(StyleKey, slicer.StyleName ?? "SlicerStyleLight1");
			writer.WriteEndObject();
		}

		/// <summary>
		/// Parses one JSON object into a SlicerData, starting with the reader on the object's
		/// start. Properties that are absent keep the defaults declared in SlicerData. Tokens of
		/// properties not listed below fall through and are stepped over by the loop. The style
		/// property is the exception: it is written onto the passed slicer, not the result.
		/// </summary>
		internal static SlicerData ReadSlicerData(JsonTokenReader reader, Slicer3 slicer, SpreadsheetDocument workbook)
		{
			var result = new SlicerData();
			var depth = reader.nz;
			while (reader.abq())
			{
				// Only an EndObject at the depth recorded on entry ends the object, so closing a
				// nested value does not stop the loop.
				if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
				{
					break;
				}

				if (reader.nw == JsonTokenType2.PropertyName)
				{
					string text = reader.nx as string;
					switch (text)
					{
						case "name":
						{
							result.Name = reader.abs();
							break;
						}

						case "x":
						{
							// The text value read by abs is converted with FormatContext.e; a
							// non-numeric string throws a FormatException.
							result.X = Convert.ToDouble(reader.abs(), FormatContext.e);
							break;
						}

						case "y":
						{
							result.Y = Convert.ToDouble(reader.abs(), FormatContext.e);
							break;
						}

						case "width":
						{
							result.Width = Convert.ToDouble(reader.abs(), FormatContext.e);
							break;
						}

						case "height":
						{
							result.Height = Convert.ToDouble(reader.abs(), FormatContext.e);
							break;
						}

						case "dynamicMove":
						{
							// A null value leaves the default of true in place.
							bool? flag = reader.abv();
							if (!flag.HasValue)
							{
								break;
							}

							result.DynamicMove = flag.Value;
							break;
						}

						case "dynamicSize":
						{
							bool? flag2 = reader.abv();
							if (!flag2.HasValue)
							{
								break;
							}

							result.DynamicSize = flag2.Value;
							break;
						}

						case "sourceName":
						{
							result.SourceName = reader.abs();
							break;
						}

						case "nameInFormula":
						{
							result.NameInFormula = reader.abs();
							break;
						}

						case "captionName":
						{
							result.CaptionName = reader.abs();
							break;
						}

						case "columnCount":
						{
							// Convert.ToInt32 is called without a culture; a null string gives 0.
							result.ColumnCount = Convert.ToInt32(reader.abs());
							break;
						}

						case "itemHeight":
						{
							// This case advances the reader itself and checks the raw token's
							// type, so both quoted and bare numbers are accepted.
							reader.abq();
							if (reader.ny == typeof(string))
							{
								result.ItemHeight = Convert.ToDouble(reader.nx, FormatContext.e);
							}
							else
							{
								result.ItemHeight = Convert.ToDouble(reader.nx, CultureInfo.InvariantCulture);
							}

							break;
						}

						case "showHeader":
						{
							result.ShowHeader = Convert.ToBoolean(reader.abs());
							break;
						}

						case "sortState":
						{
							// Only 1 and 2 set a sort order; any other number leaves SortOrder at
							// its default.
							switch (Convert.ToInt32(reader.abs()))
							{
								case 1:
								{
									result.SortOrder = SlicerSortOrder.Ascending;
									break;
								}

								case 2:
								{
									result.SortOrder = SlicerSortOrder.Descending;
									break;
								}
							}

							break;
						}

						case "style":
						{
							// ReadStyle consumes the value, whether a name or an object, and sets
							// slicer.StyleName; callers read the style back from the slicer they
							// passed in.
							ReadStyle(slicer, workbook, reader);
							break;
						}

						case "tableName":
						{
							result.TableName = reader.abs();
							break;
						}

						case "columnName":
						{
							result.ColumnName = reader.abs();
							break;
						}

						case "slicerCacheName":
						{
							result.SlicerCacheName = reader.abs();
							break;
						}

						case "isSelected":
						{
							// These boolean cases take .Value directly, so a null value throws
							// InvalidOperationException, unlike dynamicMove and dynamicSize.
							result.IsSelected = reader.abv().Value;
							break;
						}

						case "isVisible":
						{
							result.IsVisible = reader.abv().Value;
							break;
						}

						case "type":
						{
							result.SlicerType = reader.abs();
							break;
						}

						case "disableResizingAndMoving":
						{
							result.DisableResizingAndMoving = reader.abv().Value;
							break;
						}

						case "isLocked":
						{
							result.IsLocked = reader.abv().Value;
							break;
						}

						case "allowResize":
						{
							result.AllowResize = reader.abv().Value;
							break;
						}

						case "allowMove":
						{
							result.AllowMove = reader.abv().Value;
							break;
						}

						case "multiSelect":
						{
							result.MultiSelect = reader.abv().Value;
							break;
						}

						case "showNoDataItems":
						{
							result.ShowNoDataItems = reader.abv().Value;
							break;
						}

						case "showNoDataItemsInLast":
						{
							result.ShowNoDataItemsInLast = reader.abv().Value;
							break;
						}

						case "visuallyNoDataItems":
						{
							result.VisuallyNoDataItems = reader.abv().Value;
							break;
						}

						case "startRow":
						{
							// Anchor cells are read as integers through abr; the offsets below are
							// read through abu and cast to double.
							result.StartRow = reader.abr().Value;
							break;
						}

						case "startColumn":
						{
							result.StartColumn = reader.abr().Value;
							break;
						}

						case "endRow":
						{
							result.EndRow = reader.abr().Value;
							break;
						}

						case "endColumn":
						{
							result.EndColumn = reader.abr().Value;
							break;
						}

						case "startRowOffset":
						{
							result.StartRowOffset = (double)reader.abu().Value;
							break;
						}

						case "startColumnOffset":
						{
							result.StartColumnOffset = (double)reader.abu().Value;
							break;
						}

						case "endRowOffset":
						{
							result.EndRowOffset = (double)reader.abu().Value;
							break;
						}

						case "endColumnOffset":
						{
							result.EndColumnOffset = (double)reader.abu().Value;
							break;
						}

						case "level":
						{
							result.Level = reader.abr().Value;
							break;
						}

						case "showHorizontalScrollbar":
						{
							result.ShowHorizontalScrollbar = reader.abv().Value;
							break;
						}

						case "showSelectionLabel":
						{
							result.ShowSelectionLabel = reader.abv().Value;
							break;
						}

						case "showTimeLevel":
						{
							result.ShowTimeLevel = reader.abv().Value;
							break;
						}

						case "scrollPosition":
						{
							// A null scrollPosition leaves ScrollPosition null.
							var text2 = reader.abs();
							if (text2 == null)
							{
								break;
							}

							result.ScrollPosition = DateTime.Parse(text2, CultureInfo.InvariantCulture);
							break;
						}

						case "selectionLevel":
						{
							result.SelectionLevel = reader.abr().Value;
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Reads the slicers array with the reader on its start. Every object is parsed so that the
		/// reader moves past it, even when skip is true. Objects whose type is not pivot, table or
		/// timeline (compared without case) are dropped. Slicers are added to sheet.Outlines.qa and
		/// timelines to sheet.Merges.qj. Each kept element also adds a PageSetupData record that
		/// carries its name, style, cache and geometry.
		/// </summary>
		public void ReadSlicers(Worksheet2 sheet, JsonTokenReader reader, List<PageSetupData> results, bool skip)
		{
			var depth = reader.nz;
			while (reader.abq())
			{
				if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
				{
					break;
				}

				// Tokens at this level that do not open an object are ignored.
				if (reader.nw != JsonTokenType2.StartObject)
				{
					continue;
				}

				var sl = new Slicer3();
				var data = ReadSlicerData(reader, sl, sheet.Book);
				if (!string.Equals(data.SlicerType, "pivot", StringComparison.OrdinalIgnoreCase) &&
				    !string.Equals(data.SlicerType, "table", StringComparison.OrdinalIgnoreCase) &&
				    !string.Equals(data.SlicerType, "timeline", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}

				if (skip)
				{
					continue;
				}

				if (!string.Equals(data.SlicerType, "timeline", StringComparison.OrdinalIgnoreCase))
				{
					// Reverses WriteSlicer's item height: 4 is added back and the value converted
					// to pixels and then to EMU. The default 21 becomes 25 points before
					// conversion.
					sl.Id = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(data.ItemHeight + 4, -1));
					// A cache is looked up or built only when no cache name was given but the
					// table, column and source names are all present.
					if (string.IsNullOrEmpty(data.SlicerCacheName) && !string.IsNullOrEmpty(data.TableName) &&
					    !string.IsNullOrEmpty(data.ColumnName) && !string.IsNullOrEmpty(data.SourceName))
					{
						SlicerCache3 cache = null;
						int suffix = 0;
						// Candidate names are "TableSlicer_" plus the caption, then the same name
						// with 1, 2 and so on appended. An existing cache is reused only if its
						// filter names the same table and column. Otherwise the suffix grows until
						// a name is free, and that name is used for the new cache. For caption
						// "Region", if TableSlicer_Region serves another table and
						// TableSlicer_Region1 is absent, a new TableSlicer_Region1 is created.
						while (sheet.Book.Charts.pv["TableSlicer_" + data.CaptionName + ((suffix != 0)
							       ? Convert.ToString(suffix)
							       : "")] !=
						       null)
						{
							// Whatever is stored under the candidate name must be a SlicerCache3,
							// or this cast throws.
							var candidate = (SlicerCache3)sheet.Book.Charts.pv["TableSlicer_" + data.CaptionName + ((suffix != 0)
								       ? Convert.ToString(suffix)
								       : "")];
							if (candidate != null && candidate.Filter != null && candidate.Filter.CacheName == data.TableName &&
							    candidate.Filter.FieldFormulaName == data.ColumnName)
							{
								cache = candidate;
								break;
							}

							suffix++;
						}

						if (cache == null)
						{
							cache = new SlicerCache3(sheet.Book);
							cache.Filter = new SlicerCacheFilter();
							cache.Name = "TableSlicer_" + data.CaptionName + ((suffix != 0)
								         ? Convert.ToString(suffix)
								         : "");
							cache.SourceName = data.SourceName;
							cache.Filter.CacheName = data.TableName;
							cache.Filter.FieldFormulaName = data.ColumnName;
							cache.Filter.SortOrder = data.SortOrder;
							// IsFiltered is the inverse of showNoDataItems. The other two flags
							// are copied under different names.
							cache.IsFiltered = !data.ShowNoDataItems;
							cache.ShowItemsWithNoData = data.ShowNoDataItemsInLast;
							cache.IsNoneSortOrder = data.VisuallyNoDataItems;
							sheet.Book.Charts.pv.Add(cache);
						}

						data.SlicerCacheName = cache.Name;
					}

					// Without a cache name at this point, for example a pivot slicer with none
					// given, the object adds nothing.
					if (!string.IsNullOrEmpty(data.SlicerCacheName))
					{
						sl.Name = data.Name;
						sl.Caption = data.CaptionName;
						sl.IsSelected = data.DisableResizingAndMoving;
						sl.Level = data.ColumnCount;
						sl.Visible = data.ShowHeader;
						sl.CacheName = data.SlicerCacheName;
						sl.ShowHeader = data.MultiSelect;
						sl.IsLocked = data.IsSelected;
						sheet.Outlines.qa.Add(sl);
						// PageSetupData is reused as a record: margins hold x, y, width and
						// height, and paging fields hold the anchor cells and offsets. Whatever
						// reads these records must use this same field mapping.
						var item = new PageSetupData
						{
							HeaderLeft = data.Name,
							PrintArea = sl.StyleName,
							HeaderCenter = data.SlicerCacheName,
							FooterLeft = data.TableName,
							FooterRight = data.ColumnName,
							MarginLeft = data.X,
							MarginTop = data.Y,
							MarginBottom = data.Width,
							MarginRight = data.Height,
							FirstPageNumber = data.StartRow,
							PagesWide = data.StartColumn,
							ScalePercent = data.EndRow,
							FitToPages = data.EndColumn,
							HeaderMargin = data.StartRowOffset,
							FooterMargin = data.StartColumnOffset,
							PaperWidth = data.EndRowOffset,
							PaperHeight = data.EndColumnOffset,
							PrintGridlines = data.DynamicMove,
							PrintHeadings = data.DynamicSize,
							Landscape = data.IsVisible,
							BlackAndWhite = data.IsLocked,
							CenterHorizontally = data.AllowMove,
							CenterVertically = data.AllowResize
						};
						results.Add(item);
					}
				}
				else
				{
					// Mirrors WriteTimeline's mapping; level and selectionLevel lose one each. A
					// missing level leaves Level 0, so Id becomes -1.
					var timeline = new ShapeItem(sheet);
					timeline.Name = data.Name;
					timeline.Label = data.CaptionName;
					timeline.Id = data.Level - 1;
					timeline.Locked = data.ShowSelectionLabel;
					timeline.Selectable = data.ShowHorizontalScrollbar;
					timeline.Printable = data.ShowTimeLevel;
					timeline.Visible = data.ShowHeader;
					timeline.LastModified = data.ScrollPosition;
					timeline.ZIndex = data.SelectionLevel - 1;
					timeline.Tag = data.SlicerCacheName;
					// StyleName was set on the unused Slicer3 by ReadStyle while parsing; that
					// slicer only passes it on here.
					timeline.Comment = sl.StyleName;
					sheet.Merges.qj.Add(timeline);
					// Same record mapping as for slicers; Draft set to true is what marks the
					// record as a timeline.
					var item2 = new PageSetupData
					{
						HeaderLeft = data.Name,
						PrintArea = sl.StyleName,
						HeaderCenter = data.SlicerCacheName,
						FooterLeft = data.TableName,
						FooterRight = data.ColumnName,
						MarginLeft = data.X,
						MarginTop = data.Y,
						MarginBottom = data.Width,
						MarginRight = data.Height,
						FirstPageNumber = data.StartRow,
						PagesWide = data.StartColumn,
						ScalePercent = data.EndRow,
						FitToPages = data.EndColumn,
						HeaderMargin = data.StartRowOffset,
						FooterMargin = data.StartColumnOffset,
						PaperWidth = data.EndRowOffset,
						PaperHeight = data.EndColumnOffset,
						PrintGridlines = data.DynamicMove,
						PrintHeadings = data.DynamicSize,
						Landscape = data.IsVisible,
						BlackAndWhite = data.IsLocked,
						CenterHorizontally = data.AllowMove,
						CenterVertically = data.AllowResize,
						Draft = true
					};
					results.Add(item2);
				}
			}
		}

		/// <summary>
		/// Applies one slicer's JSON to an existing slicer and its shape. The JSON's cache must
		/// match the slicer's cache, either by slicerCacheName or by nameInFormula, or an
		/// ArgumentException is thrown. A rename is refused if any slicer on the shape's anchor
		/// sheet already has the new name.
		/// </summary>
		internal static void RestoreSlicer(Slicer3 slicer, SlicerCache3 cache, Shape2 shape, AnchorCollection<double> columnWidths, AnchorCollection<double> rowHeights, Worksheet2 sheet,
			string json)
		{
			using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
			{
				var reader = new JsonTokenReader(new StreamReader(stream));
				SlicerData data = ReadSlicerData(reader, slicer, sheet.Book);
				if (slicer.CacheName != data.SlicerCacheName && slicer.CacheName != data.NameInFormula)
				{
					throw new ArgumentException(LocalizedMessages.ExceptionSlicerInvalidCache);
				}

				if (slicer.Name != data.Name)
				{
					// The name check uses string.Equals, so it is case-sensitive.
					var colSheet = (Worksheet2)shape.AnchorSheet;
					foreach (var list in colSheet.Outlines.qa)
					{
						if (list.Name.Equals(data.Name))
						{
							throw new ArgumentException(LocalizedMessages.ExceptionSlicerDulicateName);
						}
					}

					slicer.Name = data.Name;
					shape.Name = data.Name;
				}


				slicer.Caption = data.CaptionName;
				slicer.Level = data.ColumnCount;
				slicer.Visible = data.ShowHeader;
				slicer.IsLocked = data.IsSelected;
				slicer.IsSelected = data.DisableResizingAndMoving;
				slicer.ShowHeader = data.MultiSelect;
				// The same item height conversion as in ReadSlicers.
				slicer.Id = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(data.ItemHeight + 4, -1));
				((SlicerShape)shape).Reinitialize(shape.AnchorSheet, null, data.X, data.Y, data.Width, data.Height, columnWidths, rowHeights);
				// The two flags map back to a placement through StyleConverter3.GetPlacement.
				shape.PlacementOption = StyleConverter3.GetPlacement(data.DynamicMove, data.DynamicSize);
				((SlicerShape)shape).Locked = data.IsLocked;
				((SlicerShape)shape).Visible = data.IsVisible;
				((SlicerShape)shape).ShowHeader = data.AllowMove;
				((SlicerShape)shape).ShowFilterButton = data.AllowResize;

				// Ensures the workbook has a name entry matching the cache name; a missing one is
				// added with "#N/A".
				var names = ((SpreadsheetDocument)cache.Workbook).CellMap.ek;
				if (!names.Contains(cache.Name))
				{
					names.Add(cache.Name, "#N/A", false);
				}
			}
		}

		/// <summary>
		/// Moves the reader to the style value. An object is parsed as a custom slicer style and
		/// added to the workbook's style set only if it is not IsTotal and has at least one
		/// element; its name is assigned in either case. Any other token is used as a style name; a
		/// non-string token gives null.
		/// </summary>
		private static void ReadStyle(Slicer3 slicer, SpreadsheetDocument workbook, JsonTokenReader reader)
		{
			reader.abq();
			if (reader.nw == JsonTokenType2.StartObject)
			{
				var styles = workbook.Events.sr.uh;
				var style = WorkbookJsonSerializer.ReadSlicerStyle(styles, reader);
				if (!style.IsTotal && style.Elements.Count > 0)
				{
					styles.StyleSet.Source.Add(style);
				}

				slicer.StyleName = style.Name;
			}
			else
			{
				slicer.StyleName = reader.nx as string;
			}
		}

		/// <summary>
		/// Flat holder for one parsed object. Its initial values are what a missing property
		/// produces: geometry and anchor cells start at -1, ItemHeight at 21, IsLocked and most
		/// display flags at true.
		/// </summary>
		internal class SlicerData
		{
			public string NameInFormula;

			public string TableName;

			public string ColumnName;

			public string SlicerCacheName;

			public string SourceName;

			public SlicerSortOrder SortOrder;

			public bool MultiSelect = false;

			public double StartRowOffset = 0.0;

			public double StartColumnOffset = 0.0;

			public double EndRowOffset = 0.0;

			public double EndColumnOffset = 0.0;

			public bool DisableResizingAndMoving = false;

			public int Level = 0;

			public DateTime? ScrollPosition;

			public int SelectionLevel = 0;

			public double X = -1.0;

			public double Y = -1.0;

			public double Width = -1.0;

			public double Height = -1.0;

			public bool DynamicMove = true;

			public bool DynamicSize = true;

			public double ItemHeight = 21.0;

			/// <summary>
			/// An object with no type property is treated as a table slicer.
			/// </summary>
			public string SlicerType = "table";

			public bool IsVisible = true;

			public bool AllowResize = true;

			public bool AllowMove = true;

			public bool ShowNoDataItems = true;

			public bool VisuallyNoDataItems = true;

			public bool ShowNoDataItemsInLast = true;

			public bool IsSelected = false;

			public bool IsLocked = true;

			public int StartRow = -1;

			public int StartColumn = -1;

			public int EndRow = -1;

			public int EndColumn = -1;

			public string Name = "";

			public string CaptionName = "";

			public int ColumnCount = 1;

			public bool ShowHeader = true;

			public bool ShowHorizontalScrollbar = true;

			public bool ShowSelectionLabel = true;

			public bool ShowTimeLevel = true;
		}
	}
}
