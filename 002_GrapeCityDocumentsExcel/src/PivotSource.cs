using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The pivot table a pivot chart shows (c:pivotSource): its name (d, Name, as
    /// "[file]Sheet!PivotTable"), the pivot format it uses (e, fmtId) and its extensions (f).
    /// </summary>
    internal class PivotSource
    {
        public string d;
        public DataPointIndex e;
        public List<ExtensionModel> f;

        public string Name
        {
            get { return d; }
            set { d = value; }
        }
    }
}
