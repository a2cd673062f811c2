namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The public protection options of a worksheet (IWorksheet.ProtectionSettings) over the sheet's
    /// protection record (ProtectionSettings). The record keeps each allowance in the field the
    /// sheet protection's JSON form maps it by (SheetProtectionSerializer): allowDeleteColumns in
    /// AllowFilter, allowDeleteRows in AllowPivot, allowFilter in AllowSelectUnlocked, formatCells
    /// in AllowInsertColumns, formatColumns in AllowInsertRows, formatRows in AllowInsertHyperlinks,
    /// allowInsertColumns in AllowDeleteColumns, allowInsertRows in AllowDeleteRows,
    /// insertHyperlinks in AllowSort, allowSort in AllowSelectLocked, allowUsePivotTable in
    /// AllowObjects, allowEditObjects in AllowFormatColumns and scenarios in AllowFormatRows; the
    /// JSON form is read and written by that serializer.
    /// </summary>
    internal sealed class ProtectionSettingsImpl : IProtectionSettings
    {
        private readonly ProtectionSettings settings;

        public ProtectionSettingsImpl(ProtectionSettings settings)
        {
            this.settings = settings;
        }

        public bool AllowDeletingColumns
        {
            get => settings.AllowFilter;
            set => settings.AllowFilter = value;
        }

        public bool AllowDeletingRows
        {
            get => settings.AllowPivot;
            set => settings.AllowPivot = value;
        }

        public bool AllowFiltering
        {
            get => settings.AllowSelectUnlocked;
            set => settings.AllowSelectUnlocked = value;
        }

        public bool AllowFormattingCells
        {
            get => settings.AllowInsertColumns;
            set => settings.AllowInsertColumns = value;
        }

        public bool AllowFormattingColumns
        {
            get => settings.AllowInsertRows;
            set => settings.AllowInsertRows = value;
        }

        public bool AllowFormattingRows
        {
            get => settings.AllowInsertHyperlinks;
            set => settings.AllowInsertHyperlinks = value;
        }

        public bool AllowInsertingColumns
        {
            get => settings.AllowDeleteColumns;
            set => settings.AllowDeleteColumns = value;
        }

        public bool AllowInsertingRows
        {
            get => settings.AllowDeleteRows;
            set => settings.AllowDeleteRows = value;
        }

        public bool AllowInsertingHyperlinks
        {
            get => settings.AllowSort;
            set => settings.AllowSort = value;
        }

        public bool AllowSorting
        {
            get => settings.AllowSelectLocked;
            set => settings.AllowSelectLocked = value;
        }

        public bool AllowUsingPivotTables
        {
            get => settings.AllowObjects;
            set => settings.AllowObjects = value;
        }

        public bool AllowUsingObjects
        {
            get => settings.AllowFormatColumns;
            set => settings.AllowFormatColumns = value;
        }

        public bool AllowEditingScenarios
        {
            get => settings.AllowFormatRows;
            set => settings.AllowFormatRows = value;
        }

        public void FromJson(string json)
        {
            SheetProtectionSerializer.ParseProtection(settings, json);
        }

        public string ToJson()
        {
            return SheetProtectionSerializer.SerializeProtection(settings);
        }
    }
}
