/*
 * Turns template expression text into parse results along two paths. Parse tokenizes the text with
 * FormulaTokenizer and appends any missing closing parentheses. It then builds an Expression2 tree
 * through AnalyzeSubExpr, AnalyzeLeading and AnalyzePostfix, which order operators by precedence
 * and hand names, functions, references, table items and literals to the other Analyze methods;
 * CheckNull then marks page number and page count calls. ParseArguments instead reads the final
 * parenthesized list of name=value options, after turning and, or, not, like, regex and null names
 * into keyword tokens, and passes each option's token span to an Analyze method chosen by its
 * normalized name. All methods share the character array, token array, cursor and token window
 * held in fields, so the Analyze methods read at the cursor and generally leave it just past what
 * they consumed.
 */
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Excel.Expressions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel.Template
{
    // The template's tokens (FormulaToken in this file) are TemplateToken, not the formula token tree's FormulaToken.
    using FormulaToken = GrapeCity.Documents.Excel.Template.TemplateToken;

    /// <summary>
    /// Parse state lives in instance fields and is overwritten by each Parse or ParseArguments
    /// call, so one instance works on one string at a time. Every syntax problem ends in Error,
    /// which throws InvalidTemplateException.
    /// </summary>
    internal class TemplateParser
    {
        /// <summary>
        /// Keyword spellings that MakeFilterSpecialName compares case-insensitively against Name
        /// tokens, so AND, And and and all become the same keyword token.
        /// </summary>
        private const string AndKeyword = "and";
        private const string OrKeyword = "or";
        private const string NotKeyword = "not";
        private const string LikeKeyword = "like";
        private const string RegexKeyword = "regex";
        private const string NullKeyword = "null";

        /// <summary>
        /// Characters of the text being parsed; token Start and Length index into this array, and
        /// Error echoes it in the message.
        /// </summary>
        private char[] chars;
        /// <summary>
        /// Supplies the base row and column that relative references are offset by, and the culture
        /// used for numbers and dates.
        /// </summary>
        private ParseState parseContext;
        /// <summary>
        /// Token array built from the tokenizer's list plus any appended closing parentheses; every
        /// Analyze method reads it through the cursor below.
        /// </summary>
        private FormulaToken[] tokens;
        /// <summary>
        /// Cursor into tokens. It can move past tokenEnd, in which case Current and Lookahead
        /// report the end-of-file token instead of reading the array.
        /// </summary>
        private int tokenIndex;
        /// <summary>
        /// Lower bound of the active token window; only Peek checks it, so Peek(-1) at the window
        /// start yields eofToken.
        /// </summary>
        private int tokenStart;
        /// <summary>
        /// Exclusive upper bound of the active token window. Parse sets it to the whole array;
        /// AnalyzeFilterItems narrows it to one option value so reading beyond that value yields
        /// eofToken.
        /// </summary>
        private int tokenEnd;
        /// <summary>
        /// Only KeepUnparsedAsText is read here, by AnalyzeDefaultValue.
        /// </summary>
        private ParserOptions options;

        /// <summary>
        /// Shared sentinel returned whenever the cursor is outside the window, so callers can test
        /// Kind == Eof instead of checking bounds.
        /// </summary>
        private readonly FormulaToken eofToken = new FormulaToken(TokenKind.Eof, 0, 0, 0);
        private readonly FormulaTokenizer tokenizer = new FormulaTokenizer();

        /// <summary>
        /// Built with the default string comparer, so membership checks are case-sensitive and must
        /// match the spelling here, including the _xlws. prefixed entries.
        /// </summary>
        internal static readonly HashSet<string> KnownFunctionNames = new HashSet<string>()
        {
            { "AGGREGATE" },
            { "ACOT" },
            { "ACOTH" },
            { "ARABIC" },
            { "BASE" },
            { "BETA.DIST" },
            { "BETA.INV" },
            { "BINOM.DIST" },
            { "BINOM.DIST.RANGE" },
            { "BINOM.INV" },
            { "BITAND" },
            { "BITLSHIFT" },
            { "BITOR" },
            { "BITRSHIFT" },
            { "BITXOR" },
            { "CONCAT" },
            { "CEILING.MATH" },
            { "CEILING.PRECISE" },
            { "CHISQ.DIST" },
            { "CHISQ.DIST.RT" },
            { "CHISQ.INV" },
            { "CHISQ.INV.RT" },
            { "CHISQ.TEST" },
            { "COMBINA" },
            { "CONFIDENCE.NORM" },
            { "CONFIDENCE.T" },
            { "COT" },
            { "COTH" },
            { "COVARIANCE.P" },
            { "COVARIANCE.S" },
            { "CSC" },
            { "CSCH" },
            { "DAYS" },
            { "DECIMAL" },
            { "ERF.PRECISE" },
            { "ERFC.PRECISE" },
            { "EXPON.DIST" },
            { "F.DIST" },
            { "F.DIST.RT" },
            { "F.INV" },
            { "F.INV.RT" },
            { "F.TEST" },
            { "FILTERXML" },
            { "FLOOR.MATH" },
            { "FLOOR.PRECISE" },
            { "FORECAST.ETS" },
            { "FORECAST.ETS.CONFINT" },
            { "FORECAST.ETS.SEASONALITY" },
            { "FORECAST.ETS.STAT" },
            { "FORECAST.LINEAR" },
            { "FORMULATEXT" },
            { "GAMMA" },
            { "GAMMA.DIST" },
            { "GAMMA.INV" },
            { "GAMMALN.PRECISE" },
            { "GAUSS" },
            { "HYPGEOM.DIST" },
            { "IFNA" },
            { "IMCOSH" },
            { "IMCOT" },
            { "IMCSC" },
            { "IMCSCH" },
            { "IMSEC" },
            { "IMSECH" },
            { "IMSINH" },
            { "IMTAN" },
            { "ISFORMULA" },
            { "ISOWEEKNUM" },
            { "LOGNORM.DIST" },
            { "LOGNORM.INV" },
            { "MODE.MULT" },
            { "MODE.SNGL" },
            { "MUNIT" },
            { "NEGBINOM.DIST" },
            { "NORM.DIST" },
            { "NORM.INV" },
            { "NORM.S.DIST" },
            { "NORM.S.INV" },
            { "NUMBERVALUE" },
            { "PDURATION" },
            { "PERCENTILE.EXC" },
            { "PERCENTILE.INC" },
            { "PERCENTRANK.EXC" },
            { "PERCENTRANK.INC" },
            { "PERMUTATIONA" },
            { "PHI" },
            { "POISSON.DIST" },
            { "QUARTILE.EXC" },
            { "QUARTILE.INC" },
            { "QUERYSTRING" },
            { "RANK.AVG" },
            { "RANK.EQ" },
            { "RRI" },
            { "SEC" },
            { "SECH" },
            { "SHEET" },
            { "SHEETS" },
            { "SKEW.P" },
            { "STDEV.P" },
            { "STDEV.S" },
            { "T.DIST" },
            { "T.DIST.2T" },
            { "T.DIST.RT" },
            { "T.INV" },
            { "T.INV.2T" },
            { "T.TEST" },
            { "UNICHAR" },
            { "UNICODE" },
            { "VAR.P" },
            { "VAR.S" },
            { "WEBSERVICE" },
            { "WEIBULL.DIST" },
            { "XOR" },
            { "Z.TEST" },
            { "IFS" },
            { "SWITCH" },
            { "MAXIFS" },
            { "MINIFS" },
            { "TEXTJOIN" },

            { "_xlws.FILTER" },
            { "_xlws.SORT" },
            { "SORTBY" },
            { "UNIQUE" },
            { "SEQUENCE" },
            { "RANDARRAY" },
            { "SINGLE" },
            { "ANCHORARRAY" },
            { "XLOOKUP" },
            { "XMATCH" },
            { "ENCODEURL" },
            { "LET" },
            { "LAMBDA" },
            { "BYROW" },
            { "MAP" },
            { "REDUCE" },
            { "SCAN" },
            { "MAKEARRAY" },
            { "BYCOL" },
            { "ISOMITTED" },
            { "TEXTBEFORE" },
            { "TEXTAFTER" },
            { "TEXTSPLIT" },
            { "HSTACK" },
            { "VSTACK" },
            { "TOROW" },
            { "TOCOL" },
            { "TAKE" },
            { "DROP" },
            { "CHOOSEROWS" },
            { "CHOOSECOLS" },
            { "EXPAND" },
            { "WRAPROWS" },
            { "WRAPCOLS" },
        };

        /// <summary>
        /// Tried in order by DateTimeOffset.TryParseExact in ParseDateTime, covering ISO-style date
        /// and time with optional seconds, milliseconds and a Z or numeric offset.
        /// </summary>
        private static readonly string[] DateTimeFormats = new string[]
            { "yyyy-MM-ddTHH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyy-MM-ddTHH:mm:ss.fffZ", "yyyy-MM-ddTHH:mm:ssZ", "yyyy-MM-ddTHH:mm:ss.fffzzz", "yyyy-MM-ddTHH:mm:sszzz" };

        /// <summary>
        /// Options are kept for the lifetime of the instance; all other state is set per call.
        /// </summary>
        public TemplateParser(ParserOptions options)
        {
            this.options = options;
        }

        #region analyze

        /// <summary>
        /// Always throws, formatting the whole source text and the base cell (column letters from
        /// CellReferenceHelper.e, row shown as BaseRow + 1) into the message, so code after an
        /// Error() call on the same path never runs.
        /// </summary>
        void Error()
        {
            throw new InvalidTemplateException(string.Format(TemplateMessages.GetInvalidTemplateSyntax(CultureInfo.CurrentCulture),
                new string(chars), CellReferenceHelper.e(parseContext.BaseColumn), parseContext.BaseRow + 1));
        }

        /// <summary>
        /// Returns null only when the tokenizer returns null; otherwise returns the root expression
        /// or throws InvalidTemplateException.
        /// </summary>
        public Expression2 Parse(string formulaString, ParseState context)
        {
            try
            {
                // Stored in fields because every Analyze method reads token text from chars and
                // reports errors with it.
                chars = formulaString.ToCharArray();
                parseContext = context;
                IList<FormulaToken> tokenList = tokenizer.Tokenize(chars, context);
                // A null token list is passed straight back as a null result rather than treated
                // as a syntax error.
                if (tokenList == null)
                {
                    return null;
                }

                // Tokenizer で処理せず、ペアが不完全な場合は閉じカッコを補う
                int depth = 0;
                // Counts net open parentheses; for example SUM(A1 ends with depth 1, so one
                // closing parenthesis is appended below.
                foreach (FormulaToken token in tokenList)
                {
                    if (token.Kind == TokenKind.LeftParenthesis)
                    {
                        depth++;
                    }
                    else if (token.Kind == TokenKind.RightParenthesis)
                    {
                        depth--;
                    }
                }

                // Appended closing parentheses sit at the end of the text with zero length, so the
                // expression parsers always find a closing token for every open one.
                while (depth > 0)
                {
                    tokenList.Add(new FormulaToken(TokenKind.RightParenthesis, 0, formulaString.Length, 0));
                    depth--;
                }

                // From here on the parser works on the array; the tokenizer's list is not used
                // again.
                tokens = tokenList.ToArray();

                // The window covers every token, and the cursor starts at the first one.
                tokenStart = 0;
                tokenEnd = tokens.Length;
                tokenIndex = 0;
                // Tokens left after the top-level expression are not checked here.
                Expression2 ret = AnalyzeSubExpr(false);

                // null リテラルの参照チェック
                ret.RefersToNull = CheckNull(ret, out bool invalidNull);
                // A formula that contains both a call with RefersToNull set (for example PAGENUMBER or
                // PAGECOUNT) and a call with neither RefersToNull nor AcceptsNull set is rejected with its own message.
                if (invalidNull && ret.RefersToNull)
                {
                    // Reached only when one part of the tree is a page number or page count call
                    // and another call neither refers to nor accepts null.
                    throw new InvalidTemplateException(string.Format(LocalizedMessages.ExceptionInvalidPageNumberOrPageCountFunction, new string(chars)));
                }

                return ret;
            }
            catch (InvalidTemplateException)
            {
                // Already a template error, so it is rethrown unchanged instead of being wrapped a
                // second time.
                throw;
            }
            catch (Exception)
            {
                // Any other failure, such as a number that double.Parse rejects or an index beyond
                // the token array, becomes the standard syntax error for this text.
                Error();
            }

            // Error always throws, so this return is never reached; C# still requires a value on
            // this path.
            return null;
        }

        /// <summary>
        /// Returns true when any call in the subtree has RefersToNull set. Calls named pagenumber or pagecount
        /// are marked here first. invalidNull reports whether any call has neither RefersToNull nor AcceptsNull set.
        /// </summary>
        bool CheckNull(Expression2 node, out bool invalidNull)
        {
            bool retNull = false;
            invalidNull = false;
            // A null node comes from an omitted argument (for example f(1,,2)); it contributes
            // nothing to either result.
            if (node == null)
            {
                return retNull;
            }

            // Only function and operator calls are checked; literals, names and references pass
            // straight to their operands.
            if (node is FunctionCall fc)
            {
                // Lower-casing makes PAGENUMBER, PageNumber and pagenumber all match.
                string name = fc.Name.ToLower();
                if (name == "pagenumber"
                    || name == "pagecount"
                   )
                {
                    node.RefersToNull = true;
                }

                if (node.RefersToNull)
                {
                    retNull = true;
                }
                else if (!fc.AcceptsNull)
                {
                    invalidNull = true;
                }
            }

            // Children are visited even when this node is already marked, so invalidNull reports
            // every offending call anywhere in the subtree.
            foreach (Expression2 p in node.OperandList)
            {
                retNull |= CheckNull(p, out bool invalidChild);
                invalidNull |= invalidChild;
            }

            return retNull;
        }

        /// <summary>
        /// Returns null when the text holds no option list it can read. filterBracketPos is the
        /// character position of the opening parenthesis of the final list, or -1 when no list was
        /// read.
        /// </summary>
        public IList<ExpressionToken> ParseArguments(string formulaString, ParseState context, out int filterBracketPos)
        {
            try
            {
                // Set first so every return path, including the early null return, leaves a
                // defined value.
                filterBracketPos = -1;

                chars = formulaString.ToCharArray();
                parseContext = context;
                IList<FormulaToken> tokenList = tokenizer.Tokenize(chars, context);
                if (tokenList == null)
                {
                    return null;
                }

                // Tokenizer で処理せず、ペアが不完全な場合は閉じカッコを補う
                int depth = 0;
                foreach (FormulaToken token in tokenList)
                {
                    if (token.Kind == TokenKind.LeftParenthesis)
                    {
                        depth++;
                    }
                    else if (token.Kind == TokenKind.RightParenthesis)
                    {
                        depth--;
                    }

                    // Keyword conversion happens only on this path, so Parse still sees and, or
                    // and the other keywords as ordinary names.
                    MakeFilterSpecialName(token);
                }

                // Same repair as in Parse: unclosed parentheses get closing tokens at the end of
                // the text, which also makes the last token a closing parenthesis for
                // AnalyzeFilter.
                while (depth > 0)
                {
                    tokenList.Add(new FormulaToken(TokenKind.RightParenthesis, 0, formulaString.Length, 0));
                    depth--;
                }

                tokens = tokenList.ToArray();

                tokenIndex = 0;
                // AnalyzeFilter(out) sets the token window for each option itself, so tokenStart
                // and tokenEnd are not reset here.
                IList<ExpressionToken> ret = AnalyzeFilter(out int endIndex);
                // A negative index means AnalyzeFilter returned before finding a usable list, and
                // filterBracketPos keeps -1.
                if (endIndex >= 0)
                {
                    filterBracketPos = tokens[endIndex].Start;
                }

                return ret;
            }
            catch (InvalidTemplateException)
            {
                throw;
            }
            catch (Exception)
            {
                Error();
            }

            // Error always throws, so these lines are not reached.
            filterBracketPos = -1;
            return null;
        }

        /// <summary>
        /// Rewrites a Name token in place when its text is one of the keyword constants; the
        /// token's Kind decides how the expression parsers treat it.
        /// </summary>
        void MakeFilterSpecialName(FormulaToken current)
        {
            if (current.Kind == TokenKind.Name)
            {
                if (current.Length >= 2 || current.Length <= 4)
                {
                    string name = GetString(current);
                    if (string.Equals(name, AndKeyword, StringComparison.OrdinalIgnoreCase))
                    {
                        current.Kind = TokenKind.And;
                        // Value is later cast to FunctionOperator by AnalyzeLeading, so the number
                        // stored here selects the operator node that BuildCriteria switches on.
                        current.Value = 19;
                    }

                    if (string.Equals(name, OrKeyword, StringComparison.OrdinalIgnoreCase))
                    {
                        current.Kind = TokenKind.Or;
                        current.Value = 20;
                    }

                    if (string.Equals(name, NotKeyword, StringComparison.OrdinalIgnoreCase))
                    {
                        current.Kind = TokenKind.Not;
                        current.Value = 21;
                    }

                    if (string.Equals(name, LikeKeyword, StringComparison.OrdinalIgnoreCase))
                    {
                        current.Kind = TokenKind.Like;
                        current.Value = 22;
                    }

                    if (string.Equals(name, RegexKeyword, StringComparison.OrdinalIgnoreCase))
                    {
                        current.Kind = TokenKind.Regex;
                        current.Value = 23;
                    }

                    // Null keeps its Value because AnalyzeOperand maps the Null kind straight to
                    // NullLiteral.Instance and never reads Value.
                    if (string.Equals(name, NullKeyword, StringComparison.OrdinalIgnoreCase))
                    {
                        current.Kind = TokenKind.Null;
                    }
                }
            }
        }

        /// <summary>
        /// Validates bracket nesting over every token, then splits the contents of the final
        /// parenthesized list into field=value items and analyzes each. For tokens name ( E = V , G
        /// = M ) the items are ("E", 4, 5) and ("G", 8, 9), and bracketIndex is 1.
        /// </summary>
        IList<ExpressionToken> AnalyzeFilter(out int bracketIndex)
        {
            bracketIndex = -1;

            // Only text ending in a closing parenthesis carries an option list.
            if (tokens[tokens.Length - 1].Kind != TokenKind.RightParenthesis)
            {
                return null;
            }

            // Each entry is (bracket kind, token index): 0 for parentheses, 1 for square brackets,
            // 2 for braces. A closer must pop an opener of the same kind, and Pop on an empty
            // stack throws, which ParseArguments turns into the syntax error.
            Stack<(int, int)> bracketStack = new Stack<(int, int)>();
            (int, int) pair = default((int, int));
            for (int i = 0; i < tokens.Length; i++)
            {
                FormulaToken current = tokens[i];
                if (current.Kind == TokenKind.LeftParenthesis)
                {
                    bracketStack.Push((0, i));
                }
                else if (current.Kind == TokenKind.RightParenthesis)
                {
                    // pair keeps the most recently matched opener; because the last token is a
                    // closing parenthesis, after the loop it holds the opening parenthesis of the
                    // final list.
                    pair = bracketStack.Pop();
                    if (pair.Item1 != 0)
                    {
                        Error();
                    }
                }
                else if (current.Kind == TokenKind.LeftBracket)
                {
                    bracketStack.Push((1, i));
                }
                else if (current.Kind == TokenKind.RightBracket)
                {
                    pair = bracketStack.Pop();
                    if (pair.Item1 != 1)
                    {
                        Error();
                    }
                }
                else if (current.Kind == TokenKind.LeftBrace)
                {
                    bracketStack.Push((2, i));
                }
                else if (current.Kind == TokenKind.RightBrace)
                {
                    pair = bracketStack.Pop();
                    if (pair.Item1 != 2)
                    {
                        Error();
                    }
                }
            }

            // Any unmatched opener left on the stack makes the whole text invalid.
            if (bracketStack.Count != 0)
            {
                Error();
            }

            // Each entry is (dotted field name, first value token index, index of the token that
            // ends the value).
            List<(string, int, int)> eqList = new List<(string, int, int)>();
            // Scanning starts right after the final list's opening parenthesis and stops before
            // its closing one.
            int index = pair.Item2 + 1;
            while (index < tokens.Length - 1)
            {
                // Builds a dotted field name from Name tokens joined by Dot tokens up to the
                // equals sign; for example img . w = becomes img.w.
                StringBuilder fieldBuilder = new StringBuilder();
                FormulaToken current = tokens[index];
                while (true)
                {
                    // Any other token where a field name is expected makes the whole result null
                    // instead of raising an error.
                    if (current.Kind != TokenKind.Name)
                    {
                        return null;
                    }

                    if (fieldBuilder.Length > 0)
                    {
                        fieldBuilder.Append('.');
                    }

                    fieldBuilder.Append(GetString(current));

                    // Reading past the array here throws, which ParseArguments turns into the
                    // syntax error.
                    current = tokens[++index];
                    if (current.Kind == TokenKind.EqualTo)
                    {
                        break;
                    }

                    if (current.Kind != TokenKind.Dot)
                    {
                        return null;
                    }

                    current = tokens[++index];
                }

                // The value begins just after the equals sign.
                int startIndex = ++index;
                int depth = 0;
                // The value runs to the first comma or closing parenthesis at depth 0, so commas
                // inside {..}, [..] or (..) stay part of the value; for E=V the loop stops at once
                // on the following comma.
                while (true)
                {
                    current = tokens[index];
                    if (depth == 0 && (current.Kind == TokenKind.Comma || current.Kind == TokenKind.RightParenthesis))
                    {
                        break;
                    }

                    if (current.Kind == TokenKind.LeftBrace || current.Kind == TokenKind.LeftBracket ||
                        current.Kind == TokenKind.LeftParenthesis)
                    {
                        depth++;
                    }
                    else if (current.Kind == TokenKind.RightBrace || current.Kind == TokenKind.RightBracket ||
                        current.Kind == TokenKind.RightParenthesis)
                    {
                        depth--;
                    }

                    index++;
                }

                // The end index is exclusive: it points at the comma or parenthesis that ended the
                // value.
                eqList.Add((fieldBuilder.ToString(), startIndex, index));
                index++;

                // Skips repeated commas, so a,,b=1 style gaps between items are tolerated.
                for (; index < tokens.Length - 1 && tokens[index].Kind == TokenKind.Comma; index++)
                {
                }
            }

            // A list with no field=value items is treated as no option list at all.
            if (eqList.Count == 0)
            {
                return null;
            }

            List<ExpressionToken> ret = new List<ExpressionToken>();
            foreach ((string, int, int) eq in eqList)
            {
                // Equal start and end means an empty value such as E=, which is skipped instead of
                // analyzed.
                if (eq.Item3 == eq.Item2)
                {
                    continue;
                }

                ExpressionToken c = AnalyzeFilterItems(eq.Item1, eq.Item2, eq.Item3);
                if (c != null)
                {
                    ret.Add(c);
                }
            }

            // Set only on success, so early null returns leave -1 for the caller.
            bracketIndex = pair.Item2;
            return ret;
        }

        /// <summary>
        /// Narrows the token window to one option's value and dispatches on the normalized field
        /// name. Names with no branch below, including PAGECOUNT, and unrecognized names yield
        /// null, which the caller drops.
        /// </summary>
        ExpressionToken AnalyzeFilterItems(string field, int startTokenIndex, int endTokenIndex)
        {
            // tokenEnd excludes the terminating comma or parenthesis, so the Analyze methods see
            // eofToken after the last value token.
            tokenStart = startTokenIndex;
            tokenEnd = endTokenIndex;
            tokenIndex = startTokenIndex;
            // Accepts short forms; for example fm becomes FILLMODE and img.w becomes IMAGE.WIDTH.
            field = NormalizeFilterItemName(field);
            if (field == "CONTEXT")
            {
                return AnalyzeContext();
            }
            if (field == "RANGE")
            {
                return AnalyzeRange();
            }
            if (field == "EXPANSION")
            {
                return AnalyzeExpansion();
            }
            if (field == "GROUP")
            {
                return AnalyzeGroup();
            }
            if (field == "SORT")
            {
                return AnalyzeSort();
            }
            if (field == "FILLMODE")
            {
                return AnalyzeFillMode();
            }
            if (field == "FILLRANGE")
            {
                return AnalyzeFillRange();
            }
            if (field == "DEFAULTVALUE")
            {
                return AnalyzeDefaultValue();
            }
            if (field == "COUNTPERPAGE")
            {
                return AnalyzeCountPerPage();
            }
            if (field == "REPEATTYPE")
            {
                return AnalyzeRepeatType();
            }
            if (field == "NOREPEATACTION")
            {
                return AnalyzeNoRepeatAction();
            }
            if (field == "REPEATWITHGROUP")
            {
                return AnalyzeRepeatWithGroup();
            }
            if (field == "REPEATOUTPUT")
            {
                return AnalyseRepeatOutput();
            }
            if (field == "KEEPTOGETHER")
            {
                return AnalyzeKeepTogether();
            }
            if (field == "ATTACHTO")
            {
                return this.AnalyzeAttachTo();
            }
            if (field == "PAGEBREAK")
            {
                return AnalyzePageBreak();
            }
            if (field == "IMAGE")
            {
                return AnalyzeImage();
            }
            if (field == "IMAGE.WIDTH")
            {
                return AnalyzeImageWidth();
            }
            if (field == "IMAGE.HEIGHT")
            {
                return AnalyzeImageHeight();
            }
            if (field == "IMAGE.KEEPASPECT")
            {
                return AnalyzeImageKeepAspect();
            }
            if (field == "FORM")
            {
                return AnalyzeForm();
            }
            if (field == "FILTER")
            {
                return AnalyzeFilter();
            }

            // Unknown field names are ignored rather than treated as errors.
            return null;
        }

        /// <summary>
        /// Upper-cases the name and maps each alias to one canonical spelling, returning null for
        /// names with no alias.
        /// </summary>
        string NormalizeFilterItemName(string name)
        {
            // ToUpper uses the current culture, so aliases compare after culture-specific
            // upper-casing.
            name = name.ToUpper();
            if (name == "C" || name == "CONTEXT")
            {
                return "CONTEXT";
            }

            if (name == "R" || name == "RANGE")
            {
                return "RANGE";
            }

            if (name == "E" || name == "EXPANSION")
            {
                return "EXPANSION";
            }

            if (name == "G" || name == "GROUP")
            {
                return "GROUP";
            }

            if (name == "S" || name == "SORT")
            {
                return "SORT";
            }

            if (name == "PC" || name == "PAGECOUNT")
            {
                return "PAGECOUNT";
            }

            if (name == "FM" || name == "FILLMODE")
            {
                return "FILLMODE";
            }

            if (name == "FR" || name == "FILLRANGE")
            {
                return "FILLRANGE";
            }

            if (name == "DV" || name == "DEF" || name == "DEFAULTVALUE")
            {
                return "DEFAULTVALUE";
            }

            if (name == "COUNTPERPAGE" || name == "CP")
            {
                return "COUNTPERPAGE";
            }

            if (name == "REPEATTYPE" || name == "RT")
            {
                return "REPEATTYPE";
            }

            if (name == "NOREPEATACTION" || name == "NRA")
            {
                return "NOREPEATACTION";
            }

            if (name == "REPEATWITHGROUP" || name == "RWG")
            {
                return "REPEATWITHGROUP";
            }

            // These three names have no short alias and pass through unchanged.
            if (name == "REPEATOUTPUT" || name == "KEEPTOGETHER" || name == "ATTACHTO")
            {
                return name;
            }

            if (name == "PAGEBREAK" || name == "PB")
            {
                return "PAGEBREAK";
            }

            if (name == "IMAGE" || name == "IMG")
            {
                return "IMAGE";
            }

            if (name == "IMAGE.WIDTH" || name == "IMAGE.W" || name == "IMG.WIDTH" || name == "IMG.W")
            {
                return "IMAGE.WIDTH";
            }

            if (name == "IMAGE.HEIGHT" || name == "IMAGE.H" || name == "IMG.HEIGHT" || name == "IMG.H")
            {
                return "IMAGE.HEIGHT";
            }

            if (name == "IMAGE.KEEPASPECT" || name == "IMAGE.KA" || name == "IMG.KEEPASPECT" || name == "IMG.KA")
            {
                return "IMAGE.KEEPASPECT";
            }

            if (name == "FRM" || name == "FORM")
            {
                return "FORM";
            }

            if (name == "F" || name == "FILTER")
            {
                return "FILTER";
            }

            return null;
        }

        /// <summary>
        /// Builds a TemplateReference from a reference token and moves the cursor past it,
        /// including a following :second-reference pair when it forms a range. Relative start
        /// coordinates are turned into absolute ones by adding the base row and column.
        /// </summary>
        TemplateReference AnalyzeReference(FormulaToken r)
        {
            // The low byte of the token's Value holds the CellRangeFlags.
            TemplateReference refAddr = new TemplateReference()
            {
                Flags = (CellRangeFlags)(byte)r.Value,
            };

            if (refAddr.IsWholeRowsOrColumns) // for single row/column refenece
            {
                // For whole rows or columns the token carries the first index in Row and the last
                // in Column, which land in the row or column pair chosen by the flags.
                if ((refAddr.Flags & CellRangeFlags.Row) == CellRangeFlags.Row)
                {
                    refAddr.StartRow = r.Row;
                    refAddr.EndRow = r.Column;
                }
                else
                {
                    refAddr.StartColumn = r.Row;
                    refAddr.EndColumn = r.Column;
                }

                // A whole-row or whole-column token is a single token, so only one step is needed.
                tokenIndex += 1;
            }
            else
            {
                if (Peek(1).Kind == TokenKind.Dot)
                {
                    // [S.](address) is not yet supported
                    Error();
                }

                // The cursor is still on the reference token here.
                refAddr.StartRow = r.Row;
                refAddr.StartColumn = r.Column;

                // lookahead to check if this is cell range(e.g.A1:A2)
                FormulaToken la = Lookahead();
                // Lookahead moves the cursor past the reference, so without a range operator the
                // cursor already sits after this reference.
                if (la.Kind == TokenKind.Range)
                {
                    // for possible range reference
                    la = Peek(1);
                    // Only a plain single-cell reference after the colon can close a range; if
                    // that token is itself a range, the colon is left for the caller.
                    CellRangeFlags lookahead = (CellRangeFlags)(byte)la.Value;

                    // The relative bits of the second reference are copied as LastRowIsRelative
                    // and LastColumnIsRelative so both ends keep their own relativity.
                    if (la.IsReference && ((lookahead & CellRangeFlags.Range) != CellRangeFlags.Range))
                    {
                        refAddr.Flags |= CellRangeFlags.Range;
                        if ((lookahead & CellRangeFlags.RowIsRelative) == CellRangeFlags.RowIsRelative)
                        {
                            refAddr.Flags |= CellRangeFlags.LastRowIsRelative;
                        }

                        if ((lookahead & CellRangeFlags.ColumnIsRelative) == CellRangeFlags.ColumnIsRelative)
                        {
                            refAddr.Flags |= CellRangeFlags.LastColumnIsRelative;
                        }

                        refAddr.EndRow = la.Row;
                        refAddr.EndColumn = la.Column;
                        // Steps over the colon and the second reference, leaving the cursor after
                        // the whole range.
                        tokenIndex += 2;
                    }
                }
            }

            // Relative coordinates are offsets from the template cell; for example a relative row
            // of 2 with BaseRow 5 becomes row 7.
            if ((refAddr.Flags & CellRangeFlags.Row) == CellRangeFlags.Row)
            {
                if (refAddr.IsRowRelative)
                {
                    refAddr.StartRow += parseContext.BaseRow;
                }

                // The end row is moved by the base only for whole-row references.
                if (refAddr.IsWholeRowsOrColumns && refAddr.IsEndRowRelative)
                {
                    refAddr.EndRow += parseContext.BaseRow;
                }
            }

            if ((refAddr.Flags & CellRangeFlags.Column) == CellRangeFlags.Column)
            {
                if (refAddr.IsColumnRelative)
                {
                    refAddr.StartColumn += parseContext.BaseColumn;
                }

                if (refAddr.IsWholeRowsOrColumns && refAddr.IsEndColumnRelative)
                {
                    refAddr.EndColumn += parseContext.BaseColumn;
                }
            }

            return refAddr;
        }

        /// <summary>
        /// Reads a context option: a dotted data name or a cell reference, optionally followed by *
        /// and a second dotted name or reference. For example a.b*c gives First A.B and Second C; a
        /// side written as NONE stays null.
        /// </summary>
        ObjectPairToken AnalyzeContext()
        {
            FormulaToken current = Current();

            ObjectPairToken ctx = new ObjectPairToken();
            // Names are joined with dots and upper-cased, with quoted parts unquoted by
            // ConvertQuoted.
            if (current.Kind == TokenKind.Name)
            {
                StringBuilder sectionBuilder = new StringBuilder();
                // The first side stops at *, a comma or the end of the value window; any other
                // token kind inside it is an error.
                while (current.Kind != TokenKind.Mul && current.Kind != TokenKind.Eof && current.Kind != TokenKind.Comma)
                {
                    if (current.Kind == TokenKind.Name)
                    {
                        sectionBuilder.Append(ConvertQuoted(current, false).ToUpper());
                    }
                    else if (current.Kind == TokenKind.Dot)
                    {
                        sectionBuilder.Append('.');
                    }
                    else
                    {
                        Error();
                    }

                    tokenIndex++;
                    current = Current();
                }

                // NONE means no context on this side, so First is left unset.
                if (sectionBuilder.ToString() != "NONE")
                {
                    ctx.First = sectionBuilder.ToString();
                }
            }
            else if (current.Kind == TokenKind.Reference)
            {
                // AnalyzeReference leaves the cursor after the reference, which is why Current is
                // read again below.
                TemplateReference addr = this.AnalyzeReference(current);
                if (addr.IsWholeRowsOrColumns) // for single row/column refenece
                {
                    Error();
                }

                current = Current();
                ctx.First = addr;
            }
            else
            {
                Error();
            }

            // Without * the option has only its first side.
            if (current.Kind == TokenKind.Mul)
            {
                tokenIndex++;
                current = Current();

                if (current.Kind == TokenKind.Name)
                {
                    StringBuilder columnBuilder = new StringBuilder();
                    // The second side ends at ")" as well as at a comma or another "*". The value
                    // window's Eof also ends it.
                    while (current.Kind != TokenKind.Mul && current.Kind != TokenKind.RightParenthesis &&
                        current.Kind != TokenKind.Comma && current.Kind != TokenKind.Eof)
                    {
                        if (current.Kind == TokenKind.Name)
                        {
                            columnBuilder.Append(ConvertQuoted(current, false).ToUpper());
                        }
                        else if (current.Kind == TokenKind.Dot)
                        {
                            columnBuilder.Append('.');
                        }
                        else
                        {
                            Error();
                        }

                        tokenIndex++;
                        current = Current();
                    }

                    if (columnBuilder.ToString() != "NONE")
                    {
                        ctx.Second = columnBuilder.ToString();
                    }
                }
                else if (current.Kind == TokenKind.Reference)
                {
                    // Whole-row or whole-column references are rejected on both sides.
                    TemplateReference addr = this.AnalyzeReference(current);
                    if (addr.IsWholeRowsOrColumns) // for single row/column refenece
                    {
                        Error();
                    }

                    ctx.Second = addr;
                }
                else
                {
                    Error();
                }
            }

            return ctx;
        }

        /// <summary>
        /// Reads a range option as a cell reference, optionally preceded by a sheet name and !, for
        /// example Sheet1!A1:B2.
        /// </summary>
        NameToken AnalyzeRange()
        {
            FormulaToken current = Current();
            if (current.Kind == TokenKind.Reference)
            {
                TemplateReference addr = this.AnalyzeReference(current);
                return new NameToken() { Reference = addr };
            }

            // The sheet name is consumed but not stored; only the reference after ! reaches the
            // result.
            if (current.Kind == TokenKind.Name)
            {
                tokenIndex++;
                if (Current().Kind == TokenKind.Exclamation)
                {
                    // Steps over the ! and parses the rest as a plain range.
                    tokenIndex++;
                    return AnalyzeRange();
                }
            }

            Error();
            return null;
        }

        /// <summary>
        /// Reads a sort option in one of three forms: a parenthesized list of reference, optional
        /// order and optional {custom list} items; a bare {custom list} sorted at the template
        /// cell; or a bare order name.
        /// </summary>
        ArrayToken AnalyzeSort()
        {
            FormulaToken current = Current();
            // For example (A1 DESC, B1 {"x","y"}) gives (A1, Desc, null) and (B1, Asc, ["x","y"]).
            if (current.Kind == TokenKind.LeftParenthesis)
            {
                List<(CellReference, SortOrder2, object[])> sortInfoList = new List<(CellReference, SortOrder2, object[])>();
                // Steps over the opening parenthesis.
                current = Lookahead();
                while (current.Kind != TokenKind.RightParenthesis)
                {
                    // Each list item must start with a cell reference.
                    if (current.Kind != TokenKind.Reference)
                    {
                        Error();
                    }

                    // The reference is resolved against the base cell like any other template
                    // reference.
                    TemplateReference addr = this.AnalyzeReference(current);
                    SortOrder2 order = SortOrder2.Asc;
                    object[] any = null;

                    // A custom list can follow the reference directly, in which case the order
                    // stays Asc.
                    current = Current();
                    if (current.Kind == TokenKind.LeftBrace)
                    {
                        any = AnalyzeAny();
                        current = Current();
                    }
                    else if (current.Kind == TokenKind.Name)
                    {
                        order = AnalyzeRangeOrder(current);
                        // Lookahead steps past the order name to check for a custom list after it.
                        current = Lookahead();
                        if (current.Kind == TokenKind.LeftBrace)
                        {
                            any = AnalyzeAny();
                            current = Current();
                        }
                    }

                    // A comma must be followed by another item, and anything other than a comma or
                    // the closing parenthesis after an item is an error.
                    if (current.Kind == TokenKind.Comma)
                    {
                        current = Lookahead();
                        if (current.Kind == TokenKind.RightParenthesis)
                        {
                            // Syntax Error: should not have comma(,) before right parenthesis())
                            Error();
                        }
                    }
                    else if (current.Kind != TokenKind.RightParenthesis)
                    {
                        Error();
                    }

                    // Order defaults to Asc and the custom list to null when not written.
                    sortInfoList.Add((addr, order, any));
                }

                // An empty () sort list is a syntax error.
                if (sortInfoList.Count == 0)
                {
                    Error();
                }

                // Steps over the closing parenthesis.
                tokenIndex++;
                return new ArrayToken() { Arguments = sortInfoList };
            }

            // A bare custom list sorts at the template's own cell: an absolute reference at
            // BaseRow and BaseColumn with ascending order.
            if (current.Kind == TokenKind.LeftBrace)
            {
                object[] any = AnalyzeAny();
                TemplateReference addr;
                addr = default(TemplateReference);
                addr.Flags = CellRangeFlags.Row | CellRangeFlags.Column;
                addr.StartRow = parseContext.BaseRow;
                addr.StartColumn = parseContext.BaseColumn;
                List<(CellReference, SortOrder2, object[])> sortInfoList = new List<(CellReference, SortOrder2, object[])>();
                sortInfoList.Add((addr, SortOrder2.Asc, any));
                return new ArrayToken() { Arguments = sortInfoList };
            }

            // In the last form only an order name is allowed; it is stored in Callee and Arguments
            // stays null.
            if (current.Kind != TokenKind.Name)
            {
                Error();
            }

            ArrayToken ret = new ArrayToken();
            ret.Callee = AnalyzeRangeOrder(current);
            tokenIndex++;

            return ret;
        }

        /// <summary>
        /// Maps ASC/ASCENDING, DESC/DESCENDING and N/NONE (any case) to a sort order; any other
        /// word is an error.
        /// </summary>
        SortOrder2 AnalyzeRangeOrder(FormulaToken r)
        {
            string identifier = this.ConvertQuoted(r, false).ToUpper();
            if (identifier == "ASC" || identifier == "ASCENDING")
            {
                return SortOrder2.Asc;
            }

            if (identifier == "DESC" || identifier == "DESCENDING")
            {
                return SortOrder2.Desc;
            }

            if (identifier == "N" || identifier == "NONE")
            {
                return SortOrder2.None;
            }

            Error();
            return SortOrder2.None;
        }

        /// <summary>
        /// Reads a brace-delimited list of constants starting with the cursor on the opening brace
        /// and leaves the cursor after the closing brace. Numbers, text, booleans and errors other
        /// than #REF! are accepted; an empty list or a comma right before the brace is an error.
        /// </summary>
        object[] AnalyzeAny()
        {
            List<object> dataList = new List<object>();
            // Steps over the opening brace.
            FormulaToken current = Lookahead();

            while (current.Kind != TokenKind.RightBrace)
            {
                if (current.Kind == TokenKind.Number)
                {
                    // Numbers are parsed with the culture from the parse context.
                    string s = new string(chars, current.Start, current.Length);
                    dataList.Add(double.Parse(s, parseContext.Context));
                }
                else if (current.Kind == TokenKind.Text)
                {
                    // The surrounding quotes are cut off and doubled quotes inside collapse to
                    // one, so "a""b" becomes a"b.
                    string s = new string(
                        chars,
                        current.Start + 1,
                        current.Length - 2);
                    s = s.Replace("\"\"", "\"");
                    dataList.Add(s);
                }
                else if (current.Kind == TokenKind.Logical)
                {
                    dataList.Add(current.Value != 0);
                }
                else if (current.Kind == TokenKind.Error)
                {
                    // The cursor moves once more here, in addition to the Lookahead below.
                    tokenIndex++;
                    if (current.Value == (int)CalcError.Ref)
                    {
                        Error();
                    }
                    else
                    {
                        dataList.Add((CalcError)current.Value);
                    }
                }
                else
                {
                    Error();
                }

                // Advances to the next token, which must be a comma, the closing brace or another
                // value.
                current = Lookahead();
                if (current.Kind == TokenKind.Comma)
                {
                    current = Lookahead();
                    if (current.Kind == TokenKind.RightBrace)
                    {
                        // Syntax Error: should not have comma(,) before right brace(})
                        Error();
                    }
                }
            }

            if (dataList.Count == 0)
            {
                Error();
            }

            // Steps over the closing brace.
            tokenIndex++;
            return dataList.ToArray();
        }

        /// <summary>
        /// Reads a filter option: a parenthesized criteria expression, a row slice in square
        /// brackets, or both in either order. Criteria followed by a slice put the slice in End; a
        /// slice followed by criteria combines both with AndFilter in Start.
        /// </summary>
        RangeBoundsToken AnalyzeFilter()
        {
            FormulaToken current = Current();
            RangeBoundsToken ret = new RangeBoundsToken();
            // The criteria are parsed with the ordinary expression parser and then turned into
            // filter objects by BuildCriteria.
            if (current.Kind == TokenKind.LeftParenthesis)
            {
                Expression2 expression = this.AnalyzeSubExpr(false);
                ret.Start = BuildCriteria(expression);
                // AnalyzeSubExpr leaves the cursor after the criteria, where an optional slice may
                // follow.
                FormulaToken next = Current();
                if (next.Kind == TokenKind.TableItem)
                {
                    RangeBoundsToken slice = new RangeBoundsToken();
                    AnalyzeRowSlice(next, slice);
                    ret.End = slice.Start;
                }
            }
            else if (current.Kind == TokenKind.TableItem)
            {
                // AnalyzeRowSlice stores its filter in ret.Start and steps past the slice token.
                AnalyzeRowSlice(current, ret);
                if (Current().Kind == TokenKind.LeftParenthesis)
                {
                    RangeBoundsToken criteria = new RangeBoundsToken();
                    Expression2 expression = this.AnalyzeSubExpr(false);
                    criteria.Start = BuildCriteria(expression);
                    // Both conditions must hold, so the slice filter and the criteria are joined
                    // with AND.
                    AndFilter combined = new AndFilter(ret.Start, criteria.Start);
                    ret.Start = combined;
                    // A second slice after slice-plus-criteria is not allowed.
                    if (Current().Kind == TokenKind.TableItem)
                    {
                        Error();
                    }
                }
            }
            else
            {
                Error();
            }

            return ret;
        }

        /// <summary>
        /// Reads a slice token such as [2:10:3] into a RowSliceFilter with start 2, end 10 and step
        /// 3; empty parts stay null, so [:5] gives only end 5. Fewer or more than two colons, a
        /// non-integer part or a zero step is an error.
        /// </summary>
        void AnalyzeRowSlice(FormulaToken token, RangeBoundsToken target)
        {
            // A token shorter than three characters cannot hold brackets around a colon.
            if (token.Length < 3)
            {
                Error();
            }

            // The first and last characters, the brackets, are cut off before splitting.
            string text = new string(chars, token.Start + 1, token.Length - 2);
            string[] parts = text.Split(':');
            if (parts.Length == 2 || parts.Length == 3)
            {
                int? start = null;
                int? end = null;
                int? step = null;
                try
                {
                    if (!string.IsNullOrEmpty(parts[0]))
                    {
                        // Convert.ToInt32 throws on non-integer text, which the catch below turns
                        // into the syntax error.
                        start = Convert.ToInt32(parts[0]);
                    }

                    if (!string.IsNullOrEmpty(parts[1]))
                    {
                        end = Convert.ToInt32(parts[1]);
                    }

                    if (parts.Length == 3 && !string.IsNullOrEmpty(parts[2]))
                    {
                        step = Convert.ToInt32(parts[2]);
                        if (step == 0)
                        {
                            Error();
                        }
                    }
                }
                catch (Exception)
                {
                    // Also catches the exception thrown by Error for a zero step and raises the
                    // same error again.
                    Error();
                }

                target.Start = new RowSliceFilter(start, end, step);
            }
            else
            {
                Error();
            }

            // Consumes the slice token.
            tokenIndex++;
        }

        /// <summary>
        /// Converts an expression tree into a Criteria tree: comparisons, like and regex become
        /// leaf filters, and/or/not become combining filters, and parentheses are unwrapped. Any
        /// other node kind is an error.
        /// </summary>
        Criteria BuildCriteria(Expression2 expression)
        {
            // A parenthesized group must hold exactly one expression, which is converted in its
            // place.
            if (expression is ParenthesizedExpression)
            {
                if (expression.OperandList == null || expression.OperandList.Count != 1)
                {
                    Error();
                    return null;
                }

                return BuildCriteria(expression.OperandList[0]);
            }

            // The operator was set by AnalyzeLeading from the token's Value, including the keyword
            // tokens made by MakeFilterSpecialName.
            if (expression is FunctionCall call)
            {
                switch (call.Operator)
                {
                    case FunctionOperator.EqualTo:
                    case FunctionOperator.NotEqualTo:
                    case FunctionOperator.LessThan:
                    case FunctionOperator.LessThanOrEqualTo:
                    case FunctionOperator.GreaterThan:
                    case FunctionOperator.GreaterThanOrEqualTo:
                        return BuildComparisonFilter(call);
                    case FunctionOperator.Like:
                        return BuildLikeFilter(call);
                    case FunctionOperator.Regex:
                        return BuildRegexFilter(call);
                    case FunctionOperator.And:
                        // Binary operators carry left and right operands at indexes 0 and 1; not
                        // has only one.
                        return new AndFilter(BuildCriteria(call.OperandList[0]), BuildCriteria(call.OperandList[1]));
                    case FunctionOperator.Or:
                        return new OrFilter(BuildCriteria(call.OperandList[0]), BuildCriteria(call.OperandList[1]));
                    case FunctionOperator.Not:
                        return new NotFilter(BuildCriteria(call.OperandList[0]));
                    default:
                        Error();
                        return null;
                }
            }

            Error();
            return null;
        }

        /// <summary>
        /// Requires a field on the left and a non-null text literal on the right; the text is
        /// stored as the pattern of a TextEqualFilter on the field's path.
        /// </summary>
        Criteria BuildLikeFilter(FunctionCall call)
        {
            Expression2 field = GetFieldOperand(call);
            Expression2 pattern = call.OperandList[1];
            if (!(pattern is TextLiteral))
            {
                Error();
            }
            else if (((TextLiteral)pattern).Value == null)
            {
                Error();
            }

            // GetFieldOperand has already ensured this is a NameReference with a non-empty path.
            TextEqualFilter filter = new TextEqualFilter(((NameReference)field).Path.ToArray());
            filter.SetText(((TextLiteral)pattern).Value);
            return filter;
        }

        /// <summary>
        /// Same checks as BuildLikeFilter, but the text becomes the pattern of a RegexFilter.
        /// </summary>
        Criteria BuildRegexFilter(FunctionCall call)
        {
            Expression2 field = GetFieldOperand(call);
            Expression2 pattern = call.OperandList[1];
            if (!(pattern is TextLiteral))
            {
                Error();
            }
            else if (((TextLiteral)pattern).Value == null)
            {
                Error();
            }

            RegexFilter filter = new RegexFilter(((NameReference)field).Path.ToArray());
            filter.SetText(((TextLiteral)pattern).Value);
            return filter;
        }

        /// <summary>
        /// Builds a comparison filter with a field path of one or two parts on the left and on the
        /// right another two-part field, a number, a boolean, text, DATETIME("...") or a signed
        /// number such as -5.
        /// </summary>
        Criteria BuildComparisonFilter(FunctionCall call)
        {
            Expression2 left = GetFieldOperand(call);
            Expression2 right = call.OperandList[1];
            NameReference field = left as NameReference;
            if (field == null)
            {
                Error();
                return null;
            }

            // Paths longer than two parts cannot be compared.
            if (field.Path == null || field.Path.Count == 0 || field.Path.Count > 2)
            {
                Error();
                return null;
            }

            string[] fieldPath = field.Path.ToArray();
            // A null literal is only allowed with = and <>, giving blank and not-blank tests.
            if (right is NullLiteral)
            {
                if (call.Operator == FunctionOperator.EqualTo)
                {
                    return new IsBlankFilter(fieldPath);
                }

                if (call.Operator == FunctionOperator.NotEqualTo)
                {
                    return new IsNotBlankFilter(fieldPath);
                }

                Error();
                return null;
            }

            FilterBase filter;
            switch (call.Operator)
            {
                case FunctionOperator.EqualTo:
                    filter = new EqualFilter(fieldPath);
                    break;
                case FunctionOperator.NotEqualTo:
                    filter = new NotEqualFilter(fieldPath);
                    break;
                case FunctionOperator.LessThan:
                    filter = new LessThanFilter(fieldPath);
                    break;
                case FunctionOperator.LessThanOrEqualTo:
                    filter = new LessOrEqualFilter(fieldPath);
                    break;
                case FunctionOperator.GreaterThan:
                    filter = new GreaterThanFilter(fieldPath);
                    break;
                case FunctionOperator.GreaterThanOrEqualTo:
                    filter = new GreaterOrEqualFilter(fieldPath);
                    break;
                default:
                    Error();
                    filter = null;
                    break;
            }

            // Comparing two fields needs a two-part path on the right.
            if (right is NameReference otherField)
            {
                if (otherField.Path != null && otherField.Path.Count == 2)
                {
                    filter.SetFieldPath(otherField.Path.ToArray());
                }
                else
                {
                    Error();
                }
            }
            else if (right is NumberLiteral number)
            {
                // The value form on the right decides which setter the filter receives.
                filter.SetNumber(number.Value);
            }
            else if (right is LogicalLiteral logical)
            {
                filter.SetBool(logical.Value);
            }
            else if (right is TextLiteral text)
            {
                filter.SetText(text.Value);
            }
            else if (right is FunctionCall function)
            {
                // A function on the right must take exactly one operand, which covers both
                // DATETIME("...") and a signed number.
                if (function.OperandList == null || function.OperandList.Count != 1)
                {
                    Error();
                }

                // The name is compared case-insensitively, so datetime(...) also works; its
                // argument must be text.
                if (string.Equals(function.Name, "DATETIME", StringComparison.OrdinalIgnoreCase))
                {
                    if (!(function.OperandList[0] is TextLiteral))
                    {
                        Error();
                    }

                    string dateText = ((TextLiteral)function.OperandList[0]).Value;
                    DateTimeKey date = ParseDateTime(dateText);
                    filter.SetDateValue(date);
                }
                else
                {
                    Expression2 argument = function.OperandList[0];
                    if (!(argument is NumberLiteral))
                    {
                        Error();
                    }

                    double value = ((NumberLiteral)argument).Value;
                    // A signed number such as -5 arrives as a one-operand Sub call on 5 and
                    // becomes the number -5; a leading + keeps the value unchanged.
                    if (function.Operator == FunctionOperator.Add)
                    {
                        filter.SetNumber(value);
                    }
                    else if (function.Operator == FunctionOperator.Sub)
                    {
                        filter.SetNumber(-value);
                    }
                    else
                    {
                        Error();
                    }
                }
            }
            else
            {
                Error();
            }

            return filter;
        }

        /// <summary>
        /// Ensures the call has exactly two operands and that the first is a NameReference with at
        /// least one path part, then returns that first operand.
        /// </summary>
        Expression2 GetFieldOperand(FunctionCall call)
        {
            if (call.OperandList == null || call.OperandList.Count != 2)
            {
                Error();
            }

            Expression2 field = call.OperandList[0];
            if (!(field is NameReference))
            {
                Error();
            }
            else if (((NameReference)field).Path == null || ((NameReference)field).Path.Count == 0)
            {
                Error();
            }

            return field;
        }

        /// <summary>
        /// Turns date text into a DateTimeKey. Text with an uppercase T is matched only against
        /// DateTimeFormats; other text goes through DateParser with the context culture. Empty text
        /// or text that neither path accepts is an error.
        /// </summary>
        DateTimeKey ParseDateTime(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                Error();
                return null;
            }

            // The Contains check is case-sensitive, so only an uppercase T selects the ISO
            // formats.
            if (text.Contains("T"))
            {
                // The offset's own clock fields are copied, so a time written with a +09:00 offset
                // keeps its written hour instead of being moved to UTC.
                if (DateTimeOffset.TryParseExact(text, DateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTimeOffset offset))
                {
                    return new DateTimeKey()
                    {
                        Year = offset.Year,
                        Month = offset.Month,
                        Day = offset.Day,
                        Hour = offset.Hour,
                        Minute = offset.Minute,
                        Second = offset.Second,
                        Millisecond = offset.Millisecond,
                        Kind = DateValueKind.DateTime,
                    };
                }

                Error();
                return null;
            }

            // serial is a serial date number, which FromOADate converts back into calendar fields.
            if (DateParser.Instance.TryParseText(text, out double serial, out string format, parseContext.Context))
            {
                DateTime date = DateTime.FromOADate(serial);
                DateTimeKey key = new DateTimeKey()
                {
                    Year = date.Year,
                    Month = date.Month,
                    Day = date.Day,
                    Hour = date.Hour,
                    Minute = date.Minute,
                    Second = date.Second,
                    Millisecond = date.Millisecond,
                };
                // The kind comes from the serial: 0.5 is below 1 and gives TimeOnly, a whole
                // number such as 45000 gives DateOnly, and 45000.25 gives DateTime.
                if (serial < 1d)
                {
                    key.Kind = DateValueKind.TimeOnly;
                }
                else if (date.TimeOfDay == TimeSpan.Zero)
                {
                    key.Kind = DateValueKind.DateOnly;
                }
                else
                {
                    key.Kind = DateValueKind.DateTime;
                }

                return key;
            }

            Error();
            return null;
        }

        /// <summary>
        /// Maps V/VERTICAL, H/HORIZONTAL or N/NONE (any case) to an ExpansionDirection and consumes
        /// the word; any other token is an error.
        /// </summary>
        FunctionToken AnalyzeExpansion()
        {
            FormulaToken current = Current();

            if (current.Kind != TokenKind.Name)
            {
                Error();
            }

            string s = ConvertQuoted(current, false).ToUpper();
            FunctionToken r = new FunctionToken();
            if (s == "V" || s == "VERTICAL")
            {
                r.Function = ExpansionDirection.V;
            }
            else if (s == "H" || s == "HORIZONTAL")
            {
                r.Function = ExpansionDirection.H;
            }
            else if (s == "N" || s == "NONE")
            {
                r.Function = ExpansionDirection.None;
            }
            else
            {
                Error();
            }

            tokenIndex++;
            return r;
        }

        /// <summary>
        /// Maps N/NORMAL, R/REPEAT, L/LIST or M/MERGE (any case) to a GroupMode and consumes the
        /// word; any other token is an error.
        /// </summary>
        OperatorToken AnalyzeGroup()
        {
            FormulaToken current = Current();

            if (current.Kind != TokenKind.Name)
            {
                Error();
            }

            string s = ConvertQuoted(current, false).ToUpper();
            OperatorToken r = new OperatorToken();
            if (s == "N" || s == "NORMAL")
            {
                r.Operator = GroupMode.Normal;
            }
            else if (s == "R" || s == "REPEAT")
            {
                r.Operator = GroupMode.Repeat;
            }
            else if (s == "L" || s == "LIST")
            {
                r.Operator = GroupMode.List;
            }
            else if (s == "M" || s == "MERGE")
            {
                r.Operator = GroupMode.Merge;
            }
            else
            {
                Error();
            }

            tokenIndex++;
            return r;
        }

        /// <summary>
        /// Maps O/OVERWRITE, OF/OVERWRITEWITHFORMAT or I/INSERT (any case) to a FillMode stored in
        /// ErrorCode, then consumes the word.
        /// </summary>
        ErrorToken AnalyzeFillMode()
        {
            FormulaToken current = Current();

            if (current.Kind != TokenKind.Name)
            {
                Error();
            }

            string s = ConvertQuoted(current, false).ToUpper();
            ErrorToken r = new ErrorToken();
            if (s == "O" || s == "OVERWRITE")
            {
                r.ErrorCode = FillMode.Overwrite;
            }
            else if (s == "OF" || s == "OVERWRITEWITHFORMAT")
            {
                r.ErrorCode = FillMode.OverwriteWithFormat;
            }
            else if (s == "I" || s == "INSERT")
            {
                r.ErrorCode = FillMode.Insert;
            }
            else
            {
                Error();
            }

            tokenIndex++;
            return r;
        }

        /// <summary>
        /// Accepts only a cell reference, resolved against the base cell; anything else, including
        /// a sheet-qualified name, is an error.
        /// </summary>
        SheetRefToken AnalyzeFillRange()
        {
            FormulaToken current = Current();
            if (current.Kind == TokenKind.Reference)
            {
                TemplateReference addrInfo = this.AnalyzeReference(current);
                return new SheetRefToken() { Target = addrInfo };
            }

            Error();
            return null;
        }

        /// <summary>
        /// Reads a single constant: a number in the context culture, unquoted text, a boolean or an
        /// error value. With KeepUnparsedAsText set, any other token's raw text is kept instead of
        /// raising an error.
        /// </summary>
        ValueToken AnalyzeDefaultValue()
        {
            ValueToken r = new ValueToken();
            FormulaToken current = Current();
            if (current.Kind == TokenKind.Number)
            {
                string s = new string(chars, current.Start, current.Length);
                r.Content = double.Parse(s, parseContext.Context);
            }
            else if (current.Kind == TokenKind.Text)
            {
                string s = new string(
                    chars,
                    current.Start + 1,
                    current.Length - 2);
                r.Content = s.Replace("\"\"", "\"");
            }
            else if (current.Kind == TokenKind.Logical)
            {
                r.Content = current.Value != 0;
            }
            else if (current.Kind == TokenKind.Error)
            {
                r.Content = (CalcError)current.Value;
            }
            else if (options.KeepUnparsedAsText)
            {
                // Only the current token's text is kept, not the rest of the value.
                string s = new string(chars, current.Start, current.Length);
                r.Content = s;
            }
            else
            {
                Error();
            }

            tokenIndex++;
            return r;
        }

        /// <summary>
        /// Reads an integer count, or * meaning unlimited, which is stored as -1.
        /// </summary>
        IntegerToken AnalyzeCountPerPage()
        {
            IntegerToken ret = new IntegerToken();
            FormulaToken current = Current();
            if (current.Kind == TokenKind.Number)
            {
                string s = new string(chars, current.Start, current.Length);
                // int.Parse rejects fractions such as 1.5, and the exception becomes the syntax
                // error in ParseArguments.
                ret.Index = int.Parse(s, parseContext.Context);
                tokenIndex++;
                return ret;
            }
            else if (current.Kind == TokenKind.Mul)
            {
                ret.Index = -1;
                tokenIndex++;
                return ret;
            }

            Error();
            return null;
        }

        /// <summary>
        /// Accepts PERPAGE, FIRSTPAGE or LASTPAGE (any case) and stores the matching PlacementMode;
        /// any other token is an error.
        /// </summary>
        RangeToken AnalyzeRepeatType()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Name)
            {
                Error();
            }

            string s = ConvertQuoted(current, false).ToUpper();
            RangeToken ret = new RangeToken();
            if (s == "PERPAGE")
            {
                ret.Range = PlacementMode.PerPage;
            }
            else if (s == "FIRSTPAGE")
            {
                ret.Range = PlacementMode.FirstPage;
            }
            else if (s == "LASTPAGE")
            {
                ret.Range = PlacementMode.LastPage;
            }
            else
            {
                Error();
            }

            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Accepts CLEARCELLS, DELETEROWS or DELETECOLUMNS in any case; any other token is an
        /// error.
        /// </summary>
        StructureToken AnalyzeNoRepeatAction()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Name)
            {
                Error();
            }

            string s = ConvertQuoted(current, false).ToUpper();
            StructureToken ret = new StructureToken();
            // Both sides are upper-cased, so the comparison ignores case.
            if (s == "ClearCells".ToUpper())
            {
                ret.Structure = NoRepeatAction.ClearCells;
            }
            else if (s == "DeleteRows".ToUpper())
            {
                ret.Structure = NoRepeatAction.DeleteRows;
            }
            else if (s == "DeleteColumns".ToUpper())
            {
                ret.Structure = NoRepeatAction.DeleteColumns;
            }
            else
            {
                Error();
            }

            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Accepts only a cell reference, resolved against the base cell like the other reference
        /// options.
        /// </summary>
        TableToken AnalyzeRepeatWithGroup()
        {
            FormulaToken current = Current();
            if (current.Kind == TokenKind.Reference)
            {
                TemplateReference addrInfo = this.AnalyzeReference(current);
                return new TableToken() { Table = addrInfo };
            }

            Error();
            return null;
        }

        /// <summary>
        /// Accepts only a boolean token and stores whether it is true.
        /// </summary>
        FlagToken AnalyseRepeatOutput()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Logical)
            {
                Error();
            }

            FlagToken ret = new FlagToken();
            ret.Flag = current.Value != 0;
            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Accepts HORIZONTAL, VERTICAL, BOTH or NONE in any case and stores the matching
        /// DirectionKind.
        /// </summary>
        PrefixToken AnalyzeKeepTogether()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Name)
            {
                Error();
            }

            string s = ConvertQuoted(current, false).ToUpper();
            PrefixToken ret = new PrefixToken();
            if (s == "Horizontal".ToUpper())
            {
                ret.Prefix = DirectionKind.Horizontal;
            }
            else if (s == "Vertical".ToUpper())
            {
                ret.Prefix = DirectionKind.Vertical;
            }
            else if (s == "Both".ToUpper())
            {
                ret.Prefix = DirectionKind.Both;
            }
            else if (s == "None".ToUpper())
            {
                ret.Prefix = DirectionKind.None;
            }
            else
            {
                Error();
            }

            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Accepts only a cell reference, resolved against the base cell.
        /// </summary>
        CellToken AnalyzeAttachTo()
        {
            FormulaToken current = Current();
            if (current.Kind == TokenKind.Reference)
            {
                TemplateReference addrInfo = this.AnalyzeReference(current);
                return new CellToken() { CellRef = addrInfo };
            }

            Error();
            return null;
        }

        /// <summary>
        /// Requires a boolean; true yields a marker token and false yields null, which
        /// AnalyzeFilter(out) leaves out of the result list.
        /// </summary>
        MissingToken AnalyzePageBreak()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Logical)
            {
                Error();
            }

            if (current.Value != 0)
            {
                MissingToken ret = new MissingToken();
                tokenIndex++;
                return ret;
            }
            else
            {
                // The false value is still consumed before returning null.
                tokenIndex++;
                return null;
            }
        }

        /// <summary>
        /// Requires a boolean and stores it in IsNegated.
        /// </summary>
        NegationToken AnalyzeImage()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Logical)
            {
                Error();
            }

            NegationToken ret = new NegationToken();
            ret.IsNegated = current.Value != 0;
            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Reads a number with an optional px unit; when the next token is a Name spelled PX in any
        /// case, the value passes through FontMetrics.PointsToPixels before it is stored.
        /// </summary>
        NumberToken AnalyzeImageWidth()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Number)
            {
                Error();
            }

            // Parsed with NumberStyles.Float and FormatContext.e rather than the context culture,
            // so separators follow that provider.
            double width = double.Parse(new string(chars, current.Start, current.Length), NumberStyles.Float, FormatContext.e);

            // Lookahead already steps past the number, and the final increment then steps past the
            // unit; with no unit it moves beyond the value window, which Current reports as
            // eofToken.
            var nextToken = Lookahead();
            if (nextToken.Kind == TokenKind.Name && GetString(nextToken).ToUpperInvariant() == "PX")
            {
                width = FontMetrics.PointsToPixels(width, -1);
            }
            NumberToken ret = new NumberToken();
            ret.Number = width;
            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Same number and px handling as AnalyzeImageWidth, stored in a PercentToken.
        /// </summary>
        PercentToken AnalyzeImageHeight()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Number)
            {
                Error();
            }

            double height = double.Parse(new string(chars, current.Start, current.Length), NumberStyles.Float, FormatContext.e);
            var nextToken = Lookahead();
            if (nextToken.Kind == TokenKind.Name && GetString(nextToken).ToUpperInvariant() == "PX")
            {
                height = FontMetrics.PointsToPixels(height, -1);
            }
            PercentToken ret = new PercentToken();
            ret.Percent = height;
            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Requires a boolean and stores it in Logical.
        /// </summary>
        LogicalToken AnalyzeImageKeepAspect()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.Logical)
            {
                Error();
            }

            LogicalToken ret = new LogicalToken();
            ret.Logical = current.Value != 0;
            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Copies the raw text of a brace block, including nested braces, so {a,{b}} is kept whole
        /// and unparsed.
        /// </summary>
        TextToken AnalyzeForm()
        {
            FormulaToken current = Current();
            if (current.Kind != TokenKind.LeftBrace)
            {
                Error();
            }

            // Position of the opening brace in the source characters.
            int startIndex = tokens[tokenIndex].Start;
            int endIndex = startIndex;
            int depth = 0;
            // Depth returns to 0 on the brace that closes the first one; the bracket check in
            // AnalyzeFilter(out) ensures that brace lies inside the value window.
            while (true)
            {
                current = Current();
                if (current.Kind == TokenKind.LeftBrace)
                {
                    depth++;
                }
                else if (current.Kind == TokenKind.RightBrace)
                {
                    depth--;
                }

                if (depth == 0)
                {
                    endIndex = current.Start;
                    break;
                }

                // The returned token is ignored; only the cursor movement matters.
                Lookahead();
            }

            TextToken ret = new TextToken();
            // The +1 keeps the one-character closing brace, so for {x} the copied text is the full
            // three characters.
            ret.Literal = new string(chars).Substring(startIndex, endIndex - startIndex + 1);
            tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Writes a parsed tree back to formula text. Each node writes itself through WriteFormula.
        /// </summary>
        public string Format(Expression2 node, FormulaContext2 context)
        {
            // Writing is delegated to Visit, which does nothing for a null node.
            FormulaWriter writer = new FormulaWriter();
            this.Visit(writer, node, context);

            return writer.GetText(context.ogi, context.b);
        }

        public void Visit(FormulaWriter builder, Expression2 node, FormulaContext2 context)
        {
            node?.WriteFormula(builder, context);
        }

        /// <summary>
        /// Parses one expression from the cursor: an optional leading operator, an operand, then
        /// every following operator, each handled by AnalyzeLeading. For 1+2*3, assuming * has a
        /// higher Precedence than +, the result is Add(1, Mul(2, 3)).
        /// </summary>
        Expression2 AnalyzeSubExpr(bool inRange)
        {
            Expression2 item = null;
            FormulaToken current = Current();
            // An expression that starts with an operator, such as -5, is handled as a prefix
            // operation with no left operand.
            if (current.IsOperator)
            {
                item = AnalyzeLeading(item);
            }
            else
            {
                item = AnalyzePostfix();
            }

            current = Current();
            // Folds each further operator onto the left; equal precedence is not absorbed inside
            // AnalyzeLeading, so 1-2-3 becomes Sub(Sub(1, 2), 3).
            while (current.IsOperator)
            {
                item = AnalyzeLeading(item);
                current = Current();
            }

            return item;
        }

        /// <summary>
        /// Builds one operator node from the operator at the cursor. left is the operand already
        /// parsed, or null for a prefix use; the right operand is parsed here and absorbs only
        /// operators of strictly higher precedence.
        /// </summary>
        Expression2 AnalyzeLeading(Expression2 left)
        {
            Expression2 l = null;
            FormulaToken current = Current();

            // Without a left operand only a prefix operator can appear here.
            if (left == null)
            {
                if (!current.IsPrefixOperator)
                {
                    Error();
                    return null;
                }
            }
            else if (current.IsPrefixOperator && !current.IsBinaryOperator)
            {
                // A prefix-only operator cannot follow an operand.
                Error();
                return null;
            }

            // Consumes the operator token.
            tokenIndex++;
            if (current.IsBinaryOperator || current.IsPrefixOperator)
            {
                // if prefix. do not call AnalyzePostfix() yet. we need to parse leading op's right node.
                FormulaToken next = Current();
                if (next.IsOperator)
                {
                    l = AnalyzeLeading(null);
                }
                else
                {
                    l = this.AnalyzePostfix();
                }

                next = Current();
                // Higher-precedence operators bind to the right operand first; for 1+2*3 the * is
                // absorbed here into Mul(2, 3).
                while (next.IsOperator && next.Precedence > current.Precedence)
                {
                    l = AnalyzeLeading(l);
                    next = Current();
                }
            }

            // The token's Value selects the FunctionOperator; an operator that is neither binary
            // nor prefix gets only its left operand below.
            FunctionCall node = new FunctionCall((FunctionOperator)(byte)current.Value);
            if (left != null)
            {
                node.OperandList.Add(left);
            }

            if (l != null)
            {
                node.OperandList.Add(l);
            }

            return node;
        }

        /// <summary>
        /// Reads one or more parenthesized argument lists that follow a parenthesized expression,
        /// attaching each as an entry of ArgumentLists on one OperatorChain. For example (f)(1,)(2)
        /// gives lists [1, null] and [2].
        /// </summary>
        OperatorChain AnalyzeArray(Expression2 r)
        {
            List<Expression2> items = new List<Expression2>();
            FormulaToken current = Lookahead();
            // Empty slots become null: (,1) gives [null, 1], and a trailing comma adds a final
            // null.
            while (current.Kind != TokenKind.RightParenthesis)
            {
                // A comma with no value before it records an omitted argument.
                if (current.Kind == TokenKind.Comma)
                {
                    items.Add(null);
                    current = Lookahead();
                }
                else
                {
                    items.Add(AnalyzeSubExpr(false));
                    current = Current();
                    if (current.Kind == TokenKind.RightParenthesis)
                    {
                        break;
                    }

                    if (current.Kind != TokenKind.Comma)
                    {
                        Error();
                    }

                    current = Lookahead();
                }

                // Reached after a comma when the next token is the closing parenthesis, so (1,)
                // keeps a null for the last slot.
                if (current.Kind == TokenKind.RightParenthesis)
                {
                    items.Add(null);
                    break;
                }
            }

            // On recursion r is already the chain, so later lists are appended to the same
            // OperatorChain instead of nesting new ones.
            OperatorChain ref_ = r as OperatorChain;
            if (ref_ == null)
            {
                ref_ = new OperatorChain();
                ref_.Target = r;
            }

            ref_.ArgumentLists.Add(items);

            // Steps past the closing parenthesis to check for another list.
            current = Lookahead();
            if (current.Kind == TokenKind.LeftParenthesis)
            {
                ref_ = AnalyzeArray(ref_);
            }

            return ref_;
        }

        /// <summary>
        /// Parses (expr) into a ParenthesizedExpression around one inner expression; a following (
        /// turns it into an argument-list chain through AnalyzeArray.
        /// </summary>
        Expression2 AnalyzeList()
        {
            tokenIndex++;

            Expression2 inner = AnalyzeSubExpr(true);

            if (Current().Kind != TokenKind.RightParenthesis)
            {
                Error();
            }

            Expression2 l = new ParenthesizedExpression();
            l.OperandList.Add(inner);

            // Lookahead steps over the closing parenthesis before checking for a following list.
            if (Lookahead().Kind == TokenKind.LeftParenthesis)
            {
                l = AnalyzeArray(l);
            }

            return l;
        }

        /// <summary>
        /// Parses a parenthesized, comma-separated list into a ParenthesizedExpression, recording
        /// omitted items as null, and leaves the cursor after the closing parenthesis.
        /// </summary>
        Expression2 AnalyzeVoidList()
        {
            Expression2 ret = new ParenthesizedExpression();
            this.tokenIndex++;

            FormulaToken current = Current();
            while (current.Kind != TokenKind.RightParenthesis)
            {
                if (current.Kind == TokenKind.Comma)
                {
                    ret.OperandList.Add(null);
                    current = Lookahead();
                    continue;
                }

                Expression2 n = this.AnalyzeSubExpr(false);
                ret.OperandList.Add(n);

                current = Current();
                if (current.Kind == TokenKind.RightParenthesis)
                {
                    break;
                }

                if (current.Kind != TokenKind.Comma)
                {
                    Error();
                }

                current = Lookahead();
            }

            // A comma right before the closing parenthesis means a trailing omitted item.
            if (this.Peek(-1).Kind == TokenKind.Comma)
            {
                ret.OperandList.Add(null);
            }

            this.tokenIndex++;
            return ret;
        }

        /// <summary>
        /// Raw source text of a token, with no unquoting.
        /// </summary>
        string GetString(FormulaToken tok)
        {
            return new string(chars, tok.Start, tok.Length);
        }

        /// <summary>
        /// Collects number constants from a brace list; other tokens in the list are passed over,
        /// and the cursor ends after the closing brace.
        /// </summary>
        Expression2 AnalyzeArrayConst()
        {
            FormulaToken current = Lookahead();
            List<object> values = new List<object>();
            for (; current.Kind != TokenKind.RightBrace; current = Lookahead())
            {
                if (current.Kind == TokenKind.Number)
                {
                    values.Add(double.Parse(this.GetString(current)));
                }
            }

            tokenIndex++;
            return new ArrayConstant(values);
        }

        /// <summary>
        /// Returns a token's text; for a quoted name the outer quotes are removed and each doubled
        /// quote collapses, so 'It''s' becomes It's. removeFormatChar drops one more trailing
        /// character.
        /// </summary>
        string ConvertQuoted(FormulaToken current, bool removeFormatChar)
        {
            string sheetName = null;
            // All calls shown here pass false, so nothing extra is dropped.
            var flickCommaCount = removeFormatChar ? 1 : 0;

            if (chars[current.Start] == '\'')
            {
                List<char> buf = new List<char>();

                for (int i = current.Start + 1; i < current.Start + current.Length - 1 - flickCommaCount; i++)
                {
                    buf.Add(chars[i]);
                    // On a doubled quote the first one is kept and the second skipped.
                    if (chars[i] == '\'' && chars[i + 1] == '\'')
                    {
                        i++;
                    }
                }

                sheetName = new string(buf.ToArray());
                return sheetName;
            }

            // An unquoted token is copied as written.
            sheetName = new string(chars, current.Start, current.Length - flickCommaCount);
            return sheetName;
        }

        /// <summary>
        /// Splits a prefix such as ds[3]a:b into an optional bracketed row (3), a lower part (a)
        /// and an upper part (b). Returns false only when more than one colon remains.
        /// </summary>
        bool TryAnalyzePrefixedRow(string prefix, out object extRow, out string lower, out string upper)
        {
            extRow = null;
            lower = null;
            upper = null;

            // An empty or null prefix is accepted as just the lower part.
            if (string.IsNullOrEmpty(prefix))
            {
                lower = prefix;
                return true;
            }

            string text = prefix;

            // Brackets are looked for anywhere in the prefix, and only the first pair is used.
            int startBracket = prefix.IndexOf('[');
            if (startBracket >= 0)
            {
                string sub = prefix.Substring(startBracket + 1);
                int endBracket = sub.IndexOf(']');
                if (endBracket > 0)
                {
                    // An empty bracket pair gives endBracket 0 and is left in the text instead.
                    if (!int.TryParse(sub.Substring(0, endBracket), out int row) || row < 0)
                    {
                        // Non-numeric or negative row text keeps the prefix up to and including
                        // the closing bracket; for ds[x]... that is ds[x].
                        extRow = prefix.Substring(0, startBracket + endBracket + 2);
                    }
                    else
                    {
                        extRow = row;
                    }

                    text = sub.Substring(endBracket + 1);
                }
            }

            // The remaining text after the bracket is split on colons.
            var split = text.Split(':');
            if (split.Length > 2)
            {
                // データ範囲の接頭語（行）を表わす":"が2つ以上ある場合構文エラー
                return false;
            }

            lower = split[0];
            if (split.Length == 2)
            {
                upper = split[1];
                // A trailing colon such as a: leaves upper null instead of empty.
                if (string.IsNullOrEmpty(upper))
                {
                    upper = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Removes square brackets around a table identifier and undoes the quote escapes, so
        /// [a'#b] becomes a#b and '' becomes '.
        /// </summary>
        string FormatIdentifier(FormulaToken tok)
        {
            string text = null;

            if (chars[tok.Start] == '[')
            {
                text = new string(chars, tok.Start + 1, tok.Length - 2);
            }
            else
            {
                text = new string(chars, tok.Start, tok.Length);
            }

            // Replacement order matters: '# , '' , '[ and '] are each turned back into the plain
            // character.
            text = text.Replace("'#", "#");
            text = text.Replace("''", "'");
            text = text.Replace("'[", "[");
            text = text.Replace("']", "]");
            return text;
        }

        /// <summary>
        /// Adds one table item token to a TableReference being built, either a special item merged
        /// into Items or a column name with an optional :second-column, and moves the cursor past
        /// what it consumed.
        /// </summary>
        void AnalyzeTableDataRef(TableReference dtor, FormulaToken tok)
        {
            TableItemKind item = (TableItemKind)tok.Value;
            if (item == TableItemKind.At)
            {
                Error();
            }

            // The same special item twice, as in [[#All],[#All]], is an error.
            if ((dtor.Items & item) != 0)
            {
                // [[#All], [#All]] is a syntax error
                Error();
            }

            // Special items are flags combined into Items.
            if (item != TableItemKind.Column)
            {
                dtor.Items |= item;

                // Errors when the combined flags become exactly All through an item other than All
                // itself.
                if (dtor.Items == TableItemKind.All && item != TableItemKind.All)
                {
                    // Syntax Error: [[#All],[#ThisRow]]
                    Error();
                }

                tokenIndex++;
                return;
            }

            // Only one column or column range is allowed per reference.
            if (dtor.Column != null)
            {
                // [[#Headers], Column1, Column2] case is a syntax error.
                Error();
            }

            string column1 = this.FormatIdentifier(tok);
            string column2 = null;
            var nextTok = Lookahead();
            // Lookahead moves past the first column; for Column1:Column2 it moves onto the second
            // column, and the increment below steps past it.
            if (nextTok.Kind == TokenKind.Range)
            {
                // Column1:Column2 case
                nextTok = Lookahead();
                if (nextTok.Kind != TokenKind.TableItem || nextTok.Value != (int)TableItemKind.Column)
                {
                    // Syntax Error after ':'
                    Error();
                }
                column2 = this.FormatIdentifier(nextTok);
                tokenIndex++;
            }
            // LastColumn stays null for a single column.
            dtor.Column = column1;
            dtor.LastColumn = column2;
        }

        /// <summary>
        /// Strips the first and last characters of a text token and collapses doubled quotes, so
        /// "a""b" becomes a"b.
        /// </summary>
        string AnalyzeTableColumnItem(FormulaToken tok)
        {
            string strTok = new string(chars, tok.Start + 1, tok.Length - 2);
            return strTok.Replace("\"\"", "\"");
        }

        /// <summary>
        /// Strips the outer quotes and turns each backslash-escaped quote into a plain one, so
        /// "a\"b" becomes a"b; other backslashes are kept.
        /// </summary>
        string ConvertToSingleDoubleQuoted(FormulaToken tok)
        {
            StringBuilder buf = new StringBuilder(tok.Length - 2);
            for (int i = tok.Start + 1, end = tok.End - 1; i < end; i++)
            {
                char ch = chars[i];
                // The check against end keeps a backslash right before the closing quote from
                // pairing with it.
                if ((ch == '\\') && (i + 1 < end) && (chars[i + 1] == '\"'))
                {
                    buf.Append('\"');
                    i++;
                    continue;
                }

                buf.Append(ch);
            }

            return buf.ToString();
        }

        /// <summary>
        /// Parses a literal token into an expression and consumes it; any other token kind is an
        /// error.
        /// </summary>
        Expression2 AnalyzeOperand(FormulaToken tok)
        {
            if (tok.Kind == TokenKind.Number)
            {
                tokenIndex++;
                string s = new string(chars, tok.Start, tok.Length);
                return new NumberLiteral(double.Parse(s, parseContext.Context));
            }

            if (tok.Kind == TokenKind.Text)
            {
                tokenIndex++;
                // The Value on a text token selects which unescaping applies: 1 uses backslash
                // escapes, any other value uses doubled quotes.
                if ((tok.Value == 1))
                {
                    return new TextLiteral(this.ConvertToSingleDoubleQuoted(tok));
                }

                return new TextLiteral(this.AnalyzeTableColumnItem(tok));
            }

            if (tok.Kind == TokenKind.Logical)
            {
                tokenIndex++;
                return new LogicalLiteral(tok.Value != 0);
            }

            if (tok.Kind == TokenKind.Null)
            {
                tokenIndex++;
                return NullLiteral.Instance;
            }

            if (tok.Kind == TokenKind.Error)
            {
                tokenIndex++;
                // A #REF! error becomes a cell reference operand with the Error flag rather than
                // an ErrorLiteral.
                if ((tok.Value == (int)CalcError.Ref))
                {
                    return new CellReferenceOperand(new CellReference() { ohh = CellReferenceFlags.Error }, 0, 0);
                }

                return new ErrorLiteral((CalcError)tok.Value);
            }

            Error();
            return null;
        }

        /// <summary>
        /// Same address handling as the TemplateReference version, but the operand keeps the stored flags
        /// and offsets. It receives the resolved absolute row and column separately, for example
        /// relative offset 2 on template row 5 gives row 7.
        /// </summary>
        CellReferenceOperand AnalyzeReference()
        {
            FormulaToken tok = Current();

            CellReference addrInfo = new CellReference() { ohh = (CellReferenceFlags)(byte)tok.Value };
            if (addrInfo.x) // for single row/column refenece
            {
                if ((addrInfo.ohh & CellReferenceFlags.Row) == CellReferenceFlags.Row)
                {
                    addrInfo.m = tok.Row;
                    addrInfo.o = tok.Column;
                }
                else
                {
                    addrInfo.n = tok.Row;
                    addrInfo.p = tok.Column;
                }

                tokenIndex++;
            }
            else
            {
                addrInfo.m = tok.Row;
                addrInfo.n = tok.Column;

                // lookahead to check if this is cell range(e.g.A1:A2)
                FormulaToken la = Lookahead();
                if (la.Kind == TokenKind.Range)
                {
                    // for possible range reference
                    la = Peek(1);
                    CellReferenceFlags lookahead = (CellReferenceFlags)(byte)la.Value;

                    if (la.IsReference && ((lookahead & CellReferenceFlags.Range) != CellReferenceFlags.Range))
                    {
                        addrInfo.ohh |= CellReferenceFlags.Range;
                        if ((lookahead & CellReferenceFlags.RowIsRelative) == CellReferenceFlags.RowIsRelative)
                        {
                            addrInfo.ohh |= CellReferenceFlags.LastRowIsRelative;
                        }

                        if ((lookahead & CellReferenceFlags.ColumnIsRelative) == CellReferenceFlags.ColumnIsRelative)
                        {
                            addrInfo.ohh |= CellReferenceFlags.LastColumnIsRelative;
                        }

                        addrInfo.o = la.Row;
                        addrInfo.p = la.Column;
                        tokenIndex += 2;
                    }
                }
            }

            // r and c stay 0 when the flags have no row or column part; otherwise they start from
            // the stored values and gain the base row or column when the flag tested below is set.
            int r = 0;
            int c = 0;
            if ((addrInfo.ohh & CellReferenceFlags.Row) == CellReferenceFlags.Row)
            {
                r = addrInfo.m;
                if (addrInfo.s)
                {
                    r += parseContext.BaseRow;
                }
            }

            if ((addrInfo.ohh & CellReferenceFlags.Column) == CellReferenceFlags.Column)
            {
                c = addrInfo.n;
                if (addrInfo.t)
                {
                    c += parseContext.BaseColumn;
                }
            }

            return new CellReferenceOperand(addrInfo, r, c);
        }

        /// <summary>
        /// Moves the cursor forward one step and returns the new token, or eofToken once the cursor
        /// reaches the window end; the cursor keeps moving even past the end.
        /// </summary>
        FormulaToken Lookahead()
        {
            tokenIndex++;
            // Unlike Peek, this does not check tokenStart because the cursor only moves forward
            // here.
            if (tokenIndex >= tokenEnd)
            {
                return eofToken;
            }

            return tokens[tokenIndex];
        }

        /// <summary>
        /// Moves the cursor by count without reading a token.
        /// </summary>
        void Advance(short count = 1)
        {
            tokenIndex += count;
        }

        /// <summary>
        /// Returns the token at the cursor without moving, or eofToken outside the window end.
        /// </summary>
        FormulaToken Current()
        {
            if (tokenIndex >= tokenEnd)
            {
                return eofToken;
            }

            return tokens[tokenIndex];
        }

        /// <summary>
        /// Reads the token dist steps from the cursor without moving it; positions before
        /// tokenStart or at or after tokenEnd yield eofToken.
        /// </summary>
        FormulaToken Peek(int dist)
        {
            int k = tokenIndex + dist;
            if (k < tokenStart || k >= tokenEnd)
            {
                return eofToken;
            }

            return tokens[k];
        }

        /// <summary>
        /// A number token whose text starts with a dot, such as .2, is how a numeric path segment
        /// after a name arrives from the tokenizer.
        /// </summary>
        bool IsRowNumber(FormulaToken tok)
        {
            return tok.Kind == TokenKind.Number && tok.Start < chars.Length && chars[tok.Start] == '.';
        }

        /// <summary>
        /// 名前を扱う
        ///  - プロシージャ
        ///  - スコープ付き名前
        ///  - 外部ブック/シートへの参照
        /// </summary>
        /// <returns></returns>
        Expression2 AnalyzeName()
        {
            List<string> names = new List<string>();
            FormulaToken next = Current();

            while (true)
            {
                // Quoted names lose their outer quotes; unquoted ones are taken as written.
                if (next.Kind == TokenKind.Name || next.Kind == TokenKind.Reference)
                {
                    if (chars[next.Start] == '\'')
                    {
                        names.Add(new string(chars, next.Start + 1, next.End - next.Start - 2));
                    }
                    else
                    {
                        names.Add(new string(chars, next.Start, next.End - next.Start));
                    }
                }
                else if (next.Kind == TokenKind.Number)
                {
                    // A number followed by a name or reference is joined with it into one segment,
                    // as in the example below, and the name token is consumed.
                    var next2 = Peek(1);
                    if (next2.Kind == TokenKind.Name || next2.Kind == TokenKind.Reference)
                    {
                        // 例： "123.abc!A1"
                        names.Add(new string(chars, next.Start, next2.End - next.Start));
                        Lookahead();
                    }
                    else if (next2.Kind == TokenKind.Dot || next2.Kind == TokenKind.Eof || IsRowNumber(next2))
                    {
                        names.Add(new string(chars, next.Start, next.End - next.Start));
                    }
                }

                // Moves to the token after the current segment.
                next = Lookahead();

                // Anything other than a dot ends the name, except a number starting with a dot,
                // which continues the path.
                if (next.Kind != TokenKind.Dot)
                {
                    if (this.IsRowNumber(next))
                    {
                        // A new number token without the leading dot replaces it, so a path
                        // written as a.1 yields segments a and 1.
                        next = new FormulaToken(TokenKind.Number, 0, next.Start + 1, next.Length - 1);
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    // After a dot the next segment must be a name, reference or number; all three
                    // go back to the loop top.
                    next = Lookahead();
                    if (next.Kind != TokenKind.Name)
                    {
                        if (next.Kind != TokenKind.Reference)
                        {
                            if (next.Kind != TokenKind.Number)
                            {
                                Error();
                            }

                            continue;
                        }
                    }
                }
            }

            // A name followed by ( is a function call; a dotted name is joined into one function
            // name.
            if (next.Kind == TokenKind.LeftParenthesis)
            {
                return this.AnalyzeFunction(JoinName(names));
            }

            // A single name followed by ! is a sheet name for the reference after it.
            if (next.Kind == TokenKind.Exclamation)
            {
                if (names.Count > 1)
                {
                    Error();
                }

                return this.AnalyzeSheetNameRef(names[0], null);
            }

            // Sheet1:Sheet3! is a sheet range; the second name must be followed by !.
            if (next.Kind == TokenKind.Range)
            {
                if (names.Count > 1)
                {
                    Error();
                }

                // Steps over the colon to the last sheet name.
                next = Lookahead();
                if (next.Kind == TokenKind.Name)
                {
                    if (chars[next.Start] == '\'')
                    {
                        names.Add(new string(chars, next.Start + 1, next.End - next.Start - 2));
                    }
                    else
                    {
                        names.Add(new string(chars, next.Start, next.End - next.Start));
                    }
                }
                else
                {
                    Error();
                }

                if (Lookahead().Kind != TokenKind.Exclamation)
                {
                    Error();
                }

                return this.AnalyzeSheetNameRef(names[0], names[1]);
            }

            // A.B.C のようにスコープ付き名前
            return new NameReference(names);
        }

        /// <summary>
        /// Joins names with dots; one name is returned as is and an empty list gives an empty
        /// string.
        /// </summary>
        public static string JoinName(IReadOnlyList<string> names)
        {
            if (names.Count == 1)
            {
                return names[0];
            }

            // Dots go only between names, so a, b, c gives a.b.c.
            StringBuilder builder = new StringBuilder();

            foreach (string name in names)
            {
                if (builder.Length > 0)
                {
                    builder.Append('.');
                }

                builder.Append(name);
            }

            string concat = builder.ToString();
            return concat;
        }

        /// <summary>
        /// The current token must be the "!" before the address. The sheet names are attached to the
        /// reference, and lastName is null unless a sheet range was written.
        /// </summary>
        Expression2 AnalyzeSheetNameRef(string firstName, string lastName)
        {
            // Steps over the ! so the cursor is on the reference token.
            tokenIndex++;
            CellReferenceOperand lhs = this.AnalyzeReference();
            lhs.Reference.ohf = firstName;
            lhs.Reference.ohg = lastName;
            return lhs;
        }

        /// <summary>
        /// Parses an argument list starting with the cursor on the opening parenthesis and returns
        /// a FunctionCall named funcName. Omitted arguments become null: f(,2) gives [null, 2],
        /// f(1,,2) gives [1, null, 2] and f() gives no operands.
        /// </summary>
        Expression2 AnalyzeFunction(string funcName)
        {
            FormulaToken tok = Current(); // (
            Expression2 r = new FunctionCall(funcName);

            tok = Lookahead();
            // The loop ends on the closing parenthesis of this call; nested calls are consumed by
            // AnalyzeSubExpr.
            while (tok.Kind != TokenKind.RightParenthesis)
            {
                if (tok.Kind == TokenKind.Comma)
                {
                    r.OperandList.Add(null);
                    tok = Lookahead();
                    continue;
                }

                Expression2 arg = this.AnalyzeSubExpr(false);
                r.OperandList.Add(arg);

                tok = Current();
                if (tok.Kind == TokenKind.RightParenthesis)
                {
                    break;
                }

                if (tok.Kind != TokenKind.Comma)
                {
                    Error();
                }

                tok = Lookahead();
            }

            if (this.Peek(-1).Kind == TokenKind.Comma) // it means last argument is void
            {
                r.OperandList.Add(null);
            }

            // Steps past the closing parenthesis.
            tok = Lookahead();

            // A list right after the call is parsed through AnalyzeVoidList, which consumes it;
            // the call node is returned unchanged.
            if (tok.Kind == TokenKind.LeftParenthesis)
            {
                this.AnalyzeVoidList();
            }

            return r;
        }

        /// <summary>
        /// Chooses how to parse the operand at the cursor: parenthesized list, array constant, name
        /// path or function, or a primary such as a reference, table item or literal.
        /// </summary>
        Expression2 AnalyzePostfix()
        {
            FormulaToken tok = Current();

            if (tok.Kind == TokenKind.LeftParenthesis)
            {
                return this.AnalyzeList();
            }

            if (tok.Kind == TokenKind.LeftBrace)
            {
                return this.AnalyzeArrayConst();
            }

            // A number directly followed by a name or reference is the start of a name such as
            // 123.abc!A1.
            if (tok.Kind == TokenKind.Name || (tok.Kind == TokenKind.Number && ((Peek(1).Kind == TokenKind.Name) || (Peek(1).Kind == TokenKind.Reference))))
            {
                return this.AnalyzeName();
            }

            if (tok.Kind == TokenKind.Reference)
            {
                FormulaToken check = Peek(1);
                // A reference followed by a dot or a dotted number is part of a name path, not a
                // cell reference.
                if (check.Kind == TokenKind.Dot || IsRowNumber(check))
                {
                    return this.AnalyzeName();
                }
            }

            return this.AnalyzePrimary(tok);
        }

        /// <summary>
        /// Parses a cell reference, a table item or bracketed table reference, or a literal.
        /// </summary>
        Expression2 AnalyzePrimary(FormulaToken tok)
        {
            if (tok.IsReference)
            {
                return this.AnalyzeReference();
            }

            if (tok.Kind == TokenKind.TableItem)
            {
                var next = Peek(1);
                // A table item directly followed by a reference or name is passed over and the
                // following token is parsed on its own; only a cell reference or name reference
                // result is accepted.
                if (next.IsReference || next.IsName)
                {
                    next = Lookahead();
                    var operand = AnalyzePrimary(next);
                    if (operand is CellReferenceOperand)
                    {
                        return (CellReferenceOperand)operand;
                    }

                    if (operand is NameReference)
                    {
                        return (NameReference)operand;
                    }

                    Error();
                }

                // Otherwise the table item forms a table reference by itself.
                return this.AnalyzeDataField(tok);
            }

            if (tok.Kind == TokenKind.LeftBracket)
            {
                return this.AnalyzeDataField(tok);
            }

            return this.AnalyzeOperand(tok);
        }

        /// <summary>
        /// Builds a TableReference from a bracketed list such as [[#Headers],[Col1]:[Col2]], a
        /// [#This Row]-style form with at most one column, an empty [], or a single table item
        /// token.
        /// </summary>
        TableReference AnalyzeDataField(FormulaToken tok)
        {
            TableReference dtor = new TableReference(0, null, TableItemKind.None, null);

            // For the bracket form the cursor starts on [ and ends after the matching ].
            if (tok.Kind == TokenKind.LeftBracket)
            {
                // => [section1.section2.section3]
                FormulaToken next = Lookahead();
                // [] gives a reference with no items and no column.
                if (next.Kind == TokenKind.RightBracket)
                {
                    // [Empty] case
                    tokenIndex++;
                    return dtor;
                }

                if (next.Kind != TokenKind.TableItem)
                {
                    Error();
                }

                // Items other than the row marker are gathered one by one with commas between them
                // until the closing bracket.
                if (next.Value != (int)TableItemKind.At)
                {
                    while (true)
                    {
                        this.AnalyzeTableDataRef(dtor, next);
                        next = Current();
                        if (next.Kind == TokenKind.RightBracket)
                        {
                            if ((dtor.Items & TableItemKind.At) == TableItemKind.At)
                            {
                                Error();
                            }

                            // This-row together with All is rejected once the list is complete.
                            if ((dtor.Items & TableItemKind.ThisRow) == TableItemKind.ThisRow && ((dtor.Items & TableItemKind.All) != 0))
                            {
                                // [[#ThisRow], [#All]] is syntax error
                                Error();
                            }

                            tokenIndex++;
                            return dtor;
                        }

                        if (next.Kind != TokenKind.Comma)
                        {
                            // ColumnN1:ColumnN2], [[#All]:ColumnN
                            Error();
                        }

                        next = Lookahead();
                    }
                }

                // The row marker form allows only this row plus at most one column.
                dtor.Items = TableItemKind.ThisRow;
                next = Lookahead();
                if (next.Kind == TokenKind.RightBracket)
                {
                    // [[#ThisRow]] case
                    tokenIndex++;
                    return dtor;
                }

                if (next.Kind != TokenKind.TableItem || next.Value != (int)TableItemKind.Column)
                {
                    // [[#ThisRow], ColumnN ... ] case only
                    Error();
                }

                this.AnalyzeTableDataRef(dtor, next);
                next = Current();
                if (next.Kind != TokenKind.RightBracket)
                {
                    Error();
                }

                tokenIndex++;
                return dtor;
            }

            // A lone table item token: a column item becomes a column name with no special item,
            // any other item kind is kept as the item.
            if (tok.Kind == TokenKind.TableItem)
            {
                TableItemKind tableItem = (TableItemKind)tok.Value;
                string dataFieldIdentifier = null;
                // An empty column name is stored as null.
                if (tableItem == TableItemKind.Column)
                {
                    dataFieldIdentifier = this.FormatIdentifier(tok);
                    if (string.IsNullOrEmpty(dataFieldIdentifier))
                    {
                        dataFieldIdentifier = null;
                    }

                    tableItem = TableItemKind.None;
                }

                dtor = new TableReference(0, null, tableItem, dataFieldIdentifier);
                tokenIndex++;
                return dtor;
            }

            Error();
            return null;
        }

        #endregion
    }
}
