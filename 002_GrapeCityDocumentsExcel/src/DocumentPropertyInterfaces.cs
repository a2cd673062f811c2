using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A collection of document properties, by name or by index.
    /// </summary>
    public interface IDocumentPropertyCollection
    {
        /// <summary>Gets the property of the given name, or null.</summary>
        IDocumentProperty this[string name] { get; }

        /// <summary>Gets the property at the given index.</summary>
        IDocumentProperty this[int index] { get; }

        /// <summary>Gets the number of properties.</summary>
        int Count { get; }

        /// <summary>Returns whether a property of the given name is in the collection.</summary>
        bool Contains(string name);

        /// <summary>Removes all properties.</summary>
        void Clear();

        /// <summary>Returns the index of the property of the given name, or -1.</summary>
        int IndexOf(string name);

        /// <summary>Removes the property of the given name.</summary>
        void Remove(string name);

        /// <summary>Removes the property at the given index.</summary>
        void RemoveAt(int index);
    }

    /// <summary>
    /// The custom document properties of a workbook.
    /// </summary>
    public interface ICustomDocumentPropertyCollection : IDocumentPropertyCollection
    {
        /// <summary>Adds a text property.</summary>
        IDocumentProperty Add(string name, string value);

        /// <summary>Adds a number property.</summary>
        IDocumentProperty Add(string name, int value);

        /// <summary>Adds a date property.</summary>
        IDocumentProperty Add(string name, DateTime value);

        /// <summary>Adds a yes/no property.</summary>
        IDocumentProperty Add(string name, bool value);

        /// <summary>Adds a floating point property.</summary>
        IDocumentProperty Add(string name, double value);

        /// <summary>Adds a property whose value is linked to the content of a defined name or cell.</summary>
        IDocumentProperty AddLinkToContent(string name, string linkToSource);
    }

    /// <summary>
    /// The built-in document properties of a workbook (title, author, dates and statistics).
    /// </summary>
    public interface IBuiltInDocumentPropertyCollection : IDocumentPropertyCollection
    {
        string Manager { get; set; }

        string NameOfApplication { get; set; }

        int Pages { get; set; }

        string RevisionNumber { get; set; }

        string Template { get; set; }

        string Title { get; set; }

        int TotalEditingTime { get; set; }

        string ApplicationVersion { get; set; }

        string DocumentVersion { get; set; }

        bool ScaleCrop { get; set; }

        string Subject { get; set; }

        DateTime LastSavedTime { get; set; }

        string LastSavedBy { get; set; }

        DateTime LastPrinted { get; set; }

        string Language { get; set; }

        string Author { get; set; }

        string Comments { get; set; }

        string Category { get; set; }

        string ContentType { get; set; }

        string ContentStatus { get; set; }

        string Company { get; set; }

        string HyperlinkBase { get; set; }

        DateTime CreatedDate { get; set; }

        string Keywords { get; set; }

        bool LinksUpToDate { get; set; }

        int Words { get; set; }
    }
}
