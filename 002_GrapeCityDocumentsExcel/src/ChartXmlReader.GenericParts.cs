/*
 * Turns chart and drawing XML, read through one forward-only XmlReader, into model objects:
 * extension entries, integer and percentage values, transforms, offset and size pairs, and five
 * kinds of color. Each reader is called while the shared cursor sits on the element it should
 * parse; ReadPercentageValue is the exception and is called while the cursor is on an attribute. A
 * reader first walks the attributes, then calls MoveToElement so that emptiness and depth describe
 * the element and not its last attribute. Readers that take children note the element's depth,
 * read forward, and pass each child element by local name to a smaller reader, stopping once depth
 * returns to the starting level. Because every reader moves the same cursor, each one must leave
 * it on its own element or on that element's end tag, so the caller's loop resumes in the right
 * place.
 */
using System;
using System.Xml;

using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel;

internal partial class ChartXmlReader
{
    /// <summary>
    /// Appends exactly one entry to model.b on every path that returns normally. The uri attribute
    /// selects the concrete subclass, and the child elements then fill that subclass's properties
    /// through the dedicated readers below.
    /// </summary>
    public static void ReadExtension(XmlReader reader, ExtensionList model)
    {
        // Stays empty when there is no uri attribute, so the final else branch produces a plain
        // BlipFillItem whose d is then set to "".
        var URI = "";
        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        // An element such as <ext/> with nothing on it still yields an entry, but d is never
        // assigned because the method returns before the uri is applied.
        if (isEmpty && !hasAttributes)
        {
            model.b.Add(new BlipFillItem());
            return;
        }
        // Matching is on LocalName, so a prefix on the attribute makes no difference; attributes
        // other than uri are passed over.
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "uri":
                    URI = reader.ReadContentAsString();
                    break;
            }
        }
        // Moves back from the last attribute to the element, because IsEmptyElement and Depth
        // below report on the current node and would be wrong on an attribute.
        reader.MoveToElement();
        BlipFillItem effect = null;
        // Each known uri is compared ordinally while ignoring case, so a lowercase spelling of the
        // same uri selects the same subclass.
        if (String.Equals(URI, "{31F19639-BCED-4A60-ADC4-E9642A236FB7}", StringComparison.OrdinalIgnoreCase))
        {
            effect = new AltTextExtension();
        }
        else if (String.Equals(URI, "{E45631CC-5BF2-4C18-A39C-3461C7D3F71A}", StringComparison.OrdinalIgnoreCase))
        {
            effect = new HiddenShape3DExtension();
        }
        else if (String.Equals(URI, "{909E8E84-426E-40DD-AFC4-6F175D3DCCD1}", StringComparison.OrdinalIgnoreCase))
        {
            effect = new Drawing.HiddenFillExtension();
        }
        else if (String.Equals(URI, "{91240B29-F687-4F45-9708-019B960494DF}", StringComparison.OrdinalIgnoreCase))
        {
            effect = new HiddenLineExtension();
        }
        else if (String.Equals(URI, "{84589F7E-364E-4C9E-8A38-B11213B215E9}", StringComparison.OrdinalIgnoreCase))
        {
            effect = new CameraToolExtension();
        }
        else if (String.Equals(URI, "{FF2B5EF4-FFF2-40B4-BE49-F238E27FC236}", StringComparison.OrdinalIgnoreCase))
        {
            effect = new CreationIdExtension();
        }
        else if (String.Equals(URI, "{C183D7F6-B498-43B3-948B-1728B52AA6E4}", StringComparison.OrdinalIgnoreCase))
        {
            effect = new DecorativeExtension();
        }
        else if (String.Equals(URI, "{63B3BB69-23CF-44E3-9099-C40C66FF867C}", StringComparison.OrdinalIgnoreCase))
        {
            effect = new ClientMacroObject();
        }
        else if (String.Equals(URI, "{96DAC541-7B7A-43D3-8B79-37D633B846F1}", StringComparison.OrdinalIgnoreCase))
        {
            // This comparison ignores case, like the ones above.
            effect = new SvgBlipExtension();
        }
        else
        {
            // An unrecognised uri falls back to the base type, so the extension is kept in the
            // list rather than dropped.
            effect = new BlipFillItem();
        }
        // The uri text is stored on every entry that reaches this point, including entries with an
        // unrecognised uri.
        effect.d = URI;
        reader.MoveToElement();
        // A self-closing extension has no children to read, so it is added with only its uri.
        if (reader.IsEmptyElement)
        {
            model.b.Add(effect);
            return;
        }
        else
        {
            // The extension's own depth is the stop mark: its end tag sits at this depth, and any
            // node at this depth or shallower ends the loop.
            var depth = reader.Depth;
            var bFromRecursionTrue_ = false;
            // Each pass reads one node forward in document order.
            while (bFromRecursionTrue_ || reader.Read())
            {
                bFromRecursionTrue_ = false;
                // Reaching the start depth means the extension's closing tag has just been read,
                // so nothing belonging to the parent is consumed.
                if (reader.Depth <= depth)
                {
                    break;
                }
                // Text, whitespace and end tags inside the extension are passed over; only element
                // nodes are dispatched.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Each child name belongs to the subclass chosen from the uri, and its value
                    // comes from a dedicated reader; for example, hiddenFill is read through
                    // ReadFillProperties. Child names that are not listed are passed over.
                    switch (reader.LocalName)
                    {
                        case "hiddenScene3d":
                            ((AltTextExtension)effect).Scene3D = ReadScene3D(reader);
                            break;
                        case "hiddenSp3d":
                            ((HiddenShape3DExtension)effect).Shape3D = ReadShape3D(reader);
                            break;
                        case "hiddenFill":
                            ((Drawing.HiddenFillExtension)effect).a = ReadFillProperties(reader);
                            break;
                        case "hiddenLine":
                            ((HiddenLineExtension)effect).HiddenLine = ReadLineProperties(reader);
                            break;
                        case "cameraTool":
                            ((CameraToolExtension)effect).CameraTool = ReadCellShapeRange(reader);
                            break;
                        case "creationId":
                            ((CreationIdExtension)effect).CreationId = ReadShapeIdentifier(reader);
                            break;
                        case "decorative":
                            ((DecorativeExtension)effect).Decorative = ReadBooleanFlag(reader);
                            break;
                        // Unlike the other cases, compatExt fills the existing object in place
                        // through ReadCompatSpid instead of assigning a returned value.
                        case "compatExt":
                            var compatExt = ((ClientMacroObject)effect);
                            ReadCompatSpid(reader, compatExt);
                            break;
                        // Stores the embed attribute's text as EmbedId; an svgBlip element with no
                        // attributes leaves EmbedId as an empty string.
                        case "svgBlip":
                            {
                                var svgBlip = ((SvgBlipExtension)effect);
                                svgBlip.EmbedId = ReadEmbedId(reader);
                                break;
                            }
                    }
                }
                // A child reader may have moved the cursor, so depth is checked again to stop here
                // rather than read past the extension's end tag.
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
        }
        // Makes sure the cursor is not left on an attribute when control returns to the caller's
        // loop.
        reader.MoveToElement();
        // The entry is added only after all of its children are read, so it is complete when it
        // enters the list.
        model.b.Add(effect);
    }

    /// <summary>
    /// Returns the text of the embed attribute, or string.Empty when it is absent. Matching on
    /// LocalName means a prefixed form such as r:embed is also found. Children are not read, and
    /// the cursor ends on the element.
    /// </summary>
    public static string ReadEmbedId(XmlReader reader)
    {
        var embed = string.Empty;
        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return embed;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "embed":
                    embed = reader.ReadContentAsString();
                    break;
            }
        }
        reader.MoveToElement();
        return embed;
    }

    /// <summary>
    /// Copies the spid attribute into model.a and leaves the model unchanged when that attribute is
    /// absent. Only attributes are visited, so any children are left to the caller's loop.
    /// </summary>
    static void ReadCompatSpid(XmlReader reader, ClientMacroObject model)
    {
        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "spid":
                    // reader.Value is the attribute text exactly as written, so no numeric
                    // conversion or check happens here.
                    model.a = reader.Value;
                    break;
            }
        }
        reader.MoveToElement();
    }

    /// <summary>
    /// Reads an integer val attribute; when the element has no val, the returned HueOffsetValue
    /// keeps its default Value.
    /// </summary>
    public static HueOffsetValue ReadHueOffsetValue(XmlReader reader)
    {
        HueOffsetValue val = new HueOffsetValue();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return val;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    // ReadContentAsInt converts the attribute text, so val="-120000" becomes
                    // -120000.
                    val.Value = reader.ReadContentAsInt();
                    break;
            }
        }
        reader.MoveToElement();
        return val;
    }

    /// <summary>
    /// Same attribute handling as ReadHueOffsetValue but returns a HueValue; the color readers use
    /// it for hue children.
    /// </summary>
    public static HueValue ReadHueValue(XmlReader reader)
    {
        HueValue model = new HueValue();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    model.Value = reader.ReadContentAsInt();
                    break;
            }
        }
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Every caller in this class invokes it while the cursor is on an attribute. IsEmptyElement is
    /// false for non-element nodes, so the early return only takes effect when the method is called
    /// on an element. reader.Value then holds the attribute text, which ParsePercentage turns into
    /// b. The cursor is not moved, so the caller's attribute loop continues from the same
    /// attribute.
    /// </summary>
    public static PercentageValue ReadPercentageValue(XmlReader reader)
    {
        PercentageValue model = new PercentageValue();
        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        if (reader.Value != null)
        {
            model.b = ParsePercentage(reader.Value);
        }
        return model;
    }

    /// <summary>
    /// Unlike the modulate, offset and factor readers, this one parses val straight into Value with
    /// ParsePercentage instead of wrapping it in a PercentageValue.
    /// </summary>
    public static PercentageTransform ReadPercentageTransform(XmlReader reader)
    {
        PercentageTransform model = new PercentageTransform();
        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    model.Value = ParsePercentage(reader.Value);
                    break;
            }
        }
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Wraps the val attribute in a PercentageValue, built by ReadPercentageValue while the cursor
    /// is still on that attribute. The color readers use it for alphaMod and hueMod.
    /// </summary>
    public static ModulateTransform ReadModulateTransform(XmlReader reader)
    {
        var model = new ModulateTransform();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    model.Value = ReadPercentageValue(reader);
                    break;
            }
        }
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Same shape as ReadModulateTransform; the color readers use it for alphaOff children.
    /// </summary>
    public static OffsetTransform ReadOffsetTransform(XmlReader reader)
    {
        var model = new OffsetTransform();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    model.Value = ReadPercentageValue(reader);
                    break;
            }
        }
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Same shape again; the color readers use it for tint, shade and alpha children.
    /// </summary>
    public static FactorTransform ReadFactorTransform(XmlReader reader)
    {
        var model = new FactorTransform();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    model.Value = ReadPercentageValue(reader);
                    break;
            }
        }
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Reads n and d as 64-bit integers. Either one may be absent, in which case it keeps its
    /// default, and the order of the two attributes does not matter.
    /// </summary>
    public static LongCountPair ReadLongCountPair(XmlReader reader)
    {
        var model = new LongCountPair();

        {
            var isEmpty = reader.IsEmptyElement;
            var hasAttributes = reader.HasAttributes;
            if (isEmpty && !hasAttributes)
            {
                return model;
            }
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "n":
                        model.Numerator = reader.ReadContentAsLong();
                        break;
                    case "d":
                        model.Denominator = reader.ReadContentAsLong();
                        break;
                }
            }
            reader.MoveToElement();
        }

        return model;
    }

    /// <summary>
    /// The x attribute goes to c and the y attribute to d, each parsed as a 64-bit integer; for
    /// x="914400" y="0", c becomes 914400 and d becomes 0.
    /// </summary>
    public static PointOffset ReadPointOffset(XmlReader reader)
    {
        var model = new PointOffset();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "x":
                    model.c = reader.ReadContentAsLong();
                    break;
                case "y":
                    model.d = reader.ReadContentAsLong();
                    break;
            }
        }
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Same pattern as ReadPointOffset, with cx feeding c and cy feeding d, both as 64-bit
    /// integers.
    /// </summary>
    public static SizeExtent ReadSizeExtent(XmlReader reader)
    {
        var model = new SizeExtent();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "cx":
                    model.c = reader.ReadContentAsLong();
                    break;
                case "cy":
                    model.d = reader.ReadContentAsLong();
                    break;
            }
        }
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Returns a new ComposeTransform without reading any attribute or child and without moving the
    /// cursor; the calling color reader's loop then carries on from this element.
    /// </summary>
    public static ComposeTransform ReadComposeTransform(XmlReader reader)
    {
        var model = new ComposeTransform();

        if (reader.IsEmptyElement)
        {
            _ = reader.HasAttributes;
            return model;
        }
        return model;
    }

    /// <summary>
    /// Like ReadComposeTransform, this produces an empty InverseTransform and takes nothing from
    /// the element.
    /// </summary>
    public static InverseTransform ReadInverseTransform(XmlReader reader)
    {
        var model = new InverseTransform();

        if (reader.IsEmptyElement)
        {
            _ = reader.HasAttributes;
            return model;
        }
        return model;
    }

    /// <summary>
    /// Grayscale is handled the same way: nothing from the XML is stored in the returned model.
    /// </summary>
    public static GrayscaleTransform ReadGrayscaleTransform(XmlReader reader)
    {
        var model = new GrayscaleTransform();

        if (reader.IsEmptyElement)
        {
            _ = reader.HasAttributes;
            return model;
        }
        return model;
    }

    /// <summary>
    /// Gamma is handled the same way: the returned model carries no data from the element.
    /// </summary>
    public static GammaTransform ReadGammaTransform(XmlReader reader)
    {
        var model = new GammaTransform();

        if (reader.IsEmptyElement)
        {
            _ = reader.HasAttributes;
            return model;
        }
        return model;
    }

    /// <summary>
    /// Handled the same way; the color readers store its result in InvGammaSequence for invGamma
    /// children.
    /// </summary>
    public static CustomColorTransform ReadCustomColorTransform(XmlReader reader)
    {
        var model = new CustomColorTransform();

        if (reader.IsEmptyElement)
        {
            _ = reader.HasAttributes;
            return model;
        }
        return model;
    }

    /// <summary>
    /// Reads r, g and b as percentage values, then appends each transform child, in document order,
    /// to the list for its name. A repeated child, such as two lumMod elements, gives two entries
    /// in LumModSequence.
    /// </summary>
    public static RgbColor ReadRgbColor(XmlReader reader)
    {
        var model = new RgbColor();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "r":
                    // The percentage is parsed from the current attribute's text, so the cursor
                    // must still be on the r attribute when this call runs.
                    model.R = ReadPercentageValue(reader);
                    break;
                case "g":
                    model.G = ReadPercentageValue(reader);
                    break;
                case "b":
                    model.B = ReadPercentageValue(reader);
                    break;
            }
        }
        // Returns to the element so that IsEmptyElement and Depth below describe the color element
        // and not its last attribute.
        reader.MoveToElement();
        // A self-closing color element has no transforms, so the model is returned with only its
        // attribute values.
        if (reader.IsEmptyElement)
        {
            return model;
        }
        // The color element's end tag sits at this depth, so this depth marks where reading stops.
        var depth = reader.Depth;
        var bFromRecursionTrue_ = false;
        while (bFromRecursionTrue_ || reader.Read())
        {
            bFromRecursionTrue_ = false;
            // The first node read at or above the start depth is this color's end tag, and the
            // loop stops on it.
            if (reader.Depth <= depth)
            {
                break;
            }
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    // The same child names and readers are repeated in ReadExtendedColor,
                    // ReadHslColor, ReadSystemColor and ReadPresetColor, so a transform added here
                    // has to be added to each of them as well.
                    case "tint":
                        model.TintSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "shade":
                        model.ShadeSequence.Add(ReadFactorTransform(reader));
                        break;
                    // comp, inv and gray use readers that return empty models, so these lists only
                    // record how many such children appeared and in what order.
                    case "comp":
                        model.CompSequence.Add(ReadComposeTransform(reader));
                        break;
                    case "inv":
                        model.InvSequence.Add(ReadInverseTransform(reader));
                        break;
                    case "gray":
                        model.GraySequence.Add(ReadGrayscaleTransform(reader));
                        break;
                    case "alpha":
                        model.AlphaSequence.Add(ReadFactorTransform(reader));
                        break;
                    // alphaMod and hueMod produce ModulateTransform, while satMod, lumMod and the
                    // red, green and blue Mod names produce PercentageTransform, so their values
                    // land in different model types.
                    case "alphaMod":
                        model.AlphaModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "alphaOff":
                        model.AlphaOffSequence.Add(ReadOffsetTransform(reader));
                        break;
                    // hue and hueOff hold plain integers from their val attributes, not parsed
                    // percentages.
                    case "hue":
                        model.HueSequence.Add(ReadHueValue(reader));
                        break;
                    case "hueMod":
                        model.HueModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "hueOff":
                        model.HueOffSequence.Add(ReadHueOffsetValue(reader));
                        break;
                    case "sat":
                        model.SatSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satMod":
                        model.SatModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satOff":
                        model.SatOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lum":
                        model.LumSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumMod":
                        model.LumModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumOff":
                        model.LumOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "red":
                        model.RedSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redMod":
                        model.RedModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redOff":
                        model.RedOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "green":
                        model.GreenSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenMod":
                        model.GreenModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenOff":
                        model.GreenOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blue":
                        model.BlueSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueMod":
                        model.BlueModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueOff":
                        model.BlueOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "gamma":
                        model.GammaSequence.Add(ReadGammaTransform(reader));
                        break;
                    case "invGamma":
                        model.InvGammaSequence.Add(ReadCustomColorTransform(reader));
                        break;
                }
            }
            // Checked again after dispatch because a child reader may leave the cursor at this
            // color's depth; reading once more would run past the color's end tag.
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        // Leaves the cursor on the color element or its end tag, never on an attribute.
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Turns each pair of hex digits into one byte, from left to right; "1A2B" gives two bytes, 26
    /// and 43. Null or empty text returns null rather than an empty array.
    /// </summary>
    public static byte[] ParseHexBytes(string hex)
    {
        if (string.IsNullOrEmpty(hex))
        {
            return null;
        }

        int NumberChars = hex.Length;
        // The array length is the character count halved with integer division, one byte for each
        // pair of digits.
        byte[] bytes = new byte[NumberChars / 2];
        for (int i = 0; i < NumberChars; i += 2)
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        return bytes;
    }

    /// <summary>
    /// Reads val as hex bytes, Ignorable as raw text and legacySpreadsheetColorIndex as an integer,
    /// then the same transform children as ReadRgbColor.
    /// </summary>
    public static ExtendedColor ReadExtendedColor(XmlReader reader)
    {
        var model = new ExtendedColor();
        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    // val="FF0000" gives a ValHex of three bytes: 255, 0 and 0.
                    model.ValHex = ParseHexBytes(reader.ReadContentAsString());
                    break;
                case "Ignorable":
                    // Matching on LocalName lets this attribute be found whatever prefix it
                    // carries; the text is kept exactly as written.
                    model.Ignorable = reader.Value;
                    break;
                case "legacySpreadsheetColorIndex":
                    // The index is read as an integer.
                    model.LegacySpreadsheetColorIndex = reader.ReadContentAsInt();
                    break;
            }
        }
        reader.MoveToElement();
        // A self-closing element returns with attribute values only; there are no transforms to
        // read.
        if (reader.IsEmptyElement)
        {
            return model;
        }
        // The depth is recorded after MoveToElement, so it is the color element's own depth and
        // not an attribute's.
        var depth = reader.Depth;
        var bFromRecursionTrue_ = false;
        while (bFromRecursionTrue_ || reader.Read())
        {
            bFromRecursionTrue_ = false;
            // Stops on the color's end tag, the first node back at the starting depth.
            if (reader.Depth <= depth)
            {
                break;
            }
            // Only element nodes are dispatched; text and end tags of children are passed over.
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    // tint, shade and alpha each give a FactorTransform whose value is a
                    // PercentageValue.
                    case "tint":
                        model.TintSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "shade":
                        model.ShadeSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "comp":
                        model.CompSequence.Add(ReadComposeTransform(reader));
                        break;
                    case "inv":
                        model.InvSequence.Add(ReadInverseTransform(reader));
                        break;
                    case "gray":
                        model.GraySequence.Add(ReadGrayscaleTransform(reader));
                        break;
                    case "alpha":
                        model.AlphaSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "alphaMod":
                        model.AlphaModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "alphaOff":
                        model.AlphaOffSequence.Add(ReadOffsetTransform(reader));
                        break;
                    case "hue":
                        model.HueSequence.Add(ReadHueValue(reader));
                        break;
                    case "hueMod":
                        model.HueModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "hueOff":
                        model.HueOffSequence.Add(ReadHueOffsetValue(reader));
                        break;
                    case "sat":
                        model.SatSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satMod":
                        model.SatModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satOff":
                        model.SatOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lum":
                        model.LumSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumMod":
                        model.LumModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumOff":
                        model.LumOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "red":
                        model.RedSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redMod":
                        model.RedModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redOff":
                        model.RedOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "green":
                        model.GreenSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenMod":
                        model.GreenModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenOff":
                        model.GreenOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blue":
                        model.BlueSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueMod":
                        model.BlueModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueOff":
                        model.BlueOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "gamma":
                        model.GammaSequence.Add(ReadGammaTransform(reader));
                        break;
                    // invGamma and gamma readers carry no data, so only one entry per occurrence
                    // is recorded.
                    case "invGamma":
                        model.InvGammaSequence.Add(ReadCustomColorTransform(reader));
                        break;
                }
            }
            // Re-checked after the child reader runs, so the loop cannot read past this color's
            // end tag.
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        // Returns the cursor from any attribute to the element before handing control back.
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Reads hue as an integer and sat and lum as percentage values, then collects transform
    /// children in the same way as the other color readers.
    /// </summary>
    public static HslColor ReadHslColor(XmlReader reader)
    {
        var model = new HslColor();
        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "hue":
                    // hue is a plain integer taken from the attribute text, with no percentage
                    // parsing.
                    model.Hue = reader.ReadContentAsInt();
                    break;
                case "sat":
                    // Works only because the cursor is on the sat attribute; ReadPercentageValue
                    // reads the current node's text.
                    model.Saturation = ReadPercentageValue(reader);
                    break;
                case "lum":
                    model.Luminance = ReadPercentageValue(reader);
                    break;
            }
        }
        reader.MoveToElement();
        // With no children, only the hue, saturation and luminance attributes are stored.
        if (reader.IsEmptyElement)
        {
            return model;
        }
        // The end tag of this element sits at this depth, so the depth marks where the loop stops.
        var depth = reader.Depth;
        var bFromRecursionTrue_ = false;
        while (bFromRecursionTrue_ || reader.Read())
        {
            bFromRecursionTrue_ = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            // Child elements are matched by local name only; names not listed are passed over.
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    case "tint":
                        model.TintSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "shade":
                        model.ShadeSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "comp":
                        model.CompSequence.Add(ReadComposeTransform(reader));
                        break;
                    case "inv":
                        model.InvSequence.Add(ReadInverseTransform(reader));
                        break;
                    case "gray":
                        model.GraySequence.Add(ReadGrayscaleTransform(reader));
                        break;
                    case "alpha":
                        model.AlphaSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "alphaMod":
                        model.AlphaModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "alphaOff":
                        model.AlphaOffSequence.Add(ReadOffsetTransform(reader));
                        break;
                    case "hue":
                        model.HueSequence.Add(ReadHueValue(reader));
                        break;
                    case "hueMod":
                        model.HueModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "hueOff":
                        model.HueOffSequence.Add(ReadHueOffsetValue(reader));
                        break;
                    case "sat":
                        model.SatSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satMod":
                        model.SatModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satOff":
                        model.SatOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lum":
                        model.LumSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumMod":
                        model.LumModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumOff":
                        model.LumOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "red":
                        model.RedSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redMod":
                        model.RedModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redOff":
                        model.RedOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "green":
                        model.GreenSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenMod":
                        model.GreenModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenOff":
                        model.GreenOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blue":
                        model.BlueSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueMod":
                        model.BlueModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueOff":
                        model.BlueOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "gamma":
                        model.GammaSequence.Add(ReadGammaTransform(reader));
                        break;
                    case "invGamma":
                        model.InvGammaSequence.Add(ReadCustomColorTransform(reader));
                        break;
                }
            }
            // The second depth check keeps the loop from reading beyond this element after a child
            // reader has run.
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        // Leaves the cursor off any attribute for the caller.
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Parses val into a SystemColorName and lastClr into hex bytes, then collects transform
    /// children in the same way as ReadRgbColor.
    /// </summary>
    public static SystemColor ReadSystemColor(XmlReader reader)
    {
        var model = new SystemColor();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    // Enum.Parse without ignoreCase matches member names exactly and throws
                    // ArgumentException when the text names no SystemColorName member, which ends
                    // this read with that exception.
                    model.Value = (SystemColorName)Enum.Parse(typeof(SystemColorName), reader.ReadContentAsString());
                    break;
                case "lastClr":
                    // lastClr goes through ParseHexBytes, so "FFFFFF" becomes three bytes of 255.
                    model.LastClr = ParseHexBytes(reader.ReadContentAsString());
                    break;
            }
        }
        reader.MoveToElement();
        // A self-closing system color returns with only val and lastClr set.
        if (reader.IsEmptyElement)
        {
            return model;
        }
        // The element's depth marks the stopping point for the child loop below.
        var depth = reader.Depth;
        var bFromRecursionTrue_ = false;
        while (bFromRecursionTrue_ || reader.Read())
        {
            bFromRecursionTrue_ = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            // Only element nodes are dispatched; other node types inside the color are passed
            // over.
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    case "tint":
                        model.TintSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "shade":
                        model.ShadeSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "comp":
                        model.CompSequence.Add(ReadComposeTransform(reader));
                        break;
                    case "inv":
                        model.InvSequence.Add(ReadInverseTransform(reader));
                        break;
                    case "gray":
                        model.GraySequence.Add(ReadGrayscaleTransform(reader));
                        break;
                    case "alpha":
                        model.AlphaSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "alphaMod":
                        model.AlphaModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "alphaOff":
                        model.AlphaOffSequence.Add(ReadOffsetTransform(reader));
                        break;
                    case "hue":
                        model.HueSequence.Add(ReadHueValue(reader));
                        break;
                    case "hueMod":
                        model.HueModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "hueOff":
                        model.HueOffSequence.Add(ReadHueOffsetValue(reader));
                        break;
                    case "sat":
                        model.SatSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satMod":
                        model.SatModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satOff":
                        model.SatOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lum":
                        model.LumSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumMod":
                        model.LumModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumOff":
                        model.LumOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "red":
                        model.RedSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redMod":
                        model.RedModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redOff":
                        model.RedOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "green":
                        model.GreenSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenMod":
                        model.GreenModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenOff":
                        model.GreenOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blue":
                        model.BlueSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueMod":
                        model.BlueModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueOff":
                        model.BlueOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "gamma":
                        model.GammaSequence.Add(ReadGammaTransform(reader));
                        break;
                    case "invGamma":
                        model.InvGammaSequence.Add(ReadCustomColorTransform(reader));
                        break;
                }
            }
            // Checked after each child so that a reader stopping at this depth ends the loop.
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        // Returns the cursor to the element if it was left on an attribute.
        reader.MoveToElement();
        return model;
    }

    /// <summary>
    /// Parses val into a PresetColorName stored in bf, then collects transform children in the same
    /// way as the other color readers.
    /// </summary>
    public static PresetColor ReadPresetColor(XmlReader reader)
    {
        var model = new PresetColor();

        var isEmpty = reader.IsEmptyElement;
        var hasAttributes = reader.HasAttributes;
        if (isEmpty && !hasAttributes)
        {
            return model;
        }
        while (reader.MoveToNextAttribute())
        {
            switch (reader.LocalName)
            {
                case "val":
                    // As with SystemColor, the match is exact and an unknown name makes Enum.Parse
                    // throw ArgumentException.
                    model.bf = (PresetColorName)Enum.Parse(typeof(PresetColorName), reader.ReadContentAsString());
                    break;
            }
        }
        reader.MoveToElement();
        // Without children, only the preset name is set.
        if (reader.IsEmptyElement)
        {
            return model;
        }
        // The preset color's end tag sits at this depth, so reaching it ends the loop.
        var depth = reader.Depth;
        var bFromRecursionTrue_ = false;
        while (bFromRecursionTrue_ || reader.Read())
        {
            bFromRecursionTrue_ = false;
            if (reader.Depth <= depth)
            {
                break;
            }
            // Element nodes only; each recognised name adds one entry to its matching list.
            if (reader.NodeType == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    case "tint":
                        model.TintSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "shade":
                        model.ShadeSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "comp":
                        model.CompSequence.Add(ReadComposeTransform(reader));
                        break;
                    case "inv":
                        model.InvSequence.Add(ReadInverseTransform(reader));
                        break;
                    case "gray":
                        model.GraySequence.Add(ReadGrayscaleTransform(reader));
                        break;
                    case "alpha":
                        model.AlphaSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "alphaMod":
                        model.AlphaModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "alphaOff":
                        model.AlphaOffSequence.Add(ReadOffsetTransform(reader));
                        break;
                    case "hue":
                        model.HueSequence.Add(ReadHueValue(reader));
                        break;
                    case "hueMod":
                        model.HueModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "hueOff":
                        model.HueOffSequence.Add(ReadHueOffsetValue(reader));
                        break;
                    case "sat":
                        model.SatSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satMod":
                        model.SatModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satOff":
                        model.SatOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lum":
                        model.LumSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumMod":
                        model.LumModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumOff":
                        model.LumOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "red":
                        model.RedSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redMod":
                        model.RedModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redOff":
                        model.RedOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "green":
                        model.GreenSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenMod":
                        model.GreenModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenOff":
                        model.GreenOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blue":
                        model.BlueSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueMod":
                        model.BlueModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueOff":
                        model.BlueOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "gamma":
                        model.GammaSequence.Add(ReadGammaTransform(reader));
                        break;
                    case "invGamma":
                        model.InvGammaSequence.Add(ReadCustomColorTransform(reader));
                        break;
                }
            }
            // The depth is checked again because the child reader may have moved the cursor up to
            // this level.
            if (reader.Depth <= depth)
            {
                break;
            }
        }
        // The cursor ends on the element or its end tag, never on an attribute.
        reader.MoveToElement();
        return model;
    }
}
