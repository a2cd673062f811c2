/*
 * Holds eight integer bounds, for title and tail rows and columns, plus one IRange, as a plain
 * mutable settings object; each property reads or writes its own backing field with no checks, so
 * any consistency between values rests on the callers.
 */
using System;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Core;

namespace GrapeCity.Documents.Excel
{
    public class RepeatSetting
    {
        /// <summary>
        /// Every bound field starts at -1, so a bound never assigned reads back as -1.
        /// </summary>
        private int _titleRowStart = -1;
        /// <summary>
        /// The setter accepts any int, including negatives or a start greater than TitleRowEnd.
        /// </summary>
        public int TitleRowStart
        {
            get { return _titleRowStart; }
            set { _titleRowStart = value; }
        }

        private int _titleRowEnd = -1;
        public int TitleRowEnd
        {
            get { return _titleRowEnd; }
            set { _titleRowEnd = value; }
        }

        /// <summary>
        /// Tail bounds are stored apart from title bounds; the code never compares them or checks
        /// that they overlap.
        /// </summary>
        private int _tailRowStart = -1;
        public int TailRowStart
        {
            get { return _tailRowStart; }
            set { _tailRowStart = value; }
        }

        private int _tailRowEnd = -1;
        public int TailRowEnd
        {
            get { return _tailRowEnd; }
            set { _tailRowEnd = value; }
        }

        private int _titleColumnStart = -1;
        public int TitleColumnStart
        {
            get { return _titleColumnStart; }
            set { _titleColumnStart = value; }
        }

        private int _titleColumnEnd = -1;
        public int TitleColumnEnd
        {
            get { return _titleColumnEnd; }
            set { _titleColumnEnd = value; }
        }

        private int _tailColumnStart = -1;
        public int TailColumnStart
        {
            get { return _tailColumnStart; }
            set { _tailColumnStart = value; }
        }

        private int _tailColumnEnd = -1;
        public int TailColumnEnd
        {
            get { return _tailColumnEnd; }
            set { _tailColumnEnd = value; }
        }

        /// <summary>
        /// Null until assigned, and kept separate from the bound fields: setting it never updates
        /// them.
        /// </summary>
        private IRange _range;
        public IRange Range
        {
            get { return _range; }
            set { _range = value; }
        }
    }
}
