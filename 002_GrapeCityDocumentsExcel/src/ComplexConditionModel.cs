namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A fill of a JSON cell style whose values count only once set: d(key) (IsSet, HasValue)
    /// tells which keys are. Each key is one bit.
    /// </summary>
    internal abstract class FlaggedFillStyle : FillStyle
    {
        private int set;

        /// <summary>Marks the value of the key set.</summary>
        protected void MarkSet(int key)
        {
            this.set |= key;
        }

        /// <summary>Whether the value of the key is set.</summary>
        public bool d(int key) => (this.set & key) == key;

        public bool IsSet(int key) => this.d(key);

        public bool HasValue(int key) => this.d(key);
    }

    /// <summary>
    /// The gradient fill of a JSON cell style: its stops (a: position and colour text each), the
    /// left (b), right (c), top (d) and bottom (e) of a path gradient and the angle of a linear
    /// one (f), each counting only once set, by the keys u..z (the same as the *Property keys).
    /// The readable names are the same values.
    /// </summary>
    internal sealed class ComplexConditionModel : FlaggedFillStyle
    {
        public static readonly int u = 1;
        public static readonly int v = 2;
        public static readonly int w = 4;
        public static readonly int x = 8;
        public static readonly int y = 16;
        public static readonly int z = 32;

        public static int StopsProperty => u;
        public static int LeftProperty => v;
        public static int RightProperty => w;
        public static int TopProperty => x;
        public static int BottomProperty => y;
        public static int DegreeProperty => z;

        private OwnedList<ComplexConditionItemModel> stops;
        private double left;
        private double right;
        private double top;
        private double bottom;
        private double degree;

        public OwnedList<ComplexConditionItemModel> a { get => stops; set { stops = value; MarkSet(u); } }

        public double b { get => left; set { left = value; MarkSet(v); } }

        public double c { get => right; set { right = value; MarkSet(w); } }

        public new double d { get => top; set { top = value; MarkSet(x); } }

        public double e { get => bottom; set { bottom = value; MarkSet(y); } }

        public double f { get => degree; set { degree = value; MarkSet(z); } }

        public OwnedList<ComplexConditionItemModel> Stops { get => a; set => a = value; }

        public double Left { get => b; set => b = value; }

        public double Right { get => c; set => c = value; }

        public double Top { get => d; set => d = value; }

        public double Bottom { get => e; set => e = value; }

        public double Degree { get => f; set => f = value; }
    }

    /// <summary>A stop of a JSON gradient fill: its position (a, 0 to 1) and colour text (b).</summary>
    internal sealed class ComplexConditionItemModel
    {
        public double a;

        public string b;

        public double Position { get => a; set => a = value; }

        public string Color { get => b; set => b = value; }
    }
}
