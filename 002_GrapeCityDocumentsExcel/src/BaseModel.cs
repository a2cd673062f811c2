/*
 * Holds two shared helpers: a base class that lazily creates one instance of its derived type, and
 * a reversal extension for read-only lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal abstract class SingletonBase<T> where T : SingletonBase<T>, new()
    {
        #region static fields

        private static readonly object _lockObject = new object();

        private static volatile T _instance;

        #endregion

        #region ctor

        protected SingletonBase()
        {
        }

        #endregion

        #region prop

        public static T Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }
                lock (_lockObject)
                {
                    // Checked again under the lock because another thread may have created the
                    // instance while this one waited.
                    if (_instance == null)
                    {
                        _instance = new T();
                    }
                }

                return _instance;
            }
        }

        #endregion
    }

    internal static class ReadOnlyListExtensions
    {
        /// <summary>
        /// Lists and arrays are reversed in place and returned as the same object. Any other list
        /// is copied into a new array, so {a, b, c} gives {c, b, a}. Null is returned as is.
        /// </summary>
        internal static IReadOnlyList<T> Reversed<T>(this IReadOnlyList<T> list)
        {
            if (list == null)

            {
                return list;
            }

            if (list is List<T> collection0)
            {
                collection0.Reverse();
                return list;
            }

            if (list is Array array)
            {
                Array.Reverse(array);
                return list;
            }

            int count = list.Count;
            int last = count - 1;
            var collection = new T[count];
            for (int i = 0; i < count; i++)
            {
                collection[last - i] = list[i];
            }

            return collection;
        }
    }
}
