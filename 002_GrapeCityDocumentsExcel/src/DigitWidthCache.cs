namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The widths of a digit of the workbook's default font that the style sheet has measured:
    /// the font they belong to (a name, b size, c bold, d italic; another font discards them) and
    /// the widths by target (e pixel digit width, f pixel font width, g and h the same for the
    /// other targets), zero while not measured.
    /// </summary>
    internal sealed class DigitWidthCache
    {
        public string a;

        public double b;

        public bool c;

        public bool d;

        public double e;

        public double f;

        public double g;

        public double h;

        public override string ToString()
        {
            return $"{a} {b}{(c ? " bold" : string.Empty)}{(d ? " italic" : string.Empty)}";
        }
    }
}
