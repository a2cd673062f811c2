namespace GrapeCity.Documents.Excel
{
    /// <summary>How a text conditional format matches the cell's text against its text.</summary>
    public enum ContainsOperator
    {
        Contains = 0,
        DoesNotContain = 1,
        BeginsWith = 2,
        EndsWith = 3
    }
}
