namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The _xHHHH_ escapes of the workbook parts' text (AutoIo.ColorConverter) under the names the
    /// XML readers and writers call: Escape escapes a text for writing, b and Decode turn the escapes
    /// of a text read back into characters.
    /// </summary>
    internal static class TextDecoder
    {
        public static string Escape(string text)
        {
            return AutoIo.ColorConverter.b(text);
        }

        public static string b(string text)
        {
            return AutoIo.ColorConverter.Decode(text);
        }

        public static string Decode(string text)
        {
            return AutoIo.ColorConverter.Decode(text);
        }
    }
}
