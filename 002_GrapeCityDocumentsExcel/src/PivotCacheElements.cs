/*
 * Turns pivot caches, pivot filters, shared strings and workbook styles into trees of ExportPart
 * nodes that write themselves through a JsonWriterBase. Each element object carries its element
 * name under XmlNames.NodePrefix and its child objects in an array keyed by XmlNames.ColorPrefix.
 * Constructors fix the shape of each tree by adding child parts to nq, while attribute values are
 * read from the shared PivotCache2, CellFormula or Condition objects only when the tree is
 * written. A cache definition holds a source, a field list, optional calculated items and an
 * extension list, and each field can add shared items and grouping parts. PivotWriterHelpers holds
 * the item and pivot-area writers that several parts share. StylesheetWriter does not write JSON
 * objects directly: it builds a style model and saves it to a stream.
 */
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Writes one pivot filter. The child auto-filter part and the optional whole-day extension are
	/// fixed when the part is constructed; the attributes are read from the filter when it is
	/// written.
	/// </summary>
	internal class PivotFilterElement : ExportPart
	{
		private readonly PivotFieldInfo filter;
		/// <summary>
		/// The AutoFilterPart child is always added. The extension list is added only when
		/// WholeDays is set, so filters without it produce no extLst.
		/// </summary>
		public PivotFilterElement(PivotFieldInfo filter, WorkbookExportContext e) : base("filter", e)
		{
			this.filter = filter;
			nq.Add(new AutoFilterPart(filter.AutoFilter, false));
			if (filter.WholeDays)
			{
				nq.Add(new PivotFilterExtensionList());
			}
		}
		/// <summary>
		/// Most numeric attributes use a negative value to mean "absent". For example, Field = -1
		/// omits fld, and Field = 0 writes "0". evalOrder is the exception: it is written only when
		/// positive, so 0 is dropped as well. iMeasureFld is always written, whatever its value.
		/// String attributes are skipped only when null, so an empty string is still written.
		/// </summary>
		public override void WriteAttributes(JsonWriterBase writer)
		{
			if (filter.Field >= 0)
			{
				writer.WriteStringProperty("fld", filter.Field.ToString(FormatContext.e));
			}
			if (filter.MemberPropertyField >= 0)
			{
				writer.WriteStringProperty("mpFld", filter.MemberPropertyField.ToString(FormatContext.e));
			}
			writer.WriteStringProperty("type", FilterTypeNames.k(filter));
			if (filter.EvalOrder > 0)
			{
				writer.WriteStringProperty("evalOrder", filter.EvalOrder.ToString(FormatContext.e));
			}
			if (filter.Id >= 0)
			{
				writer.WriteStringProperty("id", filter.Id.ToString(FormatContext.e));
			}
			if (filter.MeasureHierarchy >= 0)
			{
				writer.WriteStringProperty("iMeasureHier", filter.MeasureHierarchy.ToString(FormatContext.e));
			}
			writer.WriteStringProperty("iMeasureFld", filter.MeasureField.ToString(FormatContext.e));
			if (filter.Name != null)
			{
				writer.WriteStringProperty("name", filter.Name);
			}
			if (filter.Description != null)
			{
				writer.WriteStringProperty("description", filter.Description);
			}
			if (filter.StringValue1 != null)
			{
				writer.WriteStringProperty("stringValue1", filter.StringValue1);
			}
			if (filter.StringValue2 != null)
			{
				writer.WriteStringProperty("stringValue2", filter.StringValue2);
			}
		}
	}
	/// <summary>
	/// Writes a fixed extension list holding a single x15:pivotFilter entry with useWholeDay set to
	/// "1". PivotFilterElement adds it only for whole-day filters.
	/// </summary>
	internal class PivotFilterExtensionList : ExportPart
	{
		public PivotFilterExtensionList() : base("extLst")
		{
		}
		public override void WriteContent(JsonWriterBase writer)
		{
			writer.WritePropertyName2(XmlNames.ColorPrefix);
			writer.BeginArray();
			WriteExtension(writer);
			writer.EndArray();
		}
		/// <summary>
		/// Writes the single "ext" object. Its "r_" array holds the fixed integers 32 and 70, and
		/// the pivot filter goes inside as its only child.
		/// </summary>
		private static void WriteExtension(JsonWriterBase writer)
		{
			writer.BeginObject();
			writer.WriteStringProperty(XmlNames.NodePrefix, "ext");
			writer.WritePropertyName2("r_");
			writer.BeginArray();
			writer.WriteInt(32);
			writer.WriteInt(70);
			writer.EndArray();
			WritePivotFilter(writer);
			writer.EndObject();
		}
		private static void WritePivotFilter(JsonWriterBase writer)
		{
			writer.WritePropertyName2(XmlNames.ColorPrefix);
			writer.BeginArray();
			writer.BeginObject();
			writer.WriteStringProperty(XmlNames.NodePrefix, "x15:pivotFilter");
			writer.WriteStringProperty("useWholeDay", "1");
			writer.EndObject();
			writer.EndArray();
		}
	}
	/// <summary>
	/// Root part for one cache definition. Its attribute writer, extension writer and relationship
	/// writer all read the same PivotCache2.
	/// </summary>
	internal class PivotCacheDefinitionElement : ExportPart
	{
		private readonly PivotCache2 cache;
		/// <summary>
		/// Used only to build the records part file name in WriteRelationships.
		/// </summary>
		private readonly int index;
		/// <summary>
		/// Children are added in this order: source, field list, calculated items (only when
		/// cache.am has entries), then the extension list.
		/// </summary>
		public PivotCacheDefinitionElement(PivotCache2 p, int v, WorkbookExportContext addPart) : base("pivotCacheDefinition", addPart)
		{
			cache = p;
			index = v;
			nq.Add(new PivotCacheSourceElement(p, addPart));
			nq.Add(new PivotCacheFieldListElement(p, addPart));
			if (cache.am.Count > 0)
			{
				nq.Add(new PivotCalculatedItemsElement(cache, addPart));
			}
			// The extension list holds one ConditionalElement keyed by the fixed pair { 53, 1 }.
			// WriteExtensionAttributes receives the cache as its state.
			ExportPart group = new ExtensionListPart(new ExportPart[] { new ConditionalElement(new int[] { 53, 1 }, new NodeEventHandler(WriteExtensionAttributes), cache) });
			nq.Add(group);
		}
		/// <summary>
		/// Each value taken from cache.bi uses -1 to mean "not set". For example, Scale2 = 0 writes
		/// supportSubqueryNonVisual "0", while Scale2 = -1 omits it. pivotCacheId needs loe to be
		/// positive.
		/// </summary>
		private static void WriteExtensionAttributes(JsonWriterBase writer, object state)
		{
			// The state is the cache passed to the ConditionalElement in the constructor, so the
			// cast gives back that same object.
			PivotCache2 pivotCache = state as PivotCache2;
			writer.WriteStringProperty(XmlNames.NodePrefix, "pivotCacheDefinition");
			if (pivotCache.loe > 0)
			{
				writer.WriteStringProperty("pivotCacheId", pivotCache.loe.ToString(FormatContext.e));
			}
			if (pivotCache.bi.Scale2 != -1)
			{
				writer.WriteStringProperty("supportSubqueryNonVisual", pivotCache.bi.Scale2.ToString(FormatContext.e));
			}
			if (pivotCache.bi.Copies != -1)
			{
				writer.WriteStringProperty("supportSubqueryCalcMem", pivotCache.bi.Copies.ToString(FormatContext.e));
			}
			if (pivotCache.bi.Orientation != -1)
			{
				writer.WriteStringProperty("supportAddCalcMems", pivotCache.bi.Orientation.ToString(FormatContext.e));
			}
			if (pivotCache.bi.PaperSize != -1)
			{
				writer.WriteStringProperty("slicerData", pivotCache.bi.PaperSize.ToString(FormatContext.e));
			}
		}
		/// <summary>
		/// Attributes equal to their default are omitted, and flags are written as "1" or "0" only
		/// when they differ from the default. refreshedBy, refreshedDate, createdVersion,
		/// refreshedVersion and recordCount are always written.
		/// </summary>
		public override void WriteAttributes(JsonWriterBase writer)
		{
			writer.WritePropertyName2(PivotNames.d);
			writer.WriteStringArray(PivotNames.a);
			// The fixed "rId1" must match the first relationship id produced in
			// WriteRelationships, where the counter starts at 1 for the records part.
			writer.WriteStringProperty("r:id", "rId1");
			if (!cache.lnw)
			{
				writer.WriteStringProperty("saveData", "0");
			}
			writer.WriteStringProperty("refreshedBy", cache.lns);
			writer.WriteStringProperty("refreshedDate", cache.lnt.ToString(FormatContext.e));
			if (cache.lnl)
			{
				writer.WriteStringProperty("backgroundQuery", "1");
			}
			writer.WriteStringProperty("createdVersion", cache.lnm.ToString(FormatContext.e));
			writer.WriteStringProperty("refreshedVersion", cache.lnu.ToString(FormatContext.e));
			if (!cache.lnn)
			{
				writer.WriteStringProperty("enableRefresh", "0");
			}
			if (cache.lno)
			{
				writer.WriteStringProperty("invalid", "1");
			}
			// minRefreshableVersion is written only when it is positive and not above
			// createdVersion (lnm). For example, lnp 3 with lnm 6 is written, while lnp 7 with lnm
			// 6 is dropped.
			if (cache.lnp > 0 && cache.lnp <= cache.lnm)
			{
				writer.WriteStringProperty("minRefreshableVersion", cache.lnp.ToString(FormatContext.e));
			}
			if (cache.lnq > 0)
			{
				writer.WriteStringProperty("missingItemsLimit", cache.lnq.ToString(FormatContext.e));
			}
			if (cache.lnr)
			{
				writer.WriteStringProperty("optimizeMemory", "1");
			}
			// Counts the rows in cache.ar.lph, the same list that PivotCacheRecordsElement
			// iterates, so the count agrees with the records written.
			writer.WriteStringProperty("recordCount", cache.ar.lph.Count.ToString(FormatContext.e));
			if (cache.lnv)
			{
				writer.WriteStringProperty("refreshOnLoad", "1");
			}
			if (cache.lny)
			{
				writer.WriteStringProperty("supportSubquery", "1");
			}
			if (cache.lnx)
			{
				writer.WriteStringProperty("supportAdvancedDrill", "1");
			}
			if (cache.lnz)
			{
				writer.WriteStringProperty("tupleCache", "1");
			}
			if (cache.loa)
			{
				writer.WriteStringProperty("upgradeOnRefresh", "1");
			}
		}
		public override bool HasRelationships
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Relationship ids are numbered from rId1 in write order. For example, with index 2 and
		/// two entries in cache.au, the records part pivotCacheRecords2.xml gets rId1 and the two
		/// external paths get rId2 and rId3 with target mode External.
		/// </summary>
		public override void WriteRelationships(JsonWriterBase writer)
		{
			int num = 1;
			RelationshipWriter.WriteRelationship(writer, "rId" + num++, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheRecords", "pivotCacheRecords" + index + ".xml", null);
			foreach (string current in cache.au)
			{
				RelationshipWriter.WriteRelationship(writer, "rId" + num++, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath", current, "External");
			}
		}
	}
	
	/// <summary>
	/// Writes the cacheSource element. Its type attribute comes from cache.loh.
	/// </summary>
	internal class PivotCacheSourceElement : ExportPart
	{
		private readonly PivotCache2 cache;
		public PivotCacheSourceElement(PivotCache2 p, WorkbookExportContext addPart) : base("cacheSource", addPart)
		{
			cache = p;
			// Only a worksheet source gets a worksheetSource child; every other source type ends
			// the constructor with no children.
			var sourceType = cache.loh;
			if (sourceType != PivotCacheSourceType.Worksheet)
			{
				return;
			}
			nq.Add(new PivotWorksheetSourceElement(p, addPart));
		}
		public override void WriteAttributes(JsonWriterBase writer)
		{
			// The enum member name is passed through VisibilityConverter.LowerFirst to form the
			// type text.
			writer.WriteStringProperty("type", VisibilityConverter.LowerFirst(cache.loh.ToString()));
		}
	}
	internal class PivotWorksheetSourceElement : ExportPart
	{
		private readonly PivotCache2 cache;
		public PivotWorksheetSourceElement(PivotCache2 p, WorkbookExportContext addPart) : base("worksheetSource", addPart)
		{
			cache = p;
		}
		/// <summary>
		/// A name in bb takes precedence: when it is set, ref and sheet are not written. r:id is
		/// written on its own condition either way.
		/// </summary>
		public override void WriteAttributes(JsonWriterBase writer)
		{
			if (cache.bb != null)
			{
				writer.WriteStringProperty("name", cache.bb);
			}
			else
			{
				// The range text is written only when bc.s is false.
				if (!cache.bc.s)
				{
					writer.WriteStringProperty("ref", cache.bc.ToString());
				}
				if (cache.bd != null)
				{
					writer.WriteStringProperty("sheet", cache.bd);
				}
			}
			if (cache.loj != null)
			{
				writer.WriteStringProperty("r:id", cache.loj);
			}
		}
	}
	/// <summary>
	/// Adds one cacheField child per entry in p.be, in list order. Records refer to fields by that
	/// same position.
	/// </summary>
	internal class PivotCacheFieldListElement : ExportPart
	{
		private readonly PivotCache2 cache;
		public PivotCacheFieldListElement(PivotCache2 p, WorkbookExportContext addPart) : base("cacheFields", addPart)
		{
			cache = p;
			foreach (CellFormula item in p.be)
			{
				nq.Add(new PivotCacheFieldElement(item, addPart));
			}
		}
		public override void WriteAttributes(JsonWriterBase writer)
		{
			// The count is formatted with the parameterless int.ToString(), unlike most counts
			// here, which pass FormatContext.e.
			writer.WriteStringProperty(PivotNames.g, cache.be.Count.ToString());
		}
	}
	/// <summary>
	/// Writes one cache field. Shared items are added only when Items has entries, and a fieldGroup
	/// is added only when Shared is not null.
	/// </summary>
	internal class PivotCacheFieldElement : ExportPart
	{
		private readonly CellFormula field;
		public PivotCacheFieldElement(CellFormula p, WorkbookExportContext addPart) : base("cacheField", addPart)
		{
			field = p;
			if (p.Items != null && p.Items.Count > 0)
			{
				nq.Add(new PivotSharedItemsElement(p, addPart));
			}
			if (p.Shared != null)
			{
				nq.Add(new PivotFieldGroupElement(p, addPart));
			}
		}
		/// <summary>
		/// Integer attributes are written only when positive. databaseField and uniqueList are
		/// written as "0" only when IsActive or IsVisible is false, and the remaining flags are
		/// written as "1" only when set.
		/// </summary>
		public override void WriteAttributes(JsonWriterBase writer)
		{
			if (field.Text != null)
			{
				writer.WriteStringProperty("name", field.Text);
			}
			if (field.Tag != null)
			{
				writer.WriteStringProperty("caption", field.Tag);
			}
			if (field.Name != null)
			{
				writer.WriteStringProperty("formula", field.Name);
			}
			if (field.Length > 0)
			{
				writer.WriteIntProperty("numFmtId", field.Length);
			}
			if (!field.IsActive)
			{
				writer.WriteStringProperty("databaseField", "0");
			}
			if (field.Weight > 0)
			{
				writer.WriteIntProperty("hierarchy", field.Weight);
			}
			if (field.Level > 0)
			{
				writer.WriteIntProperty("level", field.Level);
			}
			if (field.Depth > 0)
			{
				writer.WriteIntProperty("mappingCount", field.Depth);
			}
			if (field.IsLocked)
			{
				writer.WriteStringProperty("memberPropertyField", "1");
			}
			if (field.Pattern != null)
			{
				writer.WriteStringProperty("propertyName", field.Pattern);
			}
			if (field.IsVolatile)
			{
				writer.WriteStringProperty("serverField", "1");
			}
			if (field.Mode > 0)
			{
				writer.WriteIntProperty("sqlType", field.Mode);
			}
			if (!field.IsVisible)
			{
				writer.WriteStringProperty("uniqueList", "0");
			}
		}
	}
	/// <summary>
	/// Writes the sharedItems element of one field. The items themselves are written here only when
	/// IsDirty is set; otherwise the records part writes full values inline.
	/// </summary>
	internal class PivotSharedItemsElement : ExportPart
	{
		private readonly CellFormula field;
		public PivotSharedItemsElement(CellFormula p, WorkbookExportContext addPart) : base("sharedItems", addPart)
		{
			field = p;
		}
		public override void WriteAttributes(JsonWriterBase writer)
		{
			if (field.IsDirty)
			{
				writer.WriteIntProperty(PivotNames.g, field.Items.Count);
			}
			if (!field.IsSelectable)
			{
				writer.WriteStringProperty("containsNonDate", "0");
			}
			// Applies only when IsAbsolute is set.
			if (field.IsAbsolute)
			{
				// containsDate is written when there are two or more items, or one item whose Kind
				// is not M. So Items = [M] or an empty list writes nothing, while [M, D] writes
				// "1".
				if ((field.Items.Count > 1 || (field.Items.Count == 1 && field.Items.First().Kind != PivotAxisCode.M)))
				{
					writer.WriteStringProperty("containsDate", "1");
				}
			}
			if (!field.IsEditable)
			{
				writer.WriteStringProperty("containsString", "0");
			}
			if (field.IsRequired)
			{
				writer.WriteStringProperty("containsBlank", "1");
			}
			if (field.IsMerged)
			{
				writer.WriteStringProperty("containsMixedTypes", "1");
			}
			// When IsAbsolute is set, containsNumber and containsInteger are suppressed even if
			// their own flags are on.
			if (field.IsWrapped && !field.IsAbsolute)
			{
				writer.WriteStringProperty("containsNumber", "1");
			}
			if (field.IsRelative && !field.IsAbsolute)
			{
				writer.WriteStringProperty("containsInteger", "1");
			}
			if (field.IsDirty && field.IsSealed)
			{
				writer.WriteStringProperty("longText", "0");
			}
			// A date range takes ModifiedAt as minDate and CreatedAt as maxDate, using the "s"
			// round-trip pattern without offset. Otherwise a numeric range from Offset and Scale
			// is written only when IsWrapped or IsRelative is set.
			if (field.IsAbsolute)
			{
				writer.WriteStringProperty("minDate", field.ModifiedAt.ToString("s"));
				writer.WriteStringProperty("maxDate", field.CreatedAt.ToString("s"));
			}
			else
			{
				if (field.IsWrapped || field.IsRelative)
				{
					writer.WriteDoubleProperty("minValue", field.Offset);
					writer.WriteDoubleProperty("maxValue", field.Scale);
				}
			}
			if (!field.IsResizable)
			{
				writer.WriteStringProperty("containsSemiMixedTypes", "0");
			}
			// Writes the item array. PivotCacheRecordsElement then writes index references into
			// this list for the same field, because it also checks IsDirty.
			if (field.IsDirty)
			{
				writer.WriteIntProperty(PivotNames.g, field.Items.Count);
				PivotWriterHelpers.WriteItems(writer, field.Items);
			}
		}
	}
	/// <summary>
	/// Adds its children from p.Shared: rangePr when Descending is set, discretePr when
	/// ColumnIndexes has entries, and groupItems when Values has entries.
	/// </summary>
	internal class PivotFieldGroupElement : ExportPart
	{
		private readonly CellFormula field;
		public PivotFieldGroupElement(CellFormula p, WorkbookExportContext addPart) : base("fieldGroup", addPart)
		{
			field = p;
			if (p.Shared.Descending)
			{
				nq.Add(new PivotRangeGroupingElement(p, addPart));
			}
			if (p.Shared.ColumnIndexes.Count > 0)
			{
				nq.Add(new PivotDiscreteGroupingElement(p, addPart));
			}
			if (p.Shared.Values.Count > 0)
			{
				nq.Add(new PivotGroupItemsElement(p, addPart));
			}
		}
		/// <summary>
		/// par is written only when ColumnIndex is positive. base is written whenever TopCount is
		/// zero or more, so 0 is written and -1 is omitted.
		/// </summary>
		public override void WriteAttributes(JsonWriterBase writer)
		{
			if (field.Shared.ColumnIndex > 0)
			{
				writer.WriteIntProperty("par", field.Shared.ColumnIndex);
			}
			if (field.Shared.TopCount >= 0)
			{
				writer.WriteIntProperty("base", field.Shared.TopCount);
			}
		}
	}
	/// <summary>
	/// Writes rangePr. Every attribute is omitted when it holds its default.
	/// </summary>
	internal class PivotRangeGroupingElement : ExportPart
	{
		private readonly CellFormula field;
		public PivotRangeGroupingElement(CellFormula p, WorkbookExportContext addPart) : base("rangePr", addPart)
		{
			field = p;
		}
		public override void WriteAttributes(JsonWriterBase writer)
		{
			if (field.Shared.Format != default)
			{
				writer.WriteStringProperty("groupBy", VisibilityConverter.LowerFirst(field.Shared.Format.ToString()));
			}
			// startNum and endNum are written only when positive, so a zero or negative bound is
			// dropped.
			if (field.Shared.LowerBound > 0d)
			{
				writer.WriteStringProperty("startNum", field.Shared.LowerBound.ToString(FormatContext.e));
			}
			if (field.Shared.UpperBound > 0d)
			{
				writer.WriteStringProperty("endNum", field.Shared.UpperBound.ToString(FormatContext.e));
			}
			if (field.Shared.StartDate != default(DateTime))
			{
				writer.WriteStringProperty("startDate", field.Shared.StartDate.ToString("s"));
			}
			if (field.Shared.EndDate != default(DateTime))
			{
				writer.WriteStringProperty("endDate", field.Shared.EndDate.ToString("s"));
			}
			if (!field.Shared.IsEnabled)
			{
				writer.WriteStringProperty("autoStart", "0");
			}
			if (!field.Shared.IgnoreCase)
			{
				writer.WriteStringProperty("autoEnd", "0");
			}
			// groupInterval is omitted when Scale is exactly 1.
			if (field.Shared.Scale != 1d)
			{
				writer.WriteStringProperty("groupInterval", field.Shared.Scale.ToString(FormatContext.e));
			}
		}
	}
	internal class PivotDiscreteGroupingElement : ExportPart
	{
		private readonly CellFormula field;
		public PivotDiscreteGroupingElement(CellFormula p, WorkbookExportContext addPart) : base("discretePr", addPart)
		{
			field = p;
		}
		/// <summary>
		/// Writes the count followed by one x element per index, in list order. For example, [2, 0,
		/// 1] gives a count of 3 and values "2", "0", "1".
		/// </summary>
		public override void WriteAttributes(JsonWriterBase writer)
		{
			writer.WriteStringProperty(PivotNames.g, field.Shared.ColumnIndexes.Count.ToString(FormatContext.e));
			writer.WritePropertyName2(XmlNames.ColorPrefix);
			writer.BeginArray();
			foreach (int item in field.Shared.ColumnIndexes)
			{
				writer.BeginObject();
				writer.WriteStringProperty(XmlNames.NodePrefix, "x");
				writer.WriteStringProperty("v", item.ToString(FormatContext.e));
				writer.EndObject();
			}
			writer.EndArray();
		}
	}
	internal class PivotGroupItemsElement : ExportPart
	{
		private readonly CellFormula field;
		public PivotGroupItemsElement(CellFormula p, WorkbookExportContext addPart) : base("groupItems", addPart)
		{
			field = p;
		}
		public override void WriteAttributes(JsonWriterBase writer)
		{
			// The count and the items come from the same Shared.Values list, so they always agree.
			writer.WriteIntProperty(PivotNames.g, field.Shared.Values.Count);
			PivotWriterHelpers.WriteItems(writer, field.Shared.Values);
		}
	}
	/// <summary>
	/// Constructed only when cache.am has entries. It adds one calculatedItem child per
	/// FormulaNode, in list order.
	/// </summary>
	internal class PivotCalculatedItemsElement : ExportPart
	{
		private readonly PivotCache2 cache;
		public PivotCalculatedItemsElement(PivotCache2 u, WorkbookExportContext addPart) : base("calculatedItems", addPart)
		{
			cache = u;
			foreach (FormulaNode item in u.am)
			{
				nq.Add(new PivotCalculatedItemElement(item, addPart));
			}
		}
		public override void WriteAttributes(JsonWriterBase writer)
		{
			writer.WriteStringProperty(PivotNames.g, (cache.am.Count).ToString(FormatContext.e));
		}
	}
	internal class PivotCalculatedItemElement : ExportPart
	{
		private readonly FormulaNode item;
		public PivotCalculatedItemElement(FormulaNode p, WorkbookExportContext addPart) : base("calculatedItem", addPart)
		{
			item = p;
		}
		public override void WriteAttributes(JsonWriterBase writer)
		{
			if (item.Position >= 0)
			{
				writer.WriteStringProperty("field", item.Position.ToString(FormatContext.e));
			}
			// The null check is on rawText, but the written text is UnescapedText.
			if (item.rawText != null)
			{
				writer.WriteStringProperty("formula", item.UnescapedText);
			}
			// The criteria are written as a single pivotArea object inside the child array. Axis
			// is written only when its value is not the default.
			if (item.Criteria != null)
			{
				writer.WritePropertyName2(XmlNames.ColorPrefix);
				writer.BeginArray();
				PivotWriterHelpers.WritePivotArea(item.Criteria, writer, false);
				writer.EndArray();
			}
		}
	}
	internal class PivotCacheRecordsElement : ExportPart
	{
		private readonly PivotCache2 cache;
		public PivotCacheRecordsElement(PivotCache2 p, WorkbookExportContext addPart) : base("pivotCacheRecords", addPart)
		{
			cache = p;
		}
		public override void WriteAttributes(JsonWriterBase writer)
		{
			writer.WritePropertyName2(PivotNames.d);
			writer.WriteStringArray(PivotNames.a);
			writer.WriteIntProperty(PivotNames.g, cache.ar.lph.Count);
		}
		/// <summary>
		/// Each row in cache.ar.lph is a list of ints, where position num selects the field
		/// cache.be[num]. A row longer than cache.be makes the indexer throw.
		/// </summary>
		public override void WriteContent(JsonWriterBase writer)
		{
			writer.WritePropertyName2(XmlNames.ColorPrefix);
			writer.BeginArray();
			foreach (List<int> item in cache.ar.lph)
			{
				writer.BeginObject();
				writer.WriteStringProperty(XmlNames.NodePrefix, PivotNames.h);
				writer.WritePropertyName2(XmlNames.ColorPrefix);
				writer.BeginArray();
				int num = 0;
				foreach (int item2 in item)
				{
					CellFormula cacheField = cache.be[num];
					// IsDirty fields have their shared items written in the definition, so the
					// record stores the index as an x element. Other fields have the item value
					// copied inline.
					if (cacheField.IsDirty)
					{
						writer.BeginObject();
						writer.WriteStringProperty(XmlNames.NodePrefix, "x");
						writer.WriteIntProperty("v", item2);
						writer.EndObject();
					}
					else
					{
						// An index at or past Items.Count writes nothing for that field, so the
						// record has one entry fewer.
						if (cacheField.Items.Count > item2)
						{
							PivotWriterHelpers.WriteItem(writer, cacheField.Items[item2]);
						}
					}
					num++;
				}
				writer.EndArray();
				writer.EndObject();
			}
			writer.EndArray();
		}
	}
	/// <summary>
	/// Passes an empty element name and overrides WriteBody, so the whole pivotArea object comes
	/// from WritePivotArea.
	/// </summary>
	internal class PivotAreaElement : ExportPart
	{
		private readonly Condition area;
		public PivotAreaElement(Condition p, WorkbookExportContext addPart) : base("", addPart)
		{
			area = p;
		}
		public override void WriteBody(JsonWriterBase writer)
		{
			PivotWriterHelpers.WritePivotArea(area, writer, false);
		}
	}
	internal class PivotWriterHelpers
	{
		/// <summary>
		/// Writes the child array of item objects, in list order.
		/// </summary>
		public static void WriteItems(JsonWriterBase xmlWriter, List<CellValue2> v)
		{
			xmlWriter.WritePropertyName2(XmlNames.ColorPrefix);
			xmlWriter.BeginArray();
			foreach (CellValue2 item in v)
			{
				PivotWriterHelpers.WriteItem(xmlWriter, item);
			}
			xmlWriter.EndArray();
		}
		/// <summary>
		/// The element name follows Kind: b, d, e, m, n or s. An M item has no value attribute.
		/// Booleans become "1" or "0", dates use the "s" pattern, and errors use
		/// CalcErrors.GetErrorText.
		/// </summary>
		public static void WriteItem(JsonWriterBase xmlWriter, CellValue2 item)
		{
			xmlWriter.BeginObject();
			string value = null;
			string value2 = null;
			switch (item.Kind)
			{
			case PivotAxisCode.B:
				value2 = "b";
				value = (item.BoolValue ? "1" : "0");
				break;
			case PivotAxisCode.D:
				value2 = "d";
				value = item.DateValue.ToString("s");
				break;
			case PivotAxisCode.E:
				value2 = "e";
				value = CalcErrors.GetErrorText(item.ErrorValue);
				break;
			case PivotAxisCode.M:
				value2 = "m";
				break;
			case PivotAxisCode.N:
				value2 = "n";
				value = item.NumberValue.ToString(FormatContext.e);
				break;
			case PivotAxisCode.S:
				value2 = "s";
				value = item.StringValue;
				break;
			}
			xmlWriter.WriteStringProperty(XmlNames.NodePrefix, value2);
			if (value != null)
			{
				xmlWriter.WriteStringProperty(PivotNames.e, value);
			}
			// The PivotNames.f flag is written only when IsVolatile is set.
			if (item.IsVolatile)
			{
				xmlWriter.WriteStringProperty(PivotNames.f, "1");
			}
			xmlWriter.EndObject();
		}
		/// <summary>
		/// Writes one pivotArea object. Every call in this code passes alwaysWriteType as false, so
		/// axis appears only when Operator is not its default.
		/// </summary>
		internal static void WritePivotArea(Condition pa, JsonWriterBase xmlWriter, bool alwaysWriteType = false)
		{
			xmlWriter.BeginObject();
			xmlWriter.WriteStringProperty(XmlNames.NodePrefix, "pivotArea");
			if (pa.Priority != -1)
			{
				xmlWriter.WriteIntProperty("field", pa.Priority);
			}
			if (pa.Mode != FieldButtonMode.Normal)
			{
				xmlWriter.WriteStringProperty("type", VisibilityConverter.LowerFirst(pa.Mode.ToString()));
			}
			// dataOnly is always written, as "1" or "0" from IsEnabled.
			xmlWriter.WriteStringProperty("dataOnly", Convert.ToInt32(pa.IsEnabled).ToString());
			if (pa.IsCaseSensitive)
			{
				xmlWriter.WriteStringProperty("labelOnly", "1");
			}
			if (pa.IsNegated)
			{
				xmlWriter.WriteStringProperty("grandRow", "1");
			}
			if (pa.IsWildcard)
			{
				xmlWriter.WriteStringProperty("grandCol", "1");
			}
			if (pa.IsExact)
			{
				xmlWriter.WriteStringProperty("cacheIndex", "1");
			}
			if (!pa.IsCompound)
			{
				xmlWriter.WriteStringProperty("outline", "0");
			}
			if (pa.IsOptional)
			{
				xmlWriter.WriteStringProperty("collapsedLevelsAreSubtotals", "1");
			}
			if (alwaysWriteType || pa.Operator != default)
			{
				xmlWriter.WriteStringProperty("axis", VisibilityConverter.LowerFirst(pa.Operator.ToString()));
			}
			if (pa.Weight >= 0)
			{
				xmlWriter.WriteIntProperty("fieldPosition", pa.Weight);
			}
			if (pa.Expression != null)
			{
				xmlWriter.WriteStringProperty("offset", pa.Expression);
			}
			// The references element is written only when there is at least one item.
			if (pa.Items.Count > 0)
			{
				xmlWriter.WritePropertyName2(XmlNames.ColorPrefix);
				xmlWriter.BeginArray();
				WriteReferences(pa.Items, xmlWriter);
				xmlWriter.EndArray();
			}
			xmlWriter.EndObject();
		}
		/// <summary>
		/// Wraps every item in one references object with its count. Each item adds only the flags
		/// that are set, plus selected "0" when IsCanonical is false.
		/// </summary>
		private static void WriteReferences(List<ConditionItem> v, JsonWriterBase xmlWriter)
		{
			xmlWriter.BeginObject();
			xmlWriter.WriteStringProperty(XmlNames.NodePrefix, "references");
			xmlWriter.WriteIntProperty(PivotNames.g, v.Count);
			xmlWriter.WritePropertyName2(XmlNames.ColorPrefix);
			xmlWriter.BeginArray();
			foreach (ConditionItem item in v)
			{
				xmlWriter.BeginObject();
				if (item.Index != -1)
				{
					// -1 means "no field". Any other value goes through uint before long, so a
					// negative value such as -2 is written as 4294967294.
					xmlWriter.WriteLongProperty("field", (long)(uint)item.Index);
				}
				if (item.IsInverse)
				{
					xmlWriter.WriteStringProperty("avgSubtotal", "1");
				}
				if (item.IsAbsolute)
				{
					xmlWriter.WriteStringProperty("byPosition", "1");
				}
				if (item.IsRelative)
				{
					xmlWriter.WriteStringProperty("countASubtotal", "1");
				}
				if (item.IsLocal)
				{
					xmlWriter.WriteStringProperty("countSubtotal", "1");
				}
				if (item.IsStrict)
				{
					xmlWriter.WriteStringProperty("defaultSubtotal", "1");
				}
				if (item.IsHidden)
				{
					xmlWriter.WriteStringProperty("maxSubtotal", "1");
				}
				if (item.IsLocked2)
				{
					xmlWriter.WriteStringProperty("minSubtotal", "1");
				}
				if (item.IsBlank)
				{
					xmlWriter.WriteStringProperty("productSubtotal", "1");
				}
				if (item.IsDeleted)
				{
					xmlWriter.WriteStringProperty("relative", "1");
				}
				if (!item.IsCanonical)
				{
					xmlWriter.WriteStringProperty("selected", "0");
				}
				if (item.IsTerminal)
				{
					xmlWriter.WriteStringProperty("stdDevPSubtotal", "1");
				}
				if (item.IsGrouped)
				{
					xmlWriter.WriteStringProperty("stdDevSubtotal", "1");
				}
				if (item.IsSorted)
				{
					xmlWriter.WriteStringProperty("sumSubtotal", "1");
				}
				if (item.IsPrimary)
				{
					xmlWriter.WriteStringProperty("varPSubtotal", "1");
				}
				if (item.IsFallback)
				{
					xmlWriter.WriteStringProperty("varSubtotal", "1");
				}
				if (item.Targets.Count > 0)
				{
					xmlWriter.WritePropertyName2(XmlNames.ColorPrefix);
					xmlWriter.BeginArray();
					// Each target index becomes an x element, with its value under PivotNames.e
					// formatted by Convert.ToString.
					foreach (int item2 in item.Targets)
					{
						xmlWriter.BeginObject();
						xmlWriter.WriteStringProperty(XmlNames.NodePrefix, "x");
						xmlWriter.WriteStringProperty(PivotNames.e, Convert.ToString(item2));
						xmlWriter.EndObject();
					}
					xmlWriter.EndArray();
				}
				xmlWriter.EndObject();
			}
			xmlWriter.EndArray();
			xmlWriter.EndObject();
		}
	}
	/// <summary>
	/// Writes the workbook string table as one JSON array. Each index from 0 to
	/// FormulaContext.Count - 1 is looked up for rich runs and for a layout entry.
	/// </summary>
	internal class RichTextItemWriter : ExportPart
	{
		private SpreadsheetDocument document;
		public RichTextItemWriter(SpreadsheetDocument document) : base((string)null)
		{
			this.document = document;
		}
		public override void WriteBody(JsonWriterBase writer)
		{
			// Transforms are turned off on the writer before the array is started.
			writer.ApplyTransform = false;
			writer.BeginArray();
			int count = document.FormulaContext.Count;
			for (int i = 0; i < count; i++)
			{
				// The flag stays true only when neither rich runs nor a layout entry exist. In
				// that case the plain text is written as a bare string.
				bool flag = true;
				string text = document.FormulaContext.e(i);
				List<RichTextRun> list = document.Defaults.d(i);
				if (list != null)
				{
					flag = false;
					writer.BeginObject();
					writer.WriteStringProperty("value", text);
					WriteRichText(writer, list);
					writer.WriteStringProperty("text", text);
					writer.EndObject();
				}
				RichTextEntry entry = document.Layout.GetEntry(i);
				if (entry != null)
				{
					flag = false;
					WriteItemStrings(writer, entry);
				}
				if (flag)
				{
					RichTextItemWriter.WriteString(writer, text);
				}
			}
			writer.EndArray();
		}
		private void WriteRichText(JsonWriterBase writer, List<RichTextRun> runs)
		{
			writer.WritePropertyName2("richText");
			writer.BeginArray();
			foreach (RichTextRun item in runs)
			{
				WriteRun(writer, item, document);
			}
			writer.EndArray();
		}
		public static void WriteString(JsonWriterBase writer, string text)
		{
			writer.WriteString(text);
		}
		/// <summary>
		/// A run for which b() returns true is skipped entirely. Nested runs in h are written
		/// through WriteRichText, which calls back here, so nesting is handled recursively.
		/// </summary>
		private void WriteRun(JsonWriterBase writer, RichTextRun run, SpreadsheetDocument workbook)
		{
			if (run.b())
			{
				return;
			}
			writer.BeginObject();
			RichTextItemWriter.WriteStyle(writer, run.nar, workbook);
			if (!string.IsNullOrEmpty(run.naq))
			{
				writer.WriteStringProperty("text", run.naq);
			}
			if (run.f.HasValue)
			{
				writer.WriteIntProperty("level", run.f.Value);
			}
			if (run.g.HasValue)
			{
				writer.WriteIntProperty("type", run.g.Value);
			}
			if (run.h != null && run.h.Count > 0)
			{
				this.WriteRichText(writer, run.h);
			}
			writer.EndObject();
		}
		public static void WriteItemStrings(JsonWriterBase writer, RichTextEntry entry)
		{
			if (!string.IsNullOrEmpty(entry.a))
			{
				RichTextItemWriter.WriteString(writer, entry.a);
			}
		}
		/// <summary>
		/// No style object is written when the font is null or has no property flags set. Once a
		/// style is written, vertAlign is always included. Outline and shadow are included only
		/// when their flags are set.
		/// </summary>
		public static void WriteStyle(JsonWriterBase writer, FontInfo2 font, SpreadsheetDocument workbook)
		{
			if (font == null || font.ncr == default)
			{
				return;
			}
			writer.WritePropertyName2("style");
			writer.BeginObject();
			if ((font.ncr & FontProperties.Color) == FontProperties.Color)
			{
				writer.WriteStringProperty("foreColor", ColorXmlHelper.GetColorString(workbook, font.ncs, false, true, true));
			}
			ValueWriter.WriteFont(workbook.Events.sr, font, writer, false, false, null, false, font.l != default);
			if (font.g != ThemeFont.None)
			{
				// Major maps to "Headings" and any other non-None theme font maps to "Body".
				writer.WriteStringProperty("themeFont", (font.g == ThemeFont.Major) ? "Headings" : "Body");
			}
			writer.WriteIntProperty("vertAlign", (int)font.l);
			if (font.ncr.HasFlag(FontProperties.Outline))
			{
				writer.WriteIntProperty("isOutlineStyle", font.n ? 1 : 0);
			}
			if (font.ncr.HasFlag(FontProperties.Shadow))
			{
				writer.WriteIntProperty("isShadowStyle", font.m ? 1 : 0);
			}
			writer.EndObject();
		}
		public static void WriteStringValue(JsonWriterBase writer, PhoneticRun run)
		{
			if (run.a != null)
			{
				RichTextItemWriter.WriteString(writer, run.a);
			}
		}
	}
	internal class StylesheetWriter : ExportPart
	{
		/// <summary>
		/// Element types whose integer value is at or below this limit keep their kind and size in
		/// a banded table style. Later types get an entry without them.
		/// </summary>
		private const int LastBandedElementType = 14;
		private readonly SpreadsheetDocument document;
		private readonly WorkbookExportContext context;
		public StylesheetWriter(SpreadsheetDocument document, WorkbookExportContext context) : base((string)null)
		{
			this.document = document;
			this.context = context;
		}
		/// <summary>
		/// Always true, so export goes through Save(Stream) rather than the JSON writer path.
		/// </summary>
		public override bool RequiresStream
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Number formats are added to converter.Converters before Build runs. context.Model is set
		/// to the converter before the schema, table styles and extended styles are assembled and
		/// written to the stream.
		/// </summary>
		public override void Save(Stream stream)
		{
			StyleConverter converter = new StyleConverter(document);
			AddNumberFormats(context.Maps, document.Events.sr as StyleSheet, converter.Converters);
			converter.Build(context);
			context.Model = converter;
			StyleSchema schema = new StyleSchema();
			schema.a = converter.Converters.Build();
			schema.a.ah = BuildTableStyles();
			schema.a.ExtendedStyles = BuildExtendedStyles(converter.Workbook.Events.sr as StyleSheet, converter.Converters);
			schema.azb(stream);
		}
		/// <summary>
		/// Builds the extended style model. Empty tag and text lists are replaced with null so they
		/// are left out. Slicer and timeline style lists are assigned only when at least one style
		/// qualifies.
		/// </summary>
		private GrapeCity.Documents.Excel.AutoIo.Styles.ExtendedStylesModel BuildExtendedStyles(StyleSheet styleSheet, StyleCollection styles)
		{
			GrapeCity.Documents.Excel.AutoIo.Styles.ExtendedStylesModel dks = new GrapeCity.Documents.Excel.AutoIo.Styles.ExtendedStylesModel();
			dks.i = styles.Column.a() as ExtendedStyleSheetModel;
			dks.ColumnTags = styles.Column.b()?.ToList();
			dks.ColumnTexts = styles.Column.c()?.ToList();
			if (dks.ColumnTags != null && dks.ColumnTags.Count == 0)
			{
				dks.ColumnTags = null;
			}
			if (dks.ColumnTexts != null && dks.ColumnTexts.Count == 0)
			{
				dks.ColumnTexts = null;
			}
			List<PivotRowStyleEntry> list = new List<PivotRowStyleEntry>();
			// When the style source is null, the slicer list stays empty and SlicerStyles is left
			// unassigned.
			if (styleSheet.NameTable.vk.Source != null)
			{
				TableStyleElementType[] valueTypes = new TableStyleElementType[]
				{
					TableStyleElementType.UnselectedItemWithData,
					TableStyleElementType.UnselectedItemWithNoData,
					TableStyleElementType.SelectedItemWithData,
					TableStyleElementType.SelectedItemWithNoData,
					TableStyleElementType.HoveredUnselectedItemWithData,
					TableStyleElementType.HoveredSelectedItemWithData,
					TableStyleElementType.HoveredUnselectedItemWithNoData,
					TableStyleElementType.HoveredSelectedItemWithNoData
				};
				// Only "Slicer" definitions that are not IsTotal and are IsHighlighted are kept,
				// and only their elements whose type is one of the eight slicer types listed
				// above.
				foreach (TableStyleDefinition current in styleSheet.NameTable.vk.Source.d()["Slicer"])
				{
					if (!current.IsTotal && current.IsHighlighted)
					{
						PivotRowStyleEntry rowStyle = new PivotRowStyleEntry();
						rowStyle.c = current.Name;
						List<TableStyleElement> list2 = new List<TableStyleElement>();
						foreach (TableStyleElement current2 in current.Elements)
						{
							// The break stops the scan at the first matching type, so each element
							// is added at most once.
							TableStyleElementType[] array = valueTypes;
							for (int i = 0; i < array.Length; i++)
							{
								TableStyleElementType tableStyleElementType = array[i];
								if (current2.g == tableStyleElementType)
								{
									list2.Add(current2);
									break;
								}
							}
						}
						List<PivotRowElementEntry> list3 = new List<PivotRowElementEntry>();
						foreach (TableStyleElement current3 in list2)
						{
							// The element index is looked up in context.Maps.SheetMap with the
							// indexer. An index missing from the map throws KeyNotFoundException.
							list3.Add(new PivotRowElementEntry
							{
								Tag = "slicerStyleElement",
								e = TableStyleMapper.ToTableElementKind(current3.g).ToString(),
								f = new ElementModel
								{
									c = new long?((long)context.Maps.SheetMap[current3.i])
								}
							});
						}
						rowStyle.d = list3;
						list.Add(rowStyle);
					}
				}
			}
			if (list.Count > 0)
			{
				dks.SlicerStyles = list;
			}
			dks.m = styles.Row.a() as ExtendedStyleSheetModel;
			dks.RowTags = styles.Row.b()?.ToList();
			dks.RowTexts = styles.Row.c()?.ToList();
			if (dks.RowTags != null && dks.RowTags.Count == 0)
			{
				dks.RowTags = null;
			}
			if (dks.RowTexts != null && dks.RowTexts.Count == 0)
			{
				dks.RowTexts = null;
			}
			List<PivotColumnStyleEntry> list4 = new List<PivotColumnStyleEntry>();
			if (styleSheet.NameTable.vk.Source != null)
			{
				TableStyleElementType[] valueTypes2 = new TableStyleElementType[]
				{
					TableStyleElementType.TimelineSelectionLabel,
					TableStyleElementType.TimelineTimeLevel,
					TableStyleElementType.TimelinePeriodLabels1,
					TableStyleElementType.TimelinePeriodLabels2,
					TableStyleElementType.TimelineSelectedTimeBlock,
					TableStyleElementType.TimelineUnselectedTimeBlock,
					TableStyleElementType.TimelineSelectedTimeBlockSpace
				};
				// Timeline styles follow the same pattern as slicer styles, but require IsStriped,
				// use the seven timeline types, and look indexes up in StyleMap.
				foreach (TableStyleDefinition current4 in styleSheet.NameTable.vk.Source.d()["Timeline"])
				{
					if (!current4.IsTotal && current4.IsStriped)
					{
						PivotColumnStyleEntry columnStyle = new PivotColumnStyleEntry();
						columnStyle.c = current4.Name;
						List<TableStyleElement> list5 = new List<TableStyleElement>();
						foreach (TableStyleElement current5 in current4.Elements)
						{
							TableStyleElementType[] array2 = valueTypes2;
							for (int i = 0; i < array2.Length; i++)
							{
								TableStyleElementType tableStyleElementType2 = array2[i];
								if (current5.g == tableStyleElementType2)
								{
									list5.Add(current5);
									break;
								}
							}
						}
						List<PivotColumnElementEntry> list6 = new List<PivotColumnElementEntry>();
						foreach (TableStyleElement current6 in list5)
						{
							list6.Add(new PivotColumnElementEntry
							{
								Tag = "timelineStyleElement",
								e = TableStyleMapper.ToTableElementKind(current6.g).ToString(),
								f = new ElementModel
								{
									c = new long?((long)context.Maps.StyleMap[current6.i])
								}
							});
						}
						columnStyle.d = list6;
						list4.Add(columnStyle);
					}
				}
			}
			if (list4.Count > 0)
			{
				dks.TimelineStyles = list4;
			}
			return dks;
		}
		/// <summary>
		/// The theme flag is inverted before it is passed on, so useTheme true passes false in that
		/// position.
		/// </summary>
		public static string ResolveColorText(ThemeColor2 color, bool useTheme, SpreadsheetDocument workbook)
		{
			return ColorXmlHelper.GetColorString(workbook, color, false, !useTheme, false);
		}
		/// <summary>
		/// Bold and italic are true only when both the flag and the value are set. Size and name
		/// fall back to baseFont when their flags are absent. For example, with no Size flag and
		/// baseFont.r at 11, g becomes 11.
		/// </summary>
		public static GrapeCity.Documents.Excel.AutoIo.Styles.FontInfo2 BuildFontStyle(FontInfo2 baseFont, FontInfo2 font)
		{
			return new GrapeCity.Documents.Excel.AutoIo.Styles.FontInfo2
			{
				f = (font.ncr.HasFlag(FontProperties.Bold) && font.h),
				e = (font.ncr.HasFlag(FontProperties.Italic) && font.i),
				g = (font.ncr.HasFlag(FontProperties.Size) ? font.r : baseFont.r),
				h = new string[]
				{
					font.ncr.HasFlag(FontProperties.Name) ? font.ncu : baseFont.ncu
				}
			};
		}
		/// <summary>
		/// "General" with id 0 is always added first. Then each index from 1 to MinColumn - 1 whose
		/// pattern is unresolved is added with its id from document.Culture.dt(i). A MinColumn of 1
		/// or less adds only General.
		/// </summary>
		private void AddNumberFormats(IndexMaps maps, StyleSheet styleSheet, StyleCollection styles)
		{
			styles.Base.n(new NumberFormatStyle
			{
				NumFmtId = 0,
				FormatCode = "General"
			});
			for (int i = 1; i < styleSheet.MinColumn; i++)
			{
				DeferredValueType bym = styleSheet.Patterns[i];
				if (!bym.IsResolved)
				{
					int item = document.Culture.dt(i);
					styles.Base.n(new NumberFormatStyle
					{
						NumFmtId = item,
						FormatCode = bym.FormulaText
					});
				}
			}
		}
		/// <summary>
		/// Returns null when there are no table style definitions. An element whose index is not in
		/// ColumnMap, or any element when the map is null, is dropped.
		/// </summary>
		private GrapeCity.Documents.Excel.AutoIo.Styles.TableStylesPart BuildTableStyles()
		{
			Dictionary<int, int> dictionary = context?.Maps?.ColumnMap;
			var result = new GrapeCity.Documents.Excel.AutoIo.Styles.TableStylesPart();
			result.Tag = "tableStyles";
			List<GrapeCity.Documents.Excel.AutoIo.Styles.TableStyleEntry> list = new List<GrapeCity.Documents.Excel.AutoIo.Styles.TableStyleEntry>();
			TableStyleSettings vk = (document.Metadata as WorkbookContext2).vk;
			result.i = GrapeCity.Documents.Excel.AutoIo.ColorConverter.b(vk.TableStyleName);
			result.h = GrapeCity.Documents.Excel.AutoIo.ColorConverter.b(vk.PivotStyleName);
			foreach (TableStyleDefinition current in vk.Source.e())
			{
				var dpa = new GrapeCity.Documents.Excel.AutoIo.Styles.TableStyleEntry();
				dpa.Tag = "tableStyle";
				dpa.i = GrapeCity.Documents.Excel.AutoIo.ColorConverter.b(current.Name);
				// k and l are assigned only when the flag is false, so a true flag leaves the
				// model's own value.
				if (!current.IsActive)
				{
					dpa.k = false;
				}
				if (!current.IsBanded)
				{
					dpa.l = false;
				}
				List<GrapeCity.Documents.Excel.AutoIo.Styles.TableStyleElementEntry> list2 = new List<GrapeCity.Documents.Excel.AutoIo.Styles.TableStyleElementEntry>();
				for (int i = 0; i < current.Elements.Count; i++)
				{
					if (current.Elements[i] != null)
					{
						int num = -1;
						if (dictionary != null && dictionary.TryGetValue(current.Elements[i].i, out num))
						{
							var dpb = new GrapeCity.Documents.Excel.AutoIo.Styles.TableStyleElementEntry();
							dpb.Tag = "tableStyleElement";
							dpb.g = num;
							bool flag = false;
							// Highlighted or striped styles keep only WholeTable and HeaderRow
							// elements. Banded styles keep every mapped element but set kind and
							// size only up to LastBandedElementType. All other styles keep every
							// mapped element with kind and size.
							if (current.IsHighlighted || current.IsStriped)
							{
								if (current.Elements[i].g == TableStyleElementType.WholeTable ||
									current.Elements[i].g == TableStyleElementType.HeaderRow)
								{
									dpb.h = (int)current.Elements[i].h;
									dpb.f = TableStyleMapper.ToTableElementKind(current.Elements[i].g).ToString();
									flag = true;
								}
							}
							else
							{
								if (current.IsBanded)
								{
									if ((int)current.Elements[i].g <= LastBandedElementType)
									{
										dpb.h = (int)current.Elements[i].h;
										dpb.f = TableStyleMapper.ToTableElementKind(current.Elements[i].g).ToString();
									}
									flag = true;
								}
								else
								{
									dpb.h = (int)current.Elements[i].h;
									dpb.f = TableStyleMapper.ToTableElementKind(current.Elements[i].g).ToString();
									flag = true;
								}
							}
							if (flag)
							{
								list2.Add(dpb);
							}
						}
					}
				}
				dpa.Elements = list2;
				dpa.Count = list2.Count;
				list.Add(dpa);
			}
			result.Count = list.Count;
			result.Styles = list;
			if (result.Count == 0)
			{
				return null;
			}
			return result;
		}
	}
	/// <summary>
	/// Despite the class name, CreateWriter returns a JsonStreamWriter over the given stream.
	/// </summary>
	internal class XmlWriterFactory
	{
		public static JsonWriterBase CreateWriter(Stream stream)
		{
			return new JsonStreamWriter(stream);
		}
	}
}
