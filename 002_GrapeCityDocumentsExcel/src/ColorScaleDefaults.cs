namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The colours a new colour scale starts with, as ARGB hex text: red at the minimum of a
    /// three-colour scale (iyj), yellow at the middle of a three-colour scale and the minimum of a
    /// two-colour one (iym), green at the maximum (iyp).
    /// </summary>
    internal static class ColorScaleDefaults
    {
        public const string iyj = "FFF8696B";

        public const string iym = "FFFFEB84";

        public const string iyp = "FF63BE7B";
    }
}
