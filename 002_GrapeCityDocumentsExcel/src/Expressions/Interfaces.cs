/*
 * Defines the token record for formula text and the two option holders that steer parsing and
 * unparsing. FormulaToken stores a kind, a subtype, a half-open span of source positions and an
 * optional row and column. It classifies itself through range checks that depend on the
 * declaration order of TokenKind, and through a precedence table. ParseContext and UnParseContext
 * are mutable settings bags that both start from SyntaxTable.Invariant. Each exposes one shared
 * static Default instance, so a property changed on Default is seen by every caller that uses it.
 */
using System;

namespace GrapeCity.Documents.Excel.Expressions
{

    /// <summary>
    /// All fields are public and writable, so a token's kind or span can be changed after
    /// construction without any check.
    /// </summary>
    internal class FormulaToken
    {
        public TokenKind Kind;
        public int Subtype;
        /// <summary>
        /// Start is inclusive and End is exclusive, so Length is End minus Start; for example,
        /// start 4 with length 3 gives End 7 and Length 3.
        /// </summary>
        public int Start;
        public int End;
        public int Row;
        public int Column;
        public int Length { get { return End - Start; } }
        /// <summary>
        /// This range test depends on TokenKind's numeric order: every kind declared from Not
        /// through Subtype counts, so reordering or inserting enum members changes which tokens
        /// qualify.
        /// </summary>
        public bool IsBinaryOperator { get { return Kind >= TokenKind.Not && Kind <= TokenKind.Subtype; } }
        public bool IsReference { get { return Kind == TokenKind.Reference; } }
        public bool IsName { get { return Kind == TokenKind.Name; } }
        public bool IsNameSubtypeTwo { get { return Kind == TokenKind.Name && Subtype == 2; } }
        public bool IsNameSubtypeThree { get { return Kind == TokenKind.Name && Subtype == 3; } }
        /// <summary>
        /// This is also an ordinal range check, covering every kind declared between
        /// GreaterThanOrEqualto and DynamicRange inclusive.
        /// </summary>
        public bool IsExtendedOperator { get { return Kind >= TokenKind.GreaterThanOrEqualto && Kind <= TokenKind.DynamicRange; } }

        /// <summary>
        /// The three kinds excluded here still lie inside the extended range, so for them
        /// IsExtendedOperator is true but IsOtherOperator is false.
        /// </summary>
        public bool IsOtherOperator { get { return (IsExtendedOperator && Kind != TokenKind.Per && Kind != TokenKind.DynamicRange && Kind != TokenKind.Single); } }
        public bool IsAdditive { get { return Kind == TokenKind.Add || Kind == TokenKind.Sub; } }
        /// <summary>
        /// A higher number binds tighter; for example, Mul (3) outranks Add (2), and Dot (11) is
        /// the highest. Comparisons and every unlisted kind both return 0, so precedence alone
        /// cannot tell them apart.
        /// </summary>
        public int Precedence
        {
            get
            {
                switch (Kind)
                {
                    case TokenKind.Concat: return 1;
                    case TokenKind.Add:
                    case TokenKind.Sub: return 2;
                    case TokenKind.Mul:
                    case TokenKind.Div: return 3;
                    case TokenKind.Exp: return 4;
                    case TokenKind.Per: return 5;
                    case TokenKind.Union: return 6;
                    case TokenKind.Intersect: return 7;
                    case TokenKind.Range: return 8;
                    case TokenKind.DynamicRange: return 9;
                    case TokenKind.Single: return 10;
                    case TokenKind.EqualTo:
                    case TokenKind.NotEqualTo:
                    case TokenKind.LessThan:
                    case TokenKind.LessThanOrEqualTo:
                    case TokenKind.GreaterThan:
                    case TokenKind.GreaterThanOrEqualto: return 0;
                    case TokenKind.Dot: return 11;
                    default: return 0;
                }
            }
        }
        public bool IsAdditiveOrSingle { get { return Kind == TokenKind.Add || Kind == TokenKind.Sub || Kind == TokenKind.Single; } }
        /// <summary>
        /// Per is treated as a dynamic range here as well as DynamicRange itself, matching the pair
        /// excluded from IsOtherOperator.
        /// </summary>
        public bool IsDynamicRange { get { return Kind == TokenKind.Per || Kind == TokenKind.DynamicRange; } }
        /// <summary>
        /// The length is added to start without validation; a negative length leaves End below
        /// Start and makes Length negative.
        /// </summary>
        public FormulaToken(TokenKind kind, int subtype, int start, int length)
        {
            Kind = kind;
            Subtype = subtype;
            Start = start;
            End = start + length;
        }

        /// <summary>
        /// Row and Column stay 0 when the four-argument constructor is used, so 0 cannot be told
        /// apart from "not set".
        /// </summary>
        public FormulaToken(TokenKind kind, int subtype, int start, int length, int row, int column)
            : this(kind, subtype, start, length)
        {
            Row = row;
            Column = column;
        }
    }

    public class ParseContext
    {
        int baseRow;
        int baseColumn;
        bool isR1C1;
        char referenceChar;
        char stringChar;
        bool isSpacePreserved;
        bool isQuoteAware;
        bool isUnionAllowed;
        bool isTrimmed;
        SyntaxTable syntax;
        bool isEnabled;
        bool isStructured;
        bool dotAsOperator;

        /// <summary>
        /// Gets / sets the defined name's location.
        /// </summary>
        public int BaseRow
        {
            get { return baseRow; }
            set { baseRow = value; }
        }

        /// <summary>
        /// Gets / sets the defined name's location.
        /// </summary>
        public int BaseColumn
        {
            get { return baseColumn; }
            set { baseColumn = value; }
        }

        /// <summary>
        /// Gets/sets true for using R1C1 style (default), and false for using A1 style.
        /// </summary>
        public bool IsR1C1
        {
            get { return isR1C1; }
            set { isR1C1 = value; }
        }

        internal char ReferenceChar
        {
            get { return referenceChar; }
            set { referenceChar = value; }
        }

        internal char StringChar
        {
            get { return stringChar; }
            set { stringChar = value; }
        }

        internal bool IsSpacePreserved
        {
            get { return isSpacePreserved; }
            set { isSpacePreserved = value; }
        }

        internal bool IsQuoteAware
        {
            get { return isQuoteAware; }
            set { isQuoteAware = value; }
        }

        internal bool IsUnionAllowed
        {
            get { return isUnionAllowed; }
            set { isUnionAllowed = value; }
        }

        internal bool IsTrimmed
        {
            get { return isTrimmed; }
            set { isTrimmed = value; }
        }

        internal SyntaxTable Syntax
        {
            get { return syntax; }
            set { syntax = value; }
        }

        internal bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        /// <summary>
        /// Returns -1 for any text, including null, without reading the context's state.
        /// </summary>
        internal int FindIndex(string text) => -1;

        /// <summary>
        /// This is a single process-wide instance created at type initialization; changing its
        /// setters changes it for every user of Default.
        /// </summary>
        internal static ParseContext Default => defaultContext;

        internal bool IsStructured
        {
            get { return isStructured; }
            set { isStructured = value; }
        }

        /// <summary>
        /// ReferenceChar and StringChar take the first character of the invariant number group
        /// separator and list separator. BaseRow, BaseColumn and every boolean except IsEnabled
        /// keep their default values of 0 and false, so IsR1C1 starts false.
        /// </summary>
        public ParseContext()
        {
            Syntax = SyntaxTable.Invariant;
            ReferenceChar = Syntax.NumberFormat.NumberGroupSeparator[0];
            StringChar = Syntax.TextInfo.ListSeparator[0];
            IsEnabled = true;
        }

        public bool DotAsOperator
        {
            get { return dotAsOperator; }
            set { dotAsOperator = value; }
        }

        /// <summary>
        /// Because this initializer runs when the type is initialized, the constructor above runs
        /// once for the shared Default.
        /// </summary>
        private static readonly ParseContext defaultContext = new();
    }

    /// <summary>
    /// Holds the settings used when a formula is turned back into text, mirroring ParseContext's
    /// base position and reference-style options.
    /// </summary>
    public class UnParseContext
    {
        int baseRow;
        int baseColumn;
        bool isR1C1;
        SyntaxTable syntax;
        string formula;
        ReferenceFormatter formatter;
        bool hasSheetPrefix;

        internal static UnParseContext Default => defaultContext;

        /// <summary>
        /// Gets or sets the defined name's location.
        /// </summary>
        public int BaseRow
        {
            get { return baseRow; }
            set { baseRow = value; }
        }

        /// <summary>
        /// Gets or sets the defined name's location.
        /// </summary>
        public int BaseColumn
        {
            get { return baseColumn; }
            set { baseColumn = value; }
        }

        /// <summary>
        /// Gets/sets true for using R1C1 style (default), and false for using A1 style.
        /// </summary>
        public bool IsR1C1
        {
            get { return isR1C1; }
            set { isR1C1 = value; }
        }

        internal SyntaxTable Syntax
        {
            get { return syntax; }
            set { syntax = value; }
        }

        /// <summary>
        /// Only Syntax is assigned; Formula and Formatter start null, HasSheetPrefix starts false,
        /// and the base position is 0,0.
        /// </summary>
        public UnParseContext()
        {
            Syntax = SyntaxTable.Invariant;
        }

        internal string Formula
        {
            get { return formula; }
            set { formula = value; }
        }

        internal ReferenceFormatter Formatter
        {
            get { return formatter; }
            set { formatter = value; }
        }

        internal bool HasSheetPrefix
        {
            get { return hasSheetPrefix; }
            set { hasSheetPrefix = value; }
        }

        /// <summary>
        /// Returns null for every index and text, regardless of Formatter or Formula.
        /// </summary>
        internal string FormatReference(int index, string text) => null;

        /// <summary>
        /// This is a single shared instance, like ParseContext's Default, so any changes to it are
        /// visible to all callers of Default.
        /// </summary>
        private static readonly UnParseContext defaultContext = new();
    }
}
