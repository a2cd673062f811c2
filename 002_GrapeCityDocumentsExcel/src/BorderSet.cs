namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds one int index for each of the eight border edges.
    /// </summary>
    internal class BorderSet : PropertyBag
    {
        /// <summary>
        /// Every edge defaults to -1. Left, right, top, bottom, inner horizontal, inner vertical
        /// and both diagonals are each set on their own.
        /// </summary>
        public static readonly PropertyKey LeftProperty = PropertyKey.b("Left", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey RightProperty = PropertyKey.b("Right", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey TopProperty = PropertyKey.b("Top", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey BottomProperty = PropertyKey.b("Bottom", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey HorizontalProperty = PropertyKey.b("Horizontal", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey VerticalProperty = PropertyKey.b("Vertical", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey DiagonalUpProperty = PropertyKey.b("DiagonalUp", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey DiagonalDownProperty = PropertyKey.b("DiagonalDown", -1, typeof(int), typeof(BorderSet));

        public int Left
        {
            get { return e<int>(LeftProperty); }
            set { b(LeftProperty, value); }
        }
        public int Right
        {
            get { return e<int>(RightProperty); }
            set { b(RightProperty, value); }
        }
        public int Top
        {
            get { return e<int>(TopProperty); }
            set { b(TopProperty, value); }
        }
        public int Bottom
        {
            get { return e<int>(BottomProperty); }
            set { b(BottomProperty, value); }
        }
        public int Horizontal
        {
            get { return e<int>(HorizontalProperty); }
            set { b(HorizontalProperty, value); }
        }
        public int Vertical
        {
            get { return e<int>(VerticalProperty); }
            set { b(VerticalProperty, value); }
        }
        public int DiagonalUp
        {
            get { return e<int>(DiagonalUpProperty); }
            set { b(DiagonalUpProperty, value); }
        }
        public int DiagonalDown
        {
            get { return e<int>(DiagonalDownProperty); }
            set { b(DiagonalDownProperty, value); }
        }
    }
}
