/*
 * Builds chart drawing models (3D scene, light rig, backdrop, bevel, 3D shape, color choices,
 * shadows, reflections, glow, blur and other effects) from a JSON token stream. Nearly every
 * reader follows one pattern: it creates an empty model and records the reader's nz on entry. It
 * then advances with abq() until that returns false, or until an EndObject appears with nz at or
 * below the entry value. On each PropertyName token it switches on the name. Scalar properties
 * advance once more so nx holds the value, then convert it with Convert; nested properties hand
 * the same reader to another reader method and resume the loop from wherever that method leaves
 * it. The readers share no state beyond the reader, so property order in the JSON does not matter
 * and a repeated key simply overwrites the earlier value.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;
using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    internal partial class ChartModelReader
    {
        /// <summary>
        /// Reads a light rig object: rot is handed to ak, while rig and dir are numeric codes cast
        /// straight to LightRigPreset and LightDirection.
        /// </summary>
        public static LightRig ReadLightRig(JsonTokenReader a)
        {
            var value = new LightRig();
            // The exit test compares each EndObject against this entry value of nz, so an
            // EndObject seen while nz is still above it is passed over like any other token and
            // the loop keeps going.
            var startDepth = a.nz;
            // abq() both advances and acts as the end test: when it returns false the loop stops
            // and the model is returned with whatever fields were set so far.
            while (a.abq())
            {
                // Leaving at this EndObject means the closing token of this object is the last one
                // consumed here, and the caller's loop continues from the next token.
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    // A property name not listed in the switch falls through, and the loop then
                    // walks past its value token by token without storing anything.
                    switch (a.nx as string)
                    {
                        case "rot":
                            value.d = ak(a);
                            break;
                        case "rig":
                            // Step from the property name to its value token so nx holds the
                            // number; without this step Convert.ToInt32 would be handed the string
                            // "rig" and throw a FormatException.
                            a.abq();
                            // The int-to-enum cast is not range-checked, so a code outside
                            // LightRigPreset's members is stored as an undefined enum value; a
                            // null nx converts to 0.
                            value.e = (LightRigPreset)Convert.ToInt32(a.nx);
                            break;
                        case "dir":
                            a.abq();
                            // Same pattern as rig: one abq() to reach the value, then an unchecked
                            // cast to LightDirection.
                            value.f = (LightDirection)Convert.ToInt32(a.nx);
                            break;
                    }
                }
            }
            // Returned even if the stream ran out before the closing EndObject, so a caller can
            // receive a model with only some fields set.
            return value;
        }

        /// <summary>
        /// Reads a 3D scene whose four known properties are all nested: camera, light rig, backdrop
        /// and extension list each go to their own reader, using the same token reader.
        /// </summary>
        public static Scene3D ReadScene3D(JsonTokenReader a)
        {
            var value = new Scene3D();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "camera":
                            value.e = lq(a);
                            break;
                        case "lightRig":
                            // ReadLightRig is entered while the reader is still on the "lightRig"
                            // name and records nz there; its first abq() moves off the name.
                            value.f = ReadLightRig(a);
                            break;
                        case "backdrop":
                            // ReadBackdrop follows the same entry and exit rules as ReadLightRig,
                            // so control returns here after it has passed its own matching
                            // EndObject.
                            value.g = ReadBackdrop(a);
                            break;
                        case "extLst":
                            // The extLst key is handed to ae here; ReadBackdrop and ReadShape3D
                            // read the same key the same way.
                            value.h = ae(a);
                            break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Reads a backdrop: anchor goes to ai, and norm and up both go to aj, so those two are
        /// parsed the same way into separate fields f and g.
        /// </summary>
        public static Backdrop ReadBackdrop(JsonTokenReader a)
        {
            var value = new Backdrop();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "anchor":
                            value.e = ai(a);
                            break;
                        case "norm":
                            value.f = aj(a);
                            break;
                        case "up":
                            // up uses the same aj reader as norm; if either key appears twice, the
                            // later value replaces the earlier one.
                            value.g = aj(a);
                            break;
                        case "extLst":
                            value.h = ae(a);
                            break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Moves the reader past a whole object and returns BevelPreset.relaxedInset whatever the
        /// object contains; property names are fetched but never compared.
        /// </summary>
        public static BevelPreset ReadBevelPreset(JsonTokenReader a)
        {
            // The only value this method can return, since nothing in the loop assigns to it.
            BevelPreset value = BevelPreset.relaxedInset;
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    // The name is read and discarded, so no value from the object reaches the
                    // result.
                    _ = a.nx;
                }
            }
            return value;
        }
               
        /// <summary>
        /// Reads a bevel: w and h are stored as raw 64-bit integers with no unit conversion, and
        /// prst is a numeric code cast to BevelPreset.
        /// </summary>
        public static Bevel2 ReadBevel(JsonTokenReader a)
        {
            var value = new Bevel2();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "w":
                            a.abq();
                            // If nx holds a double, Convert.ToInt64 rounds to the nearest integer
                            // with halves going to even (2.5 becomes 2, 3.5 becomes 4) and throws
                            // OverflowException beyond the long range.
                            value.d = Convert.ToInt64(a.nx);                            
                            break;
                        case "h":
                            a.abq();
                            value.e = Convert.ToInt64(a.nx);                            
                            break;
                        case "prst":
                            a.abq();
                            // Unlike ReadBevelPreset, this path takes the preset from the JSON, as
                            // an integer code cast without a range check.
                            value.f = (BevelPreset)Convert.ToInt32(a.nx);
                            break;
                    }
                }
            }
            return value;
        }

        public static MaterialPreset ReadMaterialPreset(JsonTokenReader a)
        {
            MaterialPreset value = MaterialPreset.legacyMatte;
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    _ = a.nx;
                }
            }
            return value;
        }

        /// <summary>
        /// Reads a 3D shape: two bevels, two colors and an extension list go to nested readers,
        /// three lengths are parsed as doubles and converted, and prstMaterial is an integer code
        /// cast to MaterialPreset.
        /// </summary>
        public static Shape3D ReadShape3D(JsonTokenReader a)
        {
            var value = new Shape3D();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "bevelT":
                            // bevelT and bevelB share ReadBevel but land in separate fields j and
                            // k, so the top and bottom bevels are independent objects.
                            value.j = ReadBevel(a);
                            break;
                        case "bevelB":
                            value.k = ReadBevel(a);
                            break;
                        case "extrusionClr":
                            // extrusionClr and contourClr both go to an, stored in l and m
                            // respectively.
                            value.l = an(a);
                            break;
                        case "contourClr":
                            value.m = an(a);
                            break;
                        case "extLst":
                            value.n = ae(a);
                            break;
                        case "z":
                            a.abq();
                            // Parsed with the invariant culture, so a string value such as "1.5"
                            // reads the same on every machine; the number then passes through
                            // FontMetrics.PointsToPixels with -1 and FontMetrics.PointsToEmu, so o
                            // holds the converted result rather than the JSON number.
                            value.o = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(Convert.ToDouble(a.nx, CultureInfo.InvariantCulture), -1));
                            break;
                        case "extrusionH":
                            a.abq();
                            // Same parse and conversion chain as z, stored in p.
                            value.p = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(Convert.ToDouble(a.nx, CultureInfo.InvariantCulture), -1));
                            break;
                        case "contourW":
                            a.abq();
                            // Same conversion chain as z, stored in q; contrast ReadBevel, whose w
                            // and h keep the raw JSON integers.
                            value.q = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(Convert.ToDouble(a.nx, CultureInfo.InvariantCulture), -1));
                            break;
                        case "prstMaterial":
                            a.abq();
                            // Cast without a range check; unlike ReadMaterialPreset, which ignores
                            // its object, this reads the material code from the JSON.
                            value.r = (MaterialPreset)Convert.ToInt32(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads an object carrying one integer, z, into a DepthValue; every other property is
        /// passed over.
        /// </summary>
        public static DepthValue ReadDepthValue(JsonTokenReader a)
        {
            var value = new DepthValue();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "z":
                            a.abq();
                            // Stored as given, with no FontMetrics conversion, unlike the z
                            // property handled by ReadShape3D.
                            value.b = Convert.ToInt64(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads a threshold object whose only stored property, thresh, is handed to i with true.
        /// </summary>
        public static Threshold ReadThresholdOffset(JsonTokenReader a)
        {
            var value = new Threshold();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "thresh":
                            // No abq() precedes this call, so i receives the reader still on the
                            // property name; amt, sat, lum, bright, contrast, the sx and sy scales
                            // and the reflection alpha and position fields are all read with this
                            // same call shape.
                            value.b = i(a, true);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Consumes one object and returns a new EmptyElement; no property sets anything on it, so
        /// the result is the same for any content.
        /// </summary>
        public static EmptyElement ReadEmptyElement(JsonTokenReader a)
        {
            var value = new EmptyElement();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    _ = a.nx;
                }
            }
            return value;
        }
        /// <summary>
        /// Same as ReadEmptyElement but returns an EmptyLine; the object's contents are walked past
        /// and dropped.
        /// </summary>
        public static EmptyLine ReadExtensionPlaceholder(JsonTokenReader a)
        {
            var value = new EmptyLine();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    _ = a.nx;
                }
            }
            return value;
        }
        /// <summary>
        /// Reads a color choice with one field per color form (scRGB, sRGB, HSL, system, scheme,
        /// preset); if the JSON carries several of these keys, each is stored in its own field and
        /// nothing here keeps only one.
        /// </summary>
        public static ColorChoice ReadColorChoice(JsonTokenReader a)
        {
            var value = new ColorChoice();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "scrgbClr":
                            // scrgbClr and srgbClr go to u and v, sysClr to z and prstClr to ad,
                            // while hslClr and schemeClr go to ReadHslColor and ReadSchemeSlot.
                            value.g = u(a);
                            break;
                        case "srgbClr":
                            value.h = v(a);
                            break;
                        case "hslClr":
                            value.i = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.j = z(a);
                            break;
                        case "schemeClr":
                            value.k = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.l = ad(a);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads an object whose only stored property, amt, goes to i with the reader on the name,
        /// like thresh in ReadThresholdOffset.
        /// </summary>
        public static AmountEffect ReadAmountEffect(JsonTokenReader a)
        {
            var value = new AmountEffect();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "amt":
                            value.b = i(a, true);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads rad into a RadiusValue as a raw long, with the same rounding and overflow rules as
        /// w in ReadBevel.
        /// </summary>
        public static RadiusValue ReadSoftEdgeEffect(JsonTokenReader a)
        {
            var value = new RadiusValue();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "rad":
                            a.abq();
                            value.b = Convert.ToInt64(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads a single integer property named "a" into c; that key is a string compared in the
        /// switch and has no link to the reader parameter, which is also called a.
        /// </summary>
        public static AlphaModulation ReadAlphaModulation(JsonTokenReader a)
        {
            var value = new AlphaModulation();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "a":
                            a.abq();
                            // Convert.ToInt32 throws OverflowException for a number outside the
                            // int range, and nothing here catches it, so the whole read stops.
                            value.c = Convert.ToInt32(a.nx);                            
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Same layout as ReadThresholdOffset, but the thresh value goes into a ThresholdEffect.
        /// </summary>
        public static ThresholdEffect ReadThresholdEffect(JsonTokenReader a)
        {
            var value = new ThresholdEffect();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "thresh":
                            value.b = i(a, true);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads a blur with rad as a raw long and grow as a boolean.
        /// </summary>
        public static BlurEffect ReadBlurEffect(JsonTokenReader a)
        {
            var value = new BlurEffect();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "rad":
                            a.abq();
                            value.c = Convert.ToInt64(a.nx);
                            break;
                        case "grow":
                            a.abq();
                            // Convert.ToBoolean accepts a boxed bool or the strings "true"/"false"
                            // in any letter case; a null nx gives false and a number gives true
                            // for any nonzero value.
                            value.d = Convert.ToBoolean(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads a color change: the from and to colors both go to an, and useA is a boolean
        /// converted like grow in ReadBlurEffect.
        /// </summary>
        public static ColorChange ReadColorChange(JsonTokenReader a)
        {
            var value = new ColorChange();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "clrFrom":
                            value.d = an(a);
                            break;
                        case "clrTo":
                            value.e = an(a);
                            break;
                        case "useA":
                            a.abq();
                            value.f = Convert.ToBoolean(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Same dispatch as ReadColorChoice, with the same keys going into the same field letters g
        /// to l, but building a FillColorChoice.
        /// </summary>
        public static FillColorChoice ReadFillColorChoice(JsonTokenReader a)
        {
            var value = new FillColorChoice();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "scrgbClr":
                            value.g = u(a);
                            break;
                        case "srgbClr":
                            value.h = v(a);
                            break;
                        case "hslClr":
                            value.i = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.j = z(a);
                            break;
                        case "schemeClr":
                            value.k = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.l = ad(a);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads an array of color entries into value.c, keeping at most the first two objects;
        /// unlike the object readers, it advances onto the value itself before looking at the token
        /// type.
        /// </summary>
        public static ColorList ReadColorPair(JsonTokenReader a)
        {
            var value = new ColorList();
            // A single step onto the value; only a StartArray token takes the array branch, and
            // any other token goes to the else branch.
            a.abq();
            if (a.nw == JsonTokenType2.StartArray)
            {
                // Recorded once the reader is on StartArray, so the loop ends at the EndArray
                // whose nz is at or below this value.
                var startDepth = a.nz;
                var idx = 0;
                while (a.abq())
                {
                    if (a.nw == JsonTokenType2.EndArray && startDepth >= a.nz)
                    {
                        break;
                    }
                    // Tokens inside the array other than StartObject, such as bare numbers or
                    // strings, are passed over and do not advance idx.
                    if (a.nw == JsonTokenType2.StartObject)
                    {
                        // With three objects in the array, the first goes to c[0], the second to
                        // c[1], and the third is handed to a.o() instead of being stored.
                        if (idx < 2)
                        {
                            value.c[idx] = ReadColorEntry(a);
                            // idx grows only after a stored entry, so it never goes past 2.
                            idx++;
                        }
                        else
                        {
                            a.o();
                        }
                    }

                }
                // Slots with no matching object keep their initial contents, so an array with one
                // object fills only c[0].
                return value;
            }
            else
            {
                //incorrect structure
                a.o();
                // No entry of value.c is filled on this path.
                return value;
            }
        }
        /// <summary>
        /// Reads the six color keys into fields h to m, one letter later than in ReadColorChoice,
        /// plus rad as a raw long into n.
        /// </summary>
        public static ColorTransform ReadColorTransform2(JsonTokenReader a)
        {
            var value = new ColorTransform();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "scrgbClr":
                            value.h = u(a);
                            break;
                        case "srgbClr":
                            value.i = v(a);
                            break;
                        case "hslClr":
                            value.j = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.k = z(a);
                            break;
                        case "schemeClr":
                            value.l = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.m = ad(a);
                            break;
                        case "rad":
                            a.abq();
                            value.n = Convert.ToInt64(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Walks past the object and returns an empty BlipFill; no property is stored.
        /// </summary>
        public static BlipFill ReadBlipFill(JsonTokenReader a)
        {
            var value = new BlipFill();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    _ = a.nx;
                }
            }
            return value;
        }
        /// <summary>
        /// hue is a raw integer read after an abq(), while sat and lum go to i with the reader
        /// still on the name, so the two kinds of field are read in different ways.
        /// </summary>
        public static HslAdjust ReadHslAdjust(JsonTokenReader a)
        {
            var value = new HslAdjust();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "hue":
                            a.abq();
                            value.d = Convert.ToInt32(a.nx);
                            break;
                        case "sat":
                            value.e = i(a, true);
                            break;
                        case "lum":
                            value.f = i(a, true);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Builds an InnerShadowModel from a color in any of the six forms, blurRad and dist as raw
        /// longs, and dir as a raw int.
        /// </summary>
        public static InnerShadowModel ReadOuterShadow(JsonTokenReader a)
        {
            var value = new InnerShadowModel();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "scrgbClr":
                            value.j = u(a);
                            break;
                        case "srgbClr":
                            value.k = v(a);
                            break;
                        case "hslClr":
                            value.l = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.m = z(a);
                            break;
                        case "schemeClr":
                            value.n = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.o = ad(a);
                            break;
                        case "blurRad":
                            a.abq();
                            value.p = Convert.ToInt64(a.nx);
                            break;
                        case "dist":
                            a.abq();
                            value.q = Convert.ToInt64(a.nx);
                            break;
                        case "dir":
                            a.abq();
                            // dir is kept as the JSON integer with no unit conversion;
                            // Convert.ToInt32 throws OverflowException above int.MaxValue.
                            value.r = Convert.ToInt32(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads bright and contrast, both through i with the reader on the property name, into c
        /// and d.
        /// </summary>
        public static BrightnessContrast ReadBrightnessContrast(JsonTokenReader a)
        {
            var value = new BrightnessContrast();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "bright":
                            value.c = i(a, true);
                            break;
                        case "contrast":
                            value.d = i(a, true);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Builds an OuterShadowModel from a color in any of the six forms, blurRad, dist, dir, sx,
        /// sy, kx, ky, an alignment code and rotWithShape.
        /// </summary>
        public static OuterShadowModel ReadReflectionEffect(JsonTokenReader a)
        {
            var value = new OuterShadowModel();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "scrgbClr":
                            value.p = u(a);
                            break;
                        case "srgbClr":
                            value.q = v(a);
                            break;
                        case "hslClr":
                            value.r = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.s = z(a);
                            break;
                        case "schemeClr":
                            value.t = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.u = ad(a);
                            break;
                        case "blurRad":
                            a.abq();
                            value.v = Convert.ToInt64(a.nx);
                            break;
                        case "dist":
                            a.abq();
                            value.w = Convert.ToInt64(a.nx);
                            break;
                        case "dir":
                            a.abq();
                            value.x = Convert.ToInt32(a.nx);
                            break;
                        case "sx":
                            // Here the result of i is wrapped in a new PercentageValue as its b,
                            // whereas ReadReflection and ReadTransform2D store the i result
                            // directly.
                            value.y = new PercentageValue { b = i(a, true) };
                            break;
                        case "sy":
                            value.z = new PercentageValue { b = i(a, true) };
                            break;
                        case "kx":
                            a.abq();
                            value.aa = Convert.ToInt32(a.nx);
                            break;
                        case "ky":
                            a.abq();
                            value.ab = Convert.ToInt32(a.nx);
                            break;
                        case "algn":
                            a.abq();
                            // The alignment code is cast to RectAlignment without a range check;
                            // ReadReflection handles algn the same way.
                            value.ac = (RectAlignment)Convert.ToInt32(a.nx);
                            break;
                        case "rotWithShape":
                            a.abq();
                            value.ad = Convert.ToBoolean(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Returns ShadowPreset.shdw1 whatever the object holds; a preset code is read from the
        /// JSON only through the prst key in ReadPresetShadow.
        /// </summary>
        public static ShadowPreset ReadShadowPreset(JsonTokenReader a)
        {
            ShadowPreset value = ShadowPreset.shdw1;
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    _ = a.nx;
                }
            }
            return value;
        }
        /// <summary>
        /// Builds a PresetShadowModel from a color in any of the six forms, a numeric prst code,
        /// dist and dir; there is no blurRad key here, unlike ReadOuterShadow.
        /// </summary>
        public static PresetShadowModel ReadPresetShadow(JsonTokenReader a)
        {
            var value = new PresetShadowModel();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "scrgbClr":
                            value.j = u(a);
                            break;
                        case "srgbClr":
                            value.k = v(a);
                            break;
                        case "hslClr":
                            value.l = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.m = z(a);
                            break;
                        case "schemeClr":
                            value.n = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.o = ad(a);
                            break;
                        case "prst":
                            a.abq();
                            value.p = (ShadowPreset)Convert.ToInt32(a.nx);
                            break;
                        case "dist":
                            a.abq();
                            value.q = Convert.ToInt64(a.nx);
                            break;
                        case "dir":
                            a.abq();
                            value.r = Convert.ToInt32(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Builds a GradientFillEffect: stA, stPos, endA, endPos, sx and sy go through i, while
        /// blurRad, dist, dir, fadeDir, kx, ky and algn are raw integers read after abq().
        /// </summary>
        public static GradientFillEffect ReadReflection(JsonTokenReader a)
        {
            var value = new GradientFillEffect();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "blurRad":
                            a.abq();
                            value.o = Convert.ToInt64(a.nx);
                            break;
                        case "stA":
                            value.p = i(a, true);
                            break;
                        case "stPos":
                            value.q = i(a, true);
                            break;
                        case "endA":
                            value.r = i(a, true);
                            break;
                        case "endPos":
                            value.s = i(a, true);
                            break;
                        case "dist":
                            a.abq();
                            value.t = Convert.ToInt64(a.nx);
                            break;
                        case "dir":
                            a.abq();
                            value.u = Convert.ToInt32(a.nx);
                            break;
                        case "fadeDir":
                            a.abq();
                            // fadeDir is a raw int like dir, and neither gets any unit conversion.
                            value.v = Convert.ToInt32(a.nx);
                            break;
                        case "sx":
                            value.w = i(a, true);
                            break;
                        case "sy":
                            value.x = i(a, true);
                            break;
                        case "kx":
                            a.abq();
                            value.y = Convert.ToInt32(a.nx);
                            break;
                        case "ky":
                            a.abq();
                            value.z = Convert.ToInt32(a.nx);
                            break;
                        case "algn":
                            a.abq();
                            value.aa = (RectAlignment)Convert.ToInt32(a.nx);
                            break;
                        case "rotWithShape":
                            a.abq();
                            value.ab = Convert.ToBoolean(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Builds an OffsetEffect whose tx and ty both go through i; in ReadTransform2D the same
        /// two keys are raw longs instead.
        /// </summary>
        public static OffsetEffect ReadTranslation(JsonTokenReader a)
        {
            var value = new OffsetEffect();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "tx":
                            value.c = i(a, true);
                            break;
                        case "ty":
                            value.d = i(a, true);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads only rad, as a raw long, into a GlowEffect; any other key, including the color
        /// keys, is passed over.
        /// </summary>
        public static GlowEffect ReadGlowEffect(JsonTokenReader a)
        {
            var value = new GlowEffect();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "rad":
                            a.abq();
                            value.b = Convert.ToInt64(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Reads hue as a raw int after abq() and amt through i with the reader on the name.
        /// </summary>
        public static HueSaturation ReadHueSaturation(JsonTokenReader a)
        {
            var value = new HueSaturation();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "hue":
                            a.abq();
                            value.c = Convert.ToInt32(a.nx);
                            break;
                        case "amt":
                            value.d = i(a, true);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// sx and sy go through i, kx and ky are ints, and tx and ty are longs; the same key names
        /// map to different types and fields in ReadReflectionEffect and ReadTranslation.
        /// </summary>
        public static Transform2D2 ReadTransform2D(JsonTokenReader a)
        {
            var value = new Transform2D2();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "sx":
                            value.b = i(a, true);
                            break;
                        case "sy":
                            value.c = i(a, true);
                            break;
                        case "kx":
                            a.abq();
                            value.d = Convert.ToInt32(a.nx);
                            break;
                        case "ky":
                            a.abq();
                            value.e = Convert.ToInt32(a.nx);
                            break;
                        case "tx":
                            a.abq();
                            value.f = Convert.ToInt64(a.nx);
                            break;
                        case "ty":
                            a.abq();
                            value.g = Convert.ToInt64(a.nx);
                            break;
                    }
                }
            }
            return value;
        }
        /// <summary>
        /// Same six color keys as ReadColorChoice, stored in fields afk to afp; ReadTextColorChoice
        /// and ReadOutlineColorChoice fill fields with those same names.
        /// </summary>
        public static LineColorChoice ReadLineColorChoice(JsonTokenReader a)
        {
            var value = new LineColorChoice();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {
                        case "scrgbClr":
                            value.afk = u(a);
                            break;
                        case "srgbClr":
                            value.afl = v(a);
                            break;
                        case "hslClr":
                            value.afm = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.afn = z(a);
                            break;
                        case "schemeClr":
                            value.afo = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.afp = ad(a);
                            break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Reads one value with abv() instead of looping over an object, and creates a marker only
        /// when that value is true.
        /// </summary>
        public static EmptyMarker ReadEmptyMarker(JsonTokenReader a)
        {
            var val = a.abv();
            // A missing value (HasValue false) and an explicit false both lead to null, so callers
            // see null for both.
            if (val.HasValue && val.Value)
            {
                var value = new EmptyMarker();
                return value;
            }
            return null;
        }
        /// <summary>
        /// Same six color keys into fields afk to afp as ReadLineColorChoice, but building a
        /// TextColorChoice.
        /// </summary>
        public static TextColorChoice ReadTextColorChoice(JsonTokenReader a)
        {
            var value = new TextColorChoice();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {                        
                        case "scrgbClr":
                            value.afk = u(a);
                            break;
                        case "srgbClr":
                            value.afl = v(a);
                            break;
                        case "hslClr":
                            value.afm = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.afn = z(a);
                            break;
                        case "schemeClr":
                            value.afo = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.afp = ad(a);
                            break;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Same six color keys into fields afk to afp as ReadLineColorChoice, but building an
        /// OutlineColorChoice.
        /// </summary>
        public static OutlineColorChoice ReadOutlineColorChoice(JsonTokenReader a)
        {
            var value = new OutlineColorChoice();
            var startDepth = a.nz;
            while (a.abq())
            {
                if (a.nw == JsonTokenType2.EndObject && startDepth >= a.nz)
                {
                    break;
                }
                else if (a.nw == JsonTokenType2.PropertyName)
                {
                    switch (a.nx as string)
                    {                        
                        case "scrgbClr":
                            value.afk = u(a);
                            break;
                        case "srgbClr":
                            value.afl = v(a);
                            break;
                        case "hslClr":
                            value.afm = ReadHslColor(a);
                            break;
                        case "sysClr":
                            value.afn = z(a);
                            break;
                        case "schemeClr":
                            value.afo = ReadSchemeSlot(a);
                            break;
                        case "prstClr":
                            value.afp = ad(a);
                            break;
                    }
                }
            }
            return value;
        }
    }

}
