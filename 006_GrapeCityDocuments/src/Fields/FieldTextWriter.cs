/*
 * Replaces the text of a range with a new value while keeping it spread over the range's existing
 * runs, so their formatting carries over to the new text. The value is split into text and
 * delimiter tokens, and the old runs are mapped to entries showing where delimiters fell. Then all
 * old text is deleted and the tokens are written back: text pieces go into the current run, and
 * each delimiter moves to the next entry that can hold one. Tokens left once no entry remains are
 * appended together as a new run.
 */
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Fields
{
    using GrapeCity.Documents.Word;

    internal partial class FieldTextWriter
    {
        private string _value;
        private RangeBase _rangeBase;

        public FieldTextWriter(string value, RangeBase range)
        {
            _value = value;
            _rangeBase = range;
        }

        /// <summary>
        /// Example: a single run "12:30" maps to [NotBorderRun, BorderRun]; writing "9:05" puts
        /// "9", then ":" through the NotBorderRun, then "05" into one new Text of that same run.
        /// </summary>
        public void Execute()
        {
            var tokenList = Tokenize(_value);

            // Must run before Delete because it reads each run's current text and skips runs that
            // have none.
            var runList = GetRuns(_rangeBase);

            Delete(_rangeBase);

            // If no run held text, currRun stays null: the first text piece goes into a newly
            // added run and the first delimiter stops the loop.
            var currRun = runList.Any() ? runList.First : null;

            var runInfo = new RunInfo();

            var currToken = tokenList.Any() ? tokenList.First : null;

            while (currToken != null)
            {
                var stringToken = currToken.Value as StringToken;

                if (stringToken != null)
                {
                    // Text pieces stay in the current run and do not advance currRun; a new run is
                    // added only when there is no current entry.
                    runInfo.SetRun(currRun?.Value.Run ?? _rangeBase.Runs.Add());

                    runInfo.Text.Value += stringToken.Value;

                    currToken = currToken.Next;
                }
                else
                {
                    // The search starts at the current entry and passes over BorderRun entries, so
                    // a delimiter lands in a run where a delimiter position was found.
                    currRun = GetNext(currRun);

                    if (currRun == null)
                    {
                        // No place is left for this delimiter, so the remaining tokens are written
                        // by the code after the loop.
                        break;
                    }
                    runInfo.SetRun(currRun?.Value.Run ?? _rangeBase.Runs.First);

                    var charToken = (currToken.Value as CharToken);

                    runInfo.Text.Value += charToken.Value;

                    currToken = currToken.Next;
                    // Moves past the used entry so the next delimiter cannot reuse it.
                    currRun = currRun.Next;
                }
            }

            if (currToken == null)
            {
                return;
            }
            
            //возможно, в тексте не был завершен формат. тогда просто записать его как есть
            var ss = ToString(currToken);
            if (!string.IsNullOrEmpty(ss))
            {
                _rangeBase.Runs.Add(ss);
            }
        }

        private static string ToString(LinkedListNode<Token> currToken)
        {
            var sb = new StringBuilder();
            for (var t = currToken; t != null; t = t.Next)
            {
                var s = t.Value as StringToken;
                if (s != null)
                {
                    sb.Append(s.Value);
                }
                else
                {
                    sb.Append((t.Value as CharToken).Value);
                }
            }
            return sb.ToString();
        }

        //при формировании результирующего массива токенов
        //если текущий run уже был задействован при создании целевого run, 
        //то при доступе к следующему run нужно знать, что было задействовано
        private static LinkedListNode<SingleRun> GetNext(LinkedListNode<SingleRun> currRun)
        {
            for (var run = currRun; run != null; run = run.Next)
            {
                if (run.Value is NotBorderRun)
                {
                    return run;
                }
            }
            return null;
        }

        private static void Delete(RangeBase rangeBase)
        {
            // The texts are copied to an array first so that the loop does not run over the
            // collection it deletes from.
            foreach (Text t in rangeBase.Texts.ToArray())
            {
                t.Delete();
            }
        }

        private static LinkedList<Token> Tokenize(string value)
        {
            var tokenList = new LinkedList<Token>();

            var sb = new StringBuilder();

            // For "12:30" the list is "12", ':', "30"; consecutive delimiters become consecutive
            // CharTokens, because Add skips an empty buffer.
            foreach (var c in value)
            {
                //delimiter
                if (delimiters.Contains(c))
                {
                    Add(tokenList, sb);

                    tokenList.AddLast(new CharToken(c));
                }
                else
                {
                    sb.Append(c);
                }
            }

            Add(tokenList, sb);

            return tokenList;
        }

        private static bool Add(LinkedList<Token> tokens, StringBuilder sb)
        {
            if (sb.Length == 0)
            {
                return false;
            }
            
            tokens.AddLast(new StringToken(sb.ToString()));
            sb.Clear();

            return true;
        }

        private static LinkedList<SingleRun> GetRuns(RangeBase rangeBase)
        {
            var result = new LinkedList<SingleRun>();

            foreach (var r in rangeBase.GetInnerCollection<Run>())
            {
                var t = GetText(r.GetRange());

                if (string.IsNullOrEmpty(t))
                {
                    continue;
                }

                // The split uses the same delimiter set as Tokenize, so the pieces line up with
                // the new value's text tokens.
                var sss = t.Split(delimiters.ToArray());
                var last = sss.Last();

                var isOneAndOnly = sss.Count() == 1;

                foreach (var subValue in sss)
                {
                    if (subValue.Length > 0)
                    {
                        // A BorderRun is added before a non-empty piece only when the last entry
                        // is a NotBorderRun, so no two BorderRuns are ever adjacent.
                        var brr = result.LastOrDefault();
                        if (brr != null && !(brr is BorderRun))
                        {
                            result.AddLast(new BorderRun(r));
                        }
                    }

                    // A NotBorderRun is added for each piece that is not the last one by
                    // reference, or for the single piece when the text has no delimiter.
                    if (!ReferenceEquals(subValue, last) | isOneAndOnly)
                    {
                        result.AddLast(new NotBorderRun(r));
                    }
                }

            }

            return result;
        }

        private static string GetText(RangeBase range)
        {
            var sb = new StringBuilder();
            foreach (var text in range.Texts)
            {
                sb.Append(text.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The delimiter set shared by Tokenize and GetRuns.
        /// </summary>
        private static readonly HashSet<char> delimiters = new HashSet<char>() { ' ', ':', '\\', '/', '`', '.' };

        private interface SingleRun 
        {
            Run Run { get;  }
        }

        private class StringToken : Token
        {
            private readonly string value;

            public StringToken(string value)
            {
                this.value = value;
            }

            public string Value
			{
				get
				{
                    return this.value;
				}
			}
        }

        private class CharToken : Token
        {
            private readonly char value;

            public CharToken(char value)
            {
                this.value = value;
            }

            public char Value
            {
                get
                {
                    return this.value;
                }
            }
        }

        /// <summary>
        /// Marks a run that holds text after a delimiter; GetNext passes over these.
        /// </summary>
        private class BorderRun : SingleRun
        {
            private readonly Run run;

            public BorderRun(Run run)
            {
                this.run = run;
            }

            public Run Run
            {
                get
                {
                    return this.run;
                }
            }
        }

        /// <summary>
        /// Marks a place where a delimiter of the new value may be written.
        /// </summary>
        private class NotBorderRun : SingleRun
        {
            private readonly Run run;

            public NotBorderRun(Run run)
            {
                this.run = run;
            }

            public Run Run
            {
                get
                {
                    return this.run;
                }
            }
        }


        private class RunInfo
        {
            private Run _run;
            private Text _text;

            public Run Run
			{
				get
				{
                    return _run;
				}
                set
                {
                    _run = value;
                }
			}

            public Text Text
            {
                get
                {
                    return this._text;
                }
                set
                {
                    this._text = value;
                }
            }

            /// <summary>
            /// Switching to a different run adds a fresh empty Text to it; repeated calls with the
            /// same run keep appending to one Text.
            /// </summary>
            public void SetRun(Run run)
            {
                if (ReferenceEquals(run, Run))
                {
                    return;
                }

                Run = run;
                Text = run.AddText("");
            }

        }
    }
}
