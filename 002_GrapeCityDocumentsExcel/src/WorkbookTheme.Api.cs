namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A workbook's theme as the public workbook hands it out (Workbook.Theme): the theme model
    /// (Theme2) it stands for, whether it is a built-in one, and the workbook it is attached to (i,
    /// null for a theme no workbook took). d() is a copy of it (a built-in theme is copied before a
    /// workbook takes it, so the built-in one stays as it is).
    /// </summary>
    internal sealed class Theme : ITheme
    {
        public Theme(Theme2 model)
        {
            this.Model = model;
        }

        public Theme2 Model { get; }

        public Workbook i;

        public bool IsBuiltIn
        {
            get { return this.Model.IsBuiltIn; }
            set { this.Model.IsBuiltIn = value; }
        }

        public Theme d()
        {
            return new Theme(this.Model.CloneWithOwnColors());
        }
    }

    /// <summary>
    /// The theme access of a public workbook (Workbook.ThemeAccess): GetTheme the current theme (the
    /// document's theme model, one Theme for it until the model changes), SetTheme a theme taken (its
    /// model becomes the document's theme), Reload the theme read again from the document (after the
    /// document was replaced by an open).
    /// </summary>
    internal sealed class WorkbookThemeAccess : IThemeAccess
    {
        private readonly Workbook workbook;
        private Theme current;

        public WorkbookThemeAccess(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public ITheme GetTheme()
        {
            Theme2 model = this.workbook.Model.Events.WorkbookTheme.vh;
            if (this.current == null || this.current.Model != model)
            {
                this.current = new Theme(model) { i = this.workbook };
            }
            return this.current;
        }

        public void SetTheme(ITheme theme)
        {
            Theme taken = (Theme)theme;
            this.workbook.Model.Events.WorkbookTheme.vh = taken.Model;
            this.current = taken;
        }

        public void Reload()
        {
            this.current = null;
        }
    }
}
