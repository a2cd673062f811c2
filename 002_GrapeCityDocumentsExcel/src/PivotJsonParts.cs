using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Excel.Reader;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads one data field of a pivot table definition part (a "dataField" of "dataFields"), as
    /// the package's XML reader reads the element: the cache field it sums (fld), its name, number
    /// format, how its values show (showDataAs with baseField and baseItem) and the summary
    /// function (subtotal). A number format id is taken through the load's number format map, as
    /// the pivot field reader takes it; the field joins the table's data fields when it ends.
    /// </summary>
    internal class PivotDataFieldReader : PivotTableElementBase
    {
        private DataFieldModel field;

        public PivotDataFieldReader(LoadOptions options)
        {
            this.a = options;
            this.b = "dataField"; this.c = 4;
        }

        public override void Reset()
        {
            this.field = new DataFieldModel(this.PivotTable);
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            switch (reader.aai())
            {
                case "baseField":
                    this.field.p = reader.aad();
                    return;
                case "baseItem":
                    this.field.q = reader.aad();
                    return;
                case "fld":
                    this.field.h = reader.aad();
                    return;
                case "name":
                    this.field.m = reader.aaf();
                    return;
                case "numFmtId":
                    int formatId = reader.aad();
                    if (this.a.bj != null && this.a.bj.ContainsKey(formatId))
                    {
                        this.field.i = this.a.bj[formatId];
                    }
                    return;
                case "showDataAs":
                    this.field.o = DataFieldModel.ParseShowDataAs(reader.aaf());
                    return;
                case "subtotal":
                    this.field.r = (ConsolidationFunction)Enum.Parse(typeof(ConsolidationFunction), reader.aaf(), true);
                    return;
            }
        }

        public override void Apply()
        {
            this.PivotTable.dataFields.Add(this.field);
        }
    }

    /// <summary>
    /// The "pageFields" of a pivot table definition part: each "pageField" (a field on the report
    /// filter area) is read by <see cref="PivotPageFieldReader"/>.
    /// </summary>
    internal class PivotPageFieldsReader : PivotTableElementBase
    {
        public PivotPageFieldsReader()
        {
            this.b = "pageFields"; this.c = 2;
            this.f.Add(new PivotPageFieldReader());
        }
    }

    /// <summary>
    /// One page field: its cache field (fld), the selected item (item), the OLAP hierarchy (hier),
    /// its name and caption, kept as the package's XML reader keeps them.
    /// </summary>
    internal class PivotPageFieldReader : PivotTableElementBase
    {
        private PivotItemSettings pageField;

        public PivotPageFieldReader()
        {
            this.b = "pageField"; this.c = 4;
        }

        public override void Reset()
        {
            this.pageField = new PivotItemSettings();
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            switch (reader.aai())
            {
                case "cap":
                    this.pageField.Name = reader.aaf();
                    return;
                case "fld":
                    this.pageField.RowIndex = reader.aad();
                    return;
                case "hier":
                    this.pageField.ColumnIndex = reader.aad();
                    return;
                case "item":
                    this.pageField.Order = reader.aad();
                    return;
                case "name":
                    this.pageField.Caption = reader.aaf();
                    return;
            }
        }

        public override void Apply()
        {
            this.PivotTable.pageFields.Add(this.pageField);
        }
    }

    /// <summary>
    /// The "formats" of a pivot table definition part: each "format" is read by
    /// <see cref="PivotFormatReader"/>, which takes the load's differential format map.
    /// </summary>
    internal class PivotFormatsReader : PivotTableElementBase
    {
        public PivotFormatsReader(LoadOptions options)
        {
            this.a = options;
            this.b = "formats"; this.c = 2;
            this.f.Add(new PivotFormatReader(options));
        }
    }

    /// <summary>
    /// One format of a pivot table: the action, the differential format it applies (dxfId, taken
    /// through the load's map of the part's ids to the workbook's when the load gives one) and the
    /// pivot area it applies to.
    /// </summary>
    internal class PivotFormatReader : PivotTableElementBase
    {
        private CellFormat3 format;

        public PivotFormatReader(LoadOptions options)
        {
            this.a = options;
            this.b = "format"; this.c = 4;
        }

        public override void Reset()
        {
            this.format = new CellFormat3();
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            switch (reader.aai())
            {
                case "action":
                    this.format.b = (PivotChangeKind)Enum.Parse(typeof(PivotChangeKind), reader.aaf(), true);
                    return;
                case "dxfId":
                    int id = reader.aad();
                    int mapped;
                    if (this.a != null && this.a.DxfStyleMap != null && this.a.DxfStyleMap.TryGetValue(id, out mapped))
                    {
                        id = mapped;
                    }
                    this.format.c = id;
                    return;
            }
        }

        public override void ReadArray(JsonReader2 reader)
        {
            int depth = reader.aaa();
            while (reader.aab())
            {
                if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
                {
                    break;
                }
                if (reader.aaj() == JsonToken2.StartObject)
                {
                    this.format.lxw = JsonHelper.p(reader);
                }
            }
        }

        public override void Apply()
        {
            this.PivotTable.cellFormats.Add(this.format);
        }
    }

    /// <summary>
    /// The "pivotTableStyleInfo" of a pivot table definition part: the table style's name and
    /// which of its parts show (row and column headers, banded rows and columns, the last column),
    /// kept as the package's XML reader keeps them.
    /// </summary>
    internal class PivotTableStyleInfoReader : PivotTableElementBase
    {
        public PivotTableStyleInfoReader()
        {
            this.b = "pivotTableStyleInfo"; this.c = 2;
        }

        public override void ReadAttribute(JsonReader2 reader)
        {
            switch (reader.aai())
            {
                case "name":
                    this.PivotTable.sourceRef = reader.aaf();
                    return;
                case "showColHeaders":
                    this.PivotTable.showNumbers = reader.aac();
                    return;
                case "showColStripes":
                    this.PivotTable.showDates = reader.aac();
                    return;
                case "showLastColumn":
                    this.PivotTable.showNulls = reader.aac();
                    return;
                case "showRowHeaders":
                    this.PivotTable.showMixed = reader.aac();
                    return;
                case "showRowStripes":
                    this.PivotTable.showBlanks = reader.aac();
                    return;
            }
        }
    }

    /// <summary>
    /// A pivot area in the JSON form of the package's parts (the element's attributes as
    /// properties, its "references" among the "c_" children, each reference's "x" items), read
    /// into the area the package's XML reader makes of a pivotArea element.
    /// </summary>
    internal static class PivotAreaJson
    {
        extension(JsonHelper)
        {
            /// <summary>
            /// Reads the pivot area whose object the reader stands on (or the pivot area that
            /// object holds); the reader ends on the object's last token.
            /// </summary>
            public static Condition p(JsonReader2 reader)
            {
                JsonObject element = JsonValues.ReadCurrent(reader, true) as JsonObject;
                if (element != null && element.Name != "pivotArea" && element.Items != null)
                {
                    foreach (object child in element.Items)
                    {
                        JsonObject area = child as JsonObject;
                        if (area != null && area.Name == "pivotArea")
                        {
                            element = area;
                            break;
                        }
                    }
                }
                return PivotAreaJson.ReadArea(element);
            }
        }

        private static Condition ReadArea(JsonObject element)
        {
            Condition pa = new Condition
            {
                IsCompound = false
            };
            if (element == null)
            {
                return pa;
            }
            foreach (PropertyEntry entry in element.Entries)
            {
                switch (entry.Name)
                {
                    case "axis":
                        pa.Operator = (PivotFieldPlacement)Enum.Parse(typeof(PivotFieldPlacement), JsonValues.ToText(entry.Value), true);
                        break;
                    case "cacheIndex":
                        pa.IsExact = JsonHelper.IsTrue(entry.Value);
                        break;
                    case "collapsedLevelsAreSubtotals":
                        pa.IsOptional = JsonHelper.IsTrue(entry.Value);
                        break;
                    case "dataOnly":
                        pa.IsEnabled = JsonHelper.IsTrue(entry.Value);
                        break;
                    case "field":
                        pa.Priority = JsonValues.ToInt32(entry.Value);
                        break;
                    case "fieldPosition":
                        pa.Weight = JsonValues.ToInt32(entry.Value);
                        break;
                    case "grandCol":
                        pa.IsWildcard = JsonHelper.IsTrue(entry.Value);
                        break;
                    case "grandRow":
                        pa.IsNegated = JsonHelper.IsTrue(entry.Value);
                        break;
                    case "labelOnly":
                        pa.IsCaseSensitive = JsonHelper.IsTrue(entry.Value);
                        break;
                    case "offset":
                        pa.Expression = JsonValues.ToText(entry.Value);
                        break;
                    case "outline":
                        pa.IsCompound = JsonHelper.IsTrue(entry.Value);
                        break;
                    case "type":
                        pa.Mode = (FieldButtonMode)Enum.Parse(typeof(FieldButtonMode), JsonValues.ToText(entry.Value), true);
                        break;
                }
            }
            if (element.Items != null)
            {
                foreach (object child in element.Items)
                {
                    JsonObject references = child as JsonObject;
                    if (references == null || references.Name != "references" || references.Items == null)
                    {
                        continue;
                    }
                    foreach (object item in references.Items)
                    {
                        JsonObject reference = item as JsonObject;
                        if (reference != null)
                        {
                            pa.Items.Add(ReadReference(reference));
                        }
                    }
                }
            }
            return pa;
        }

        private static ConditionItem ReadReference(JsonObject element)
        {
            ConditionItem pr = new ConditionItem();
            foreach (PropertyEntry entry in element.Entries)
            {
                bool on = JsonHelper.IsTrue(entry.Value);
                switch (entry.Name)
                {
                    case "avgSubtotal":
                        pr.IsInverse = on;
                        break;
                    case "byPosition":
                        pr.IsAbsolute = on;
                        break;
                    case "countASubtotal":
                        pr.IsRelative = on;
                        break;
                    case "countSubtotal":
                        pr.IsLocal = on;
                        break;
                    case "defaultSubtotal":
                        pr.IsStrict = on;
                        break;
                    case "field":
                        // Written as an unsigned value: 4294967294 is the data field (-2).
                        pr.Index = (int)(uint)Convert.ToInt64(entry.Value, System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case "maxSubtotal":
                        pr.IsHidden = on;
                        break;
                    case "minSubtotal":
                        pr.IsLocked2 = on;
                        break;
                    case "productSubtotal":
                        pr.IsBlank = on;
                        break;
                    case "relative":
                        pr.IsDeleted = on;
                        break;
                    case "selected":
                        pr.IsCanonical = on;
                        break;
                    case "stdDevPSubtotal":
                        pr.IsTerminal = on;
                        break;
                    case "stdDevSubtotal":
                        pr.IsGrouped = on;
                        break;
                    case "sumSubtotal":
                        pr.IsSorted = on;
                        break;
                    case "varPSubtotal":
                        pr.IsPrimary = on;
                        break;
                    case "varSubtotal":
                        pr.IsFallback = on;
                        break;
                }
            }
            if (element.Items != null)
            {
                foreach (object item in element.Items)
                {
                    JsonObject x = item as JsonObject;
                    if (x != null && x.Name == "x" && x.Entries["v"] != null)
                    {
                        pr.Targets.Add(JsonValues.ToInt32(x.Entries["v"]));
                    }
                }
            }
            return pr;
        }
    }

    /// <summary>
    /// The package relationship entry in the XML form the package parts take (the pivot cache
    /// definitions' relationship parts): RelationshipWriter's JSON entry, written with an
    /// XmlWriter.
    /// </summary>
    internal static class RelationshipXmlWriter
    {
        extension(RelationshipWriter)
        {
            /// <summary>A null mode leaves TargetMode out.</summary>
            public static void WriteRelationship(XmlWriter writer, string id, string type, string target, string targetMode = null)
            {
                writer.WriteStartElement("Relationship");
                writer.WriteAttributeString("Id", id);
                writer.WriteAttributeString("Type", type);
                writer.WriteAttributeString("Target", target);
                if (targetMode != null)
                {
                    writer.WriteAttributeString("TargetMode", targetMode);
                }
                writer.WriteEndElement();
            }
        }
    }
}
