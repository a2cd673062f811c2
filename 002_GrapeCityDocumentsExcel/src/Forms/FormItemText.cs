/*
 * Wraps a Text string; strings are immutable, so the memberwise Clone stands fully apart from the
 * source.
 */
namespace GrapeCity.Documents.Excel.Forms
{
    internal partial class FormItemText
    {
        public string Text { get; set; }

        public FormItemText Clone()
        {
            var item = (FormItemText)MemberwiseClone();
            return item;
        }
    }
}
