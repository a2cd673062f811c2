/*
 * Exposes one LegacyComment entry from a worksheet's CellComments store as a public comment. Text,
 * Visible and the JSON members reach past the entry to the note shape at the same row and column,
 * which is looked up through the sheet's shape collection on every access. Text is therefore kept
 * in two places: the entry's runs and the shape's text frame. Next, Previous and GetIndex move by
 * the entry's position in bl.g, and each step builds a new wrapper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    //Comment
    internal class ShapeComment : IComment, ICommentNote
    {
        private readonly LegacyCommentsSheet _nativeComments;
        private readonly WorksheetImpl _workSheetImp;
        private readonly LegacyComment _commentShape;

        public ShapeComment(WorksheetImpl workSheetImp, LegacyComment commentShape)
        {
            _workSheetImp = workSheetImp;
            _nativeComments = _workSheetImp.SheetDataAccess.CellComments;
            _commentShape = commentShape;
        }

        public CellRange5 Location => _commentShape.h;

        public string Author => _nativeComments.bl.e[_commentShape.i];

        public IRange AnchorCell => RangeFactory.CreateFromItem(_workSheetImp, Location, SelectionScope.Cell);

        public string Text
        {
            get { return Shape.TextFrame.TextRange.Text; }
            set
            {
                // Setting null, empty or the current text does nothing. Any other value replaces
                // all runs with a single run holding only the text, so per-run formatting is lost,
                // and the shape's text frame is updated to match.
                if (value == Text || value == null || value == "") return;
                _commentShape.l.Clear();
                _commentShape.l.Add(new FontRun { Text = value });
                ((TextFrame)Shape.TextFrame).e.Text = value;
            }
        }
        

        public bool Visible
        {
            get
            {
                return ((CommentShape2)((ShapeFormat)Shape).a).InitiallyVisible;
            }
            // The setter writes both InitiallyVisible and the shape's own Visible flag; the getter
            // reads only InitiallyVisible.
            set
            {
                ((CommentShape2)((ShapeFormat)Shape).a).InitiallyVisible = value;
                ((ShapeFormat)Shape).a.Visible = value;
            }
        }

        /// <summary>
        /// The shape is looked up by the entry's row and column on each call, with no cached
        /// reference.
        /// </summary>
        public IShape Shape => ((ShapeCollection2)_workSheetImp.Shapes).GetNoteShape(_commentShape.h.Row, _commentShape.h.Column);

        CellRange5 ICommentNote.CellPosition => _commentShape.h;

        string ICommentNote.Text
        {
            get => Text;
            set => Text = value;
        }

        IList<FontRun> ICommentNote.Runs
        {
            get => _commentShape.l;
            set => _commentShape.l = value;
        }

        public LegacyCommentsSheet SheetData => _nativeComments;

        public void Delete()
        {
            ((CommentCollection)_workSheetImp.Comments).RemoveComment(_commentShape.h);
        }

        public IComment Next()
        {
            var index = GetIndex();
            // Returns null for the last entry and when the entry is not found (-1); with 3
            // entries, index 2 has no next.
            if (index < 0 || index >= _nativeComments.bl.g.Count - 1)
            {
                return null;
            }

            return new ShapeComment(_workSheetImp, _nativeComments.bl.g[index + 1]);
        }

        public IComment Previous()
        {
            var index = GetIndex();
            // Returns null for the first entry and when the entry is not found.
            if (index <= 0)
            {
                return null;
            }

            return new ShapeComment(_workSheetImp, _nativeComments.bl.g[index - 1]);
        }

        public int GetIndex()
        {
            return _nativeComments.bl.g.IndexOf(_commentShape);
        }

        public void FromJson(string json)
        {
            // Seeds a 160 by 100 size and a location of x 10, y -18 before reading, so properties
            // missing from the JSON keep these values. The sheet's font scale collections are then
            // filled and passed into ApplyCommentProperties.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var reader = new JsonTokenReader(new StreamReader(stream));
                var item = new CommentRecord();
                item.Sheet = _workSheetImp.SheetDataAccess as Worksheet2;
                item.Height = 100;
                item.Width = 160;
                item.Location = new Dictionary<string, object>();
                item.Location.Add("x", 10);
                item.Location.Add("y", -18);
                CommentSerializer.ReadCommentProperties(reader, item);
                var firstSizes = new AnchorCollection<double>();
                var secondSizes = new AnchorCollection<double>();
                StyleConverter3.ApplyChartFontScale(_workSheetImp.SheetDataAccess as Worksheet2, firstSizes, secondSizes);
                CommentSerializer.ApplyCommentProperties(this, item, firstSizes, secondSizes);
            }
        }

        public string ToJson()
        {
            var writer = JsonWriterFactory.CreateStringWriter();
            var firstSizes = new AnchorCollection<double>();
            var secondSizes = new AnchorCollection<double>();
            StyleConverter3.ApplyChartFontScale(_workSheetImp.SheetDataAccess as Worksheet2, firstSizes, secondSizes);
            // Uses the same scale setup as FromJson and also writes the shape's z-order position.
            CommentSerializer.WriteComment((CommentShape2)((ShapeFormat)Shape).a, writer, secondSizes, firstSizes, Shape.ZOrderPosition);
            return writer.ToString();
        }
    }
}
