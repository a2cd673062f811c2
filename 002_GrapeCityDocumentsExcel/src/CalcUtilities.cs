using System;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Numbers compared as the sheet compares them: two numbers that agree to 15 significant digits
    /// are equal (AreEqual, d), and only numbers that differ beyond that are less (IsLess) or greater (IsGreater); the
    /// sort comparers and MIN/MAX's extremes use it so that rounding noise does not reorder them.
    /// </summary>
    internal static class DoubleCompare
    {
        private const double Tolerance = 1e-15;

        /// <summary>The numbers are equal to 15 significant digits.</summary>
        public static bool AreEqual(double x, double y)
        {
            if (x == y)
            {
                return true;
            }
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsInfinity(x) || double.IsInfinity(y))
            {
                return false;
            }
            return Math.Abs(x - y) <= Math.Max(Math.Abs(x), Math.Abs(y)) * Tolerance;
        }

        /// <summary>The same test as AreEqual (a flag value read as a number, SheetDataReader).</summary>
        public static bool d(double x, double y) => AreEqual(x, y);

        /// <summary>x is less than y beyond 15 significant digits.</summary>
        public static bool IsLess(double x, double y) => x < y && !AreEqual(x, y);

        /// <summary>x is greater than y beyond 15 significant digits.</summary>
        public static bool IsGreater(double x, double y) => x > y && !AreEqual(x, y);
    }

    /// <summary>
    /// A few StringBuilders kept per thread for the text builders that make many short strings
    /// (escaping, wildcard stripping, number formats, style names): one is taken with a capacity
    /// (Acquire; Alloc, Rent and a are the same), and given back either as it is (Release) or
    /// with its text (ToStringAndRelease; ReturnAndFree, ReturnAndToString and c are the same).
    /// A builder grown past MaxCapacity is not kept.
    /// </summary>
    internal static class StringBuilderPool
    {
        private const int MaxCapacity = 360;

        [ThreadStatic]
        private static StringBuilder cached;

        public static StringBuilder Acquire(int capacity)
        {
            if (capacity <= MaxCapacity)
            {
                StringBuilder builder = cached;
                if (builder != null && capacity <= builder.Capacity)
                {
                    cached = null;
                    builder.Clear();
                    return builder;
                }
            }
            return new StringBuilder(capacity);
        }

        public static StringBuilder Alloc(int capacity) => Acquire(capacity);

        public static StringBuilder Rent(int capacity) => Acquire(capacity);

        public static StringBuilder a(int capacity) => Acquire(capacity);

        public static void Release(StringBuilder builder)
        {
            if (builder != null && builder.Capacity <= MaxCapacity)
            {
                cached = builder;
            }
        }

        public static string ToStringAndRelease(StringBuilder builder)
        {
            string text = builder.ToString();
            Release(builder);
            return text;
        }

        public static string ReturnAndFree(StringBuilder builder) => ToStringAndRelease(builder);

        public static string ReturnAndToString(StringBuilder builder) => ToStringAndRelease(builder);

        public static string c(StringBuilder builder) => ToStringAndRelease(builder);
    }
}
