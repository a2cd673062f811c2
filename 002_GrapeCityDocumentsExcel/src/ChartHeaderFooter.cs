namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The header and footer of a chart's print settings (c:headerFooter): the texts of odd, even
    /// and first pages (j oddHeader, k oddFooter, l evenHeader, m evenFooter, n firstHeader,
    /// o firstFooter; null when absent) and the flags p alignWithMargins (true unless the file says
    /// otherwise), q differentOddEven and r differentFirst.
    /// </summary>
    internal class HeaderFooter
    {
        /// <summary>oddHeader</summary>
        public string j;
        /// <summary>oddFooter</summary>
        public string k;
        /// <summary>evenHeader</summary>
        public string l;
        /// <summary>evenFooter</summary>
        public string m;
        /// <summary>firstHeader</summary>
        public string n;
        /// <summary>firstFooter</summary>
        public string o;
        /// <summary>alignWithMargins</summary>
        public bool p = true;
        /// <summary>differentOddEven</summary>
        public bool q;
        /// <summary>differentFirst</summary>
        public bool r;
    }
}
