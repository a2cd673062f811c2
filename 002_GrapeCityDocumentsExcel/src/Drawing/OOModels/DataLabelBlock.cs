/*
 * Holds a list of scheme colors, a list of luminance pairs and a list of RGB colors, plus
 * language, method and a resolved flag, and can deep-copy all three lists. BuildLabelPairs
 * compacts a repeating ColorSpecs list: it finds the period at which the first theme color comes
 * back, adds one LumMod/LumOff pair per period to LabelPairs, and then trims ColorSpecs to one
 * period. Once LabelPairs has entries, later calls do nothing. A nested debugger proxy shows the
 * method and each scheme color as text.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

#nullable disable

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    [DebuggerTypeProxy(typeof(DataLabelBlock.DebugView))]
    internal class DataLabelBlock
    {
        internal class DebugView
        {
            private readonly DataLabelBlock block;

            public DebugView(DataLabelBlock block)
            {
                this.block = block;
            }

            /// <summary>
            /// RootHidden makes the debugger list each yielded string directly under the object,
            /// with no Lines node in between.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            public IEnumerable<string> Lines
            {
                get
                {
                    yield return "meth:=" + block.Method;
                    if (block.ColorSpecs != null)
                    {
                        foreach (var v in block.ColorSpecs)
                        {
                            if (v == null)
                            {
                                yield return "schemeClr is null";
                            }
                            else
                            {
                                // The ?. chains turn a missing or empty LumMods or LumOffs list
                                // into an empty value in the text instead of an exception.
                                yield return v.ThemeColor + " lumMod=" + v.LumMods?.FirstOrDefault()?.Value + ",lumOff=" + v.LumOffs?.FirstOrDefault()?.Value;
                            }
                        }
                    }
                }
            }
        }

        private List<SchemeColor> colorSpecs;
        private List<LuminanceModifier> labelPairs;
        private List<OoRgbColor> colorGroups;
        private string language;
        private string method;
        private bool isResolved;

        public DataLabelBlock()
        {
            this.colorSpecs = new List<SchemeColor>();
            this.labelPairs = new List<LuminanceModifier>();
            this.colorGroups = new List<OoRgbColor>();
        }

        public DataLabelBlock Clone()
        {
            // Each list is rebuilt with cloned elements so the copy can be edited alone. Language,
            // method and isResolved come from MemberwiseClone.
            var result = (DataLabelBlock)this.MemberwiseClone();
            if (this.colorSpecs != null)
            {
                result.colorSpecs = new List<SchemeColor>();
                foreach (var v in this.colorSpecs)
                {
                    result.colorSpecs.Add(v.Clone());
                }
            }

            if (this.labelPairs != null)
            {
                result.labelPairs = new List<LuminanceModifier>();
                foreach (var v in this.labelPairs)
                {
                    result.labelPairs.Add(v.Clone());
                }
            }

            if (this.colorGroups != null)
            {
                result.colorGroups = new List<OoRgbColor>();
                foreach (var v in this.colorGroups)
                {
                    result.colorGroups.Add(v.Clone());
                }
            }

            return result;
        }

        public void BuildLabelPairs()
        {
            if (this.LabelPairs == null || this.ColorSpecs == null)
            {
                return;
            }

            // Existing pairs mean the work was already done, and an empty ColorSpecs has no first
            // color to search for.
            if (this.LabelPairs.Count > 0 || this.ColorSpecs.Count < 1)
            {
                return;
            }

            var firstColor = this.ColorSpecs[0].ThemeColor;
            // count is the index where the first theme color appears again, which is the length of
            // one group. For example, [A,B,C,A,B,C] gives 3, while [A,B,C] gives -1 and the method
            // returns.
            var count = this.FindIndex(this.ColorSpecs, firstColor, 1, (s) => s.ThemeColor);
            if (count < 1)
            {
                return;
            }

            // With count 3 and six entries, i takes the values 0 and 3, so two pairs are added.
            // Each pair is taken from the first LumMod and LumOff of a group's first entry.
            for (var i = 0; i < this.ColorSpecs.Count; i += count)
            {
                var item1 = this.ColorSpecs[i].LumOffs;
                var item2 = this.ColorSpecs[i].LumMods;
                this.LabelPairs.Add(new LuminanceModifier
                {
                    LumMod = item2?.FirstOrDefault(),
                    LumOff = item1?.FirstOrDefault(),
                });
            }

            // Keeps only the first group: for six entries and count 3 it removes indices 3 to 5.
            this.ColorSpecs.RemoveRange(count, this.ColorSpecs.Count - count);
        }

        /// <summary>
        /// Linear search from startIndex using the default equality comparer. It returns the first
        /// matching index, or -1 when nothing matches or startIndex is past the end.
        /// </summary>
        private int FindIndex<TItem, TKey>(List<TItem> list, TKey value, int startIndex, System.Func<TItem, TKey> selector)
        {
            for (var i = startIndex; i < list.Count; i++)
            {
                if (EqualityComparer<TKey>.Default.Equals(selector(list[i]), value))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets or sets  schemeClr
        /// </summary>
        public List<SchemeColor> ColorSpecs
        {
            get
            {
                return this.colorSpecs;
            }

            set
            {
                this.colorSpecs = value;
            }
        }

        public List<LuminanceModifier> LabelPairs
        {
            get
            {
                return this.labelPairs;
            }

            set
            {
                this.labelPairs = value;
            }
        }

        public List<OoRgbColor> ColorGroups
        {
            get
            {
                return this.colorGroups;
            }

            set
            {
                this.colorGroups = value;
            }
        }

        public string Language { get => this.language; set => this.language = value; }

        public string Method { get => this.method; set => this.method = value; }

        public bool IsResolved { get => this.isResolved; set => this.isResolved = value; }
    }
}
