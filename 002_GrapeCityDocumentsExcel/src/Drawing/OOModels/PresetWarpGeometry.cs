namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>A preset text warp (a:prstTxWarp): its preset (d, prst, kept as the file's text) and its adjust values (c, avLst).</summary>
    internal class PresetWarpGeometry
    {
        public string d;
        public GuideList c;
    }
}
