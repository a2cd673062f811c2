using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel.Reader
{
    /// <summary>
    /// A sheet's drawing part of the JSON package ("drawings/drawingN.json"), as the package
    /// writer's drawing part writes it (DrawingXmlPart): the drawing model under "drawing" in the
    /// generic JSON form of the drawing and chart models (ChartModelJson), and the part's
    /// relationships under "rels". The anchors join the sheet's drawing layer (the alternate
    /// content beside them too), where the load makes the sheet's shapes of them; a graphic frame
    /// whose chart has a chart or chartex relationship is handed to the chart part readers
    /// (LoadOptions.ChartRelationships, ChartExRelationships), and a picture whose data has an
    /// image relationship gets its data from the package's media at the end of the load
    /// (LoadOptions.ExternalPictureFilesMap, by the target's path in the package).
    /// </summary>
    internal class DrawingPartReader : JsonConverterBase
    {
        private const string ChartExRelationship = "http://schemas.microsoft.com/office/2014/relationships/chartEx";

        private const string ImageRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image";

        private readonly Worksheet2 sheet;

        public DrawingPartReader(Worksheet2 sheet, LoadOptions options)
        {
            this.sheet = sheet;
            this.Options = options;
        }

        public override void Read(Stream stream)
        {
            WorksheetDrawing drawing = null;
            JObject rels = null;
            using (JsonTokenReader reader = new JsonTokenReader(new StreamReader(stream)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                if (!reader.Read() || reader.TokenType != JsonToken.StartObject)
                {
                    return;
                }
                int depth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.EndObject && reader.Depth == depth)
                    {
                        break;
                    }
                    if (reader.TokenType != JsonToken.PropertyName)
                    {
                        continue;
                    }
                    switch ((string)reader.Value)
                    {
                        case "drawing":
                            drawing = ChartModelJson.Read<WorksheetDrawing>(reader);
                            break;
                        case "rels":
                            reader.Read();
                            rels = JToken.ReadFrom(reader) as JObject;
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
            }
            if (drawing == null)
            {
                return;
            }
            this.Relationships.Clear();
            if (rels != null)
            {
                this.Relationships.AddRange(JsonPartXml.ReadRelationships(new JObject { ["rels"] = rels }));
            }
            Drawing.DrawingLayout layout = this.sheet.Pictures;
            foreach (Drawing.OOModels.DrawingAnchor anchor in drawing.c)
            {
                if (anchor == null)
                {
                    continue;
                }
                layout.aet.Add(anchor);
                this.LinkAnchor(anchor);
            }
            if (drawing.d != null)
            {
                foreach (AlternateContentShape content in drawing.d)
                {
                    if (content != null)
                    {
                        layout.aeu.Add(content);
                    }
                }
            }
            // The pictures whose data the form left to the package's media.
            foreach (Drawing.OOModels.DrawingAnchor anchor in drawing.c)
            {
                if (anchor != null)
                {
                    this.LinkBlips(anchor.a);
                    this.LinkBlips(anchor.b);
                    this.LinkBlips(anchor.c);
                    this.LinkBlips(anchor.e);
                    this.LinkBlips(anchor.v);
                }
            }
        }

        /// <summary>The chart frames of an anchor (its frame, a group's frames, the frame of its alternate content).</summary>
        private void LinkAnchor(Drawing.OOModels.DrawingAnchor anchor)
        {
            this.LinkNode(anchor.a);
            this.LinkNode(anchor.b);
            this.LinkNode(anchor.c);
            this.LinkNode(anchor.e);
            this.LinkNode(anchor.v);
            this.LinkNode(anchor.w?.a?.f);
        }

        private void LinkNode(GroupNode node)
        {
            if (node is GraphicFrame frame)
            {
                GraphicData data = frame.c?.b;
                Relationship relationship = this.Find(data?.f?.f);
                if (relationship == null)
                {
                    return;
                }
                if (relationship.Type == ChartExRelationship)
                {
                    this.Options.ChartExRelationships[data] = relationship;
                }
                else if (relationship.Type != null && relationship.Type.EndsWith("/chart", System.StringComparison.Ordinal))
                {
                    this.Options.ChartRelationships[data] = relationship;
                }
            }
            else if (node is GroupContainer group)
            {
                foreach (GroupNode child in group.c)
                {
                    this.LinkNode(child);
                }
            }
        }

        /// <summary>The blips of an element (where DrawingPartWriter.ox finds them): those without data get it from the media.</summary>
        private void LinkBlips(GroupNode node)
        {
            switch (node)
            {
                case ShapeBody shape:
                    this.LinkBlip(shape.l?.afw?.a);
                    break;
                case Picture2 picture:
                    this.LinkBlip(picture.d?.a);
                    this.LinkBlip(picture.f?.afw?.a);
                    break;
                case ConnectorData connector:
                    this.LinkBlip(connector.d?.afw?.a);
                    break;
                case GroupContainer group:
                    this.LinkBlip(group.b?.r?.a);
                    foreach (GroupNode child in group.c)
                    {
                        this.LinkBlips(child);
                    }
                    break;
            }
        }

        private void LinkBlip(BlipProperties blip)
        {
            if (blip == null)
            {
                return;
            }
            if (blip.an == null)
            {
                blip.an = this.LinkImage(blip.ap, null);
            }
            if (blip.ao != null)
            {
                foreach (BlipFillItem item in blip.ao.b)
                {
                    if (item is SvgBlipExtension svg && svg.a == null)
                    {
                        svg.a = this.LinkImage(svg.b, null);
                    }
                }
            }
        }

        /// <summary>
        /// A picture's data: the one the form kept, else a new one that the load fills from the
        /// media its image relationship names ("../media/image1.png" is the package's
        /// "media/image1.png"); none without such a relationship.
        /// </summary>
        private ImageSource2 LinkImage(string id, ImageSource2 kept)
        {
            if (kept != null)
            {
                return kept;
            }
            Relationship relationship = this.Find(id);
            if (relationship == null || relationship.Type != ImageRelationship || string.IsNullOrEmpty(relationship.Target))
            {
                return null;
            }
            string path = relationship.Target.StartsWith("../", System.StringComparison.Ordinal) ? relationship.Target.Substring(3) : relationship.Target;
            List<ImageSource2> sources;
            if (!this.Options.ExternalPictureFilesMap.TryGetValue(path, out sources))
            {
                sources = new List<ImageSource2>();
                this.Options.ExternalPictureFilesMap.Add(path, sources);
            }
            ImageSource2 image = new ImageSource2();
            sources.Add(image);
            return image;
        }

        private Relationship Find(string id)
        {
            if (id == null)
            {
                return null;
            }
            foreach (Relationship relationship in this.Relationships)
            {
                if (relationship.Id == id)
                {
                    return relationship;
                }
            }
            return null;
        }
    }
}
