using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The fonts of one half (major or minor) of a theme's font scheme: the Latin (nim), East
    /// Asian (nin) and complex-script (nio) typefaces and the supplemental fonts by script (nip).
    /// The theme reader sets them by one set of names, the font scheme writer reads them by another;
    /// they are the same fields.
    /// </summary>
    internal class FontSchemeFonts
    {
        public EastAsianFont nim = new EastAsianFont();

        public EastAsianFont nin;

        public EastAsianFont nio;

        public List<ScriptFont> nip;

        public EastAsianFont LatinFont { get => nim; set => nim = value; }

        public EastAsianFont Latin { get => nim; set => nim = value; }

        public EastAsianFont EastAsianFont { get => nin; set => nin = value; }

        public EastAsianFont EastAsian { get => nin; set => nin = value; }

        public EastAsianFont ComplexScriptFont { get => nio; set => nio = value; }

        public EastAsianFont ComplexScript { get => nio; set => nio = value; }

        public List<ScriptFont> SupplementalFont { get => nip; set => nip = value; }

        public List<ScriptFont> Fonts { get => nip; set => nip = value; }
    }

    /// <summary>
    /// A theme's format scheme lists (a:fmtScheme): the fill, line and background fill styles, as
    /// read from the theme in document order. Shapes refer to them by 1-based index (fillRef,
    /// lnRef; background fills from 1001 on).
    /// </summary>
    internal class FormatStyleList
    {
        public List<object> FillStyleLst = new List<object>();

        public List<object> LineStyleLst = new List<object>();

        public List<object> BgFillStyleLst = new List<object>();

        public List<object> FillStyles => FillStyleLst;

        public List<object> LineStyles => LineStyleLst;

        public List<object> BackgroundFillStyles => BgFillStyleLst;
    }
}
