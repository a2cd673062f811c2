using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One border side of a JSON cell style: its line style (a) and colour text (b), each
    /// counting only once set: d(key)/IsSet(key) tell which are, by the keys j (style) and h
    /// (colour) — the same as StyleProperty and ColorProperty. Style and Color are the same values.
    /// </summary>
    internal sealed class RangeModel
    {
        public static readonly int h = 1;
        public static readonly int j = 2;

        public static int ColorProperty => h;
        public static int StyleProperty => j;

        private int set;
        private AutoIo.Styles.BorderLineStyle2 style;
        private string color;

        public AutoIo.Styles.BorderLineStyle2 a { get => style; set { style = value; set |= j; } }

        public string b { get => color; set { color = value; set |= h; } }

        public AutoIo.Styles.BorderLineStyle2 Style { get => a; set => a = value; }

        public string Color { get => b; set => b = value; }

        public bool d(int key) => (set & key) == key;

        public bool IsSet(int key) => d(key);

        public RangeModel Clone() => (RangeModel)MemberwiseClone();
    }
}
