/*
 * Reads the sheet properties array. Each object in the array is scanned key by key. Color keys
 * build up a ThemeColor2 that is written to Protection.Sheet after every color key. Boolean keys
 * set calculation and view flags on Protection. The constructor also registers a SheetViewReader
 * child with the same load options.
 */
using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    internal class SheetPropertiesReader : JsonConverterBase
    {
        private readonly Worksheet2 sheet;

        public SheetPropertiesReader(Worksheet2 sheet, LoadOptions options)
        {
            this.sheet = sheet;
            b = "sheetPr";
            f.Add(new SheetViewReader(sheet) { a = options });
            c = 2;
        }

        public override void ReadArray(JsonReader2 reader)
        {
            // This marks the array level. The inner loop ends at an EndObject one level deeper,
            // which closes the current object.
            int depth = reader.aaa();
            while (reader.aab())
            {
                if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
                    break;
                if (reader.aaj() != JsonToken2.StartObject)
                    continue;
                // The color starts from default for each object. Color keys within one object
                // build on each other, and the last write to Protection.Sheet carries all of them.
                ThemeColor2 color = default;
                while (reader.aab())
                {
                    if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
                    {
                        break;
                    }

                    if (reader.aaj() != JsonToken2.PropertyName)
                        continue;
                    switch (reader.aah() as string)
                    {
                        case "rgb":
                            color.Kind = ColorKind.RGB;
                            color.Value = ThemeColor2.ParseHex(reader.aaf());
                            ref var reference4 = ref color.Flags;
                            // Flags is changed through a ref, so ColorType and Value are set on
                            // color itself before it is stored.
                            reference4 |= ColorComponents.ColorType | ColorComponents.Value;
                            sheet.Protection.Sheet = color;
                            continue;
                        case "indexed":
                            color.Kind = ColorKind.Index;
                            color.Value = reader.aad();
                            ref var reference3 = ref color.Flags;
                            reference3 |= ColorComponents.ColorType | ColorComponents.Value;
                            sheet.Protection.Sheet = color;
                            continue;
                        case "theme":
                            color.Kind = ColorKind.Theme;
                            color.Value = reader.aad();
                            ref var reference2 = ref color.Flags;
                            reference2 |= ColorComponents.ColorType | ColorComponents.Value;
                            sheet.Protection.Sheet = color;
                            continue;
                        case "tint":
                            // A tint always sets Kind to Theme, even after an rgb in the same
                            // object. The string is parsed with the invariant culture, so "-0.25"
                            // reads the same under any locale.
                            color.Kind = ColorKind.Theme;
                            color.Tint = Convert.ToDouble(reader.aaf(), CultureInfo.InvariantCulture);
                            ref var reference = ref color.Flags;
                            reference |= ColorComponents.ColorType | ColorComponents.Value;
                            sheet.Protection.Sheet = color;
                            continue;
                        // The remaining keys are booleans copied to flags on Protection.
                        // showOutlineSymbols breaks out of the switch to set ShowGridlines below,
                        // and unknown keys are skipped.
                        case "fitToPage":
                            sheet.Protection.Calc.Recalculate = reader.aac();
                            continue;
                        case "summaryRight":
                            sheet.Protection.View.ShowColumnHeaders = reader.aac();
                            continue;
                        case "summaryBelow":
                            sheet.Protection.View.ShowRowHeaders = reader.aac();
                            continue;
                        case "applyStyles":
                            sheet.Protection.View.ShowFormulas = reader.aac();
                            continue;
                        case "showOutlineSymbols":
                            break;
                        default:
                            continue;
                    }

                    sheet.Protection.View.ShowGridlines = reader.aac();
                }
            }
        }
    }
}
