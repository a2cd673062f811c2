namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The text frame of a shape: its text and the margins around it, in points.</summary>
    public interface ITextFrame
    {
        ITextRange TextRange { get; }

        float MarginLeft { get; set; }

        float MarginTop { get; set; }

        float MarginRight { get; set; }

        float MarginBottom { get; set; }
    }
}
