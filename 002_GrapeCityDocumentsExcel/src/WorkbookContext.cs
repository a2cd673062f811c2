namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's style, theme and number format host: what SpreadsheetDocument.Events gives.
    /// sr is the workbook's style sheet (cell formats, fonts, fills, borders, number formats and
    /// named styles; the style writer and the sheets name it Model and StyleModel), WorkbookTheme the theme
    /// (Theme gives its Theme2), NumberFormats the cache of parsed number formats, and IsProtected the document's
    /// protection flag (IWorkbookDocument.IsProtected3). The *NamedStyle* methods are the named-style
    /// operations the document passes on (GetProperty, SetProperty, RemoveProperty, ...), the
    /// resolution of a stored colour (GetColorValue), the culture refresh (RefreshCulture) and the load bracket
    /// (BeginLoad/EndLoad) in which that refresh waits.
    /// </summary>
    internal class WorkbookContext
    {
        private readonly SpreadsheetDocument document;
        private int suspendCount;
        private bool cultureChanged;

        public bool IsProtected;
        public StyleSheet sr;
        public WorkbookTheme WorkbookTheme;
        public NumberFormatCache NumberFormats = new NumberFormatCache();

        public WorkbookContext(SpreadsheetDocument document)
        {
            this.document = document;
            this.sr = new StyleSheet(document, true);
            this.WorkbookTheme = new WorkbookTheme();
        }

        /// <summary>The workbook whose styles and formats this is (what the view model's Book.Workbook reads).</summary>
        public SpreadsheetDocument Workbook
        {
            get { return this.document; }
        }

        public StyleSheet Model
        {
            get { return this.sr; }
        }

        public StyleSheet StyleModel
        {
            get { return this.sr; }
        }

        public Theme2 Theme
        {
            get { return this.WorkbookTheme.ThemeStore; }
        }

        /// <summary>The host under the names the sheets (Document.NamedStyles) and the feature bag loader (Settings.FeatureBags) use.</summary>
        public WorkbookContext Document
        {
            get { return this; }
        }

        public WorkbookContext Settings
        {
            get { return this; }
        }

        /// <summary>The workbook's table and named style table (the style sheet's NameTable).</summary>
        public INamedStyles NamedStyles
        {
            get { return this.sr.NameTable; }
        }

        /// <summary>The feature property bags (the style sheet's RangeTable, which the bag writer writes).</summary>
        public ControlTypeMapper FeatureBags
        {
            get { return this.sr.RangeTable; }
            set { this.sr.RangeTable = value; }
        }

        /// <summary>
        /// Applies the document's culture to the theme. Between BeginLoad and EndLoad (a load under way) the
        /// refresh waits and runs once when the outermost EndLoad closes.
        /// </summary>
        public void RefreshCulture()
        {
            if (this.suspendCount > 0)
            {
                this.cultureChanged = true;
                return;
            }
            this.WorkbookTheme.ApplyCulture(this.document.Culture);
        }

        public void BeginLoad()
        {
            this.suspendCount++;
        }

        public void EndLoad()
        {
            if (this.suspendCount > 0 && --this.suspendCount == 0 && this.cultureChanged)
            {
                this.cultureChanged = false;
                this.RefreshCulture();
            }
        }

        /// <summary>The number of visible named styles.</summary>
        public int CountNamedStyles()
        {
            return this.sr.CountVisible();
        }

        public void SetNamedStyle(string name, CellFormatState style)
        {
            this.sr.SetNamedValue(name, style);
        }

        /// <summary>Removes (custom) or hides (built-in) the named style; false when none is visible under the name.</summary>
        public bool RemoveNamedStyle(string name)
        {
            return this.sr.HasName(name);
        }

        public CellFormatState GetNamedStyle(string name)
        {
            return this.sr.GetNamedValue(name);
        }

        public CellFormatState GetNamedStyleAt(int index)
        {
            return this.sr.GetNamedValue(index);
        }

        /// <summary>The name of the visible named style at index, or null.</summary>
        public string GetNamedStyleName(int index)
        {
            CellFormatState style = this.sr.GetNamedValue(index);
            return style == null ? null : style.FormatCodeText;
        }

        public bool HasNamedStyle(string name)
        {
            return this.sr.GetNamedValue(name) != null;
        }

        /// <summary>Adds a new named style; false when its name or id is taken.</summary>
        public bool AddNamedStyle(CellFormatState style)
        {
            return this.sr.ContainsValue(style);
        }

        /// <summary>
        /// The colour a stored colour stands for: RGB as it is, indexed and automatic colours from
        /// the style sheet's palette (automatic is the system foreground, entry 64), theme colours
        /// from the theme; each with its tint.
        /// </summary>
        public ColorValue GetColorValue(ThemeColor2 color)
        {
            switch (color.Kind)
            {
                case ColorKind.RGB:
                    return ColorValue.FromArgb(color.Value).ApplyTint(color.Tint);
                case ColorKind.Index:
                    return this.sr.ConvertUnits(color.Value, color.Tint);
                case ColorKind.Auto:
                    return this.sr.ConvertUnits(64, color.Tint);
                case ColorKind.Theme:
                    return this.WorkbookTheme.GetThemeColor((ThemeColor)color.Value, color.Tint);
                default:
                    return ColorValue.Empty;
            }
        }

        /// <summary>GetColorValue as the sheets' colour type (the frozen line colour).</summary>
        public System.Drawing.Color ResolveColor(ThemeColor2 color)
        {
            return (System.Drawing.Color)this.GetColorValue(color);
        }

        /// <summary>Removes the lines of the border sides from a format (a display format's edges that a neighbour draws).</summary>
        public void ClearBorderSides(BorderSides sides, CellFormat4 format)
        {
            this.sr.ClearBorderEdges(sides, format);
        }

        /// <summary>A new cell format store of the sheet (Worksheet2.Charts).</summary>
        public IWorksheetOperations CreateFormatStore(Worksheet2 sheet)
        {
            return new SheetFormatStore(sheet);
        }

        /// <summary>Clears the border sides of the differential format at index (a sheet style target's ClearEdges).</summary>
        public void ClearBorderSides(BorderSides sides, int index)
        {
            this.sr.ClearRowBorders(sides, index);
        }
    }

    /// <summary>
    /// The document's context as SpreadsheetDocument creates it; the style sheet's copy of formats
    /// between workbooks reads the target's style sheet as j.
    /// </summary>
    internal class StyleSourceHost : WorkbookContext
    {
        public StyleSourceHost(SpreadsheetDocument document) : base(document)
        {
        }

        public StyleSheet j
        {
            get { return this.sr; }
        }
    }

    /// <summary>
    /// The workbook's theme (WorkbookContext.ss): the loaded theme part (ThemeStore, vh) or, until
    /// one is loaded, the built-in Office theme; theme colours come from its colour scheme.
    /// </summary>
    internal class WorkbookTheme : IThemeColorSource
    {
        private Theme2 theme;

        public Theme2 ThemeStore
        {
            get
            {
                if (this.theme == null)
                {
                    this.theme = BuiltinThemes.Get(ThemeName.OfficeTheme).CloneWithOwnColors();
                }
                return this.theme;
            }
            set { this.theme = value; }
        }

        public Theme2 vh
        {
            get { return this.ThemeStore; }
            set { this.ThemeStore = value; }
        }

        public ColorValue GetThemeColor(ThemeColor color, double tint)
        {
            return this.ThemeStore.m[color].ApplyTint(tint);
        }

        /// <summary>
        /// A theme that came with the document stays; otherwise the built-in theme is taken again,
        /// so its culture-dependent font names follow the new culture.
        /// </summary>
        public void ApplyCulture(FormatContext culture)
        {
            if (this.theme == null || this.theme.p)
            {
                this.theme = BuiltinThemes.Get(ThemeName.OfficeTheme).CloneWithOwnColors();
            }
        }

        public void aqc(FormatContext culture)
        {
            this.ApplyCulture(culture);
        }
    }
}
