/*
 * Plain data holder for a span given by Start and Length, plus a CellRange5 style, a label and an
 * arbitrary tag object. Every property just reads or writes its backing field with no checks.
 */
namespace GrapeCity.Documents.Excel
{
    internal class CellInfo2
    {
        /// <summary>
        /// No rule ties Start and Length together; negative or overlapping values are stored as
        /// given.
        /// </summary>
        private int start;
        private int length;
        private CellRange5 style;
        private string label;
        private object tag;
        public int Start
        {
            get
            {
                return start;
            }
            set
            {
                start = value;
            }
        }

        public int Length
        {
            get
            {
                return length;
            }
            set
            {
                length = value;
            }
        }

        public CellRange5 Style
        {
            get
            {
                return style;
            }
            set
            {
                style = value;
            }
        }

        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
            }
        }

        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }
    }
}
