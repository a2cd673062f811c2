/*
 * Serves as the single shared marker used as the index key for empty cells. It compares equal only
 * to another BlankKey and as 1 against anything else, so it ranks after every other key.
 */
using System;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    internal class BlankKey : IComparable
    {
        private static readonly BlankKey instance = new BlankKey();
        private BlankKey()
        {
        }
        public static BlankKey Instance { get => instance; }
        public int CompareTo(object other)
        {
            if (other is BlankKey)
            {
                return 0;
            }
            return 1;
        }
    }
}
