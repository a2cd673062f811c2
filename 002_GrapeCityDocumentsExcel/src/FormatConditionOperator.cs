namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// How a cell-value conditional format compares the cell, with the values of ValidationOperator
    /// (Between 0 .. LessEqual 7); None for a format of another type.
    /// </summary>
    public enum FormatConditionOperator
    {
        Between = 0,
        NotBetween = 1,
        Equal = 2,
        NotEqual = 3,
        Greater = 4,
        Less = 5,
        GreaterEqual = 6,
        LessEqual = 7,
        None = 8
    }
}
