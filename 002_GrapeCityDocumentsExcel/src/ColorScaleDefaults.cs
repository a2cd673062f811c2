namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The colours a new colour scale starts with, as ARGB hex text: red at the minimum of a
    /// three-colour scale, yellow at the middle of a three-colour scale and the minimum of a
    /// two-colour one, green at the maximum.
    /// </summary>
    internal static class ColorScaleDefaults
    {
        public const string Red = "FFF8696B";

        public const string Yellow = "FFFFEB84";

        public const string Green = "FF63BE7B";
    }
}
