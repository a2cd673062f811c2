/*
 * Builds chart drawing model objects from XML by walking an XmlReader that the caller has
 * positioned on an element's start tag. Each reader method creates an empty model object and
 * copies recognized attributes into it. It then returns to the element node and, unless the
 * element is empty, reads forward until the depth falls back to that of the start tag, handing
 * each recognized child element to another reader method here. These nested calls consume their
 * child and the calling loop's next Read moves on, so the methods compose into a recursive descent
 * over the chart markup. Unknown attributes and elements are ignored, while malformed numeric,
 * boolean or enum text makes the XmlReader or parse call throw.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Xml;
    using GrapeCity.Documents.Excel.Drawing.OOModels;

    /// <summary>
    /// XMLからオブジェクトを作成するメソッドセットです
    /// </summary>
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// Expects the reader on the element's start tag. The val attribute goes through
        /// Enum.Parse, which matches member names case-sensitively, also accepts a numeric string,
        /// and throws ArgumentException for any other text. Each child kind is appended to its own
        /// list. Repeated children of one kind therefore keep their document order, but the order
        /// between kinds is not kept: a lumMod before a lumOff and a lumOff before a lumMod give
        /// the same result.
        /// </summary>
        public static ColorTransforms ReadColorTransform2(XmlReader reader)
        {
            var transforms = new ColorTransforms();

            // An empty element with no attributes has nothing to read; an empty element that does
            // carry attributes still goes through the attribute loop below.
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return transforms;

            // When MoveToNextAttribute returns false the reader stays on the last attribute it
            // visited (or on the element if there were none), which is why MoveToElement has to
            // follow.
            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "val")
                {
                    transforms.bg = (ColorValueKind)Enum.Parse(typeof(ColorValueKind), reader.ReadContentAsString());
                }
            }
            // Returning to the element node must come before both the IsEmptyElement test and the
            // depth capture. On an attribute, IsEmptyElement is false and Depth is one greater
            // than the element's. For an element at depth 3, the attribute is at 4, and a child at
            // 4 would fail the Depth > depth test, ending the loop at the first child.
            reader.MoveToElement();

            // Checked a second time because the first check lets empty elements with attributes
            // through; those have no children to read and stop here.
            if (reader.IsEmptyElement)
                return transforms;

            // Children are at depth + 1 and deeper; the loop ends on the first node back at this
            // depth, which for well-formed input is this element's end tag, or when Read returns
            // false at end of input.
            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                // Every element below the start tag reaches this switch, not only direct children.
                // An element with an unlisted name is not skipped as a unit: the loop steps
                // through its descendants one node at a time and matches them against the same
                // names.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "tint":
                            transforms.TintSequence.Add(ReadFactorTransform(reader));
                            break;
                        case "shade":
                            transforms.ShadeSequence.Add(ReadFactorTransform(reader));
                            break;
                        case "comp":
                            transforms.CompSequence.Add(ReadComposeTransform(reader));
                            break;
                        case "inv":
                            transforms.InvSequence.Add(ReadInverseTransform(reader));
                            break;
                        case "gray":
                            transforms.GraySequence.Add(ReadGrayscaleTransform(reader));
                            break;
                        case "alpha":
                            transforms.AlphaSequence.Add(ReadFactorTransform(reader));
                            break;
                        case "alphaMod":
                            transforms.AlphaModSequence.Add(ReadModulateTransform(reader));
                            break;
                        case "alphaOff":
                            transforms.AlphaOffSequence.Add(ReadOffsetTransform(reader));
                            break;
                        case "hue":
                            transforms.HueSequence.Add(ReadHueValue(reader));
                            break;
                        case "hueMod":
                            transforms.HueModSequence.Add(ReadModulateTransform(reader));
                            break;
                        case "hueOff":
                            transforms.HueOffSequence.Add(ReadHueOffsetValue(reader));
                            break;
                        case "sat":
                            transforms.SatSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "satMod":
                            transforms.SatModSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "satOff":
                            transforms.SatOffSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "lum":
                            transforms.LumSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "lumMod":
                            transforms.LumModSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "lumOff":
                            transforms.LumOffSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "red":
                            transforms.RedSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "redMod":
                            transforms.RedModSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "redOff":
                            transforms.RedOffSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "green":
                            transforms.GreenSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "greenMod":
                            transforms.GreenModSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "greenOff":
                            transforms.GreenOffSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "blue":
                            transforms.BlueSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "blueMod":
                            transforms.BlueModSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "blueOff":
                            transforms.BlueOffSequence.Add(ReadPercentageTransform(reader));
                            break;
                        case "gamma":
                            transforms.GammaSequence.Add(ReadGammaTransform(reader));
                            break;
                        case "invGamma":
                            transforms.InvGammaSequence.Add(ReadCustomColorTransform(reader));
                            break;
                    }
                }
            }
            // After the loop the reader is on an end tag or at end of input rather than on an
            // attribute, so this call leaves the position unchanged and the caller's next Read
            // continues with the following sibling.
            reader.MoveToElement();

            return transforms;
        }

        /// <summary>
        /// Matches only ext elements and passes the list itself to ReadExtension instead of taking
        /// an item back from it, so the returned list is the same instance created here.
        /// </summary>
        public static ExtensionList ReadExtensionList(XmlReader reader)
        {
            var extensionList = new ExtensionList();

            // No attributes are read, so only IsEmptyElement decides the early return; an empty
            // extLst yields an empty list object rather than null.
            if (reader.IsEmptyElement)
                return extensionList;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ext")
                {
                    ReadExtension(reader, extensionList);
                }
            }
            reader.MoveToElement();

            return extensionList;
        }

        /// <summary>
        /// The sx and sy children are read by ReadLongCountPair into c and d. A repeated sx or sy
        /// replaces the earlier value, and a missing one leaves its field at the default.
        /// </summary>
        public static ScaleSkew ReadScaleSkew(XmlReader reader)
        {
            var scale = new ScaleSkew();

            if (reader.IsEmptyElement)
                return scale;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "sx":
                            scale.c = ReadLongCountPair(reader);
                            break;
                        case "sy":
                            scale.d = ReadLongCountPair(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return scale;
        }

        /// <summary>
        /// rot is parsed by XML Schema rules as a 32-bit int, and flipH and flipV as xs:boolean,
        /// which accepts true, false, 1 and 0; other text throws. The off and ext children fill f
        /// and g.
        /// </summary>
        public static Transform2D ReadTransform2D(XmlReader reader)
        {
            var xfrm = new Transform2D();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return xfrm;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "rot":
                        xfrm.h = reader.ReadContentAsInt();
                        break;
                    case "flipH":
                        xfrm.i = reader.ReadContentAsBoolean();
                        break;
                    case "flipV":
                        xfrm.j = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return xfrm;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "off":
                            xfrm.f = ReadPointOffset(reader);
                            break;
                        case "ext":
                            xfrm.g = ReadSizeExtent(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return xfrm;
        }

        /// <summary>
        /// Same walk as ReadTransform2D with two more children. chOff and chExt use the same point
        /// and size readers as off and ext, so the object holds two offset/extent pairs, one in h
        /// and i and the other in j and k.
        /// </summary>
        public static GroupTransform2D ReadGroupTransform2D(XmlReader reader)
        {
            var xfrm = new GroupTransform2D();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return xfrm;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "rot":
                        xfrm.l = reader.ReadContentAsInt();
                        break;
                    case "flipH":
                        xfrm.m = reader.ReadContentAsBoolean();
                        break;
                    case "flipV":
                        xfrm.n = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return xfrm;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "off":
                            xfrm.h = ReadPointOffset(reader);
                            break;
                        case "ext":
                            xfrm.i = ReadSizeExtent(reader);
                            break;
                        case "chOff":
                            xfrm.j = ReadPointOffset(reader);
                            break;
                        case "chExt":
                            xfrm.k = ReadSizeExtent(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return xfrm;
        }

        /// <summary>
        /// Reads attributes only: x, y and z are parsed as 64-bit integers. The reader is returned
        /// to the start tag without reading any child nodes, so for a non-empty element those nodes
        /// are left to the caller's loop. Absent attributes leave their fields at the default.
        /// </summary>
        public static Point3D ReadPoint3D(XmlReader reader)
        {
            var point = new Point3D();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return point;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "x":
                        point.d = reader.ReadContentAsLong();
                        break;
                    case "y":
                        point.e = reader.ReadContentAsLong();
                        break;
                    case "z":
                        point.f = reader.ReadContentAsLong();
                        break;
                }
            }
            reader.MoveToElement();

            return point;
        }

        /// <summary>
        /// Same attribute-only pattern as ReadPoint3D for dx, dy and dz; for example dx="-500"
        /// alone gives d = -500 and leaves e and f untouched.
        /// </summary>
        public static Vector3D ReadVector3D(XmlReader reader)
        {
            var vector = new Vector3D();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return vector;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "dx":
                        vector.d = reader.ReadContentAsLong();
                        break;
                    case "dy":
                        vector.e = reader.ReadContentAsLong();
                        break;
                    case "dz":
                        vector.f = reader.ReadContentAsLong();
                        break;
                }
            }
            reader.MoveToElement();

            return vector;
        }

        /// <summary>
        /// lat, lon and rev are read as 32-bit ints; text outside that range throws rather than
        /// wrapping, and attributes that are absent keep their defaults.
        /// </summary>
        public static CameraRotation ReadCameraRotation(XmlReader reader)
        {
            var rotation = new CameraRotation();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return rotation;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "lat":
                        rotation.d = reader.ReadContentAsInt();
                        break;
                    case "lon":
                        rotation.e = reader.ReadContentAsInt();
                        break;
                    case "rev":
                        rotation.f = reader.ReadContentAsInt();
                        break;
                }
            }
            reader.MoveToElement();

            return rotation;
        }

        /// <summary>
        /// ReadPercentageValue is called while the reader sits on the l, t, r or b attribute node,
        /// so it works on that attribute's content; any of the four not present keeps the
        /// Rectangle2 default.
        /// </summary>
        public static Rectangle2 ReadRectangle(XmlReader reader)
        {
            var rect = new Rectangle2();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return rect;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "l":
                        rect.f = ReadPercentageValue(reader);
                        break;
                    case "t":
                        rect.g = ReadPercentageValue(reader);
                        break;
                    case "r":
                        rect.h = ReadPercentageValue(reader);
                        break;
                    case "b":
                        rect.i = ReadPercentageValue(reader);
                        break;
                }
            }
            reader.MoveToElement();

            return rect;
        }

        /// <summary>
        /// Each color kind writes its own field. An element holding two different color kinds sets
        /// two fields, a repeated kind keeps only the last one read, and an empty element returns a
        /// ColorChoice with every field at its default.
        /// </summary>
        public static ColorChoice ReadColorChoice(XmlReader reader)
        {
            var color = new ColorChoice();

            if (reader.IsEmptyElement)
                return color;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "scrgbClr":
                            color.afp = ReadRgbColor(reader);
                            break;
                        case "srgbClr":
                            color.afq = ReadExtendedColor(reader);
                            break;
                        case "hslClr":
                            color.afr = ReadHslColor(reader);
                            break;
                        case "sysClr":
                            color.afs = ReadSystemColor(reader);
                            break;
                        case "schemeClr":
                            color.aft = ReadPresetColor(reader);
                            break;
                        case "prstClr":
                            color.afu = ReadColorTransform2(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return color;
        }

        /// <summary>
        /// Unlike ReadColorChoice, every color child is kept, each kind appended to its own list.
        /// For scrgbClr, srgbClr, scrgbClr in that order, g gets two entries and h one, and nothing
        /// records that the srgbClr came between the other two.
        /// </summary>
        public static ColorChoiceList ReadColorChoiceList(XmlReader reader)
        {
            var colors = new ColorChoiceList();

            if (reader.IsEmptyElement)
                return colors;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "scrgbClr":
                            colors.g.Add(ReadRgbColor(reader));
                            break;
                        case "srgbClr":
                            colors.h.Add(ReadExtendedColor(reader));
                            break;
                        case "hslClr":
                            colors.i.Add(ReadHslColor(reader));
                            break;
                        case "sysClr":
                            colors.j.Add(ReadSystemColor(reader));
                            break;
                        case "schemeClr":
                            colors.k.Add(ReadPresetColor(reader));
                            break;
                        case "prstClr":
                            colors.l.Add(ReadColorTransform2(reader));
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return colors;
        }

        /// <summary>
        /// Attribute-only reader; embed and name are stored as the raw attribute text, and builtIn
        /// is parsed as xs:boolean.
        /// </summary>
        public static NamedEmbedding ReadNamedEmbedding(XmlReader reader)
        {
            var embedding = new NamedEmbedding();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return embedding;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "embed":
                        embedding.d = reader.ReadContentAsString();
                        break;
                    case "name":
                        embedding.e = reader.ReadContentAsString();
                        break;
                    case "builtIn":
                        embedding.f = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();

            return embedding;
        }

        /// <summary>
        /// Reads up to eight attributes, storing the string ones verbatim with no checks on their
        /// content, then reads the snd and extLst children. For either child, a later occurrence
        /// replaces an earlier one.
        /// </summary>
        public static Hyperlink2 ReadHyperlink(XmlReader reader)
        {
            var link = new Hyperlink2();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return link;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "id":
                        link.Id = reader.ReadContentAsString();
                        break;
                    case "invalidUrl":
                        link.o = reader.ReadContentAsString();
                        break;
                    case "action":
                        link.p = reader.ReadContentAsString();
                        break;
                    case "tgtFrame":
                        link.q = reader.ReadContentAsString();
                        break;
                    case "tooltip":
                        link.r = reader.ReadContentAsString();
                        break;
                    case "history":
                        link.s = reader.ReadContentAsBoolean();
                        break;
                    case "highlightClick":
                        link.t = reader.ReadContentAsBoolean();
                        break;
                    case "endSnd":
                        link.u = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return link;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "snd":
                            link.l = ReadNamedEmbedding(reader);
                            break;
                        case "extLst":
                            link.m = ReadExtensionList(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return link;
        }

        /// <summary>
        /// val is parsed as xs:boolean: "1" or "true" give true, "0" or "false" give false, and
        /// other text throws. Without val, c keeps its default.
        /// </summary>
        public static BooleanValue ReadBooleanValue(XmlReader reader)
        {
            var value = new BooleanValue();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return value;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "val")
                {
                    value.c = reader.ReadContentAsBoolean();
                }
            }
            reader.MoveToElement();

            return value;
        }

        /// <summary>
        /// ReadContentAsDouble follows XML Schema lexical rules rather than the current culture.
        /// "1.5" parses the same everywhere, and "INF", "-INF" and "NaN" are accepted.
        /// </summary>
        public static DoubleValue ReadDoubleValue(XmlReader reader)
        {
            var value = new DoubleValue();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return value;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "val")
                {
                    value.b = reader.ReadContentAsDouble();
                }
            }
            reader.MoveToElement();

            return value;
        }

        /// <summary>
        /// uint.Parse uses the current culture's number format and throws for non-numeric text and
        /// for values outside 0 to 4294967295; for example val="-1" throws OverflowException.
        /// </summary>
        public static UnsignedIntValue ReadUnsignedIntValue(XmlReader reader)
        {
            var value = new UnsignedIntValue();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return value;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "val")
                {
                    value.b = uint.Parse(reader.ReadContentAsString());
                }
            }
            reader.MoveToElement();

            return value;
        }

        /// <summary>
        /// Reads the text as a signed int and then casts it. In an unchecked context, val="-1"
        /// becomes 4294967295. Values above 2147483647 throw in ReadContentAsInt even though they
        /// would fit a uint.
        /// </summary>
        public static IndexedItem ReadIntValue(XmlReader reader)
        {
            var value = new IndexedItem();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return value;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "val")
                {
                    value.b = (uint)reader.ReadContentAsInt();
                }
            }
            reader.MoveToElement();

            return value;
        }

        /// <summary>
        /// Returns the text of the first val attribute without building a model object, or null
        /// when the element has no attributes or none of them is named val.
        /// </summary>
        public static string ReadStringValue(XmlReader reader)
        {
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return null;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "val")
                {
                    return reader.ReadContentAsString();
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the id attribute, not val, into b; an element without id gives an IdValue with b
        /// at its default.
        /// </summary>
        public static IdValue ReadIdValue(XmlReader reader)
        {
            var value = new IdValue();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return value;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "id")
                {
                    value.b = reader.ReadContentAsString();
                }
            }
            reader.MoveToElement();

            return value;
        }

        /// <summary>
        /// uri is stored as text. invertSolidFillFmt, datalabelsRange and dataDisplayOptions16 all
        /// assign g through different readers, so if several appear, g holds whichever was read
        /// last. pivotOptions and pivotOptions16 fill properties of their own.
        /// </summary>
        public static ExtensionItem ReadExtensionItem(XmlReader reader)
        {
            var ext = new ExtensionItem();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return ext;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "uri":
                        ext.h = reader.ReadContentAsString();
                        break;
                    case "showDataLabelsRange":
                        // The attribute form is wrapped in a new BooleanValue with c set, the same
                        // shape ReadBooleanValue builds from a val attribute.
                        ext.f = new BooleanValue { c = reader.ReadContentAsBoolean() };
                        break;
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return ext;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "invertSolidFillFmt":
                            ext.g = ParseShapePropertiesHolder(reader);
                            break;
                        case "datalabelsRange":
                            ext.g = ReadDataLabelRangeCache(reader);
                            break;
                        case "pivotOptions":
                            ext.PivotOptions = ReadPivotDropZones(reader);
                            break;
                        case "pivotOptions16":
                            ext.PivotOptions16 = ReadPivotFieldOptions(reader);
                            break;
                        case "dataDisplayOptions16":
                            ext.g = ReadPivotDisplayOptions(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return ext;
        }

        /// <summary>
        /// Besides collecting ext items in document order, parses the text of a dumy child as
        /// xs:boolean into d.
        /// </summary>
        public static ExtensionListWithFlag ReadExtensionListWithFlag(XmlReader reader)
        {
            var extensionList = new ExtensionListWithFlag();

            if (reader.IsEmptyElement)
                return extensionList;

            var depth = reader.Depth;
            // ReadElementContentAsBoolean consumes the whole dumy element including its end tag
            // and leaves the reader on the next node. skipRead makes the next pass test that node
            // instead of calling Read, which would step over it. With <dumy>1</dumy><ext/>, the
            // reader already sits on ext after the flag is read, and without skipRead that ext
            // would be missed.
            var skipRead = false;
            // If the node after a content read is this element's own end tag, its depth equals
            // depth and the loop ends there without an extra Read.
            while ((skipRead || reader.Read()) && reader.Depth > depth)
            {
                // Reset on every pass, so only the node right after a content read is examined
                // without calling Read.
                skipRead = false;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "ext":
                            extensionList.c.Add(ReadExtensionItem(reader));
                            break;
                        case "dumy":
                            extensionList.d = reader.ReadElementContentAsBoolean();
                            skipRead = true;
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return extensionList;
        }

        /// <summary>
        /// idx goes through uint.Parse (current culture; throws for negative or non-numeric text)
        /// and formatCode is kept verbatim. The text of a v child goes to d, and a later v replaces
        /// an earlier one.
        /// </summary>
        public static CachedValue ReadCachedValue(XmlReader reader)
        {
            var point = new CachedValue();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return point;

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "idx":
                        point.e = uint.Parse(reader.ReadContentAsString());
                        break;
                    case "formatCode":
                        point.f = reader.ReadContentAsString();
                        break;
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return point;

            var depth = reader.Depth;
            // Same skip pattern as ReadExtensionListWithFlag, because ReadElementContentAsString
            // leaves the reader past v's end tag.
            var skipRead = false;
            while ((skipRead || reader.Read()) && reader.Depth > depth)
            {
                skipRead = false;
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "v")
                {
                    point.d = reader.ReadElementContentAsString();
                    skipRead = true;
                }
            }
            reader.MoveToElement();

            return point;
        }

        /// <summary>
        /// Collects the formatCode text, ptCount, every pt in document order and an optional
        /// extLst. ptCount is stored as read and not compared with the number of pt children, so
        /// ptCount 3 with two pt elements yields a count of 3 and a list of 2.
        /// </summary>
        public static NumberCache ReadNumberCache(XmlReader reader)
        {
            var cache = new NumberCache();

            if (reader.IsEmptyElement)
                return cache;

            var depth = reader.Depth;
            var skipRead = false;
            while ((skipRead || reader.Read()) && reader.Depth > depth)
            {
                skipRead = false;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "formatCode":
                            // Here formatCode is a child element rather than the attribute of that
                            // name on pt, so it is read as element content and needs skipRead to
                            // avoid losing the following sibling.
                            cache.e = reader.ReadElementContentAsString();
                            skipRead = true;
                            break;
                        case "ptCount":
                            cache.f = ReadUnsignedIntValue(reader);
                            break;
                        case "pt":
                            cache.g.Add(ReadCachedValue(reader));
                            break;
                        case "extLst":
                            cache.h = ReadExtensionListWithFlag(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return cache;
        }

        /// <summary>
        /// The f child holds the formula text, read as element content with the skip pattern,
        /// followed by the numCache and an optional extLst.
        /// </summary>
        public static NumberReference ReadNumberReference(XmlReader reader)
        {
            var reference = new NumberReference();

            if (reader.IsEmptyElement)
                return reference;

            var depth = reader.Depth;
            var skipRead = false;
            while ((skipRead || reader.Read()) && reader.Depth > depth)
            {
                skipRead = false;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "f":
                            reference.e = reader.ReadElementContentAsString();
                            skipRead = true;
                            break;
                        case "numCache":
                            reference.g = ReadNumberCache(reader);
                            break;
                        case "extLst":
                            reference.h = ReadExtensionListWithFlag(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return reference;
        }

        /// <summary>
        /// numRef fills c and numLit fills d, with numLit read by ReadNumberCache so a literal has
        /// the same structure as a cache. If both appear, both fields are set.
        /// </summary>
        public static NumberSource ReadNumberSource(XmlReader reader)
        {
            var source = new NumberSource();

            if (reader.IsEmptyElement)
                return source;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "numRef":
                            source.c = ReadNumberReference(reader);
                            break;
                        case "numLit":
                            source.d = ReadNumberCache(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return source;
        }

        /// <summary>
        /// Same shape as ReadCachedValue without formatCode: idx comes from an attribute via
        /// uint.Parse and the value from the text of a v child.
        /// </summary>
        public static StringPoint ReadStringPoint(XmlReader reader)
        {
            var point = new StringPoint();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return point;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "idx")
                {
                    point.d = uint.Parse(reader.ReadContentAsString());
                }
            }
            reader.MoveToElement();

            if (reader.IsEmptyElement)
                return point;

            var depth = reader.Depth;
            var skipRead = false;
            while ((skipRead || reader.Read()) && reader.Depth > depth)
            {
                skipRead = false;
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "v")
                {
                    point.c = reader.ReadElementContentAsString();
                    skipRead = true;
                }
            }
            reader.MoveToElement();

            return point;
        }

        /// <summary>
        /// No element-content reads happen directly in this loop, so it uses the plain Read loop
        /// without skipRead. pt entries are appended in document order, each keeping its own idx,
        /// so gaps in idx stay as they are.
        /// </summary>
        public static Drawing.OOModels.StringCache ReadStringCache(XmlReader reader)
        {
            var cache = new Drawing.OOModels.StringCache();

            if (reader.IsEmptyElement)
                return cache;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "ptCount":
                            cache.d = ReadUnsignedIntValue(reader);
                            break;
                        case "pt":
                            cache.e.Add(ReadStringPoint(reader));
                            break;
                        case "extLst":
                            cache.f = ReadExtensionListWithFlag(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return cache;
        }

        /// <summary>
        /// Mirrors ReadNumberReference, with strCache in place of numCache and the formula text
        /// again read with the skip pattern.
        /// </summary>
        public static StringReference ReadStringReference(XmlReader reader)
        {
            var reference = new StringReference();

            if (reader.IsEmptyElement)
                return reference;

            var depth = reader.Depth;
            var skipRead = false;
            while ((skipRead || reader.Read()) && reader.Depth > depth)
            {
                skipRead = false;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "f":
                            reference.d = reader.ReadElementContentAsString();
                            skipRead = true;
                            break;
                        case "strCache":
                            reference.e = ReadStringCache(reader);
                            break;
                        case "extLst":
                            reference.f = ReadExtensionListWithFlag(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return reference;
        }

        /// <summary>
        /// strRef, rich and txData each fill a separate field, and a later occurrence replaces an
        /// earlier one. txData is handed to ChartDataHelper.ReadTextData rather than to a reader in
        /// this class.
        /// </summary>
        public static SeriesText ReadSeriesText(XmlReader reader)
        {
            var text = new SeriesText();

            if (reader.IsEmptyElement)
                return text;

            var depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "strRef":
                            text.d = ReadStringReference(reader);
                            break;
                        case "rich":
                            text.e = ReadTextBody(reader);
                            break;
                        case "txData":
                            text.f = ChartDataHelper.ReadTextData(reader);
                            break;
                    }
                }
            }
            reader.MoveToElement();

            return text;
        }

        /// <summary>
        /// Unlike ReadStringValue, this always returns a LanguageValue and moves the reader back to
        /// the element node; when val is absent, b keeps its default.
        /// </summary>
        public static LanguageValue ReadStringValueElement(XmlReader reader)
        {
            var value = new LanguageValue();

            if (reader.IsEmptyElement && !reader.HasAttributes)
                return value;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "val")
                {
                    value.b = reader.ReadContentAsString();
                }
            }
            reader.MoveToElement();

            return value;
        }
    }
}
