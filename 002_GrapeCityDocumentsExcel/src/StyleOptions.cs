using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The alignment of a JSON cell style: horizontal (a) and vertical (b) alignment, word wrap
    /// (c), indent (d), shrink to fit (e), text orientation in degrees (f) and vertical text (g),
    /// each counting only once set: d(key)/IsSet(key) tell which are, by the keys af..al (the
    /// same as the *Property keys). The readable names are the same values.
    /// </summary>
    internal sealed class StyleOptions
    {
        public static readonly int af = 1;
        public static readonly int ag = 2;
        public static readonly int ah = 4;
        public static readonly int ai = 8;
        public static readonly int aj = 16;
        public static readonly int ak = 32;
        public static readonly int al = 64;

        public static int HorizontalAlignmentProperty => af;
        public static int VerticalAlignmentProperty => ag;
        public static int WordWrapProperty => ah;
        public static int TextIndentProperty => ai;
        public static int ShrinkToFitProperty => aj;
        public static int IsVerticalTextProperty => ak;
        public static int TextOrientationProperty => al;

        private int set;
        private HorizontalAlignment2 horizontal;
        private VerticalAlignment2 vertical;
        private bool wrap;
        private int indent;
        private bool shrink;
        private double orientation;
        private bool verticalText;

        public HorizontalAlignment2 a { get => horizontal; set { horizontal = value; set |= af; } }

        public VerticalAlignment2 b { get => vertical; set { vertical = value; set |= ag; } }

        public bool c { get => wrap; set { wrap = value; set |= ah; } }

        public int d { get => indent; set { indent = value; set |= ai; } }

        public bool e { get => shrink; set { shrink = value; set |= aj; } }

        public double f { get => orientation; set { orientation = value; set |= al; } }

        public bool g { get => verticalText; set { verticalText = value; set |= ak; } }

        public HorizontalAlignment2 HorizontalAlignment { get => a; set => a = value; }

        public VerticalAlignment2 VerticalAlignment { get => b; set => b = value; }

        public bool WordWrap { get => c; set => c = value; }

        public int TextIndent { get => d; set => d = value; }

        public bool ShrinkToFit { get => e; set => e = value; }

        public double TextOrientation { get => f; set => f = value; }

        public bool IsVerticalText { get => g; set => g = value; }

        /// <summary>Whether the value of the key is set.</summary>
        public bool IsSet(int key) => (set & key) == key;

        public bool Contains(int key) => IsSet(key);

        /// <summary>Whether any value is set.</summary>
        public bool HasValues => set != 0;

        public StyleOptions Clone() => (StyleOptions)MemberwiseClone();
    }
}
