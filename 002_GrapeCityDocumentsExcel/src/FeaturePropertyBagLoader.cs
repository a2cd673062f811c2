/*
 * Parses xl/featurePropertyBag/featurePropertyBag.xml into a ControlTypeMapper stored on
 * book.Events.Settings.FeatureBags. ReadBags walks every bag element, and ReadBag turns its
 * attributes into a ComponentNode and keeps at most its first child value. ReadValue dispatches
 * each value element by name to a typed reader, and arrays recurse back through ReadValue. Scalar
 * readers consume their element with ReadElementContentAsString, which leaves the reader on the
 * following node, so callers track whether the next Read must be skipped.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 处理特征属性存储库xml
    /// </summary>
    internal static class FeaturePropertyBagLoader
    {
        internal const string FeaturePropertyBagPath = "xl/featurePropertyBag/featurePropertyBag.xml";
        /// <summary>
        /// Leaves FeatureBags untouched when the part is absent.
        /// </summary>
        public static void LoadFeaturePropertyBag(IPackage package, SpreadsheetDocument book)
        {
            IPackageEntry file2 = package.GetEntry(FeaturePropertyBagPath);
            if (file2 != null)
            {
                using (XmlReader reader = XmlReader.Create(file2.Open()))
                {
                    book.Events.Settings.FeatureBags = ReadBags(reader);
                }
            }
        }

        /// <summary>
        /// 读取所有bag
        /// </summary>
        private static ControlTypeMapper ReadBags(XmlReader reader)
        {
            var out_element = new ControlTypeMapper();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Bags are collected at any depth. ReadBag stops after the first value, so
                    // this loop keeps reading inside the bag, and any bag element found there is
                    // added as another node.
                    if (reader.LocalName == "bag")//可能有多个bag需要读多个
                    {
                        var bag = ReadBag(reader);
                        if (bag != null)
                        {
                            out_element.Nodes.Add(bag);
                        }
                    }
                }
            }
            // Called once, after every bag is in Nodes.
            out_element.Reload();
            return out_element;
        }

        /// <summary>
        /// 读一个bag
        /// </summary>
        private static ComponentNode ReadBag(XmlReader reader)
        {
            var out_element = new ComponentNode();

            // From the element, MoveToNextAttribute moves to its first attribute, so all
            // attributes are visited; unknown ones are ignored.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "type":
                        out_element.Type = reader.Value;
                        break;
                    case "extRef":
                        out_element.ExtRef = reader.Value;
                        break;
                    case "bagExtId":
                        // Convert.ToUInt32 throws on non-numeric or negative text such as "-1",
                        // which aborts the whole load.
                        out_element.ExtId = Convert.ToUInt32(reader.Value);
                        break;
                    default:
                        break;
                }
            }

            // Returns from the attributes to the element, so IsEmptyElement and Depth describe the
            // bag itself. A self-closing bag keeps only its attributes.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return out_element;
            var start_depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= start_depth)
                    break;

                //寻找bag中存储的数据，这里先读取一个就中断
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only the first child element is read as the bag's value. An unrecognised
                    // element name ends the bag with no value.
                    ValueBase item = ReadValue(reader);
                    if (item == null)
                        break;

                    out_element.Values.Add(item);
                    break;
                }
            }
            return out_element;
        }

        /// <summary>
        /// 读取一个数据
        /// </summary>
        private static ValueBase ReadValue(XmlReader reader)
        {
            var leaf_str = reader.LocalName;
            string attribute_k = null;
            //读取属性
            if (reader.HasAttributes)
            {
                // GetAttribute reads k without moving the reader, so the typed readers still start
                // on the element. Without k, Key stays null.
                var a_attr = reader.GetAttribute("k");
                if (a_attr != null)
                {
                    attribute_k = a_attr;
                }
            }

            ValueBase out_ele = null;
            switch (leaf_str)
            {
                case "bagId":
                    {
                        out_ele = ReadBagId(reader, attribute_k);
                    }
                    break;
                case "a":
                    {
                        out_ele = ReadArray(reader, attribute_k);
                    }
                    break;
                case "i":
                    {
                        out_ele = ReadInt(reader, attribute_k);
                    }
                    break;
                case "s":
                    {
                        out_ele = ReadString(reader, attribute_k);
                    }
                    break;
                case "b":
                    {
                        out_ele = ReadBool(reader, attribute_k);
                    }
                    break;
                case "d":
                    {
                        out_ele = ReadDecimal(reader, attribute_k);
                    }
                    break;
                case "rel":
                    {
                        out_ele = ReadRel(reader, attribute_k);
                    }
                    break;
                // An unknown element name gives null, which ReadBag treats as no value and
                // ReadArray skips.
                default:

                    break;
            }

            return out_ele;
        }

        private static ReferenceValue ReadBagId(XmlReader reader, string k)
        {
            var out_ele = new ReferenceValue(); ;
            out_ele.Key = k;
            if (!reader.IsEmptyElement)
            {
                // Convert.ToInt32 throws on non-integer content such as "2.5"; ReadInt below
                // behaves the same way.
                out_ele.Value = Convert.ToInt32(reader.ReadElementContentAsString());
            }
            return out_ele;
        }

        private static ChildListValue ReadArray(XmlReader reader, string k)
        {
            var out_ele = new ChildListValue(); ;
            out_ele.Key = k;
            if (reader.IsEmptyElement)
                return out_ele;
            var count = reader.Depth;
            // Set when the previous item's reader already advanced past that item's end tag. The
            // loop then inspects the current node without calling Read, so the next sibling is not
            // skipped.
            var skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                // Stops once the reader is back at the array's own depth, which is its end tag or
                // beyond.
                if (reader.Depth <= count)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // A non-empty scalar element is consumed by ReadElementContentAsString, which
                    // leaves the reader after its end tag, so the next Read is skipped. An empty
                    // element, or a nested array whose loop stops on its own end tag, still needs
                    // a Read.
                    var consumed = !reader.IsEmptyElement && reader.LocalName != "a";
                    var bdi = ReadValue(reader);
                    if (bdi != null)
                    {
                        out_ele.Items.Add(bdi);
                        skipRead = consumed;
                    }
                }
            }
            return out_ele;
        }

        private static IntValue ReadInt(XmlReader reader, string k)
        {
            var out_ele = new IntValue(); ;
            out_ele.Key = k;
            if (!reader.IsEmptyElement)
            {
                out_ele.Value = Convert.ToInt32(reader.ReadElementContentAsString());
            }
            return out_ele;
        }

        private static StringValue ReadString(XmlReader reader, string k)
        {
            var out_ele = new StringValue(); ;
            out_ele.Key = k;
            if (!reader.IsEmptyElement)
            {
                out_ele.Value = reader.ReadElementContentAsString(); ;
            }
            return out_ele;
        }
        private static BoolValue ReadBool(XmlReader reader, string k)
        {
            var out_ele = new BoolValue(); ;
            out_ele.Key = k;
            if (!reader.IsEmptyElement)
            {
                // Accepts "true", "false", "1" or "0", otherwise throws.
                out_ele.Value = XmlConvert.ToBoolean(reader.ReadElementContentAsString());
            }
            return out_ele;
        }

        private static DecimalValue ReadDecimal(XmlReader reader, string k)
        {
            var out_ele = new DecimalValue(); ;
            out_ele.Key = k;
            if (!reader.IsEmptyElement)
            {
                // The invariant culture makes "1.25" parse as 1.25m whatever the current culture;
                // non-numeric text throws.
                out_ele.Value = Convert.ToDecimal(reader.ReadElementContentAsString(), CultureInfo.InvariantCulture);
            }
            return out_ele;
        }

        private static RelValue ReadRel(XmlReader reader, string k)
        {
            var out_ele = new RelValue(); ;
            out_ele.Key = k;
            if (!reader.IsEmptyElement)
            {
                out_ele.Value = reader.ReadElementContentAsString(); ;
            }
            return out_ele;
        }
    }
}
