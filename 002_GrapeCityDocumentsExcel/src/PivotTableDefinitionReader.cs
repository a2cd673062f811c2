/*
 * Reads one pivot table definition on a worksheet into a PivotTableModel and attaches it to the
 * sheet's pivot tables. The constructor registers child readers for location, fields, row and
 * column field references, row and column items, data fields, page fields, formats, style info,
 * filters and extLst. Reset makes the model the children share, ReadAttribute and ReadJson set the
 * model's own members, and Complete applies defaults, unlocks the model and adds it. cacheId
 * resolves the pivot cache through cacheIdMap and the document's ox list, so that map must already
 * hold every cacheId the definitions use.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class PivotTableDefinitionReader : PivotTableElementBase
	{
		private readonly Worksheet2 sheet;

		private readonly SpreadsheetDocument document;

		/// <summary>
		/// Maps a definition's cacheId to a position in document.Styles.ox; the Dictionary indexer
		/// throws KeyNotFoundException for a cacheId it lacks.
		/// </summary>
		private readonly Dictionary<int, int> cacheIdMap;

		/// <summary>
		/// Records whether the current definition carried indent, so that Complete knows to apply
		/// the default; Reset clears it for each definition.
		/// </summary>
		private bool hasIndent;

		/// <summary>
		/// Children are created once and reused for every definition; they reach each new model
		/// through the PivotTableElementBase.Reset propagation.
		/// </summary>
		public PivotTableDefinitionReader(SpreadsheetDocument document, Worksheet2 sheet, Dictionary<int, int> cacheIdMap, LoadOptions options)
		{
			this.sheet = sheet;
			this.document = document;
			this.cacheIdMap = cacheIdMap;
			this.f.Add(new PivotLocationReader());
			this.f.Add(new PivotFieldsReader(options));
			this.f.Add(new PivotFieldRefsReader(true));
			this.f.Add(new PivotFieldRefsReader(false));
			this.f.Add(new PivotRowColItemsReader(true));
			this.f.Add(new PivotRowColItemsReader(false));
			this.f.Add(new PivotDataFieldsReader(options));
			this.f.Add(new PivotPageFieldsReader());
			this.f.Add(new PivotFormatsReader(options));
			this.f.Add(new PivotTableStyleInfoReader());
			this.f.Add(new PivotFiltersReader());
			this.f.Add(new PivotTableExtLstReader());
		}

		public override void Reset()
		{
			// A new model is made for each definition. It is created before base.Reset, so
			// children get this instance.
			this.PivotTable = new PivotTableModel(this.sheet);
			// These defaults are set before any attribute is read: useAutoFormatting can turn
			// autoRefresh on and multipleFieldFilters can turn useCustomList off. isLocked stays
			// true until Complete.
			this.PivotTable.autoRefresh = false;
			this.PivotTable.isLocked = true;
			this.PivotTable.useCustomList = true;
			this.hasIndent = false;
			base.Reset();
		}

		public override void ReadAttribute(JsonReader2 reader)
		{
			// Each key writes one model member, often under a different name (showError sets
			// IsRowOrientation, tag sets name), so match by the case label; unlisted keys are
			// ignored.
			switch (reader.aai())
			{
				case "applyAlignmentFormats":
					this.PivotTable.showRowHeaders = reader.aac();
					return;
				case "applyBorderFormats":
					this.PivotTable.showColHeaders = reader.aac();
					return;
				case "applyFontFormats":
					this.PivotTable.showRowGrand = reader.aac();
					return;
				case "applyNumberFormats":
					this.PivotTable.showColGrand = reader.aac();
					return;
				case "applyPatternFormats":
					this.PivotTable.showFilters = reader.aac();
					return;
				case "applyWidthHeightFormats":
					this.PivotTable.showSubtotals = reader.aac();
					return;
				case "asteriskTotals":
					this.PivotTable.compactLayout = reader.aac();
					return;
				case "autoFormatId":
					this.PivotTable.dataFieldIndex = reader.aad();
					return;
				case "cacheId":
					// cacheId is kept in sheetIndex and then mapped: with cacheIdMap {5: 0},
					// cacheId 5 sets sheetIndex to 5 and cache to ox[0].
					this.PivotTable.sheetIndex = reader.aad();
					this.PivotTable.cache = this.document.Styles.ox[this.cacheIdMap[this.PivotTable.sheetIndex]];
					return;
				case "chartFormat":
					this.PivotTable.pageFieldIndex = reader.aad();
					return;
				case "colGrandTotals":
					this.PivotTable.showValuesAxis = reader.aac();
					return;
				case "colHeaderCaption":
					this.PivotTable.valuesCaption = reader.aaf();
					return;
				case "compact":
					this.PivotTable.isSingleData = reader.aac();
					return;
				case "compactData":
					this.PivotTable.hasGrandTotals = reader.aac();
					return;
				case "createdVersion":
					this.PivotTable.maxRowCount = reader.aad();
					return;
				case "customListSort":
					this.PivotTable.autoFit = reader.aac();
					return;
				case "dataCaption":
					this.PivotTable.valuesFieldName = reader.aaf();
					return;
				case "disableFieldList":
					this.PivotTable.mergeLabels = reader.aac();
					return;
				case "editData":
					this.PivotTable.repeatLabels = reader.aac();
					return;
				case "enableDrill":
					this.PivotTable.fillLabels = reader.aac();
					return;
				case "enableFieldProperties":
					this.PivotTable.showErrorValues = reader.aac();
					return;
				case "enableWizard":
					this.PivotTable.showEmptyCells = reader.aac();
					return;
				case "errorCaption":
					this.PivotTable.DataCaption = reader.aaf();
					return;
				case "fieldListSortAscending":
					this.PivotTable.enableDrill = reader.aac();
					return;
				case "fieldPrintTitles":
					this.PivotTable.saveData = reader.aac();
					return;
				case "grandTotalCaption":
					this.PivotTable.errorCaption = reader.aaf();
					return;
				case "gridDropZones":
					this.PivotTable.pageOverThenDown = reader.aac();
					return;
				case "immersive":
					this.PivotTable.printTitles = reader.aac();
					return;
				case "indent":
					this.hasIndent = true;
					int indent = reader.aad();
					// indent 127 is stored as -1 and any other value as it is; for example, 0
					// gives 0 and 127 gives -1.
					this.PivotTable.pageIndex = ((indent == 127) ? -1 : indent);
					return;
				case "itemPrintTitles":
					this.PivotTable.rowGrandVisible = reader.aac();
					return;
				case "mdxSubqueries":
					this.PivotTable.colGrandVisible = reader.aac();
					return;
				case "mergeItem":
					this.PivotTable.ShowPageField = reader.aac();
					return;
				case "minRefreshableVersion":
					this.PivotTable.pageColumns = reader.aad();
					return;
				case "missingCaption":
					this.PivotTable.ValuesLabel = reader.aaf();
					return;
				case "multipleFieldFilters":
					this.PivotTable.useCustomList = reader.aac();
					return;
				case "name":
					this.PivotTable.customListName = reader.aaf();
					return;
				case "outline":
					this.PivotTable.showDataHeaders = reader.aac();
					return;
				case "outlineData":
					this.PivotTable.showEmptyRows = reader.aac();
					return;
				case "pageOverThenDown":
					this.PivotTable.ShowGridLines = reader.aac();
					return;
				case "pageStyle":
					this.PivotTable.rowHeaderText = reader.aaf();
					return;
				case "pageWrap":
					this.PivotTable.PageSize = reader.aad();
					return;
				case "preserveFormatting":
					this.PivotTable.showCompact = reader.aac();
					return;
				case "printDrill":
					this.PivotTable.showOutline = reader.aac();
					return;
				case "published":
					this.PivotTable.showTotals = reader.aac();
					return;
				case "rowGrandTotals":
					this.PivotTable.showDrillIndicators = reader.aac();
					return;
				case "rowHeaderCaption":
					this.PivotTable.drillCaption = reader.aaf();
					return;
				case "showCalcMbrs":
					this.PivotTable.showFieldHeaders = reader.aac();
					return;
				case "showDataDropDown":
					this.PivotTable.showDataCaption = reader.aac();
					return;
				case "showDataTips":
					this.PivotTable.allowRefresh = reader.aac();
					return;
				case "showDrill":
					this.PivotTable.allowSort = reader.aac();
					return;
				case "showDropZones":
					this.PivotTable.allowFilter = reader.aac();
					return;
				case "showEmptyCol":
					this.PivotTable.allowGroup = reader.aac();
					return;
				case "showEmptyRow":
					this.PivotTable.allowLayout = reader.aac();
					return;
				case "showError":
					this.PivotTable.IsRowOrientation = reader.aac();
					return;
				case "showHeaders":
					this.PivotTable.ShowButtons = reader.aac();
					return;
				case "showItems":
					this.PivotTable.autoSize = reader.aac();
					return;
				case "showMemberPropertyTips":
					this.PivotTable.autoFormat = reader.aac();
					return;
				case "showMissing":
					this.PivotTable.IsColOrientation = reader.aac();
					return;
				case "showMultipleLabel":
					this.PivotTable.preserveFormatting = reader.aac();
					return;
				case "subtotalHiddenItems":
					this.PivotTable.showDrillDown = reader.aac();
					return;
				case "tag":
					this.PivotTable.name = reader.aaf();
					return;
				case "updatedVersion":
					this.PivotTable.refreshOnOpenCount = reader.aad();
					return;
				case "useAutoFormatting":
					this.PivotTable.autoRefresh = reader.aac();
					return;
				case "vacatedStyle":
					this.PivotTable.dataSourceName = reader.aaf();
					return;
				case "visualTotals":
					this.PivotTable.showHeaders = reader.aac();
					return;
			}
		}

		public override void ReadJson(JsonReader2 reader)
		{
			// Only fillDownLabels, enableDataValueEditing and views are handled here; any other
			// name is ignored.
			string name = reader.aai();
			if (name != null)
			{
				if (!(name == "fillDownLabels"))
				{
					if (name == "enableDataValueEditing")
					{
						// Stored as a nullable bool, so an explicit false is kept as false, and an
						// omitted key leaves the style value untouched.
						this.PivotTable.Style.AllowMultipleFilters = new bool?(reader.aac());
					}
					else if (name == "views")
					{
						// views is kept as text in caption, read through JsonHelper.ReadValueText.
						this.PivotTable.caption = JsonHelper.ReadValueText(reader);
					}
				}
				else
				{
					this.PivotTable.Style.EnableFieldList = new bool?(reader.aac());
				}
			}
		}

		public override void Complete()
		{
			// Without an indent attribute pageIndex becomes 1, which differs from the -1 that
			// indent 127 gives.
			if (!this.hasIndent)
			{
				this.PivotTable.pageIndex = 1;
			}
			// The model is unlocked, then added to the sheet's Conditions cast to PivotSheet; the
			// cast throws InvalidCastException if Conditions is another type.
			this.PivotTable.isLocked = false;
			((PivotSheet)this.sheet.Conditions).Tables.Add(this.PivotTable);
		}
	}
}
