namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Comparisons of two numbers that count numbers equal to 15 significant digits as equal (the
    /// rules' thresholds, a boolean or date read as a number, a font size against its minimum):
    /// a greater (IsGreater), b less, c equal, d greater or equal, e less or equal.
    /// </summary>
    internal static class ComparisonHelper
    {
        public static bool a(double x, double y) => DoubleCompare.IsGreater(x, y);

        public static bool IsGreater(double x, double y) => a(x, y);

        public static bool b(double x, double y) => DoubleCompare.IsLess(x, y);

        public static bool c(double x, double y) => DoubleCompare.AreEqual(x, y);

        public static bool d(double x, double y) => x > y || DoubleCompare.AreEqual(x, y);

        public static bool e(double x, double y) => x < y || DoubleCompare.AreEqual(x, y);
    }
}
