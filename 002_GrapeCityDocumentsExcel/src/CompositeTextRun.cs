using System;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An implementation of <see cref="ITextRun"/>.
    /// Represents several text runs as one.
    /// </summary>
    internal class CompositeTextRun : ITextRun
    {
        /// <summary>
        /// The list is held as given. Later changes to it show up in Font and Text.
        /// </summary>
        private readonly List<ITextRun> runs;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeTextRun"/> class.
        /// </summary>
        /// <exclude/>
        public CompositeTextRun(List<ITextRun> runs)
        {
            this.runs = runs;
        }

        /// <summary>
        /// Gets the fonts of all runs as one font.
        /// </summary>
        public IFont Font
        {
            get
            {
                // Builds a new FontGroup on each read. The fonts it holds come from the runs, so
                // setting values on the group goes through each run's Font.
                List<IFont> list = new List<IFont>();

                foreach (ITextRun run in this.runs)
                {
                    list.Add(run.Font);
                }

                return new FontGroup(list);
            }
        }

        /// <summary>
        /// Gets the joined text of all runs. Setting it is not supported.
        /// </summary>
        public string Text
        {
            get
            {
                // Joins the texts in list order with no separator. An empty list gives an empty
                // string.
                StringBuilder stringBuilder = new StringBuilder();

                foreach (ITextRun run in this.runs)
                {
                    stringBuilder.Append(run.Text);
                }

                return stringBuilder.ToString();
            }
            set
            {
                // The text can only be read. Every member that would edit the text throws this
                // same exception.
                throw new InvalidOperationException(Resources.LocalizedMessages.ExceptionDataCanNotOperateOnMultipleRuns);
            }
        }

        /// <summary>
        /// Returns the specified character range.
        /// </summary>
        /// <param name="start">The start character position of the range.</param>
        /// <param name="length">The length of the range.</param>
        public ITextRun Substring(int start, int length)
        {
            throw new InvalidOperationException(Resources.LocalizedMessages.ExceptionDataCanNotOperateOnMultipleRuns);
        }

        /// <summary>
        /// Deletes this shape text.
        /// </summary>
        public void Delete()
        {
            throw new InvalidOperationException(Resources.LocalizedMessages.ExceptionDataCanNotOperateOnMultipleRuns);
        }

        /// <summary>
        /// Inserts text after this shape text.
        /// </summary>
        /// <param name="text">The text to insert after this shape text.</param>
        public ITextRun InsertAfter(string text)
        {
            throw new InvalidOperationException(Resources.LocalizedMessages.ExceptionDataCanNotOperateOnMultipleRuns);
        }

        /// <summary>
        /// Inserts a new shape text before this character text.
        /// </summary>
        /// <param name="text">The text to insert before character text.</param>
        public ITextRun InsertBefore(string text)
        {
            throw new InvalidOperationException(Resources.LocalizedMessages.ExceptionDataCanNotOperateOnMultipleRuns);
        }
    }
}
