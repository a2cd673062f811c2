// The drawing part writer names a shape's click hyperlink (its relationship id n, its target o)
// ffx: it is the hyperlink the non-visual properties keep, Hyperlink2.
global using ffx = GrapeCity.Documents.Excel.Hyperlink2;

using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What a drawing part and a chart's user shapes refer to outside themselves, gathered in the
    /// order their elements are written (AssignRelationIds numbers them in that order): the charts
    /// of the graphic frames, the pictures of the blips (and their SVG images) and the click
    /// hyperlinks.
    /// </summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>The references of a sheet's drawing, anchor by anchor.</summary>
        internal static List<CacheKey> GetDrawingRelations(WorksheetDrawing drawing)
        {
            List<CacheKey> list = new List<CacheKey>();
            foreach (Drawing.OOModels.DrawingAnchor anchor in drawing.c)
            {
                CollectAnchor(anchor, list);
            }
            return list;
        }

        /// <summary>The references of a chart's user shapes: the relative anchors, then the absolute ones.</summary>
        internal static List<CacheKey> GetUserShapeRelations(UserShapeList shapes)
        {
            List<CacheKey> list = new List<CacheKey>();
            foreach (RelativeAnchor anchor in shapes.c)
            {
                CollectAnchor(anchor, list);
            }
            foreach (AbsoluteAnchor anchor in shapes.d)
            {
                CollectAnchor(anchor, list);
            }
            return list;
        }

        private static void CollectAnchor(Drawing.OOModels.DrawingAnchor anchor, List<CacheKey> list)
        {
            CollectNode(anchor.a, list);
            CollectNode(anchor.b, list);
            CollectNode(anchor.c, list);
            CollectNode(anchor.e, list);
            CollectNode(anchor.v, list);
        }

        /// <summary>One element of a drawing: its hyperlink, its pictures and its chart; a group's shapes in order.</summary>
        private static void CollectNode(GroupNode node, List<CacheKey> list)
        {
            switch (node)
            {
                case ShapeBody shape:
                    CollectHyperlink(shape.k?.c, list);
                    CollectFillBlip(shape.l?.afw, list);
                    break;
                case Picture2 picture:
                    CollectHyperlink(picture.a?.c, list);
                    CollectFillBlip(picture.d, list);
                    CollectFillBlip(picture.f?.afw, list);
                    break;
                case ConnectorData connector:
                    CollectFillBlip(connector.d?.afw, list);
                    break;
                case GraphicFrame frame:
                    CollectHyperlink(frame.a?.c, list);
                    fst chart = frame.c?.b?.f;
                    if (chart != null)
                    {
                        list.Add(new CacheKey(DrawingRelationType.Chart, chart));
                    }
                    break;
                case GroupContainer group:
                    CollectHyperlink(group.a?.c, list);
                    CollectFillBlip(group.b?.r, list);
                    foreach (GroupNode child in group.c)
                    {
                        CollectNode(child, list);
                    }
                    break;
            }
        }

        private static void CollectHyperlink(BodyModel properties, List<CacheKey> list)
        {
            if (properties?.j != null)
            {
                list.Add(new CacheKey(DrawingRelationType.Hyperlink, properties.j));
            }
        }

        /// <summary>A picture fill's blip when it holds picture data, then the SVG image its extensions carry.</summary>
        private static void CollectFillBlip(BlipFill fill, List<CacheKey> list)
        {
            BlipProperties blip = fill?.a;
            if (blip == null)
            {
                return;
            }
            if (blip.an != null)
            {
                list.Add(new CacheKey(DrawingRelationType.Blip, blip));
            }
            if (blip.ao != null)
            {
                foreach (BlipFillItem item in blip.ao.b)
                {
                    if (item is SvgBlipExtension svg && svg.a != null)
                    {
                        list.Add(new CacheKey(DrawingRelationType.Blip, svg));
                    }
                }
            }
        }
    }

    /// <summary>The hyperlink's letters the drawing part writer reads it by.</summary>
    internal static class DrawingHyperlinkLetters
    {
        extension(Hyperlink2 link)
        {

            /// <summary>The relationship's target: the address, or "#" and the place in the workbook.</summary>
            public string o => !string.IsNullOrEmpty(link.Address) ? link.Address : "#" + link.SubAddress;
        }
    }
}
