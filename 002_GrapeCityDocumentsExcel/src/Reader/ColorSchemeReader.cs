/*
 * Loads a colors part from a stream and turns its style's entries into a DataLabelBlock, which
 * Read stores in ColorScheme. Entries tagged "schemeClr" become theme-based colors that carry
 * luminance modifiers taken from their "lumMod" and "lumOff" transforms. Entries tagged "srgbClr"
 * become RGB byte triples parsed from hex. Label pairs are built only after both color lists are
 * filled.
 */
namespace GrapeCity.Documents.Excel.Reader
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using GrapeCity.Documents.Excel.AutoIo;
    using GrapeCity.Documents.Excel.AutoIo.Colors;
    using GrapeCity.Documents.Excel.Drawing.OOModels;
    using SchemeColor = GrapeCity.Documents.Excel.Drawing.OOModels.SchemeColor;
    using ColorTransform = GrapeCity.Documents.Excel.AutoIo.Colors.ColorTransform;

    internal class ColorSchemeReader : ColorPartReaderBase
    {
        private DataLabelBlock colorScheme;

        public DataLabelBlock ColorScheme
        {
            get { return this.colorScheme; }
            set { this.colorScheme = value; }
        }

        public override void Read(Stream stream)
        {
            ColorsPart part = new ColorsPart();
            part.Load(stream);
            DataLabelBlock block = ToBlock(part.Style);
            // Skipped when ToBlock returns null, which leaves ColorScheme null.
            block?.BuildLabelPairs();
            this.ColorScheme = block;
        }

        private DataLabelBlock ToBlock(ColorScheme scheme)
        {
            if (scheme?.Entries == null) return null;

            List<SchemeColor> schemeColors = new List<SchemeColor>();
            List<OoRgbColor> rgbColors = new List<OoRgbColor>();
            foreach (ThemeColorSet entry in scheme.Entries)
            {
                // Null entries and any other Theme value match no case and are dropped.
                switch (entry?.Theme)
                {
                    case "schemeClr":
                        schemeColors.Add(CreateSchemeColor(entry));
                        break;
                    
                    case "srgbClr":
                        rgbColors.Add(CreateRgbColor(entry));
                        break;
                }
            }

            // Language is null when the scheme has no Index.
            DataLabelBlock block = new DataLabelBlock
            {
                Language = scheme.Index?.ToString(),
                Method = scheme.Name,
                ColorSpecs = schemeColors,
                ColorGroups = rgbColors,
            };
            return block;
        }

        private OoRgbColor CreateRgbColor(ThemeColorSet entry)
        {
            if (entry == null) return null;
            // Variant must be bare hex digits, and anything else returns null. For "1A2B3C" the
            // bytes are 0x1A, 0x2B and 0x3C. With eight digits such as "FF1A2B3C", the top byte is
            // discarded by the shifts and masks.
            if (!uint.TryParse(entry.Variant, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint rgb)) return null;

            OoRgbColor color = new OoRgbColor
            {
                bj = new[]
                {
                    (byte)((rgb >> 16) & 255),
                    (byte)((rgb >> 8) & 255),
                    (byte)(rgb & 255),
                },
            };
            return color;
        }

        private SchemeColor CreateSchemeColor(ThemeColorSet entry)
        {
            if (entry == null) return null;
            SchemeColor color = new SchemeColor
            {
                bf = BoolAttribute.l<OoThemeColorKind>(entry.Variant).GetValueOrDefault(),
                @as = this.CreateModifiers(FindTransform(entry, "lumMod")),
                at = this.CreateModifiers(FindTransform(entry, "lumOff")),
            };
            return color;
        }

        private static ColorTransform FindTransform(ThemeColorSet entry, string name)
        {
            // Takes the first stop whose Name matches, and yields null when there are no gradients
            // or no match.
            return entry.Gradients?.FirstOrDefault(stop => stop?.Name == name)?.Transform;
        }

        private List<ColorModifierModel> CreateModifiers(ColorTransform transform)
        {
            // A missing transform or a non-integer Method gives an empty list, never null. For
            // example, "75000" gives one modifier with b = 75000.
            if (int.TryParse(transform?.Method, out int value))
            {
                return new List<ColorModifierModel> { new ColorModifierModel { b = value } };
            }

            return new List<ColorModifierModel>();
        }
    }
}
