namespace GrapeCity.Documents.Excel
{
    /// <summary>A cell decoration's icon: its image, size and where it stands in the cell.</summary>
    public interface ICellDecorationIcon
    {
        string Src { get; }

        int Width { get; }

        int Height { get; }

        IconPosition Position { get; }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>A number-or-text value of the colour JSON (NumberValue when it is a number).</summary>
    internal class ColorSpec
    {
        public double? NumberValue;

        public string TextValue;

        public override string ToString() => NumberValue.HasValue ? NumberValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : TextValue;
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>The font of a JSON cell style: bold (f), italic (e), size (g) and the font names (h, the first is used).</summary>
    internal partial class FontInfo2
    {
        public bool e;

        public bool f;

        public double g;

        public string[] h;

        /// <summary>A copy with its own list of names.</summary>
        public FontInfo2 Clone()
        {
            FontInfo2 copy = (FontInfo2)this.MemberwiseClone();
            copy.h = (string[])this.h?.Clone();
            return copy;
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What a paste gathers while it copies a sheet's parts: the names of the defined names the
    /// copied formulas refer to (a), copied to the target sheet once the cells are in.
    /// </summary>
    internal sealed class PasteContext
    {
        public readonly System.Collections.Generic.HashSet<string> a = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>One icon of a custom icon set (a cfIcon): its icon set (IconSet) and the icon's index in it (IconIndex).</summary>
    internal struct IconSetEntry
    {
        public IconSetType IconSet;

        public int IconIndex;
    }
}
