using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The lookups ResolveRelationships (ChartXmlReader.TextBody.cs) makes over a drawing part's anchors
    /// when it lays a relationship's target on the shapes that name its id: the hyperlinks, the
    /// chart frames and the pictures, searched through groups as well; and the reading of a chart
    /// part the frames show.
    /// </summary>
    internal partial class ChartXmlReader
    {
        /// <summary>The shapes the anchors hold, each group followed by the shapes in it.</summary>
        private static IEnumerable<GroupNode> AnchorShapes(IList<Drawing.OOModels.DrawingAnchor> anchors)
        {
            foreach (var anchor in anchors)
            {
                if (anchor == null)
                {
                    continue;
                }
                foreach (var node in new GroupNode[] { anchor.a, anchor.b, anchor.c, anchor.e, anchor.v })
                {
                    foreach (var shape in GroupShapes(node))
                    {
                        yield return shape;
                    }
                }
            }
        }

        private static IEnumerable<GroupNode> GroupShapes(GroupNode node)
        {
            if (node == null)
            {
                yield break;
            }
            yield return node;
            if (node is GroupContainer group)
            {
                foreach (var child in group.c)
                {
                    foreach (var shape in GroupShapes(child))
                    {
                        yield return shape;
                    }
                }
            }
        }

        /// <summary>The non-visual drawing properties (cNvPr) of a shape, picture, frame, connector or group.</summary>
        private static BodyModel DrawingPropertiesOf(GroupNode node)
        {
            switch (node)
            {
                case ShapeBody shape: return shape.k?.c;
                case Picture2 picture: return picture.a?.c;
                case GraphicFrame frame: return frame.a?.c;
                case ConnectorData connector: return connector.a?.c;
                case GroupContainer group: return group.a?.c;
                default: return null;
            }
        }

        /// <summary>The click and hover hyperlinks of the shapes whose relationship id is id.</summary>
        private static IEnumerable<Hyperlink2> FindHyperlinks(string id, IList<Drawing.OOModels.DrawingAnchor> shapes)
        {
            foreach (var node in AnchorShapes(shapes))
            {
                var properties = DrawingPropertiesOf(node);
                if (properties == null)
                {
                    continue;
                }
                if (properties.j != null && properties.j.Id == id)
                {
                    yield return properties.j;
                }
                if (properties.k != null && properties.k.Id == id)
                {
                    yield return properties.k;
                }
            }
        }

        /// <summary>The graphics of the frames whose chart reference (c:chart r:id) is id.</summary>
        private static List<ShapeTextBody> FindChartFrames(string id, IList<Drawing.OOModels.DrawingAnchor> shapes)
        {
            var frames = new List<ShapeTextBody>();
            foreach (var node in AnchorShapes(shapes))
            {
                if (node is GraphicFrame frame && frame.c != null && frame.c.b != null && frame.c.b.f != null && frame.c.b.f.f == id)
                {
                    frames.Add(frame.c);
                }
            }
            return frames;
        }

        /// <summary>
        /// The picture data of the blips (a:blip r:embed) that name id, in pictures and in the
        /// picture fills of shapes; a blip without data gets an empty one to be filled.
        /// </summary>
        private static IEnumerable<BlipBlob> FindBlipBlobs(string id, IList<Drawing.OOModels.DrawingAnchor> shapes)
        {
            foreach (var node in AnchorShapes(shapes))
            {
                BlipFill fill = null;
                if (node is Picture2 picture)
                {
                    fill = picture.d;
                }
                else if (node is ShapeBody shape && shape.l != null)
                {
                    fill = shape.l.afw;
                }
                var blip = fill?.a;
                if (blip == null || blip.ap != id)
                {
                    continue;
                }
                if (blip.an == null)
                {
                    blip.an = new BlipBlob();
                }
                yield return blip.an;
            }
        }

        /// <summary>Reads a chart part (its chartSpace) into its document.</summary>
        private static ChartDocument ReadChart(PackagePart part, OutputPackage context)
        {
            using (var reader = XmlReader.Create(part.GetStream()))
            {
                reader.MoveToContent();
                return ParseChartSpace(reader);
            }
        }
    }
}
