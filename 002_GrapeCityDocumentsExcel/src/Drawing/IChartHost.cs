namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// What a chart is to the thing that shows it (Chart2 declares it). The interface of this name in
    /// the root namespace is the calc scheduler's asynchronous item, which a chart is not; no file uses a
    /// chart through this one, so it declares no members.
    /// </summary>
    internal interface IChartHost
    {
    }
}
