/*
 * Orders the mixed-type keys of the per-column index: doubles first, then strings, bools, date
 * keys and all other values, with the blank key last. Within a group, doubles compare numerically,
 * strings go through StringCompareHelper, false precedes true, and date keys use
 * DateTimeKey.CompareTo.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel;
namespace GrapeCity.Documents.Excel.Template
{
    internal class KeyComparer : IComparer<object>
    {
        public int Compare(object x, object y)
        {
            // Blank is checked before any type test, so it ends up after everything, matching
            // BlankKey.CompareTo, which returns 1 against other objects.
            if (x is BlankKey)
            {
                if (y is BlankKey)
                {
                    return 0;
                }
                return 1;
            }
            if (y is BlankKey)
            {
                return -1;
            }
            // A double against any other non-blank value gives -1, which keeps all numbers at the
            // front.
            if (x is double)
            {
                if (y is double)
                {
                    double first = (double)x;
                    double second = (double)y;
                    if (object.Equals(first, second))
                    {
                        return 0;
                    }
                    if (first < second)
                    {
                        return -1;
                    }
                    return 1;
                }
                return -1;
            }
            if (x is string)
            {
                if (y is double)
                {
                    return 1;
                }
                if (y is string)
                {
                    return StringCompareHelper.c((string)x, (string)y, false);
                }
                return -1;
            }
            if (x is bool)
            {
                if (y is double || y is string)
                {
                    return 1;
                }
                if (y is bool)
                {
                    bool first = (bool)x;
                    bool second = (bool)y;
                    if (first == second)
                    {
                        return 0;
                    }
                    // Between two different bools, a true x is the larger one, so Compare(true,
                    // false) is 1.
                    if (first)
                    {
                        return 1;
                    }
                    return -1;
                }
                return -1;
            }
            if (x is DateTimeKey)
            {
                if (y is double || y is string || y is bool)
                {
                    return 1;
                }
                DateTimeKey other = y as DateTimeKey;
                if (other != null)
                {
                    return ((DateTimeKey)x).CompareTo(other);
                }
                return -1;
            }
            else
            {
                if (y is double || y is string || y is bool || y is DateTimeKey)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
