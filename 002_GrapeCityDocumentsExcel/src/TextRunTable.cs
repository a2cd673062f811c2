/*
 * Stores lists of text runs in a dictionary keyed by an integer id. Add replaces the whole list
 * for an id, AddRun appends one run, GetText joins the runs in order, and RemoveRuns drops the
 * entry. GetRuns hands back the stored list itself, so changes a caller makes to it show up in the
 * cache.
 */
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// This class is used to cache the runs that we split for the cells.
    /// </summary>
    internal class TextRunTable
    {
        public bool HasRuns(int id)
        {
            return cache.ContainsKey(id);
        }

        public bool RemoveRuns(int id)
        {
            return cache.Remove(id);
        }

        public string GetText(int id)
        {
            List<string> runs = null;
            // GetText returns null for a missing id, a null list or an empty list. Otherwise it
            // joins the runs in order: ["ab","c"] gives "abc".
            if (cache.TryGetValue(id, out runs) && runs != null)
            {
                if (runs.Count > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (string run in runs)
                    {
                        stringBuilder.Append(run);
                    }
                    return stringBuilder.ToString();
                }
            }

            return null;
        }

        public List<string> GetRuns(int id)
        {
            List<string> runs = null;
            // A missing id leaves runs null, so the caller gets null.
            cache.TryGetValue(id, out runs);
            return runs;
        }

        /// <summary>
        /// Add an entry to the cache.
        /// </summary>
        public void Add(int id, List<string> runs)
        {
            // Any list already stored under the id is replaced, not merged.
            cache[id] = runs;
        }

        public void AddRun(int id, string run)
        {
            // The first run for an id creates its list, and later runs are appended to that list.
            if (!cache.ContainsKey(id))
            {
                List<string> list = new List<string>();
                cache.Add(id, list);
            }
            cache[id].Add(run);
        }


        private readonly Dictionary<int, List<string>> cache = new Dictionary<int, List<string>>();
    }
}
