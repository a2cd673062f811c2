namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The attributes and children of a DrawingML hyperlink (a:hlinkClick, a:hlinkHover) that the
    /// chart part reader (ChartXmlReader.ReadHyperlink) keeps beside the target, tip and id: the
    /// action (p), the target frame (q), whether the link goes into the history (s), whether the
    /// click highlights (t), whether it ends a playing sound (u), its sound (l, snd) and its
    /// extensions (m, extLst).
    /// </summary>
    internal partial class Hyperlink2
    {
        public string p;

        public string q;

        public bool s;

        public bool t;

        public bool u;

        public Drawing.OOModels.NamedEmbedding l;

        public Drawing.OOModels.ExtensionList m;
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal partial class AxisStyle
    {
        /// <summary>effectDag: the shape's effect container, as the chart part reader reads it.</summary>
        public EffectContainer aa;
    }
}
