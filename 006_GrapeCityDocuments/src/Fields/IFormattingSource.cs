/*
 * Declares key-based access to formatting properties: IFormattingSource reads, writes and removes
 * values by string key, IPropertyReader and IChangeTracker offer bool-valued reads and tracking,
 * and ITableFormattingSource adds row lists and per-cell lookup. ScopeKind is a plain enum valued
 * 0 to 2.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Fields
{
    internal enum ScopeKind
    {
        Document,
        Section,
        Paragraph,
    }

    internal interface IFormattingSource
    {
        DocumentBase Document { get; }

        Dictionary<string, object> Properties { get; }

        bool HasDirectFormatting(string key);

        void CopyFrom(IFormattingSource source);

        T GetValue<T>(string key, T defaultValue);

        T TryGetValue<T>(string key, T defaultValue, out int siblingHit);

        Dictionary<string, object> GetProperties(string key);

        void SetProperty(string key, object value);

        void RemoveProperty(string key);

        int GetIndex(string key);

        IFormattingSource GetChild(string key);
    }

    internal interface IPropertyReader
    {
        bool Read(string key, bool value);

        Dictionary<string, object> Read(string key);

        bool Read(string key, bool value, out int siblingHit);
    }

    internal interface IChangeTracker
    {
        /// <summary>
        /// When key is omitted the compiler passes the calling member's name, so a call made inside
        /// a property named Bold tracks under "Bold".
        /// </summary>
        bool TrackChange(bool value, [CallerMemberName] string key = "");

        bool TrackValue(string key, bool value);

        bool TrackValueIndexed(string key, bool value, out int siblingHit);
    }

    internal interface ITableFormattingSource : IFormattingSource
    {
        List<Dictionary<string, object>> GetRows(bool getValuedFormatting, bool simulateIfAbsent = true, TableStyleOverride getTableOverrideFormatting = TableStyleOverride.WholeTable);

        /// <summary>
        /// Omitted optional arguments are filled in at each call site, with true for
        /// simulateIfAbsent and WholeTable for the override; siblingHit is passed by ref, so the
        /// caller's variable can be changed.
        /// </summary>
        bool GetCellData<T>(string key, T value, out T defaultValue, out IFormattingSource defaultNodeGetter, ref int siblingHit, bool useStyle, bool simulateIfAbsent = true, TableStyleOverride getTableOverrideFormatting = TableStyleOverride.WholeTable);
    }
}
