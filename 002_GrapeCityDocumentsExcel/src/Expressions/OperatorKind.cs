namespace GrapeCity.Documents.Excel.Expressions
{
    /// <summary>
    /// Indicates the kind of an operator.<para>
    /// See the links at https://www.excel-easy.com/introduction/operators.html, details are as follows: <br/>
    /// https://www.excel-easy.com/examples/percentages.html <br/>
    /// https://www.excel-easy.com/examples/text-concatenation.html <br/>
    /// https://www.excel-easy.com/examples/range-union-intersection.html <br/>
    /// </para>
    /// </summary>
    public enum OperatorKind : byte
    {
        /// <summary>
        /// Addition operator +, e.g. 1+2 = 3.
        /// </summary>
        Addition = 1,

        /// <summary>
        /// Subtraction operator -, e.g. 1-2 = -1.
        /// </summary>
        Subtraction,

        /// <summary>
        /// Multiplication operator *, e.g. 1*2 = 2.
        /// </summary>
        Multiply,

        /// <summary>
        /// Division operator /, e.g. 1/2 = 0.5.
        /// </summary>
        Division,

        /// <summary>
        /// Exponentiation operator ^, e.g. 2^2 = 4.
        /// </summary>
        Exponent,

        /// <summary>
        /// Percentage operator %, e.g. 50%, In Excel, percentages are stored as decimals, for example, 5% is stored as 0.05, and 45 percent is stored as  0.45.
        /// </summary>
        Percentage,

        /// <summary>
        /// Concatenate operator &amp;, e.g. "Hello" &amp; " " &amp; "World". <br/>
        /// A number is surrounded by double-quote("), for example, "102030".
        /// </summary>
        Concatenate,

        /// <summary>
        /// Range operator :, e.g. A1:B2
        /// </summary>
        Range,

        /// <summary>
        /// Union operator ,, e.g. A1:B2,C1:D2
        /// </summary>
        Union,

        /// <summary>
        /// Intersect operator blank, e.g. C1:D2 C2:C3
        /// </summary>
        Intersection,

        /// <summary>
        /// Spill operator#, e.g. A1#
        /// </summary>
        Spill,

        /// <summary>
        /// a single value.
        /// </summary>
        Single,

        /// <summary>
        /// Equality operator =, e.g. 1=2.
        /// </summary>
        Equality,

        /// <summary>
        /// Inequality operator &lt;&gt;, 1&lt;&gt;2
        /// </summary>
        Inequality,

        /// <summary>
        /// Inequality operator &lt;, 2&lt;3
        /// </summary>
        LessThan,

        /// <summary>
        /// Inequality operator &lt; and =, 3&lt;=4
        /// </summary>
        LessThanOrEqual,

        /// <summary>
        /// Inequality operator &gt;, e.g. 3&gt;2
        /// </summary>
        GreaterThan,

        /// <summary>
        /// Inequality operator &gt; and =, 3&gt;=2
        /// </summary>
        GreaterThanOrEqual,

        // non-Excel operators
        /// <summary>
        /// Dot operator ., for internal use.
        /// </summary>
        Dot,
    }
}
