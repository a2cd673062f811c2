using System.IO;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads a sheet's comments part kept as JSON (the package's "commentsN.json": the comments
    /// element tree, authors and comment list) into the sheet's notes: the tree is turned back into
    /// the part's XML and read by the comments part reader, as the xlsx load reads it.
    /// </summary>
    internal class CommentsReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;

        public CommentsReader(Worksheet2 sheet, LoadOptions options)
        {
            this.sheet = sheet;
            this.Context = options;
        }

        public override void Read(Stream stream)
        {
            JObject root = JsonPartXml.Load(stream);
            CommentsPartReader.ReadComments(new XmlPartEntry("comments.xml", root), this.sheet, null);
        }
    }

    /// <summary>
    /// Reads a form control's properties part kept as JSON (the package's "ctrlProps/ctrlPropN.json":
    /// the formControlPr element) by the control properties reader, and keeps the control under the
    /// part's file name, where the sheets' readers look it up by their relationships' targets.
    /// </summary>
    internal class CtrlPropReader : JsonConverterBase
    {
        private readonly string name;

        public CtrlPropReader(string name, LoadOptions options)
        {
            this.name = name;
            this.Context = options;
        }

        public override void Read(Stream stream)
        {
            JObject root = JsonPartXml.Load(stream);
            using (Stream xml = new XmlPartEntry(this.name, root).Open())
            {
                this.Context.ControlProperties[this.name] = FormControlReader.Read(xml);
            }
        }
    }

    /// <summary>A package part made of a JSON element tree, opened as the part's XML.</summary>
    internal sealed class XmlPartEntry : IPackageEntry
    {
        private readonly byte[] xml;

        public XmlPartEntry(string name, JObject root)
        {
            this.Name = name;
            using (MemoryStream buffer = new MemoryStream())
            {
                using (XmlReader reader = JsonPartXml.ToXml(root))
                using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { CloseOutput = false }))
                {
                    writer.WriteNode(reader, true);
                }
                this.xml = buffer.ToArray();
            }
        }

        public string Name { get; }

        public long Length => this.xml.Length;

        public Stream Open()
        {
            return new MemoryStream(this.xml, false);
        }
    }
}
