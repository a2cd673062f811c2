/*
 * Writes the document's feature property bag model into the package part
 * xl/featurePropertyBag/featurePropertyBag.xml. WriteFeaturePropertyBag opens the entry and passes
 * an XmlWriter to WriteBags, which writes the root element and one bag element per mapper node.
 * WriteBag adds the optional type, extRef and bagExtId attributes, then hands each item to
 * WriteItem. WriteItem chooses a writer by the item's ValueKind; each writer emits a one-letter
 * element (or bagId, rel) with an optional k attribute, and arrays call back into WriteItem for
 * their children.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal static class FeaturePropertyBagWriter
    {
        internal const string FeaturePropertyBagPath = "xl/featurePropertyBag/featurePropertyBag.xml";

        public static void WriteFeaturePropertyBag(IPackage package, SpreadsheetDocument document)
        {
            var model = document.Events.sr;
            if (!model.IsEmpty())
                return;

            var mapper = model.RangeTable;

            using (var stream = package.OpenEntry(FeaturePropertyBagPath).Open())
            {
                // The parameterless UTF8Encoding writes no byte order mark at the start of the
                // part.
                var settings = new System.Xml.XmlWriterSettings() { Encoding = new UTF8Encoding() };

                // Disposing the writer flushes its buffered XML into the stream before the stream
                // itself is closed.
                using (var w = System.Xml.XmlWriter.Create(stream, settings))
                    WriteBags(w, mapper);
            }
        }

        static void WriteBags(XmlWriter w, ControlTypeMapper mapper)
        {
            // Passing true adds standalone="yes" to the XML declaration.
            w.WriteStartDocument(true);
            w.WriteStartElement("FeaturePropertyBags", "http://schemas.microsoft.com/office/spreadsheetml/2022/featurepropertybag");
            foreach (ComponentNode bag in mapper.Nodes)
            {
                WriteBag(w, bag);
            }
            w.WriteEndElement();
            w.WriteEndDocument();
        }

        static void WriteBag(XmlWriter w, ComponentNode bag)
        {
            w.WriteStartElement("bag");
            if (!string.IsNullOrEmpty(bag.e))
                w.WriteAttributeString("type", bag.e);
            if (!string.IsNullOrEmpty(bag.f))
                w.WriteAttributeString("extRef", bag.f);
            // The attribute appears only when g holds a value; for example, g = 5 yields
            // bagExtId="5".
            if (bag.g.HasValue)
                w.WriteAttributeString("bagExtId", bag.g.Value.ToString());
            foreach (ValueBase item in bag.h)
            {
                WriteItem(w, item);
            }
            w.WriteEndElement();
        }

        static void WriteItem(XmlWriter w, ValueBase item)
        {
            // An item whose kind matches none of these seven cases is skipped and writes nothing.
            switch (item.DataType)
            {
                case ValueKind.BagId:
                    WriteBagId(w, (ReferenceValue)item);
                    break;
                case ValueKind.Array:
                    WriteArray(w, (ChildListValue)item);
                    break;
                case ValueKind.Int:
                    WriteInt(w, (IntValue)item);
                    break;
                case ValueKind.String:
                    WriteString(w, (StringValue)item);
                    break;
                case ValueKind.Bool:
                    WriteBool(w, (BoolValue)item);
                    break;
                case ValueKind.Decimal:
                    WriteDecimal(w, (DecimalValue)item);
                    break;
                case ValueKind.Rel:
                    WriteRel(w, (RelValue)item);
                    break;
            }
        }

        static void WriteBagId(XmlWriter w, ReferenceValue item)
        {
            w.WriteStartElement("bagId");
            if (!string.IsNullOrEmpty(item.b))
                w.WriteAttributeString("k", item.b);
            w.WriteString(item.a.ToString());
            w.WriteEndElement();
        }

        static void WriteArray(XmlWriter w, ChildListValue item)
        {
            w.WriteStartElement("a");
            if (!string.IsNullOrEmpty(item.b))
                w.WriteAttributeString("k", item.b);
            // Nested arrays recurse through WriteItem, so output depth follows the depth of the
            // value tree.
            foreach (ValueBase child in item.a)
            {
                WriteItem(w, child);
            }
            w.WriteEndElement();
        }

        static void WriteInt(XmlWriter w, IntValue item)
        {
            w.WriteStartElement("i");
            if (!string.IsNullOrEmpty(item.b))
                w.WriteAttributeString("k", item.b);
            w.WriteString(item.Value.ToString());
            w.WriteEndElement();
        }

        static void WriteString(XmlWriter w, StringValue item)
        {
            w.WriteStartElement("s");
            if (!string.IsNullOrEmpty(item.b))
                w.WriteAttributeString("k", item.b);
            // A null string still produces an empty s element rather than omitting it.
            w.WriteString(item.Value ?? string.Empty);
            w.WriteEndElement();
        }

        static void WriteBool(XmlWriter w, BoolValue item)
        {
            w.WriteStartElement("b");
            if (!string.IsNullOrEmpty(item.b))
                w.WriteAttributeString("k", item.b);
            // Booleans are written as 1 or 0, not true or false.
            w.WriteString(item.Value ? "1" : "0");
            w.WriteEndElement();
        }

        static void WriteDecimal(XmlWriter w, DecimalValue item)
        {
            w.WriteStartElement("d");
            if (!string.IsNullOrEmpty(item.b))
                w.WriteAttributeString("k", item.b);
            // The invariant culture always uses '.' as the decimal separator; for example, 1.5 is
            // written as "1.5" even under a culture that uses commas.
            w.WriteString(item.Value.ToString(CultureInfo.InvariantCulture));
            w.WriteEndElement();
        }

        static void WriteRel(XmlWriter w, RelValue item)
        {
            w.WriteStartElement("rel");
            if (!string.IsNullOrEmpty(item.b))
                w.WriteAttributeString("k", item.b);
            // As with strings, a null value becomes empty element text.
            w.WriteString(item.Value ?? string.Empty);
            w.WriteEndElement();
        }
    }
}
