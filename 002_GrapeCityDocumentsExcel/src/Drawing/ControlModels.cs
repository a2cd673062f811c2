// The shapes and the form controls name an anchor's client data ControlOptions (its lock flags).
global using ControlOptions = GrapeCity.Documents.Excel.Drawing.OOModels.ClientData;

using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// One corner of a control's cell anchor as the control shape keeps it: a cell index and the
    /// offset into that cell in points (FormControlImporter turns the offsets into EMUs).
    /// </summary>
    internal class InsetValues
    {
        /// <summary>row</summary>
        public int e;
        /// <summary>offset into the row</summary>
        public double f;
        /// <summary>column</summary>
        public int g;
        /// <summary>offset into the column</summary>
        public double h;
    }

    /// <summary>
    /// The legacy settings of a form control shape: its stored properties, its cell anchor (from
    /// and to), the fill and line it takes its colours from, and whether it prints.
    /// </summary>
    internal class ControlDefinition
    {
        public ControlProperties2 e;
        /// <summary>the cell anchor: c from, d to</summary>
        public LineFillColors f;
        /// <summary>the fill and line sources</summary>
        public ControlTextSource g;
        /// <summary>prints with the sheet</summary>
        public bool? h;
    }

    /// <summary>
    /// The stored properties of a legacy form control shape as text, as the control shape keeps
    /// them and the importer parses them into the control state and its client data.
    /// </summary>
    internal class ControlProperties2
    {
        /// <summary>object type</summary>
        public string t;
        /// <summary>selection type</summary>
        public string u;
        /// <summary>dx</summary>
        public string v;
        /// <summary>linked cell</summary>
        public string w;
        /// <summary>list fill range</summary>
        public string x;
        /// <summary>min</summary>
        public string y;
        /// <summary>max</summary>
        public string z;
        /// <summary>inc</summary>
        public string aa;
        /// <summary>sel</summary>
        public string ab;
        /// <summary>selected items (multiSel)</summary>
        public string ac;
        /// <summary>page</summary>
        public string ad;
        /// <summary>drop lines</summary>
        public string ae;
        /// <summary>macro</summary>
        public string af;
        /// <summary>val</summary>
        public string ag;
        /// <summary>horizontal</summary>
        public string ah;
        /// <summary>checked</summary>
        public string ai;
        /// <summary>no 3-D shading (lists)</summary>
        public string aj;
        /// <summary>no 3-D shading</summary>
        public string ak;
        /// <summary>colored</summary>
        public string al;
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The client data of an anchor (xdr:clientData): the shape locks with the sheet (c,
    /// fLocksWithSheet) and prints with it (d, fPrintsWithSheet; the shape keeps it as
    /// IsTextLocked, a form control as PrintObject, the JSON form as canPrint).
    /// </summary>
    internal class ClientData
    {
        /// <summary>fLocksWithSheet</summary>
        public bool c = true;
        /// <summary>fPrintsWithSheet</summary>
        public bool d = true;
    }

    /// <summary>The fill and the line a control's colours come from.</summary>
    internal class ControlTextSource
    {
        public FillSource c;
        public LineSource d;
    }

    /// <summary>
    /// The line a control draws with: its weight in points, its colour and the flag that turns
    /// it off (1 or more).
    /// </summary>
    internal class LineSource
    {
        /// <summary>weight</summary>
        public double? h;
        /// <summary>colour</summary>
        public string i;
        /// <summary>no line</summary>
        public double? j;
    }
}
