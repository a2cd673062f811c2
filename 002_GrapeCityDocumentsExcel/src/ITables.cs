using System.Collections;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The tables of a worksheet: by name or position, added over a range, and as JSON.</summary>
    public interface ITables : IEnumerable
    {
        int Count { get; }

        /// <summary>The table of that name.</summary>
        ITable this[string name] { get; }

        ITable this[int index] { get; }

        /// <summary>Makes a table of the range; containsHeader tells that its first row holds the column names.</summary>
        ITable Add(IRange range, bool containsHeader = false);

        /// <summary>Replaces the sheet's tables by those of the JSON text.</summary>
        void FromJson(string data);

        string ToJson();
    }
}
