namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A bag of the feature property bags part (xl/featurePropertyBag, the cells' check box
    /// controls): its type, its extension reference and id, and its values; a value may point at
    /// another bag by index (a link) or hold a list of such links.
    /// </summary>
    internal class ComponentNode
    {
        /// <summary>type</summary>
        public string e;
        /// <summary>extRef</summary>
        public string f;
        /// <summary>bagExtId</summary>
        public uint? g;
        /// <summary>the values</summary>
        public System.Collections.Generic.List<ValueBase> h = new System.Collections.Generic.List<ValueBase>();

        public string Type { get { return this.e; } set { this.e = value; } }

        public string PropertyName { get { return this.e; } set { this.e = value; } }

        public string ExtRef { get { return this.f; } set { this.f = value; } }

        public string PropertyFormatId { get { return this.f; } set { this.f = value; } }

        public uint? ExtId { get { return this.g; } set { this.g = value; } }

        public System.Collections.Generic.List<ValueBase> Values { get { return this.h; } }

        public System.Collections.Generic.List<ValueBase> Properties { get { return this.h; } }

        /// <summary>The index of the bag the link of the given name points at, or -1 when there is none.</summary>
        public int GetLinkToBagInd(string name)
        {
            foreach (ValueBase value in this.h)
            {
                ReferenceValue link = value as ReferenceValue;
                if (link != null && link.PropertyName == name)
                {
                    return link.BagInd;
                }
            }
            return -1;
        }

        /// <summary>The indexes of the bags the list of links of the given name points at, in order (empty when there is none).</summary>
        public System.Collections.Generic.List<int> GetLinkToBagInds(string name)
        {
            System.Collections.Generic.List<int> result = new System.Collections.Generic.List<int>();
            foreach (ValueBase value in this.h)
            {
                ChildListValue list = value as ChildListValue;
                if (list == null || list.PropertyName != name)
                {
                    continue;
                }
                foreach (ValueBase item in list.Items)
                {
                    ReferenceValue link = item as ReferenceValue;
                    if (link != null)
                    {
                        result.Add(link.BagInd);
                    }
                }
                break;
            }
            return result;
        }
    }
}
