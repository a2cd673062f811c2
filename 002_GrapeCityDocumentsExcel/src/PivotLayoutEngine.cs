/*
 * Lays out a pivot table on a worksheet and fills it from the pivot cache and model.
 * RebuildPivotTable drives the whole pass. It clears the old area, sizes the layout, then builds a
 * row tree and a column tree from the visible cache records. It reorders them by group filters and
 * value sorts, then flattens them into RowItems and ColumnItems. It computes calculated-item cells
 * and then every data cell into CellValues. Last, it writes page fields, labels and values,
 * applies formats and notifies subscribers. Almost every property passes straight through to the
 * model, so layout state lives there. The class also answers lookups: GETPIVOTDATA text, data
 * ranges for item selections, and the selection behind a range.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
	internal class PivotLayoutEngine
	{
		#region private field

		/// <summary>
		/// Every property below reads or writes this model, so counts and line lists set here stay
		/// on the model after the pass ends.
		/// </summary>
		private readonly PivotTableModel model;

		#endregion

		#region public field

		/// <summary>
		/// One value per pair of row line and column line, indexed [RowItems index, ColumnItems
		/// index]. CalculateValues allocates it, and WriteDataArea writes its non-null entries from
		/// the first data cell. It is null when there are no data fields.
		/// </summary>
		public object[,] CellValues;

		#endregion

		#region private field

		/// <summary>
		/// Created at the start of CalculateValues and set to null at its end. The show-values-as
		/// helpers read and fill it, so they can only run inside that pass.
		/// </summary>
		private ValueCache valueCache;

		#endregion

		#region private field

		/// <summary>
		/// Calculated-item cell values, each tied to its row line and column line.
		/// CalculateSingleAxisItems replaces the list and CalculateCrossAxisItems only appends, so
		/// the single-axis pass has to run first. ApplyCalculatedFields and SumCalculatedSiblings
		/// fold these values into ordinary cells.
		/// </summary>
		private System.Collections.Generic.List<CalculatedValue> calculatedValues;

		#endregion

		#region public field

		/// <summary>
		/// Built by BuildAxisTree(true). GetRangesForItems treats a null here, or in ColumnAxis, as
		/// a layout that has not run yet.
		/// </summary>
		public AxisTree RowAxis;

		public AxisTree ColumnAxis;

		#endregion

		#region private field

		/// <summary>
		/// Non-null only inside ApplyGroupSorts. It is null while row groups are sorted, then holds
		/// the row root's records while column groups are sorted, so column values are measured
		/// only over records that survived the row filters. IntersectRecords treats null as no
		/// restriction.
		/// </summary>
		private System.Collections.Generic.List<int> sortRecords;

		#endregion

		#region private field

		/// <summary>
		/// When a data field's q equals this value, GetBaseItem uses FindPreviousItem to pick the
		/// base line.
		/// </summary>
		private readonly int previousItemIndex = 1048828;

		#endregion

		#region private field

		/// <summary>
		/// When a data field's q equals this value, GetBaseItem uses FindNextItem to pick the base
		/// line.
		/// </summary>
		private readonly int nextItemIndex = 1048829;

		#endregion

		#region private field

		/// <summary>
		/// Lazy cache for GetVisibleCombinations. While it is non-null the stored list is returned
		/// as is, so every pass sets it back to null once it is done.
		/// </summary>
		private System.Collections.Generic.List<int> visibleRecords;

		#endregion

		#region constructor

		/// <summary>
		/// Only stores the model; the axes, CellValues and the caches stay unset until
		/// RebuildPivotTable or RefreshLayout runs.
		/// </summary>
		public PivotLayoutEngine(PivotTableModel model)
		{
			this.model = model;
		}

		#endregion

		#region interface reference

		public Worksheet3 Sheet
		{
			get
			{
				return model.Host;
			}
		}

		/// <summary>
		/// All record and item lookups in this class go through this object's Fields and
		/// RenderResult.Groups. Each record is a list of item indexes, one per cache field.
		/// </summary>
		public PivotTable2 PivotCache
		{
			get
			{
				return model.cache;
			}
		}

		/// <summary>
		/// Backed by model.ShowButtons. It gates every field caption written by this class.
		/// </summary>
		public bool ShowHeaders
		{
			get
			{
				return model.ShowButtons;
			}
		}

		/// <summary>
		/// Header rows between OriginRow and the first column-label row. UpdateLayoutMetrics sets
		/// it to 1 or 0, and WriteColumnArea adds it to OriginRow to place item labels.
		/// </summary>
		public int HeaderRowCount
		{
			get
			{
				return model.PageSpan;
			}
			set
			{
				model.PageSpan = value;
			}
		}

		/// <summary>
		/// Rows from OriginRow to the first data row. UpdateLayoutMetrics sets it to HeaderRowCount
		/// plus the number of column fields. Row field captions go one row above it.
		/// </summary>
		public int DataRowOffset
		{
			get
			{
				return model.RowLabelWidth;
			}
			set
			{
				model.RowLabelWidth = value;
			}
		}

		/// <summary>
		/// Columns taken by row labels before the first data column: one per distinct value in
		/// LevelIndices, or 1 or 0 without row fields. Column labels and values start at
		/// OriginColumn plus this.
		/// </summary>
		public int ColumnLabelDepth
		{
			get
			{
				return model.ColLabelHeight;
			}
			set
			{
				model.ColLabelHeight = value;
			}
		}

		/// <summary>
		/// Used by UpdateLayoutMetrics and WritePageFields as the number of rows in the page-field
		/// grid.
		/// </summary>
		public int DataRowCount
		{
			get
			{
				return model.RowNestingDepth;
			}
			set
			{
				model.RowNestingDepth = value;
			}
		}

		/// <summary>
		/// Used by UpdateLayoutMetrics and WritePageFields as the number of columns in the
		/// page-field grid.
		/// </summary>
		public int DataColumnCount
		{
			get
			{
				return model.GridDepth;
			}
			set
			{
				model.GridDepth = value;
			}
		}

		/// <summary>
		/// Read by UpdateLayoutMetrics: when it is set and the values entry is the only column
		/// field, the header row count drops to 0.
		/// </summary>
		public bool IsTabular
		{
			get
			{
				return model.showRowTotals;
			}
		}

		public bool ShowGrandTotals
		{
			get
			{
				return model.RowsHidden;
			}
		}

		public System.Collections.Generic.List<PivotField> PivotFields
		{
			get
			{
				return model.fields;
			}
		}

		public System.Collections.Generic.List<DataFieldModel> DataFields
		{
			get
			{
				return model.dataFields;
			}
		}

		/// <summary>
		/// The page-field entries that WritePageFields lays out. Each entry's RowIndex picks a
		/// field, and a non-negative Order picks one chosen item.
		/// </summary>
		public System.Collections.Generic.List<PivotItemSettings> ValueItems
		{
			get
			{
				return model.pageFields;
			}
		}

		/// <summary>
		/// Row-axis field indexes in display order. The value -2 marks the values entry, which has
		/// no PivotField, so every lookup into PivotFields skips it first.
		/// </summary>
		public System.Collections.Generic.List<int> RowFieldIndexes
		{
			get
			{
				return model.rowAxis;
			}
		}

		public System.Collections.Generic.List<int> ColumnFieldIndexes
		{
			get
			{
				return model.colAxis;
			}
		}

		public bool IsDataOnRows
		{
			get
			{
				return model.showEmptyRows;
			}
		}

		public bool IsDataOnColumns
		{
			get
			{
				return model.hasGrandTotals;
			}
		}

		/// <summary>
		/// Label column for each row field position, built by UpdateLayoutMetrics. Positions that
		/// share a column get the same number; WriteRowArea adds it to OriginColumn and GetIndent
		/// counts the repeats.
		/// </summary>
		public System.Collections.Generic.List<int> LevelIndices
		{
			get
			{
				return model.RowGroupIndex;
			}
			set
			{
				model.RowGroupIndex = value;
			}
		}

		/// <summary>
		/// Flattened row lines, one per output row, from RowAxis.GetLines(). Position is the line's
		/// depth and SubtotalIndexes holds the item indexes from that depth on. SortMode gives the
		/// kind of line and AutoSortIndex its data field, or -1.
		/// </summary>
		public System.Collections.Generic.List<PivotFieldSettings> RowItems
		{
			get
			{
				return model.RowLabels;
			}
			set
			{
				model.RowLabels = value;
			}
		}

		public System.Collections.Generic.List<PivotFieldSettings> ColumnItems
		{
			get
			{
				return model.ColLabels;
			}
			set
			{
				model.ColLabels = value;
			}
		}

		/// <summary>
		/// Top row of the label block. The page-field grid sits above it, and UpdateLayoutMetrics
		/// moves it down when the grid would run above row 0.
		/// </summary>
		public int OriginRow
		{
			get
			{
				return model.TopRow;
			}
			set
			{
				model.TopRow = value;
			}
		}

		public int OriginColumn
		{
			get
			{
				return model.LeftCol;
			}
		}

		public int ColumnSpan
		{
			get
			{
				return model.RowLabelCount;
			}
		}

		public int RowSpan
		{
			get
			{
				return model.ColLabelCount;
			}
		}

		/// <summary>
		/// Either built-in default caption, matched exactly, is swapped for the localized resource
		/// text in Culture. Any custom caption is returned unchanged.
		/// </summary>
		public string GrandTotalLabel
		{
			get
			{
				if (model.errorCaption == "Grand Total" || model.errorCaption == "总计")
				{
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotGrandTotal(this.Culture);
				}
				return model.errorCaption;
			}
		}

		public bool ShowsErrorValues
		{
			get
			{
				return model.showDrillIndicators;
			}
		}

		public bool IsOutline
		{
			get
			{
				return model.showValuesAxis;
			}
		}

		#endregion

		#region CultureInfo

		public System.Globalization.CultureInfo Culture
		{
			get
			{
				return Sheet.Workbook.Culture.ch;
			}
		}

		#endregion

		#region public method

		/// <summary>
		/// Clears the page field area (unless SourceBounds.s is set) and the data area, reports
		/// both through the sheet's vj and hv (the other version's SetPrintRanges and NotifyRanges), and clears the region cache.
		/// </summary>
		public void RefreshDisplayRange()
		{
			CellRange5 dataBounds;
			// An empty range, meaning no page area, skips the clear. During a rebuild the first
			// call clears the old page area and the second clears the new one.
			if (!model.colRange.IsEmpty)
			{
				CellRange5 sourceBounds = model.colRange;
				((Worksheet2)model.Host).ApplyRangeFormat(sourceBounds.Row, sourceBounds.Column, sourceBounds.RowCount, sourceBounds.ColumnCount, true);
				((Worksheet2)model.Host).vj(new System.Collections.Generic.List<CellRange5>() { sourceBounds });
				((Worksheet2)model.Host).hv(new System.Collections.Generic.List<CellRange5>() { sourceBounds });
			}
			// The body range is also unmerged, so label spans that CenterRange made in an earlier
			// layout do not carry into the new one.
			dataBounds = model.rowRange;
			((Worksheet2)model.Host).ApplyRangeFormat(dataBounds.Row, dataBounds.Column, dataBounds.RowCount, dataBounds.ColumnCount, true);
			((Worksheet2)model.Host).vj(new System.Collections.Generic.List<CellRange5>() { dataBounds });
			((Worksheet2)model.Host).hv(new System.Collections.Generic.List<CellRange5>() { dataBounds });
			((Worksheet2)model.Host).Unmerge(new CellRange5[] { new CellRange5(dataBounds.Row, dataBounds.Column, dataBounds.RowCount, dataBounds.ColumnCount) });
			model.ClearCachedBounds();
		}

		#endregion

		#region private method

		/// <summary>
		/// Runs after CalculateValues has filled CellValues. Each writer targets its own block:
		/// page fields above OriginRow, row labels on the left, column labels on top and values in
		/// the body.
		/// </summary>
		private void WriteLayout()
		{
			WritePageFields();
			WriteRowArea();
			WriteColumnArea();
			WriteDataArea();
		}

		#endregion

		#region public method

		/// <summary>
		/// Only reapplies number formats; no item is re-sorted and no cell value is rewritten.
		/// </summary>
		public void RefreshItemOrder()
		{
			this.ApplyNumberFormats();
		}

		#endregion

		#region private method

		/// <summary>
		/// Collects number formats for the axis field labels and the data fields, applies them
		/// through the sheet's format store (PivotSheetFormats), then auto-fits.
		/// </summary>
		private void ApplyNumberFormats()
		{
			// Collects range-to-format pairs so they are applied in one batch at the end.
			RangeMap<int> formats = new RangeMap<int>();
			foreach (PivotField field in PivotFields)
			{
				if (field.Axis == AxisType2.AxisCol || field.Axis == AxisType2.AxisRow)
				{
					// A field without its own format (-1) falls back to the cache field's Length
					// value. A negative result leaves the field's cells unformatted.
					int formatId = field.NumberFormatId == -1 ? PivotCache.Fields[field.FieldIndex].Length : field.NumberFormatId;
					if (formatId >= 0)
					{
						formats.ad(field.GetCellRanges(), formatId);
					}
				}
			}
			for (int index = 0; index < DataFields.Count; index++)
			{
				DataFieldModel dataField = DataFields[index];
				// A data field's format id comes from i, and -1 means none. The target cells are
				// the ones GetDataFieldRanges finds for this position.
				int formatId = dataField.i;
				if (formatId != -1)
				{
					formats.ad(this.GetDataFieldRanges(index), formatId);
				}
			}
			PivotSheetFormats.ApplyNumberFormats(Sheet, formats);
			model.ApplyGridFormat();
		}

		#endregion

		#region private method

		/// <summary>
		/// Applies each rule that has an area (lxw) and a non-negative c to the ranges PivotRangeBuilder
		/// gives. A merged style with no applied parts is not applied.
		/// </summary>
		private void ApplyFormatRules()
		{
			System.Collections.Generic.List<CellFormat3> rules = model.cellFormats;
			if (rules == null || rules.Count == 0)
			{
				return;
			}
			IWorkbookModel styles = ((WorkbookContext)Sheet.Workbook.kh).sr;
			IWorksheetOperations engine = (IWorksheetOperations)Sheet.kh;
			// Fetched once, because every rule's style is merged with the same style at index 0.
			CellFormat4 baseStyle = styles.GetStyleAt(0);
			PivotRangeBuilder rangeBuilder = new PivotRangeBuilder(model);
			foreach (CellFormat3 rule in rules)
			{
				if (rule.lxw != null && rule.c >= 0)
				{
					CellFormat4 ruleStyle = styles.GetStyleAt(rule.c);
					if (ruleStyle != null)
					{
						System.Collections.Generic.List<CellRange5> ranges = rangeBuilder.BuildRanges(rule.lxw);
						if (ranges != null && ranges.Count != 0)
						{
							CellFormat4 style = MergeStyles(ruleStyle, baseStyle);
							if (style.appliedFlags != StyleParts.None)
							{
								engine.ApplyStyle(ranges, style, true);
							}
						}
					}
				}
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// The value cells of the data field at the position (the other version's DataFieldModel.g,
		/// as PivotField.GetCellRanges finds a values field's cells): the whole data area with one
		/// data field; else, with the values on columns (no data entry in the row axis), each data
		/// column whose header is that field's, or with the values on rows each such data row. A
		/// header at -1 counts as the first data field's.
		/// </summary>
		private CalcOperand GetDataFieldRanges(int position)
		{
			CalcOperand ranges = new CalcOperand();
			CellRange5 bounds = model.DataBounds;
			if (model.dataFields.Count <= 1)
			{
				ranges.o(bounds);
				return ranges;
			}
			bool valuesOnColumns = true;
			for (int i = 0; i < model.rowAxis.Count; i++)
			{
				if (model.rowAxis[i] < 0)
				{
					valuesOnColumns = false;
					break;
				}
			}
			System.Collections.Generic.List<PivotFieldSettings> headers = valuesOnColumns ? model.ColLabels : model.RowLabels;
			for (int i = 0; i < headers.Count; i++)
			{
				// && binds tighter than ||, so a header at -1 matches only position 0. Example:
				// headers with AutoSortIndex [-1, 1, 0, 1] add columns 0 and 2 for position 0, and
				// columns 1 and 3 for position 1.
				if (headers[i].AutoSortIndex == -1 && position == 0 || headers[i].AutoSortIndex == position)
				{
					ranges.o(valuesOnColumns
						? new CellRange5(bounds.Row, bounds.Column + i, bounds.RowCount, 1)
						: new CellRange5(bounds.Row + i, bounds.Column, 1, bounds.ColumnCount));
				}
			}
			return ranges;
		}

		private static CellFormat4 MergeStyles(CellFormat4 style, CellFormat4 baseStyle)
		{
			CellFormat4 result = style.Clone();
			CellFormat4 defaults = baseStyle.Clone();
			defaults.Normalize();
			result.Add(defaults, false);
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Lays the page fields out in a DataRowCount by DataColumnCount grid ending above
		/// OriginRow. With ShowGridLines set, entries fill across each row first; otherwise they
		/// fill down each column. Example: 5 entries in 2 rows and 3 columns put entry 3 at grid
		/// row 1, column 0 when filling across, and entry 1 there when filling down.
		/// </summary>
		private void WritePageFields()
		{
			// 显示报表筛选域
			int rowCount = DataRowCount;
			int columnCount = DataColumnCount;
			// Leaves one empty row between the grid and OriginRow. Example: 2 grid rows and
			// OriginRow 5 use rows 2 and 3, and row 4 stays free.
			int startRow = this.OriginRow - (rowCount + 1);
			for (int row = 0; row < rowCount; row++)
			{
				for (int column = 0; column < columnCount; column++)
				{
					int index = 0;
					if (model.ShowGridLines)
					{
						index = row * columnCount + column;
					}
					else
					{
						index = column * rowCount + row;
					}
					// When the entries do not fill the grid, the remaining grid cells are left
					// unwritten.
					if (index < ValueItems.Count)
					{
						int cellRow = startRow + row;
						// Each grid cell is three sheet columns wide: the field name goes in the
						// first, the item text in the second, and the third is not written.
						int cellColumn = this.OriginColumn + column * 3;
						PivotItemSettings pageItem = ValueItems[index];
						string fieldName = PivotFields[pageItem.RowIndex].DisplayName;
						((Worksheet2)Sheet).SetCellString(cellRow, cellColumn, fieldName, true, false);
						PivotField field = PivotFields[pageItem.RowIndex];
						// The all-items resource text stays unless an item is chosen through Order
						// or the field has selected items.
						string itemText = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotPageFieldAll(this.Culture);
						if (field.SelectedItems.Count > 0 || pageItem.Order >= 0)
						{
							if (pageItem.Order >= 0)
							{
								// Order indexes the field's Items list, and that item's Index
								// points into the cache field's EffectiveItems.
								itemText = FormatItemValue(PivotCache.Fields[pageItem.RowIndex].EffectiveItems[field.Items[pageItem.Order].Index].Value);
							}
							else if (field.Items.Count - field.SelectedItems.Count - 1 == 1)
							{
								// Reached when Items count minus SelectedItems count minus 1
								// equals 1 (example: 5 items and 3 selected). The first item that
								// is not hidden is shown; if every item is hidden, the all-items
								// text stays.
								FilterItem visibleItem = null;
								foreach (FilterItem item in field.Items)
								{
									if (!item.Hidden)
									{
										visibleItem = item;
										break;
									}
								}
								if (visibleItem != null)
								{
									itemText = FormatItemValue(PivotCache.Fields[pageItem.RowIndex].EffectiveItems[visibleItem.Index].Value);
								}
							}
							else
							{
								// Any other count shows the multiple-items resource text.
								itemText = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotPageFieldMultipleItems(this.Culture);
							}
						}
						((Worksheet2)Sheet).SetCellString(cellRow, cellColumn + 1, itemText, true, false);
					}
				}
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// Resolves one axis label. Field -2 returns the data field's m, using itemIndex as a data
		/// field index. An item with its own Name returns it; otherwise the shared cache item is
		/// used, preferring Reference over Value. The result can be null, which callers replace
		/// with the blank resource text.
		/// </summary>
		private object GetItemValue(int fieldIndex, int itemIndex)
		{
			if (fieldIndex == -2)
			{
				return DataFields[itemIndex].m;
			}
			if (PivotFields[fieldIndex].Items[itemIndex].Name != null)
			{
				return PivotFields[fieldIndex].Items[itemIndex].Name;
			}
			int cacheIndex = PivotFields[fieldIndex].FieldIndex;
			int sharedIndex = PivotFields[fieldIndex].Items[itemIndex].Index;
			CellValue2 value = PivotCache.Fields[cacheIndex].EffectiveItems[sharedIndex];
			if (value.Reference != null)
			{
				return value.Reference;
			}
			return value.Value;
		}

		#endregion

		#region private method

		/// <summary>
		/// Writes the row field captions, then walks RowItems and writes one row per line. Item
		/// lines write their labels, grand and item totals write formatted text, function subtotals
		/// write the item and function name, and Data lines write nothing. With ShowPageField set
		/// and mergeLabels true, repeated labels and total rows are merged through CenterRange.
		/// </summary>
		private void WriteRowArea()
		{
			// Both flags are only changed inside the header block, so with ShowHeaders off they
			// stay true. mergeLabels turns false when any row field uses tabular layout, or when
			// the values entry is on rows with showEmptyRows set. showFieldCaptions turns false
			// when any row field is compact.
			bool mergeLabels = true;
			bool showFieldCaptions = true;
			CellFormat4 style = new CellFormat4();
			// With ShowPageField set, captions are centred horizontally.
			if (model.ShowPageField)
			{
				style.nqx = new AlignmentInfo();
				style.nqx.nol = HorizontalAlignment.Center;
				style.nqx.nok = AlignmentProperties.HAlignment;
				style.Trim();
			}
			// 写列标头
			if (RowFieldIndexes.Count > 0 && ShowHeaders)
			{
				for (int index = 0; index < RowFieldIndexes.Count; index++)
				{
					if (RowFieldIndexes[index] == -2)
					{
						if (model.showEmptyRows)
						{
							mergeLabels = false;
						}
					}
					else
					{
						if (PivotFields[RowFieldIndexes[index]].UseTabularLayout)
						{
							mergeLabels = false;
						}
						if (PivotFields[RowFieldIndexes[index]].IsCompact)
						{
							showFieldCaptions = false;
						}
					}
				}
				// Starting at -1 makes the first position always write a caption. Later positions
				// that share a label column with the one before are skipped, so each column gets
				// one caption.
				int level = -1;
				for (int index = 0; index < RowFieldIndexes.Count; index++)
				{
					if (level != LevelIndices[index])
					{
						level = LevelIndices[index];
						string caption = null;
						// In the first label column with a compact field present, the caption is
						// drillCaption or the row-labels resource text instead of a field name.
						if (level == 0 && !showFieldCaptions)
						{
							if (model.drillCaption != null)
							{
								caption = model.drillCaption;
							}
							else
							{
								caption = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotRowLabels(this.Culture);
							}
						}
						else if (RowFieldIndexes[index] == -2)
						{
							caption = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotValues(this.Culture);
						}
						else
						{
							caption = PivotFields[RowFieldIndexes[index]].DisplayName;
						}
						// Left alignment is added only while the style has no alignment, which
						// means ShowPageField is off. Because style is reused, it then stays on
						// every later caption as well.
						if (style.nqx == null && IsMergedHeaderColumn(index))
						{
							style.nqx = new AlignmentInfo();
							style.nqx.nol = HorizontalAlignment.Left;
							style.nqx.nok = AlignmentProperties.HAlignment;
							style.Trim();
						}
						// Captions go on the row just above the first data row, at the column of
						// their level.
						SetCell(this.OriginRow + DataRowOffset - 1, this.OriginColumn + level, caption, style);
					}
				}
			}
			// 列标头以外的单元格，
			style = new CellFormat4();
			if (model.ShowPageField && mergeLabels)
			{
				style.nqx = new AlignmentInfo();
				style.nqx.nol = HorizontalAlignment.Center;
				style.nqx.nom = VerticalAlignment.Center;
				style.nqx.noo = true;
				style.nqx.nok = AlignmentProperties.HAlignment | AlignmentProperties.VAlignment | AlignmentProperties.WrapText;
				style.Trim();
			}
			// Holds the latest label of each position whose field is outline-collapsed, and not
			// both tabular and compact. Later lines that start deeper repeat these labels in the
			// columns to their left.
			object[] lastLabels = new object[RowFieldIndexes.Count];
			// 数据单元格的行索引的基数
			int startRow = this.OriginRow + DataRowOffset;
			for (int row = 0; row < RowItems.Count; row++)
			{
				int startColumn = this.OriginColumn;
				// An item line writes labels from depth Position onward. Earlier positions are
				// filled only from labels remembered in lastLabels.
				if (RowItems[row].SortMode == PivotSummaryFunction.Index)
				{
					for (int level = 0; level < RowItems[row].Position; level++)
					{
						if (lastLabels[level] != null)
						{
							int column = startColumn + LevelIndices[level];
							SetCell(startRow + row, column, lastLabels[level], style);
						}
					}
					// Each offset writes one label on the same row: offset 0 at Position, the next
					// ones at deeper positions. Example: Position 1 with SubtotalIndexes [4, 0]
					// writes item 4 of RowFieldIndexes[1] and item 0 of RowFieldIndexes[2].
					for (int offset = 0; offset < RowItems[row].SubtotalIndexes.Count; offset++)
					{
						int position = RowItems[row].Position + offset;
						int fieldIndex = RowFieldIndexes[position];
						if (style.nqx == null && IsMergedHeaderColumn(position))
						{
							style.nqx = new AlignmentInfo();
							style.nqx.nol = HorizontalAlignment.Left;
							style.nqx.nok = AlignmentProperties.HAlignment;
							style.Trim();
						}
						int itemIndex = RowItems[row].SubtotalIndexes[offset];
						object value = null;
						// For this item index no label is looked up and null is written.
						if (itemIndex != 1048832)
						{
							value = GetItemValue(fieldIndex, itemIndex);
							if (value == null)
							{
								value = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotBlank(this.Culture);
							}
						}
						int column = startColumn + LevelIndices[position];
						CellFormat4 cellStyle = style == null ? null : style.Clone();
						// Only the line's first label gets an indent, taken from GetIndent for its
						// position, and it is set on a clone so the shared style keeps no indent.
						if (offset == 0)
						{
							int indent = GetIndent(position);
							if (indent > 0)
							{
								if (cellStyle == null)
								{
									cellStyle = new CellFormat4();
									cellStyle.nqx = new AlignmentInfo();
								}
								cellStyle.nqx.non = indent;
								cellStyle.nqx.nok |= AlignmentProperties.Indent;
								cellStyle.Trim();
							}
						}
						SetCell(startRow + row, column, value, cellStyle);
						// The values entry has a negative index and no PivotField, so its labels
						// are never remembered.
						if (fieldIndex >= 0)
						{
							PivotField field = PivotFields[fieldIndex];
							if (field.IsOutlineCollapsed)
							{
								if (!field.UseTabularLayout || !field.IsCompact)
								{
									lastLabels[position] = value;
								}
							}
						}
						// 合并列头的单元格
						if (model.ShowPageField && mergeLabels)
						{
							// The label's block runs to the next row whose depth is at or above
							// this position, or to the end of the rows. CenterRange (merge and centre) covers that
							// span in this column. Example: a label at row 2, position 0, with the
							// next depth-0 row at 5 spans 3 rows.
							int endRow = RowItems.Count;
							for (int next = row + 1; next < RowItems.Count; next++)
							{
								if (RowItems[next].Position <= position)
								{
									endRow = next;
									break;
								}
							}
							int span = endRow - row;
							if (span > 1)
							{
								((Worksheet2)model.Host).CenterRange(new CellRange5(startRow + row, column, span, 1));
							}
						}
					}
				}
				else if (RowItems[row].SortMode == PivotSummaryFunction.Grand)
				{
					((Worksheet2)model.Host).SetCellString(startRow + row, startColumn, GetGrandTotalText(RowItems[row].AutoSortIndex), true, false);
					// Merges the grand-total text across the label columns, ColumnLabelDepth cells
					// wide, since startColumn equals OriginColumn.
					if (model.ShowPageField && mergeLabels)
					{
						((Worksheet2)model.Host).CenterRange(new CellRange5(startRow + row, startColumn, 1, this.OriginColumn + ColumnLabelDepth - startColumn));
					}
				}
				else if (RowItems[row].SortMode == PivotSummaryFunction.Default)
				{
					// Item total: the text uses the item-and-data-field format when the line
					// belongs to a data field and its depth is before the values entry; otherwise
					// it uses the plain total format. With no values entry on rows,
					// FindDataFieldPosition returns -1, so the plain format is always used.
					int fieldIndex = RowFieldIndexes[RowItems[row].Position];
					int itemIndex = RowItems[row].SubtotalIndexes[0];
					object itemValue = GetItemValue(fieldIndex, itemIndex);
					string text = null;
					// Example: row fields [Region, -2] and a total line at depth 0 tied to data
					// field 1 use data field 1's m in the text.
					if (RowItems[row].AutoSortIndex >= 0 && RowItems[row].Position < this.FindDataFieldPosition(RowFieldIndexes))
					{
						string dataFieldName = DataFields[RowItems[row].AutoSortIndex].m;
						text = string.Format(System.Globalization.CultureInfo.InvariantCulture,
							GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotItemDataFieldName(this.Culture), FormatItemValue(itemValue), dataFieldName);
					}
					else
					{
						text = string.Format(System.Globalization.CultureInfo.InvariantCulture,
							GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotItemTotal(this.Culture), FormatItemValue(itemValue));
					}
					int column = startColumn + LevelIndices[RowItems[row].Position];
					CellFormat4 cellStyle = style == null ? null : style.Clone();
					int indent = GetIndent(RowItems[row].Position);
					if (indent > 0)
					{
						if (cellStyle == null)
						{
							cellStyle = new CellFormat4();
							cellStyle.nqx = new AlignmentInfo();
						}
						cellStyle.nqx.non = indent;
						cellStyle.nqx.nok |= AlignmentProperties.Indent;
						cellStyle.Trim();
					}
					SetCell(startRow + row, column, text, cellStyle);
					// Parent labels of collapsed fields are written at startColumn + level, not
					// through LevelIndices.
					for (int level = 0; level < RowItems[row].Position; level++)
					{
						if (RowFieldIndexes[level] >= 0)
						{
							PivotField field = PivotFields[RowFieldIndexes[level]];
							if (field.IsOutlineCollapsed)
							{
								if (!field.UseTabularLayout || !field.IsCompact)
								{
									((Worksheet2)Sheet).SetCellValue(startRow + row, startColumn + level, lastLabels[level], false);
								}
							}
						}
					}
					// The total text is merged from its own column to the first data column.
					if (model.ShowPageField && mergeLabels)
					{
						((Worksheet2)model.Host).CenterRange(new CellRange5(startRow + row, column, 1, this.OriginColumn + ColumnLabelDepth - column));
					}
				}
				else if (RowItems[row].SortMode == PivotSummaryFunction.Blank)
				{
					// 此行全部单元格区域，与左边合并
					if (model.ShowPageField && mergeLabels)
					{
						((Worksheet2)model.Host).CenterRange(new CellRange5(startRow + row, startColumn, 1, ColumnLabelDepth));
					}
				}
				else if (RowItems[row].SortMode != PivotSummaryFunction.Data)
				{
					// Any other kind except Data is a subtotal by a summary function. The text
					// gets the item, the localized function name and, when the line is tied to a
					// data field before the values entry, that field's source name through h.
					int fieldIndex = RowFieldIndexes[RowItems[row].Position];
					int itemIndex = RowItems[row].SubtotalIndexes[0];
					object itemValue = GetItemValue(fieldIndex, itemIndex);
					string functionName = GetFunctionName(RowItems[row].SortMode);
					string text = null;
					if (RowItems[row].AutoSortIndex >= 0 && RowItems[row].Position < this.FindDataFieldPosition(RowFieldIndexes))
					{
						DataFieldModel dataField = DataFields[RowItems[row].AutoSortIndex];
						string dataFieldName = PivotFields[dataField.h].DisplayName;
						text = string.Format(System.Globalization.CultureInfo.InvariantCulture, GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotItemFunOfFieldName(this.Culture), FormatItemValue(itemValue), functionName, dataFieldName);
					}
					else
					{
						text = string.Format(System.Globalization.CultureInfo.InvariantCulture, GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotItemFun(this.Culture), FormatItemValue(itemValue), functionName);
					}
					int column = startColumn + LevelIndices[RowItems[row].Position];
					SetCell(startRow + row, column, text, style);
				}
			}
		}

		#endregion

		#region internal method

		/// <summary>
		/// Builds GETPIVOTDATA text for a sheet cell in the data area. It lists the data field
		/// name, a reference to the data range's top-left cell, and one field and item pair for
		/// each axis item on the cell's row and column lines, in model.fields order. Example: data
		/// field Sales and item East of field Region give
		/// =GETPIVOTDATA("Sales",&lt;reference&gt;,"Region","East").
		/// </summary>
		internal string BuildGetPivotDataFormula(int row, int column, bool omitSheetName)
		{
			int rowIndex = row;
			// row and column become indexes into RowItems and ColumnItems, so the cell has to lie
			// inside model.DataBounds.
			row = rowIndex - model.DataBounds.Row;
			int columnIndex = column;
			column = columnIndex - model.DataBounds.Column;
			// 使用的是源数据中的列名（pv.SourcedData/TableRange2）
			string dataName = null;
			string separator = ",";
			// With one data field its name is the default; a values node on either line's path
			// overrides it.
			if (DataFields.Count == 1)
			{
				dataName = DataFields[0].m;
			}
			CellResult reference = new CellResult
			{
				m = model.DataRange.Row,
				n = model.DataRange.Column,
				o = model.DataRange.Row,
				p = model.DataRange.Column,
				IsRange = false
			};
			string address = reference.g(0, 0, omitSheetName ? null : Sheet.Name);
			// Keeps the first item seen per field. Row-line items are collected before column-line
			// items.
			var itemsByField = new System.Collections.Generic.Dictionary<int, int>();	// 字段索引-项目索引
			PivotFieldSettings rowItem = RowItems[row];
			PivotFieldSettings columnItem = ColumnItems[column];
			// 列头指定字段的某个项目+行头指定字段的某个项目：指定字段值
			if (rowItem.Source != null)
			{
				CollectItemPath(rowItem.Source, itemsByField, ref dataName);
			}
			if (columnItem.Source != null)
			{
				CollectItemPath(columnItem.Source, itemsByField, ref dataName);
			}
			// 处理字段名
			var itemNames = new System.Collections.Generic.Dictionary<string, string>();	// 处理后的字段名-处理后的项目名
			// Field names are quoted here so the keys match the quoted names looked up in the
			// ordering loop below.
			foreach (System.Collections.Generic.KeyValuePair<int, int> entry in itemsByField)
			{
				string fieldName = GetCacheFieldName(entry.Key);
				FilterItem item = PivotFields[entry.Key].Items[entry.Value];
				string itemName = GetItemName(entry.Key, item);
				itemNames[Quote(fieldName)] = Quote(itemName);
			}
			// Quote returns null for null or empty text, and concatenating null adds nothing.
			dataName = Quote(dataName);
			// 行、列、总计的字段名格式修改
			if (rowItem.SortMode == PivotSummaryFunction.Grand && rowItem.AutoSortIndex >= 0 || rowItem.SortMode == PivotSummaryFunction.Default && rowItem.AutoSortIndex >= 0)
			{
				dataName = Quote(DataFields[rowItem.AutoSortIndex].m);
			}
			if (columnItem.SortMode == PivotSummaryFunction.Grand && columnItem.AutoSortIndex >= 0 || columnItem.SortMode == PivotSummaryFunction.Default && columnItem.AutoSortIndex >= 0)
			{
				dataName = Quote(DataFields[columnItem.AutoSortIndex].m);
			}
			// 排序字段
			var formula = new System.Text.StringBuilder();
			formula.Append("=GETPIVOTDATA(" + dataName + separator + address);
			// Pairs follow model.fields order, not the order they were collected. Each pair is
			// removed after use, so two fields with the same cache name are written once.
			foreach (PivotField field in model.fields)
			{
				string fieldName = Quote(GetCacheFieldName(field.FieldIndex));
				if (itemNames.ContainsKey(fieldName))
				{
					formula.Append(separator);
					formula.Append(fieldName + separator + itemNames[fieldName]);
					itemNames.Remove(fieldName);
				}
			}
			formula.Append(')');
			return formula.ToString();
		}

		#endregion

		#region private method

		/// <summary>
		/// Prefers the cache field's Tag and falls back to the pivot field's DisplayName. The same
		/// index is used for both lists.
		/// </summary>
		private string GetCacheFieldName(int fieldIndex)
		{
			return PivotCache.Fields[fieldIndex].Tag ?? PivotFields[fieldIndex].DisplayName;
		}

		#endregion

		#region private method

		/// <summary>
		/// Order of preference: the item's own Name, then the cache item's DisplayText when Index
		/// is in range, then w.
		/// </summary>
		private string GetItemName(int fieldIndex, FilterItem item)
		{
			if (item.Name != null)
			{
				return item.Name;
			}
			CellFormula cacheField = PivotCache.Fields[fieldIndex];
			if (item.Index >= 0 && item.Index < cacheField.EffectiveItems.Count)
			{
				CellValue2 value = cacheField.EffectiveItems[item.Index];
				if (value.DisplayText != null)
				{
					return value.DisplayText;
				}
			}
			return item.w;
		}

		#endregion

		#region private method

		private string Quote(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return null;
			}
			string quote = "\"";
			return quote + text + quote;
		}

		#endregion

		#region private method

		/// <summary>
		/// Walks from a line's node up through cf. At each node with mdz it records that field and
		/// mdy, keeping the first item per field. A node with mea sets dataName to its m, so the
		/// highest such node wins.
		/// </summary>
		private void CollectItemPath(PivotCellNode node, System.Collections.Generic.Dictionary<int, int> itemsByField, ref string dataName)
		{
			if (node.mdz != null)
			{
				int fieldIndex = node.mdz.FieldIndex;
				int itemIndex = node.mdy;
				if (!itemsByField.ContainsKey(fieldIndex))
				{
					itemsByField.Add(fieldIndex, itemIndex);
				}
			}
			if (node.mea != null)
			{
				dataName = node.mea.m;
			}
			if (node.cf != null)
			{
				CollectItemPath(node.cf, itemsByField, ref dataName);
			}
		}

		#endregion

		#region private method

		// 列号position是否合并了列头+空行+列总计
		private bool IsMergedHeaderColumn(int position)
		{
			// True when the field at this position, or the next one, is both tabular and compact.
			// Out-of-range positions and the values entry give false.
			if (position < 0 || RowFieldIndexes.Count <= position || RowFieldIndexes[position] < 0)
			{
				return false;
			}
			if (PivotFields[RowFieldIndexes[position]].UseTabularLayout && PivotFields[RowFieldIndexes[position]].IsCompact)
			{
				return true;
			}
			if (position < RowFieldIndexes.Count - 1 && RowFieldIndexes[position + 1] > 0 && PivotFields[RowFieldIndexes[position + 1]].UseTabularLayout && PivotFields[RowFieldIndexes[position + 1]].IsCompact)
			{
				return true;
			}
			return false;
		}

		#endregion

		#region private method

		/// <summary>
		/// Counts the positions directly before this one that share its label column, each adding
		/// model.PageIndex. Example: LevelIndices [0, 0, 0, 1] with PageIndex 1 give 2 for position
		/// 2 and 0 for position 3.
		/// </summary>
		private int GetIndent(int position)
		{
			int indent = 0;
			int level = LevelIndices[position];
			position--;
			for (; position >= 0 && LevelIndices[position] == level; position--)
			{
				indent += model.PageIndex;
			}
			return indent;
		}

		#endregion

		#region private method

		// 行标头项目、列标头项目、数据区域的值，的输出形式
		private string FormatItemValue(object value)
		{
			// Null becomes the blank resource text. Image values show their f or o text, or the
			// default picture text when that is null. Any other value uses ToString().
			if (value == null)
			{
				return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotBlank(this.Culture);
			}
			LocalImageValue localImage = value as LocalImageValue;
			if (localImage != null)
			{
				if (localImage.f == null)
				{
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.DefaultPictureDisplayText(this.Culture);
				}
				return localImage.f;
			}
			WebImageValue webImage = value as WebImageValue;
			if (webImage != null)
			{
				if (webImage.o == null)
				{
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.DefaultPictureDisplayText(this.Culture);
				}
				return webImage.o;
			}
			return value.ToString();
		}

		#endregion

		#region private method

		/// <summary>
		/// Maps a summary kind to its localized function name; kinds not listed fall back to the
		/// sum name.
		/// </summary>
		private string GetFunctionName(PivotSummaryFunction function)
		{
			switch (function)
			{
				case PivotSummaryFunction.Avg:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunAverage(this.Culture);
				case PivotSummaryFunction.Count:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunCount(this.Culture);
				case PivotSummaryFunction.CountA:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunCountNumbers(this.Culture);
				case PivotSummaryFunction.Max:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunMax(this.Culture);
				case PivotSummaryFunction.Min:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunMin(this.Culture);
				case PivotSummaryFunction.Product:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunProduct(this.Culture);
				case PivotSummaryFunction.StdDev:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunStdDev(this.Culture);
				case PivotSummaryFunction.StdDevP:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunStdDevp(this.Culture);
				case PivotSummaryFunction.Sum:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunSum(this.Culture);
				case PivotSummaryFunction.Var:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunVar(this.Culture);
				case PivotSummaryFunction.VarP:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunVarp(this.Culture);
				default:
					return GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotFunSum(this.Culture);
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// Writes the value, then, only when a style is given, applies it to that single cell
		/// through PivotSheetFormats.
		/// </summary>
		private void SetCell(int row, int column, object value, CellFormat4 style)
		{
			((Worksheet2)Sheet).SetCellValue(row, column, value, false);
			if (style != null)
			{
				PivotSheetFormats.ApplyStyle(Sheet, new CellRange5(row, column, 1, 1), style);
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// With a data field index, that field's m goes into the total-of-data-field format; -1
		/// returns GrandTotalLabel.
		/// </summary>
		private string GetGrandTotalText(int dataFieldIndex)
		{
			if (dataFieldIndex >= 0)
			{
				return string.Format(System.Globalization.CultureInfo.InvariantCulture, GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotTotalDataFieldName(this.Culture), DataFields[dataFieldIndex].m);
			}
			return this.GrandTotalLabel;
		}

		#endregion

		#region private method
		// 显示数据
		private void WriteColumnArea()
		{
			// Without ShowPageField, style stays null and labels are written with no style. With
			// it, labels are centred both ways and wrapped to suit the merged spans made below.
			CellFormat4 style = null;
			if (model.ShowPageField)
			{
				style = new CellFormat4();
				style.nqx = new AlignmentInfo();
				style.nqx.nol = HorizontalAlignment.Center;
				style.nqx.nom = VerticalAlignment.Center;
				style.nqx.noo = true;
				style.nqx.nok = AlignmentProperties.HAlignment | AlignmentProperties.VAlignment | AlignmentProperties.WrapText;
				style.Trim();
			}
			// 写行标头
			if (ColumnFieldIndexes.Count > 0 && HeaderRowCount > 0 && ShowHeaders)
			{
				CellFormat4 headerStyle = null;
				if (model.ShowPageField)
				{
					headerStyle = new CellFormat4();
					headerStyle.nqx = new AlignmentInfo();
					headerStyle.nqx.nol = HorizontalAlignment.Center;
					headerStyle.nqx.nok = AlignmentProperties.HAlignment;
					headerStyle.Trim();
				}
				// With HasRowGrand true, one caption goes at the first data column: valuesCaption,
				// or the column-labels resource text. When the values entry is the only column
				// field, the values resource text is used instead. Otherwise each column field's
				// name goes in its own column.
				if (model.HasRowGrand())
				{
					string caption;
					if (model.valuesCaption != null)
					{
						caption = model.valuesCaption;
					}
					else
					{
						caption = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotColumnLabels(this.Culture);
					}
					if (ColumnFieldIndexes.Count == 1 && ColumnFieldIndexes[0] == -2)
					{
						caption = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotValues(this.Culture);
					}
					SetCell(this.OriginRow, this.OriginColumn + ColumnLabelDepth, caption, headerStyle);
				}
				else
				{
					for (int index = 0; index < ColumnFieldIndexes.Count; index++)
					{
						string caption;
						if (ColumnFieldIndexes[index] == -2)
						{
							caption = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotValues(this.Culture);
						}
						else
						{
							caption = PivotFields[ColumnFieldIndexes[index]].DisplayName;
						}
						SetCell(this.OriginRow, this.OriginColumn + ColumnLabelDepth + index, caption, headerStyle);
					}
				}
			}
			// 行标头以外的单元格
			object[] lastLabels = new object[ColumnFieldIndexes.Count];
			// spanCounts[level] counts the columns the current label at each level has covered so
			// far; the merge step at the end of each column uses it.
			int[] spanCounts = new int[ColumnFieldIndexes.Count];
			int startColumn = this.OriginColumn + ColumnLabelDepth;		// 列起始索引
			for (int column = 0; column < ColumnItems.Count; column++)
			{
				// Sheet row for the line's first label: OriginRow, plus the header rows, plus the
				// line's depth.
				int row = this.OriginRow + HeaderRowCount + ColumnItems[column].Position;
				if (ColumnItems[column].SortMode == PivotSummaryFunction.Index)
				{
					// Moves back to depth 0 to refill the remembered labels of collapsed fields
					// above this line, then returns to the line's depth.
					row -= ColumnItems[column].Position;
					for (int level = 0; level < ColumnItems[column].Position; level++)
					{
						if (lastLabels[level] != null)
						{
							SetCell(row + level, startColumn + column, lastLabels[level], style);
						}
					}
					row += ColumnItems[column].Position;
					for (int offset = 0; offset < ColumnItems[column].SubtotalIndexes.Count; offset++)
					{
						int position = ColumnItems[column].Position + offset;
						int fieldIndex = ColumnFieldIndexes[ColumnItems[column].Position + offset];
						int itemIndex = ColumnItems[column].SubtotalIndexes[offset];
						// Entries with this item index write nothing at all.
						if (itemIndex != 1048832)
						{
							object value = GetItemValue(fieldIndex, itemIndex);
							if (value == null)
							{
								value = GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotBlank(this.Culture);
							}
							// Unlike on rows, a column label is remembered whenever its field is
							// outline-collapsed, with no tabular or compact test.
							if (fieldIndex >= 0)
							{
								if (PivotFields[fieldIndex].IsOutlineCollapsed)
								{
									lastLabels[position] = value;
								}
							}
							SetCell(row + offset, startColumn + column, value, style);
						}
					}
				}
				else if (ColumnItems[column].SortMode == PivotSummaryFunction.Grand)
				{
					SetCell(row, startColumn + column, GetGrandTotalText(ColumnItems[column].AutoSortIndex), style);
				}
				else if (ColumnItems[column].SortMode == PivotSummaryFunction.Blank || ColumnItems[column].SortMode == PivotSummaryFunction.Data)
				{
				}
				else if (ColumnItems[column].SortMode == PivotSummaryFunction.Default)
				{
					int fieldIndex = ColumnFieldIndexes[ColumnItems[column].Position];
					int itemIndex = ColumnItems[column].SubtotalIndexes[0];
					object itemValue = GetItemValue(fieldIndex, itemIndex);
					string text = null;
					if (ColumnItems[column].AutoSortIndex >= 0 && ColumnItems[column].Position < this.FindDataFieldPosition(ColumnFieldIndexes))
					{
						string dataFieldName = DataFields[ColumnItems[column].AutoSortIndex].m;
						text = string.Format(System.Globalization.CultureInfo.InvariantCulture,
							GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotItemDataFieldName(this.Culture), FormatItemValue(itemValue), dataFieldName);
					}
					else
					{
						text = string.Format(System.Globalization.CultureInfo.InvariantCulture,
							GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotItemTotal(this.Culture), FormatItemValue(itemValue));
					}
					SetCell(row, startColumn + column, text, style);
					for (int level = 0; level < ColumnItems[column].Position; level++)
					{
						if (ColumnFieldIndexes[level] >= 0)
						{
							PivotField field = PivotFields[ColumnFieldIndexes[level]];
							if (field.IsOutlineCollapsed)
							{
								((Worksheet2)Sheet).SetCellValue(row + level - ColumnItems[column].Position, startColumn + column, lastLabels[level], false);
							}
						}
					}
				}
				else
				{
					int fieldIndex = ColumnFieldIndexes[ColumnItems[column].Position];
					int itemIndex = ColumnItems[column].SubtotalIndexes[0];
					object itemValue = GetItemValue(fieldIndex, itemIndex);
					string functionName = GetFunctionName(ColumnItems[column].SortMode);
					string text = null;
					if (ColumnItems[column].AutoSortIndex >= 0 && ColumnItems[column].Position < this.FindDataFieldPosition(ColumnFieldIndexes))
					{
						DataFieldModel dataField = DataFields[ColumnItems[column].AutoSortIndex];
						string dataFieldName = PivotFields[dataField.h].DisplayName;
						text = string.Format(System.Globalization.CultureInfo.InvariantCulture, GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotItemFunOfFieldName(this.Culture), FormatItemValue(itemValue), functionName, dataFieldName);
					}
					else
					{
						text = string.Format(System.Globalization.CultureInfo.InvariantCulture, GrapeCity.Documents.Excel.Resources.ResourceStrings.PivotItemFun(this.Culture), FormatItemValue(itemValue), functionName);
					}
					SetCell(row, startColumn + column, text, style);
				}
				// 合并重复的单元格
				if (model.ShowPageField)
				{
					// spanCounts[level] counts the columns a label at that level has covered so
					// far. A new label at or below the item's depth closes the previous run with
					// CenterRange, starting at column - count over count columns, and starts a
					// new run of 1. Levels above the depth grow by one. Example: a depth-0 label
					// over columns 0 to 2 is closed over those columns when column 3 brings a new
					// label.
					int depth = ColumnItems[column].Position;
					// An item line brings new labels at its depth and below: each such run longer
					// than one column is merged up to the previous column, and each run restarts
					// at 1.
					if (ColumnItems[column].SortMode == PivotSummaryFunction.Index)
					{
						for (int level = depth; level < ColumnFieldIndexes.Count; level++)
						{
							if (spanCounts[level] > 1)
							{
								((Worksheet2)model.Host).CenterRange(new CellRange5(row - depth + level, startColumn + column - spanCounts[level], 1, spanCounts[level]));
							}
							spanCounts[level] = 1;
						}
					}
					// Levels above the depth keep the same parent label, so their runs grow by
					// this column.
					for (int level = 0; level < depth; level++)
					{
						spanCounts[level]++;
					}
					// On a total line, runs at or below its depth that cover more than one column
					// are merged and reset to 0. After an item line these runs were already reset
					// to 1, so this loop changes nothing.
					for (int level = depth; level < ColumnFieldIndexes.Count; level++)
					{
						if (spanCounts[level] > 1)
						{
							((Worksheet2)model.Host).CenterRange(new CellRange5(row - depth + level, startColumn + column - spanCounts[level], 1, spanCounts[level]));
							spanCounts[level] = 0;
							if (ColumnItems[column].SortMode == PivotSummaryFunction.Index)
							{
								spanCounts[level]++;
							}
						}
					}
					// A grand total is merged down over all column-field rows. An item total is
					// merged down over the rows from its depth to the last, when that is more than
					// one row.
					if (ColumnItems[column].SortMode == PivotSummaryFunction.Grand && ColumnFieldIndexes.Count > 1)
					{
						((Worksheet2)model.Host).CenterRange(new CellRange5(row, startColumn + column, ColumnFieldIndexes.Count, 1));
					}
					else if (ColumnItems[column].SortMode == PivotSummaryFunction.Default && ColumnFieldIndexes.Count - ColumnItems[column].Position > 1)
					{
						((Worksheet2)model.Host).CenterRange(new CellRange5(row, startColumn + column, ColumnFieldIndexes.Count - ColumnItems[column].Position, 1));
					}
					else if (column == ColumnItems.Count - 1)
					{
						for (int level = 0; level < ColumnFieldIndexes.Count; level++)
						{
							if (spanCounts[level] > 1)
							{
								((Worksheet2)model.Host).CenterRange(new CellRange5(row - depth + level, startColumn + column - spanCounts[level] + 1, 1, spanCounts[level]));
							}
						}
					}
				}
			}
		}

		#endregion

		#region private method
		// 写入数据区域的值
		private void WriteDataArea()
		{
			// Without data fields nothing is written, and CalculateValues has left CellValues
			// null.
			if (DataFields.Count == 0)
			{
				return;
			}
			CellFormat4 style = null;
			if (model.ShowPageField)
			{
				style = new CellFormat4();
				style.nqx = new AlignmentInfo();
				style.nqx.nol = HorizontalAlignment.Center;
				style.nqx.nok = AlignmentProperties.HAlignment;
				style.Trim();
			}
			// A single data field's name is written as a caption. It goes at OriginRow and
			// OriginColumn, moves down to the first data row when there are only column fields, or
			// right to the first data column when there are only row fields. Example: OriginColumn
			// 0 with ColumnLabelDepth 2 and only row fields puts it in column 2.
			if (DataFields.Count == 1)
			{
				string caption = DataFields[0].m;
				int row = this.OriginRow;
				int column = this.OriginColumn;
				if (RowFieldIndexes.Count == 0 && ColumnFieldIndexes.Count > 0)
				{
					row = this.OriginRow + DataRowOffset;
				}
				if (ColumnFieldIndexes.Count == 0 && RowFieldIndexes.Count > 0)
				{
					column = this.OriginColumn + ColumnLabelDepth;
				}
				SetCell(row, column, caption, style);
			}
			int startRow = this.OriginRow + DataRowOffset;
			int startColumn = this.OriginColumn + ColumnLabelDepth;
			for (int rowOffset = 0; rowOffset < RowItems.Count; rowOffset++)
			{
				for (int columnOffset = 0; columnOffset < ColumnItems.Count; columnOffset++)
				{
					// Null entries are skipped and keep the content left by RefreshDisplayRange.
					if (CellValues[rowOffset, columnOffset] != null)
					{
						((Worksheet2)Sheet).SetCellValue(startRow + rowOffset, startColumn + columnOffset, CellValues[rowOffset, columnOffset], false);
					}
				}
			}
			// 调整布局范围
			model.Host.up(new System.Collections.Generic.List<CellRange5> { model.DataRange }, false);
		}

		#endregion

		#region private method

		/// <summary>
		/// When the data field has a show-values-as setting in o, GetCalculationArguments builds
		/// the argument array and the PivotCalculations function for o turns it into the cell
		/// result. A null data field or no calculation returns the value unchanged.
		/// </summary>
		private object ApplyShowValuesAs(int row, int column, DataFieldModel dataField, object value)
		{
			if (dataField != null && dataField.o != PivotFieldCalculation.NoAdditionalCalculation)
			{
				object[] arguments = GetCalculationArguments(row, column, dataField, value);
				return PivotCalculations.GetCalculationFunc(dataField.o)(arguments);
			}
			return value;
		}

		#endregion

		#region private method

		/// <summary>
		/// Each helper returns an array whose slot 0 is usually the cell value, or null or #N/A to
		/// blank or fail the cell, and whose later slots hold the reference values the calculation
		/// needs. Kinds not listed return null.
		/// </summary>
		private object[] GetCalculationArguments(int row, int column, DataFieldModel dataField, object value)
		{
			switch (dataField.o)
			{
				case PivotFieldCalculation.DifferenceFrom:
				case PivotFieldCalculation.PercentDifferenceFrom:
				case PivotFieldCalculation.PercentOf:
					return this.CalcDifferenceFrom(row, column, dataField, value);
				case PivotFieldCalculation.PercentOfParent:
					return this.CalcParentTotal(row, column, dataField, value);
				case PivotFieldCalculation.PercentOfRow:
					return this.CalcRowTotal(row, column, dataField, value);
				case PivotFieldCalculation.PercentOfTotal:
					return this.CalcGrandTotal(row, column, dataField, value);
				case PivotFieldCalculation.PercentOfColumn:
					return this.CalcColumnTotal(row, column, dataField, value);
				case PivotFieldCalculation.PercentOfParentRow:
					return this.CalcParentRowTotal(row, column, dataField, value);
				case PivotFieldCalculation.PercentOfParentColumn:
					return this.CalcParentColumnTotal(row, column, dataField, value);
				case PivotFieldCalculation.PercentRunningTotal:
				case PivotFieldCalculation.RunningTotal:
					bool isPercent = dataField.o == PivotFieldCalculation.PercentRunningTotal;
					return CalcRunningTotal(row, column, dataField, value, isPercent);
				case PivotFieldCalculation.Index:
					return CalcIndex(row, column, dataField, value);
				case PivotFieldCalculation.RankAscending:
				case PivotFieldCalculation.RankDecending:
					bool ascending = dataField.o == PivotFieldCalculation.RankAscending;
					return CalcRank(row, column, dataField, value, ascending);
			}
			return null;
		}
		#endregion

		#region private method

		/// <summary>
		/// Index = grand total × value / (row total × column total), each total read from slot 1 of
		/// its helper. Example: value 10, row total 40, column total 50 and grand total 200 give
		/// 200 × 10 / (40 × 50) = 1.
		/// </summary>
		private object[] CalcIndex(int row, int column, DataFieldModel dataField, object value)
		{
			object[] result = new object[1];
			object rowTotal = this.CalcRowTotal(row, column, dataField, value)[1];
			object columnTotal = this.CalcColumnTotal(row, column, dataField, value)[1];
			object grandTotal = this.CalcGrandTotal(row, column, dataField, value)[1];
			result[0] = System.Convert.ToDouble(grandTotal) * System.Convert.ToDouble(value) / (System.Convert.ToDouble(rowTotal) * System.Convert.ToDouble(columnTotal));
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Ranks this cell among lines on the base field's axis, each crossed with this cell's line
		/// on the other axis. A base field on neither axis gives #N/A. A line whose path lacks the
		/// base field, or a null value, leaves slot 0 null.
		/// </summary>
		private object[] CalcRank(int row, int column, DataFieldModel dataField, object value, bool ascending)
		{
			int baseField = dataField.p;
			object[] result = new object[1];
			AxisType2 axis = PivotFields[baseField].Axis;
			System.Collections.Generic.List<PivotFieldSettings> items;
			PivotFieldSettings item;
			PivotFieldSettings otherItem;
			if (axis == AxisType2.AxisRow)
			{
				items = RowItems;
				item = RowItems[row];
				otherItem = ColumnItems[column];
			}
			else if (axis == AxisType2.AxisCol)
			{
				items = ColumnItems;
				item = ColumnItems[column];
				otherItem = RowItems[row];
			}
			else
			{
				result[0] = CalcError.NA;
				return result;
			}
			// Lines outside the base field's hierarchy, such as grand totals, get no rank.
			if (!ContainsBaseField(item.Source, baseField))
			{
				return result;
			}
			if (value == null)
			{
				result[0] = null;
				return result;
			}
			result[0] = RankValue(items, item, value, otherItem, dataField, baseField, ascending);
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Slot 0 is the running sum up to this line and slot 1 the sum over all matched lines. A
		/// missing running sum becomes 0. A base field on neither axis gives #N/A; a line without
		/// the base field in its path returns null slots.
		/// </summary>
		private object[] CalcRunningTotal(int row, int column, DataFieldModel dataField, object value, bool isPercent)
		{
			int baseField = dataField.p;
			object[] result = new object[2];
			AxisType2 axis = PivotFields[baseField].Axis;
			System.Collections.Generic.List<PivotFieldSettings> items;
			PivotFieldSettings item;
			PivotFieldSettings otherItem;
			if (axis == AxisType2.AxisRow)
			{
				items = RowItems;
				item = RowItems[row];
				otherItem = ColumnItems[column];
			}
			else if (axis == AxisType2.AxisCol)
			{
				items = ColumnItems;
				item = ColumnItems[column];
				otherItem = RowItems[row];
			}
			else
			{
				result[0] = CalcError.NA;
				return result;
			}
			if (!ContainsBaseField(item.Source, baseField))
			{
				if (isPercent)
				{
					result[1] = result[0];
				}
				return result;
			}
			result = SumRunningValues(items, item, value, otherItem, dataField, baseField);
			if (result[0] == null)
			{
				result[0] = 0d;
			}
			return result;
		}

		#endregion

		#region private method

		private bool ContainsBaseField(PivotCellNode node, int baseField)
		{
			if (node.mdz == null || node.mdz.FieldIndex != baseField)
			{
				if (CalcHelper.i(CalcHelper.h(node), baseField))
				{
					return true;
				}
				return false;
			}
			return true;
		}

		#endregion

		#region private method

		/// <summary>
		/// A line contributes when it is the same field with the same data field and either the
		/// same item or any item of the base field, and CalcHelper.b accepts its path against this
		/// line's path. Errors and nulls contribute 0. currentIndex is the count collected before
		/// this line, and the sum runs through that index. Example: contributions [5, 0, 7] with
		/// this line third give a running sum of 12 and a total of 12; a zero total becomes null in
		/// slot 1.
		/// </summary>
		private object[] SumRunningValues(System.Collections.Generic.List<PivotFieldSettings> items, PivotFieldSettings item, object value, PivotFieldSettings otherItem, DataFieldModel dataField, int baseField)
		{
			System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
			int currentIndex = -1;
			ItemPath itemPath = CalcHelper.h(item.Source);
			for (int index = 0; index < items.Count; index++)
			{
				if (items[index].Equals(item))
				{
					currentIndex = values.Count;
				}
				bool sameField = false;
				bool isBaseField = false;
				bool sameItem = false;
				if (items[index].Source.mdz != null && item.Source.mdz != null)
				{
					sameField = item.Source.mdz.FieldIndex == items[index].Source.mdz.FieldIndex && item.AutoSortIndex == items[index].AutoSortIndex;
					isBaseField = item.Source.mdz.FieldIndex == baseField & sameField;
					sameItem = item.Source.mdy == items[index].Source.mdy;
				}
				else if (items[index].Source.mea != null && item.Source.mea != null)
				{
					sameField = items[index].Source.mea.m.Equals(item.Source.mea.m, System.StringComparison.OrdinalIgnoreCase);
					isBaseField = false;
					sameItem = true;
				}
				if (isBaseField || sameField & sameItem)
				{
					ItemPath otherPath = CalcHelper.h(items[index].Source);
					if (CalcHelper.b(itemPath, otherPath, baseField, true))
					{
						System.Collections.Generic.IList<int> records = this.IntersectRecords(items[index].Items, otherItem.Items);
						object total = AggregateDataField(dataField, records);
						if (total is CalcError || total == null)
						{
							values.Add(0d);
							continue;
						}
						values.Add(System.Convert.ToDouble(total));
					}
				}
			}
			double sum = values.Sum();
			double runningSum = 0;
			for (int index = 0; index <= currentIndex; index++)
			{
				runningSum += values[index];
			}
			object[] result = new object[] {
				runningSum,
				sum
			};
			if (sum == 0)
			{
				result[1] = null;
			}
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Takes the lines under the same parent as this line's base-field node, with the same
		/// field matching rules as the running total. It skips errors and nulls, removes duplicates
		/// and sorts ascending. The rank is position + 1 ascending, or count − position descending.
		/// Example: totals {30, 10, 20, 10} give [10, 20, 30]; 20 ranks 2 both ways, and 30 ranks 3
		/// ascending and 1 descending.
		/// </summary>
		private object RankValue(System.Collections.Generic.List<PivotFieldSettings> items, PivotFieldSettings item, object value, PivotFieldSettings otherItem, DataFieldModel dataField, int baseField, bool ascending)
		{
			PivotCellNode parent = this.GetBaseParent(item, baseField);
			double[] values = new double[items.Count];
			int count = 0;
			int skipped = 0;
			for (int index = 0; index < items.Count; index++)
			{
				if (this.HasAncestor(items[index], parent))
				{
					bool sameField = false;
					bool isBaseField = false;
					bool sameItem = false;
					if (items[index].Source.mdz != null && item.Source.mdz != null)
					{
						sameField = item.Source.mdz.FieldIndex == items[index].Source.mdz.FieldIndex && item.AutoSortIndex == items[index].AutoSortIndex;
						isBaseField = item.Source.mdz.FieldIndex == baseField & sameField;
						sameItem = item.Source.mdy == items[index].Source.mdy;
					}
					else if (items[index].Source.mea != null && item.Source.mea != null)
					{
						sameField = items[index].Source.mea.m.Equals(item.Source.mea.m, System.StringComparison.OrdinalIgnoreCase);
						isBaseField = false;
						sameItem = true;
					}
					if (isBaseField || sameField & sameItem)
					{
						System.Collections.Generic.IList<int> records = this.IntersectRecords(items[index].Items, otherItem.Items);
						object total = AggregateDataField(dataField, records);
						if (total is CalcError || total == null)
						{
							skipped++;
							continue;
						}
						values[count] = System.Convert.ToDouble(total);
						count++;
						continue;
					}
					skipped++;
					continue;
				}
				skipped++;
			}
			// count slots were filled and each skipped index left one slot empty, so trimming by
			// skipped keeps exactly the collected totals.
			System.Array.Resize(ref values, values.Length - skipped);
			values = values.Distinct().ToArray();
			System.Array.Sort(values);
			int position = System.Array.IndexOf((System.Array)values, value);
			if (ascending)
			{
				return position + 1;
			}
			return values.Length - position;
		}

		#endregion

		#region private method

		/// <summary>
		/// True when any node above the line's source, following cf, equals the given node; the
		/// source itself is never compared.
		/// </summary>
		private bool HasAncestor(PivotFieldSettings item, PivotCellNode ancestor)
		{
			for (PivotCellNode node = item.Source; node != null; node = node.cf)
			{
				if (node.cf != null && node.cf.Equals(ancestor))
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region private method

		/// <summary>
		/// Walks up while nodes carry mdz or mea and returns the node above the first node of the
		/// base field. Returns null when no base-field node is found before the walk stops.
		/// </summary>
		private PivotCellNode GetBaseParent(PivotFieldSettings item, int baseField)
		{
			for (PivotCellNode node = item.Source; node.mdz != null || node.mea != null; node = node.cf)
			{
				if (node.mdz != null && node.mdz.FieldIndex == baseField)
				{
					return node.cf;
				}
			}
			return null;
		}

		#endregion

		#region private method

		/// <summary>
		/// Slot 1 is the parent total on the column axis crossed with this cell's row line.
		/// valueCache is checked first, and a computed total is stored over the range CalcHelper.e
		/// gives, so later cells in that range reuse it. With no parent, slot 0 becomes null.
		/// </summary>
		private object[] CalcParentColumnTotal(int row, int column, DataFieldModel dataField, object value)
		{
			object[] result = new object[2];
			result[0] = value;
			result[1] = valueCache.Get(row, column);
			if (result[1] != null)
			{
				return result;
			}
			PivotCellNode parent = this.GetParentNode(row, column, dataField);
			if (parent == null)
			{
				result[0] = null;
				return result;
			}
			System.Collections.Generic.IList<int> records = this.IntersectRecords(parent.Records, RowItems[row].Items);
			result[1] = AggregateDataField(dataField, records);
			CellRange5 range = CalcHelper.e(dataField.o, row, column, 1, parent.Children.Count, AxisDirection.Column);
			valueCache.Set(range, result[1]);
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Same as the parent-column total, with the parent taken on the row axis and crossed with
		/// this cell's column line. A missing parent nulls both slots.
		/// </summary>
		private object[] CalcParentRowTotal(int row, int column, DataFieldModel dataField, object value)
		{
			object[] result = new object[2];
			result[0] = value;
			result[1] = valueCache.Get(row, column);
			if (result[1] != null)
			{
				return result;
			}
			PivotCellNode parent = this.GetParentNode(row, column, dataField);
			if (parent == null)
			{
				result[0] = null;
				result[1] = null;
				return result;
			}
			System.Collections.Generic.IList<int> records = this.IntersectRecords(parent.Records, ColumnItems[column].Items);
			result[1] = AggregateDataField(dataField, records);
			CellRange5 range = CalcHelper.e(dataField.o, row, column, parent.Children.Count, 1, AxisDirection.Column);
			valueCache.Set(range, result[1]);
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Returns [value, base total, compared flag, comparison.d]. The base line is found on the
		/// base field's axis and crossed with this cell's line on the other axis to give the base
		/// total. A base field on neither axis gives #N/A in slot 0.
		/// </summary>
		private object[] CalcDifferenceFrom(int row, int column, DataFieldModel dataField, object value)
		{
			int index;
			System.Collections.Generic.List<PivotFieldSettings> items;
			System.Collections.Generic.IList<int> records;
			PivotFieldSettings baseItem;
			int baseItemIndex = dataField.q;
			int baseField = dataField.p;
			object[] result = new object[4];
			CellAddress3 position = new CellAddress3 { Row = row, Column = column };
			if (PivotFields[baseField].Axis == AxisType2.AxisRow)
			{
				items = RowItems;
				index = row;
				baseItem = this.GetBaseItem(items, baseField, baseItemIndex, position, dataField, AxisDirection.Row);
				records = this.IntersectRecords(baseItem.Items, ColumnItems[column].Items);
			}
			else if (PivotFields[baseField].Axis == AxisType2.AxisCol)
			{
				items = ColumnItems;
				index = column;
				baseItem = this.GetBaseItem(items, baseField, baseItemIndex, position, dataField, AxisDirection.Column);
				records = this.IntersectRecords(RowItems[row].Items, baseItem.Items);
			}
			else
			{
				result[0] = CalcError.NA;
				return result;
			}
			result[1] = AggregateDataField(dataField, records);
			ItemPath itemPath = CalcHelper.h(items[index].Source);
			ItemPath basePath = CalcHelper.h(baseItem.Source);
			// A line whose path lacks the base field, such as a grand total, gets null value and
			// base with flags false and true. Otherwise the value is kept when CalcHelper.a
			// reports a match, else slot 0 becomes #N/A.
			if (itemPath == null || !this.PathContainsField(itemPath, baseField))
			{
				result[0] = null;
				result[1] = null;
				result[2] = false;
				result[3] = true;
				return result;
			}
			CalcResult comparison = CalcHelper.a(itemPath, basePath, baseField, baseItemIndex);
			if (comparison.c)
			{
				result[0] = value;
				result[2] = true;
				result[3] = comparison.d;
			}
			else
			{
				result[0] = CalcError.NA;
			}
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// A cache field with HasName is evaluated as a formula over the records. Otherwise the
		/// records are aggregated over cache field h with the data field's function r.
		/// </summary>
		private object AggregateDataField(DataFieldModel dataField, System.Collections.Generic.IList<int> records)
		{
			if (PivotCache.Fields[dataField.h].HasName)
			{
				return this.EvaluateCalculatedField(records, PivotCache.Fields[dataField.h], false);
			}
			return this.AggregateCacheItems(records, dataField.h, dataField.r);
		}

		#endregion

		#region private method

		/// <summary>
		/// Slot 1 is the total of the nearest node of the base field on this line's path, crossed
		/// with the other axis's line. Grand-total lines, and row lines with no mdz, blank the
		/// cell. A base field on neither axis gives #N/A.
		/// </summary>
		private object[] CalcParentTotal(int row, int column, DataFieldModel dataField, object value)
		{
			System.Collections.Generic.IList<int> records;
			PivotFieldSettings otherItem = null;
			PivotCellNode parent = null;
			int baseField = dataField.p;
			object[] result = new object[2];
			result[0] = value;
			if (PivotFields[baseField].Axis == AxisType2.AxisRow)
			{
				if (RowItems[row].SortMode == PivotSummaryFunction.Grand || RowItems[row].Source.mdz == null)
				{
					result[0] = null;
					return result;
				}
				parent = this.FindFieldNode(RowItems[row].Source, baseField);
				otherItem = ColumnItems[column];
			}
			else if (PivotFields[baseField].Axis == AxisType2.AxisCol)
			{
				if (ColumnItems[column].SortMode == PivotSummaryFunction.Grand)
				{
					result[0] = null;
					return result;
				}
				parent = this.FindFieldNode(ColumnItems[column].Source, baseField);
				otherItem = RowItems[row];
			}
			else
			{
				result[0] = CalcError.NA;
				return result;
			}
			if (parent == null)
			{
				result[0] = null;
				return result;
			}
			records = this.IntersectRecords(parent.Records, otherItem.Items);
			result[1] = AggregateDataField(dataField, records);
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Walks up through cf and returns the first node whose mdz field matches; the walk stops
		/// at the first node without mdz.
		/// </summary>
		private PivotCellNode FindFieldNode(PivotCellNode node, int fieldIndex)
		{
			for (PivotCellNode current = node; current != null; current = current.cf)
			{
				if (current.mdz == null)
				{
					break;
				}
				if (current.mdz.FieldIndex == fieldIndex)
				{
					return current;
				}
			}
			return null;
		}

		#endregion

		#region private method

		private bool PathContainsField(ItemPath path, int fieldIndex)
		{
			for (ItemPath current = path; current != null; current = current.Parent)
			{
				if (current.Field == fieldIndex)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region private method

		/// <summary>
		/// Picks the base line for difference and percent-of calculations: the previous or next
		/// matching line for the two special q values, otherwise the line for the named item. The
		/// choice is cached over the range CalcHelper.e gives, so later cells in that range reuse
		/// it.
		/// </summary>
		private PivotFieldSettings GetBaseItem(System.Collections.Generic.List<PivotFieldSettings> items, int baseField, int baseItemIndex, CellAddress3 position, DataFieldModel dataField, AxisDirection direction)
		{
			PivotFieldSettings baseItem = valueCache.Get(position.Row, position.Column) as PivotFieldSettings;
			if (baseItem != null)
			{
				return baseItem;
			}
			int index;
			if (direction == AxisDirection.Row)
			{
				index = position.Row;
			}
			else
			{
				index = position.Column;
			}
			if (baseItemIndex == this.previousItemIndex)
			{
				baseItem = this.FindPreviousItem(items, baseField, index);
			}
			else if (baseItemIndex == this.nextItemIndex)
			{
				baseItem = this.FindNextItem(items, baseField, index);
			}
			else
			{
				baseItem = this.FindBaseItem(items, baseField, baseItemIndex, index);
			}
			CellRange5 range = CalcHelper.e(dataField.o, position.Row, position.Column, RowItems.Count, ColumnItems.Count, direction);
			valueCache.Set(range, baseItem);
			return baseItem;
		}

		#endregion

		#region private method

		/// <summary>
		/// When CalcHelper.c lists several candidate lines, CalcHelper.g picks one relative to this
		/// line's index. If there is only one, or g returns null, the first candidate is used, so
		/// the list cannot be empty.
		/// </summary>
		private PivotFieldSettings FindBaseItem(System.Collections.Generic.List<PivotFieldSettings> items, int baseField, int baseItemIndex, int index)
		{
			PivotFieldSettings baseItem = null;
			System.Collections.Generic.List<int> candidates = CalcHelper.c(items, baseField, baseItemIndex);
			if (candidates.Count > 1)
			{
				baseItem = CalcHelper.g(items, candidates, index, baseField, baseItemIndex);
			}
			if (baseItem == null)
			{
				baseItem = items[candidates[0]];
			}
			return baseItem;
		}

		#endregion

		#region private method

		/// <summary>
		/// Scans backward for the nearest line whose path CalcHelper.b accepts. With none, the line
		/// itself is returned, so the base total is the cell's own total.
		/// </summary>
		private PivotFieldSettings FindPreviousItem(System.Collections.Generic.List<PivotFieldSettings> items, int baseField, int index)
		{
			ItemPath itemPath = CalcHelper.h(items[index].Source);
			for (int previous = index - 1; previous >= 0; previous--)
			{
				ItemPath otherPath = CalcHelper.h(items[previous].Source);
				if (CalcHelper.b(itemPath, otherPath, baseField, true))
				{
					return items[previous];
				}
			}
			return items[index];
		}
		#endregion

		#region private method

		/// <summary>
		/// Scans forward for the nearest line whose path CalcHelper.b accepts. With none, the line
		/// itself is returned.
		/// </summary>
		private PivotFieldSettings FindNextItem(System.Collections.Generic.List<PivotFieldSettings> items, int baseField, int index)
		{
			ItemPath itemPath = CalcHelper.h(items[index].Source);
			for (int next = index + 1; next < items.Count; next++)
			{
				ItemPath otherPath = CalcHelper.h(items[next].Source);
				if (CalcHelper.b(itemPath, otherPath, baseField, true))
				{
					return items[next];
				}
			}
			return items[index];
		}

		#endregion

		#region private method

		/// <summary>
		/// Slot 1 is the row line's total across the whole column axis: the column root's records
		/// crossed with the row line's items. It is cached per row in valueCache.RowTotals, so
		/// later cells of the same row reuse it.
		/// </summary>
		private object[] CalcRowTotal(int row, int column, DataFieldModel dataField, object value)
		{
			object[] result = new object[2];
			result[0] = value;
			result[1] = valueCache.RowTotals[row];
			if (result[1] != null)
			{
				return result;
			}
			PivotCellNode root = this.GetRoot(ColumnItems[column].Source);
			System.Collections.Generic.IList<int> records = this.IntersectRecords(root.Records, RowItems[row].Items);
			result[1] = AggregateDataField(dataField, records);
			valueCache.RowTotals[row] = result[1];
			return result;
		}
		#endregion

		#region private method

		/// <summary>
		/// Slot 1 is the column line's total across the whole row axis, cached per column in
		/// valueCache.ColumnTotals.
		/// </summary>
		private object[] CalcColumnTotal(int row, int column, DataFieldModel dataField, object value)
		{
			object[] result = new object[2];
			result[0] = value;
			result[1] = valueCache.ColumnTotals[column];
			if (result[1] != null)
			{
				return result;
			}
			PivotCellNode root = this.GetRoot(RowItems[row].Source);
			System.Collections.Generic.IList<int> records = this.IntersectRecords(root.Records, ColumnItems[column].Items);
			result[1] = AggregateDataField(dataField, records);
			valueCache.ColumnTotals[column] = result[1];
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Slot 1 is the total of all records under the row root. It is cached per data field, so
		/// each data field is aggregated once per pass.
		/// </summary>
		private object[] CalcGrandTotal(int row, int column, DataFieldModel dataField, object value)
		{
			object[] result = new object[2];
			result[0] = value;
			object cached;
			if (valueCache.GrandTotals.TryGetValue(dataField, out cached))
			{
				result[1] = cached;
				return result;
			}
			PivotCellNode root = this.GetRoot(RowItems[row].Source);
			result[1] = AggregateDataField(dataField, root.Records);
			valueCache.GrandTotals.Add(dataField, result[1]);
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// The calculation kind selects the row line's or the column line's node. A node with no cf
		/// is returned itself. Otherwise a values node (mea) is stepped over, and the node above is
		/// returned only if it carries mea, mdz or Records; else the result is null.
		/// </summary>
		private PivotCellNode GetParentNode(int row, int column, DataFieldModel dataField)
		{
			PivotCellNode node = null;
			if (dataField.o == PivotFieldCalculation.PercentOfParentRow)
			{
				node = RowItems[row].Source;
			}
			else
			{
				node = ColumnItems[column].Source;
			}
			if (node == null)
			{
				return null;
			}
			if (node.cf != null)
			{
				if (node.mea != null)
				{
					node = node.cf;
				}
				if (node == null)
				{
					return null;
				}
				if (node.cf != null)
				{
					if (node.cf.mea != null || node.cf.mdz != null || node.cf.Records != null)
					{
						return node.cf;
					}
				}
				return null;
			}
			return node;
		}

		#endregion

		#region private method

		/// <summary>
		/// Follows cf until it is null and returns the top node.
		/// </summary>
		private PivotCellNode GetRoot(PivotCellNode node)
		{
			if (node.cf != null)
			{
				return this.GetRoot(node.cf);
			}
			return node;
		}

		#endregion

		#region private method

		/// <summary>
		/// Fills CellValues for every pair of row line and column line. Each cell picks a subtotal
		/// function and a data field and aggregates the records shared by both lines. It then folds
		/// in calculated-item values, applies show-values-as, and replaces errors and nulls with
		/// the model's captions or 0.
		/// </summary>
		private void CalculateValues()
		{
			if (DataFields.Count == 0)
			{
				this.CellValues = null;
				this.visibleRecords = null;
				return;
			}
			// Calculated items on either axis turn on the per-cell check below that leaves such
			// cells to calculatedValues.
			bool hasCalculatedItems = this.HasCalculatedItems(RowFieldIndexes) || this.HasCalculatedItems(ColumnFieldIndexes);
			this.CellValues = new object[RowItems.Count, ColumnItems.Count];
			this.valueCache = new ValueCache(RowItems.Count, ColumnItems.Count);
			System.Collections.Generic.List<FormulaPart> calculatedItems = new System.Collections.Generic.List<FormulaPart>();
			for (int row = 0; row < RowItems.Count; row++)
			{
				for (int column = 0; column < ColumnItems.Count; column++)
				{
					PivotFieldSettings rowItem = RowItems[row];
					PivotFieldSettings columnItem = ColumnItems[column];
					// Only lines whose subtotal modes are both set and that are not ShowAll are
					// paired; every other cell stays null.
					if (rowItem.SubtotalMode != SubtotalType.None && columnItem.SubtotalMode != SubtotalType.None && !rowItem.ShowAll && !columnItem.ShowAll)
					{
						SubtotalType subtotal = SubtotalType.Automatic;
						// Equal modes keep that mode, and an Automatic row takes the column's
						// mode. A specific row mode needs an Automatic column; two different
						// specific modes leave the cell null. Example: Count with Automatic gives
						// Count, while Count with Max is skipped.
						if (rowItem.SubtotalMode == columnItem.SubtotalMode)
						{
							subtotal = rowItem.SubtotalMode;
						}
						else if (rowItem.SubtotalMode == SubtotalType.Automatic)
						{
							subtotal = columnItem.SubtotalMode;
						}
						else
						{
							if (columnItem.SubtotalMode != SubtotalType.Automatic)
							{
								continue;
							}
							subtotal = rowItem.SubtotalMode;
						}
						// The row line's data field wins over the column line's; when neither line
						// has one, data field 0 is used.
						int dataIndex = columnItem.AutoSortIndex;
						if (rowItem.AutoSortIndex >= 0)
						{
							dataIndex = rowItem.AutoSortIndex;
						}
						if (dataIndex < 0)
						{
							dataIndex = 0;
						}
						ConsolidationFunction function = DataFields[dataIndex].r;
						// A specific subtotal mode replaces the data field's own function r.
						if (subtotal != SubtotalType.Automatic)
						{
							function = this.ToConsolidationFunction(subtotal);
						}
						System.Collections.Generic.IList<int> records = this.IntersectRecords(rowItem.Items, columnItem.Items);
						// IntersectRecords returns null only when both item lists are null, and
						// then every visible record is used.
						if (records == null)
						{
							records = this.GetVisibleCombinations();
						}
						object value;
						// A cell on a calculated item starts as null, and its value comes only
						// from calculatedValues in ApplyCalculatedFields. The list only collects
						// for this test and is cleared after each cell.
						if (hasCalculatedItems && (this.CollectCalculatedItems(rowItem.Source, calculatedItems) || this.CollectCalculatedItems(columnItem.Source, calculatedItems)))
						{
							value = null;
						}
						else if (PivotCache.Fields[DataFields[dataIndex].h].HasName)
						{
							value = this.EvaluateCalculatedField(records, PivotCache.Fields[DataFields[dataIndex].h], false);
						}
						else
						{
							// Here the data field's h indexes PivotFields, and that field's
							// FieldIndex picks the cache field.
							value = this.AggregateCacheItems(records, PivotFields[DataFields[dataIndex].h].FieldIndex, function);
						}
						value = this.ApplyCalculatedFields(rowItem, columnItem, value, function);
						// Show-values-as runs after calculated values are folded in, while
						// valueCache is still alive.
						value = ApplyShowValuesAs(row, column, DataFields[dataIndex], value);
						// Errors become DataCaption when IsRowOrientation is set. Nulls become
						// ValuesLabel when IsColOrientation is set, and 0 otherwise.
						if (value is CalcError)
						{
							if (model.IsRowOrientation)
							{
								value = model.DataCaption;
							}
						}
						else if (value == null)
						{
							if (model.IsColOrientation)
							{
								value = model.ValuesLabel;
							}
							else
							{
								value = 0d;
							}
						}
						this.CellValues[row, column] = value;
						calculatedItems.Clear();
					}
				}
			}
			// Drops the pass caches so totals and visible records are not reused in a later pass.
			this.valueCache = null;
			this.visibleRecords = null;
		}

		#endregion

		#region internal method

		/// <summary>
		/// Returns the data cells whose row and column lines match a field-to-item map and a data
		/// field name, or null when either axis has no match.
		/// </summary>
		internal System.Collections.Generic.List<CellRange5> GetRangesForItems(System.Collections.Generic.Dictionary<int, int> items, string dataFieldName)
		{
			if (RowAxis == null || ColumnAxis == null)
			{
				// 手工修改的过滤条件，pv没有计算，需要计算一次
				if (PivotCache != null && PivotCache.lyr == 0)
				{
					// When the axes are missing and the cache's lyr is 0, the model lays out once
					// before matching.
					model.Layout();
				}
			}

			// Each value is matched to the FilterItem with that Index and replaced by its z, the
			// form the line paths use.
			items = this.ResolveItemIndexes(items);
			dataFieldName = this.ResolveDataFieldName(dataFieldName);
			// ExtractAxisItems takes each field's entry out of the map once it is matched, so a
			// field is matched on one axis at most; fields on neither axis are ignored.
			System.Collections.Generic.Dictionary<int, int> rowSelection = this.ExtractAxisItems(this.RowFieldIndexes, items);
			System.Collections.Generic.Dictionary<int, int> columnSelection = this.ExtractAxisItems(this.ColumnFieldIndexes, items);
			System.Collections.Generic.List<int> rows = this.FindMatchingPositions(RowItems, rowSelection, dataFieldName);
			System.Collections.Generic.List<int> columns = this.FindMatchingPositions(ColumnItems, columnSelection, dataFieldName);
			if (rows.Count == 0 || columns.Count == 0)
			{
				return null;
			}
			System.Collections.Generic.List<CellRange5> ranges = new System.Collections.Generic.List<CellRange5>();
			// With one matching row, every matching column is returned; with several rows, each is
			// paired only with the first matching column.
			if (rows.Count == 1)
			{
				if (columns.Count == 1)
				{
					ranges.Add(this.GetDataCell(rows[0], columns[0]));
				}
				else
				{
					foreach (int column in columns)
					{
						ranges.Add(this.GetDataCell(rows[0], column));
					}
				}
			}
			else
			{
				foreach (int row in rows)
				{
					ranges.Add(this.GetDataCell(row, columns[0]));
				}
			}
			return ranges;
		}

		#endregion

		#region private method

		private System.Collections.Generic.Dictionary<int, int> ResolveItemIndexes(System.Collections.Generic.Dictionary<int, int> items)
		{
			if (items == null || items.Count == 0)
			{
				return items;
			}
			System.Collections.Generic.Dictionary<int, int> result = new System.Collections.Generic.Dictionary<int, int>();
			using (System.Collections.Generic.Dictionary<int, int>.Enumerator enumerator = items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PivotLayoutEngine.EntryIndexFilter filter = new PivotLayoutEngine.EntryIndexFilter();
					filter.EntryItem = enumerator.Current;
					FilterItem item = PivotFields[filter.EntryItem.Key].Items.Find(filter.MatchesEntryIndex);
					result.Add(filter.EntryItem.Key, item.z);
				}
			}
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// A case-insensitive match on a data field's name is returned as given. Otherwise the name
		/// is read as a field name: the Sum data field over that field is preferred, then the first
		/// data field over it, else null.
		/// </summary>
		private string ResolveDataFieldName(string name)
		{
			PivotLayoutEngine.PivotFieldNameFilter filter = new PivotLayoutEngine.PivotFieldNameFilter();
			filter.FieldName = name;
			if (model.dataFields.Find(filter.NameEquals) != null)
			{
				return filter.FieldName;
			}
			filter.FieldIndex = this.FindFieldIndexByName(filter.FieldName);
			System.Collections.Generic.List<DataFieldModel> matches = model.dataFields.FindAll(filter.IndexEquals);
			// The Sum predicate is built once and kept in a static field for later calls.
			DataFieldModel sumField = matches.Find(PivotLayoutEngine.SumFieldFilter.SumPredicateCache ?? (PivotLayoutEngine.SumFieldFilter.SumPredicateCache = new System.Predicate<DataFieldModel>(PivotLayoutEngine.SumFieldFilter.SharedInstance.IsSumField)));
			if (sumField != null)
			{
				return sumField.m;
			}
			if (matches.Count > 0)
			{
				return matches[0].m;
			}
			return null;
		}

		#endregion

		#region public method

		/// <summary>
		/// Case-insensitive match on a cache field's Text or Tag; returns -1 when none matches.
		/// </summary>
		public int FindCacheFieldIndex(string name)
		{
			PivotLayoutEngine.CacheFieldNameFilter filter = new PivotLayoutEngine.CacheFieldNameFilter();
			filter.CacheFieldName = name;
			CellFormula cacheField = model.cache.Fields.Find(filter.MatchesCacheFieldName);
			if (cacheField != null)
			{
				return cacheField.Index;
			}
			return -1;
		}

		#endregion

		#region public method

		/// <summary>
		/// A matching cache field counts only when some data field summarizes it, and otherwise
		/// gives -1 without trying labels. Only when no cache field matches is the name compared
		/// with data field labels, returning that field's h. Example: a cache name not used as data
		/// gives -1 even if a data field carries that label.
		/// </summary>
		public int FindFieldIndexByName(string name)
		{
			PivotLayoutEngine.PivotFieldLookup lookup = new PivotLayoutEngine.PivotFieldLookup();
			lookup.LookupName = name;
			lookup.LookupField = model.cache.Fields.Find(lookup.MatchesCacheField);
			DataFieldModel dataField = model.dataFields.Find(lookup.MatchesFieldLabel);
			if (lookup.LookupField != null)
			{
				if (model.dataFields.Find(lookup.MatchesFieldCacheIndex) != null)
				{
					return lookup.LookupField.Index;
				}
				return -1;
			}
			if (dataField != null)
			{
				return dataField.h;
			}
			return -1;
		}

		#endregion

		#region private method

		private static bool MatchesCacheName(CellFormula cacheField, string name)
		{
			return string.Equals(cacheField.Text, name, System.StringComparison.OrdinalIgnoreCase) || (cacheField.Tag != null && string.Equals(cacheField.Tag, name, System.StringComparison.OrdinalIgnoreCase));
		}

		#endregion

		#region private method

		/// <summary>
		/// Adds the line offsets to the data bounds, and -1 means the last line. Example: bounds
		/// starting at row 5 with 4 row lines map row -1 to sheet row 8.
		/// </summary>
		private CellRange5 GetDataCell(int row, int column)
		{
			int cellRow = model.DataBounds.Row;
			int cellColumn = model.DataBounds.Column;
			if (row == -1)
			{
				cellRow += this.RowItems.Count - 1;
			}
			else
			{
				cellRow += row;
			}
			if (column == -1)
			{
				cellColumn += this.ColumnItems.Count - 1;
			}
			else
			{
				cellColumn += column;
			}
			return new CellRange5(cellRow, cellColumn, 1, 1);
		}

		#endregion

		#region private method

		/// <summary>
		/// Moves the entries for this axis's fields out of items and into the result; the values
		/// entry and absent fields are skipped.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, int> ExtractAxisItems(System.Collections.Generic.List<int> fieldIndexes, System.Collections.Generic.Dictionary<int, int> items)
		{
			System.Collections.Generic.Dictionary<int, int> result = new System.Collections.Generic.Dictionary<int, int>();
			if (items == null || items.Count == 0)
			{
				return result;
			}
			foreach (int fieldIndex in fieldIndexes)
			{
				if (fieldIndex >= 0 && items.ContainsKey(fieldIndex))
				{
					result.Add(fieldIndex, items[fieldIndex]);
					items.Remove(fieldIndex);
				}
			}
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// A line matches when its path holds exactly the selected fields, each with the selected
		/// item, and its data name is empty or equals dataFieldName ignoring case. An empty
		/// selection matches only lines whose path carries no field.
		/// </summary>
		private System.Collections.Generic.List<int> FindMatchingPositions(System.Collections.Generic.List<PivotFieldSettings> items, System.Collections.Generic.Dictionary<int, int> selection, string dataFieldName)
		{
			PivotLayoutEngine.ItemKeyFilter filter = new PivotLayoutEngine.ItemKeyFilter();
			filter.ExpectedItemMap = selection;
			System.Collections.Generic.List<int> positions = new System.Collections.Generic.List<int>();
			filter.ItemMap = new System.Collections.Generic.Dictionary<int, int>();
			string name = null;
			for (int index = 0; index < items.Count; index++)
			{
				if (items[index].Source != null)
				{
					CollectItemPath(items[index].Source, filter.ItemMap, ref name);
					if (name == null && items[index].AutoSortIndex >= 0)
					{
						name = DataFields[items[index].AutoSortIndex].m;
					}
					if (filter.ExpectedItemMap.Keys.Count == filter.ItemMap.Keys.Count)
					{
						if (filter.ExpectedItemMap.Keys.All(filter.KeyPredicate ?? (filter.KeyPredicate = new System.Func<int, bool>(filter.KeysMatch))))
						{
							if (string.IsNullOrEmpty(name) || string.Equals(name, dataFieldName, System.StringComparison.OrdinalIgnoreCase))
							{
								positions.Add(index);
							}
						}
					}
					filter.ItemMap.Clear();
					name = null;
				}
			}
			// -1 is the last line's index in GetDataCell, so an empty selection with no matching
			// line still yields a cell.
			if (positions.Count == 0 && filter.ExpectedItemMap.Count == 0)	//若 selection 未指定字段项，则不过滤
			{
				positions.Add(-1);
			}
			return positions;
		}

		#endregion

		#region private method

		private void SortByValues()
		{
			SortAxisByValues(RowFieldIndexes, RowAxis);
			SortAxisByValues(ColumnFieldIndexes, ColumnAxis);
		}

		#endregion

		#region private method

		/// <summary>
		/// For each field that is not sorted manually and has a Filter, it sets AggregatedValue on
		/// the children of every node one level up, using the Filter's data field over their
		/// records. It then re-sorts each child list with ItemSortComparer. The sorted copy refills
		/// the same collection, so each parent keeps its list.
		/// </summary>
		private void SortAxisByValues(System.Collections.Generic.IList<int> fieldIndexes, AxisTree axis)
		{
			// 排序(IsSortByValue)
			for (int level = 0; level < fieldIndexes.Count; level++)
			{
				PivotLayoutEngine.ItemSortComparer comparer = new PivotLayoutEngine.ItemSortComparer();
				int fieldIndex = fieldIndexes[level];
				if (fieldIndex >= 0)
				{
					comparer.SortField = PivotFields[fieldIndex];
					if (comparer.SortField.LayoutMode != PivotSortMode.Manual)
					{
						if (comparer.SortField.Filter != null)
						{
							DataFieldModel dataField = model.GetDataFieldOf(comparer.SortField.Filter);
							ConsolidationFunction function = dataField.r;
							int cacheIndex = PivotFields[dataField.h].FieldIndex;
							foreach (PivotCellNode parent in axis.GetLevelNodes(level - 1))
							{
								foreach (PivotCellNode child in parent.Children)
								{
									child.AggregatedValue = this.AggregateCacheItems(child.Records, cacheIndex, function);
								}
								System.Collections.Generic.List<PivotCellNode> sorted = parent.Children.ToList();
								sorted.Sort(comparer.SortComparison ?? (comparer.SortComparison = new System.Comparison<PivotCellNode>(comparer.CompareItems)));
								parent.Children.Clear();
								foreach (PivotCellNode child in sorted)
								{
									parent.Children.Add(child);
								}
							}
						}
					}
				}
			}
		}

		#endregion

		#region private static method

		/// <summary>
		/// Only boxed double and int convert; any other type, including null, gives null, which
		/// sorts first.
		/// </summary>
		private static System.Nullable<double> ToNullableDouble(object value)
		{
			if (value is double)
			{
				return (double)value;
			}
			if (value is int)
			{
				return (double)(int)value;
			}
			return null;
		}

		#endregion

		#region private method

		/// <summary>
		/// Kinds not listed, including Automatic, map to Sum.
		/// </summary>
		private ConsolidationFunction ToConsolidationFunction(SubtotalType type)
		{
			switch (type)
			{
				case SubtotalType.Count:
					return ConsolidationFunction.Count;
				case SubtotalType.Average:
					return ConsolidationFunction.Average;
				case SubtotalType.Max:
					return ConsolidationFunction.Max;
				case SubtotalType.Min:
					return ConsolidationFunction.Min;
				case SubtotalType.Product:
					return ConsolidationFunction.Product;
				case SubtotalType.CountNums:
					return ConsolidationFunction.CountNums;
				case SubtotalType.StdDev:
					return ConsolidationFunction.StdDev;
				case SubtotalType.StdDevP:
					return ConsolidationFunction.StdDevp;
				case SubtotalType.Var:
					return ConsolidationFunction.Var;
				case SubtotalType.VarP:
					return ConsolidationFunction.Varp;
			}
			return ConsolidationFunction.Sum;
		}

		#endregion

		#region public method

		/// <summary>
		/// Sets the page grid size, header rows, data row offset, label columns and LevelIndices
		/// from the field lists, all stored on the model. The writers and CalculateValues read
		/// these counts, so this runs before them in each pass.
		/// </summary>
		public void UpdateLayoutMetrics()
		{
			// 报表筛选域的布局
			int pageFieldCount = this.ValueItems.Count;
			if (pageFieldCount > 0)
			{
				// Filling across with PageSize 0 puts every page field in one row. Otherwise there
				// are PageSize columns and as many rows as needed, rounded up. Example: 5 fields
				// with PageSize 2 give 2 columns and 3 rows. Filling down swaps rows and columns.
				if (model.ShowGridLines)
				{
					if (model.PageSize == 0)
					{
						this.DataRowCount = 1;
						this.DataColumnCount = pageFieldCount;
					}
					else
					{
						this.DataColumnCount = model.PageSize;
						this.DataRowCount = pageFieldCount / model.PageSize;
						if (this.DataRowCount * model.PageSize < pageFieldCount)
						{
							this.DataRowCount++;
						}
					}
				}
				else
				{
					if (model.PageSize == 0)
					{
						this.DataColumnCount = 1;
						this.DataRowCount = pageFieldCount;
					}
					else
					{
						this.DataRowCount = model.PageSize;
						this.DataColumnCount = pageFieldCount / model.PageSize;
						if (this.DataColumnCount * model.PageSize < pageFieldCount)
						{
							this.DataColumnCount++;
						}
					}
				}
				// The grid needs DataRowCount rows plus a gap row above OriginRow; a shortfall
				// moves OriginRow down by that amount. Example: OriginRow 2 with 3 grid rows gives
				// −2, so OriginRow becomes 4 and the grid starts at row 0.
				int overflow = this.OriginRow - this.DataRowCount - 1;
				if (overflow < 0)
				{
					this.OriginRow -= overflow;
				}
			}
			else
			{
				this.DataRowCount = 0;
				this.DataColumnCount = 0;
			}
			this.HeaderRowCount = 1;
			// A lone values entry on columns in tabular mode needs no header row.
			if (this.ColumnFieldIndexes.Count == 1 && this.ColumnFieldIndexes[0] < 0 && this.IsTabular)
			{
				this.HeaderRowCount = 0;
			}
			// Data rows start below the header rows and one label row per column field.
			this.DataRowOffset = this.HeaderRowCount + this.ColumnFieldIndexes.Count;
			// 值字段
			bool hasDataFields = this.DataFields.Count != 0;
			// 列字段
			bool hasColumnFields = this.ColumnFieldIndexes.Count != 0;
			// 行字段
			bool hasRowFields = this.RowFieldIndexes.Count != 0;
			// 没有值字段，只有行字段或列字段
			bool onlyAxisFields = !hasDataFields && hasColumnFields | hasRowFields;
			// 列字段+值字段
			bool columnAndDataFields = hasDataFields & hasColumnFields && !hasRowFields;
			// | binds tighter than &&, so the first flag means no data fields and some axis field.
			// Without headers in either case, the header row is dropped and data moves up one row,
			// or starts at OriginRow when there are no column fields.
			if (!ShowHeaders && (onlyAxisFields | columnAndDataFields))
			{
				this.HeaderRowCount = 0;
				if (this.ColumnFieldIndexes.Count >= 1)
				{
					this.DataRowOffset -= 1;
				}
				else
				{
					this.DataRowOffset = this.HeaderRowCount;
				}
			}
			// 行字段
			if (this.RowFieldIndexes.Count > 0)
			{
				// 行字段的数据布局
				System.Collections.Generic.List<int> levels = new System.Collections.Generic.List<int>();
				// A position after a field that is both tabular and compact shares that field's
				// column. The same holds after the values entry when IsDataOnRows and
				// IsDataOnColumns are both set. Example: fields [A, B, C] with A tabular and
				// compact give levels [0, 0, 1] and ColumnLabelDepth 2.
				bool sameLevel = false;
				int level = -1;
				for (int index = 0; index < RowFieldIndexes.Count; index++)
				{
					if (!sameLevel)
					{
						level++;
					}
					levels.Add(level);
					int fieldIndex = this.RowFieldIndexes[index];
					if (fieldIndex == -2)
					{
						sameLevel = IsDataOnRows && IsDataOnColumns;
					}
					else
					{
						sameLevel = this.PivotFields[fieldIndex].UseTabularLayout && this.PivotFields[fieldIndex].IsCompact;
					}
				}
				this.LevelIndices = levels;
				this.ColumnLabelDepth = level + 1;
				return;
			}
			// Without row fields, one data field with column fields reserves one label column,
			// where WriteDataArea puts that field's caption.
			if (this.DataFields.Count == 1 && this.ColumnFieldIndexes.Count > 0)
			{
				this.ColumnLabelDepth = 1;
				return;
			}
			this.ColumnLabelDepth = 0;
		}

		#endregion

		#region public method

		public void RebuildPivotTable()
		{
			// The workbook's calculation waits while the table is rebuilt (the other version's
			// sh/amo, sg/amp pair).
			System.IDisposable batch = ((Worksheet2)model.Host).Book.CellMap.SuspendCalculation(true, true);
			try
			{
				// Clears the previous layout's area before the model's ranges are recomputed.
				this.RefreshDisplayRange();
				this.UpdateLayoutMetrics();
				// The cache is recalculated before BuildAxisTree reads RenderResult.Groups.
				PivotCache.Recalculate();
				model.Renderer.BeginLayout(RowFieldIndexes, ColumnFieldIndexes);
				RowAxis = this.BuildAxisTree(true);
				ColumnAxis = this.BuildAxisTree(false);
				// Group filters reorder and drop nodes before value sorts run; both work on the
				// trees before GetLines flattens them into line lists.
				this.ApplyGroupSorts();
				this.SortByValues();
				RowItems = this.RowAxis.GetLines();
				ColumnItems = this.ColumnAxis.GetLines();
				// Calculated-item values are computed before CalculateValues, which folds them
				// into the grid. The single-axis pass also resets the list that the cross-axis
				// pass appends to.
				this.CalculateSingleAxisItems();
				this.CalculateCrossAxisItems();
				// When no record is visible, node records become null, so each cell falls back to
				// the empty visible list.
				this.ResetSubtotalMarks();
				this.CalculateValues();
				// The new ranges are stored so the second clear covers exactly the area the new
				// layout will write.
				model.rowRange = model.DataRange;
				model.colRange = model.PageRange;
				this.RefreshDisplayRange();
				this.WriteLayout();
				this.ApplyNumberFormats();
				this.ApplyFormatRules();
				this.NotifySubscribers();
				// Drops the visible-record cache so a later pass rebuilds it.
				this.visibleRecords = null;
				model.ResetRanges();
			}
			finally
			{
				// This runs even when a step throws, closing the batch opened before the try.
				batch.Dispose();
			}
		}

		#endregion

		#region public method

		/// <summary>
		/// Rebuilds the metrics, axes and line lists without computing values or writing cells. It
		/// returns early when there is no cache or no cached groups.
		/// </summary>
		public void RefreshLayout()
		{
			if (PivotCache == null || PivotCache.dataManagerCache.Groups.Count == 0)
			{
				return;
			}
			this.UpdateLayoutMetrics();
			PivotCache.Recalculate();
			model.Renderer.Invalidate();
			model.Renderer.BeginLayout(RowFieldIndexes, ColumnFieldIndexes);
			RowAxis = this.BuildAxisTree(true);
			ColumnAxis = this.BuildAxisTree(false);
			this.ApplyGroupSorts();
			this.SortByValues();
			RowItems = this.RowAxis.GetLines();
			ColumnItems = this.ColumnAxis.GetLines();
			this.visibleRecords = null;
		}

		#endregion

		#region private method

		/// <summary>
		/// Sorts row groups over all records, then column groups over the row root's surviving
		/// records, through sortRecords.
		/// </summary>
		private void ApplyGroupSorts()
		{
			this.ApplyAxisGroupSort(RowAxis, RowFieldIndexes);
			if (RowAxis.Root != null)
			{
				this.sortRecords = RowAxis.Root.Records;
			}
			this.ApplyAxisGroupSort(ColumnAxis, ColumnFieldIndexes);
			this.sortRecords = null;
		}

		#endregion

		#region private method

		/// <summary>
		/// Finds the group filters for this axis's fields and orders them as they appear in
		/// Renderer.f. It collects each node whose children belong to a grouped field, then sorts
		/// and filters those children. Last, it re-gathers the root's records, or clears them when
		/// no child is left.
		/// </summary>
		private void ApplyAxisGroupSort(AxisTree axis, System.Collections.Generic.List<int> fieldIndexes)
		{
			System.Collections.Generic.Dictionary<int, PivotGroup> groups = model.Renderer.GetValueFilters(fieldIndexes);
			if (groups.Count == 0)
			{
				return;
			}
			// 有手动的排序条件；主要修改先前的 mdz、mdy
			System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, PivotGroup>> orderedGroups = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, PivotGroup>>();
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<PivotCellNode>> nodesByGroup = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<PivotCellNode>>();
			foreach (PivotGroup group in model.Renderer.f)
			{
				foreach (System.Collections.Generic.KeyValuePair<int, PivotGroup> entry in groups)
				{
					// Compares by reference, so groups match by identity rather than by value.
					if ((object)entry.Value == (object)group)
					{
						orderedGroups.Add(entry);
						break;
					}
				}
			}
			PivotCellNode root = axis.Root;
			if (root == null)
			{
				return;
			}
			CollectGroupNodes(groups, orderedGroups, nodesByGroup, root);
			this.SortGroupedNodes(orderedGroups, nodesByGroup);
			if (root.Children.Count > 0)
			{
				root.GatherRecords();
				return;
			}
			root.Records.Clear();
		}

		#endregion

		#region private method

		/// <summary>
		/// Processes groups in Renderer order. Each node's records are re-gathered right after its
		/// children change, so later groups see the reduced records.
		/// </summary>
		private void SortGroupedNodes(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, PivotGroup>> groups, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<PivotCellNode>> nodesByGroup)
		{
			for (int index = 0; index < groups.Count; index++)
			{
				System.Collections.Generic.List<PivotCellNode> nodes;
				if (nodesByGroup.TryGetValue(index, out nodes))
				{
					foreach (PivotCellNode node in nodes)
					{
						this.SortNodes(node.Children, groups[index].Value);
						node.GatherRecords();
					}
				}
			}
		}

		#endregion

		#region private static method

		/// <summary>
		/// A node is collected when its first child belongs to a grouped field, keyed by that
		/// group's place in orderedGroups (-1 if absent). The search then descends into every
		/// child, so nested nodes are collected as well.
		/// </summary>
		private static void CollectGroupNodes(System.Collections.Generic.Dictionary<int, PivotGroup> groups, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, PivotGroup>> orderedGroups, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<PivotCellNode>> nodesByGroup, PivotCellNode node)
		{
			PivotLayoutEngine.SubtotalSourceFilter filter = new PivotLayoutEngine.SubtotalSourceFilter();
			if (node == null || node.Children == null || node.Children.Count == 0)
			{
				return;
			}
			PivotCellNode firstChild = node.Children[0];
			if (firstChild.mdz != null && groups.TryGetValue(firstChild.mdz.FieldIndex, out filter.TargetItem))
			{
				int groupIndex = orderedGroups.FindIndex(filter.IsSameItem);
				System.Collections.Generic.List<PivotCellNode> nodes;
				if (nodesByGroup.ContainsKey(groupIndex))
				{
					nodes = nodesByGroup[groupIndex];
				}
				else
				{
					nodes = new System.Collections.Generic.List<PivotCellNode>();
					nodesByGroup.Add(groupIndex, nodes);
				}
				nodes.Add(node);
			}
			foreach (PivotCellNode child in node.Children)
			{
				CollectGroupNodes(groups, orderedGroups, nodesByGroup, child);
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// Reorders nodes by the value of the group's data field over each node's records, limited
		/// to sortRecords. Errors count as double.MinValue, so they take the lowest place. The list
		/// is copied before being cleared because it is refilled in place from the ranges group.z.ApplyToRange
		/// returns.
		/// </summary>
		private void SortNodes(System.Collections.Generic.IList<PivotCellNode> nodes, PivotGroup group)
		{
			System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
			foreach (PivotCellNode node in nodes)
			{
				object value;
				int dataIndex = group.MeasureField;
				ConsolidationFunction function = DataFields[dataIndex].r;
				if (PivotCache.Fields[DataFields[dataIndex].h].HasName)
				{
					value = this.EvaluateCalculatedField(this.IntersectRecords(node.Records, this.sortRecords), PivotCache.Fields[DataFields[dataIndex].h], false);
				}
				else
				{
					value = this.AggregateCacheItems(this.IntersectRecords(node.Records, this.sortRecords), PivotFields[DataFields[dataIndex].h].FieldIndex, function);
				}
				if (value is CalcError)
				{
					values.Add(double.MinValue);
					continue;
				}
				values.Add(System.Convert.ToDouble(value));
			}
			// ApplyToRange returns index spans over 0 to the node count. Nodes are refilled in
			// span order, and indexes outside every span are dropped.
			ValueGrouper grouper = new ValueGrouper(model, values);
			IndexRange range = default(IndexRange);
			range.Set(0, nodes.Count);
			System.Collections.Generic.IEnumerable<IndexSpan> ranges = group.AutoFilter.ApplyToRange(grouper, new IndexSpan(range.Start, range.End));
			System.Collections.Generic.List<PivotCellNode> original = new System.Collections.Generic.List<PivotCellNode>(nodes);
			nodes.Clear();
			foreach (IndexSpan part in ranges)
			{
				for (int index = part.Start; index < part.End; index++)
				{
					nodes.Add(original[index]);
				}
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// Sends the data bounds and sheet name to each entry of LayoutBlocks through afc.
		/// </summary>
		private void NotifySubscribers()
		{
			System.Collections.Generic.List<CellRange5> ranges = new System.Collections.Generic.List<CellRange5>();
			ranges.Add(model.DataBounds);
			foreach (PivotNotifier subscriber in model.LayoutBlocks)
			{
				subscriber.afc(Sheet.Name, ranges);
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// Index of the values entry (-2), or -1. Callers test Position &lt; this value, which is
		/// never true when the axis has no values entry.
		/// </summary>
		private int FindDataFieldPosition(System.Collections.Generic.IList<int> fieldIndexes)
		{
			for (int index = 0; index < fieldIndexes.Count; index++)
			{
				if (fieldIndexes[index] == -2)
				{
					return index;
				}
			}
			return -1;
		}

		#endregion

		#region private method

		/// <summary>
		/// The root is null when the axis has no fields, or has no visible records and no
		/// calculated nodes to add.
		/// </summary>
		private AxisTree BuildAxisTree(bool isRowAxis)
		{
			AxisTree tree = new AxisTree();
			tree.Table = model;
			tree.IsRowAxis = isRowAxis;
			if (isRowAxis)
			{
				tree.Fields = RowFieldIndexes;
			}
			else
			{
				tree.Fields = ColumnFieldIndexes;
			}
			tree.DataPosition = this.FindDataFieldPosition(tree.Fields);			// 行、列轴的二层字段是"值"字段，值字段的位置
			tree.Root = this.BuildAxisRoot(tree);
			return tree;
		}

		#endregion

		#region private method

		/// <summary>
		/// Sorts the visible record indexes by each field's item order, then walks them once,
		/// building one path of nodes per distinct item combination. Each leaf holds its records.
		/// Records are then gathered to parents, calculated nodes added, parents linked, levels
		/// numbered, empty records filled and the values level inserted.
		/// </summary>
		private PivotCellNode BuildAxisRoot(AxisTree tree)
		{
			PivotLayoutEngine.ItemOrderComparer comparer = new PivotLayoutEngine.ItemOrderComparer();
			comparer.Owner = this;
			if (tree.Fields == null || !tree.Fields.Any())
			{
				return null;
			}
			System.Collections.Generic.List<int> fieldIndexes = new System.Collections.Generic.List<int>();
			// 行（或列）字段，在CacheFiled中的索引
			comparer.SortFieldIndexes = new System.Collections.Generic.List<int>();
			// 行（或列）字段的项索引（整数索引，用于排序）。-2的值为"值"字段项，"值"字段位于末尾
			comparer.SortItemOrders = new System.Collections.Generic.List<int[]>();
			foreach (int fieldIndex in tree.Fields)
			{
				if (fieldIndex >= 0)
				{
					fieldIndexes.Add(fieldIndex);
					int cacheIndex = PivotFields[fieldIndex].FieldIndex;
					comparer.SortFieldIndexes.Add(cacheIndex);
					// orders maps a cache item index to that item's position in the field's Items
					// list plus one. Entries left at 0 belong to items that are not
					// PivotSummaryFunction.Index or have t set; they sort ahead of every listed item and
					// give mdy -1. Example: Items [B (aa 1), A (aa 0)] give orders[1] = 1 and
					// orders[0] = 2, so records holding B come first.
					int[] orders = new int[PivotCache.Fields[cacheIndex].EffectiveItems.Count];
					System.Collections.Generic.List<FilterItem> items = PivotFields[fieldIndex].Items;
					for (int index = 0; index < items.Count; index++)
					{
						FilterItem item = items[index];
						if (item.ItemType == PivotSummaryFunction.Index && !item.Hidden)
						{
							orders[item.Index] = index + 1;
						}
					}
					comparer.SortItemOrders.Add(orders);
				}
			}
			bool otherAxisHasCalculated;
			if (tree.IsRowAxis)
			{
				otherAxisHasCalculated = this.HasCalculatedItems(ColumnFieldIndexes);
			}
			else
			{
				otherAxisHasCalculated = this.HasCalculatedItems(RowFieldIndexes);
			}
			bool addCalculatedNodes = ((this.HasCalculatedItems(tree.Fields) && fieldIndexes.Count > 0) || otherAxisHasCalculated);
			PivotCellNode root = new PivotCellNode(tree);
			root.Records = null;
			if (comparer.SortFieldIndexes.Count > 0)
			{
				// Only visible records are used; with none and no calculated nodes, the axis has
				// no root.
				System.Collections.Generic.List<int> records = this.GetVisibleCombinations();
				if (records.Count == 0 && !addCalculatedNodes)
				{
					return null;
				}
				if (records.Count != 0)
				{
					// Sorting makes records with the same item path adjacent, which the grouping
					// loop below needs.
					records.Sort(comparer.CompareCacheRows);
					System.Collections.Generic.List<int> currentRecord = PivotCache.RenderResult.Groups[records[0]];
					PivotCellNode node = null;
					PivotCellNode parent = root;
					for (int level = 0; level < comparer.SortFieldIndexes.Count; level++)
					{
						node = new PivotCellNode(tree);
						// mdy is the item's place in Items, found as its order minus one, so items
						// left at 0 get -1.
						node.mdy = comparer.SortItemOrders[level][currentRecord[comparer.SortFieldIndexes[level]]] - 1;
						node.mdz = PivotFields[fieldIndexes[level]];
						node.cf = parent; parent.Children.Add(node);
						parent = node;
					}
					if (node == null)
					{
						throw new System.InvalidOperationException("CacheField was not found");
					}
					node.Records.Add(records[0]);
					for (int index = 1; index < records.Count; index++)
					{
						System.Collections.Generic.List<int> record = PivotCache.RenderResult.Groups[records[index]];
						for (int level = 0; level < comparer.SortFieldIndexes.Count; level++)
						{
							int cacheIndex = comparer.SortFieldIndexes[level];
							// The first field that differs climbs back to that level, and new
							// nodes are built from there down. Example: fields (Region, City) and
							// a record that differs only in City climbs one level and adds a new
							// City node under the same Region.
							if (record[cacheIndex] != currentRecord[cacheIndex])
							{
								currentRecord = record;
								for (int up = comparer.SortFieldIndexes.Count - 1; up >= level; up--)
								{
									parent = parent.cf;
								}
								for (int depth = level; depth < comparer.SortFieldIndexes.Count; depth++)
								{
									node = new PivotCellNode(tree);
									node.mdy = comparer.SortItemOrders[depth][currentRecord[comparer.SortFieldIndexes[depth]]] - 1;
									node.mdz = PivotFields[fieldIndexes[depth]];
									node.cf = parent; parent.Children.Add(node);
									parent = node;
								}
							}
						}
						node.Records.Add(records[index]);
					}
				}
			}
			// Gathering runs before calculated nodes are added, since AddCalculatedNodes reads
			// parent.Records.
			root.GatherRecords();
			if (addCalculatedNodes)
			{
				this.AddCalculatedNodes(root, tree, otherAxisHasCalculated, 0);
			}
			root.LinkParents();
			root.NumberLevels(-1);
			root.FillEmptyRecords();
			if (tree.DataPosition >= 0)		//需要销毁可见项防止变成过滤条件
			{
				root.InsertDataLevel();
			}
			return root;
		}

		#endregion

		#region internal method

		/// <summary>
		/// Builds once per pass the record indexes that survive page selections, hidden items and
		/// Renderer.PassesRecord. Each cache field gets one hidden flag per item; item indexes that
		/// are negative or past the flag array are not tested.
		/// </summary>
		internal System.Collections.Generic.List<int> GetVisibleCombinations()
		{
			if (visibleRecords == null)
			{
				visibleRecords = new System.Collections.Generic.List<int>();
			}
			else
			{
				return visibleRecords;
			}
			System.Collections.Generic.List<bool[]> hiddenItems = new System.Collections.Generic.List<bool[]>();
			// 初始在都给值给 false
			foreach (CellFormula cacheField in PivotCache.Fields)
			{
				hiddenItems.Add(new bool[cacheField.EffectiveItems.Count]);
			}
			// 隐藏的项
			foreach (PivotField field in model.fields)
			{
				// 字段在页字段区域时，只保留选中的项
				if (field.Axis == AxisType2.AxisPage && !field.NeedsRebuild)
				{
					PivotItemSettings pageItem = field.FindPageField();
					// A page field with a chosen item hides every other item of that field and
					// skips its per-item flags. Fields with NeedsRebuild set fall through to the
					// per-item flags.
					if (pageItem.Order > -1)
					{
						int selectedIndex = field.Items[pageItem.Order].Index;
						for (int index = 0; index < hiddenItems[field.FieldIndex].Length; index++)
						{
							if (index != selectedIndex)
							{
								hiddenItems[field.FieldIndex][index] = true;
							}
						}
						continue;
					}
				}
				// 字段有手动过滤条件
				foreach (FilterItem item in field.Items)
				{
					// Only items of kind PivotSummaryFunction.Index with t set are hidden here.
					if (item.ItemType == PivotSummaryFunction.Index && item.Hidden)
					{
						hiddenItems[field.FieldIndex][item.Index] = true;
					}
				}
			}
			// A record is kept only when none of its items is hidden and the renderer passes its
			// group.
			for (int recordIndex = 0; recordIndex < PivotCache.RenderResult.Groups.Count; recordIndex++)
			{
				System.Collections.Generic.List<int> record = PivotCache.RenderResult.Groups[recordIndex];
				bool visible = true;
				// 条目 recordIndex 是否有手动过滤条件
				bool included = model.Renderer.PassesRecord(PivotCache.dataManagerCache.Groups[recordIndex]);
				for (int fieldIndex = 0; fieldIndex < record.Count; fieldIndex++)
				{
					if (record[fieldIndex] >= 0 && hiddenItems[fieldIndex].Length > record[fieldIndex] && hiddenItems[fieldIndex][record[fieldIndex]])
					{
						visible = false;
						break;
					}
				}
				if (visible & included)
				{
					visibleRecords.Add(recordIndex);
				}
			}
			return visibleRecords;
		}

		#endregion

		#region private method

		/// <summary>
		/// Merge-style intersection of two ascending lists. A null list means no restriction, and
		/// the other list is returned as the same instance. Example: [1, 3, 5, 8] and [3, 4, 5]
		/// give [3, 5].
		/// </summary>
		private System.Collections.Generic.IList<int> IntersectRecords(System.Collections.Generic.IList<int> first, System.Collections.Generic.IList<int> second)
		{
			if (first == null)
			{
				return second;
			}
			if (second == null)
			{
				return first;
			}
			int firstIndex = 0;
			int secondIndex = 0;
			System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>();
			while (firstIndex < first.Count && secondIndex < second.Count)
			{
				int firstValue = first[firstIndex];
				int secondValue = second[secondIndex];
				if (firstValue == secondValue)
				{
					result.Add(firstValue);
					firstIndex++;
					secondIndex++;
					continue;
				}
				if (firstValue < secondValue)
				{
					firstIndex++;
					continue;
				}
				secondIndex++;
			}
			return result;
		}

		#endregion

		#region internal method

		/// <summary>
		/// The first item of kind PivotAxisCode.E returns its error at once. When every item is of kind
		/// PivotAxisCode.M the result is null. A function that yields null, or one not listed, gives 0.
		/// </summary>
		internal object AggregateCacheItems(System.Collections.Generic.IList<int> records, int cacheIndex, ConsolidationFunction function)
		{
			bool hasValues = false;
			foreach (int record in records)
			{
				// Each record stores one index per cache field into that field's EffectiveItems.
				int itemIndex = PivotCache.RenderResult.Groups[record][cacheIndex];
				CellValue2 value = PivotCache.Fields[cacheIndex].EffectiveItems[itemIndex];
				if (value.Kind == PivotAxisCode.E)
				{
					return value.ErrorValue;
				}
				if (value.Kind != PivotAxisCode.M)
				{
					hasValues = true;
				}
			}
			if (!hasValues)
			{
				return null;
			}
			object result = null;
			switch (function)
			{
				// Numeric functions take N items as numbers and D items as OLE Automation dates;
				// other kinds are left out.
				case ConsolidationFunction.Sum:
					result = PivotCalculations.Sum(this.GetNumericValues(records, cacheIndex));
					break;
				case ConsolidationFunction.Varp:
					result = PivotCalculations.VarianceP(this.GetNumericValues(records, cacheIndex));
					break;
				case ConsolidationFunction.Var:
					result = PivotCalculations.Variance(this.GetNumericValues(records, cacheIndex));
					break;
				case ConsolidationFunction.StdDevp:
					result = PivotCalculations.StdDevP(this.GetNumericValues(records, cacheIndex));
					break;
				case ConsolidationFunction.StdDev:
					result = PivotCalculations.StdDev(this.GetNumericValues(records, cacheIndex));
					break;
				case ConsolidationFunction.Product:
					result = PivotCalculations.Product(this.GetNumericValues(records, cacheIndex));
					break;
				case ConsolidationFunction.Min:
					result = PivotCalculations.Min(this.GetComparableValues(records, cacheIndex));
					break;
				case ConsolidationFunction.Max:
					result = PivotCalculations.Max(this.GetComparableValues(records, cacheIndex));
					break;
				case ConsolidationFunction.Average:
					result = PivotCalculations.Average(this.GetNumericValues(records, cacheIndex));
					break;
				case ConsolidationFunction.CountNums:
					result = this.CountNumbers(records, cacheIndex);
					break;
				case ConsolidationFunction.Count:
					result = this.CountValues(records, cacheIndex);
					break;
				// Counts distinct cache item indexes of kind PivotAxisCode.N. Example: numeric items
				// [4, 4, 7] count 2.
				case ConsolidationFunction.DistinctCount:
					result = this.CountDistinctNumbers(records, cacheIndex);
					break;
				default:
					break;
			}
			if (result != null)
			{
				return result;
			}
			return 0d;
		}

		#endregion

		#region internal method

		/// <summary>
		/// Combines the cell's own value with every calculated value whose cell lies under both
		/// this row line and column line, using AggregateValues with the cell's function. The first
		/// error found is returned as is. With no calculated values the value is unchanged; with
		/// nothing to combine the result is null.
		/// </summary>
		internal object ApplyCalculatedFields(PivotFieldSettings rowItem, PivotFieldSettings columnItem, object value, ConsolidationFunction function)
		{
			if (calculatedValues == null || calculatedValues.Count == 0)
			{
				return value;
			}
			System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
			if (value != null)
			{
				values.Add(System.Convert.ToDouble(value));
			}
			foreach (CalculatedValue calculated in calculatedValues)
			{
				if (calculated.LiesUnder(rowItem.Source, columnItem.Source))
				{
					if (calculated.Value is CalcError)
					{
						return calculated.Value;
					}
					values.Add(System.Convert.ToDouble(calculated.Value));
				}
			}
			if (values.Count == 0)
			{
				return null;
			}
			return this.AggregateValues(values, function);
		}

		#endregion

		#region private method

		/// <summary>
		/// Numbers are taken as they are and dates as OLE Automation dates; every other kind is
		/// skipped.
		/// </summary>
		private System.Collections.Generic.List<double> GetNumericValues(System.Collections.Generic.IList<int> records, int cacheIndex)
		{
			System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
			foreach (int record in records)
			{
				int itemIndex = PivotCache.RenderResult.Groups[record][cacheIndex];
				CellValue2 value = PivotCache.Fields[cacheIndex].EffectiveItems[itemIndex];
				if (value.Kind == PivotAxisCode.N)
				{
					values.Add(value.NumberValue);
					continue;
				}
				if (value.Kind == PivotAxisCode.D)
				{
					values.Add(value.DateValue.ToOADate());
				}
			}
			return values;
		}

		#endregion

		#region private method

		private System.Collections.Generic.List<double> GetComparableValues(System.Collections.Generic.IList<int> records, int cacheIndex)
		{
			System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
			foreach (int record in records)
			{
				int itemIndex = PivotCache.RenderResult.Groups[record][cacheIndex];
				CellValue2 value = PivotCache.Fields[cacheIndex].EffectiveItems[itemIndex];
				if (value.Kind == PivotAxisCode.N)
				{
					values.Add(value.NumberValue);
					continue;
				}
				if (value.Kind == PivotAxisCode.D)
				{
					values.Add(value.DateValue.ToOADate());
				}
			}
			return values;
		}

		#endregion

		#region private method

		/// <summary>
		/// Counts items of any kind except M; returns null when there are none, which
		/// AggregateCacheItems turns into 0.
		/// </summary>
		private int? CountValues(System.Collections.Generic.IList<int> records, int cacheIndex)
		{
			int count = 0;
			bool found = false;
			foreach (int record in records)
			{
				int itemIndex = PivotCache.RenderResult.Groups[record][cacheIndex];
				if (PivotCache.Fields[cacheIndex].EffectiveItems[itemIndex].Kind != PivotAxisCode.M)
				{
					count++;
					found = true;
				}
			}
			if (found)
			{
				return count;
			}
			return null;
		}

		#endregion

		#region private method

		/// <summary>
		/// Counts only N items; returns null when there are none.
		/// </summary>
		private int? CountNumbers(System.Collections.Generic.IList<int> records, int cacheIndex)
		{
			int count = 0;
			bool found = false;
			foreach (int record in records)
			{
				int itemIndex = PivotCache.RenderResult.Groups[record][cacheIndex];
				if (PivotCache.Fields[cacheIndex].EffectiveItems[itemIndex].Kind == PivotAxisCode.N)
				{
					count++;
					found = true;
				}
			}
			if (found)
			{
				return count;
			}
			return null;
		}

		#endregion

		#region private method

		/// <summary>
		/// Distinctness is by cache item index, so numbers stored as the same item count once.
		/// </summary>
		private int? CountDistinctNumbers(System.Collections.Generic.IList<int> records, int cacheIndex)
		{
			int count = 0;
			bool found = false;
			System.Collections.Generic.HashSet<int> seen = new System.Collections.Generic.HashSet<int>();
			foreach (int record in records)
			{
				int itemIndex = PivotCache.RenderResult.Groups[record][cacheIndex];
				if (PivotCache.Fields[cacheIndex].EffectiveItems[itemIndex].Kind == PivotAxisCode.N && !seen.Contains(itemIndex))
				{
					seen.Add(itemIndex);
					count++;
					found = true;
				}
			}
			if (found)
			{
				return count;
			}
			return null;
		}

		#endregion

		#region internal method

		/// <summary>
		/// Turns a Condition into data-area ranges. Its entries split into row fields, column
		/// fields and data fields under -2; matching lines are found on each axis, and BuildRanges
		/// crosses them. Returns null for a null condition, or unless both IsEnabled and
		/// IsCaseSensitive are set.
		/// </summary>
		internal System.Collections.Generic.List<CellRange5> GetCellRanges(Condition options)
		{
			if (options == null || this.IsSelectionIgnored(options))
			{
				return null;
			}
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> selection = this.GetSelectedItems(options);
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> rowSelection = this.ExtractAxisSelection(this.RowFieldIndexes, selection);
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> columnSelection = this.ExtractAxisSelection(this.ColumnFieldIndexes, selection);
			System.Collections.Generic.List<string> dataFieldNames = new System.Collections.Generic.List<string>();
			if (selection != null && selection.ContainsKey(-2))
			{
				foreach (int dataIndex in selection[-2])
				{
					dataFieldNames.Add(this.DataFields[dataIndex].m);
				}
			}
			System.Collections.Generic.List<int> rows = this.FindSelectedPositions(this.RowItems, rowSelection, dataFieldNames);
			System.Collections.Generic.List<int> columns = this.FindSelectedPositions(this.ColumnItems, columnSelection, dataFieldNames);
			return this.BuildRanges(rows, columns).ToList();
		}

		#endregion

		#region private method

		/// <summary>
		/// One span per selected column, covering each selected row, or every data row when no row
		/// is listed. CalcOperand combines the spans before they are returned.
		/// </summary>
		private System.Collections.Generic.IEnumerable<CellRange5> BuildRanges(System.Collections.Generic.List<int> rows, System.Collections.Generic.List<int> columns)
		{
			// 重叠的区域合并
			int startRow = model.DataBounds.Row;
			int startColumn = model.DataBounds.Column;
			CalcOperand ranges = new CalcOperand();
			foreach (int column in columns)
			{
				int cellColumn = startColumn + column;
				CellRun range = new CellRun
				{
					ivk = cellColumn,
					d = 1
				};
				if (rows == null || rows.Count == 0)
				{
					range.e.Add(startRow, RowItems.Count, true);
				}
				else
				{
					foreach (int row in rows)
					{
						int cellRow = startRow + row;
						range.e.Add(cellRow, 1, true);
					}
				}
				ranges.Add(range, true);
			}
			return ranges.ac();
		}

		#endregion

		#region private method

		private bool IsSelectionIgnored(Condition options)
		{
			if (options.IsEnabled && options.IsCaseSensitive)
			{
				return false;
			}
			return true;
		}

		#endregion

		#region private method

		/// <summary>
		/// Maps each entry's Index to its Targets. A repeated Index makes Dictionary.Add throw.
		/// </summary>
		private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> GetSelectedItems(Condition options)
		{
			if (options.Items == null || options.Items.Count == 0)
			{
				return null;
			}
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> selection = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
			foreach (ConditionItem item in options.Items)
			{
				selection.Add(item.Index, item.Targets);
			}
			return selection;
		}

		#endregion

		#region private method

		/// <summary>
		/// Like FindMatchingPositions, but each field accepts any item from its list and the data
		/// name must be one of several. There is no -1 fallback, so no match gives an empty list.
		/// </summary>
		private System.Collections.Generic.List<int> FindSelectedPositions(System.Collections.Generic.List<PivotFieldSettings> items, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> selection, System.Collections.Generic.List<string> dataFieldNames)
		{
			PivotLayoutEngine.ItemSetFilter filter = new PivotLayoutEngine.ItemSetFilter();
			filter.ItemSets = selection;
			System.Collections.Generic.List<int> positions = new System.Collections.Generic.List<int>();
			filter.FieldItemMap = new System.Collections.Generic.Dictionary<int, int>();
			string name = null;
			for (int index = 0; index < items.Count; index++)
			{
				if (items[index].Source != null)
				{
					CollectItemPath(items[index].Source, filter.FieldItemMap, ref name);
					if (name == null && items[index].AutoSortIndex >= 0)
					{
						name = this.DataFields[items[index].AutoSortIndex].m;
					}
					if (filter.ItemSets.Keys.Count == filter.FieldItemMap.Keys.Count)
					{
						if (filter.ItemSets.Keys.All(filter.SetKeyPredicate ?? (filter.SetKeyPredicate = new System.Func<int, bool>(filter.ContainsSelectedValue))))
						{
							if (string.IsNullOrEmpty(name) || this.ContainsName(name, dataFieldNames))
							{
								positions.Add(index);
							}
						}
					}
					filter.FieldItemMap.Clear();
					name = null;
				}
			}
			return positions;
		}

		#endregion

		#region private method

		private bool ContainsName(string name, System.Collections.Generic.List<string> names)
		{
			foreach (string candidate in names)
			{
				if (string.Equals(candidate, name, System.StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region private method

		private System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> ExtractAxisSelection(System.Collections.Generic.List<int> fieldIndexes, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> selection)
		{
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> result = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
			if (selection == null || selection.Count == 0)
			{
				return result;
			}
			foreach (int fieldIndex in fieldIndexes)
			{
				if (fieldIndex >= 0 && selection.ContainsKey(fieldIndex))
				{
					result.Add(fieldIndex, selection[fieldIndex]);
					selection.Remove(fieldIndex);
				}
			}
			return result;
		}

		#endregion

		#region internal method

		/// <summary>
		/// Returns null unless the range lies wholly inside the data bounds. Otherwise every item
		/// on the covered row and column lines is collected per field. Fields whose items are all
		/// covered are dropped as no restriction, and the rest become ConditionItems. Example: a
		/// range over all Region items and one City item yields only the City entry.
		/// </summary>
		internal Condition GetSelectionFromRange(CellRange5 range)
		{
			Condition options = new Condition();
			CellRange5 dataArea =
				new CellRange5(model.DataBounds.Row, model.DataBounds.Column, model.DataBounds.RowCount, model.DataBounds.ColumnCount);
			dataArea.Intersect(range);
			if (!dataArea.Equals(range))
			{
				return null;
			}
			System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> selection = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
			int columnOffset = (range.Column - model.DataBounds.Column);
			int rowOffset = (range.Row - model.DataBounds.Row);
			this.CollectSelection(rowOffset, rowOffset + range.RowCount, selection, this.RowItems);
			this.CollectSelection(columnOffset, columnOffset + range.ColumnCount, selection, this.ColumnItems);
			System.Collections.Generic.List<int> completeFields = new System.Collections.Generic.List<int>();
			foreach (System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<int>> entry in selection)
			{
				// A field counts as complete when the distinct collected items equal its Items
				// count.
				if (model.fields[entry.Key].Items.Count == entry.Value.Count)
				{
					completeFields.Add(entry.Key);
				}
			}
			foreach (int fieldIndex in completeFields)
			{
				selection.Remove(fieldIndex);
			}
			options.IsEnabled = true;
			foreach (System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<int>> entry in selection)
			{
				options.Items.Add(new ConditionItem
				{
					Index = entry.Key,
					Targets = entry.Value
				});
			}
			return options;
		}

		#endregion

		#region private method

		private void CollectSelection(int start, int end, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> selection, System.Collections.Generic.List<PivotFieldSettings> items)
		{
			for (int index = start; index < end; index++)
			{
				PivotFieldSettings item = items[index];
				string dataName = null;
				if (item.Source != null)
				{
					this.CollectSelectedItems(item.Source, selection, ref dataName);
				}
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// The same upward walk as CollectItemPath, but it keeps every distinct item per field
		/// instead of only the first.
		/// </summary>
		private void CollectSelectedItems(PivotCellNode node, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> selection, ref string dataName)
		{
			if (node.mdz != null)
			{
				int fieldIndex = node.mdz.FieldIndex;
				int itemIndex = node.mdy;
				if (!selection.ContainsKey(fieldIndex))
				{
					selection.Add(fieldIndex, new System.Collections.Generic.List<int>() { itemIndex });
				}
				else
				{
					if (!selection[fieldIndex].Contains(itemIndex))
					{
						selection[fieldIndex].Add(itemIndex);
					}
				}
			}
			if (node.mea != null)
			{
				dataName = node.mea.m;
			}
			if (node.cf != null)
			{
				this.CollectSelectedItems(node.cf, selection, ref dataName);
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// True as soon as any item of any listed field passes IsCalculatedItem. The values entry
		/// is skipped, and the indexes address the cache field list directly.
		/// </summary>
		private bool HasCalculatedItems(System.Collections.Generic.List<int> fieldIndexes)
		{
			foreach (int fieldIndex in fieldIndexes)
			{
				if (fieldIndex != -2)
				{
					System.Collections.Generic.List<CellValue2> items = PivotCache.Fields[fieldIndex].EffectiveItems;
					for (int index = 0; index < items.Count; index++)
					{
						if (this.IsCalculatedItem(fieldIndex, index))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		#endregion

		#region private method

		private bool IsCalculatedItem(int fieldIndex, int itemIndex)
		{
			return PivotCache.IsItemVisible(fieldIndex, itemIndex);
		}

		#endregion

		#region private method

		/// <summary>
		/// Each field named in LookupIndex is aggregated over the records, recursing for formula
		/// fields; null becomes 0. Sheet.Substitute then evaluates cacheField.Value with those
		/// name-to-value pairs. Sum is used unless useDataFieldFunction is set and a data field
		/// over that field exists, in which case its r is used.
		/// </summary>
		private object EvaluateCalculatedField(System.Collections.Generic.IList<int> records, CellFormula cacheField, bool useDataFieldFunction = false)
		{
			PivotCache.EnsureFieldFormula(cacheField);
			System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();
			using (System.Collections.Generic.Dictionary<string, int>.Enumerator enumerator = cacheField.LookupIndex.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					PivotLayoutEngine.FieldIdFilter filter = new PivotLayoutEngine.FieldIdFilter();
					filter.FieldEntry = enumerator.Current;
					object value;
					if (PivotCache.Fields[filter.FieldEntry.Value].HasName)
					{
						value = this.EvaluateCalculatedField(records, PivotCache.Fields[filter.FieldEntry.Value], false);
					}
					else
					{
						ConsolidationFunction function = ConsolidationFunction.Sum;
						if (useDataFieldFunction)
						{
							DataFieldModel dataField = DataFields.Find(filter.MatchesFieldId);
							if (dataField != null)
							{
								function = dataField.r;
							}
						}
						value = this.AggregateCacheItems(records, filter.FieldEntry.Value, function);
					}
					if (value == null)
					{
						value = 0d;
					}
					values.Add(filter.FieldEntry.Key, value);
				}
			}
			return Sheet.Substitute(cacheField.Value, values);
		}

		#endregion

		#region private method

		/// <summary>
		/// Evaluates a calculated item's formula. Each condition's total, over records narrowed by
		/// every condition taken so far, is bound under a name-and-item key. A volatile condition
		/// item recurses into its own rule. Sheet.Substitute evaluates the rule's CachedValue with
		/// these pairs.
		/// </summary>
		private object EvaluateCalculatedItem(System.Collections.Generic.IList<int> records, FilterRule rule, DataFieldModel dataField, System.Collections.Generic.List<FormulaPart> conditions, ConsolidationFunction function, bool? isRowFirst = null, PivotFieldSettings rowItem = null, PivotFieldSettings columnItem = null)
		{
			PivotCache.EnsureCalculatedFormula(rule);
			System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();
			foreach (FormulaPart condition in rule.Conditions)
			{
				object value;
				if (PivotCache.Fields[condition.a].EffectiveItems[condition.b].IsVolatile)
				{
					System.Collections.Generic.List<FormulaPart> nested = new System.Collections.Generic.List<FormulaPart>() { new FormulaPart(condition.a, condition.b) };
					value = this.EvaluateCalculatedItem(records, PivotCache.GetLastMatchingItem(nested), dataField, conditions, function, isRowFirst, rowItem, columnItem);
				}
				else
				{
					// conditions is shared with callers and with recursion. The condition is added
					// only for this aggregate and removed afterwards, so the list returns to its
					// earlier state.
					conditions.Add(condition);
					value = this.AggregateCacheItems(this.FilterItemsBySelection(records, conditions), PivotFields[dataField.h].FieldIndex, function);
					// In the cross-axis pass, calculated values of sibling lines holding the same
					// item are folded in.
					if (rowItem != null && columnItem != null && isRowFirst != null)
					{
						value = this.SumCalculatedSiblings(value, condition, rowItem, columnItem, function, (bool)isRowFirst);
					}
					conditions.Remove(condition);
				}
				if (value == null)
				{
					value = 0d;
				}
				// A name starting with a quote goes through WrapQuotedSections. A name with a
				// space, or one that parses as a number, is wrapped in single quotes. Example: c
				// "Region" and d "North East" give the key Region['North East'].
				string itemName = condition.d;
				if (itemName.StartsWith("'"))
				{
					itemName = FormulaDecoder.WrapQuotedSections(itemName);
				}
				else
				{
					double number;
					if (itemName.Contains(' ') || (double.TryParse(itemName, out number)))
					{
						itemName = "'" + itemName + "'";
					}
				}
				values.Add(condition.c + "[" + itemName + "]", value);
			}
			return Sheet.Substitute(rule.CachedValue, values);
		}

		#endregion

		#region internal method

		/// <summary>
		/// Keeps records whose item matches every condition (field a, item b) and returns them as a
		/// new list; an empty condition list keeps all records.
		/// </summary>
		internal System.Collections.Generic.IList<int> FilterItemsBySelection(System.Collections.Generic.IList<int> records, System.Collections.Generic.List<FormulaPart> conditions)
		{
			PivotLayoutEngine.ExcludedItemFilter filter = new PivotLayoutEngine.ExcludedItemFilter();
			filter.Selection = conditions;
			filter.SelectionOwner = this;
			System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>(records);
			result.RemoveAll(filter.IsExcludedItem);
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// For each plain condition, appends the records that match it together with the outer
		/// conditions; calculated conditions recurse into their own rule. A record matching several
		/// conditions is appended once for each.
		/// </summary>
		private void CollectCalculatedRecords(System.Collections.Generic.IList<int> records, System.Collections.Generic.List<int> result, FilterRule rule, System.Collections.Generic.List<FormulaPart> conditions)
		{
			PivotCache.EnsureCalculatedFormula(rule);
			foreach (FormulaPart condition in rule.Conditions)
			{
				if (this.IsCalculatedItem(condition.a, condition.b))
				{
					System.Collections.Generic.List<FormulaPart> nested = new System.Collections.Generic.List<FormulaPart>() { new FormulaPart(condition.a, condition.b) };
					this.CollectCalculatedRecords(records, result, PivotCache.GetLastMatchingItem(nested), conditions);
					continue;
				}
				conditions.Add(condition);
				result.AddRange(this.FilterItemsBySelection(records, conditions));
				conditions.Remove(condition);
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// Computes leaf cells where exactly one of the row line and column line carries a
		/// calculated item, and stores each value in calculatedValues instead of CellValues.
		/// Subtotal and data-field choice follow the same rules as CalculateValues.
		/// </summary>
		private void CalculateSingleAxisItems()
		{
			if (DataFields.Count == 0)
			{
				this.CellValues = null;
				this.visibleRecords = null;
				return;
			}
			this.calculatedValues = new System.Collections.Generic.List<CalculatedValue>();
			if (!(this.HasCalculatedItems(RowFieldIndexes) || this.HasCalculatedItems(ColumnFieldIndexes)))
			{
				return;
			}
			for (int row = 0; row < RowItems.Count; row++)
			{
				for (int column = 0; column < ColumnItems.Count; column++)
				{
					PivotFieldSettings rowItem = RowItems[row];
					PivotFieldSettings columnItem = ColumnItems[column];
					if (rowItem.SubtotalMode != SubtotalType.None && columnItem.SubtotalMode != SubtotalType.None && !rowItem.ShowAll && !columnItem.ShowAll)
					{
						SubtotalType subtotal = SubtotalType.Automatic;
						if (rowItem.SubtotalMode == columnItem.SubtotalMode)
						{
							subtotal = rowItem.SubtotalMode;
						}
						else if (rowItem.SubtotalMode == SubtotalType.Automatic)
						{
							subtotal = columnItem.SubtotalMode;
						}
						else
						{
							if (columnItem.SubtotalMode != SubtotalType.Automatic)
							{
								continue;
							}
							subtotal = rowItem.SubtotalMode;
						}
						int dataIndex = columnItem.AutoSortIndex;
						if (rowItem.AutoSortIndex >= 0)
						{
							dataIndex = rowItem.AutoSortIndex;
						}
						if (dataIndex < 0)
						{
							dataIndex = 0;
						}
						ConsolidationFunction function = DataFields[dataIndex].r;
						if (subtotal != SubtotalType.Automatic)
						{
							function = this.ToConsolidationFunction(subtotal);
						}
						System.Collections.Generic.IList<int> records = this.IntersectRecords(rowItem.Items, columnItem.Items) ?? this.GetVisibleCombinations();
						System.Collections.Generic.List<FormulaPart> conditions = new System.Collections.Generic.List<FormulaPart>();
						bool rowCalculated = this.CollectCalculatedItems(rowItem.Source, conditions);
						bool columnCalculated = this.CollectCalculatedItems(columnItem.Source, conditions);
						// Cells where both lines are calculated are left to
						// CalculateCrossAxisItems.
						if (!(rowCalculated && columnCalculated) && (rowCalculated | columnCalculated))
						{
							FilterRule rule = PivotCache.GetLastMatchingItem(conditions);
							if (this.IsLeaf(rowItem.Source) && this.IsLeaf(columnItem.Source))
							{
								object value;
								if (PivotCache.Fields[DataFields[dataIndex].h].HasName)
								{
									value = this.EvaluateCalculatedField(records, PivotCache.Fields[DataFields[dataIndex].h], true);
								}
								else
								{
									value = this.EvaluateCalculatedItem(records, rule, DataFields[dataIndex], new System.Collections.Generic.List<FormulaPart>(), function);
								}
								this.calculatedValues.Add(new CalculatedValue(rowItem, columnItem, value));
							}
						}
					}
				}
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// Runs only when both axes have calculated items. For leaf cells where both lines carry
		/// one, the conditions from both axes are joined and the rule for the joined list is
		/// evaluated.
		/// </summary>
		private void CalculateCrossAxisItems()
		{
			if (DataFields.Count == 0)
			{
				this.CellValues = null;
				this.visibleRecords = null;
				return;
			}
			if (!(this.HasCalculatedItems(RowFieldIndexes) && this.HasCalculatedItems(ColumnFieldIndexes)))
			{
				return;
			}
			System.Collections.Generic.List<FormulaPart> rowConditions = new System.Collections.Generic.List<FormulaPart>();
			System.Collections.Generic.List<FormulaPart> columnConditions = new System.Collections.Generic.List<FormulaPart>();
			for (int row = 0; row < RowItems.Count; row++)
			{
				for (int column = 0; column < ColumnItems.Count; column++)
				{
					PivotFieldSettings rowItem = RowItems[row];
					PivotFieldSettings columnItem = ColumnItems[column];
					if (rowItem.SubtotalMode != SubtotalType.None && columnItem.SubtotalMode != SubtotalType.None && !rowItem.ShowAll && !columnItem.ShowAll)
					{
						SubtotalType subtotal = SubtotalType.Automatic;
						if (rowItem.SubtotalMode == columnItem.SubtotalMode)
						{
							subtotal = rowItem.SubtotalMode;
						}
						else if (rowItem.SubtotalMode == SubtotalType.Automatic)
						{
							subtotal = columnItem.SubtotalMode;
						}
						else
						{
							if (columnItem.SubtotalMode != SubtotalType.Automatic)
							{
								continue;
							}
							subtotal = rowItem.SubtotalMode;
						}
						int dataIndex = columnItem.AutoSortIndex;
						if (rowItem.AutoSortIndex >= 0)
						{
							dataIndex = rowItem.AutoSortIndex;
						}
						if (dataIndex < 0)
						{
							dataIndex = 0;
						}
						ConsolidationFunction function = DataFields[dataIndex].r;
						if (subtotal != SubtotalType.Automatic)
						{
							function = this.ToConsolidationFunction(subtotal);
						}
						System.Collections.Generic.List<int> records = new System.Collections.Generic.List<int>();
						bool rowCalculated = this.CollectCalculatedItems(rowItem.Source, rowConditions);
						bool columnCalculated = this.CollectCalculatedItems(columnItem.Source, columnConditions);
						if (rowCalculated && columnCalculated && this.IsLeaf(rowItem.Source) && this.IsLeaf(columnItem.Source))
						{
							// IsAfter decides which axis's siblings SumCalculatedSiblings scans.
							bool isRowFirst = PivotCache.IsAfter(rowConditions, columnConditions);
							rowConditions.AddRange(columnConditions);
							FilterRule rule = PivotCache.GetLastMatchingItem(rowConditions);
							object value = this.EvaluateCalculatedItem(records, rule, DataFields[dataIndex], new System.Collections.Generic.List<FormulaPart>(), function, isRowFirst, rowItem, columnItem);
							this.calculatedValues.Add(new CalculatedValue(rowItem, columnItem, value));
						}
						// The condition lists are reused for every cell, so they are cleared after
						// each pair.
						rowConditions.Clear();
						columnConditions.Clear();
					}
				}
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// At this level, nodes for calculated items are added when the field has an item group,
		/// directly or through its Shared TopCount, or at deeper levels when the other axis has
		/// calculated items. A calculated item in the parent's group range gets records from
		/// CollectCalculatedRecords, sorted, and replaces a node at the same position only for a
		/// shared group with the item visible. Missing plain items are inserted at their position.
		/// The call recurses into every child.
		/// </summary>
		private void AddCalculatedNodes(PivotCellNode parent, AxisTree tree, bool otherAxisHasCalculated, int level)
		{
			if (level < tree.Fields.Count && tree.Fields[level] > -1)
			{
				PivotField field = PivotFields[tree.Fields[level]];
				if (PivotCache.HasItemGroup(field.FieldIndex) || (PivotCache.Fields[field.FieldIndex].Shared != null && PivotCache.Fields[field.FieldIndex].Shared.TopCount >= 0 && PivotCache.HasItemGroup(PivotCache.Fields[field.FieldIndex].Shared.TopCount)) || (otherAxisHasCalculated && level > 0))
				{
					CellFormula cacheField = PivotCache.Fields[field.FieldIndex];
					// FilterItem：字段中的数据项； mdy：索引
					PivotLayoutEngine.PageIndexFilter filter = new PivotLayoutEngine.PageIndexFilter();
					filter.PageIndex = 0;
					while (filter.PageIndex < field.Items.Count - 1)
					{
						FilterItem item = field.Items[filter.PageIndex];
						if (!item.Hidden && this.model.Renderer.PassesItem(field.FieldIndex, item.Index))
						{
							PivotCellNode node = new PivotCellNode(tree)
							{
								mdz = field,
								mdy = filter.PageIndex
							};
							if (this.IsCalculatedItem(field.FieldIndex, item.Index))
							{
								if (this.IsInGroupRange(parent, field.FieldIndex, item.Index))
								{
									PivotCellNode existing = parent.Children.Cast<PivotCellNode>().ToList().Find(filter.MatchesPageIndex);
									if (existing == null || (cacheField.Shared != null && cacheField.Shared.TopCount >= 0 && PivotCache.IsItemVisible(field.FieldIndex, item.Index)))
									{
										if (existing != null)
										{
											parent.Children.Remove(existing);
										}
										FilterRule rule = PivotCache.GetLastMatchingItem(new System.Collections.Generic.List<FormulaPart>()
										{
											new FormulaPart(field.FieldIndex, item.Index)
										});
										System.Collections.Generic.List<int> records = new System.Collections.Generic.List<int>();
										if (cacheField.Shared == null || cacheField.Shared.TopCount < 0)
										{
											// A null parent record list stands for every record in
											// the cache.
											System.Collections.Generic.List<int> indexList = parent.Records ?? new System.Collections.Generic.List<int>(Enumerable.Range(0, PivotCache.RenderResult.Groups.Count));
											this.CollectCalculatedRecords(indexList, records, rule,
												new System.Collections.Generic.List<FormulaPart>());
										}
										records.Sort();
										node.Records = records;
										this.AddChildNodes(node, tree, otherAxisHasCalculated, level + 1);
										parent.Children.Add(node);
									}
								}
							}
							else if (otherAxisHasCalculated && level >= 0 || this.HasDataFieldsBelow(level + 1, tree.Fields))
							{
								if (parent.Children.Cast<PivotCellNode>().ToList().Find(filter.MatchesPageCounter) == null)
								{
									if (level == 0)
									{
										node.Records = this.FindRecordsWithItem(field.FieldIndex, item.Index);
									}
									// The insert position is capped at the list length.
									parent.Children.Insert(filter.PageIndex > parent.Children.Count ? parent.Children.Count : filter.PageIndex, node);
								}
							}
						}
						filter.PageIndex++;
					}
				}
				foreach (PivotCellNode child in parent.Children)
				{
					this.AddCalculatedNodes(child, tree, otherAxisHasCalculated, level + 1);
				}
			}
		}

		#endregion

		#region private method

		/// <summary>
		/// Walks up through cf. At the first node whose cache field is inactive and whose Shared
		/// TopCount equals fieldIndex, the item is in range only if ColumnIndexes[itemIndex] equals
		/// that node's shared item index; invalid indexes give false. With no such node, the item
		/// is in range.
		/// </summary>
		private bool IsInGroupRange(PivotCellNode node, int fieldIndex, int itemIndex)
		{
			for (PivotCellNode current = node; current != null && current.mdz != null; current = current.cf)
			{
				int cacheIndex = current.mdz.FieldIndex;
				if (cacheIndex < 0 || cacheIndex >= PivotCache.Fields.Count)
				{
					return false;
				}
				CellFormula cacheField = PivotCache.Fields[cacheIndex];
				LookupOptions range = cacheField.Shared;
				if (!cacheField.IsActive && range != null && range.TopCount == fieldIndex && range.ColumnIndexes.Count > 0)
				{
					if (itemIndex < 0 || itemIndex >= range.ColumnIndexes.Count || current.mdy < 0 || current.mdy >= current.mdz.Items.Count)
					{
						return false;
					}
					int sharedIndex = current.mdz.Items[current.mdy].Index;
					return sharedIndex >= 0 && sharedIndex < range.Values.Count && range.ColumnIndexes[itemIndex] == sharedIndex;
				}
			}
			return true;
		}

		#endregion

		#region private method

		/// <summary>
		/// A linear scan over every cache record, so the result is in ascending order.
		/// </summary>
		private System.Collections.Generic.List<int> FindRecordsWithItem(int cacheIndex, int itemIndex)
		{
			System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>();
			System.Collections.Generic.List<System.Collections.Generic.List<int>> records = PivotCache.RenderResult.Groups;
			for (int index = 0; index < records.Count; index++)
			{
				if (records[index][cacheIndex] == itemIndex)
				{
					result.Add(index);
				}
			}
			return result;
		}

		#endregion

		#region private method

		/// <summary>
		/// Builds a child for each non-calculated item of the field after node's own field on the
		/// axis. Each child gets node.Records filtered by that item's position, and the call
		/// recurses into it. When a calculated item was seen, AddCalculatedNodes adds those items
		/// at the next level.
		/// </summary>
		private void AddChildNodes(PivotCellNode node, AxisTree tree, bool otherAxisHasCalculated, int level)
		{
			PivotLayoutEngine.FieldPositionHolder holder = new PivotLayoutEngine.FieldPositionHolder();
			int nextLevel = tree.Fields.IndexOf(node.mdz.FieldIndex) + 1;
			if (nextLevel >= tree.Fields.Count)
			{
				return;
			}
			holder.Field = PivotFields[tree.Fields[nextLevel]];
			System.Collections.Generic.List<FilterItem> items = PivotFields[tree.Fields[nextLevel]].Items;
			bool hasCalculated = false;
			holder.Index = 0;
			while (holder.Index < items.Count - 1)
			{
				if (this.IsCalculatedItem(holder.Field.FieldIndex, items[holder.Index].Index))
				{
					hasCalculated = true;
				}
				else
				{
					PivotLayoutEngine.ItemPositionFilter filter = new PivotLayoutEngine.ItemPositionFilter();
					filter.PositionHolder = holder;
					PivotCellNode child = new PivotCellNode(tree)
					{
						mdz = filter.PositionHolder.Field,
						mdy = filter.PositionHolder.Index
					};
					filter.Positions = PivotCache.RenderResult.Groups;
					child.Records = node.Records.FindAll(filter.MatchesSelectedIndex);
					this.AddChildNodes(child, tree, otherAxisHasCalculated, level + 1);
					node.Children.Add(child);
				}
				holder.Index++;
			}
			if (hasCalculated)
			{
				this.AddCalculatedNodes(node, tree, otherAxisHasCalculated, level + 1);
			}
		}

		#endregion

		#region internal method

		/// <summary>
		/// Combines values that are already aggregates. Count and CountNums add them, since each
		/// input is itself a count. A null result becomes 0.
		/// </summary>
		internal double AggregateValues(System.Collections.Generic.List<double> values, ConsolidationFunction function)
		{
			double? result;
			result = null;
			switch (function)
			{
				case ConsolidationFunction.Sum:
				case ConsolidationFunction.CountNums:
				case ConsolidationFunction.Count:
					result = PivotCalculations.Sum(values);
					return result ?? 0d;
				case ConsolidationFunction.Product:
					result = PivotCalculations.Product(values);
					return result ?? 0d;
				case ConsolidationFunction.Min:
					result = PivotCalculations.Min(values);
					return result ?? 0d;
				case ConsolidationFunction.Max:
					result = PivotCalculations.Max(values);
					return result ?? 0d;
				case ConsolidationFunction.Average:
				case ConsolidationFunction.DistinctCount:
				case ConsolidationFunction.Unknown:
					return result ?? 0d;
			}
			return result ?? 0d;
		}

		#endregion

		#region private method

		/// <summary>
		/// Walks up through cf and adds each calculated item found as a field and cache item index
		/// pair. Returns whether any was found; the walk stops at the first node without mdz.
		/// </summary>
		private bool CollectCalculatedItems(PivotCellNode node, System.Collections.Generic.List<FormulaPart> items)
		{
			if (node == null)
			{
				return false;
			}
			if (node.mdz == null)
			{
				return false;
			}
			int fieldIndex = node.mdz.FieldIndex;
			int itemIndex = node.mdz.Items[node.mdy].Index;
			if (this.IsCalculatedItem(fieldIndex, itemIndex))
			{
				items.Add(new FormulaPart(fieldIndex, itemIndex));
				if (node.cf != null)
				{
					this.CollectCalculatedItems(node.cf, items);
				}
				return true;
			}
			return node.cf != null && this.CollectCalculatedItems(node.cf, items);
		}

		#endregion

		#region private method

		/// <summary>
		/// A null node counts as a leaf.
		/// </summary>
		private bool IsLeaf(PivotCellNode node)
		{
			return node == null || node.Children.Count == 0;
		}

		#endregion

		#region private method

		/// <summary>
		/// Adds to value the calculated values stored for sibling lines holding the condition's
		/// item, each crossed with the other axis's line. The siblings are the children of cf on
		/// the axis isRowFirst selects. The first error is returned as is, and AggregateValues
		/// combines the rest with function.
		/// </summary>
		private object SumCalculatedSiblings(object value, FormulaPart condition, PivotFieldSettings rowItem, PivotFieldSettings columnItem, ConsolidationFunction function, bool isRowFirst)
		{
			System.Collections.Generic.List<double> values = new System.Collections.Generic.List<double>();
			if (value != null)
			{
				values.Add(System.Convert.ToDouble(value));
			}
			System.Collections.Generic.IList<PivotCellNode> siblings;
			if (isRowFirst)
			{
				siblings = rowItem.Source.cf.Children;
			}
			else
			{
				siblings = columnItem.Source.cf.Children;
			}
			foreach (PivotCellNode sibling in siblings)
			{
				if (sibling.mdz.FieldIndex == condition.a && sibling.mdz.Items[sibling.mdy].Index == condition.b)
				{
					foreach (CalculatedValue calculated in this.calculatedValues)
					{
						object calculatedValue = null;
						if (isRowFirst && calculated.LiesUnder(sibling, columnItem.Source))
						{
							calculatedValue = calculated.Value;
						}
						if (!isRowFirst && calculated.LiesUnder(rowItem.Source, sibling))
						{
							calculatedValue = calculated.Value;
						}
						if (calculatedValue != null)
						{
							if (calculatedValue is CalcError)
							{
								return calculatedValue;
							}
							values.Add(System.Convert.ToDouble(calculatedValue));
						}
					}
				}
			}
			return this.AggregateValues(values, function);
		}

		#endregion

		#region public method

		/// <summary>
		/// True when any field from level onward, other than the values entry, has an item group.
		/// </summary>
		public bool HasDataFieldsBelow(int level, System.Collections.Generic.List<int> fieldIndexes)
		{
			int count = 0;
			for (; level < fieldIndexes.Count; level++)
			{
				int fieldIndex = fieldIndexes[level];
				if (fieldIndex != -2 && this.PivotCache.HasItemGroup(fieldIndex))
				{
					count++;
				}
			}
			return count > 0;
		}

		#endregion

		#region public method

		/// <summary>
		/// Acts only when no record is visible: it clears Records on every node of both axes.
		/// </summary>
		public void ResetSubtotalMarks()
		{
			System.Collections.Generic.List<int> records = this.GetVisibleCombinations();
			if (records != null && records.Count > 0)
			{
				return;
			}
			this.ClearChildOutputs(this.RowAxis.Root);
			this.ClearChildOutputs(this.ColumnAxis.Root);
		}

		#endregion

		#region public method

		/// <summary>
		/// Recursively sets Records to null on the node and all of its descendants; a null node is
		/// ignored.
		/// </summary>
		public void ClearChildOutputs(PivotCellNode node)
		{
			if (node == null)
			{
				return;
			}
			node.Records = null;
			if (node.Children.Count > 0)
			{
				foreach (PivotCellNode child in node.Children)
				{
					this.ClearChildOutputs(child);
				}
			}
		}

		#endregion

		/// <summary>
		/// Holds the Sum test; the static delegate field lets ResolveDataFieldName build its
		/// predicate once.
		/// </summary>
		[System.Serializable]
		private sealed class SumFieldFilter
		{
			public static readonly PivotLayoutEngine.SumFieldFilter SharedInstance = new PivotLayoutEngine.SumFieldFilter();
			public static System.Predicate<DataFieldModel> SumPredicateCache;

			internal bool IsSumField(DataFieldModel dataField)
			{
				return dataField.r == ConsolidationFunction.Sum;
			}
		}

		/// <summary>
		/// Carries one map entry so Find can match the FilterItem whose Index equals the entry's
		/// value.
		/// </summary>
		private sealed class EntryIndexFilter
		{
			public System.Collections.Generic.KeyValuePair<int, int> EntryItem;

			internal bool MatchesEntryIndex(FilterItem item)
			{
				return item.Index == this.EntryItem.Value;
			}
		}

		/// <summary>
		/// State for ResolveDataFieldName's two searches: first by name, then by h against
		/// FieldIndex.
		/// </summary>
		private sealed class PivotFieldNameFilter
		{
			public string FieldName;
			public int FieldIndex;

			internal bool NameEquals(DataFieldModel dataField)
			{
				return string.Equals(this.FieldName, dataField.m, System.StringComparison.OrdinalIgnoreCase);
			}

			internal bool IndexEquals(DataFieldModel dataField)
			{
				return dataField.h == this.FieldIndex;
			}
		}

		private sealed class CacheFieldNameFilter
		{
			public string CacheFieldName;

			internal bool MatchesCacheFieldName(CellFormula cacheField)
			{
				return PivotLayoutEngine.MatchesCacheName(cacheField, this.CacheFieldName);
			}
		}

		/// <summary>
		/// MatchesFieldCacheIndex reads LookupField, so it is only called after LookupField has
		/// been found non-null.
		/// </summary>
		private sealed class PivotFieldLookup
		{
			public string LookupName;
			public CellFormula LookupField;

			internal bool MatchesCacheField(CellFormula cacheField)
			{
				return PivotLayoutEngine.MatchesCacheName(cacheField, this.LookupName);
			}

			internal bool MatchesFieldLabel(DataFieldModel dataField)
			{
				return string.Equals(dataField.m, this.LookupName, System.StringComparison.OrdinalIgnoreCase);
			}

			internal bool MatchesFieldCacheIndex(DataFieldModel dataField)
			{
				return dataField.h == this.LookupField.Index;
			}
		}

		/// <summary>
		/// KeysMatch reads the current line's ItemMap, which FindMatchingPositions refills and
		/// clears for each line.
		/// </summary>
		private sealed class ItemKeyFilter
		{
			public System.Collections.Generic.Dictionary<int, int> ItemMap;
			public System.Collections.Generic.Dictionary<int, int> ExpectedItemMap;
			public System.Func<int, bool> KeyPredicate;

			internal bool KeysMatch(int fieldIndex)
			{
				return this.ItemMap.ContainsKey(fieldIndex) && this.ItemMap[fieldIndex] == this.ExpectedItemMap[fieldIndex];
			}
		}

		private sealed class ItemSortComparer
		{
			public PivotField SortField;
			public System.Comparison<PivotCellNode> SortComparison;

			/// <summary>
			/// Nulls sort before numbers and numbers sort ascending. Descending flips the whole
			/// result, so nulls go last.
			/// </summary>
			internal int CompareItems(PivotCellNode first, PivotCellNode second)
			{
				System.Nullable<double> firstValue = PivotLayoutEngine.ToNullableDouble(first.AggregatedValue);
				System.Nullable<double> secondValue = PivotLayoutEngine.ToNullableDouble(second.AggregatedValue);
				int result = 0;
				if (!firstValue.HasValue && !secondValue.HasValue)
				{
					result = 0;
				}
				else if (firstValue.HasValue && secondValue.HasValue)
				{
					if (firstValue.Value < secondValue.Value)
					{
						result = -1;
					}
					else if (firstValue.Value > secondValue.Value)
					{
						result = 1;
					}
					else
					{
						result = 0;
					}
				}
				else if (!firstValue.HasValue)
				{
					result = -1;
				}
				else
				{
					result = 1;
				}
				if (this.SortField.LayoutMode == PivotSortMode.Descending)
				{
					result *= -1;
				}
				return result;
			}
		}

		/// <summary>
		/// TargetItem is filled by TryGetValue before IsSameItem runs, and it matches by reference.
		/// </summary>
		private sealed class SubtotalSourceFilter
		{
			public PivotGroup TargetItem;

			internal bool IsSameItem(System.Collections.Generic.KeyValuePair<int, PivotGroup> entry)
			{
				return (object)entry.Value == (object)this.TargetItem;
			}
		}

		private sealed class ItemOrderComparer
		{
			public PivotLayoutEngine Owner;
			public System.Collections.Generic.List<int> SortFieldIndexes;
			public System.Collections.Generic.List<int[]> SortItemOrders;

			/// <summary>
			/// Compares two cache records field by field using item orders. Equal item indexes, or
			/// equal orders, move on to the next field, and 0 means the same path.
			/// </summary>
			internal int CompareCacheRows(int first, int second)
			{
				System.Collections.Generic.List<int> firstRecord = this.Owner.PivotCache.RenderResult.Groups[first];
				System.Collections.Generic.List<int> secondRecord = this.Owner.PivotCache.RenderResult.Groups[second];
				for (int index = 0; index < this.SortFieldIndexes.Count; index++)
				{
					int cacheIndex = this.SortFieldIndexes[index];
					int firstItem = firstRecord[cacheIndex];
					int secondItem = secondRecord[cacheIndex];
					if (firstItem != secondItem)
					{
						int[] orders = this.SortItemOrders[index];
						if (orders[firstItem] < orders[secondItem])
						{
							return -1;
						}
						if (orders[firstItem] > orders[secondItem])
						{
							return 1;
						}
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// ContainsSelectedValue checks that the line's item for the field is among the selected
		/// items.
		/// </summary>
		private sealed class ItemSetFilter
		{
			public System.Collections.Generic.Dictionary<int, int> FieldItemMap;
			public System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> ItemSets;
			public System.Func<int, bool> SetKeyPredicate;

			internal bool ContainsSelectedValue(int fieldIndex)
			{
				return this.FieldItemMap.ContainsKey(fieldIndex) && this.ItemSets[fieldIndex].Contains(this.FieldItemMap[fieldIndex]);
			}
		}

		private sealed class FieldIdFilter
		{
			public System.Collections.Generic.KeyValuePair<string, int> FieldEntry;

			internal bool MatchesFieldId(DataFieldModel dataField)
			{
				return dataField.h == this.FieldEntry.Value;
			}
		}

		/// <summary>
		/// A record is excluded when any condition's field holds a different item; with no
		/// conditions nothing is excluded.
		/// </summary>
		private sealed class ExcludedItemFilter
		{
			public System.Collections.Generic.List<FormulaPart> Selection;
			public PivotLayoutEngine SelectionOwner;

			internal bool IsExcludedItem(int record)
			{
				foreach (FormulaPart condition in this.Selection)
				{
					if (this.SelectionOwner.PivotCache.RenderResult.Groups[record][condition.a] != condition.b)
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Both predicates compare mdy with the current PageIndex. AddCalculatedNodes moves
		/// PageIndex as it loops, and each Find runs at once.
		/// </summary>
		private sealed class PageIndexFilter
		{
			public int PageIndex;

			internal bool MatchesPageIndex(PivotCellNode node)
			{
				return node.mdy == this.PageIndex;
			}

			internal bool MatchesPageCounter(PivotCellNode node)
			{
				return node.mdy == this.PageIndex;
			}
		}

		/// <summary>
		/// Shared with ItemPositionFilter, so the predicate sees the field and index AddChildNodes
		/// is on when FindAll runs.
		/// </summary>
		private sealed class FieldPositionHolder
		{
			public PivotField Field;
			public int Index;
		}

		private sealed class ItemPositionFilter
		{
			public System.Collections.Generic.List<System.Collections.Generic.List<int>> Positions;
			public PivotLayoutEngine.FieldPositionHolder PositionHolder;

			internal bool MatchesSelectedIndex(int record)
			{
				return this.Positions[record][this.PositionHolder.Field.FieldIndex] == this.PositionHolder.Index;
			}
		}
	}
}
