using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A custom view of a workbook: a named set of view settings (hidden rows and columns,
    /// filters) and print settings that can be shown again.
    /// </summary>
    public interface ICustomView
    {
        string Name { get; }

        /// <summary>Whether the view keeps hidden rows and columns and filter settings.</summary>
        bool RowColSettings { get; }

        /// <summary>Whether the view keeps print settings.</summary>
        bool PrintSettings { get; }

        /// <summary>Shows the workbook as the view keeps it.</summary>
        void Show();

        void Delete();
    }

    /// <summary>The custom views of a workbook, by name.</summary>
    public interface ICustomViews : IEnumerable<ICustomView>
    {
        int Count { get; }

        /// <summary>The view of that name, or null.</summary>
        ICustomView this[string viewName] { get; }

        /// <summary>Keeps the workbook's present view under a name.</summary>
        ICustomView Add(string viewName, bool printSettings, bool rowColSettings);
    }
}
