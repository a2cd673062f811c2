namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An element's extension list (extLst) in the JSON parts: the extensions given, in order.
    /// </summary>
    internal class ExtensionListPart : ExportPart
    {
        public ExtensionListPart(ExportPart[] extensions)
            : base("extLst")
        {
            this.nq.AddRange(extensions);
        }
    }

    /// <summary>
    /// One extension (ext) in the JSON parts: the namespaces it declares (its "r_" numbers, as the
    /// other extension writers give them) and its one child element, which the handler writes
    /// (name and attributes) from the state given.
    /// </summary>
    internal class ConditionalElement : ExportPart
    {
        private readonly int[] namespaces;

        private readonly NodeEventHandler writeChild;

        private readonly object state;

        public ConditionalElement(int[] namespaces, NodeEventHandler writeChild, object state)
            : base("ext")
        {
            this.namespaces = namespaces;
            this.writeChild = writeChild;
            this.state = state;
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            writer.WritePropertyName2("r_");
            writer.BeginArray();
            foreach (int ns in this.namespaces)
            {
                writer.WriteInt(ns);
            }
            writer.EndArray();
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            writer.BeginObject();
            this.writeChild(writer, this.state);
            writer.EndObject();
            writer.EndArray();
        }
    }
}
