/*
 * Builds one PivotField per pivotField entry and appends it to the shared model's fields list.
 * Reset creates the field, taking its index from the current fields count, and points the items,
 * extLst and formats child readers at it. ReadAttribute maps each JSON attribute to one field
 * member, and Apply finalizes the field and adds it. Reset must run after PivotTable is set,
 * because the new field reads the model's fields count. Apply must follow the reads so that the
 * field is added complete.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class PivotFieldReader : PivotTableElementBase
	{
		private PivotField field;

		private PivotFieldItemsReader itemsReader;

		private PivotFieldExtLstReader extLstReader;

		private PivotFieldFormatsReader formatsReader;

		/// <summary>
		/// The three children are kept in fields as well as in f, so that Reset can hand each of
		/// them the new field.
		/// </summary>
		public PivotFieldReader(LoadOptions options)
		{
			this.a = options;
			this.itemsReader = new PivotFieldItemsReader(options);
			this.extLstReader = new PivotFieldExtLstReader();
			this.formatsReader = new PivotFieldFormatsReader();
			this.f.Add(this.itemsReader);
			this.f.Add(this.extLstReader);
			this.f.Add(this.formatsReader);
			this.b = "pivotField"; this.c = 4;
		}

		public override void Reset()
		{
			// With three fields already added, the next field is created with index 3 and, once
			// Apply adds it, sits at position 3.
			this.field = new PivotField(this.PivotTable, this.PivotTable.fields.Count);
			// Set to true while the field is being filled and cleared in Apply. showAll
			// defaults to true unless the JSON sets it.
			this.field.isLoaded = true;
			this.field.IsVisibleInLayout = true;
			// Children must receive the new field before any nested element is read, or items and
			// flags would be written to the previous field.
			this.itemsReader.Field = this.field;
			this.extLstReader.Field = this.field;
			this.formatsReader.Field = this.field;
			base.Reset();
		}

		public override void ReadAttribute(JsonReader2 reader)
		{
			// Keys often differ from the member they fill (dragOff sets AllowHiddenAxis, outline
			// sets UseTabularLayout), so match by the case label; keys not listed are ignored.
			switch (reader.aai())
			{
				case "allDrilled":
					this.field.IsLayoutLocked = reader.aac();
					return;
				case "autoShow":
					this.field.IsFilterLocked = reader.aac();
					return;
				case "avgSubtotal":
					this.field.HasAverageSubtotal = reader.aac();
					return;
				case "axis":
					// Parsed case-insensitively; text that names no PivotFieldPlacement member
					// makes Enum.Parse throw.
					this.field.Axis = (PivotFieldPlacement)Enum.Parse(typeof(PivotFieldPlacement), reader.aaf(), true);
					return;
				case "compact":
					this.field.IsCompact = reader.aac();
					return;
				case "countASubtotal":
					this.field.HasCountSubtotal = reader.aac();
					return;
				case "countSubtotal":
					this.field.HasCountNumsSubtotal = reader.aac();
					return;
				case "dataField":
					this.field.IsDataField = reader.aac();
					return;
				case "dataSourceSort":
					this.field.ShowDetail = reader.aac();
					return;
				case "defaultAttributeDrillState":
					this.field.ShowSubtotalsAtTop = reader.aac();
					return;
				case "defaultSubtotal":
					this.field.IsAutomaticSubtotal = reader.aac();
					return;
				case "dragOff":
					this.field.AllowHiddenAxis = reader.aac();
					return;
				case "dragToCol":
					this.field.AllowColumnAxis = reader.aac();
					return;
				case "dragToData":
					this.field.AllowValuesAxis = reader.aac();
					return;
				case "dragToPage":
					this.field.AllowPageAxis = reader.aac();
					return;
				case "dragToRow":
					this.field.AllowRowAxis = reader.aac();
					return;
				case "hiddenLevel":
					this.field.IsCalculated = reader.aac();
					return;
				case "hideNewItems":
					this.field.IsMissingItemsHidden = reader.aac();
					return;
				case "includeNewItemsInFilter":
					this.field.IsRepeatLabels = reader.aac();
					return;
				case "insertBlankRow":
					this.field.ShowEmptyItems = reader.aac();
					return;
				case "insertPageBreak":
					this.field.IsOutline = reader.aac();
					return;
				case "itemPageCount":
					this.field.TopNCount = reader.aad();
					return;
				case "maxSubtotal":
					this.field.HasMaxSubtotal = reader.aac();
					return;
				case "measureFilter":
					this.field.IsSorted = reader.aac();
					return;
				case "minSubtotal":
					this.field.HasMinSubtotal = reader.aac();
					return;
				case "multipleItemSelectionAllowed":
					this.field.NeedsRebuild = reader.aac();
					return;
				case "name":
					this.field.DisplayName = reader.aaf();
					return;
				case "nonAutoSortDefault":
					this.field.IsSortedByValue = reader.aac();
					return;
				case "numFmtId":
					// The raw id is translated through the bj map. If bj maps 7 to 12, numFmtId 7
					// sets NumberFormatId to 12; a null map, or an id the map lacks, leaves
					// NumberFormatId unchanged.
					int formatId = reader.aad();
					if (this.a.bj == null || !this.a.bj.ContainsKey(formatId))
					{
						return;
					}
					this.field.NumberFormatId = this.a.bj[formatId];
					return;
				case "outline":
					this.field.UseTabularLayout = reader.aac();
					return;
				case "productSubtotal":
					this.field.HasProductSubtotal = reader.aac();
					return;
				case "rankBy":
					this.field.ValueSortIndex = reader.aad();
					return;
				case "serverField":
					this.field.IsTopTen = reader.aac();
					return;
				case "showAll":
					this.field.IsVisibleInLayout = reader.aac();
					return;
				case "showDropDowns":
					this.field.IsPaginated = reader.aac();
					return;
				case "showPropAsCaption":
					this.field.IsFiltered = reader.aac();
					return;
				case "showPropCell":
					this.field.IsDateGrouped = reader.aac();
					return;
				case "showPropTip":
					this.field.HasCustomFormat = reader.aac();
					return;
				case "sortType":
					// sortType is parsed as a PivotSortMode, ignoring case, and throws on unknown
					// text.
					this.field.LayoutMode = (PivotSortMode)Enum.Parse(typeof(PivotSortMode), reader.aaf(), true);
					return;
				case "stdDevPSubtotal":
					this.field.HasStdDevPSubtotal = reader.aac();
					return;
				case "stdDevSubtotal":
					this.field.HasStdDevSubtotal = reader.aac();
					return;
				case "subtotalCaption":
					this.field.CustomName = reader.aaf();
					return;
				case "subtotalTop":
					this.field.IsIncluded = reader.aac();
					return;
				case "sumSubtotal":
					this.field.HasSumSubtotal = reader.aac();
					return;
				case "topAutoShow":
					this.field.ShowTotals = reader.aac();
					return;
				case "uniqueMemberProperty":
					this.field.Caption = reader.aaf();
					return;
				case "varPSubtotal":
					this.field.HasVarPSubtotal = reader.aac();
					return;
				case "varSubtotal":
					this.field.HasVarSubtotal = reader.aac();
					return;
			}
		}

		public override void Apply()
		{
			// A field counts as built only when its items array produced at least one item.
			if (this.field.Items.Count > 0)
			{
				this.field.IsBuilt = true;
			}
			this.field.isLoaded = false;
			// The field is appended only after isLoaded is cleared, so a field in the list no
			// longer carries the loading mark.
			this.PivotTable.fields.Add(this.field);
		}
	}
}
