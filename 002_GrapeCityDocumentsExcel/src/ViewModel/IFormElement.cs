using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal interface IFormElement : ICellRenderer
    {
        /// <summary>
        /// Scale is settable; ApplyLayout takes a ColorConverter.
        /// </summary>
        double Scale { get; set; }

        void ApplyStyle(RenderItem item);

        void ApplyLayout(ColorConverter converter);
    }
}
