/*
 * Builds string cache keys for items. A content key comes from a 64-bit hash of the bytes an
 * encoder extracts, and that hash is memoized per source key, recording both hits and misses.
 * ComposeKey appends a unit-separator character and a suffix, so BuildHashKey yields "H:", 16
 * uppercase hex digits, the separator and the suffix. Identity keys and reference names are read
 * from two item types. A comparer orders integer lists element by element.
 */
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    internal static partial class CacheKeys
    {
        /// <summary>
        /// Returns null when TryGetHash finds no hash; otherwise a hash of 0x1A gives
        /// "H:000000000000001A" followed by the separator and suffix.
        /// </summary>
        internal static string BuildHashKey(object source, string sourceKey, string suffix, IBinaryValueEncoder encoder, Dictionary<string, ulong> knownHashes, HashSet<string> missingKeys)
        {
            if (!CacheKeys.TryGetHash(source, sourceKey, encoder, knownHashes, missingKeys, out var hash))
            {
                return null;
            }
            return CacheKeys.ComposeKey(string.Concat("H:", hash.ToString("X16", CultureInfo.InvariantCulture)), suffix);
        }

        internal static string ComposeKey(string key, string suffix)
        {
            if (key == null)
            {
                return null;
            }
            // A null or empty suffix becomes "\0", so those two cases produce the same key.
            return string.Concat(key, "\u001F", (string.IsNullOrEmpty(suffix) ? "\0" : suffix));
        }

        /// <summary>
        /// The "L:" and "W:" prefixes keep the two types apart: Id 5 gives "L:5" while Index 5
        /// gives "W:5". Any other type yields null.
        /// </summary>
        internal static string GetIdentityKey(object item)
        {
            KeyedValue keyedValue = item as KeyedValue;
            if (keyedValue != null)
            {
                return string.Concat("L:", keyedValue.Id.ToString(CultureInfo.InvariantCulture));
            }
            ItemProperties itemProperties = item as ItemProperties;
            if (itemProperties != null)
            {
                return string.Concat("W:", itemProperties.Index.ToString(CultureInfo.InvariantCulture));
            }
            return null;
        }

        internal static string GetReferenceName(object item)
        {
            KeyedValue keyedValue = item as KeyedValue;
            if (keyedValue != null)
            {
                return keyedValue.Name;
            }
            ItemProperties itemProperties = item as ItemProperties;
            if (itemProperties != null)
            {
                return itemProperties.Label;
            }
            return null;
        }

        /// <summary>
        /// knownHashes and missingKeys act as a cache keyed by sourceKey. A cached hash or a cached
        /// miss returns before the encoder is called, and a null sourceKey bypasses the cache
        /// entirely.
        /// </summary>
        private static bool TryGetHash(object source, string sourceKey, IBinaryValueEncoder encoder, Dictionary<string, ulong> knownHashes, HashSet<string> missingKeys, out ulong hash)
        {
            byte[] numArray;
            if (sourceKey != null)
            {
                if (knownHashes.TryGetValue(sourceKey, out hash))
                {
                    return true;
                }
                if (missingKeys.Contains(sourceKey))
                {
                    hash = (ulong)0;
                    return false;
                }
            }
            if (encoder == null)
            {
                numArray = null;
            }
            else
            {
                numArray = encoder.ExtractImageData(source);
            }
            byte[] numArray1 = numArray;
            if (numArray1 != null)
            {
                hash = CacheKeys.ComputeHash(numArray1);
                if (sourceKey != null)
                {
                    knownHashes[sourceKey] = hash;
                }
                return true;
            }
            if (sourceKey != null)
            {
                // Recording the miss lets later calls with this key return false without
                // extracting again.
                missingKeys.Add(sourceKey);
            }
            hash = (ulong)0;
            return false;
        }
    }
    internal class IntListComparer : IComparer<List<int>>
    {
        /// <summary>
        /// The first nonzero element comparison decides the order; lists that match at every index
        /// of a return 0.
        /// </summary>
        public int Compare(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count; i++)
            {
                int num = a[i].CompareTo(b[i]);
                if (num != 0)
                {
                    return num;
                }
            }
            return 0;
        }
    }
}
