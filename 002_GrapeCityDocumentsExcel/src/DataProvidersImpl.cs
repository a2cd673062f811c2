/*
 * Provides internal implementations of the range, rich-text, font, scenario and sheet-tab
 * interfaces, each as a thin view over workbook model objects. RichTextContent keeps one cell's
 * list of CommentItem runs, cloned from the shared string model, and writes the whole list back
 * through the sheet's Pivots.SetRichText after each structural edit. TextRunView exposes either a
 * whole run or a character slice of one run. Before a slice is restyled, deleted or inserted
 * beside, it asks RichTextContent to split that slice into its own run, and RunFont does the same
 * lazily through DetachStyle. When a slice spans several runs, CompositeTextRun and CompositeFont
 * wrap one view per run; they fan font changes out to every run but refuse text and structural
 * edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    // RangeAccessor(['A1']) 与 RangeAccessor([row,column])
    internal class RangeAccessor : IRangeProvider
    {
        private readonly WorkbookContext _context;

        public RangeAccessor(WorkbookContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The string indexer resolves the reference against this context through
        /// RangeFactory.FromName.
        /// </summary>
        public IRange this[string reference] => RangeFactory.FromName(_context, reference);

        /// <summary>
        /// A negative row or column sets the matching count to -1 instead of 1 and passes it on to
        /// CreateBlock. For example, [-1, 3] asks for rowCount -1 and columnCount 1.
        /// </summary>
        public IRange this[int row, int column]
        {
            get
            {
                int rowCount = 1;
                int columnCount = 1;
                if (row < 0)
                    rowCount = -1;
                if (column < 0)
                    columnCount = -1;
                return RangeFactory.CreateBlock(_context, row, column, rowCount, columnCount, false);
            }
        }

        /// <summary>
        /// Counts are passed through unchanged, with the same trailing false argument as the
        /// two-argument form.
        /// </summary>
        public IRange this[int row, int column, int rowCount, int columnCount]
            => RangeFactory.CreateBlock(_context, row, column, rowCount, columnCount, false);
    }

    /// <summary>
    /// Holds the editable run list for cell (_row, _column) of the context sheet. Runs are clones,
    /// so an edit reaches the workbook only when the list is pushed back with SetRichText.
    /// </summary>
    internal class RichTextContent : IRichText
    {
        private readonly WorkbookContext _context;
        private readonly int _row, _column;
        private readonly CacheTable _stringModel;
        /// <summary>
        /// Stays empty when the cell has no id in the string model. In that case Add builds the
        /// first run from scratch.
        /// </summary>
        private List<CommentItem> _contents = new List<CommentItem>();

        public RichTextContent(WorkbookContext context, int row, int column)
        {
            _context = context;
            _row = row;
            _column = column;
            _stringModel = ((Workbook2)_context.Workbook.WorkbookModel).StringModel;

            // Runs are cloned and written straight back only when the cell's string id already
            // exists in the string model. This registers this object's own copy of the list for
            // the cell.
            if (true == _stringModel.ContainsId(GetStringId()))
            {
                _contents = CreateContents();
                ((Worksheet)_context.Sheet).Pivots.SetRichText(_row, _column, _contents);
            }
        }

        /// <summary>
        /// The new run takes a clone of the cell's font, is appended last and committed. The
        /// returned view covers the whole run.
        /// </summary>
        public ITextRun Add(string text)
        {
            var content = CreateContent(text);
            _contents.Add(content);

            ((Worksheet)_context.Sheet).Pivots.SetRichText(_row, _column, _contents);
            return new TextRunView(this, _context.Workbook, content);
        }

        /// <summary>
        /// Folds run endRunIndex into firstRunIndex when both indexes are valid, first is below
        /// end, both runs have fonts and those fonts are Equal. Any failed check returns without
        /// committing. Adjacency is not required: RemoveRun passes the neighbours left on either
        /// side of a removed run.
        /// </summary>
        internal void MergeRuns(int firstRunIndex, int endRunIndex)
        {
            if (_contents.Count == 0 || firstRunIndex < 0 || endRunIndex < 0 ||
                firstRunIndex >= _contents.Count || endRunIndex >= _contents.Count || firstRunIndex >= endRunIndex)
                return;
            var firstContent = _contents[firstRunIndex];
            var endContent = _contents[endRunIndex];

            if (firstContent.ContentFont == null || endContent.ContentFont == null)
                return;

            if (firstContent.ContentFont.Equals(endContent.ContentFont))
            {
                // Text is joined in list order, first run's text followed by the end run's text.
                // The end run is then dropped.
                firstContent.Text += endContent.Text;
                _contents.RemoveAt(endRunIndex);

                ((Worksheet)_context.Sheet).Pivots.SetRichText(_row, _column, _contents);
            }
        }

        /// <summary>
        /// Reads the committed string for the cell's id, not _contents, so edits not yet committed
        /// are not reflected.
        /// </summary>
        public string PlainText => GetPlainText();

        public int Count => _contents.Count;

        /// <summary>
        /// Each enumeration creates fresh whole-run views over the live CommentItems, so edits
        /// through them change this list.
        /// </summary>
        public IEnumerator<ITextRun> GetEnumerator()
        {
            foreach (var content in _contents)
                yield return new TextRunView(this, _context.Workbook, content);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Every new run gets its own clone of the cell font, never a neighbour's font.
        /// </summary>
        private CommentItem CreateContent(string text)
            => new CommentItem
            {
                Text = text, 
                ContentFont = GetDefaultStyle()
            };

        /// <summary>
        /// Rejects a negative start or a non-positive length with null. A cell with a rich string
        /// id is sliced across its existing runs. Any other cell has its plain text turned into a
        /// single run first.
        /// </summary>
        internal ITextRun SliceRange(int start, int length)
        {
            if (start < 0 || length <= 0)
                return null;

            if (true == _stringModel.ContainsId(GetStringId()))
                return RichTextContentByRange(start, length);
            return RichTextContentByString(start, length);
        }

        /// <summary>
        /// GetPlainText treats an id of -1 as meaning the cell has no string.
        /// </summary>
        private int GetStringId() => ((Worksheet)_context.Sheet).Pivots.GetArgumentToStringId(_row, _column);

        /// <summary>
        /// Cloning keeps edits to _contents out of the string model's own entries. A null run list
        /// gives an empty list.
        /// </summary>
        private List<CommentItem> CreateContents()
        {
            var stringId = GetStringId();
            var runs = _stringModel.GetContents(stringId);
            
            var newRuns = new List<CommentItem>();
            if (null != runs)
            {
                foreach (var run in runs)
                    newRuns.Add(run.Clone());
            }

            return newRuns;
        }

        /// <summary>
        /// Returns a fresh clone of the cell range's InnerFont, or a new FontFormat when it has
        /// none. This way no run shares the cell's font object.
        /// </summary>
        internal FontFormat GetDefaultStyle()
        {
            var font = _context.GetCellRange(_row, _column).InnerFont;
            if (null != font)
                return font.Clone();
            return new FontFormat();
        }

        private string GetPlainText()
        {
            int id = ((Worksheet)_context.Sheet).Pivots.GetArgumentToStringId(_row, _column);
            if (id == -1)
                return null;
            return _stringModel.GetString(id);
        }

        /// <summary>
        /// Appends the whole plain text as one run with the cell font, commits it, and returns a
        /// view limited to start and length. For example, "Hello" with start 1 and length 3 gives
        /// run "Hello" and view "ell". A start at or past the text length adds nothing and returns
        /// null.
        /// </summary>
        private ITextRun RichTextContentByString(int start, int length)
        {
            string str = GetPlainText() ?? string.Empty;
            if (start < str.Length)
            {
                var content = CreateContent(str);
                _contents.Add(content);
                Commit();

                return new TextRunView(this, _context.Workbook, content, start, length);
            }

            return null;
        }

        /// <summary>
        /// Maps the inclusive character range [start, start+length-1] onto runs. For example, with
        /// runs "ab","cde","fg", start 1 and length 4 give end 4; RangeTuples returns (0,1) and
        /// (1,2). The result is a view of "b" plus a view of "cde" from 0 for 3 characters, reading
        /// "bcde".
        /// </summary>
        private ITextRun RichTextContentByRange(int start, int length)
        {
            string str = GetPlainText();


            if (start < 0 || start >= str.Length)
                return null;

            var tuples = RangeTuples(_contents, start, start + length - 1);
            // A start that lies in no run gives null.
            if (tuples.Item1 == null)
                return null;

            var fromTuple = tuples.Item1;
            var toTuple = tuples.Item2;

            CommentItem firstCon, lastCon;
            // When end passes the last character, the range is clipped to the final character of
            // the last run. With runs "ab","cde","fg", start 5 and length 10 give from (2,0) and
            // to (2,1).
            if (toTuple == null)
            {
                lastCon = _contents[_contents.Count - 1];
                toTuple = new Tuple<int, int>(_contents.Count - 1, lastCon.Text.Length - 1);
            }

            int firstChangeIndex = fromTuple.Item1;
            int lastChangeIndex = toTuple.Item1;

            int firstChangeStart = fromTuple.Item2;
            int lastChangeEnd = toTuple.Item2;


            firstCon = _contents[fromTuple.Item1];
            lastCon = _contents[toTuple.Item1];


            // Within a single run the requested length is passed as is; TextRunView clamps it. In
            // the clipped example above, length 10 becomes 2, so the view covers "fg".
            if (fromTuple.Item1 == toTuple.Item1)
            {
                // 如果在同一个CommentItem之内，则无需更改_contents;
                return new TextRunView(this, _context.Workbook, firstCon, firstChangeStart, length);
            }

            List<TextRunView> runs = new List<TextRunView>();

            // The first view runs from firstChangeStart to the end of its run.
            TextRunView firstRun = new TextRunView(this, _context.Workbook, firstCon, firstChangeStart,
                firstCon.Text.Length - firstChangeStart);
            runs.Add(firstRun);

            // Every run strictly between the first and last is included whole.
            if (firstChangeIndex + 1 != lastChangeIndex)
            {
                for (int i = firstChangeIndex + 1; i < lastChangeIndex; ++i)
                {
                    TextRunView run = new TextRunView(this, _context.Workbook, _contents[i]);
                    runs.Add(run);
                }
            }

            // lastChangeEnd is an inclusive index, hence the +1 to get a length.
            TextRunView lastRun = new TextRunView(this, _context.Workbook, lastCon, 0, lastChangeEnd + 1);
            runs.Add(lastRun);

            return new CompositeTextRun(runs);
        }

        
        /// <summary>
        /// 根据给出的start和end,返回对应的CommentItem下标和始末字符下标
        /// --
        ///  item1表示对应的CommentItem的下标
        ///  item2表示对应的CommentItem的开始处字符下标
        /// 返回Item1和Item2对表示_contents中，start和end所在的节点
        /// </summary>
        private Tuple<Tuple<int, int>, Tuple<int, int>> RangeTuples(List<CommentItem> contents, int start, int end)
        {
            // allIndex is the absolute offset of the current run's first character, and endIndex
            // is inclusive. A null entry is skipped without advancing the offset. A run with empty
            // text gets endIndex below firstIndex, so nothing can match in it.
            int allIndex = 0;
            Tuple<int, int> tuple1 = null;
            Tuple<int, int> tuple2 = null;


            // start~end
            for (int i = 0; i < contents.Count; i++)
            {
                CommentItem contentModel = contents[i];
                if (contentModel == null)
                    continue;

                int firstIndex = allIndex;
                int endIndex = allIndex + contentModel.Text.Length - 1;

                if (tuple1 == null)
                {
                    if (start >= firstIndex && start <= endIndex)
                    {
                        int changeStart = start - firstIndex;
                        tuple1 = new Tuple<int, int>(i, changeStart);
                    }
                 }

                // End is tested in the same pass that may have just found start, so both can land
                // in one run. The loop stops at the first run containing end once start is known.
                if (end >= firstIndex && end <= endIndex)
                {
                    int changeEnd = end - firstIndex;
                    tuple2 = new Tuple<int, int>(i, changeEnd);
                    if (tuple1 != null)
                        break;
                }

                allIndex += contentModel.Text.Length;
            }

            return new Tuple<Tuple<int, int>, Tuple<int, int>>(tuple1, tuple2);
        }

        /// <summary>
        /// The run is found by reference. An unknown run gives index -1, and InsertRunAt then
        /// returns null.
        /// </summary>
        internal ITextRun InsertRunBefore(CommentItem con, string addStr)
        {
            int index = _contents.IndexOf(con);

            return InsertRunAt(index, addStr, true);
        }

        internal ITextRun InsertRunAfter(CommentItem con, string addStr)
        {
            int index = _contents.IndexOf(con);
            return InsertRunAt(index, addStr, false);
        }

        /// <summary>
        /// An index outside the list returns null with no change. Otherwise the new run is placed
        /// at index when before is true, else just after index (appended when index is last), and
        /// the list is committed.
        /// </summary>
        internal ITextRun InsertRunAt(int index, string addStr, bool before)
        {
            if (index < 0 || index >= _contents.Count)
                return null;

            var content = CreateContent(addStr);

            if (before)
                _contents.Insert(index, content);
            else if (index == _contents.Count - 1)
                _contents.Add(content);
            else
                _contents.Insert(index+1, content);

            ((Worksheet)_context.Sheet).Pivots.SetRichText(_row, _column, _contents);
            return new TextRunView(this, _context.Workbook, content);
        }

        /// <summary>
        /// The index is taken before removal, so afterwards the run that followed now sits at
        /// index. MergeRuns(index-1, index) then joins the two former neighbours when their fonts
        /// are Equal. Removing the first run gives -1, which MergeRuns ignores.
        /// </summary>
        internal void RemoveRun(CommentItem content)
        {
            int index = _contents.IndexOf(content);
            _contents.Remove(content);
            MergeRuns(index-1, index );

            ((Worksheet)_context.Sheet).Pivots.SetRichText(_row, _column, _contents);
        }

        /// <summary>
        /// TextRunView calls this after text edits, because those change a CommentItem in place
        /// without touching the list.
        /// </summary>
        internal void Commit()
        {
            ((Worksheet)_context.Sheet).Pivots.SetRichText(_row, _column, _contents);
        }

        /// <summary>
        /// Cuts con so that characters [start, start+length-1] become their own CommentItem, which
        /// is returned. Every piece gets a clone of con's font, or the cell font when con has none.
        /// con stays in the list holding the leading part, or the trailing part in the prefix case.
        /// A run not in the list gives null.
        /// </summary>
        internal CommentItem SplitRun(CommentItem con, int start, int length)
        {
            int index = _contents.IndexOf(con);
            if (index < 0)
                return null;

            int end = start + length - 1;

            // Prefix case. For example, "abcdef" with start 0 and length 2 inserts "ab" before
            // con, and con keeps "cdef".
            if(start == 0)
            {

                CommentItem newCon1 = new CommentItem
                {
                    Text = con.Text.Substring(0, length),
                    ContentFont = con.ContentFont?.Clone() ?? GetDefaultStyle()
                };
                _contents.Insert(index, newCon1);

                con.Text = con.Text.Substring(length);

                Commit();
                return newCon1;
            }
            else if(end == con.Text.Length - 1)
            {
                // Suffix case, when the slice reaches the last character. For example, "abcdef"
                // with start 4 and length 2 gives end 5; "ef" is inserted after con, and con keeps
                // "abcd".
                CommentItem newCon1 = new CommentItem
                {
                    Text = con.Text.Substring(start),
                    ContentFont = con.ContentFont?.Clone() ?? GetDefaultStyle()
                };
                _contents.Insert(index+1, newCon1);

                con.Text = con.Text.Substring(0, start);
                Commit();

                return newCon1;
            }
            else
            {
                // Middle case. For example, "abcdef" with start 2 and length 2 gives end 3; con
                // keeps "ab", then "cd" and "ef" follow it, and "cd" is returned.
                CommentItem newCon1 = new CommentItem
                {
                    Text = con.Text.Substring(start, length),
                    ContentFont = con.ContentFont?.Clone() ?? GetDefaultStyle()
                };
                _contents.Insert(index + 1, newCon1);

                CommentItem newCon2 = new CommentItem
                {
                    Text = con.Text.Substring(end + 1),
                    ContentFont = con.ContentFont?.Clone() ?? GetDefaultStyle()
                };
                _contents.Insert(index + 2, newCon2); 

                con.Text = con.Text.Substring(0, start);
                Commit();

                return newCon1;
            }
        }

    }


    // TextRun
    internal class TextRunView : ITextRun
    {
        private readonly RichTextContent _richText;
        private readonly Workbook _workbook;
        /// <summary>
        /// Not readonly because Split repoints the view at the newly cut CommentItem.
        /// </summary>
        private CommentItem _content;

        /// <summary>
        /// _start and _length form a window into _content.Text. They are used only while
        /// _addedIntoRichText is false.
        /// </summary>
        private int _start;
        private int _length;

        /// <summary>
        /// True when the view covers its whole run, so edits act on the run directly. False marks a
        /// slice that must be split off before restyling or structural edits.
        /// </summary>
        private bool _addedIntoRichText;

        public TextRunView(RichTextContent ret, Workbook workbook, CommentItem con)
        {
            _richText = ret;
            _workbook = workbook;

            _content = con;
            _start = 0;
            _length = con.Text.Length;

            _addedIntoRichText = true;
        }

        /// <summary>
        /// The view counts as whole only when start is 0 and length reaches the end. Length is then
        /// clamped to the characters left: "Hello" with start 3 and length 10 gives length 2.
        /// </summary>
        public TextRunView(RichTextContent ret, Workbook workbook, CommentItem con, int start, int length) : this(ret, workbook, con)
        {
            _start = start;
            _length = length;

            _addedIntoRichText = (start == 0 && length >= con.Text.Length);

            if ((length > con.Text.Length - start))
            {
                _length = con.Text.Length - start;
            }
        }
        
        /// <summary>
        /// A run with no font, or whose font has Armed == 0, reads through a fresh clone of the
        /// cell font. RunFont receives the whole-run flag so it can decide whether to split before
        /// writing.
        /// </summary>
        public IFont Font
        {
            get
            {
                var font = _content.ContentFont == null || _content.ContentFont.Armed == 0
                    ? _richText.GetDefaultStyle()
                    : _content.ContentFont;
                return new RunFont(this, _workbook, font, _addedIntoRichText);
            }
        }

        /// <summary>
        /// A slice setter replaces only the window's characters and then commits. For example,
        /// "Hello" with start 1, length 3 and value "ipp" becomes "Hippo".
        /// </summary>
        public string Text
        {
            get { return _addedIntoRichText ? _content.Text : _content.Text.Substring(_start, _length); }
            set
            {
                if (_addedIntoRichText)
                    _content.Text = value;
                else
                {
                    int end = _start + _length;
                    _content.Text = _content.Text.Substring(0, _start) + value + _content.Text.Substring(end);
                }

                _richText.Commit();
            }
        }

        /// <summary>
        /// After the split the view covers the new run whole, so later edits through this view do
        /// not split again.
        /// </summary>
        internal CommentItem Split()
        {
            var content = _richText.SplitRun(_content, _start, _length);

            _content = content;
            _addedIntoRichText = true;
            _start = 0;
            _length = content.Text.Length;

            return content;
        }

        /// <summary>
        /// A slice is split first so that only its characters are removed. RemoveRun then may merge
        /// the runs on either side.
        /// </summary>
        public void Delete()
        {
            if (!_addedIntoRichText)
                this.Split();
            _richText.RemoveRun(_content);
        }

        /// <summary>
        /// A split is needed only when text remains after the slice. A slice reaching the run's end
        /// inserts after the whole run, which is the same position.
        /// </summary>
        public ITextRun InsertAfter(string text)
        {

            if (!_addedIntoRichText && _start + _length < _content.Text.Length)
                this.Split();

            return _richText.InsertRunAfter(_content, text);
        }

        /// <summary>
        /// A split is needed only when the slice starts after the run's first character.
        /// </summary>
        public ITextRun InsertBefore(string text)
        {
            if (!_addedIntoRichText && _start > 0)
                this.Split();
            return _richText.InsertRunBefore(_content, text);
        }

    }

    // Font
    internal class RunFont : IFont
    {
        /// <summary>
        /// Replaced by DetachStyle with the split run's font, so later setters write to that piece.
        /// </summary>
        private FontFormat _font;
        private readonly Workbook _workbook;
        private readonly StyleSheet3 _stylesManager;
        private readonly TextRunView _textRunView;
        private bool _addedIntoRichText;

        public RunFont(TextRunView textRunView, Workbook workbook, FontFormat font, bool addedIntoRichText)
        {
            _font = font;
            _workbook = workbook;
            _stylesManager = _workbook.WorkbookModel.StylesManager.StyleSheet;
            _textRunView = textRunView;
            _addedIntoRichText = addedIntoRichText;
        }

        /// <summary>
        /// Every setter calls this only after finding a real change, so reading and no-op writes
        /// never split. The split piece's font is a clone, which is why _font is switched to it
        /// before the write.
        /// </summary>
        public void DetachStyle()
        {
            if (!_addedIntoRichText)
            {
                var newCon = _textRunView.Split();
                _font = newCon.ContentFont;
                _addedIntoRichText = true;
            }
        }

        public bool Bold
        {
            get => _font.Bold;
            set
            {
                if (_font.Bold != value)
                {
                    DetachStyle();
                    _font.Bold = value;
                    // Armed records which attributes were set explicitly. TextRunView.Font falls
                    // back to the cell font while Armed is 0.
                    _font.Armed |= StyleFlags.Bold;
                }
            }
        }

        public System.Drawing.Color Color
        {
            // The getter maps the stored ColorValue through the workbook. The setter stores an RGB
            // value and splits only when it differs.
            get => (System.Drawing.Color) _workbook.GetColor(_font.FontColor);
            set
            {
                var color = new ColorValue
                {
                    ColorType = ColorMode.RGB,
                    Value = ((CellAddress) value).Argb,
                    TintType = ColorFlags.All
                };
                if (!_font.FontColor.Equals(color))
                {
                    DetachStyle();
                    _font.FontColor = color;
                }

            }
        }

        /// <summary>
        /// Auto reads as -4105, an indexed colour reads as its stored value minus 7 (stored 10
        /// reads as 3), and every other colour type reads as -2.
        /// </summary>
        public int ColorIndex
        {
            get
            {
                var color = _font.FontColor;
                switch (color.ColorType)
                {
                    case ColorMode.Auto:
                        return -4105;
                    case ColorMode.Index:
                        return color.Value - 7;
                    default:
                        return -2;
                }
            }
            set
            {
                // -1 and -4142 return without any change. Other values below -1 or above 56 throw,
                // except -4105.
                if (value == -1 || value == -4142)
                    return;
                if(value < -1 || value > 56)
                {
                    if(value != -4105)
                        throw new ArgumentOutOfRangeException(nameof(value), value,
                        "Color index must be between -1 and 56, or Automatic.");
                }

                var color = new ColorValue {ColorType = ColorMode.Index, TintType = ColorFlags.All};
                // -4105 and 0 both become Auto with value 0. Any other index is stored plus 7, so
                // 5 is stored as 12 and reads back as 5.
                if (value == -4105 || value == 0)
                {
                    color.ColorType = ColorMode.Auto;
                    color.Value = 0;
                }
                else
                {
                    color.Value = (value + 7);
                }

                if (!_font.FontColor.Equals(color))
                {
                    DetachStyle();
                    _font.FontColor = color;
                }
            }
        }


        public bool Italic
        {
            get => _font.Italic;
            set
            {
                if (_font.Italic != value)
                {
                    DetachStyle();
                    _font.Italic = value;
                    _font.Armed |= StyleFlags.Italic;
                }

            }
        }

        /// <summary>
        /// A blank name is ignored entirely. A changed name flags both Name and Scheme.
        /// </summary>
        public string Name
        {
            get => _font.FontName;
            set
            {
                if (string.IsNullOrWhiteSpace(value)) 
                    return;
                if (_font.FontName != value)
                {
                    DetachStyle();
                    _font.FontName = value;
                    _font.Armed |= StyleFlags.Name | StyleFlags.Scheme;
                }

                // Runs even when the name was unchanged. Through the ThemeFont setter it clears
                // any theme font, and it does nothing when the theme font is already None.
                ThemeFont = GrapeCity.Documents.Excel.ThemeFont.None;
            }
        }

        public double Size
        {
            get => _font.FontSize;
            set
            {
                if (_font.FontSize != value)
                {
                    DetachStyle();
                    _font.FontSize = value;
                    _font.Armed |= StyleFlags.Size;
                }

            }
        }

        public bool Strikethrough
        {
            get => _font.Strikethrough;
            set
            {
                if (_font.Strikethrough != value)
                {
                    DetachStyle();
                    _font.Strikethrough = value; 
                    _font.Armed |= StyleFlags.Strike;
                }

            }
        }

        /// <summary>
        /// Subscript and Superscript share VertAlign, so turning one on replaces the other. Turning
        /// one off resets VertAlign to Baseline only when that one was active.
        /// </summary>
        public bool Subscript
        {
            get => _font.VertAlign == ScriptPosition.Subscript;
            set
            {
                if (value == Subscript) return;
                DetachStyle();

                if (value == false)
                    _font.VertAlign = ScriptPosition.Baseline;
                else
                    _font.VertAlign = ScriptPosition.Subscript;
                _font.Armed |= StyleFlags.VertAlign;
            }
        }

        public bool Superscript
        {
            get => _font.VertAlign == ScriptPosition.Superscript;
            set
            {
                if (value == Superscript) return;
                DetachStyle();

                if (value == false)
                    _font.VertAlign = ScriptPosition.Baseline;
                else
                    _font.VertAlign = ScriptPosition.Superscript;
                _font.Armed |= StyleFlags.VertAlign;
            }
        }

        /// <summary>
        /// Any colour that is not a theme colour reads as None.
        /// </summary>
        public ThemeColor ThemeColor
        {
            get
            {
                var color = _font.FontColor;
                if (color.ColorType != ColorMode.Theme)
                {
                    return GrapeCity.Documents.Excel.ThemeColor.None;
                }
                return (ThemeColor)color.Value;
            }
            set
            {
                var color = new ColorValue
                {
                    ColorType = ColorMode.Theme,
                    Value = (int) value,
                    TintType = ColorFlags.All
                };

                if (!_font.FontColor.Equals(color))
                {
                    DetachStyle();
                    _font.FontColor = color;
                }
            }
        }

        /// <summary>
        /// A non-theme colour reads a tint of 0. The setter rejects values outside [-1, 1] and
        /// builds a theme colour from the current ThemeColor, which is None for a non-theme colour.
        /// </summary>
        public double TintAndShade
        {
            get
            {
                var color = _font.FontColor;
                if (color.ColorType != ColorMode.Theme)
                    return 0;

                return color.TintValue;
            }
            set
            {
                if (value < -1 || value > 1)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "Tint must be between -1 and 1.");

                var color = new ColorValue
                {
                    ColorType = ColorMode.Theme,
                    TintValue = value,
                    TintType = ColorFlags.All, 
                    Value = (int) ThemeColor
                };

                if (!_font.FontColor.Equals(color))
                {
                    DetachStyle();

                    _font.FontColor = color;
                }
            }
        }

        public UnderlineType Underline
        {
            get => _font.Underline;
            set
            {
                if (_font.Underline != value)
                {
                    DetachStyle();
                    
                    _font.Underline = value;
                    _font.Armed |= StyleFlags.Underline;
                }

            }
        }

        /// <summary>
        /// A theme font other than None also replaces FontName with this workbook's theme font name
        /// and flags Name. None changes only the scheme.
        /// </summary>
        public ThemeFont ThemeFont
        {
            get => _font.Scheme;
            set
            {
                if (!_font.Scheme.Equals(value))
                {
                    DetachStyle();

                    _font.Scheme = value;

                    if (value != GrapeCity.Documents.Excel.ThemeFont.None)
                    {
                        _font.FontName = _stylesManager.Theme.FontNames[value, _workbook];
                        _font.Armed |= StyleFlags.Name;
                    }
                    _font.Armed |= StyleFlags.Scheme;
                }
            }
        }
    }


    // 多个RunFont的集合
    internal class CompositeFont : IFont
    {
        /// <summary>
        /// Getters read the first font only, except Underline. Setters apply to every font in
        /// order, each RunFont splitting its own slice.
        /// </summary>
        private readonly List<IFont> _fonts;

        public CompositeFont(List<IFont> fonts)
        {
            _fonts = fonts;
        }

        public bool Bold
        {
            get => GetFirstFont().Bold;
            set
            {
                foreach (var font in _fonts)
                {
                    font.Bold = value;
                }
            }
        }

        public System.Drawing.Color Color
        {
            get => GetFirstFont().Color;
            set
            {
                foreach (var font in _fonts)
                {
                    font.Color = value;
                }
            }
        }

        public int ColorIndex
        {
            get => GetFirstFont().ColorIndex;
            set
            {
                // Uses the same checks as RunFont, so an invalid value throws before any font has
                // changed.
                if (value == -1 || value == -4142)
                    return;
                if (value < -1 || value > 56)
                {
                    if (value != -4105)
                        throw new ArgumentOutOfRangeException(nameof(value), value,
                            "Color index must be between -1 and 56, or Automatic.");
                }
                foreach (var font in _fonts)
                {
                    font.ColorIndex = value;
                }

            }
        }

        public bool Italic
        {
            get => GetFirstFont().Italic;
            set
            {
                foreach (var font in _fonts)
                {
                    font.Italic = value;
                }
            }
        }

        /// <summary>
        /// After the name is set on each font, the theme font is cleared on each font as well.
        /// </summary>
        public string Name
        {
            get => GetFirstFont().Name;
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    return;
                {
                    foreach (var font in _fonts)
                    {
                        font.Name = value;
                    }
                }
                ThemeFont = GrapeCity.Documents.Excel.ThemeFont.None;
            }
        }

        public double Size
        {
            get => GetFirstFont().Size;
            set
            {
                foreach (var font in _fonts)
                {
                    font.Size = value;
                }
            }
        }

        public bool Strikethrough
        {
            get => GetFirstFont().Strikethrough;
            set
            {
                foreach (var font in _fonts)
                {
                    font.Strikethrough = value;
                }
            }
        }

        public bool Subscript
        {
            get => GetFirstFont().Subscript;
            set
            {
                foreach (var font in _fonts)
                {
                    font.Subscript = value;
                }

            }
        }

        public bool Superscript
        {
            get => GetFirstFont().Superscript;
            set
            {
                foreach (var font in _fonts)
                {
                    font.Superscript = value;
                }

            }
        }

        public ThemeColor ThemeColor
        {
            get => GetFirstFont().ThemeColor;
            set
            {
                foreach (var font in _fonts)
                {
                    font.ThemeColor = value;
                }

            }
        }

        public double TintAndShade
        {
            get => GetFirstFont().TintAndShade;
            set
            {
                if (value < -1 || value > 1)
                    throw new ArgumentOutOfRangeException(nameof(value), value, "TintAndShade must be between -1 and 1.");
                foreach (var font in _fonts)
                {
                    font.TintAndShade = value;
                }
            }
        }

        /// <summary>
        /// Returns None for an empty list or when any non-null font differs from the first;
        /// otherwise it returns the shared value.
        /// </summary>
        public UnderlineType Underline
        {
            get
            {
                if (_fonts == null || _fonts.Count == 0)
                    return UnderlineType.None;

                var underlineType = GetFirstFont().Underline;
                foreach (var font in _fonts)
                {
                    if (font != null && underlineType != font.Underline)
                    {
                        return UnderlineType.None;
                    }
                }
                return underlineType;
            }
            set
            {
                foreach (var font in _fonts)
                {
                    font.Underline = value;
                }

            }
        }

        public ThemeFont ThemeFont
        {
            get => GetFirstFont().ThemeFont;
            set
            {
                foreach (var font in _fonts)
                {
                    font.ThemeFont = value;
                }
            }
        }

        private IFont GetFirstFont() => _fonts[0];
    }

    // 多个RIchText合并使用
    internal class CompositeTextRun : ITextRun
    {
        private readonly List<TextRunView> _runs;

        public CompositeTextRun(List<TextRunView> runs)
        {
            _runs = runs;
        }

        /// <summary>
        /// Builds fresh RunFont objects on each read, one per run, in run order.
        /// </summary>
        public IFont Font
        {
            get
            {
                var fonts = new List<IFont>();
                foreach (var run in _runs)
                {
                    fonts.Add(run.Font);
                }
                return new CompositeFont(fonts);
            }
        }

        /// <summary>
        /// Joins the text of each run in order. Writing text across several runs throws.
        /// </summary>
        public string Text
        {
            get
            {
                var text = new System.Text.StringBuilder();
                foreach (var run in _runs)
                {
                    text.Append(run.Text);
                }

                return text.ToString();
            }
            set => throw new System.InvalidOperationException(ResourceStrings.ExceptionDataCanNotOperateOnMultipleRuns);
        }

        /// <summary>
        /// This and each structural edit below throw the same error, because a composite run has no
        /// single CommentItem to act on.
        /// </summary>
        public ITextRun SplitTextRun(int start, int length)
        {
            throw new System.InvalidOperationException(ResourceStrings.ExceptionDataCanNotOperateOnMultipleRuns);
        }

        public void Delete()
        {
            throw new System.InvalidOperationException(ResourceStrings.ExceptionDataCanNotOperateOnMultipleRuns);
        }

        public ITextRun InsertAfter(string text)
        {
            throw new System.InvalidOperationException(ResourceStrings.ExceptionDataCanNotOperateOnMultipleRuns);
        }

        public ITextRun InsertBefore(string text)
        {
            throw new System.InvalidOperationException(ResourceStrings.ExceptionDataCanNotOperateOnMultipleRuns);
        }
    }

    // Scenarios
    internal class ScenarioCollection : IScenarios
    {
        private readonly IRangeHost _worksheet;

        public ScenarioCollection(IRangeHost worksheet)
        {
            _worksheet = worksheet;
        }
        /// <summary>
        /// Each access wraps the stored data in a new ScenarioImpl. An index outside [0, Count)
        /// throws IndexOutOfRangeException.
        /// </summary>
        public IScenario this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new IndexOutOfRangeException();
                return new ScenarioImpl(_worksheet.InnerScenarios.ScenarioList[index]);
            }
        }

        /// <summary>
        /// Returns the first scenario whose name matches ignoring case, or null when none match.
        /// </summary>
        public IScenario this[string name]
        {
            get
            {
                foreach (var scenario in _worksheet.InnerScenarios.ScenarioList)
                {
                    if (string.Equals(scenario.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        return new ScenarioImpl(scenario);
                    }
                }

                return null;
            }
        }

        public int Count => _worksheet.InnerScenarios.ScenarioList.Count;

        /// <summary>
        /// Names are unique ignoring case, and the changing cells must be on this sheet. Values are
        /// built, which also fills the scenario's CellItems, before the scenario is added to the
        /// list. An exception during that step therefore leaves the list unchanged.
        /// </summary>
        public IScenario Add(string name, IRange changingCells, List<object> values = null, string comment = null,
            bool locked = true, bool hidden = false)
        {
            foreach (var scenario in _worksheet.InnerScenarios.ScenarioList)
            {
                if (string.Equals(scenario.Name, name, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException(SR.EXC_ScenarioNameIsRepeated);
            }

            if (changingCells.Worksheet != _worksheet.Sheet)
                throw new ArgumentException(SR.EXC_ScenarioRangeMustBeThisWS);
            var newScenario = new ScenarioData(_worksheet, name, comment, locked, hidden);

            var newValues = CreateScenarioValues(changingCells, values, newScenario);

            _worksheet.InnerScenarios.ScenarioList.Add(newScenario);
            return new ScenarioImpl(newScenario, changingCells, newValues);
        }

        // [str1, str2, str3, str4]
        public static List<object> CreateScenarioValues(IRange range, List<object> values, ScenarioData scenario)
        {
            var valuesOfChangingCells = new List<object>();

            var orgValues = new List<object>();
            if (values != null)
                orgValues.AddRange(values);

            var index = 0;
            foreach (IRange rangeImpl in range.Areas)
            {
                if (values == null)
                {
                    orgValues.AddRange(ToList(scenario.SheetModel.GetValueArray(rangeImpl.Row,
                        rangeImpl.Column, rangeImpl.RowCount,
                        rangeImpl.ColumnCount, false)));
                }

                for (var i = rangeImpl.Row; i < rangeImpl.Row + rangeImpl.RowCount; i++)
                {
                    for (var j = rangeImpl.Column; j < rangeImpl.Column + rangeImpl.ColumnCount; j++)
                    {
                        // Each value goes through GetFormulaValue before it is stored on the cell
                        // and turned into the returned string.
                        var value = index < orgValues.Count ? orgValues[index++] : scenario.SheetModel.GetCellValue(i, j, false, true);
                        var value1 = ValueFromScenario(scenario, value);
                        var value2 = ValueToString(value1);
                        valuesOfChangingCells.Add(value2);

                        var cell = new ScenarioCell(scenario, i, j, value1);
                        scenario.CellItems.Add(cell);
                    }
                }
            }

            return valuesOfChangingCells;
        }

        public IEnumerator GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
                yield return this[i];
        }

        private static object ValueFromScenario(ScenarioData scenario, object value)
        {
            var calcEngine = scenario.SheetModel.Pivots;
            return calcEngine.GetFormulaValue(value, false, out string _, out bool _);
        }

        private static string ValueToString(object value)
        {
            if (value == null) return null;
            // Calculation errors become their error text. Any other value uses ToString, and null
            // stays null.
            return (value is CalcError error) ? ErrorText.ToText(error) : value.ToString();
        }

        /// <summary>
        /// Flattens row by row, which matches the cell order of the loops in CreateScenarioValues.
        /// </summary>
        private static List<object> ToList(object[,] array)
        {
            var list = new List<object>();
            int rowCount = array.GetLength(0);
            int columnCount = array.GetLength(1);
            for (int row = 0; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount; column++)
                {
                    list.Add(array[row, column]);
                }
            }
            return list;
        }
    }

    // SheetTab
    internal class SheetTabAdapter : ISheetTab
    {
        private IRangeHost worksheet;
        /// <summary>
        /// Looked up on each read, so the index reflects the current tab order.
        /// </summary>
        public int Index => worksheet.Workbook.SheetTabs.IndexOf(this.worksheet);
        public string Name => worksheet.Name;
        public SheetTabType SheetType {
            // Code 0 and any unlisted code give TableSheet; 1 gives GanttSheet and 3 gives
            // ReportSheet.
            get 
            {
                if (worksheet.sheetType == 0)
                    return SheetTabType.TableSheet;
                if (worksheet.sheetType == 1)
                    return SheetTabType.GanttSheet;
                if (worksheet.sheetType == 3)
                    return SheetTabType.ReportSheet;
                else
                    return SheetTabType.TableSheet;
            } 
        }

        public SheetTabAdapter(IRangeHost _worksheet) => this.worksheet = _worksheet;
    }
}
