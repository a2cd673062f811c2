namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The names the PDF and image exports give a view model item (PdfExporter.cs): its items (i,
    /// Children), its place in its parent (j, Left; k, Top), its size (l, Width; m, Height) and its
    /// drawing list (a, Build).
    /// </summary>
    internal abstract partial class ViewModelItem
    {
        public ViewModelItemList i => this.Children;

        public double j
        {
            get { return this.Left; }
            set { this.Left = value; }
        }

        public double k
        {
            get { return this.Top; }
            set { this.Top = value; }
        }

        public double l
        {
            get { return this.Width; }
            set { this.Width = value; }
        }

        public double m
        {
            get { return this.Height; }
            set { this.Height = value; }
        }

        public RichTextNode a()
        {
            return this.Build();
        }
    }
}
