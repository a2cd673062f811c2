namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The borders of a JSON cell style: left (a), right (b), top (c), bottom (d), the inner
    /// horizontal (e) and vertical (f) lines and the down (g) and up (h) diagonals, each counting
    /// only once set: IsSet(key) tells which are, by the keys v, w, x, y, ab, ac, ae, ad (the same
    /// as the *Property keys). The readable names are the same values.
    /// </summary>
    internal sealed class GradientModel
    {
        public static readonly int v = 1;
        public static readonly int w = 2;
        public static readonly int x = 4;
        public static readonly int y = 8;
        public static readonly int ab = 16;
        public static readonly int ac = 32;
        public static readonly int ad = 64;
        public static readonly int ae = 128;

        public static int LeftProperty => v;
        public static int RightProperty => w;
        public static int TopProperty => x;
        public static int BottomProperty => y;
        public static int HorizontalProperty => ab;
        public static int VerticalProperty => ac;
        public static int DiagonalUpProperty => ad;
        public static int DiagonalDownProperty => ae;

        private int set;
        private RangeModel left, right, top, bottom, horizontal, vertical, diagonalDown, diagonalUp;

        public RangeModel a { get => left; set { left = value; set |= v; } }

        public RangeModel b { get => right; set { right = value; set |= w; } }

        public RangeModel c { get => top; set { top = value; set |= x; } }

        public RangeModel d { get => bottom; set { bottom = value; set |= y; } }

        public RangeModel e { get => horizontal; set { horizontal = value; set |= ab; } }

        public RangeModel f { get => vertical; set { vertical = value; set |= ac; } }

        public RangeModel g { get => diagonalDown; set { diagonalDown = value; set |= ae; } }

        public RangeModel h { get => diagonalUp; set { diagonalUp = value; set |= ad; } }

        public RangeModel Left { get => a; set => a = value; }

        public RangeModel Right { get => b; set => b = value; }

        public RangeModel Top { get => c; set => c = value; }

        public RangeModel Bottom { get => d; set => d = value; }

        public RangeModel Horizontal { get => e; set => e = value; }

        public RangeModel Vertical { get => f; set => f = value; }

        public RangeModel DiagonalDown { get => g; set => g = value; }

        public RangeModel DiagonalUp { get => h; set => h = value; }

        /// <summary>Whether the border of the key is set.</summary>
        public bool IsSet(int key) => (set & key) == key;

        public GradientModel Clone() => (GradientModel)MemberwiseClone();
    }
}
