namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The error values a formula or a cell can hold. None (the default) means no error; the
    /// texts of the others are those of <see cref="CalcErrors.GetErrorText"/>.
    /// </summary>
    internal enum CalcError
    {
        None = 0,
        Null,
        Div0,
        Value,
        Ref,
        Name,
        Num,
        NA,
        GettingData,
        Spill,
        Calc,
        Connect,
        Blocked,
        Busy,
    }
}
