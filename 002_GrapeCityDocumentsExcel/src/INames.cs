namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A defined name of a workbook or worksheet: its name, what it refers to (a formula in A1 or
    /// in R1C1 form), its comment.
    /// </summary>
    public interface IName
    {
        string Name { get; set; }

        /// <summary>The formula the name stands for, in A1 form ("=Sheet1!$A$1:$B$2").</summary>
        string RefersTo { get; set; }

        string RefersToR1C1 { get; set; }

        string Comment { get; set; }

        void Delete();

        void FromJson(string json);

        string ToJson();
    }

    /// <summary>The defined names of a workbook or worksheet.</summary>
    public interface INames
    {
        int Count { get; }

        IName this[string name] { get; }

        IName this[int index] { get; }

        /// <summary>Defines a name for a formula.</summary>
        IName Add(string name, string refersTo);

        bool Contains(string name);

        void Clear();

        void FromJson(string json);

        string ToJson();
    }
}
