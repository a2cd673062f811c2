/*
 * Keeps an ordered list of ImageSource objects in step with the worksheet outline column's Entries
 * list, where each image is mirrored as a tuple of its bytes and image type. Each mutating member
 * changes the local list and Entries together so that position i in one matches position i in the
 * other, while Contains, IndexOf, CopyTo and enumeration read the local list alone.
 */
using GrapeCity.Documents.Excel.Drawing;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class ImageSourceList : IList<ImageSource>
    {
        private readonly WorksheetImpl _worksheet;
        /// <summary>
        /// Answers all reads; Entries only receives the tuple form of each item.
        /// </summary>
        private readonly List<ImageSource> _list = new List<ImageSource>();
        public ImageSourceList(WorksheetImpl worksheet)
        {
            _worksheet = worksheet;
        }

        public ImageSource this[int index]
        {
            get
            {
                // Bounds are checked against the local list, and failures throw
                // IndexOutOfRangeException rather than ArgumentOutOfRangeException.
                if (index < 0 || index >= Count)
                {
                    throw new System.IndexOutOfRangeException();
                }
                return _list[index];
            }
            set
            {
                if (index < 0 || index >= Count)
                {
                    throw new System.IndexOutOfRangeException();
                }
                _list[index] = value;
                // Overwrites the same position in Entries, which relies on both lists holding
                // items in the same order.
                _worksheet.SheetDataAccess.OutlineColumn.Entries[index] =
                    new System.Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType>(
                        value.ImageBytes,
                        value.Type);
            }
        }

        public int Count => _list.Count;

        public bool IsReadOnly => false;


        public void Add(ImageSource item)
        {
            _list.Add(item);
            _worksheet.SheetDataAccess.OutlineColumn.Entries.Add(new System.Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType>(
                item.ImageBytes,
                item.Type));
        }

        public void Clear()
        {
            _list.Clear();
            _worksheet.SheetDataAccess.OutlineColumn.Entries.Clear();
        }

        public bool Contains(ImageSource item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(ImageSource[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<ImageSource> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public int IndexOf(ImageSource item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, ImageSource item)
        {
            _list.Insert(index, item);
            _worksheet.SheetDataAccess.OutlineColumn.Entries.Insert(index,
                new System.Tuple<object, GrapeCity.Documents.Excel.Drawing.ImageType>(
                    item.ImageBytes,
                    item.Type));
        }

        public bool Remove(ImageSource item)
        {
            // The local list is searched by ImageSource equality, and Entries is touched only when
            // that succeeds.
            var result = _list.Remove(item);
            if (result)
            {
                System.Tuple<object, ImageType> tuple = null;
                foreach (var t in _worksheet.SheetDataAccess.OutlineColumn.Entries)
                {
                    var byteArray = t.Item1 as byte[];
                    // Array Equals compares references, so a tuple matches only when it holds the
                    // very same byte array as item.ImageBytes; if no tuple matches, Entries keeps
                    // its entry although the local list shrank.
                    if (byteArray != null && byteArray.Equals(item.ImageBytes))
                    {
                        if (t.Item2 == item.Type)
                        {
                            tuple = t;
                            break;
                        }
                    }
                }

                if (tuple != null)
                {
                    _worksheet.SheetDataAccess.OutlineColumn.Entries.Remove(tuple);
                }
            }

            return result;
        }

        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Count)
            {
                throw new System.IndexOutOfRangeException();
            }

            // The index is checked once against the local Count and then used on both lists.
            _worksheet.SheetDataAccess.OutlineColumn.Entries.RemoveAt(index);
            _list.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
