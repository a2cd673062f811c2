using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The font of a JSON cell style (CSS-like): the shorthand font (a), colour (b), theme font
    /// (c: "headings" or "body"), family (d), style (e: "italic"), weight (f: "bold" or a number),
    /// size (o), vertical alignment (p) and text decoration (q), each counting only once set:
    /// IsSet(key) tells which are, by the keys g (font), h (colour), i (family), j (style),
    /// k (weight), l (size), m (vertical alignment), n (decoration) — the same as the *Property
    /// keys. The readable names are the same values.
    /// </summary>
    internal sealed class BindingModel
    {
        public static readonly int g = 1;
        public static readonly int h = 2;
        public static readonly int i = 4;
        public static readonly int j = 8;
        public static readonly int k = 16;
        public static readonly int l = 32;
        public static readonly int m = 64;
        public static readonly int n = 128;

        public static int FontProperty => g;
        public static int ColorProperty => h;
        public static int FontFamilyProperty => i;
        public static int FontStyleProperty => j;
        public static int FontWeightProperty => k;
        public static int FontSizeProperty => l;
        public static int VerticalAlignmentProperty => m;
        public static int TextDecorationProperty => n;

        private int set;
        private RuleEntry font;
        private string color;
        private string family;
        private string style;
        private string weight;
        private string size;
        private VerticalAlignment2 vertical;
        private FontUnderlineKinds decoration;

        public RuleEntry a { get => font; set { font = value; set |= g; } }

        public string b { get => color; set { color = value; set |= h; } }

        /// <summary>The theme font ("headings" or "body"); it has no key of its own.</summary>
        public string c;

        public string d { get => family; set { family = value; set |= i; } }

        public string e { get => style; set { style = value; set |= j; } }

        public string f { get => weight; set { weight = value; set |= k; } }

        public string o { get => size; set { size = value; set |= l; } }

        public VerticalAlignment2 p { get => vertical; set { vertical = value; set |= m; } }

        public FontUnderlineKinds q { get => decoration; set { decoration = value; set |= n; } }

        public RuleEntry Font { get => a; set => a = value; }

        public string Color { get => b; set => b = value; }

        public string ThemeFont { get => c; set => c = value; }

        public string FontFamily { get => d; set => d = value; }

        public string FontStyle { get => e; set => e = value; }

        public string FontWeight { get => f; set => f = value; }

        public string FontSize { get => o; set => o = value; }

        public VerticalAlignment2 VerticalAlignment { get => p; set => p = value; }

        public FontUnderlineKinds TextDecoration { get => q; set => q = value; }

        public bool IsSet(int key) => (set & key) == key;

        public BindingModel Clone() => (BindingModel)MemberwiseClone();
    }

    /// <summary>
    /// The CSS font shorthand of a JSON cell style, parsed: its font families (d), size (c),
    /// bold (b) and italic (a), each counting only once set: IsSet(key) tells which are, by the
    /// keys q (families), l (size), p (bold) and o (italic).
    /// </summary>
    internal sealed class RuleEntry
    {
        public static readonly int l = 1;
        public static readonly int o = 2;
        public static readonly int p = 4;
        public static readonly int q = 8;

        private int set;
        private bool italic;
        private bool bold;
        private double size;
        private string[] families;

        public bool a { get => italic; set { italic = value; set |= o; } }

        public bool b { get => bold; set { bold = value; set |= p; } }

        public double c { get => size; set { size = value; set |= l; } }

        public string[] d { get => families; set { families = value; set |= q; } }

        public bool IsSet(int key) => (set & key) == key;
    }
}
