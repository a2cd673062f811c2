using System;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Reads one pivot field. The items, extLst and format child readers all share the field made
	/// in Initialize.
	/// </summary>
	internal class PivotFieldReader : PivotTableElementBase
	{
		private PivotField field;

		private PivotFieldItemsReader itemsReader;

		private PivotFieldExtLstReader extLstReader;

		private PivotFieldFormatsReader formatsReader;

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
			// The field's index is the count of fields added so far, so fields must be added in
			// document order.
			this.field = new PivotField(this.PivotTable, this.PivotTable.fields.Count);
			// Set to true while the field is being filled and cleared in Complete. showAll
			// defaults to true unless the JSON sets it.
			this.field.lqx = true;
			this.field.bp = true;
			this.itemsReader.Field = this.field;
			this.extLstReader.Field = this.field;
			this.formatsReader.Field = this.field;
			base.Reset();
		}

		public override void ReadAttribute(JsonReader2 reader)
		{
			switch (reader.aai())
			{
				case "allDrilled":
					this.field.l = reader.aac();
					return;
				case "autoShow":
					this.field.m = reader.aac();
					return;
				case "avgSubtotal":
					this.field.ay = reader.aac();
					return;
				case "axis":
					// Enum names parse case-insensitively, and an unknown value throws.
					this.field.bs = (PivotFieldPlacement)Enum.Parse(typeof(PivotFieldPlacement), reader.aaf(), true);
					return;
				case "compact":
					this.field.bo = reader.aac();
					return;
				case "countASubtotal":
					this.field.az = reader.aac();
					return;
				case "countSubtotal":
					this.field.ba = reader.aac();
					return;
				case "dataField":
					this.field.o = reader.aac();
					return;
				case "dataSourceSort":
					this.field.p = reader.aac();
					return;
				case "defaultAttributeDrillState":
					this.field.q = reader.aac();
					return;
				case "defaultSubtotal":
					this.field.bb = reader.aac();
					return;
				case "dragOff":
					this.field.r = reader.aac();
					return;
				case "dragToCol":
					this.field.s = reader.aac();
					return;
				case "dragToData":
					this.field.t = reader.aac();
					return;
				case "dragToPage":
					this.field.u = reader.aac();
					return;
				case "dragToRow":
					this.field.v = reader.aac();
					return;
				case "hiddenLevel":
					this.field.w = reader.aac();
					return;
				case "hideNewItems":
					this.field.x = reader.aac();
					return;
				case "includeNewItemsInFilter":
					this.field.y = reader.aac();
					return;
				case "insertBlankRow":
					this.field.bm = reader.aac();
					return;
				case "insertPageBreak":
					this.field.aa = reader.aac();
					return;
				case "itemPageCount":
					this.field.ab = reader.aad();
					return;
				case "maxSubtotal":
					this.field.bc = reader.aac();
					return;
				case "measureFilter":
					this.field.ac = reader.aac();
					return;
				case "minSubtotal":
					this.field.bd = reader.aac();
					return;
				case "multipleItemSelectionAllowed":
					this.field.ad = reader.aac();
					return;
				case "name":
					this.field.bq = reader.aaf();
					return;
				case "nonAutoSortDefault":
					this.field.ae = reader.aac();
					return;
				case "numFmtId":
					int formatId = reader.aad();
					// Format ids missing from the options map, or a missing map, leave the field's
					// format unset.
					if (this.a.bj == null || !this.a.bj.ContainsKey(formatId))
					{
						return;
					}
					this.field.af = this.a.bj[formatId];
					return;
				case "outline":
					this.field.bn = reader.aac();
					return;
				case "productSubtotal":
					this.field.be = reader.aac();
					return;
				case "rankBy":
					this.field.ah = reader.aad();
					return;
				case "serverField":
					this.field.ai = reader.aac();
					return;
				case "showAll":
					this.field.bp = reader.aac();
					return;
				case "showDropDowns":
					this.field.ak = reader.aac();
					return;
				case "showPropAsCaption":
					this.field.al = reader.aac();
					return;
				case "showPropCell":
					this.field.am = reader.aac();
					return;
				case "showPropTip":
					this.field.an = reader.aac();
					return;
				case "sortType":
					this.field.ao = (PivotSortMode)Enum.Parse(typeof(PivotSortMode), reader.aaf(), true);
					return;
				case "stdDevPSubtotal":
					this.field.bf = reader.aac();
					return;
				case "stdDevSubtotal":
					this.field.bg = reader.aac();
					return;
				case "subtotalCaption":
					this.field.ap = reader.aaf();
					return;
				case "subtotalTop":
					this.field.bk = reader.aac();
					return;
				case "sumSubtotal":
					this.field.bh = reader.aac();
					return;
				case "topAutoShow":
					this.field.ar = reader.aac();
					return;
				case "uniqueMemberProperty":
					this.field.@as = reader.aaf();
					return;
				case "varPSubtotal":
					this.field.bi = reader.aac();
					return;
				case "varSubtotal":
					this.field.bj = reader.aac();
					return;
			}
		}

		public override void Complete()
		{
			// A field that has items gets the aw flag. A field with no items leaves it at its
			// default.
			if (this.field.at.Count > 0)
			{
				this.field.aw = true;
			}
			this.field.lqx = false;
			// The field is added only here, so the next Initialize assigns the next index.
			this.PivotTable.fields.Add(this.field);
		}
	}
}
