using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The pattern fill of a JSON cell style: its pattern (a), foreground colour (b) and
    /// background colour (c) as colour texts, each counting only once set: d(key)/IsSet(key) tell
    /// which are, by the keys r, s, t (the same as the *Property keys). The readable names are
    /// the same values.
    /// </summary>
    internal sealed class BorderInfo : FillStyle
    {
        public static readonly int r = 1;
        public static readonly int s = 2;
        public static readonly int t = 4;

        public static int PatternTypeProperty => r;
        public static int ForegroundColorProperty => s;
        public static int BackgroundColorProperty => t;

        private int set;
        private FillPatternKind pattern;
        private string foreground;
        private string background;

        public FillPatternKind a { get => pattern; set { pattern = value; set |= r; } }

        public string b { get => foreground; set { foreground = value; set |= s; } }

        public string c { get => background; set { background = value; set |= t; } }

        public FillPatternKind PatternType { get => a; set => a = value; }

        public string ForegroundColor { get => b; set => b = value; }

        public string BackgroundColor { get => c; set => c = value; }

        /// <summary>Whether the value of the key is set.</summary>
        public bool d(int key) => (set & key) == key;

        public bool IsSet(int key) => d(key);

        public bool HasValue(int key) => d(key);
    }
}
