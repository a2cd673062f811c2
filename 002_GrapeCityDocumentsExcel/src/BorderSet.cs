/*
 * Holds one integer per border position of a cell (left, right, top and bottom, the inner
 * horizontal and vertical lines, and both diagonals) in a PropertyBag keyed by static PropertyKey
 * objects. Each key is defined once with its name, the value -1, the int value type and BorderSet
 * as owner. Each property reads through GetValue<int> and writes through SetValue with that key,
 * so the keys, not fields, carry the data.
 */
namespace GrapeCity.Documents.Excel
{
    internal class BorderSet : PropertyBag
    {
        /// <summary>
        /// Define receives -1 for all eight keys, so any code that treats -1 specially applies to
        /// every side alike. A new side needs both a key here and a matching int property below.
        /// </summary>
        public static readonly PropertyKey LeftProperty = PropertyKey.Define("Left", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey RightProperty = PropertyKey.Define("Right", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey TopProperty = PropertyKey.Define("Top", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey BottomProperty = PropertyKey.Define("Bottom", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey HorizontalProperty = PropertyKey.Define("Horizontal", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey VerticalProperty = PropertyKey.Define("Vertical", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey DiagonalUpProperty = PropertyKey.Define("DiagonalUp", -1, typeof(int), typeof(BorderSet));
        public static readonly PropertyKey DiagonalDownProperty = PropertyKey.Define("DiagonalDown", -1, typeof(int), typeof(BorderSet));

        public int Left
        {
            get { return GetValue<int>(LeftProperty); }
            set { SetValue(LeftProperty, value); }
        }
        public int Right
        {
            get { return GetValue<int>(RightProperty); }
            set { SetValue(RightProperty, value); }
        }
        public int Top
        {
            get { return GetValue<int>(TopProperty); }
            set { SetValue(TopProperty, value); }
        }
        public int Bottom
        {
            get { return GetValue<int>(BottomProperty); }
            set { SetValue(BottomProperty, value); }
        }
        public int Horizontal
        {
            get { return GetValue<int>(HorizontalProperty); }
            set { SetValue(HorizontalProperty, value); }
        }
        public int Vertical
        {
            get { return GetValue<int>(VerticalProperty); }
            set { SetValue(VerticalProperty, value); }
        }
        public int DiagonalUp
        {
            get { return GetValue<int>(DiagonalUpProperty); }
            set { SetValue(DiagonalUpProperty, value); }
        }
        public int DiagonalDown
        {
            get { return GetValue<int>(DiagonalDownProperty); }
            set { SetValue(DiagonalDownProperty, value); }
        }
    }
}
