/*
 * Holds a constant two-dimensional array literal for a formula syntax tree, and checks the whole
 * array every time it is assigned, including from the constructor. Validation walks every element
 * row by row and throws before the field is replaced, so a rejected assignment leaves the previous
 * array in place. Visitors reach the node through AcceptCore, which dispatches to VisitArray.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    using GrapeCity.Documents.Excel.Resources;

    /// <summary>
    /// A two-dimensional horizontal and vertical array of values.
    /// </summary>
    public class ArrayNode : ConstNode
    {
        /// <summary>
        /// Gets or sets the elements of the array.
        /// </summary>
        /// <remarks>
        /// The elements cannot by a null or empty array. For example, the elements can be:
        /// "{{0,1,2},{0.5,1.6,1.1}}" which is a 2 rows 3 columns array: 
        /// 0, 1, 2
        /// 0.5, 1.6, 1.1.
        /// </remarks>
        public object[,] Elements
        {
            get
            {
                return this.m_elements;
            }

            set
            {
                // Validation runs before the store, so a value that throws never replaces the
                // current array.
                ValidateElements(value);
                this.m_elements = value;
            }
        }
        /// <summary>
        /// Throws on a null array, on an array whose lower bound in either dimension is not zero,
        /// and on an array with no elements; for example, a 0x3 array has Length 0 and is rejected.
        /// Otherwise each element goes through ValidateElementType.
        /// </summary>
        private static void ValidateElements(object[,] value)
        {
            if (value == null)
                throw new System.ArgumentNullException("value");

            // The loops below index from 0, so arrays built with other lower bounds (possible
            // through Array.CreateInstance) are refused here.
            if (value.GetLowerBound(0) != 0 || value.GetLowerBound(1) != 0)
                throw new System.ArgumentException(LocalizedMessages.ArrayElementsShouldBeZeroBaseIndex);

            if (value.Length == 0)
                throw new System.ArgumentException(LocalizedMessages.ArrayElementsShouldNotBeEmpty);

            // GetLength(0) counts rows and GetLength(1) columns; for {{0,1,2},{0.5,1.6,1.1}} this
            // checks 2 x 3 = 6 elements.
            for (int i = 0; i < value.GetLength(0); i++)
            {
                for (int j = 0; j < value.GetLength(1); j++)
                {
                    ValidateElementType(value[i,j]);
                }
            }
        }

        /// <summary>
        /// Accepts CalcError, string, bool, double, float and the integral and decimal primitive
        /// types, and throws for null or anything else. For example, a char has TypeCode.Char and a
        /// DateTime has TypeCode.DateTime, so both reach the exception with their full type name.
        /// </summary>
        private static void ValidateElementType(object value)
        {
            if (value == null)
                throw new System.ArgumentException(LocalizedMessages.ArrayElementValueShoudNotBeNull);

            // CalcError, double and float values also get a value check from CalculationHelper,
            // which may throw.
            if (value is CalcError)
            {
                CalculationHelper.CheckErrorValue((CalcError)value);
                return;
            }
            if (value is string)
                return;
            if (value is bool)
                return;
            if (value is double)
            {
                CalculationHelper.CheckDoubleValue((double)value);
                return;
            }
            if (value is float)
            {
                CalculationHelper.CheckFloatValue((float)value);
                return;
            }
            // Convert.GetTypeCode gives TypeCode.Object for objects that are not IConvertible, so
            // they fall through to the exception.
            switch (System.Convert.GetTypeCode(value))
            {
                case System.TypeCode.Byte:
                case System.TypeCode.SByte:
                case System.TypeCode.Int16:
                case System.TypeCode.Int32:
                case System.TypeCode.Int64:
                case System.TypeCode.UInt16:
                case System.TypeCode.UInt32:
                case System.TypeCode.UInt64:
                case System.TypeCode.Decimal:
                    return;
            }
            throw new System.ArgumentException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                             LocalizedMessages.ArrayElementValueNotSupport,
                                                             value.GetType().FullName));
        }
        
        /// <summary>
        /// Written only through the Elements setter, so after construction it holds a validated
        /// array.
        /// </summary>
        private object[,] m_elements;

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayNode"/> class with the specified 
        /// <see cref="Elements"/>.
        /// </summary>
        /// <param name="elements">The elements of the array.</param>
        public ArrayNode(object[,] elements)
        {
            // Assigning through the property makes the constructor validate too, so an ArrayNode
            // cannot be created with null or empty elements.
            Elements = elements;
        }

        internal override void AcceptCore(SyntaxNodeVisitor visitor)
        {
            visitor.VisitArray(this);
        }
    }
}
