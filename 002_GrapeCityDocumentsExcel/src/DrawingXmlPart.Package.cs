// The JSON package writer makes one drawing context for each sheet's drawing part (by the sheet's
// id) from a factory it makes for the save: the drawing part writer's DrawingPart2.
global using DrawingPartFactory = GrapeCity.Documents.Excel.Drawing.DrawingPart2;

using System.Collections.Generic;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's drawing part of the JSON package ("drawings/drawingN.json"): the drawing model
    /// (its anchors and the alternate content beside them) in the generic JSON form of the drawing
    /// and chart models under "drawing", as Reader.DrawingPartReader reads it back (the xlsx save
    /// takes the wsDr markup, WriteXml), with the part's relationships under "rels": its charts
    /// (handed to the save's parts, which number and write them as "charts/chartN"), its pictures
    /// (kept once each in the save's media) and its shapes' hyperlinks, with the ids the writer
    /// gave them (AssignDrawingRelationIds).
    /// </summary>
    internal partial class DrawingXmlPart : ExportPart
    {
        private const string ChartRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart";

        private const string ImageRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image";

        private const string HyperlinkRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink";

        private readonly WorksheetDrawing drawing;

        private readonly Drawing.DrawingContext drawingContext;

        private readonly List<string[]> relationships = new List<string[]>();

        public DrawingXmlPart(WorksheetDrawing drawing, WorkbookExportContext context, DrawingPartFactory factory, int sheetId)
            : base("drawing", context)
        {
            this.drawing = drawing;
            this.drawingContext = factory.GetContext(sheetId);
            HashSet<string> ids = new HashSet<string>();
            foreach (CacheKey item in DrawingPartWriter.GetDrawingRelations(drawing))
            {
                switch (item.Owner)
                {
                    case DrawingRelationType.Chart:
                        context.Parts.Add(item);
                        int number = 0;
                        foreach (CacheKey part in context.Parts)
                        {
                            if (part.Owner == DrawingRelationType.Chart)
                            {
                                number++;
                            }
                        }
                        AddRelationship(ids, ((fst)item.Payload).f, ChartRelationship, "../charts/chart" + number.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".xml", null);
                        break;
                    case DrawingRelationType.Blip:
                        ImageSource2 image = null;
                        string id = null;
                        if (item.Payload is BlipProperties blip)
                        {
                            image = blip.an;
                            id = blip.ap;
                        }
                        else if (item.Payload is SvgBlipExtension svg)
                        {
                            image = svg.a;
                            id = svg.b;
                        }
                        // Only pictures whose data is kept get a relationship, as in the package's
                        // own drawing parts.
                        string path = image == null ? null : context.ImageRegistry.GetImagePath(image);
                        if (path != null)
                        {
                            AddRelationship(ids, id, ImageRelationship, "../" + path, null);
                        }
                        break;
                    case DrawingRelationType.Hyperlink:
                        Hyperlink2 link = (Hyperlink2)item.Payload;
                        string target = link.o ?? string.Empty;
                        // A target in the workbook ("#Sheet1!A1") stays internal; any other one is external.
                        AddRelationship(ids, link.Id, HyperlinkRelationship, target, target.Length > 0 && target[0] != '#' ? "External" : null);
                        break;
                }
            }
        }

        public override bool IsStreamBased => true;

        /// <summary>The first relationship of an id is kept (ids shared by one picture or link are written once).</summary>
        private void AddRelationship(HashSet<string> ids, string id, string type, string target, string mode)
        {
            if (id != null && ids.Add(id))
            {
                this.relationships.Add(new[] { id, type, target, mode });
            }
        }

        public override void WriteContent(Stream stream)
        {
            JObject root = new JObject { ["drawing"] = this.DrawingToken() };
            if (this.relationships.Count > 0)
            {
                JArray items = new JArray();
                foreach (string[] relationship in this.relationships)
                {
                    JObject item = new JObject { ["n_"] = "Relationship", ["Id"] = relationship[0], ["Type"] = relationship[1], ["Target"] = relationship[2] };
                    if (relationship[3] != null)
                    {
                        item["TargetMode"] = relationship[3];
                    }
                    items.Add(item);
                }
                root["rels"] = new JObject { ["n_"] = "Relationships", ["c_"] = items };
            }
            byte[] text = new UTF8Encoding(false).GetBytes(root.ToString(Newtonsoft.Json.Formatting.None));
            stream.Write(text, 0, text.Length);
        }

        /// <summary>
        /// The drawing model in the generic JSON form of the drawing and chart models
        /// (ChartModelJson, as the chart part and the sheet JSON's shape parts are written). A
        /// picture whose data has a relationship here is left to the package's media (its data is
        /// out of the form while it is written, and read back from the relationship's target).
        /// </summary>
        private JToken DrawingToken()
        {
            HashSet<string> ids = new HashSet<string>();
            foreach (string[] relationship in this.relationships)
            {
                ids.Add(relationship[0]);
            }
            List<BlipProperties> blips = new List<BlipProperties>();
            List<ImageSource2> blipImages = new List<ImageSource2>();
            List<SvgBlipExtension> svgs = new List<SvgBlipExtension>();
            List<ImageSource2> svgImages = new List<ImageSource2>();
            foreach (CacheKey item in DrawingPartWriter.GetDrawingRelations(this.drawing))
            {
                if (item.Payload is BlipProperties blip && blip.ap != null && ids.Contains(blip.ap))
                {
                    blips.Add(blip);
                    blipImages.Add(blip.an);
                }
                else if (item.Payload is SvgBlipExtension svg && svg.b != null && ids.Contains(svg.b))
                {
                    svgs.Add(svg);
                    svgImages.Add(svg.a);
                }
            }
            try
            {
                foreach (BlipProperties blip in blips)
                {
                    blip.an = null;
                }
                foreach (SvgBlipExtension svg in svgs)
                {
                    svg.a = null;
                }
                using (MemoryStream buffer = new MemoryStream())
                {
                    using (JsonStreamWriter2 writer = new JsonStreamWriter2(buffer))
                    {
                        ChartModelJson.Write(writer, this.drawing, typeof(WorksheetDrawing));
                    }
                    // Texts stay as written (no date parsing of a text that looks like a date).
                    using (Newtonsoft.Json.JsonTextReader reader = new Newtonsoft.Json.JsonTextReader(new StreamReader(new MemoryStream(buffer.ToArray()))) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None })
                    {
                        return JToken.ReadFrom(reader);
                    }
                }
            }
            finally
            {
                // Restored last to first: a blip listed twice gets its own picture back.
                for (int i = blips.Count - 1; i >= 0; i--)
                {
                    blips[i].an = blipImages[i];
                }
                for (int i = svgs.Count - 1; i >= 0; i--)
                {
                    svgs[i].a = svgImages[i];
                }
            }
        }
    }
}
