namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook part's records under the letters the workbook part reader and writer
    /// (WorkbookLoader, WorkbookWriter) use for their attributes; each letter is the named field
    /// it stands for (the fields' order and defaults follow the schema's attribute order).
    /// </summary>
    internal static class WorkbookPartNames
    {
        /// <summary>workbookPr: the workbook's properties.</summary>
        extension(ViewOptions3 properties)
        {
            /// <summary>date1904</summary>
            public bool b { get => properties.Date1904; set => properties.Date1904 = value; }

            /// <summary>showObjects</summary>
            public ShapeSelection c { get => properties.Selection; set => properties.Selection = value; }

            /// <summary>showBorderUnselectedTables</summary>
            public bool d { get => properties.ShowBorderUnselectedTables; set => properties.ShowBorderUnselectedTables = value; }

            /// <summary>filterPrivacy</summary>
            public bool e { get => properties.FilterPrivacy; set => properties.FilterPrivacy = value; }

            /// <summary>promptedSolutions</summary>
            public bool f { get => properties.PromptedSolutions; set => properties.PromptedSolutions = value; }

            /// <summary>showInkAnnotation</summary>
            public bool g { get => properties.ShowInkAnnotation; set => properties.ShowInkAnnotation = value; }

            /// <summary>backupFile</summary>
            public bool h { get => properties.BackupFile; set => properties.BackupFile = value; }

            /// <summary>saveExternalLinkValues</summary>
            public bool i { get => properties.SaveExternalLinkValues; set => properties.SaveExternalLinkValues = value; }

            /// <summary>updateLinks</summary>
            public ResizeMode j { get => properties.Resize; set => properties.Resize = value; }

            /// <summary>codeName</summary>
            public string k { get => properties.Setting; set => properties.Setting = value; }

            /// <summary>hidePivotFieldList</summary>
            public bool l { get => properties.HidePivotFieldList; set => properties.HidePivotFieldList = value; }

            /// <summary>showPivotChartFilter</summary>
            public bool m { get => properties.ShowPivotChartFilter; set => properties.ShowPivotChartFilter = value; }

            /// <summary>allowRefreshQuery</summary>
            public bool n { get => properties.AllowRefreshQuery; set => properties.AllowRefreshQuery = value; }

            /// <summary>publishItems</summary>
            public bool o { get => properties.PublishItems; set => properties.PublishItems = value; }

            /// <summary>checkCompatibility</summary>
            public bool p { get => properties.CheckCompatibility; set => properties.CheckCompatibility = value; }

            /// <summary>autoCompressPictures</summary>
            public bool q { get => properties.AutoCompressPictures; set => properties.AutoCompressPictures = value; }

            /// <summary>refreshAllConnections</summary>
            public bool r { get => properties.RefreshAllConnections; set => properties.RefreshAllConnections = value; }

            /// <summary>defaultThemeVersion (-1 when not given)</summary>
            public int s { get => properties.Index; set => properties.Index = value; }
        }

        /// <summary>workbookProtection: the workbook's password and locks.</summary>
        extension(PasswordProtection protection)
        {
            /// <summary>workbookPassword (the legacy hash)</summary>
            public string noz { get => protection.LegacyHash; set => protection.LegacyHash = value; }

            /// <summary>lockStructure</summary>
            public bool d { get => protection.LockStructure; set => protection.LockStructure = value; }

            /// <summary>lockWindows</summary>
            public bool e { get => protection.LockWindows; set => protection.LockWindows = value; }

            /// <summary>workbookSpinCount</summary>
            public int f { get => protection.SpinCount; set => protection.SpinCount = value; }

            /// <summary>workbookHashValue</summary>
            public string g { get => protection.HashValue; set => protection.HashValue = value; }

            /// <summary>workbookSaltValue</summary>
            public string h { get => protection.SaltValue; set => protection.SaltValue = value; }

            /// <summary>whether a password (legacy or hashed) protects the workbook</summary>
            public bool i { get => protection.HasPassword; set => protection.HasPassword = value; }

            /// <summary>workbookAlgorithmName</summary>
            public string j { get => protection.AlgorithmName; set => protection.AlgorithmName = value; }

            /// <summary>nothing is set: the writer leaves workbookProtection out</summary>
            public bool k => protection.IsUnprotected;
        }

        /// <summary>fileVersion: the application that saved the workbook.</summary>
        extension(ApplicationInfo version)
        {
            /// <summary>lastEdited</summary>
            public int b { get => version.Value1; set => version.Value1 = value; }

            /// <summary>lowestEdited</summary>
            public int c { get => version.Value2; set => version.Value2 = value; }

            /// <summary>rupBuild</summary>
            public string d { get => version.Title; set => version.Title = value; }

            /// <summary>codeName</summary>
            public string e { get => version.Subject; set => version.Subject = value; }
        }

        /// <summary>calcPr: the calculation settings.</summary>
        extension(CalculationSettings2 settings)
        {
            /// <summary>calcMode</summary>
            public CalculationMode b { get => settings.Mode; set => settings.Mode = value; }
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The core properties (docProps/core.xml) the document keeps in its extended properties:
    /// cp:contentStatus, dc:language and cp:version, as the properties part's reader and writer
    /// and the built-in document properties (ContentStatus, Language, DocumentVersion) name them.
    /// </summary>
    internal static class DocumentPartNames
    {
        extension(SpreadsheetDocument document)
        {
            public string DocumentStatus { get => document.ExtendedProperty1; set => document.ExtendedProperty1 = value; }

            public string LanguageName { get => document.ExtendedProperty2; set => document.ExtendedProperty2 = value; }

            public string DocumentVersion { get => document.ExtendedProperty3; set => document.ExtendedProperty3 = value; }
        }
    }
}
