namespace GrapeCity.Documents.Excel.PDF
{
    internal abstract partial class ViewModelRenderer
    {
        /// <summary>The renderer measures text as it draws it on PDF pages.</summary>
        public RenderTarget Graphics
        {
            get { return RenderTarget.Pdf; }
        }
    }
}
