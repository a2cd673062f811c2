/*
 * Turns image keys into stored ContentEntry values and writes the resulting indexes back into
 * chart values. AddAlias maps keys to data URI text, which DecodeDataUri turns into bytes.
 * ResolveFormula adds them through Protection.dc.AddValue and ResolveStyle through
 * Protection.db.AddValue, each caching the index per key so a repeated key reuses one entry.
 * Queued requests run only at FlushQueue, so aliases added before the flush are visible to every
 * queued item.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class ReferenceResolver
    {
        private static readonly byte[] EmptyBytes = Array.Empty<byte>();
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>();
        private readonly Dictionary<string, int> textIndexes = new Dictionary<string, int>();
        private readonly Dictionary<string, int> styleIndexes = new Dictionary<string, int>();
        private readonly List<PendingResolve> pending = new List<PendingResolve>();

        public void AddAlias(string key, string value)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                return;
            }

            // A repeated key overwrites the earlier value.
            this.aliases[key] = value;
        }


        public KeyedValue ResolveFormula(Worksheet2 sheet, string key, string text)
        {
            if (sheet == null || string.IsNullOrEmpty(key))
            {
                return null;
            }

            if (!this.textIndexes.TryGetValue(key, out var index))
            {
                var bytes = DecodeDataUri(this.ResolveAlias(key, null));
                // DecodeDataUri returns an empty array rather than null, so an unknown key gives
                // an empty array and adds no entry.
                if (bytes == null || bytes.Length == 0)
                {
                    return null;
                }

                index = sheet.Book.Protection.dc.AddValue(new ContentEntry((string)null, bytes), 1);
                this.textIndexes[key] = index;
            }

            return new KeyedValue
            {
                Id = index,
                Name = text,
                Rank = 5
            };
        }

        /// <summary>
        /// A non-empty alias wins over the image's own ImageBase64Data, which is used only when no
        /// alias exists. The result copies DrawType, AltText, Height and Width into Priority,
        /// Label, Weight and Scale.
        /// </summary>
        public ItemProperties ResolveStyle(Worksheet2 sheet, SparklineImage image)
        {
            if (sheet == null || image == null || string.IsNullOrEmpty(image.ImageId))
            {
                return null;
            }

            if (!this.styleIndexes.TryGetValue(image.ImageId, out var index))
            {
                var bytes = DecodeDataUri(this.ResolveAlias(image.ImageId, image.ImageBase64Data));
                if (bytes == null || bytes.Length == 0)
                {
                    return null;
                }

                index = sheet.Book.Protection.db.AddValue(new ContentEntry(image.Url, bytes), 1);
                this.styleIndexes[image.ImageId] = index;
            }

            return new ItemProperties
            {
                Index = index,
                Priority = image.DrawType,
                Label = image.AltText,
                Weight = image.Height,
                Scale = image.Width
            };
        }

        public void QueueTextResolve(Worksheet2 sheet, int id, string key, string text)
        {
            this.pending.Add(new PendingResolve(sheet, id, key, text));
        }

        public void QueueStyleResolve(Worksheet2 sheet, int id, SparklineImage image)
        {
            this.pending.Add(new PendingResolve(sheet, id, image));
        }

        /// <summary>
        /// Resolves items in queue order and replaces the value at each item's Id only when
        /// resolution returned something. Items that fail are dropped, because the queue is cleared
        /// either way.
        /// </summary>
        public void FlushQueue()
        {
            foreach (var item in this.pending)
            {
                object obj;
                if (item.FromSource)
                {
                    obj = this.ResolveStyle(item.Sheet, item.Source);
                }
                else
                {
                    obj = this.ResolveFormula(item.Sheet, item.Key, item.Text);
                }

                if (obj != null)
                {
                    item.Sheet.ChartObjects.ag.ReplaceValue(item.Id, obj);
                }
            }

            this.pending.Clear();
        }

        private string ResolveAlias(string key, string fallback)
        {
            if (!this.aliases.TryGetValue(key, out var result) || string.IsNullOrEmpty(result))
            {
                return fallback;
            }

            return result;
        }

        /// <summary>
        /// Decodes the text after the last comma, so "data:image/png;base64,&lt;data&gt;" yields
        /// the bytes of &lt;data&gt;. Text with no comma, a trailing comma or invalid Base64 gives
        /// the shared empty array, so callers only need a length check.
        /// </summary>
        private static byte[] DecodeDataUri(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return EmptyBytes;
            }

            var comma = text.LastIndexOf(',');
            if (comma < 0 || comma >= text.Length - 1)
            {
                return EmptyBytes;
            }

            try
            {
                return Convert.FromBase64String(text.Substring(comma + 1));
            }
            catch (FormatException)
            {
                return EmptyBytes;
            }
        }
    }
}
