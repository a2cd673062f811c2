namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A named entry of a style sheet's tag lists (cell, border and fill style tags), by its name
    /// (Name; b to the style collection that reads the lists back).
    /// </summary>
    internal class NameModel
    {
        public string Name { get; set; }

        public string b => Name;
    }
}
