namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The application-wide service registered in AppContext.d.u (SpreadsheetDocument's
    /// CurrentApplication and NumberCache, the drawing host's aha()). Nothing is registered there
    /// in this library (AppServices.u stays null), so these read as null; no member of it is called.
    /// </summary>
    internal interface IApplicationService
    {
    }
}
