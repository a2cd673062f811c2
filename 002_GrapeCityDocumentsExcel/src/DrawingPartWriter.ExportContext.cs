using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// What the drawing part writer wrote for a package, for its content types and for the names
        /// of the parts still to come: the drawing parts (f), the chart parts (g), the chart style
        /// (h) and chart colour style (i) parts and the chart drawings (j, user shapes), each by its
        /// path. The next drawing is drawing{k}.xml, counting the sheet drawings and the chart
        /// drawings that share xl/drawings; the next chart (or chartex) is chart{l}.xml.
        /// </summary>
        internal class ExportContext
        {
            public List<string> f = new List<string>();
            public List<string> g = new List<string>();
            public List<string> h = new List<string>();
            public List<string> i = new List<string>();
            public List<string> j = new List<string>();

            public int k
            {
                get { return this.f.Count + this.j.Count + 1; }
            }

            public int l
            {
                get { return this.g.Count + 1; }
            }
        }
    }
}
