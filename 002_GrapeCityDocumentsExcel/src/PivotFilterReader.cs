/*
 * Reads one pivot filter into a PivotFieldInfo and registers it with the model's Renderer.
 * ResetFilter builds a fresh info with its own AutoFilterColumn and AutoFilterReader and rebuilds
 * the child list around it. ReadAttribute fills the info from attributes, and the children fill
 * its auto filter and whole-day flag. Apply adds the info and calls ResetFilter so the next filter
 * starts clean.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class PivotFilterReader : PivotTableElementBase
	{
		private PivotFieldInfo filter;

		private FilterExtLstReader extLstReader;

		/// <summary>
		/// Hides the inherited model property with the filter being built; the model itself is
		/// reached as base.PivotTable.
		/// </summary>
		public new PivotFieldInfo PivotTable
		{
			get
			{
				return this.filter;
			}
			set
			{
				this.filter = value;
			}
		}

		/// <summary>
		/// ResetFilter runs here so that the first filter already has an info and child readers to
		/// fill.
		/// </summary>
		public PivotFilterReader()
		{
			this.extLstReader = new FilterExtLstReader();
			this.b = "filter"; this.c = 4;
			this.ResetFilter();
		}

		/// <summary>
		/// Sets every descendant's c to its parent's c plus 2, recursively: with autoFilterReader
		/// at 6, its children get 8 and theirs get 10.
		/// </summary>
		private void SetChildDepths(JsonConverterBase parent)
		{
			if (parent.f == null || parent.f.Count == 0)
			{
				return;
			}
			foreach (JsonConverterBase child in parent.f)
			{
				child.c = parent.c + 2;
				this.SetChildDepths(child);
			}
		}

		public override void ReadAttribute(JsonReader2 reader)
		{
			string propertyName = reader.aai();
			if (propertyName != null)
			{
				if (propertyName == "fld")
				{
					this.PivotTable.Field = reader.aad();
					return;
				}
				if (propertyName == "mpFld")
				{
					this.PivotTable.MemberPropertyField = reader.aad();
					return;
				}
				if (propertyName == "type")
				{
					// Enum.Parse ignores case and throws when type names no PivotFilterKind
					// member.
					this.PivotTable.Kind = (PivotFilterKind)Enum.Parse(typeof(PivotFilterKind), reader.aaf(), true);
					return;
				}
				if (propertyName == "evalOrder")
				{
					this.PivotTable.EvalOrder = reader.aad();
					return;
				}
				if (propertyName == "id")
				{
					this.PivotTable.Id = reader.aad();
					return;
				}
				if (propertyName == "iMeasureHier")
				{
					this.PivotTable.MeasureHierarchy = reader.aad();
					return;
				}
				if (propertyName == "iMeasureFld")
				{
					this.PivotTable.MeasureField = reader.aad();
					return;
				}
				if (propertyName == "name")
				{
					this.PivotTable.Name = reader.aaf();
					return;
				}
				if (propertyName == "description")
				{
					this.PivotTable.Description = reader.aaf();
					return;
				}
				if (propertyName == "stringValue1")
				{
					this.PivotTable.StringValue1 = reader.aaf();
					return;
				}
				if (propertyName == "stringValue2")
				{
					this.PivotTable.StringValue2 = reader.aaf();
				}
			}
		}

		public override void Apply()
		{
			// A filter whose Kind is Unknown is not added to the renderer.
			if (this.PivotTable.Kind == PivotFilterKind.Unknown)
			{
				return;
			}
			this.PivotTable.WholeDays = this.extLstReader.PivotTable;
			base.PivotTable.Renderer.Add(this.PivotTable, false);
			// ResetFilter runs after Add, so later reads go into a new info and not into the one
			// just registered.
			this.ResetFilter();
			base.Apply();
		}

		private void ResetFilter()
		{
			this.PivotTable = new PivotFieldInfo();
			this.PivotTable.AutoFilter = new AutoFilterColumn();
			this.PivotTable.AutoFilter.Range = new CellRange5(0, 0, 1, 1);
			AutoFilterReader autoFilterReader = new AutoFilterReader(this.PivotTable.AutoFilter);
			autoFilterReader.c = 6;
			this.SetChildDepths(autoFilterReader);
			// The child list is cleared and rebuilt, so f holds exactly the new auto filter reader
			// and the shared extLst reader.
			this.f.Clear();
			this.f.Add(autoFilterReader);
			this.f.Add(this.extLstReader);
		}
	}
}
