namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A shape's hyperlink (a:hlinkClick of its cNvPr) under the letters the shape reads and writes
    /// it by: o the target (an address, with "#" and the location in the document when it has one),
    /// r the tip shown over it, v the text it shows.
    /// </summary>
    internal partial class Hyperlink2
    {
        public string o { get => this.Target; set => this.Target = value; }

        public string r { get => this.ScreenTip; set => this.ScreenTip = value; }

        public string v { get => this.TextToDisplay; set => this.TextToDisplay = value; }
    }
}
