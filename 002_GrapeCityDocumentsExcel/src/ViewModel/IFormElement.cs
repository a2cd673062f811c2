using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal interface IFormElement : ICellRenderer
    {
        /// <summary>
        /// Scale is settable; ApplyLayout takes a ColorValue.
        /// </summary>
        double Scale { get; set; }

        void ApplyStyle(RenderItem item);

        void ApplyLayout(ColorValue converter);
    }
}
