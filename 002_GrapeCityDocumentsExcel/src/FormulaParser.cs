/*
 * Turns spreadsheet formula text into a tree of formula tokens by recursive descent with
 * precedence climbing, and writes such trees back to text. Parse tokenizes the characters and
 * closes unbalanced parentheses, then ParseExpression drives ParseBinary, which calls ParsePrimary
 * for operands. ParsePrimary dispatches to the function, array-constant, reference, name and
 * structured-table parsers. All of these share the chars, state, tokens and position fields, read
 * the stream through Current, Next, Peek and Skip, and throw InvalidFormulaException with the
 * whole formula text on malformed input. Trimmed ranges are rewritten into calls of _TRO_ALL,
 * _TRO_LEADING or _TRO_TRAILING wrapped around the cell reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal partial class FormulaParser
    {
        /// <summary>
        /// Bits in a Range token's SubKind marking leading (32) and trailing (64) trimming. The
        /// mask 0x60 used below is both bits together, so a nonzero result means at least one side
        /// is trimmed.
        /// </summary>
        const int TrimLeadingFlag = 32;
        const int TrimTrailingFlag = 64;
        /// <summary>
        /// Operator codes given to the synthetic Union and Intersect tokens that ParseBinary makes
        /// from a comma or from whitespace between operands.
        /// </summary>
        const int UnionOperator = 9;
        const int IntersectOperator = 10;
        /// <summary>
        /// Operator code for the range operator, used when ParseName builds an explicit range call
        /// between a sheet name and a trimmed reference.
        /// </summary>
        const byte RangeOperator = 8;
        /// <summary>
        /// SubKind values of a table item token: TableAtItem is the @ item and TableColumnItem a
        /// column name. ParseTableReference and AddTableItem compare against these directly.
        /// </summary>
        const int TableAtItem = 16;
        const int TableColumnItem = 32;

        /// <summary>
        /// One tokenizer is kept per parser and reused by both Parse and Normalize.
        /// </summary>
        readonly FormulaTokenizer tokenizer = new FormulaTokenizer();

        /// <summary>
        /// Sentinel that Current, Next and Peek return whenever the index leaves the token array,
        /// so lookahead past the end reads as end of input instead of throwing.
        /// </summary>
        readonly ParseToken endToken = new ParseToken(TokenKind.Eof, 0, 0, 0);

        /// <summary>
        /// Per-call parse state. Parse overwrites all four fields, so one instance works on only
        /// one formula at a time. Every token's StartIndex and Length index into chars.
        /// </summary>
        char[] chars;
        ParseState state;
        ParseToken[] tokens;
        /// <summary>
        /// Index of the current token. Skip may move it past the end, which the accessors then
        /// treat as Eof.
        /// </summary>
        short position;

        /// <summary>
        /// Returns null when the tokenizer rejects the text; otherwise returns a context holding
        /// the characters and the root node. Syntax errors surface as InvalidFormulaException, not
        /// as null.
        /// </summary>
        public FormulaArrayContext Parse(string formula, ParseState parseState)
        {
            chars = formula.ToCharArray();
            state = parseState;
            var tt = tokenizer.Tokenize(chars, parseState);
            if (tt == null)
                return null;

            // Net count of open parentheses. For SUM(A1,(B1 there are two left and no right, so
            // two RightParenthesis tokens with zero positions are appended. An excess of right
            // parentheses leaves uu negative and adds nothing.
            int uu = 0;
            foreach (var da in tt)
            {
                if (da.Kind == TokenKind.LeftParenthesis)
                    uu++;
                else if (da.Kind == TokenKind.RightParenthesis)
                    uu--;
            }
            for (; uu > 0; uu--)
                tt.Add(new ParseToken(TokenKind.RightParenthesis, 0, 0, 0));
            tokens = tt.ToArray();
            position = 0;
            // The top level allows commas as union operators, since no argument list encloses it.
            var da2 = ParseExpression(true);
            return new FormulaArrayContext(chars, da2);
        }

        /// <summary>
        /// A fixed set of function names held with the default string comparer, so lookups against
        /// it are case-sensitive.
        /// </summary>
        internal static readonly HashSet<string> KnownFunctions = new HashSet<string>
{
    "AGGREGATE",
    "ACOT",
    "ACOTH",
    "ARABIC",
    "BASE",
    "BETA.DIST",
    "BETA.INV",
    "BINOM.DIST",
    "BINOM.DIST.RANGE",
    "BINOM.INV",
    "BITAND",
    "BITLSHIFT",
    "BITOR",
    "BITRSHIFT",
    "BITXOR",
    "CONCAT",
    "CEILING.MATH",
    "CEILING.PRECISE",
    "CHISQ.DIST",
    "CHISQ.DIST.RT",
    "CHISQ.INV",
    "CHISQ.INV.RT",
    "CHISQ.TEST",
    "COMBINA",
    "CONFIDENCE.NORM",
    "CONFIDENCE.T",
    "COT",
    "COTH",
    "COVARIANCE.P",
    "COVARIANCE.S",
    "CSC",
    "CSCH",
    "DAYS",
    "DECIMAL",
    "ERF.PRECISE",
    "ERFC.PRECISE",
    "EXPON.DIST",
    "F.DIST",
    "F.DIST.RT",
    "F.INV",
    "F.INV.RT",
    "F.TEST",
    "FILTERXML",
    "FLOOR.MATH",
    "FLOOR.PRECISE",
    "FORECAST.ETS",
    "FORECAST.ETS.CONFINT",
    "FORECAST.ETS.SEASONALITY",
    "FORECAST.ETS.STAT",
    "FORECAST.LINEAR",
    "FORMULATEXT",
    "GAMMA",
    "GAMMA.DIST",
    "GAMMA.INV",
    "GAMMALN.PRECISE",
    "GAUSS",
    "HYPGEOM.DIST",
    "IFNA",
    "IMCOSH",
    "IMCOT",
    "IMCSC",
    "IMCSCH",
    "IMSEC",
    "IMSECH",
    "IMSINH",
    "IMTAN",
    "ISFORMULA",
    "ISOWEEKNUM",
    "LOGNORM.DIST",
    "LOGNORM.INV",
    "MODE.MULT",
    "MODE.SNGL",
    "MUNIT",
    "NEGBINOM.DIST",
    "NORM.DIST",
    "NORM.INV",
    "NORM.S.DIST",
    "NORM.S.INV",
    "NUMBERVALUE",
    "PDURATION",
    "PERCENTOF",
    "PERCENTILE.EXC",
    "PERCENTILE.INC",
    "PERCENTRANK.EXC",
    "PERCENTRANK.INC",
    "PERMUTATIONA",
    "PHI",
    "POISSON.DIST",
    "QUARTILE.EXC",
    "QUARTILE.INC",
    "QUERYSTRING",
    "RANK.AVG",
    "RANK.EQ",
    "RRI",
    "SEC",
    "SECH",
    "SHEET",
    "SHEETS",
    "SKEW.P",
    "STDEV.P",
    "STDEV.S",
    "T.DIST",
    "T.DIST.2T",
    "T.DIST.RT",
    "T.INV",
    "T.INV.2T",
    "T.TEST",
    "UNICHAR",
    "UNICODE",
    "VAR.P",
    "VAR.S",
    "WEBSERVICE",
    "WEIBULL.DIST",
    "XOR",
    "Z.TEST",
    "IFS",
    "SWITCH",
    "MAXIFS",
    "MINIFS",
    "TEXTJOIN",
    "_xlws.FILTER",
    "_xlws.SORT",
    "SORTBY",
    "UNIQUE",
    "SEQUENCE",
    "RANDARRAY",
    "SINGLE",
    "ANCHORARRAY",
    "XLOOKUP",
    "XMATCH",
    "ENCODEURL",
    "LET",
    "LAMBDA",
    "BYROW",
    "MAP",
    "REDUCE",
    "SCAN",
    "MAKEARRAY",
    "BYCOL",
    "ISOMITTED",
    "TEXTBEFORE",
    "TEXTAFTER",
    "TEXTSPLIT",
    "HSTACK",
    "VSTACK",
    "TOROW",
    "TOCOL",
    "TAKE",
    "DROP",
    "CHOOSEROWS",
    "CHOOSECOLS",
    "EXPAND",
    "WRAPROWS",
    "WRAPCOLS",
    "IMAGE",
    "TRIMRANGE",
    "_TRO_ALL",
    "_TRO_LEADING",
    "_TRO_TRAILING",
    "GROUPBY",
    "PIVOTBY",
    "ARRAYTOTEXT",
    "VALUETOTEXT"
};

        /// <summary>
        /// Returns the formula rewritten to R1C1 notation by the tokenizer, or null when the
        /// tokenizer produces nothing for it.
        /// </summary>
        public string Normalize(string formula, ParseState parseState)
        {
            var o = tokenizer.ConvertToR1C1(formula.ToCharArray(), parseState);
            if (o != null)
            {
                return new string(o.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Writes the whole tree, then reads the text back with its relative references resolved
        /// against the formula's StartIndex (row) and EndIndex (column).
        /// </summary>
        public static string ToFormulaString(FormulaArrayContext context, ParsedFormula formula)
        {
            var wb = new FormulaWriter();
            WriteFormula(wb, context, formula);
            return wb.GetText(formula.StartIndex, formula.EndIndex);
        }

        public static void WriteFormula(FormulaWriter writer, FormulaArrayContext context, ParsedFormula formula)
        {
            if (context.RootNode != null)
            {
                // The @ prefix is written only when all four hold: the root is marked as an
                // implicit intersection, alignment and array kind are both zero, and the formula
                // is flagged invalid. In every other case the root writes itself unprefixed.
                if (context.RootNode.IsImplicitIntersection && formula.Alignment == 0 && context.ArrayKind == 0 &&
                    formula.IsInvalid)
                    writer.Append("@");
                context.RootNode.Write(writer, formula);
            }
        }

        /// <summary>
        /// Parses one full expression and checks the token that stops it. With allowUnion, a comma
        /// would already have been consumed as a union, so a leftover one is an error. Without it,
        /// as inside argument lists, the comma is left for the caller to split arguments. Any token
        /// other than a comma, right parenthesis or end of input after the expression throws.
        /// </summary>
        private FormulaToken ParseExpression(bool allowUnion)
        {
            var vv = ParseBinary(-1, allowUnion);

            ParseToken ww;
            ww = Current();
            if (ww.Kind == TokenKind.Comma)
            {
                if (allowUnion)
                    throw new InvalidFormulaException(new string(chars));
            }
            else if (ww.Kind != TokenKind.Eof && ww.Kind != TokenKind.RightParenthesis)
                throw new InvalidFormulaException(new string(chars));
            return vv;
        }

        /// <summary>
        /// Precedence climbing: parses a prefix-operator chain or a primary, then folds in postfix
        /// and binary operators whose BasePrecedence is strictly above the precedence passed in.
        /// The right operand is parsed at the operator's own precedence, so an equal operator stops
        /// it and chains associate to the left. In 1-2-3 the inner call returns 2 at the second
        /// minus, giving (1-2) and then ((1-2)-3). Returns null only when ParsePrimary does.
        /// </summary>
        private FormulaToken ParseBinary(int precedence, bool allowUnion)
        {
            FormulaToken vv = null;
            var ww = Current();
            if (ww.IsUnaryCapable)
            {
                // unary
                Skip();
                // The operand is parsed at the unary operator's precedence, so only operators that
                // bind tighter join it before the prefix is applied.
                vv = ParseBinary(ww.Precedence, allowUnion);
                if (vv == null)
                    throw new InvalidFormulaException(new string(chars));

                // In dynamic-array formulas the single-cell prefix is kept as a flag on the
                // operand; otherwise it becomes a SINGLE call around the operand.
                if (ww.Kind == TokenKind.Single)
                {
                    // make it as function
                    if (state.ArrayType == FormulaKind.DynamicArray)
                        vv.IsSingleCell = true;
                    else
                        vv = new FunctionToken(ww.StartIndex, ww.EndIndex, ww.EndIndex, "SINGLE")
                        { Arguments = { vv } };
                }
                else
                {
                    // A minus directly over a number node is folded into the constant, so -5
                    // yields one number node with value -5 rather than an operator call. Other
                    // prefixes become an operator call whose first argument slot is null and whose
                    // second holds the operand.
                    var number = ww.Kind == TokenKind.Sub ? vv as NumberNode2 : null;
                    if (number != null)
                    {
                        number.Value = -number.Value;
                    }
                    else
                    {
                        vv = new FunctionToken((OperatorCode)ww.SubKind, ww.StartIndex, ww.EndIndex)
                        { Arguments = { null, vv } };
                    }
                }
            }
            else
            {
                vv = ParsePrimary();
                if (vv == null)
                    return null;
            }
            ww = Current();
            while (ww.Kind != TokenKind.Eof && ww.Kind != TokenKind.RightParenthesis)
            {
                // Inside argument lists (allowUnion false) a comma ends the expression. Otherwise
                // the comma is replaced by a synthetic Union token at the same position.
                if (ww.Kind == TokenKind.Comma)
                {
                    if (!allowUnion)
                        break;
                    // this is union
                    ww = new ParseToken(TokenKind.Union, UnionOperator, ww.StartIndex, ww.Length);
                }
                // A non-operator token right after an operand is either a whitespace intersection
                // or a call on the previous result. If it starts after the previous token's end,
                // there was a gap, so a synthetic Intersect token is made one character earlier.
                // With no gap only a left parenthesis is accepted, and anything else throws.
                if (!ww.IsOperator)
                {
                    // implicit intersect op.
                    var te = Peek(-1);
                    if (ww.StartIndex > te.EndIndex)
                    {
                        // this is binary

                        ww = new ParseToken(TokenKind.Intersect, IntersectOperator, ww.StartIndex - 1, 1);
                    }
                    else
                    {
                        if (ww.Kind != TokenKind.LeftParenthesis)
                        {
                            throw new InvalidFormulaException(new string(chars));
                        }
                    }
                }
                // A parenthesized list after a value, such as a call on a returned function, is
                // parsed as arguments and stored in the node's ArrayRows.
                if (ww.Kind == TokenKind.LeftParenthesis)
                {
                    var sq = ParseArgumentList();
                    vv.ArrayRows.Add(sq);
                }
                else if (ww.IsPostfix && ww.BasePrecedence > precedence)
                {
                    Skip();
                    // The dynamic-range postfix becomes an ANCHORARRAY call; other postfix
                    // operators become a one-argument operator call.
                    if (ww.Kind == TokenKind.DynamicRange)
                    {
                        vv = new FunctionToken(ww.StartIndex, ww.EndIndex, ww.EndIndex, "ANCHORARRAY")
                        { Arguments = { vv } };
                    }
                    else
                    {
                        // this is anchorarray (or single) postfix op
                        vv = new FunctionToken((OperatorCode)ww.SubKind, ww.StartIndex, ww.EndIndex)
                        { Arguments = { vv } };
                    }
                }
                else if (ww.IsBinaryOperator && ww.BasePrecedence > precedence)
                {
                    // The synthetic intersect token is not in the token array, so the current
                    // token already starts the right operand and must not be skipped.
                    if ((byte)ww.SubKind != IntersectOperator)
                        Skip();
                    var ss = ParseBinary(ww.BasePrecedence, allowUnion);
                    if (ss == null)
                        throw new InvalidFormulaException(new string(chars));

                    // A range token carrying trim bits is accepted only where ParsePrimary or
                    // ParseName handle it between two references. Reaching it here as a general
                    // binary operator throws.
                    if (ww.Kind == TokenKind.Range && (ww.SubKind & 0x60) != 0)
                        throw new InvalidFormulaException(new string(chars));  //  only allow area ref

                    var op = (OperatorKind2)ww.SubKind;
                    // Union, intersection and range need reference operands, so a constant value
                    // on either side throws.
                    if (op == OperatorKind2.Intersect || op == OperatorKind2.Range || op == OperatorKind2.Union)
                    {
                        if (vv is FormulaValueBase || ss is FormulaValueBase)
                            throw new InvalidFormulaException(new string(chars));
                    }
                    vv = new FunctionToken((OperatorCode)ww.SubKind, ww.StartIndex, ww.EndIndex)
                    { Arguments = { vv, ss } };
                }
                else
                {
                    // ok, we're out
                    break;
                }
                ww = Current();
            }

            return vv;
        }

        /// <summary>
        /// Wraps the inner expression in a one-argument list node that spans from the left
        /// parenthesis to its matching right parenthesis, and leaves position after that
        /// parenthesis.
        /// </summary>
        private FormulaToken ParseParenthesized()
        {
            var ii = position;
            Skip();
            var aa = ParseExpression(true);
            var t = Current();
            if (t.Kind != TokenKind.RightParenthesis)
                throw new InvalidFormulaException(new string(chars));
            var nn = new ArgumentListNode(tokens[ii].StartIndex, t.EndIndex);
            nn.Arguments.Add(aa);

            Skip();
            return (nn);
        }

        /// <summary>
        /// Parses from the left parenthesis at position to its matching right parenthesis and
        /// leaves position after it. Empty arguments are stored as null. For (,1) the list is
        /// [null, 1]. For (1,) the trailing comma is detected through Peek(-1) and gives [1, null].
        /// For () the list has no arguments. Arguments are parsed without union, so commas separate
        /// them.
        /// </summary>
        private FormulaToken ParseArgumentList()
        {
            // Position is on the left parenthesis. Its start opens the node, and the end is filled
            // in once the closing parenthesis has been passed.
            var tt = new ArgumentListNode(tokens[position].StartIndex, 0);
            Skip();

            var ww = Current();
            while (ww.Kind != TokenKind.RightParenthesis)
            {
                if (ww.Kind == TokenKind.Comma)
                {
                    tt.Arguments.Add(null);
                    ww = Next();
                }
                else
                {
                    var aa = ParseExpression(false);
                    var yy = Current();
                    tt.Arguments.Add(aa);
                    if (yy.Kind == TokenKind.RightParenthesis)
                        break;
                    if (yy.Kind != TokenKind.Comma)
                        throw new InvalidFormulaException(new string(chars));
                    ww = Next();
                }
            }
            var kk = Peek(-1);
            if (kk.Kind == TokenKind.Comma)
            {
                tt.Arguments.Add(null);
            }

            Skip();
            // The end position is that of the right parenthesis just skipped.
            tt.EndPosition = (short)tokens[position - 1].EndIndex;
            return tt;
        }

        /// <summary>
        /// Reads a braced array literal of constants into a rectangular grid. Commas separate
        /// items, semicolons end rows, and each row must have as many items as the row before it,
        /// so {1,2;3} throws. Items may be numbers, a minus followed by a number, text, logicals or
        /// errors. Anything else throws, including an empty {}. Numbers are parsed with the format
        /// provider in state.Context.
        /// </summary>
        private FormulaToken ParseArrayConstant()
        {
            int ii = tokens[position].StartIndex;
            var tt = new List<List<CalcValue>>();
            var ws = new List<CalcValue>();
            var da = Next();
            int asq, bsq;

            while (true)
            {
                CalcValue vw = default(CalcValue);
                if (da.Kind == TokenKind.Number)
                {
                    var s = new string(chars, da.StartIndex, da.Length);
                    vw.Number = double.Parse(s, state.Context);
                }
                else if (da.Kind == TokenKind.Sub)
                {
                    da = Next();
                    if (da.Kind == TokenKind.Number)
                    {
                        var s = new string(chars, da.StartIndex, da.Length);
                        vw.Number = -double.Parse(s, state.Context);
                    }
                    else
                    {
                        throw new InvalidFormulaException(new string(chars));
                    }
                }
                else if (da.Kind == TokenKind.Text)
                {
                    // Drops the surrounding quotes from the text item, and a doubled quote becomes
                    // one quote.
                    vw.Text = new string(chars, da.StartIndex + 1, da.Length - 2).Replace("\"\"", "\"");
                }
                else if (da.Kind == TokenKind.Logical)
                {
                    vw.Logical = da.SubKind != 0;
                }
                else if (da.Kind == TokenKind.Error)
                {
                    vw.Error = (CalcError)da.SubKind;
                }
                else
                {
                    throw new InvalidFormulaException(new string(chars));
                }
                ws.Add(vw);
                da = Next();
                // The closing brace ends the last row the same way a semicolon ends a middle row,
                // so the row-width check covers every row.
                if (da.Kind == TokenKind.Semicolon || da.Kind == TokenKind.RightBrace)
                {
                    if (tt.Count > 0 && ws.Count != tt[tt.Count - 1].Count)
                    {
                        throw new InvalidFormulaException(new string(chars));
                    }
                    tt.Add(ws);
                    if (da.Kind == TokenKind.RightBrace)
                        break;
                    ws = new List<CalcValue>();
                }
                else if (da.Kind != TokenKind.Comma)
                {
                    throw new InvalidFormulaException(new string(chars));
                }
                da = Next();
            }
            Skip();   // RightBrace                    
            // Grid dimensions come from the row count and the first row's width; the width check
            // above makes all rows equal. For {1,2;3,4} this gives a 2 by 2 grid filled row by
            // row.
            asq = tt.Count;
            bsq = tt[0].Count;
            var aa = new CellGrid3(asq, bsq, default(CalcValue), ZOrderMode.Default, PoolMode.None);
            for (int l = 0; l < asq; l++)
            {
                for (int c = 0; c < bsq; c++)
                {
                    aa[l, c] = tt[l][c];
                }
            }
            return new ArrayConstantNode(ii, tokens[position - 1].EndIndex) { Values = aa };
        }

        /// <summary>
        /// Builds a named function call from three positions: the name, the opening parenthesis
        /// (read through Peek(1)) and the arguments. Arguments are parsed as in ParseArgumentList,
        /// with null for empty slots. A second parenthesized list directly after the closing one,
        /// as in LAMBDA(x,x+1)(5), is stored in ArrayRows.
        /// </summary>
        private FormulaToken ParseFunction() // Function
        {
            var ui = Current();
            var sss = new string(chars, ui.StartIndex, ui.Length);

            var ans = new FunctionToken(ui.StartIndex, ui.EndIndex, Peek(1).StartIndex, sss);
            // Moves past the name and its opening parenthesis to the first argument token.
            Skip(2);

            ui = Current();
            while (ui.Kind != TokenKind.RightParenthesis)
            {
                if (ui.Kind == TokenKind.Comma)
                {
                    ans.Arguments.Add(null);
                    ui = Next();
                }
                else
                {
                    var aa = ParseExpression(false);
                    ui = Current();
                    ans.Arguments.Add(aa);
                    if (ui.Kind == TokenKind.RightParenthesis)
                        break;
                    if (ui.Kind != TokenKind.Comma)
                        throw new InvalidFormulaException(new string(chars));
                    ui = Next();
                }
            }
            // A comma just before the closing parenthesis means the last argument is empty, so a
            // trailing null slot is added.
            var kk = Peek(-1);
            if (kk.Kind == TokenKind.Comma)
            {
                ans.Arguments.Add(null);
            }
            Skip(); // skip to next

            ui = Current();
            if (ui.Kind == TokenKind.LeftParenthesis)
            {
                // have extra array arg
                var sq = ParseArgumentList();
                ans.ArrayRows.Add(sq);
            }

            return ans;
        }

        /// <summary>
        /// Dispatches on the current token kind to the parser for that kind of operand. An operator
        /// here means an operand is missing, so it throws. Each branch leaves position after what
        /// it consumed.
        /// </summary>
        private FormulaToken ParsePrimary()
        {
            FormulaToken vv = null;
            var ww = Current();

            if (ww.IsOperator)
                throw new InvalidFormulaException(new string(chars));

            if (ww.Kind == TokenKind.LeftParenthesis)
            {
                vv = ParseParenthesized();
            }
            else if (ww.Kind == TokenKind.LeftBrace)
            {
                vv = ParseArrayConstant();
            }
            else if (ww.Kind == TokenKind.WorkbookIndex)// full sheet ref
            {
                vv = ParseWorkbookReference(ww);
            }
            else if (ww.Kind == TokenKind.WorkbookIndexOrTableColumn)
            {
                vv = ParseBracketReference(ww);
            }
            else if (ww.Kind == TokenKind.Name && ww.SubKind == 1)// function name
            {
                vv = ParseFunction();
            }
            else if (ww.Kind == TokenKind.Reference)
            {
                // look ahead for a range sign
                var ui = Peek(1);
                // A reference, followed by a range token with trim bits and then another
                // reference, becomes a trim function around the range. The bits are cleared on the
                // shared range token object, so ParseCellReference then treats it as a plain range
                // and merges both ends into one reference. Returns null when the third token is
                // not a reference.
                if (ui.Kind == TokenKind.Range && (ui.SubKind & 0x60) != 0)
                {
                    var uj = Peek(2);
                    if (uj.Kind != TokenKind.Reference)
                        return null;
                    bool leadingTrim = (ui.SubKind & TrimLeadingFlag) != 0;
                    bool trailingTrim = (ui.SubKind & TrimTrailingFlag) != 0;
                    if (leadingTrim)
                    {
                        ui.SubKind -= TrimLeadingFlag;
                    }
                    if (trailingTrim)
                    {
                        ui.SubKind -= TrimTrailingFlag;
                    }
                    var funname = "";
                    // The mask test guarantees that at least one bit was set, so a name is always
                    // chosen: both bits give _TRO_ALL, and one bit gives the matching side.
                    if (leadingTrim && trailingTrim)
                    {
                        funname = "_TRO_ALL";
                    }
                    else if (leadingTrim)
                    {
                        funname = "_TRO_LEADING";
                    }
                    else if (trailingTrim)
                    {
                        funname = "_TRO_TRAILING";
                    }
                    return new FunctionToken(0, 0, 0, funname) { Arguments = {(FormulaToken) ParseCellReference(ww) } };

                }
                vv = ParseOperand(ww);
            }
            else if (ww.Kind == TokenKind.RefWithTrimAll ||
                     ww.Kind == TokenKind.RefWithTrimLeading ||
                     ww.Kind == TokenKind.RefWithTrimTrailing)
            {
                // A reference token that carries its own trim marker is handled the same way. The
                // marker picks the function name, and the token's kind is changed in place to
                // Reference so ParseCellReference reads it as an ordinary reference.
                var leadingTrim = ww.Kind == TokenKind.RefWithTrimLeading || ww.Kind == TokenKind.RefWithTrimAll;
                var trailingTrim = ww.Kind == TokenKind.RefWithTrimTrailing || ww.Kind == TokenKind.RefWithTrimAll;
                var funname = "";
                if (leadingTrim && trailingTrim)
                {
                    funname = "_TRO_ALL";
                }
                else if (leadingTrim)
                {
                    funname = "_TRO_LEADING";
                }
                else if (trailingTrim)
                {
                    funname = "_TRO_TRAILING";
                }
                ww.Kind = TokenKind.Reference;
                var fn = new FunctionToken(0, 0, 0, funname) { Arguments = {(FormulaToken) ParseCellReference(ww) } };
                return fn;
            }
            else
            {
                // constant value etc..
                vv = ParseOperand(ww);
            }

            return vv;
        }

        /// <summary>
        /// Handles a reference prefixed by a workbook index token, whose RowIndex holds the index.
        /// A following function, cell reference, defined name or table reference gets that index,
        /// and its start position is moved back to the prefix. A #REF! error (subkind 4) becomes an
        /// error node, and anything else throws. A name that already carries a workbook index also
        /// throws.
        /// </summary>
        private FormulaToken ParseWorkbookReference(ParseToken par)
        {
            var aa = Next();
            // [:name]
            if (aa.Kind == TokenKind.Name && aa.SubKind == 1)
            {
                var ans = (FunctionToken)ParseFunction();
                // workbook index
                ans.SheetIndex = par.RowIndex;

                ans.StartPosition = (short)par.StartIndex;

                return ans;
            }
            else if (aa.IsReference)
            {
                var dd = ParseCellReference(aa);
                dd.Reference.SheetIndex = par.RowIndex;
                dd.StartPosition = (short)par.StartIndex;
                return dd;
            }
            else if (aa.IsName)
            {
                var vv = ParseName(aa);
                if (vv is NameToken)
                {
                    var lu = vv as NameToken;
                    if (lu.WorkbookIndex >= 0)
                        throw new InvalidFormulaException(new string(chars));
                    lu.WorkbookIndex = par.RowIndex;
                    lu.StartPosition = (short)par.StartIndex;
                    return lu;
                }
                if (vv is SheetRangeToken)
                {
                    var xyc = vv as SheetRangeToken;
                    xyc.WorkbookIndex = par.RowIndex;
                    xyc.StartPosition = (short)par.StartIndex;
                    return xyc;
                }
                throw new InvalidFormulaException(new string(chars));
            }
            else if (aa.Kind == TokenKind.Error && aa.SubKind == 4) // Ref
            {
                var kk = new ErrorNode2((short)par.StartIndex, aa.EndIndex, CalcError.Ref);
                Skip();
                return kk;
            }
            throw new InvalidFormulaException(new string(chars));
        }

        /// <summary>
        /// Works like ParseWorkbookReference for a bracket token that can be either a workbook
        /// index or a table column. Cell references must carry a sheet name. Names need one too,
        /// except when the name follows the bracket with no gap and is not quoted; then the bracket
        /// text and the name together form one name. Any other token is read as a bare table
        /// column.
        /// </summary>
        private FormulaToken ParseBracketReference(ParseToken par)
        {
            var aa = Next();
            FormulaToken vv = null;
            if (aa.IsReference)
            {
                vv = ParseCellReference(aa);
            }
            else if (aa.IsName)
            {
                vv = ParseName(aa);
            }
            else
            {
                // tableColumn
                var ss = GetItemText(par);
                vv = new SheetRangeToken(0, null, TableArea.None, ss, par.StartIndex, par.EndIndex);
            }

            if (vv is CellReferenceToken)
            {
                var dd = (vv as CellReferenceToken);
                if (string.IsNullOrEmpty((vv as CellReferenceToken).Reference.SheetName))
                {
                    throw new InvalidFormulaException(new string(chars));
                }
                dd.Reference.SheetIndex = par.RowIndex;
                dd.StartPosition = (short)par.StartIndex;
                return dd;
            }
            if (vv is NameToken)
            {
                var lu = vv as NameToken;
                if (lu.WorkbookIndex >= 0)
                    throw new InvalidFormulaException(new string(chars));
                if (string.IsNullOrEmpty(lu.SheetName))
                {
                    if (par.EndIndex == lu.StartPosition && chars[lu.StartPosition] != '\'')
                    {
                        // table name and column name are same, for example
                        // =|[1a]!'a1'+1 ,[1a] is the sheet name, 'a1' is table name and column name

                        return new NameToken(new string(chars, par.StartIndex, lu.EndPosition - par.StartIndex), par.StartIndex, lu.EndPosition);

                    }
                    throw new InvalidFormulaException(new string(chars));
                }
                lu.WorkbookIndex = par.RowIndex;
                lu.StartPosition = (short)par.StartIndex;
                return lu;
            }
            return vv;
        }

        /// <summary>
        /// Turns one token into an operand: a reference, a name, a table item or a bracketed table
        /// spec. Anything else goes to ParseConstant, which returns null for kinds it does not
        /// know.
        /// </summary>
        private FormulaToken ParseOperand(ParseToken token)
        {
            if (token.IsReference)
            {
                var sss = ParseCellReference(token);
                return sss;
            }
            if (token.IsName)
            {
                return ParseName(token);
            }
            else if (token.Kind == TokenKind.TableItem)
            {
                //basetable
                var ff = Peek(1);
                if (ff.IsReference || ff.IsName)
                {
                    var ss = GetItemText(token);
                    ff = Next();
                    var dd = ParseOperand(ff);
                    if (dd is CellReferenceToken)
                    {
                        var vv = (CellReferenceToken)dd;
                        vv.Reference.SheetIndex = state.Formula.GetSheetIndex(ss) + 1;
                        return vv;
                    }
                    if (dd is NameToken)
                    {
                        var vv = (NameToken)dd;
                        vv.WorkbookIndex = (int)state.Formula.GetSheetIndex(ss) + 1;
                        return vv;
                    }
                    var fn = dd as FunctionToken;
                    if (fn != null && fn.FunctionName != null && fn.FunctionName.Contains("_TRO"))
                    {
                        if (fn.Arguments.Count == 1 && fn.Arguments[0] is CellReferenceToken)
                        {
                            (fn.Arguments[0] as CellReferenceToken).Reference.SheetIndex = state.Formula.GetSheetIndex(ss) + 1;
                            return fn;
                        }
                    }
                    throw new InvalidFormulaException(new string(chars));
                }
                return ParseTableReference(token);
            }
            else if (token.Kind == TokenKind.LeftBracket)
            {
                return ParseTableReference(token);
            }
            return ParseConstant(token);
        }

        /// <summary>
        /// Returns the token text without quoting. Quoted text loses its outer quotes, and doubled
        /// quotes collapse to one; dropLast also removes the last character. For 'a''b'! with
        /// dropLast, the loop reads a, then one quote (skipping its twin), then b, giving a'b. For
        /// Sheet1! it gives Sheet1.
        /// </summary>
        private string GetUnquotedText(ParseToken token, bool dropLast)
        {
            string vv = null;
            var b2 = dropLast ? 1 : 0;
            if (chars[token.StartIndex] == '\'')
            {
                var vw = new List<char>();
                for (int i = token.StartIndex + 1; i < token.StartIndex + token.Length - 1 - b2; i++)
                {
                    vw.Add(chars[i]);
                    if (chars[i] == '\'' && chars[i + 1] == '\'')
                        i++;
                }
                vv = new string(vw.ToArray());
            }
            else
            {
                vv = new string(chars, token.StartIndex, token.Length - b2);
            }
            return vv;
        }

        /// <summary>
        /// Splits a qualifier into a book name or index, a first sheet and an optional last sheet.
        /// A bracketed part holding a non-negative integer becomes an int index. Otherwise the text
        /// up to and including the closing bracket becomes the book name string. For [1]S1:S3 this
        /// gives index 1, sheet S1 and last sheet S3. Returns false only when more than one colon
        /// remains.
        /// </summary>
        bool TrySplitBookName(string input, out
            object bookNameOrIndex, out string sheetName, out string lastSheetName)
        {
            bookNameOrIndex = null;
            sheetName = null;
            lastSheetName = null;
            // Empty or null input returns true with sheetName set to the input and no book.
            if (string.IsNullOrEmpty(input))
            {
                sheetName = input;
                return true;
            }

            // we get [1]a1:c1 or '[p]#All'!s[1]:s[3] or s[#This Row], s[[#This Row], [s]]   
            string r = null;

            var l = input;
            // Outside strict mode the input is checked for a directory part. Any exception from
            // PathHelper is swallowed and leaves r null.
            if (!state.IsStrict)
                try
                {
                    r = PathHelper.GetDirectory(input);
                }
                catch { }
            if (!string.IsNullOrEmpty(r))
            {
                l = PathHelper.GetFileName(input);
            }

            var rs = l;

            var i = input.IndexOf('[');
            if (i >= 0)
            {
                //1. get book name or index
                var ss = input.Substring(i + 1);
                var j = ss.IndexOf(']');
                // j > 0 requires at least one character between the brackets; an empty [] leaves
                // rs as the file-name part.
                if (j > 0)
                {
                    rs = ss.Substring(0, j);
                    if (int.TryParse(rs, out int result) && result >= 0)
                    {
                        bookNameOrIndex = result;
                    }
                    else
                    {
                        // invalid ss - 'test=1[1].a1' etc.
                        bookNameOrIndex = input.Substring(0, i + j + 2);
                    }
                    rs = ss.Substring(j + 1);
                }
            }
            else
            {
                // With a directory but no bracket, the whole input becomes the book name and no
                // sheet is set.
                if (!string.IsNullOrEmpty(r)
                    )
                {
                    bookNameOrIndex = input;
                    return true;
                }
            }

            //2.get address
            var ss2 = rs.Split(':');
            if (ss2.Length > 2)
                return false;
            sheetName = ss2[0];
            if (ss2.Length == 2)
            {
                lastSheetName = ss2[1];
                // A trailing colon, as in S1:, leaves no last sheet.
                if (string.IsNullOrEmpty(lastSheetName))
                    lastSheetName = null;
            }
            return true;
        }

        /// <summary>
        /// Returns an item's text without surrounding brackets and with apostrophe escapes removed.
        /// The pairs '#, '[, '] and '' each lose one apostrophe, so [a'#b] gives a#b.
        /// </summary>
        private string GetItemText(ParseToken token)
        {
            string vv = null;
            if (chars[token.StartIndex] == '[')
            {
                vv = new string(chars, token.StartIndex + 1, token.Length - 2);
            }
            else
            {
                vv = new string(chars, token.StartIndex, token.Length);
            }
            vv = vv.Replace("'#", "#");
            vv = vv.Replace("''", "'");

            vv = vv.Replace("'[", "[");
            vv = vv.Replace("']", "]");

            return vv;
        }

        /// <summary>
        /// Parses a structured table reference into a SheetRangeToken, leaving TableName null for
        /// the caller to set. A bracketed spec holds either comma-separated special items with at
        /// most one column range, or an @ item followed by at most one column. A bare item token is
        /// read directly. Position ends after the closing bracket or item.
        /// </summary>
        private SheetRangeToken ParseTableReference(ParseToken token)
        {
            // [[@test]..]  or [[@]..]  or  [@p2] or [t:t] or [test]
            var vv = new SheetRangeToken(0, null, TableArea.None, null, token.StartIndex, token.EndIndex);
            if (token.Kind == TokenKind.LeftBracket)
            {
                var ui = Next();
                // Empty brackets give a spec with no areas and no column.
                if (ui.Kind == TokenKind.RightBracket)
                {
                    // case [@] or [[@]]
                    vv.EndPosition = (short)ui.EndIndex;
                    Skip();
                    return vv;
                }
                if (ui.Kind != TokenKind.TableItem && ui.Kind != TokenKind.WorkbookIndexOrTableColumn)
                    throw new InvalidFormulaException(new string(chars));
                if (ui.SubKind != TableAtItem)
                {
                    while (true)
                    {
                        AddTableItem(vv, ui);
                        ui = Current();
                        if (ui.Kind == TokenKind.RightBracket)
                        {
                            // At cannot appear in a list, and ThisRow cannot be combined with any
                            // bit of TableArea.All.
                            if ((vv.Areas & TableArea.At) == TableArea.At)
                                throw new InvalidFormulaException(new string(chars));
                            if ((vv.Areas & TableArea.ThisRow) == TableArea.ThisRow && (vv.Areas & TableArea.All) != 0)
                                throw new InvalidFormulaException(new string(chars));
                            vv.EndPosition = (short)ui.EndIndex;
                            Skip();
                            return vv;
                        }
                        if (ui.Kind != TokenKind.Comma)
                        {
                            throw new InvalidFormulaException(new string(chars));
                        }
                        ui = Next();
                    }
                }
                // The @ item means this row. It may be followed by exactly one column item before
                // the closing bracket, or by the bracket alone.
                vv.Areas = TableArea.ThisRow;
                ui = Next();
                if (ui.Kind == TokenKind.RightBracket)
                {
                    vv.EndPosition = (short)ui.EndIndex;
                    Skip();
                    return vv;
                }
                if (ui.Kind != TokenKind.TableItem && ui.Kind != TokenKind.WorkbookIndexOrTableColumn || ui.SubKind != TableColumnItem)
                    throw new InvalidFormulaException(new string(chars));
                AddTableItem(vv, ui);
                ui = Current();
                if (ui.Kind != TokenKind.RightBracket)
                    throw new InvalidFormulaException(new string(chars));
                vv.EndPosition = (short)ui.EndIndex;
                Skip();
                return vv;
            }
            else if (token.Kind == TokenKind.TableItem || token.Kind == TokenKind.WorkbookIndexOrTableColumn)
            {
                TableArea kqq = (TableArea)token.SubKind;
                string colname_ = null;
                // A column item, or any item when state.HasErrors is set, is kept as a column name
                // with area None. An empty name is stored as null.
                if (kqq == TableArea.Column || state.HasErrors)
                {
                    colname_ = GetItemText(token);
                    if (string.IsNullOrEmpty(colname_))
                        colname_ = null;
                    kqq = TableArea.None;
                }
                vv = new SheetRangeToken(0, null, kqq, colname_, token.StartIndex, token.EndIndex);
                Skip();
                return vv;
            }
            throw new InvalidFormulaException(new string(chars));
        }

        /// <summary>
        /// Adds one item to a bracketed spec and advances past it. Area items are ORed into Areas.
        /// Repeating a bit throws, and so does reaching exactly TableArea.All through separate
        /// items rather than the All item itself. A column item sets FirstColumn, plus LastColumn
        /// when a range and a second column item follow. A second column item in the same spec
        /// throws.
        /// </summary>
        private void AddTableItem(SheetRangeToken table, ParseToken item)
        {
            var bs = (TableArea)item.SubKind;
            if (bs == TableArea.At)
                throw new InvalidFormulaException(new string(chars));
            var dd = table.Areas & bs;
            if (dd != 0)
                throw new InvalidFormulaException(new string(chars));
            table.EndPosition = (short)item.EndIndex;
            if (bs != TableArea.Column)
            {
                table.Areas |= bs;
                if (table.Areas == TableArea.All && bs != TableArea.All)
                {
                    throw new InvalidFormulaException(new string(chars));
                }
                Skip();
            }
            else
            {
                if (table.FirstColumn != null)
                    throw new InvalidFormulaException(new string(chars));
                var col1 = GetItemText(item);
                string col2 = null;
                var ff = item.EndIndex;
                // Next moves past the first column, so without a range, position already sits
                // after it. With a range, Skip consumes the second column.
                var ui = Next();
                if (ui.Kind == TokenKind.Range)
                {
                    ui = Next();
                    if (ui.Kind != TokenKind.TableItem && ui.Kind != TokenKind.WorkbookIndexOrTableColumn || ui.SubKind != TableColumnItem)
                    {
                        throw new InvalidFormulaException(new string(chars));
                    }
                    col2 = GetItemText(ui);
                    ff = ui.EndIndex;
                    Skip();
                }
                table.FirstColumn = col1;
                table.LastColumn = col2;
                table.EndPosition = (short)ff;
            }
        }

        /// <summary>
        /// Consumes one literal token and returns its node. Text loses its surrounding quotes, and
        /// doubled quotes become one. Error subkind 4 is returned as a cell reference with the
        /// Error flag rather than an error node. Any other kind returns null without consuming,
        /// which ParseBinary passes up as a missing operand.
        /// </summary>
        private FormulaOperandBase ParseConstant(ParseToken token)
        {
            if (token.Kind == TokenKind.Number)
            {
                Skip();
                var s = new string(chars, token.StartIndex, token.Length);
                return new NumberNode2(token.StartIndex, token.EndIndex, double.Parse(s, state.Context));
            }
            if (token.Kind == TokenKind.Text)
            {
                Skip();
                var s = new string(chars, token.StartIndex + 1, token.Length - 2); 
                s= s.Replace("\"\"",  "\"");
                return new TextNode2(token.StartIndex, token.EndIndex, s);
            }
            if (token.Kind == TokenKind.Logical)
            {
                Skip();
                return new LogicalNode2(token.StartIndex, token.EndIndex, token.SubKind != 0);
            }
            if (token.Kind == TokenKind.Error)
            {
                Skip();
                if (token.SubKind == 4) // Ref
                {
                    return new CellReferenceToken(new CellReference()
                    {
                        Flags = CellReferenceFlags.Error
                    }, token.StartIndex, token.EndIndex);
                }
                return new ErrorNode2(token.StartIndex, token.EndIndex, (CalcError)token.SubKind);
            }
            return null;
        }

        /// <summary>
        /// Resolves a name token in one of two ways. A defined-name token is a qualifier whose last
        /// character is dropped; TrySplitBookName splits it into book and sheet parts, which are
        /// applied to the reference, name, table or #REF! error that follows. Any other token is a
        /// plain name: a gap after it makes it a table or defined name, while an adjacent token can
        /// make it a table reference or a 3D sheet range, or an error for a stray sheet name.
        /// </summary>
        private FormulaToken ParseName(ParseToken token)
        {
            if (token.IsDefinedName)
            {
                //book ref
                string bookText = GetUnquotedText(token, true);
                int sheetIndex = -1;
                string lastSheetName = null;
                object bookNameOrIndex;
                string sheetName;
                if (!TrySplitBookName(bookText, out bookNameOrIndex, out sheetName, out lastSheetName))
                {
                    throw new InvalidFormulaException(new string(chars));
                }
                var ks = bookNameOrIndex;
                // An int gives the sheet index directly. A book name is looked up with
                // GetSheetIndex plus one, except in formula context, where the index stays -1.
                if (ks is int)
                    sheetIndex = (int)ks;
                else if (ks is string && !state.IsFormulaContext)
                {
                    sheetIndex = state.Formula.GetSheetIndex(ks as string) + 1;
                }

                FormulaToken vv = null;

                var bsq = Next();
                if (bsq.Kind == TokenKind.Reference)
                {
                    string funname = null;
                    // Same trim handling as in ParsePrimary: the trim bits are cleared on the
                    // shared range token so ParseCellReference merges the two ends, and the bits
                    // pick the wrapping function.
                    if (Peek(1).Kind == TokenKind.Range && (Peek(1).SubKind & 0x60) != 0 &&
                        Peek(2).Kind == TokenKind.Reference)
                    {
                        // step1, remove trim-both symbol
                        bool leadingTrim = (Peek(1).SubKind & TrimLeadingFlag) != 0;
                        bool trailingTrim = (Peek(1).SubKind & TrimTrailingFlag) != 0;
                        if (leadingTrim)
                        {
                            Peek(1).SubKind -= TrimLeadingFlag;
                        }
                        if (trailingTrim)
                        {
                            Peek(1).SubKind -= TrimTrailingFlag;
                        }
                        if (leadingTrim && trailingTrim)
                        {
                            funname = "_TRO_ALL";
                        }
                        else if (leadingTrim)
                        {
                            funname = "_TRO_LEADING";
                        }
                        else if (trailingTrim)
                        {
                            funname = "_TRO_TRAILING";
                        }
                    }
                    var aa = ParseCellReference(bsq);
                    aa.Reference.SheetName = sheetName;
                    aa.Reference.LastSheetName = lastSheetName;
                    if (sheetIndex >= 0)
                        aa.Reference.SheetIndex = sheetIndex;
                    // The reference starts at the qualifier, so its text span covers the sheet or
                    // book prefix.
                    aa.StartPosition = (short)token.StartIndex;
                    if (funname != null)
                    {
                        vv = new FunctionToken(0, 0, 0, funname) { Arguments = {(FormulaToken) aa } };
                    }
                    else
                        vv = aa;
                }
                else if (bsq.Kind == TokenKind.RefWithTrimAll ||
                 bsq.Kind == TokenKind.RefWithTrimLeading ||
                 bsq.Kind == TokenKind.RefWithTrimTrailing)
                {
                    var leadingTrim = bsq.Kind == TokenKind.RefWithTrimLeading || bsq.Kind == TokenKind.RefWithTrimAll;
                    var trailingTrim = bsq.Kind == TokenKind.RefWithTrimTrailing || bsq.Kind == TokenKind.RefWithTrimAll;
                    var funname = "";
                    if (leadingTrim && trailingTrim)
                    {
                        funname = "_TRO_ALL";
                    }
                    else if (leadingTrim)
                    {
                        funname = "_TRO_LEADING";
                    }
                    else if (trailingTrim)
                    {
                        funname = "_TRO_TRAILING";
                    }
                    // The trimmed reference token is turned into a plain Reference in place before
                    // ParseCellReference reads it. The wrapping call's own positions are all zero.
                    bsq.Kind = TokenKind.Reference;
                    var fn = new FunctionToken(0, 0, 0, funname);
                    var aa = ParseCellReference(bsq);
                    aa.Reference.SheetName = sheetName;
                    aa.Reference.LastSheetName = lastSheetName;
                    if (sheetIndex >= 0)
                        aa.Reference.SheetIndex = sheetIndex;
                    aa.StartPosition = (short)bsq.StartIndex;
                    fn.Arguments.Add(aa);
                    vv = fn;
                }
                else if (bsq.Kind == TokenKind.Name)
                {
                    // external name ref?
                    if (ks != null && string.IsNullOrEmpty(sheetName))
                    {
                        var name = GetUnquotedText(bsq, false);
                        var qs = Next();
                        if (qs.StartIndex != bsq.EndIndex)
                        {
                            if (sheetIndex <= 0 && state.Formula.IsTableName(name))
                            {
                                vv = new SheetRangeToken(0, name, TableArea.None, null, token.StartIndex, bsq.EndIndex) { WorkbookIndex = sheetIndex };
                            }
                            else
                            {
                                vv = new NameToken(name, token.StartIndex, bsq.EndIndex) { WorkbookIndex = sheetIndex };
                            }
                        }
                        else if (qs.Kind == TokenKind.TableItem || qs.Kind == TokenKind.WorkbookIndexOrTableColumn || qs.Kind == TokenKind.LeftBracket)
                        {
                            // An adjacent table item or bracket makes the name the table of a
                            // structured reference in that book.
                            var aq = ParseTableReference(qs);
                            aq.TableName = name;
                            aq.WorkbookIndex = sheetIndex;
                            aq.StartPosition = (short)token.StartIndex;
                            vv = aq;
                        }
                        else
                        {
                            var cc = new NameToken(new string(chars, bsq.StartIndex, bsq.Length), sheetName, token.StartIndex, bsq.EndIndex);
                            if (sheetIndex >= 0)
                                cc.WorkbookIndex = sheetIndex;
                            vv = cc;
                        }
                    }
                    else
                    {
                        var cc = new NameToken(new string(chars, bsq.StartIndex, bsq.Length), sheetName, token.StartIndex, bsq.EndIndex);
                        if (sheetIndex >= 0)
                            cc.WorkbookIndex = sheetIndex;
                        Skip();
                        vv = cc;
                    }
                }
                else if (bsq.Kind == TokenKind.Error)
                {
                    if (bsq.SubKind == 4) // Ref
                    {
                        var er = new CellReferenceToken(new CellReference()
                        {
                            Flags = CellReferenceFlags.Error
                        }, token.StartIndex, bsq.EndIndex);
                        er.Reference.SheetName = sheetName;
                        er.Reference.LastSheetName = lastSheetName;
                        if (sheetIndex >= 0)
                            er.Reference.SheetIndex = sheetIndex;
                        Skip();
                        vv = er;
                    }
                }
                // Any other following token, including errors other than #REF!, leaves vv null and
                // throws.
                if (vv == null)
                {
                    throw new InvalidFormulaException(new string(chars));
                }
                // A book name string is stored only when no positive index was resolved for the
                // node.
                var bss = ks as string;
                if (bss != null)
                {
                    var dd = vv as CellReferenceToken;
                    if (dd != null)
                    {
                        if (dd.Reference.SheetIndex <= 0)
                        {
                            dd.Reference.BookName = bss;
                        }
                    }
                    else
                    {
                        var cc = vv as SheetRangeToken;
                        if (cc != null)
                        {
                            if (cc.WorkbookIndex <= 0)
                                cc.BookName = bss;
                        }
                        else
                        {
                            var ee = vv as NameToken;
                            if (ee != null)
                            {
                                if (ee.WorkbookIndex <= 0)
                                    ee.BookName = bss;
                            }
                        }
                    }
                }
                var dsd = Current();
                var nnn = vv as NameToken;
                if (nnn != null)
                {
                    // A sheet-qualified name that is a function name followed by a left
                    // parenthesis, as in [io]!io(, throws.
                    if (!string.IsNullOrEmpty(nnn.SheetName) &&
                        state.Formula.IsFunctionName(nnn.Name) && dsd.Kind == TokenKind.LeftParenthesis)
                    {
                        // [io]!io(
                        throw new InvalidFormulaException(new string(chars));
                    }
                }
                return vv;
            }
            {
                // current sheet, or defined names
                string bsq = GetUnquotedText(token, false);
                var qs = Next();
                // Next has consumed the name. A gap before the following token ends it as a table
                // name when the table exists, and otherwise as a defined name.
                if (qs.StartIndex != token.EndIndex)
                {
                    if (state.Formula.IsTableName(bsq))
                    {
                        return new SheetRangeToken(0, bsq, TableArea.None, null, token.StartIndex, token.EndIndex);
                    }
                    else
                        return new NameToken(bsq, token.StartIndex, token.EndIndex);
                }
                else
                {
                    if (qs.Kind == TokenKind.TableItem || qs.Kind == TokenKind.WorkbookIndexOrTableColumn || qs.Kind == TokenKind.LeftBracket)
                    {
                        var zz = ParseTableReference(qs);
                        zz.TableName = bsq;
                        zz.StartPosition = (short)token.StartIndex;
                        return zz;
                    }

                    var bsq2 = GetUnquotedText(token, false);

                    // A range followed by a sheet qualifier is a 3D reference such as S1:S3!A1.
                    // The qualifier gives the last sheet, and the reference after it is parsed
                    // with both sheet names. A further trimmed range after that reference throws.
                    // A trimmed reference in place of a plain one gives an explicit range call
                    // between the name and the parsed primary.
                    if (qs.Kind == TokenKind.Range && Peek(1).IsDefinedName)
                    {
                        // full sheet ref
                        var ss = Peek(2);
                        if (ss.IsReference)
                        {
                            qs = Next();
                            var lastSheet = GetUnquotedText(qs, true);

                            qs = Next();
                            if (Peek(1).Kind == TokenKind.Range && (Peek(1).SubKind & 0x60) != 0)
                            {
                                // forbid for sheet2!a1:b1
                                throw new InvalidFormulaException(new string(chars));
                            }
                            var aa = ParseCellReference(qs);
                            aa.Reference.SheetName = bsq2;
                            aa.Reference.LastSheetName = lastSheet;
                            aa.StartPosition = (short)token.StartIndex;
                            return aa;
                        }
                        else if (ss.Kind == TokenKind.RefWithTrimAll ||
                            ss.Kind == TokenKind.RefWithTrimTrailing ||
                            ss.Kind == TokenKind.RefWithTrimLeading)
                        {
                            var fn = new FunctionToken((OperatorCode)RangeOperator, qs.StartIndex, qs.EndIndex) { Arguments = { new NameToken(bsq2, token.StartIndex, token.EndIndex) } };
                            Skip();
                            fn.Arguments.Add(ParsePrimary()); // get second argument
                            return fn;

                        }
                        return new NameToken(bsq2, token.StartIndex, qs.EndIndex);
                    }

                    // A sheet-name token directly followed by something else is accepted as a name
                    // only when state.HasErrors is set.
                    if (token.IsSheetName)
                    {
                        if (state.HasErrors)
                        {
                            return new NameToken(bsq2, token.StartIndex, qs.EndIndex);
                        }
                        throw new InvalidFormulaException(new string(chars));
                    }
                    // gets name
                    bsq = GetUnquotedText(token, false);
                    if (state.Formula != null && state.Formula.IsTableName(bsq))
                    {
                        return new SheetRangeToken(0, bsq, TableArea.None, null, token.StartIndex, token.EndIndex);
                    }
                    else
                    {
                        return new NameToken(bsq, token.StartIndex, token.EndIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a cell reference from a reference token whose SubKind holds the flags. A
        /// whole-row or whole-column range uses RowIndex and ColumnIndex as its first and last row
        /// or column. A single cell followed by a range token and another single-cell reference
        /// absorbs both: the second cell's relative bits become LastRowIsRelative and
        /// LastColumnIsRelative, and both tokens are skipped. For A1:$B2 this gives one range whose
        /// last row is relative and last column absolute.
        /// </summary>
        private CellReferenceToken ParseCellReference(ParseToken token)
        {
            var cc = new CellReference()
            {
                Flags = (CellReferenceFlags)token.SubKind
            };
            if (cc.IsRange)
            {
                if ((cc.Flags & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                {
                    cc.StartRow = token.RowIndex;
                    cc.EndRow = token.ColumnIndex;
                }
                else
                {
                    cc.StartColumn = token.RowIndex;
                    cc.EndColumn = token.ColumnIndex;
                }
                Skip();
            }
            else
            {
                cc.StartRow = token.RowIndex;
                cc.StartColumn = token.ColumnIndex;
                var ss = Next();
                // When the token after the range is not a plain cell reference, position stays on
                // the range token so ParseBinary can handle it as an operator.
                if (ss.Kind == TokenKind.Range)
                {
                    ss = Peek(1);
                    var flags = (CellReferenceFlags)ss.SubKind;
                    if (ss.IsReference && (flags & CellReferenceFlags.Range) != CellReferenceFlags.Range)
                    {
                        cc.Flags |= CellReferenceFlags.Range;
                        if ((flags & CellReferenceFlags.RowIsRelative) == CellReferenceFlags.RowIsRelative)
                        {
                            cc.Flags |= CellReferenceFlags.LastRowIsRelative;
                        }
                        if ((flags & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative)
                        {
                            cc.Flags |= CellReferenceFlags.LastColumnIsRelative;
                        }
                        cc.EndRow = ss.RowIndex;
                        cc.EndColumn = ss.ColumnIndex;
                        Skip(2);
                        // In volatile state the reference is normalized with state.Index and
                        // state.Count before it is wrapped.
                        if (state.IsVolatile)
                        {
                            cc.Normalize(state.Index, state.Count);
                        }
                        return new CellReferenceToken(cc, token.StartIndex, ss.EndIndex);
                    }
                }
            }
            if (state.IsVolatile)
            {
                cc.Normalize(state.Index, state.Count);
            }
            return new CellReferenceToken(cc, token.StartIndex, token.EndIndex);
        }

        /// <summary>
        /// Advances and returns the new current token, or the end sentinel once past the array.
        /// </summary>
        ParseToken Next()
        {
            position++;
            if (position >= tokens.Length)
                return endToken;
            return tokens[position];
        }

        /// <summary>
        /// Moves without bounds checks; Current and Peek return the end sentinel once position
        /// passes the last token.
        /// </summary>
        void Skip(short count = 1)
        {
            position += count;
        }

        ParseToken Current()
        {
            if (position >= tokens.Length)
                return endToken;
            return tokens[position];
        }

        /// <summary>
        /// Offsets are relative to position, so Peek(-1) is the token just consumed. An offset out
        /// of range on either side gives the end sentinel.
        /// </summary>
        ParseToken Peek(int offset)
        {
            var s = position + offset;
            if (s < 0 || s >= tokens.Length)
                return endToken;
            return tokens[s];
        }
    }
}
