/*
 * Turns the XML elements for 3D scenes, bevels, shadows, glow, blur and colour effects into model
 * objects, with one static reader per element kind. Each reader builds a new object from an
 * XmlReader placed on the element's start tag. Attributes are read first, by stepping through them
 * with MoveToNextAttribute and matching on local name, and then the reader is moved back to the
 * element. Container readers then walk forward until the depth falls back to where they started,
 * passing each child element they know to another Read method; the shown ones leave the reader on
 * their own end tag, or on the element when it is empty. Attribute-only readers leave the reader
 * on the start tag, no state is shared between calls, and a number, boolean or enum name that does
 * not parse throws out of the whole read.
 */
using System;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// Builds a Camera3D from a camera element: the prst, fov and zoom attributes and an optional
        /// rot child. On return the reader sits on this element's end tag, or on the element itself
        /// when it is empty, so the caller's next Read moves past it.
        /// </summary>
        public static Camera3D ReadCamera(XmlReader reader)
        {
            // Any field whose attribute or child is missing keeps the default that Camera3D's
            // constructor gives it, since nothing here fills it in.
            Camera3D item = new Camera3D();
            // An empty element with no attributes has nothing to read, so a new Camera3D with its
            // defaults is returned. An empty element that does carry attributes must still go
            // through the attribute loop.
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            // Steps through every attribute, namespace declarations included, and names the switch
            // does not list, such as xmlns, fall through untouched. Matching uses LocalName alone,
            // so a prefixed attribute with a known local name is read like an unprefixed one, and
            // attribute order does not matter.
            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "prst":
                        // Enum.Parse is case-sensitive and throws ArgumentException for a name
                        // that is not a CameraPreset member, which aborts the whole read. Numeric text is
                        // also accepted and yields that number even when no member has it.
                        item.g = (CameraPreset)Enum.Parse(typeof(CameraPreset), reader.ReadContentAsString());
                        break;
                    case "fov":
                        // ReadContentAsInt parses the value as xs:int; text such as 2.5, or a
                        // value beyond Int32 range, throws and ends the read.
                        item.h = reader.ReadContentAsInt();
                        break;
                    case "zoom":
                        // ReadPercentageValue is handed the reader while it still sits on the zoom
                        // attribute, and only one member of its result is kept here, whereas
                        // several readers below store the whole result.
                        item.j = ReadPercentageValue(reader).b;
                        break;
                }
            }
            // Required before any depth or emptiness check: on an attribute, IsEmptyElement is
            // false and Depth is one more than the element's. Without this, depth0 would be too
            // large, and the first child read would at once satisfy Depth <= depth0 and end the
            // loop.
            reader.MoveToElement();

            // An empty element that had attributes stops here with the reader on its start tag;
            // there is no end tag to consume, and reading further would step into the parent's
            // next node.
            if(reader.IsEmptyElement)
            {
                return item;
            }

            // Reference depth for the end of this element; e.g. a camera at depth 3 has its rot
            // child at depth 4 and its own end tag back at depth 3.
            int depth0 = reader.Depth;
            bool skipNext = false;
            // Each pass first calls Read, moving to the next node in document order, whitespace
            // and comments included.
            while (skipNext || reader.Read())
            {
                skipNext = false;
                // A node no deeper than depth0 can only be this element's end tag, so the loop
                // stops with the reader left on it for the caller.
                if (reader.Depth <= depth0)
                {
                    break;
                }
                // Only element nodes are dispatched. Children with other names are not skipped:
                // the loop walks into them node by node, so a deeper element whose local name is
                // rot would be read as if it were a direct child.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        case "rot":
                            // A second rot child overwrites the first.
                            item.f = ReadCameraRotation(reader);
                            break;
                    }
                }
                // Checked again after dispatch, because the called reader may have moved onto this
                // element's end tag; without this break, the next Read would step past that end
                // tag into the parent's content.
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            // On an end tag there are no attributes, so MoveToElement does not move, and the
            // reader stays on the end tag for the caller's next Read.
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Builds a LightRig from a lightRig element: the rig and dir attributes, each parsed by enum
        /// member name, and an optional rot child.
        /// </summary>
        public static LightRig ReadLightRig(XmlReader reader)
        {
            // Walks attributes and then children just as ReadCamera does; only the names and
            // target fields differ.
            LightRig item = new LightRig();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "rig":
                        // Parsed by exact member name like prst in ReadCamera, so an unknown rig
                        // value throws and aborts the read.
                        item.e = (LightRigPreset)Enum.Parse(typeof(LightRigPreset), reader.ReadContentAsString());
                        break;
                    case "dir":
                        // dir here is a LightDirection name, unlike the dir attributes of the
                        // shadow readers below, which are parsed as int.
                        item.f = (LightDirection)Enum.Parse(typeof(LightDirection), reader.ReadContentAsString());
                        break;
                }
            }
            reader.MoveToElement();

            if(reader.IsEmptyElement)
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        case "rot":
                            // Uses the same ReadCameraRotation as the camera's rot child, but
                            // stores into this object's own field.
                            item.d = ReadCameraRotation(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Reads the camera, lightRig, backdrop and extLst children into a Scene3D. The element's own
        /// attributes are never read.
        /// </summary>
        public static Scene3D ReadScene3D(XmlReader reader)
        {
            Scene3D item = new Scene3D();
            // No attribute loop runs, so attributes on this element are passed over, and an empty
            // element returns defaults at one of these two checks whether or not it has
            // attributes.
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            if(reader.IsEmptyElement)            
            {
                return item;
            }

            // The reader never left the start tag, since attributes were not visited, so Depth
            // here is the element's own depth.
            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // camera, lightRig and backdrop each go to the readers in this file; a
                    // repeated child overwrites the earlier result.
                    switch(reader.LocalName)
                    {
                        case "camera":
                            item.e = ReadCamera(reader);
                            break;
                        case "lightRig":
                            item.f = ReadLightRig(reader);
                            break;
                        case "backdrop":
                            item.g = ReadBackdrop(reader);
                            break;
                        // ReadExtensionList receives the extLst element itself, and its contents
                        // are handled there.
                        case "extLst":
                            item.h = ReadExtensionList(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Reads the anchor, norm and up children and an extension list into a Backdrop. Attributes are
        /// ignored.
        /// </summary>
        public static Backdrop ReadBackdrop(XmlReader reader)
        {
            Backdrop item = new Backdrop();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            // Attributes are never visited, so any empty backdrop returns defaults here, with the
            // reader still on it.
            if(reader.IsEmptyElement)            
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        // anchor is read as a point, while norm and up both go through
                        // ReadVector3D into separate fields, so their order in the XML does not
                        // matter.
                        case "anchor":
                            item.e = ReadPoint3D(reader);
                            break;
                        case "norm":
                            item.f = ReadVector3D(reader);
                            break;
                        case "up":
                            item.g = ReadVector3D(reader);
                            break;
                        case "extLst":
                            item.h = ReadExtensionList(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Reads the w, h and prst attributes into a Bevel2. Children are not consumed, and the reader
        /// is left on the start tag.
        /// </summary>
        public static Bevel2 ReadBevel(XmlReader reader)
        {
            // Only attributes are read. Because the reader is returned on the start tag, a
            // non-empty bevel element leaves its content to the caller, whose loop in ReadShape3D
            // then walks through it node by node.
            Bevel2 item = new Bevel2();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "w":
                        // w and h are parsed as xs:long, so values across the whole Int64 range
                        // are accepted; non-integral text throws.
                        item.d = reader.ReadContentAsLong();
                        break;
                    case "h":
                        item.e = reader.ReadContentAsLong();
                        break;
                    case "prst":
                        // prst must spell a BevelPreset member exactly, with matching case.
                        item.f = (BevelPreset)Enum.Parse(typeof(BevelPreset), reader.ReadContentAsString());
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Builds a Shape3D from the z, extrusionH, contourW and prstMaterial attributes, followed by
        /// the bevelT, bevelB, extrusionClr, contourClr and extLst children.
        /// </summary>
        public static Shape3D ReadShape3D(XmlReader reader)
        {
            Shape3D item = new Shape3D();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "z":
                        // z, extrusionH and contourW are all parsed as long. ReadZOffset below
                        // reads a z attribute as int instead, so the same text can overflow there
                        // but not here.
                        item.o = reader.ReadContentAsLong();
                        break;
                    case "extrusionH":
                        item.p = reader.ReadContentAsLong();
                        break;
                    case "contourW":
                        item.q = reader.ReadContentAsLong();
                        break;
                    case "prstMaterial":
                        // prstMaterial must match a MaterialPreset member name exactly, or
                        // Enum.Parse throws.
                        item.r = (MaterialPreset)Enum.Parse(typeof(MaterialPreset), reader.ReadContentAsString());
                        break;
                }
            }
            reader.MoveToElement();

            if(reader.IsEmptyElement)
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        // bevelT and bevelB share ReadBevel and differ only in the field they
                        // fill. Since ReadBevel stays on the start tag, the next Read moves to
                        // whatever follows that tag, which is the bevel's own content or its next
                        // sibling.
                        case "bevelT":
                            item.j = ReadBevel(reader);
                            break;
                        case "bevelB":
                            item.k = ReadBevel(reader);
                            break;
                        // Both colour children go to ReadColorChoice, which receives the
                        // extrusionClr or contourClr wrapper element itself.
                        case "extrusionClr":
                            item.l = ReadColorChoice(reader);
                            break;
                        case "contourClr":
                            item.m = ReadColorChoice(reader);
                            break;
                        case "extLst":
                            item.n = ReadExtensionList(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Reads only the z attribute, as xs:int, into a DepthValue; the reader stays on the start
        /// tag and any content is left to the caller.
        /// </summary>
        public static DepthValue ReadZOffset(XmlReader reader)
        {
            DepthValue item = new DepthValue();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "z":
                        // A value such as 3000000000 exceeds Int32 and throws here.
                        item.b = reader.ReadContentAsInt();
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Attribute-only reader: thresh is handed to ReadPercentageValue and one member of its
        /// result is kept; the reader stays on the start tag.
        /// </summary>
        public static ThresholdEffect ReadBiLevelEffect(XmlReader reader)
        {
            ThresholdEffect item = new ThresholdEffect();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "thresh":
                        item.b = ReadPercentageValue(reader).b;
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Returns a fresh EmptyElement without moving the reader. The element's attributes and children are
        /// not read, and the reader stays on the start tag.
        /// </summary>
        public static EmptyElement ReadPlaceholderEffect(XmlReader reader)
        {
            EmptyElement item = new EmptyElement();
            return item;
        }

        /// <summary>
        /// Same as ReadPlaceholderEffect: returns a new EmptyElement and neither reads nor moves,
        /// so any content of the element is walked by the caller's loop.
        /// </summary>
        public static EmptyElement ReadPlaceholderFill(XmlReader reader)
        {
            EmptyElement item = new EmptyElement();
            return item;
        }

        /// <summary>
        /// Each colour kind goes to its own field of ColorChoice. If several kinds appear, more than one
        /// field ends up set. A repeat of the same kind overwrites the earlier one.
        /// </summary>
        public static ColorChoice ReadColorChoice3(XmlReader reader)
        {
            ColorChoice item = new ColorChoice();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            // Attributes are never read, so an empty element yields a blank ColorChoice whether or
            // not it carries any.
            if(reader.IsEmptyElement)            
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Each recognised colour element goes to its own reader while the reader sits
                    // on that element; unknown children are walked into rather than skipped.
                    switch(reader.LocalName)
                    {
                        case "scrgbClr":
                            item.g = ReadRgbColor(reader);
                            break;
                        case "srgbClr":
                            item.h = ReadExtendedColor(reader);
                            break;
                        case "hslClr":
                            item.i = ReadHslColor(reader);
                            break;
                        case "sysClr":
                            item.j = ReadSystemColor(reader);
                            break;
                        case "schemeClr":
                            item.k = ReadPresetColor(reader);
                            break;
                        case "prstClr":
                            item.l = ReadColorTransform2(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Puts item in the first null slot of v.c, scanning from index 0; e.g. with slots [A,
        /// null, null] it lands at index 1. When no slot is null, the item is dropped without any
        /// signal, and a null v.c makes the Length read throw.
        /// </summary>
        private static void AddColor(ColorList v, ColorEntry item)
        {
            var minList = v.c;
            for(int i = 0; i < minList.Length; i++)
            {
                if (minList[i] == null)
                {
                    // The break stops after one slot, so the same entry is stored once only.
                    minList[i] = item;
                    break;
                }
            }
        }
        /// <summary>
        /// amt is the only attribute read, and the whole ReadPercentageValue result is kept rather
        /// than one member of it; the reader stays on the start tag.
        /// </summary>
        public static AlphaModFixModel ReadAmount(XmlReader reader)
        {
            AlphaModFixModel item = new AlphaModFixModel();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "amt":
                        item.b = ReadPercentageValue(reader);
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// rad is parsed as xs:long into a RadiusValue; ReadRoundCorner below runs the same code,
        /// so both element kinds give identical models.
        /// </summary>
        public static RadiusValue ReadRadius(XmlReader reader)
        {
            RadiusValue item = new RadiusValue();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "rad":
                        item.b = reader.ReadContentAsLong();
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// The a attribute is parsed as xs:int; other attributes are ignored and children are left
        /// to the caller.
        /// </summary>
        public static AlphaModulation ReadAlphaValue(XmlReader reader)
        {
            AlphaModulation item = new AlphaModulation();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "a":
                        item.c = reader.ReadContentAsInt();
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// This has the same shape as ReadBiLevelEffect but fills a BiLevelModel.
        /// </summary>
        public static BiLevelModel ReadThresholdEffect(XmlReader reader)
        {
            BiLevelModel item = new BiLevelModel();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "thresh":
                        // The full ReadPercentageValue result is kept here, whereas
                        // ReadBiLevelEffect keeps one member of it.
                        item.b = ReadPercentageValue(reader);
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// rad and grow are both optional; a missing one leaves its field at the BlurEffect
        /// default.
        /// </summary>
        public static BlurEffect ReadGrowEffect(XmlReader reader)
        {
            BlurEffect item = new BlurEffect();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "rad":
                        item.c = reader.ReadContentAsLong();
                        break;
                    case "grow":
                        // ReadContentAsBoolean accepts the xs:boolean forms true, false, 1 and 0;
                        // e.g. grow="1" stores true, while grow="yes" throws.
                        item.d = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        public static BlipColorChange ReadColorReplace(XmlReader reader)
        {
            BlipColorChange item = new BlipColorChange();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            // useA has to be read before the child loop, since attributes can only be visited
            // while the reader is still on this start tag.
            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "useA":
                        item.f = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();

            if(reader.IsEmptyElement)
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        // clrFrom and clrTo go to ReadColorChoice with the reader on the wrapper
                        // element, so the colour inside is read by that method and not by this
                        // loop.
                        case "clrFrom":
                            item.d = ReadColorChoice(reader);
                            break;
                        case "clrTo":
                            item.e = ReadColorChoice(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// This uses the same child-to-field mapping as ReadColorChoice3 but fills an ColorChoice.
        /// </summary>
        public static ColorChoice ReadColorChoiceDefault(XmlReader reader)
        {
            ColorChoice item = new ColorChoice();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            if(reader.IsEmptyElement)            
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Maps each colour element to the same field as ReadColorChoice3, so the two
                    // methods give equal results for the same input only while they are kept
                    // identical.
                    switch(reader.LocalName)
                    {
                        case "scrgbClr":
                            item.g = ReadRgbColor(reader);
                            break;
                        case "srgbClr":
                            item.h = ReadExtendedColor(reader);
                            break;
                        case "hslClr":
                            item.i = ReadHslColor(reader);
                            break;
                        case "sysClr":
                            item.j = ReadSystemColor(reader);
                            break;
                        case "schemeClr":
                            item.k = ReadPresetColor(reader);
                            break;
                        case "prstClr":
                            item.l = ReadColorTransform2(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Gathers up to two colour children, in document order and in any mix of kinds, into the
        /// slots of a ColorList through AddColor; each ColorEntry holds the colour in the field for
        /// its kind.
        /// </summary>
        public static ColorList ReadColorSequence(XmlReader reader)
        {
            ColorList item = new ColorList();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            if(reader.IsEmptyElement)            
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            // Counts colours accepted so far. Every case checks and raises it, so the cap of two
            // holds across kinds.
            int colorIndex = 0;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        case "scrgbClr":
                            // Example: srgbClr, schemeClr, srgbClr gives colorIndex 0, 1, then 2,
                            // so the first two are added and the third is passed to reader.Skip,
                            // which moves past that whole element, children included. The colour
                            // reader runs inside the initialiser before AddColor is called.
                            if(colorIndex < 2)
                            {
                                AddColor(item, new ColorEntry(){afk = ReadRgbColor(reader)});
                                colorIndex++;
                            }
                            else
                                reader.Skip();
                            break;
                        case "srgbClr":
                            if(colorIndex < 2)
                            {
                                AddColor(item, new ColorEntry(){afl = ReadExtendedColor(reader)});
                                colorIndex++;
                            }
                            else
                                reader.Skip();
                            break;
                        case "hslClr":
                            if(colorIndex < 2)
                            {
                                AddColor(item, new ColorEntry(){afm = ReadHslColor(reader)});
                                colorIndex++;
                            }
                            else
                                reader.Skip();
                            break;
                        case "sysClr":
                            if(colorIndex < 2)
                            {
                                AddColor(item, new ColorEntry(){afn = ReadSystemColor(reader)});
                                colorIndex++;
                            }
                            else
                                reader.Skip();
                            break;
                        case "schemeClr":
                            if(colorIndex < 2)
                            {
                                AddColor(item, new ColorEntry(){afo = ReadPresetColor(reader)});
                                colorIndex++;
                            }
                            else
                                reader.Skip();
                            break;
                        case "prstClr":
                            if(colorIndex < 2)
                            {
                                AddColor(item, new ColorEntry(){afp = ReadColorTransform2(reader)});
                                colorIndex++;
                            }
                            else
                                reader.Skip();
                            break;
                    }
                }
                // This check matters after Skip: if the skipped colour was the last child, Skip
                // lands on this element's end tag, and without the break the next Read would step
                // past it into the parent.
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Reads rad as xs:long, then stores the colour children into one field per colour kind, in
        /// the same way ReadColorChoice3 fills a ColorChoice.
        /// </summary>
        public static fvr ReadGlowColor(XmlReader reader)
        {
            fvr item = new fvr();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "rad":
                        item.n = reader.ReadContentAsLong();
                        break;
                }
            }
            reader.MoveToElement();

            if(reader.IsEmptyElement)
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        case "scrgbClr":
                            item.h = ReadRgbColor(reader);
                            break;
                        case "srgbClr":
                            item.i = ReadExtendedColor(reader);
                            break;
                        case "hslClr":
                            item.j = ReadHslColor(reader);
                            break;
                        case "sysClr":
                            item.k = ReadSystemColor(reader);
                            break;
                        case "schemeClr":
                            item.l = ReadPresetColor(reader);
                            break;
                        case "prstClr":
                            item.m = ReadColorTransform2(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Returns a fresh GrayscaleModel without reading anything or moving the reader.
        /// </summary>
        public static GrayscaleModel ReadPlaceholderColor(XmlReader reader)
        {
            GrayscaleModel item = new GrayscaleModel();
            return item;
        }

        /// <summary>
        /// hue is parsed as a plain xs:int, while sat and lum go through ReadPercentageValue; all
        /// three are attributes, so the reader ends on the start tag.
        /// </summary>
        public static HslAdjust ReadHslModifier(XmlReader reader)
        {
            HslAdjust item = new HslAdjust();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "hue":
                        item.d = reader.ReadContentAsInt();
                        break;
                    case "sat":
                        item.e = ReadPercentageValue(reader).b;
                        break;
                    case "lum":
                        item.f = ReadPercentageValue(reader).b;
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        public static InnerShadowModel ReadInnerShadow(XmlReader reader)
        {
            InnerShadowModel item = new InnerShadowModel();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    // blurRad and dist are parsed as long and dir as int; the shadow's colour
                    // comes from the child elements read below.
                    case "blurRad":
                        item.p = reader.ReadContentAsLong();
                        break;
                    case "dist":
                        item.q = reader.ReadContentAsLong();
                        break;
                    case "dir":
                        item.r = reader.ReadContentAsInt();
                        break;
                }
            }
            reader.MoveToElement();

            if(reader.IsEmptyElement)
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        case "scrgbClr":
                            item.j = ReadRgbColor(reader);
                            break;
                        case "srgbClr":
                            item.k = ReadExtendedColor(reader);
                            break;
                        case "hslClr":
                            item.l = ReadHslColor(reader);
                            break;
                        case "sysClr":
                            item.m = ReadSystemColor(reader);
                            break;
                        case "schemeClr":
                            item.n = ReadPresetColor(reader);
                            break;
                        case "prstClr":
                            item.o = ReadColorTransform2(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        public static LuminanceEffect ReadLuminanceEffect(XmlReader reader)
        {
            LuminanceEffect item = new LuminanceEffect();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "bright":
                        item.c = ReadPercentageValue(reader);
                        break;
                    case "contrast":
                        item.d = ReadPercentageValue(reader);
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        public static OuterShadowModel ReadOuterShadow(XmlReader reader)
        {
            OuterShadowModel item = new OuterShadowModel();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    // Unlike ReadInnerShadow, blurRad and dist are parsed as int here, so values
                    // beyond Int32 range throw. sx and sy keep the whole ReadPercentageValue
                    // result, and kx and ky are plain ints.
                    case "blurRad":
                        item.v = reader.ReadContentAsInt();
                        break;
                    case "dist":
                        item.w = reader.ReadContentAsInt();
                        break;
                    case "dir":
                        item.x = reader.ReadContentAsInt();
                        break;
                    case "sx":
                        item.y = ReadPercentageValue(reader);
                        break;
                    case "sy":
                        item.z = ReadPercentageValue(reader);
                        break;
                    case "kx":
                        item.aa = reader.ReadContentAsInt();
                        break;
                    case "ky":
                        item.ab = reader.ReadContentAsInt();
                        break;
                    case "algn":
                        // algn must match a RectAlignment member name exactly.
                        item.ac = (RectAlignment)Enum.Parse(typeof(RectAlignment), reader.ReadContentAsString());
                        break;
                    case "rotWithShape":
                        // Accepts true, false, 1 or 0, as with grow in ReadGrowEffect.
                        item.ad = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();

            if(reader.IsEmptyElement)
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        case "scrgbClr":
                            item.p = ReadRgbColor(reader);
                            break;
                        case "srgbClr":
                            item.q = ReadExtendedColor(reader);
                            break;
                        case "hslClr":
                            item.r = ReadHslColor(reader);
                            break;
                        case "sysClr":
                            item.s = ReadSystemColor(reader);
                            break;
                        case "schemeClr":
                            item.t = ReadPresetColor(reader);
                            break;
                        case "prstClr":
                            item.u = ReadColorTransform2(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        public static PresetShadowModel ReadPresetShadow(XmlReader reader)
        {
            PresetShadowModel item = new PresetShadowModel();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    // prst must name a ShadowPreset member; dist is long and dir int, the same
                    // types ReadInnerShadow uses for those names.
                    case "prst":
                        item.p = (ShadowPreset)Enum.Parse(typeof(ShadowPreset), reader.ReadContentAsString());
                        break;
                    case "dist":
                        item.q = reader.ReadContentAsLong();
                        break;
                    case "dir":
                        item.r = reader.ReadContentAsInt();
                        break;
                }
            }
            reader.MoveToElement();

            if(reader.IsEmptyElement)
            {
                return item;
            }

            int depth0 = reader.Depth;
            bool skipNext = false;
            while (skipNext || reader.Read())
            {
                skipNext = false;
                if (reader.Depth <= depth0)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch(reader.LocalName)
                    {
                        case "scrgbClr":
                            item.j = ReadRgbColor(reader);
                            break;
                        case "srgbClr":
                            item.k = ReadExtendedColor(reader);
                            break;
                        case "hslClr":
                            item.l = ReadHslColor(reader);
                            break;
                        case "sysClr":
                            item.m = ReadSystemColor(reader);
                            break;
                        case "schemeClr":
                            item.n = ReadPresetColor(reader);
                            break;
                        case "prstClr":
                            item.o = ReadColorTransform2(reader);
                            break;
                    }
                }
                if (reader.Depth <= depth0)
                {
                    break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Reads fourteen attributes and no children, leaving the reader on the start tag, so any
        /// content is walked by the caller.
        /// </summary>
        public static GradientFillEffect ReadGradientEffect(XmlReader reader)
        {
            GradientFillEffect item = new GradientFillEffect();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "blurRad":
                        item.o = reader.ReadContentAsLong();
                        break;
                    // stA, stPos, endA, endPos, sx and sy each keep one member of the
                    // ReadPercentageValue result, unlike ReadOuterShadow, which stores the whole
                    // result for sx and sy.
                    case "stA":
                        item.p = ReadPercentageValue(reader).b;
                        break;
                    case "stPos":
                        item.q = ReadPercentageValue(reader).b;
                        break;
                    case "endA":
                        item.r = ReadPercentageValue(reader).b;
                        break;
                    case "endPos":
                        item.s = ReadPercentageValue(reader).b;
                        break;
                    case "dist":
                        item.t = reader.ReadContentAsLong();
                        break;
                    case "dir":
                        item.u = reader.ReadContentAsInt();
                        break;
                    case "fadeDir":
                        // fadeDir is parsed as int, like dir.
                        item.v = reader.ReadContentAsInt();
                        break;
                    case "sx":
                        item.w = ReadPercentageValue(reader).b;
                        break;
                    case "sy":
                        item.x = ReadPercentageValue(reader).b;
                        break;
                    case "kx":
                        item.y = reader.ReadContentAsInt();
                        break;
                    case "ky":
                        item.z = reader.ReadContentAsInt();
                        break;
                    case "algn":
                        item.aa = (RectAlignment)Enum.Parse(typeof(RectAlignment), reader.ReadContentAsString());
                        break;
                    case "rotWithShape":
                        item.ab = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// tx and ty both go through ReadPercentageValue, with one member of each result kept; the
        /// reader stays on the start tag.
        /// </summary>
        public static OffsetEffect ReadTranslation(XmlReader reader)
        {
            OffsetEffect item = new OffsetEffect();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "tx":
                        item.c = ReadPercentageValue(reader).b;
                        break;
                    case "ty":
                        item.d = ReadPercentageValue(reader).b;
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }

        /// <summary>
        /// Same code as ReadRadius: rad is parsed as long into a new RadiusValue, and other
        /// attributes and any content are left alone.
        /// </summary>
        public static RadiusValue ReadRoundCorner(XmlReader reader)
        {
            RadiusValue item = new RadiusValue();
            if(reader.IsEmptyElement && !reader.HasAttributes)
            {
                return item;
            }

            while (reader.MoveToNextAttribute())
            {
                switch(reader.LocalName)
                {
                    case "rad":
                        item.b = reader.ReadContentAsLong();
                        break;
                }
            }
            reader.MoveToElement();

            return item;
        }
    }
}
