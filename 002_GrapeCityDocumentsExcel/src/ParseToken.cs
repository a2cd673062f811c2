/*
 * Describes one token of formula text as a kind, a subkind and a half-open span from StartIndex up
 * to EndIndex, with an optional row and column. Its properties classify the token only by
 * comparing Kind, and sometimes SubKind, to fixed values. Some of these checks are range tests
 * that depend on the declared order of TokenKind. Precedence and BasePrecedence give each operator
 * kind a number so a parser can rank operators. The unary, binary and postfix properties sort the
 * same operator kinds by where they may appear.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ParseToken
    {
        public TokenKind Kind;

        /// <summary>
        /// Read only by IsDefinedName and IsSheetName, which compare it to 2 and 3, and only when
        /// Kind is Name.
        /// </summary>
        public int SubKind;

        public int StartIndex;

        public int EndIndex;

        public int RowIndex;

        public int ColumnIndex;

        /// <summary>
        /// EndIndex is exclusive, so a token built with startIndex 4 and length 3 gets EndIndex 7
        /// and Length 3.
        /// </summary>
        public int Length => EndIndex - StartIndex;

        public bool IsLiteral
        {
            get
            {
                // Relies on the declared order of TokenKind: every kind from Add through
                // GreaterThanOrEqualto counts, so inserting a kind inside that span changes this result.
                if (Kind >= TokenKind.Add)
                {
                    return Kind <= TokenKind.GreaterThanOrEqualto;
                }
                return false;
            }
        }

        public bool IsReference => Kind == TokenKind.Reference;

        public bool IsName => Kind == TokenKind.Name;

        public bool IsDefinedName
        {
            get
            {
                if (Kind == TokenKind.Name)
                {
                    return SubKind == 2;
                }
                return false;
            }
        }

        public bool IsSheetName
        {
            get
            {
                if (Kind == TokenKind.Name)
                {
                    return SubKind == 3;
                }
                return false;
            }
        }

        public bool IsOperator
        {
            get
            {
                // Same ordering dependency as IsLiteral, over the operator span Add through
                // GreaterThanOrEqualto.
                if (Kind >= TokenKind.Add)
                {
                    return Kind <= TokenKind.GreaterThanOrEqualto;
                }
                return false;
            }
        }

        public bool IsBinaryOperator
        {
            get
            {
                // Per and DynamicRange are postfix and Single is unary-only, so they are excluded.
                // Add and Sub stay binary even though IsUnaryCapable also accepts them.
                if (IsOperator && Kind != TokenKind.Per && Kind != TokenKind.DynamicRange && Kind != TokenKind.Single)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsAdditive
        {
            get
            {
                if (Kind != TokenKind.Add)
                {
                    return Kind == TokenKind.Sub;
                }
                return true;
            }
        }

        public int Precedence
        {
            get
            {
                // Sub reports 6 here while BasePrecedence keeps it at 2 beside Add. Callers using
                // Precedence therefore rank Sub above Exp (4) and Per (5) but below Union (7).
                if (Kind == TokenKind.Sub)
                {
                    return 6;
                }
                return BasePrecedence;
            }
        }

        /// <summary>
        /// Concat through Per get 1 to 5 and the reference operators Union through DynamicRange get
        /// 7 to 11. Every kind not listed, including the comparison kinds, gets 0.
        /// </summary>
        public int BasePrecedence => Kind switch
        {
            TokenKind.Concat => 1, 
            TokenKind.Add => 2, 
            TokenKind.Sub => 2, 
            TokenKind.Mul => 3, 
            TokenKind.Div => 3, 
            TokenKind.Exp => 4, 
            TokenKind.Per => 5, 
            TokenKind.Union => 7, 
            TokenKind.Single => 8, 
            TokenKind.Intersect => 9, 
            TokenKind.Range => 10, 
            TokenKind.DynamicRange => 11, 
            _ => 0, 
        };

        public bool IsUnaryCapable
        {
            get
            {
                // True only for Add, Sub and Single.
                if (Kind != TokenKind.Add && Kind != TokenKind.Sub)
                {
                    return Kind == TokenKind.Single;
                }
                return true;
            }
        }

        public bool IsPostfix
        {
            get
            {
                // True only for Per and DynamicRange, the postfix kinds that IsBinaryOperator
                // leaves out.
                if (Kind != TokenKind.Per)
                {
                    return Kind == TokenKind.DynamicRange;
                }
                return true;
            }
        }

        public ParseToken(TokenKind kind, int subKind, int startIndex, int length)
        {
            Kind = kind;
            SubKind = subKind;
            StartIndex = startIndex;
            // The end is derived from the length, and the length itself is not stored.
            EndIndex = startIndex + length;
        }

        public ParseToken(TokenKind kind, int subKind, int startIndex, int length, int rowIndex, int columnIndex)
            : this(kind, subKind, startIndex, length)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }
    }
}
