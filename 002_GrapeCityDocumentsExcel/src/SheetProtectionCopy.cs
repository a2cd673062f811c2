namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet protection's hash algorithm name and salt as the template processor copies them
    /// from a template sheet to each sheet it writes (WorkbookTemplateProcessor): the sheet's
    /// protection settings (Worksheet2.RowHeaders: HashAlgorithm, PasswordSalt).
    /// </summary>
    internal static class SheetProtectionCopy
    {
        extension(Worksheet3 sheet)
        {
            public string ProtectionAlgorithm
            {
                get => ((Worksheet2)sheet).RowHeaders.HashAlgorithm;
                set => ((Worksheet2)sheet).RowHeaders.HashAlgorithm = value;
            }

            public string ProtectionSalt
            {
                get => ((Worksheet2)sheet).RowHeaders.PasswordSalt;
                set => ((Worksheet2)sheet).RowHeaders.PasswordSalt = value;
            }
        }
    }
}
