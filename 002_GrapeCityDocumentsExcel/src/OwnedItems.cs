using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An object that knows the list it belongs to: an owned list sets Owner when the object is
    /// added and clears it when the object is removed.
    /// </summary>
    internal interface IOwnedItem
    {
        IOwnedItem Owner { get; set; }
    }

    /// <summary>
    /// The untyped side of a typed owned list, for readers that fill a list they know only by its
    /// property: the type of its elements and adding an element given as object.
    /// </summary>
    internal interface ItemCollectionBase
    {
        Type ElementType { get; }

        int Count { get; }

        void Add(object item);

        void Clear();
    }
}
