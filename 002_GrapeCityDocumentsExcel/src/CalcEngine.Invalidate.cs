namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// ICalcEngine's im by the declared order (IWorksheet3.cs): jc CountMatches, jd SubstituteNames, je Track and
    /// jf BeginScope come before it, and of the members declared after BeginScope (Invalidate(), SetCalcFlags(bool, bool))
    /// only Invalidate is a void member without arguments, as Worksheet2.CellValues.cs calls im: the queued asynchronous results
    /// are waited for before an array formula is written (the engine's Invalidate, WaitForCalculationToFinish).
    /// </summary>
    internal partial interface ICalcEngine
    {
        void im() => Invalidate();
    }
}
