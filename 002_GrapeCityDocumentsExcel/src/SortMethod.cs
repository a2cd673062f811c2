namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// How text is ordered when a sort state sorts Chinese characters (a sortState's "sortMethod",
    /// ST_SortMethod): by pinyin, by stroke count, or neither. The members carry the file's own
    /// spelling, because the readers take the attribute's text with a case-sensitive Enum.Parse.
    /// </summary>
    internal enum SortMethod
    {
        none,

        pinYin,

        stroke,
    }
}
