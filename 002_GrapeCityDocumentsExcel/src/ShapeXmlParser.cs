/*
 * Builds in-memory drawing models for 3-D scenes, bevels, colors, fills and effects from
 * DrawingML-style XML, reading them with a forward-only XmlReader. Each public Parse method is
 * entered with the reader on the start tag of its element: it copies the attributes it knows, then
 * walks child elements with a depth-bounded loop, handing each known child to another parser here
 * or to ChartXmlReader. ParseScene3D, ParseShape3D and ParseColorList are containers that call the
 * smaller parsers, so one call can descend several levels. When a parser finishes, the reader is
 * usually back on the element it started on, or on that element's end tag, so the caller's own
 * loop can continue from there. Unknown attributes and elements are ignored, and a repeated child
 * element overwrites the value stored by the one before it.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;
using System;
using System.Xml;
using System.Linq;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    internal partial class ShapeXmlParser
    {
        /// <summary>
        /// Reads the attributes prst, fov and zoom into g, h and j, then the first-level or deeper
        /// rot element into f. A bare empty element such as &lt;camera/&gt; with no attributes
        /// skips all parsing and returns a new Camera3D with its defaults.
        /// </summary>
        public static Camera3D ParseCamera3D(XmlReader reader)
        {
            Camera3D camera = new Camera3D();
            // The body is skipped only when the element is both empty and has no attributes. An
            // empty element that has attributes still has them read, and the child loop further
            // down then checks IsEmptyElement again.
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "prst":
                            // Enum.Parse is case-sensitive here and throws when the text matches
                            // no CameraPreset name, so an unknown preset stops the whole parse
                            // instead of being ignored.
                            camera.g = (CameraPreset)Enum.Parse(typeof(CameraPreset), reader.ReadContentAsString());
                            break;
                        case "fov":
                            // ReadContentAsInt throws if the attribute text is not a valid
                            // integer.
                            camera.h = reader.ReadContentAsInt();
                            break;
                        case "zoom":
                            // The raw attribute text goes to ChartXmlReader.ParsePercentage
                            // unconverted; any scaling or suffix handling happens there.
                            camera.j = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                    }
                }

                // MoveToNextAttribute leaves the reader on an attribute node, whose Depth is one
                // more than the element's and whose IsEmptyElement is false. Returning to the
                // element first makes the empty check and the recorded depth below refer to the
                // element itself.
                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    // Depth of the start tag; its matching end tag has this same depth, which is
                    // how the loop below knows when it has left the element.
                    int depth = reader.Depth;
                    // Each Read moves one node forward in document order. The loop ends when the
                    // reader reaches a node at or above the start depth, normally this element's
                    // end tag, or when input runs out. Every element below the start depth is
                    // checked, not only direct children. Example: <camera><rot/></camera> with
                    // camera at depth 3 reads rot at depth 4 and then the end tag at depth 3,
                    // which ends the loop.
                    while ((reader.Read() || false) && reader.Depth > depth)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.LocalName == "rot")
                            {
                                camera.f = ChartXmlReader.ReadCameraRotation(reader);
                            }
                        }
                        // A nested reader may leave the reader on a node at or above this depth.
                        // This check stops the loop before the next Read would move past the
                        // parent's end tag into a sibling's content.
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
            }
            // Returns to the element if the attribute loop ended on an attribute. When the reader
            // is already on an element or end tag, MoveToElement changes nothing.
            reader.MoveToElement();

            return camera;
        }

        /// <summary>
        /// Same shape as ParseCamera3D: rig and dir attributes are parsed as enum names into e and
        /// f, and a rot element anywhere inside is read into d with
        /// ChartXmlReader.ReadCameraRotation. An invalid rig or dir name throws from Enum.Parse.
        /// </summary>
        public static LightRig ParseLightRig(XmlReader reader)
        {
            LightRig lightRig = new LightRig();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "rig":
                            lightRig.e = (LightRigPreset)Enum.Parse(typeof(LightRigPreset), reader.ReadContentAsString());
                            break;
                        case "dir":
                            lightRig.f = (LightDirection)Enum.Parse(typeof(LightDirection), reader.ReadContentAsString());
                            break;
                    }
                }

                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    while ((reader.Read() || false) && reader.Depth > depth)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.LocalName == "rot")
                            {
                                lightRig.d = ChartXmlReader.ReadCameraRotation(reader);
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
            }
            reader.MoveToElement();

            return lightRig;
        }

        /// <summary>
        /// Reads only child elements: camera, lightRig, backdrop and extLst. Attributes on the
        /// scene element are not read. camera and lightRig are delegated to the parsers in this
        /// class, so the reader descends and comes back on each child's end tag or empty start tag.
        /// </summary>
        public static Scene3D ParseScene3D(XmlReader reader)
        {
            Scene3D scene = new Scene3D();
            // An empty element with no attributes returns a default Scene3D straight away. An
            // empty element that has attributes falls through, but the IsEmptyElement check below
            // skips the loop, so the result is the same default object.
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return scene;
            }

            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                // Example: <scene3d> at depth 2 holding <camera fov="0"/>. Read reaches camera at
                // depth 3, and ParseCamera3D reads fov and returns to the camera element. The
                // depth check below sees 3 > 2, and the next Read reaches </scene3d> at depth 2,
                // which ends the loop.
                while ((reader.Read() || false) && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "camera":
                                // ParseCamera3D returns with the reader on camera's start tag when
                                // the element is empty, or on its end tag otherwise. Either node
                                // is at depth greater than this loop's depth, so the walk
                                // continues from that point.
                                scene.e = ParseCamera3D(reader);
                                break;
                            case "lightRig":
                                scene.f = ParseLightRig(reader);
                                break;
                            case "backdrop":
                                scene.g = ParseBackdrop(reader);
                                break;
                            case "extLst":
                                // How far the extension list reader advances is decided in
                                // ChartXmlReader. The depth check right after this switch ends the
                                // loop if that reader stops on or above this element's depth.
                                scene.h = ChartXmlReader.ReadExtensionList(reader);
                                break;
                        }
                    }
                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }
            }

            reader.MoveToElement();
            return scene;
        }

        /// <summary>
        /// Walks child elements anchor, norm, up and extLst and fills e, f, g and h. Attributes on
        /// the element are not read. anchor uses ChartXmlReader.ReadPoint3D, not this class's
        /// ParsePoint3D.
        /// </summary>
        public static Backdrop ParseBackdrop(XmlReader reader)
        {
            Backdrop backdrop = new Backdrop();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return backdrop;
            }

            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while ((reader.Read() || false) && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "anchor":
                                backdrop.e = ChartXmlReader.ReadPoint3D(reader);
                                break;
                            case "norm":
                                // norm and up use the same vector reader and differ only in the
                                // field they fill.
                                backdrop.f = ChartXmlReader.ReadVector3D(reader);
                                break;
                            case "up":
                                backdrop.g = ChartXmlReader.ReadVector3D(reader);
                                break;
                            case "extLst":
                                backdrop.h = ChartXmlReader.ReadExtensionList(reader);
                                break;
                        }
                    }
                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }
            }

            reader.MoveToElement();
            return backdrop;
        }

        /// <summary>
        /// Reads only attributes: w and h as 64-bit integers into d and e, and prst as a
        /// BevelPreset name into f. Child elements are not visited. If the element has children,
        /// the caller's loop reaches them after this returns, but in most callers here no case
        /// matches them.
        /// </summary>
        public static Bevel2 ParseBevel(XmlReader reader)
        {
            Bevel2 bevel = new Bevel2();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "w":
                            // ReadContentAsLong throws if the text is not a valid integer within
                            // the range of long.
                            bevel.d = reader.ReadContentAsLong();
                            break;
                        case "h":
                            bevel.e = reader.ReadContentAsLong();
                            break;
                        case "prst":
                            bevel.f = (BevelPreset)Enum.Parse(typeof(BevelPreset), reader.ReadContentAsString());
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return bevel;
        }

        /// <summary>
        /// Reads z, extrusionH and contourW as 64-bit integers and prstMaterial as a MaterialPreset
        /// name. It then walks child elements for the two bevels, the two colors and an extension
        /// list. A missing attribute leaves its field at the default Shape3D sets.
        /// </summary>
        public static Shape3D ParseShape3D(XmlReader reader)
        {
            Shape3D shape = new Shape3D();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "z":
                            shape.o = reader.ReadContentAsLong();
                            break;
                        case "extrusionH":
                            shape.p = reader.ReadContentAsLong();
                            break;
                        case "contourW":
                            shape.q = reader.ReadContentAsLong();
                            break;
                        case "prstMaterial":
                            shape.r = (MaterialPreset)Enum.Parse(typeof(MaterialPreset), reader.ReadContentAsString());
                            break;
                    }
                }
                // Must come before the empty check and the depth capture below, for the same
                // reason as in ParseCamera3D.
                reader.MoveToElement();

                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    while ((reader.Read() || false) && reader.Depth > depth)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "bevelT":
                                    // bevelT and bevelB share one parser and differ only in the
                                    // target field. ParseBevel reads attributes only and leaves
                                    // the reader on the bevel element, so the next Read here moves
                                    // into or past its contents.
                                    shape.j = ParseBevel(reader);
                                    break;
                                case "bevelB":
                                    shape.k = ParseBevel(reader);
                                    break;
                                case "extrusionClr":
                                    // extrusionClr and contourClr are wrapper elements.
                                    // ChartXmlReader.ReadColorChoice reads the concrete color
                                    // inside the wrapper.
                                    shape.l = ChartXmlReader.ReadColorChoice(reader);
                                    break;
                                case "contourClr":
                                    shape.m = ChartXmlReader.ReadColorChoice(reader);
                                    break;
                                case "extLst":
                                    shape.n = ChartXmlReader.ReadExtensionList(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
            }
            reader.MoveToElement();

            return shape;
        }

        /// <summary>
        /// Reads only a z attribute, as a 32-bit integer, into b. Any other attribute, and any
        /// child, is ignored.
        /// </summary>
        public static DepthValue ParsePoint3D(XmlReader reader)
        {
            DepthValue point = new DepthValue();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "z")
                    {
                        point.b = reader.ReadContentAsInt();
                    }
                }
            }
            reader.MoveToElement();

            return point;
        }

        /// <summary>
        /// Reads only the thresh attribute, passing its text to ParsePercentage and storing the
        /// result in b.
        /// </summary>
        public static Threshold ParseThreshold(XmlReader reader)
        {
            Threshold threshold = new Threshold();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "thresh")
                    {
                        threshold.b = ChartXmlReader.ParsePercentage(reader.Value);
                    }
                }
            }
            reader.MoveToElement();

            return threshold;
        }

        /// <summary>
        /// Returns a new EmptyElement without touching the reader. The reader stays on the
        /// element's start tag, so the caller's loop moves on from there.
        /// </summary>
        public static EmptyElement ParseEmptyFill(XmlReader reader)
        {
            EmptyElement element = new EmptyElement();
            return element;
        }

        /// <summary>
        /// Same as ParseEmptyFill: an EmptyLine is returned and the reader is not moved or
        /// inspected.
        /// </summary>
        public static EmptyLine ParseEmptyLine(XmlReader reader)
        {
            EmptyLine line = new EmptyLine();
            return line;
        }

        /// <summary>
        /// Reads one color from child elements only. Each of the six color kinds has its own field,
        /// so if several different kinds appear, all are stored, and a repeated kind keeps the last
        /// one. scrgbClr, srgbClr and the others are mapped to ChartXmlReader methods by the case
        /// label, whatever their method names suggest.
        /// </summary>
        public static ColorChoice ParseSolidColorChoice(XmlReader reader)
        {
            ColorChoice choice = new ColorChoice();
            // An empty element returns a ColorChoice with no color set. Callers must allow for
            // every color field being unset.
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return choice;
            }

            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while ((reader.Read() || false) && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "scrgbClr":
                                choice.g = ChartXmlReader.ReadRgbColor(reader);
                                break;
                            case "srgbClr":
                                choice.h = ChartXmlReader.ReadExtendedColor(reader);
                                break;
                            case "hslClr":
                                choice.i = ChartXmlReader.ReadHslColor(reader);
                                break;
                            case "sysClr":
                                choice.j = ChartXmlReader.ReadSystemColor(reader);
                                break;
                            case "schemeClr":
                                choice.k = ChartXmlReader.ReadPresetColor(reader);
                                break;
                            case "prstClr":
                                choice.l = ChartXmlReader.ReadColorTransform2(reader);
                                break;
                        }
                    }
                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }
            }
            reader.MoveToElement();

            return choice;
        }

        /// <summary>
        /// Puts entry in the first null slot of list.c and stops. If every slot is already filled,
        /// nothing is stored and the entry is lost. Example: for slots [A, null] the entry goes to
        /// index 1, and a third call on [A, B] changes nothing.
        /// </summary>
        private static void AddColorEntry(ColorList list, ColorEntry entry)
        {
            ColorEntry[] array = list.c;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == null)
                {
                    array[i] = entry;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads only amt, passed through ParsePercentage into b. The element's children are not
        /// read.
        /// </summary>
        public static AmountEffect ParseAmountValue(XmlReader reader)
        {
            AmountEffect amount = new AmountEffect();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "amt")
                    {
                        amount.b = ChartXmlReader.ParsePercentage(reader.Value);
                    }
                }
            }
            reader.MoveToElement();

            return amount;
        }

        /// <summary>
        /// Reads only rad, as a 64-bit integer, into b. A value that does not fit in a long throws.
        /// </summary>
        public static RadiusValue ParseRadiusValue(XmlReader reader)
        {
            RadiusValue radius = new RadiusValue();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "rad")
                    {
                        radius.b = reader.ReadContentAsLong();
                    }
                }
            }
            reader.MoveToElement();

            return radius;
        }

        /// <summary>
        /// Reads only the attribute named a, as a 32-bit integer, into c. Attribute names are
        /// compared by LocalName, so a prefixed attribute with that local name matches too.
        /// </summary>
        public static AlphaModulation ParseAlphaValue(XmlReader reader)
        {
            AlphaModulation alpha = new AlphaModulation();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "a")
                    {
                        alpha.c = reader.ReadContentAsInt();
                    }
                }
            }
            reader.MoveToElement();

            return alpha;
        }

        /// <summary>
        /// Works like ParseThreshold, but builds a ThresholdEffect. thresh goes through
        /// ParsePercentage into b.
        /// </summary>
        public static ThresholdEffect ParseThresholdEffect(XmlReader reader)
        {
            ThresholdEffect effect = new ThresholdEffect();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "thresh")
                    {
                        effect.b = ChartXmlReader.ParsePercentage(reader.Value);
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Reads rad as a 64-bit integer into c and grow as an XML Schema boolean into d. grow
        /// accepts true, false, 1 and 0; any other text throws.
        /// </summary>
        public static BlurEffect ParseGlowEffect(XmlReader reader)
        {
            BlurEffect effect = new BlurEffect();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "rad":
                            effect.c = reader.ReadContentAsLong();
                            break;
                        case "grow":
                            effect.d = reader.ReadContentAsBoolean();
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Reads the useA flag, then the clrFrom and clrTo wrapper elements, each through
        /// ChartXmlReader.ReadColorChoice into d and e. If either wrapper is missing, its field
        /// keeps its default.
        /// </summary>
        public static ColorChange ParseColorChangeEffect(XmlReader reader)
        {
            ColorChange effect = new ColorChange();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "useA")
                    {
                        effect.f = reader.ReadContentAsBoolean();
                    }
                }

                // The reader must be back on the element before IsEmptyElement and Depth are read.
                // Otherwise the attribute's depth would be recorded, and the loop would stop one
                // level too late.
                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    while ((reader.Read() || false) && reader.Depth > depth)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "clrFrom":
                                    effect.d = ChartXmlReader.ReadColorChoice(reader);
                                    break;
                                case "clrTo":
                                    effect.e = ChartXmlReader.ReadColorChoice(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Reads the same six color kinds, with the same mapping as ParseSolidColorChoice, but into
        /// a FillColorChoice. Attributes are not read, and an empty element gives a FillColorChoice
        /// with no color set.
        /// </summary>
        public static FillColorChoice ParseLineColorChoice(XmlReader reader)
        {
            FillColorChoice choice = new FillColorChoice();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return choice;
            }

            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while ((reader.Read() || false) && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "scrgbClr":
                                choice.g = ChartXmlReader.ReadRgbColor(reader);
                                break;
                            case "srgbClr":
                                choice.h = ChartXmlReader.ReadExtendedColor(reader);
                                break;
                            case "hslClr":
                                choice.i = ChartXmlReader.ReadHslColor(reader);
                                break;
                            case "sysClr":
                                choice.j = ChartXmlReader.ReadSystemColor(reader);
                                break;
                            case "schemeClr":
                                choice.k = ChartXmlReader.ReadPresetColor(reader);
                                break;
                            case "prstClr":
                                choice.l = ChartXmlReader.ReadColorTransform2(reader);
                                break;
                        }
                    }
                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }
            }
            reader.MoveToElement();

            return choice;
        }

        /// <summary>
        /// Collects up to two color entries from child elements, in document order. Each entry is
        /// wrapped in a ColorEntry with exactly one color field set, then placed in the first free
        /// slot of list.c through AddColorEntry. An empty element returns a ColorList with no
        /// entries added.
        /// </summary>
        public static ColorList ParseColorList(XmlReader reader)
        {
            ColorList list = new ColorList();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return list;
            }

            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                // Counts the entries accepted so far. It is shared by all six cases, so the limit
                // of two applies across every color kind, not to each kind.
                int num = 0;

                // Example: three srgbClr children. The first two are read with ReadExtendedColor
                // and added, and num goes 0 to 1 to 2. The third fails the num < 2 test and is
                // skipped.
                while ((reader.Read() || false) && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "scrgbClr":
                                if (num < 2)
                                {
                                    AddColorEntry(list, new ColorEntry()
                                    {
                                        afk = ChartXmlReader.ReadRgbColor(reader)
                                    });
                                    num++;
                                }
                                else
                                {
                                    // Skip moves the reader past the whole third-or-later color
                                    // element, children included, so its parts are not matched
                                    // again as this loop walks on.
                                    reader.Skip();
                                }
                                break;
                            case "srgbClr":
                                if (num < 2)
                                {
                                    AddColorEntry(list, new ColorEntry()
                                    {
                                        afl = ChartXmlReader.ReadExtendedColor(reader)
                                    });
                                    num++;
                                }
                                else
                                {
                                    reader.Skip();
                                }
                                break;
                            case "hslClr":
                                if (num < 2)
                                {
                                    AddColorEntry(list, new ColorEntry()
                                    {
                                        afm = ChartXmlReader.ReadHslColor(reader)
                                    });
                                    num++;
                                }
                                else
                                {
                                    reader.Skip();
                                }
                                break;
                            case "sysClr":
                                if (num < 2)
                                {
                                    AddColorEntry(list, new ColorEntry()
                                    {
                                        afn = ChartXmlReader.ReadSystemColor(reader)
                                    });
                                    num++;
                                }
                                else
                                {
                                    reader.Skip();
                                }
                                break;
                            case "schemeClr":
                                if (num < 2)
                                {
                                    AddColorEntry(list, new ColorEntry()
                                    {
                                        afo = ChartXmlReader.ReadPresetColor(reader)
                                    });
                                    num++;
                                }
                                else
                                {
                                    reader.Skip();
                                }
                                break;
                            case "prstClr":
                                if (num < 2)
                                {
                                    AddColorEntry(list, new ColorEntry()
                                    {
                                        afp = ChartXmlReader.ReadColorTransform2(reader)
                                    });
                                    num++;
                                }
                                else
                                {
                                    reader.Skip();
                                }
                                break;
                        }
                    }
                    // After a Skip the reader may already be on this list's end tag. This check
                    // ends the loop there, so the next Read cannot leave the element.
                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }
            }
            reader.MoveToElement();

            return list;
        }

        /// <summary>
        /// Reads rad as a 64-bit integer into n, then one color from the same six child kinds into
        /// h through m. Unlike ParseSolidColorChoice, this parser reads attributes, and it returns
        /// no early default for an empty element.
        /// </summary>
        public static ColorTransform ParseGlowColorEffect(XmlReader reader)
        {
            ColorTransform effect = new ColorTransform();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "rad")
                    {
                        effect.n = reader.ReadContentAsLong();
                    }
                }

                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    while ((reader.Read() || false) && reader.Depth > depth)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "scrgbClr":
                                    effect.h = ChartXmlReader.ReadRgbColor(reader);
                                    break;
                                case "srgbClr":
                                    effect.i = ChartXmlReader.ReadExtendedColor(reader);
                                    break;
                                case "hslClr":
                                    effect.j = ChartXmlReader.ReadHslColor(reader);
                                    break;
                                case "sysClr":
                                    effect.k = ChartXmlReader.ReadSystemColor(reader);
                                    break;
                                case "schemeClr":
                                    effect.l = ChartXmlReader.ReadPresetColor(reader);
                                    break;
                                case "prstClr":
                                    effect.m = ChartXmlReader.ReadColorTransform2(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Returns a new BlipFill without reading or moving the reader. Attributes and children of
        /// the element are left to the caller's loop.
        /// </summary>
        public static BlipFill ParseEmptyEffect(XmlReader reader)
        {
            BlipFill effect = new BlipFill();
            return effect;
        }

        /// <summary>
        /// hue is read as a plain 32-bit integer, while sat and lum go through ParsePercentage. A
        /// hue in any other text form throws, whereas sat and lum are handled however
        /// ParsePercentage handles them.
        /// </summary>
        public static HslAdjust ParseHslEffect(XmlReader reader)
        {
            HslAdjust effect = new HslAdjust();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "hue":
                            effect.d = reader.ReadContentAsInt();
                            break;
                        case "sat":
                            effect.e = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "lum":
                            effect.f = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Reads blurRad and dist as 64-bit integers and dir as a 32-bit integer into p, q and r.
        /// It then reads one color from the six child color kinds into j through o. It builds and
        /// returns an InnerShadowModel, whatever the method name suggests.
        /// </summary>
        public static InnerShadowModel ParseOuterShadow(XmlReader reader)
        {
            InnerShadowModel shadow = new InnerShadowModel();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "blurRad":
                            shadow.p = reader.ReadContentAsLong();
                            break;
                        case "dist":
                            shadow.q = reader.ReadContentAsLong();
                            break;
                        case "dir":
                            shadow.r = reader.ReadContentAsInt();
                            break;
                    }
                }

                // Required before the empty test and the depth capture, for the same reason as in
                // the other attribute-then-children parsers.
                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    while ((reader.Read() || false) && reader.Depth > depth)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "scrgbClr":
                                    shadow.j = ChartXmlReader.ReadRgbColor(reader);
                                    break;
                                case "srgbClr":
                                    shadow.k = ChartXmlReader.ReadExtendedColor(reader);
                                    break;
                                case "hslClr":
                                    shadow.l = ChartXmlReader.ReadHslColor(reader);
                                    break;
                                case "sysClr":
                                    shadow.m = ChartXmlReader.ReadSystemColor(reader);
                                    break;
                                case "schemeClr":
                                    shadow.n = ChartXmlReader.ReadPresetColor(reader);
                                    break;
                                case "prstClr":
                                    shadow.o = ChartXmlReader.ReadColorTransform2(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
            }
            reader.MoveToElement();

            return shadow;
        }

        /// <summary>
        /// Reads bright and contrast through ParsePercentage into c and d. No child elements are
        /// read.
        /// </summary>
        public static BrightnessContrast ParseBrightnessContrast(XmlReader reader)
        {
            BrightnessContrast effect = new BrightnessContrast();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "bright":
                            effect.c = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "contrast":
                            effect.d = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Builds an OuterShadowModel from nine attributes and one child color. blurRad, dist, dir,
        /// kx and ky are read as 32-bit integers here, even though some sibling parsers read
        /// blurRad and dist as 64-bit values, so larger numbers throw in this method.
        /// </summary>
        public static OuterShadowModel ParseReflectionEffect(XmlReader reader)
        {
            OuterShadowModel effect = new OuterShadowModel();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "blurRad":
                            effect.v = reader.ReadContentAsInt();
                            break;
                        case "dist":
                            effect.w = reader.ReadContentAsInt();
                            break;
                        case "dir":
                            effect.x = reader.ReadContentAsInt();
                            break;
                        case "sx":
                            // sx and sy are not stored as raw percentages. Each is wrapped in a
                            // new PercentageValue whose b holds the parsed value, so y and z stay
                            // unset when the attribute is missing.
                            effect.y = new PercentageValue { b = ChartXmlReader.ParsePercentage(reader.Value) };
                            break;
                        case "sy":
                            effect.z = new PercentageValue { b = ChartXmlReader.ParsePercentage(reader.Value) };
                            break;
                        case "kx":
                            effect.aa = reader.ReadContentAsInt();
                            break;
                        case "ky":
                            effect.ab = reader.ReadContentAsInt();
                            break;
                        case "algn":
                            // algn must match a RectAlignment name exactly, including case, or
                            // Enum.Parse throws.
                            effect.ac = (RectAlignment)Enum.Parse(typeof(RectAlignment), reader.ReadContentAsString());
                            break;
                        case "rotWithShape":
                            // rotWithShape accepts the XML Schema boolean forms true, false, 1 and
                            // 0.
                            effect.ad = reader.ReadContentAsBoolean();
                            break;
                    }
                }

                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    while ((reader.Read() || false) && reader.Depth > depth)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "scrgbClr":
                                    effect.p = ChartXmlReader.ReadRgbColor(reader);
                                    break;
                                case "srgbClr":
                                    effect.q = ChartXmlReader.ReadExtendedColor(reader);
                                    break;
                                case "hslClr":
                                    effect.r = ChartXmlReader.ReadHslColor(reader);
                                    break;
                                case "sysClr":
                                    effect.s = ChartXmlReader.ReadSystemColor(reader);
                                    break;
                                case "schemeClr":
                                    effect.t = ChartXmlReader.ReadPresetColor(reader);
                                    break;
                                case "prstClr":
                                    effect.u = ChartXmlReader.ReadColorTransform2(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Reads prst as a ShadowPreset name, dist as a 64-bit integer and dir as a 32-bit integer.
        /// It then reads one child color into j through o, using the same mapping as the other
        /// shadow parsers. An unknown preset name throws.
        /// </summary>
        public static PresetShadowModel ParseShadowEffect(XmlReader reader)
        {
            PresetShadowModel shadow = new PresetShadowModel();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "prst":
                            shadow.p = (ShadowPreset)Enum.Parse(typeof(ShadowPreset), reader.ReadContentAsString());
                            break;
                        case "dist":
                            shadow.q = reader.ReadContentAsLong();
                            break;
                        case "dir":
                            shadow.r = reader.ReadContentAsInt();
                            break;
                    }
                }

                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    while ((reader.Read() || false) && reader.Depth > depth)
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "scrgbClr":
                                    shadow.j = ChartXmlReader.ReadRgbColor(reader);
                                    break;
                                case "srgbClr":
                                    shadow.k = ChartXmlReader.ReadExtendedColor(reader);
                                    break;
                                case "hslClr":
                                    shadow.l = ChartXmlReader.ReadHslColor(reader);
                                    break;
                                case "sysClr":
                                    shadow.m = ChartXmlReader.ReadSystemColor(reader);
                                    break;
                                case "schemeClr":
                                    shadow.n = ChartXmlReader.ReadPresetColor(reader);
                                    break;
                                case "prstClr":
                                    shadow.o = ChartXmlReader.ReadColorTransform2(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
            }
            reader.MoveToElement();

            return shadow;
        }

        /// <summary>
        /// Reads fourteen attributes and no child elements. Distances (blurRad, dist) are read as
        /// 64-bit integers; angles and skews (dir, fadeDir, kx, ky) as 32-bit integers; alphas,
        /// positions and scales (stA, stPos, endA, endPos, sx, sy) through ParsePercentage. Unlike
        /// ParseReflectionEffect, sx and sy are stored directly without a PercentageValue wrapper.
        /// </summary>
        public static GradientFillEffect ParseGradientFillEffect(XmlReader reader)
        {
            GradientFillEffect effect = new GradientFillEffect();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "blurRad":
                            effect.o = reader.ReadContentAsLong();
                            break;
                        case "stA":
                            effect.p = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "stPos":
                            effect.q = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "endA":
                            effect.r = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "endPos":
                            effect.s = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "dist":
                            effect.t = reader.ReadContentAsLong();
                            break;
                        case "dir":
                            effect.u = reader.ReadContentAsInt();
                            break;
                        case "fadeDir":
                            effect.v = reader.ReadContentAsInt();
                            break;
                        case "sx":
                            effect.w = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "sy":
                            effect.x = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "kx":
                            effect.y = reader.ReadContentAsInt();
                            break;
                        case "ky":
                            effect.z = reader.ReadContentAsInt();
                            break;
                        case "algn":
                            // Uses the same RectAlignment parsing as ParseReflectionEffect, so the
                            // accepted names and failure behavior match.
                            effect.aa = (RectAlignment)Enum.Parse(typeof(RectAlignment), reader.ReadContentAsString());
                            break;
                        case "rotWithShape":
                            effect.ab = reader.ReadContentAsBoolean();
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Reads tx and ty, both through ParsePercentage, into c and d. Child elements are ignored.
        /// </summary>
        public static OffsetEffect ParseOffsetEffect(XmlReader reader)
        {
            OffsetEffect effect = new OffsetEffect();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "tx":
                            effect.c = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                        case "ty":
                            effect.d = ChartXmlReader.ParsePercentage(reader.Value);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }

        /// <summary>
        /// Reads only rad, as a 64-bit integer, into b of a new GlowEffect. It follows the same
        /// attribute-only pattern as ParseRadiusValue and returns with the reader back on the
        /// element.
        /// </summary>
        public static GlowEffect ParseTintEffect(XmlReader reader)
        {
            GlowEffect effect = new GlowEffect();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "rad")
                    {
                        effect.b = reader.ReadContentAsLong();
                    }
                }
            }
            reader.MoveToElement();

            return effect;
        }
    }
}
