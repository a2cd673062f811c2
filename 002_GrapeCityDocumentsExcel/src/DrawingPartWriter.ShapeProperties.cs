/*
 * Writes a shape's spPr and the 3-D scene and shape elements it may contain, all in the schema's
 * child order. WriteShapeProperties calls WriteTransform, WriteFillChoice, WriteLine,
 * WriteEffectList, WriteScene3D, WriteShape3D and WriteExtensionList one after another. The call
 * order is the element order in the output, so reordering the calls reorders the XML. WriteScene3D
 * and WriteShape3D are also reached from the hidden 3-D extensions, with an a14 prefix and
 * namespace from the caller.
 */
using System.Globalization;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using DrawingContext = GrapeCity.Documents.Excel.Drawing.DrawingContext;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The drawing part writer's shape properties (a spPr: transform, preset geometry, fill, line,
    /// effects, 3-D scene and shape, extensions).
    /// </summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// spPr in the schema's order. blipExtension tells that the picture's blip carries an
        /// extension (WriteXdrPictureWithEffects scans for it before the blip is written); the
        /// shape properties themselves are written the same way either way.
        /// </summary>
        internal static void WriteShapeProperties(XmlWriter writer, string prefix, string localName, string ns, AxisStyle properties, DrawingContext context, bool blipExtension)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // bwMode is written only when it differs from the enum's zero value.
            if (properties.ae != default(BlackWhiteMode))
            {
                writer.WriteAttributeString("bwMode", properties.ae.ToString());
            }
            if (properties.q != null)
            {
                WriteTransform(writer, "a", "xfrm", ANamespaceUri, properties.q);
            }
            if (properties.s != null)
            {
                // prstGeom always carries an avLst, which is empty when there are no guides. Each
                // guide is written as a gd element with its name and fmla, in list order.
                WriteStartElement(writer, "a", "prstGeom", ANamespaceUri);
                writer.WriteAttributeString("prst", properties.s.d.ToString());
                WriteStartElement(writer, "a", "avLst", ANamespaceUri);
                if (properties.s.c != null)
                {
                    foreach (ShapeGuide guide in properties.s.c.c)
                    {
                        WriteStartElement(writer, "a", "gd", ANamespaceUri);
                        writer.WriteAttributeString("name", guide.c);
                        writer.WriteAttributeString("fmla", guide.d);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            // The fill comes after the geometry and before the line, as the schema orders spPr.
            WriteFillChoice(writer, properties.t, properties.u, properties.v, properties.afw, properties.w, properties.x, context);
            if (properties.y != null)
            {
                WriteLine(writer, "a", "ln", ANamespaceUri, properties.y, context);
            }
            if (properties.z != null)
            {
                WriteEffectList(writer, "a", "effectLst", ANamespaceUri, properties.z, context);
            }
            if (properties.ab != null)
            {
                WriteScene3D(writer, "a", "scene3d", ANamespaceUri, properties.ab, context);
            }
            if (properties.ac != null)
            {
                WriteShape3D(writer, "a", "sp3d", ANamespaceUri, properties.ac, context);
            }
            if (properties.ad != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, properties.ad, context);
            }
            writer.WriteEndElement();
        }

        /// <summary>scene3d: the camera, the light rig, the backdrop and the extensions.</summary>
        internal static void WriteScene3D(XmlWriter writer, string prefix, string localName, string ns, Scene3D scene, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            if (scene.e != null)
            {
                WriteStartElement(writer, "a", "camera", ANamespaceUri);
                // The camera's prst is always written. The rotation child comes after fov and
                // zoom, and is written only when present.
                writer.WriteAttributeString("prst", scene.e.g.ToString());
                WriteLong(writer, "fov", scene.e.h, 0);
                WriteLong(writer, "zoom", scene.e.j, 100000);
                WriteRotation(writer, scene.e.f);
                writer.WriteEndElement();
            }
            if (scene.f != null)
            {
                WriteStartElement(writer, "a", "lightRig", ANamespaceUri);
                // rig and dir are always written through enum ToString. The optional rotation
                // follows them.
                writer.WriteAttributeString("rig", scene.f.e.ToString());
                writer.WriteAttributeString("dir", scene.f.f.ToString());
                WriteRotation(writer, scene.f.d);
                writer.WriteEndElement();
            }
            if (scene.g != null)
            {
                WriteStartElement(writer, "a", "backdrop", ANamespaceUri);
                // anchor, norm and up are always written. A missing point or vector contributes
                // zeros, so when that part is null the output is anchor x="0" y="0" z="0".
                WriteTriple(writer, "anchor", scene.g.e?.d ?? 0, scene.g.e?.e ?? 0, scene.g.e?.f ?? 0, "x", "y", "z");
                WriteTriple(writer, "norm", scene.g.f?.d ?? 0, scene.g.f?.e ?? 0, scene.g.f?.f ?? 0, "dx", "dy", "dz");
                WriteTriple(writer, "up", scene.g.g?.d ?? 0, scene.g.g?.e ?? 0, scene.g.g?.f ?? 0, "dx", "dy", "dz");
                if (scene.g.h != null)
                {
                    WriteExtensionList(writer, "a", "extLst", ANamespaceUri, scene.g.h, context);
                }
                writer.WriteEndElement();
            }
            if (scene.h != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, scene.h, context);
            }
            writer.WriteEndElement();
        }

        private static void WriteRotation(XmlWriter writer, CameraRotation rotation)
        {
            // A null rotation writes no rot element at all.
            if (rotation == null)
            {
                return;
            }
            WriteStartElement(writer, "a", "rot", ANamespaceUri);
            // lat, lon and rev are always written together as invariant-culture numbers.
            writer.WriteAttributeString("lat", rotation.d.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("lon", rotation.e.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("rev", rotation.f.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one empty "a" element with three named integer attributes. Backdrop uses it for
        /// anchor (x, y, z) and for norm and up (dx, dy, dz).
        /// </summary>
        private static void WriteTriple(XmlWriter writer, string localName, long first, long second, long third, string firstName, string secondName, string thirdName)
        {
            WriteStartElement(writer, "a", localName, ANamespaceUri);
            writer.WriteAttributeString(firstName, first.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(secondName, second.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString(thirdName, third.ToString(CultureInfo.InvariantCulture));
            writer.WriteEndElement();
        }

        /// <summary>sp3d: its depth, extrusion height, contour width and material, the top and bottom bevels, the extrusion and contour colours, the extensions.</summary>
        internal static void WriteShape3D(XmlWriter writer, string prefix, string localName, string ns, Shape3D shape, DrawingContext context)
        {
            WriteStartElement(writer, prefix, localName, ns);
            // The three lengths go through WriteLong with zero as the last argument. prstMaterial
            // is left out when it is warmMatte.
            WriteLong(writer, "z", shape.o, 0);
            WriteLong(writer, "extrusionH", shape.p, 0);
            WriteLong(writer, "contourW", shape.q, 0);
            if (shape.r != MaterialPreset.warmMatte)
            {
                writer.WriteAttributeString("prstMaterial", shape.r.ToString());
            }
            // The top bevel precedes the bottom bevel. Each bevel, then each colour, is skipped
            // when absent.
            WriteBevel(writer, "bevelT", shape.j);
            WriteBevel(writer, "bevelB", shape.k);
            if (shape.l != null)
            {
                WriteColorElement(writer, "a", "extrusionClr", ANamespaceUri, shape.l);
            }
            if (shape.m != null)
            {
                WriteColorElement(writer, "a", "contourClr", ANamespaceUri, shape.m);
            }
            if (shape.n != null)
            {
                WriteExtensionList(writer, "a", "extLst", ANamespaceUri, shape.n, context);
            }
            writer.WriteEndElement();
        }

        private static void WriteBevel(XmlWriter writer, string localName, Bevel2 bevel)
        {
            // A null bevel writes nothing. Otherwise w and h go through WriteLong with 76200 as
            // the last argument, and prst is left out when it is circle.
            if (bevel == null)
            {
                return;
            }
            WriteStartElement(writer, "a", localName, ANamespaceUri);
            WriteLong(writer, "w", bevel.d, 76200);
            WriteLong(writer, "h", bevel.e, 76200);
            if (bevel.f != BevelPreset.circle)
            {
                writer.WriteAttributeString("prst", bevel.f.ToString());
            }
            writer.WriteEndElement();
        }
    }
}
