using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// A colour space of the content and of images (PDF 1.7, 8.6): its number of components, how
    /// colour operands become a paint, and how components convert to RGB. The device spaces are
    /// names; the others are arrays whose first item names the family.
    /// </summary>
    public abstract class ColorSpace2 : PdfWrapperBase
    {
        private IPdfObject m_PdfObject;
        private ColorSpaceConverter m_Converter;

        /// <summary>The DeviceGray space.</summary>
        internal static readonly ColorSpace2 DeviceGray = new DecodeDefaults();

        /// <summary>The DeviceRGB space.</summary>
        internal static readonly ColorSpace2 DeviceRgb = new RgbColorSpace2();

        /// <summary>The DeviceCMYK space.</summary>
        internal static readonly ColorSpace2 DeviceCmyk = new CmykColorSpace2();

        /// <summary>The Pattern space with no underlying space (coloured patterns and shadings).</summary>
        internal static readonly ColorSpace2 PatternSpace = new PatternColorSpace(PdfName.Std.Pattern, null);

        private protected ColorSpace2(IPdfObject pdfObject)
        {
            m_PdfObject = pdfObject;
        }

        /// <inheritdoc />
        public override IPdfObject PdfObject
        {
            get => m_PdfObject;
            internal set => m_PdfObject = value;
        }

        /// <summary>Gets the number of components of a colour of the space.</summary>
        internal abstract int ComponentCount { get; }

        /// <summary>Gets the converter of the components to RGB, made once.</summary>
        internal ColorSpaceConverter GetConverter() => m_Converter ??= CreateConverter();

        private protected abstract ColorSpaceConverter CreateConverter();

        /// <summary>Makes the paint of the components (already read as numbers).</summary>
        private protected virtual PatternPaint CreatePaint(float[] components) => new PatternPaint(this, components);

        /// <summary>
        /// Reads a colour from operands: the ComponentCount numbers that start at index start. For the Pattern
        /// space the last operand is the pattern's name, looked up in patterns when given. Returns
        /// null when the operands do not fit the space.
        /// </summary>
        internal virtual PatternPaint TryParseColor(IPdfObject[] operands, int start, IPdfDict patterns)
        {
            float[] components;
            if (!TryReadNumbers(operands, start, ComponentCount, out components))
                return null;
            return CreatePaint(components);
        }

        private protected static bool TryReadNumbers(IPdfObject[] operands, int start, int count, out float[] values)
        {
            values = null;
            if (operands == null || start < 0 || operands.Length - start < count)
                return false;
            values = new float[count];
            for (int i = 0; i < count; i++)
            {
                if (!(operands[start + i].Resolve() is IPdfNumber number))
                    return false;
                values[i] = number.AsFloat();
            }
            return true;
        }

        /// <summary>
        /// Makes the colour space of a name or an array of a resource dictionary or an image;
        /// null when it is not a colour space.
        /// </summary>
        internal static ColorSpace2 Create(EldeRaDocument doc, IPdfObject obj)
        {
            if (obj is ColorSpace2 existing)
                return existing;
            var resolved = obj.Resolve();
            if (resolved is IPdfName name)
                return FromFamily(name.Name, null, obj);
            if (!(resolved is IPdfArray array) || array.Count() == 0)
                return null;
            var family = array.Get<IPdfName>(0, true)?.Name;
            if (family == null)
                return null;
            return FromFamily(family, array, obj);
        }

        private static ColorSpace2 FromFamily(PdfName family, IPdfArray array, IPdfObject obj)
        {
            switch (family.AsString())
            {
                case "DeviceGray":
                case "G":
                    return array == null ? DeviceGray : new DecodeDefaults(obj);
                case "DeviceRGB":
                case "RGB":
                    return array == null ? DeviceRgb : new RgbColorSpace2(obj);
                case "DeviceCMYK":
                case "CMYK":
                    return array == null ? DeviceCmyk : new CmykColorSpace2(obj);
                case "Pattern":
                    if (array == null || array.Count() < 2)
                        return array == null ? PatternSpace : new PatternColorSpace(obj, null);
                    return new PatternColorSpace(obj, Create(null, array.GetItem(1)));
            }
            if (array == null || array.Count() < 2)
                return null;
            switch (family.AsString())
            {
                case "CalGray":
                    return new CalGrayColorSpace2(obj, array.Get<IPdfDict>(1, true));
                case "CalRGB":
                    return new CalRgbColorSpace2(obj, array.Get<IPdfDict>(1, true));
                case "Lab":
                    return new LabColorSpace2(obj, array.Get<IPdfDict>(1, true));
                case "ICCBased":
                    return IccBasedColorSpace2.Create(obj, array.Get<IPdfDict>(1, true));
                case "Indexed":
                case "I":
                    return IndexedColorSpace2.Create(obj, array);
                case "Separation":
                    return TintColorSpace2.Create(obj, array, 1);
                case "DeviceN":
                    var names = array.Get<IPdfArray>(1, true);
                    return names == null ? null : TintColorSpace2.Create(obj, array, names.Count());
            }
            return null;
        }

        /// <summary>Gets the family name of the space.</summary>
        public override string ToString()
        {
            var o = PdfObject?.Resolve();
            if (o is IPdfName name)
                return name.Name.AsString();
            if (o is IPdfArray array && array.Get<IPdfName>(0, true) is IPdfName family)
                return family.Name.AsString();
            return GetType().Name;
        }

        /// <summary>
        /// Converts the components of a colour, each within its decode range, to RGB.
        /// </summary>
        internal abstract class ColorSpaceConverter
        {
            /// <summary>Gets the colour as 0xFFRRGGBB; false (and 0) when the components make none.</summary>
            internal abstract bool TryDecodeToArgb(float[] components, out uint color);

            /// <summary>
            /// Gets the decode range an image sample of the component maps to when the image has
            /// no Decode array (PDF 1.7, table 90).
            /// </summary>
            internal virtual void GetDefaultDecode(int component, int bitsPerComponent, out float min, out float max)
            {
                min = 0f;
                max = 1f;
            }

            /// <summary>Makes 0xFFRRGGBB of components between 0 and 1, clamped.</summary>
            internal static uint ToArgb(float r, float g, float b)
            {
                return 0xFF000000u | ((uint)ToByte(r) << 16) | ((uint)ToByte(g) << 8) | ToByte(b);
            }

            internal static byte ToByte(float value)
            {
                if (!(value > 0f))
                    return 0;
                if (value >= 1f)
                    return 255;
                return (byte)(value * 255f + 0.5f);
            }
        }

        /// <summary>
        /// A colour as set by a colour operator: the space and its components (for patterns also
        /// the pattern's name).
        /// </summary>
        public class PatternPaint : IEquatable<PatternPaint>
        {
            /// <summary>The colour space of the paint.</summary>
            internal readonly ColorSpace2 Space;

            /// <summary>The components, as the operands gave them.</summary>
            internal readonly float[] Components;

            internal PatternPaint(ColorSpace2 space, float[] components)
            {
                Space = space;
                Components = components ?? new float[0];
            }

            /// <summary>Gets the colour with the given alpha; false when the paint has no single colour.</summary>
            internal virtual bool TryGetColor(int alpha, out Color color)
            {
                if (Space.GetConverter().TryDecodeToArgb(Components, out uint argb))
                {
                    color = Color.FromArgb(alpha, (int)((argb >> 16) & 255), (int)((argb >> 8) & 255), (int)(argb & 255));
                    return true;
                }
                color = Color.Empty;
                return false;
            }

            /// <summary>Writes the operands of the colour operator.</summary>
            internal virtual void WriteComponents(ContentWriter wr)
            {
                foreach (var value in Components)
                    wr.WriteFloat(value);
            }

            /// <summary>Tells whether two paints set the same colour.</summary>
            internal bool IsSameColor(PatternPaint other) => Equals(other);

            /// <inheritdoc />
            public virtual bool Equals(PatternPaint other)
            {
                if (ReferenceEquals(this, other))
                    return true;
                if (other == null || other.GetType() != GetType())
                    return false;
                if (!ReferenceEquals(Space, other.Space) && !Equals(Space?.PdfObject?.Resolve(), other.Space?.PdfObject?.Resolve()))
                    return false;
                return Components.SequenceEqual(other.Components);
            }

            /// <inheritdoc />
            public override bool Equals(object obj) => Equals(obj as PatternPaint);

            /// <inheritdoc />
            public override int GetHashCode()
            {
                int hash = GetType().GetHashCode();
                foreach (var value in Components)
                    hash = hash * 31 + value.GetHashCode();
                return hash;
            }

            /// <inheritdoc />
            public override string ToString() => string.Join(" ", Components.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }
    }

    /// <summary>
    /// Wraps the converter of another space (the alternate of an ICC based space), with decode
    /// ranges of its own.
    /// </summary>
    internal sealed class ColorSpaceWrapper : ColorSpace2.ColorSpaceConverter
    {
        /// <summary>The converter the components go through.</summary>
        internal readonly ColorSpace2.ColorSpaceConverter Inner;

        private readonly float[] m_Ranges;

        internal ColorSpaceWrapper(ColorSpace2.ColorSpaceConverter inner, float[] ranges)
        {
            Inner = inner;
            m_Ranges = ranges;
        }

        internal override bool TryDecodeToArgb(float[] components, out uint color) => Inner.TryDecodeToArgb(components, out color);

        internal override void GetDefaultDecode(int component, int bitsPerComponent, out float min, out float max)
        {
            if (m_Ranges != null && m_Ranges.Length >= 2 * component + 2)
            {
                min = m_Ranges[2 * component];
                max = m_Ranges[2 * component + 1];
            }
            else
                Inner.GetDefaultDecode(component, bitsPerComponent, out min, out max);
        }
    }

    /// <summary>The converters of the device spaces.</summary>
    internal static class ColorSpaceDefaults
    {
        /// <summary>DeviceGray: one component, 0 black, 1 white.</summary>
        internal static readonly ColorSpace2.ColorSpaceConverter Gray = new GrayConverter();

        /// <summary>DeviceRGB: red, green, blue.</summary>
        internal static readonly ColorSpace2.ColorSpaceConverter Rgb = new RgbConverter();

        /// <summary>DeviceCMYK: cyan, magenta, yellow, black.</summary>
        internal static readonly ColorSpace2.ColorSpaceConverter Cmyk = new CmykConverter();

        private sealed class GrayConverter : ColorSpace2.ColorSpaceConverter
        {
            internal override bool TryDecodeToArgb(float[] components, out uint color)
            {
                color = ToArgb(components[0], components[0], components[0]);
                return true;
            }
        }

        private sealed class RgbConverter : ColorSpace2.ColorSpaceConverter
        {
            internal override bool TryDecodeToArgb(float[] components, out uint color)
            {
                color = ToArgb(components[0], components[1], components[2]);
                return true;
            }
        }

        /// <summary>The plain conversion of PDF 1.7, 10.3.5: each of red, green and blue is 1 - min(1, colour + black).</summary>
        private sealed class CmykConverter : ColorSpace2.ColorSpaceConverter
        {
            internal override bool TryDecodeToArgb(float[] components, out uint color)
            {
                float k = components[3];
                color = ToArgb(1f - Math.Min(1f, components[0] + k), 1f - Math.Min(1f, components[1] + k), 1f - Math.Min(1f, components[2] + k));
                return true;
            }
        }
    }

    /// <summary>The DeviceGray space.</summary>
    internal sealed class DecodeDefaults : ColorSpace2
    {
        /// <summary>The converter of gray samples (also of masks and other one-byte data).</summary>
        internal static readonly ColorSpaceConverter SampleConverter = ColorSpaceDefaults.Gray;

        internal DecodeDefaults() : base(PdfName.Std.DeviceGray) { }

        internal DecodeDefaults(IPdfObject obj) : base(obj) { }

        internal override int ComponentCount => 1;

        private protected override ColorSpaceConverter CreateConverter() => SampleConverter;

        private protected override PatternPaint CreatePaint(float[] components) => new GrayPaint(this, components);

        /// <summary>A gray colour (g, G).</summary>
        internal sealed class GrayPaint : PatternPaint
        {
            internal GrayPaint(ColorSpace2 space, float[] components) : base(space, components) { }
        }
    }

    /// <summary>The DeviceRGB space.</summary>
    internal sealed class RgbColorSpace2 : ColorSpace2
    {
        internal RgbColorSpace2() : base(PdfName.Std.DeviceRGB) { }

        internal RgbColorSpace2(IPdfObject obj) : base(obj) { }

        internal override int ComponentCount => 3;

        private protected override ColorSpaceConverter CreateConverter() => ColorSpaceDefaults.Rgb;

        private protected override PatternPaint CreatePaint(float[] components) => new RgbPaint(this, components);

        /// <summary>An RGB colour (rg, RG).</summary>
        internal sealed class RgbPaint : PatternPaint
        {
            internal RgbPaint(ColorSpace2 space, float[] components) : base(space, components) { }

            internal RgbPaint(Color color) : base(DeviceRgb, new[] { color.R / 255f, color.G / 255f, color.B / 255f }) { }
        }
    }

    /// <summary>The DeviceCMYK space.</summary>
    internal sealed class CmykColorSpace2 : ColorSpace2
    {
        internal CmykColorSpace2() : base(PdfName.Std.DeviceCMYK) { }

        internal CmykColorSpace2(IPdfObject obj) : base(obj) { }

        internal override int ComponentCount => 4;

        private protected override ColorSpaceConverter CreateConverter() => ColorSpaceDefaults.Cmyk;

        private protected override PatternPaint CreatePaint(float[] components) => new CmykPaint(this, components);

        /// <summary>A CMYK colour (k, K).</summary>
        internal sealed class CmykPaint : PatternPaint
        {
            internal CmykPaint(ColorSpace2 space, float[] components) : base(space, components) { }
        }
    }

    /// <summary>
    /// The Pattern space (PDF 1.7, 8.7.3): the colour is a pattern, named by the last operand;
    /// uncoloured tiling patterns take the components of the underlying space before it.
    /// </summary>
    internal sealed class PatternColorSpace : ColorSpace2
    {
        /// <summary>The underlying space of uncoloured patterns; null for coloured ones.</summary>
        internal readonly ColorSpace2 Underlying;

        internal PatternColorSpace(IPdfObject obj, ColorSpace2 underlying) : base(obj)
        {
            Underlying = underlying;
        }

        internal override int ComponentCount => Underlying?.ComponentCount ?? 0;

        private protected override ColorSpaceConverter CreateConverter() => Underlying?.GetConverter();

        /// <summary>
        /// The last operand names the pattern; an uncoloured pattern (with an underlying space)
        /// takes its colour from the operands before it (a TilePaint), any other is a ShadingPaint.
        /// </summary>
        internal override PatternPaint TryParseColor(IPdfObject[] operands, int start, IPdfDict patterns)
        {
            if (operands == null || operands.Length <= start || !(operands[operands.Length - 1].Resolve() is IPdfName name))
                return null;
            IPdfObject pattern = null;
            if (patterns != null && patterns.Dict.TryGetValue(name.Name, out var entry))
                pattern = entry?.Resolve();
            if (Underlying != null)
            {
                var underlying = Underlying.TryParseColor(operands, start, null);
                return underlying == null ? null : new PdfArrayWrapper.TilePaint(this, name.Name, pattern, underlying);
            }
            return new ShadingPaint(this, name.Name, pattern);
        }

        /// <summary>Writes the components (if any) and the pattern's name; compares by both.</summary>
        internal abstract class NamedPatternPaint : PatternPaint
        {
            /// <summary>The name of the pattern in the resources.</summary>
            internal readonly PdfName PatternName;

            /// <summary>The pattern's dictionary or stream; null when it was not looked up.</summary>
            internal readonly IPdfObject Pattern;

            private protected NamedPatternPaint(ColorSpace2 space, float[] components, PdfName patternName, IPdfObject pattern)
                : base(space, components)
            {
                PatternName = patternName;
                Pattern = pattern;
            }

            internal override void WriteComponents(ContentWriter wr)
            {
                base.WriteComponents(wr);
                wr.WriteName(PatternName);
            }

            public override bool Equals(PatternPaint other)
            {
                return base.Equals(other) && ((NamedPatternPaint)other).PatternName == PatternName;
            }

            public override int GetHashCode() => base.GetHashCode() ^ (PatternName?.GetHashCode() ?? 0);

            public override string ToString() => (base.ToString() + " " + PatternName).TrimStart();
        }

        /// <summary>A pattern that has its own colours (a coloured tiling pattern or a shading); it has no single colour.</summary>
        internal sealed class ShadingPaint : NamedPatternPaint
        {
            internal ShadingPaint(ColorSpace2 space, PdfName patternName, IPdfObject pattern)
                : base(space, null, patternName, pattern)
            {
            }

            internal override bool TryGetColor(int alpha, out Color color)
            {
                color = Color.Empty;
                return false;
            }
        }
    }
}
