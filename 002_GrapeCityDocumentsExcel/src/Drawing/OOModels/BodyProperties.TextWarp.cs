namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal partial class BodyProperties
    {
        /// <summary>prstTxWarp: the preset the text is warped by, as the chart part reader reads it and the drawing part writer writes it.</summary>
        public PresetWarpGeometry PrstTxWarp { get; set; }
    }
}
