/*
 * Turns a DataLabelBlock into a color-scheme document and saves it as a standalone part. WriteTo
 * builds a ColorScheme from the block and hands it to ColorsPart for writing. The scheme's entries
 * come from the first source that applies, in this order: the block's RGB color groups, then its
 * color specs with their own tints and shades, then every label pair combined with every color
 * spec. Each entry is either an srgbClr holding a hex string or a schemeClr carrying lumMod/lumOff
 * modifiers.
 */
#nullable enable

using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Colors;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using SchemeColor = GrapeCity.Documents.Excel.Drawing.OOModels.SchemeColor;
using ColorTransform = GrapeCity.Documents.Excel.AutoIo.Colors.ColorTransform;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GrapeCity.Documents.Excel;

internal class ColorStyleWriter : ExportPart
{
    private readonly DataLabelBlock _colorStyleData;

    /// <summary>
    /// The block is stored as given; if it is null, MakeDto returns null and the part is saved with
    /// no Style.
    /// </summary>
    public ColorStyleWriter(DataLabelBlock cspr) : base(null)
    {
        _colorStyleData = cspr;
    }

    public override bool IsStandalone => true;

    public override void WriteTo(Stream stream)
    {
        var driver = new ColorsPart() {Style = this.MakeDto(_colorStyleData)};
        driver.Save(stream);
    }


    private AutoIo.Colors.ColorScheme? MakeDto(DataLabelBlock? csd)
    {
        if (csd == null)
        {
            return null;
        }

        // A Language that is null or not numeric, such as "en", gives index 10, while "3" gives 3.
        var mlt = int.TryParse(csd.Language, out var i) ? i : 10;
        return new AutoIo.Colors.ColorScheme()
        {
            Index = mlt,
            Name = csd.Method,
            Description = "colorStyle",
            Entries = MakeDtos(csd)
        };
    }

    private IReadOnlyList<ThemeColorSet>? MakeDtos(DataLabelBlock? csd)
    {
        if (csd == null)
        {
            return null;
        }

        var cof = new List<ThemeColorSet>();

        // Any color groups take priority, and the specs and label pairs are then ignored entirely.
        if (csd.ColorGroups.Count > 0)
        {
            foreach (var csd1 in csd.ColorGroups)
            {
                cof.Add(MakeDto(csd1));
            }

            return cof;
        }

        // With no label pairs, each spec's list holds all of its tint entries (lumMod) followed by
        // all of its shade entries (lumOff).
        if (csd.LabelPairs.Count < 1)
        {
            foreach (var csd1 in csd.ColorSpecs)
            {
                var list = new List<AutoIo.Colors.GradientStop2>();
                foreach (var tints in csd1.@as)
                {
                    list.Add(MakeLumModDto(tints));
                }

                foreach (var shades in csd1.at)
                {
                    list.Add(MakeLumOffDto(shades));
                }

                cof.Add(MakeDto(csd1, list));
            }

            return cof;
        }

        // Every pair is repeated for every spec, so 2 pairs and 3 specs give 6 entries, each with
        // at most one lumMod followed by one lumOff.
        foreach (var csd1 in csd.LabelPairs)
        {
            foreach (var csd2 in csd.ColorSpecs)
            {
                var list = new List<AutoIo.Colors.GradientStop2>();
                if (csd1.LumMod != null)
                {
                    list.Add(MakeLumModDto(csd1.LumMod));
                }

                if (csd1.LumOff != null)
                {
                    list.Add(MakeLumOffDto(csd1.LumOff));
                }

                cof.Add(MakeDto(csd2, list));
            }
        }

        return cof;
    }

    private ThemeColorSet? MakeDto(OoRgbColor? csd)
    {
        if (csd?.bj == null)
        {
            return null;
        }

        // Each byte becomes two lowercase hex digits, so bytes 255, 0 and 16 give "ff0010".
        var hex = string.Concat(csd.bj.Select(b => b.ToString("x2")));
        return new ThemeColorSet()
        {
            Theme = "srgbClr",
            Variant = hex,
            Gradients = new AutoIo.Colors.GradientStop2[] { }
        };
    }

    /// <summary>
    /// The scheme color's bf value is written as text, and the caller's list becomes its gradients.
    /// </summary>
    private static ThemeColorSet? MakeDto(SchemeColor csd1, IReadOnlyList<AutoIo.Colors.GradientStop2> list)
    {
        if (csd1 == null)
        {
            return null;
        }

        return new ThemeColorSet()
        {
            Theme = "schemeClr",
            Variant = csd1.bf.ToString(),
            Gradients = list
        };
    }

    private static AutoIo.Colors.GradientStop2? MakeLumOffDto(ColorModifierModel csd)
    {
        if (csd == null)
        {
            return null;
        }

        return new AutoIo.Colors.GradientStop2()
        {
            Name = "lumOff",
            Transform = new ColorTransform()
            {
                Method = csd.b.ToString()
            }
        };
    }

    /// <summary>
    /// Mirrors MakeLumOffDto apart from the name, writing the modifier's b value as text.
    /// </summary>
    private static AutoIo.Colors.GradientStop2? MakeLumModDto(ColorModifierModel csd)
    {
        if (csd == null)
        {
            return null;
        }

        return new AutoIo.Colors.GradientStop2()
        {
            Name = "lumMod",
            Transform = new ColorTransform()
            {
                Method = csd.b.ToString()
            }
        };
    }
    
}
