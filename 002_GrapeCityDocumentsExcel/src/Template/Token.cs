namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A piece of template text between two positions of its source; ToString gives its text.
    /// </summary>
    internal abstract class Token
    {
        private readonly int start;
        private readonly int end;

        protected Token(int start, int end)
        {
            this.start = start;
            this.end = end;
        }

        public int Start
        {
            get { return this.start; }
        }

        public int End
        {
            get { return this.end; }
        }
    }
}
