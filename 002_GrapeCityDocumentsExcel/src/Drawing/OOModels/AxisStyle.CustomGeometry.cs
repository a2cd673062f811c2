namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal partial class AxisStyle
    {
        /// <summary>custGeom: the shape's own geometry (the chart part reader fills it; the shape view tests it).</summary>
        public CustomGeometry r;
    }
}
