/*
 * Detects when two style entries name ids from the same clash group, for example "seq" and
 * "follow". It keeps a shared static record of which groups have already been used. Reset starts
 * or clears that record, and Check then marks a group on its first hit and reports any later hit.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Fields
{
    internal static class NameConflictChecker
    {
        /// <summary>
        /// Each set lists ids that clash with one another. seenGroups matches them by reference,
        /// since HashSet keeps default equality.
        /// </summary>
        static readonly List<HashSet<string>> conflictGroups = new List<HashSet<string>>()
        {
            new HashSet<string>
            {
                "seq", "sequence", "follow"
            },
            new HashSet<string>
            {
                "paragraph-block-behavior", "pbb",
                "run-block-behavior", "rbb"
            }
        };
        static HashSet<HashSet<string>> seenGroups;
        /// <summary>
        /// Call this before Check, because seenGroups starts as null and Check reads it without a
        /// null test.
        /// </summary>
        public static void Reset() {
            if (seenGroups == null) {
                seenGroups = new HashSet<HashSet<string>>();
                return;
            }
            seenGroups.Clear();
        }
        public static void Check(
            StyleEntry key,
            System.Action<string> warningAction = null) {
            foreach (var one in conflictGroups) {
                if (!one.Contains(key.Id))
                    continue;
                // For example, once "seq" has marked the first group, a later "follow" or a second
                // "seq" reaches here. With no warningAction, this throws.
                if (seenGroups.Contains(one)) {
                    var msg = DiagnosticBuilder.Format(key.Warning,
                        string.Format(FieldMessages.ConflictWarning, key.Id));
                    if (warningAction != null)
                        warningAction(msg);
                    else
                        throw new System.ArgumentException(msg);
                } else {
                    seenGroups.Add(one);
                }
            }
        }
    }
}
