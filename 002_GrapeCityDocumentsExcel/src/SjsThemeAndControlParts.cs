using System.IO;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Excel.Forms;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's theme as the JSON package writes it ("theme.json"): the theme element (its
    /// name) with its themeElements (the colour and font schemes, <see cref="ThemeElementsPart"/>),
    /// the part's XML under the JSON element notation.
    /// </summary>
    internal class ThemePart : ExportPart
    {
        private readonly Theme2 theme;

        public ThemePart(Theme2 theme) : base("theme")
        {
            this.theme = theme;
            Serializers.Add(new ThemeElementsPart(theme));
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            if (theme?.Name != null)
            {
                writer.WriteStringProperty("name", theme.Name);
            }
        }
    }

    /// <summary>
    /// Reads the JSON package's theme part ("theme.json", the element tree <see cref="ThemePart"/>
    /// writes) into the workbook's theme: the tree is the theme part's XML under another notation,
    /// so it is read by the package's own theme reader (<see cref="ThemeXmlReader.LoadTheme"/>).
    /// </summary>
    internal class ThemePartReader : JsonConverterBase
    {
        private readonly IThemeColorSource themes;

        public ThemePartReader(IThemeColorSource themes)
        {
            this.themes = themes;
        }

        public override void Read(Stream stream)
        {
            JObject root = JsonPartXml.Load(stream);
            SjsWorkbookWriter.MemoryPackage package = new SjsWorkbookWriter.MemoryPackage(null);
            package.AddEntry(ThemeXmlReader.ThemePartPath, new XmlPartEntry(ThemeXmlReader.ThemePartPath, root));
            ThemeXmlReader.LoadTheme(package, this.themes);
        }
    }

    /// <summary>
    /// A form control's properties part of the JSON package ("ctrlProps/ctrlPropN.json"): the
    /// formControlPr element the package's control properties writer
    /// (<see cref="FormControlWriter"/>) makes, under the JSON element notation that
    /// <see cref="CtrlPropReader"/> reads back.
    /// </summary>
    internal class CtrlPropPart : ExportPart
    {
        private readonly FormControlState state;

        public CtrlPropPart(string name, FormControlState state) : base(name)
        {
            this.state = state;
        }

        public override bool IsStreamBased => true;

        public override void WriteContent(Stream stream)
        {
            XmlElementForm root;
            using (MemoryStream xml = new MemoryStream())
            {
                FormControlWriter.Write(this.state, xml);
                xml.Position = 0;
                using (XmlReader reader = XmlReader.Create(xml))
                {
                    reader.MoveToContent();
                    root = XmlElementForm.Read(reader, null);
                }
            }
            byte[] text = new UTF8Encoding(false).GetBytes(root.ToJson());
            stream.Write(text, 0, text.Length);
        }
    }
}
