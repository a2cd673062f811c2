namespace GrapeCity.Documents.Excel.AutoIo
{
    /// <summary>
    /// A JSON value of the colour parts that is a number with a fraction or a text (a colour
    /// channel, a percentage): the number (c) is written first, then the text (d); null when
    /// neither is set. ElementModel is the same for whole numbers.
    /// </summary>
    internal class ElementModelAlt
    {
        public double? c;

        public string d;
    }
}
