using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The format string of a cell style's display options (a "formatter" of the JSON form): the
    /// formatter text (f), the formula it stands for (g), the sheet it is anchored on (h) and its
    /// anchor cell (i row, j column; unset when the format is not shared). The readable names are
    /// the same values.
    /// </summary>
    internal sealed class FormatOptions : ICloneable, IEquatable<FormatOptions>
    {
        public string f;

        public string g;

        public string h;

        public int? i;

        public int? j;

        public string Formatter { get => f; set => f = value; }

        public string Expression { get => g; set => g = value; }

        public string SheetName { get => h; set => h = value; }

        public int? Row { get => i; set => i = value; }

        public int? Column { get => j; set => j = value; }

        public object Clone() => MemberwiseClone();

        public bool Equals(FormatOptions other)
        {
            return other != null && f == other.f && g == other.g && h == other.h && i == other.i && j == other.j;
        }

        public override bool Equals(object obj) => Equals(obj as FormatOptions);

        public override int GetHashCode() => HashCode.Combine(f, g, h, i, j);
    }
}
