using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The combination of several value maps laid over the same cells (Add / e, one layer a map):
    /// the cells split into groups that hold the same value in every layer (GetGroups / c), each
    /// group keyed by those values (RangeKey). A template reads a cell's three style layers as one
    /// combination this way, and the cells two regions of a template both cover.
    /// </summary>
    internal class RangeGroups<T>
    {
        private readonly List<RangeMap<T>> layers = new List<RangeMap<T>>();

        public void Add(RangeMap<T> layer)
        {
            this.layers.Add(layer);
        }

        public void e(RangeMap<T> layer)
        {
            this.Add(layer);
        }

        public IEnumerable<KeyValuePair<RangeKey<T>, CalcOperand>> c()
        {
            return this.GetGroups();
        }

        /// <summary>
        /// Every combination of layer values that some cell holds, with the cells that hold it; a
        /// layer without a value at a cell gives its default value there (and leaves the key's
        /// Keys without an entry for it).
        /// </summary>
        public IEnumerable<KeyValuePair<RangeKey<T>, CalcOperand>> GetGroups()
        {
            List<KeyValuePair<RangeKey<T>, CalcOperand>> groups = new List<KeyValuePair<RangeKey<T>, CalcOperand>>();
            foreach (RangeMap<T> layer in this.layers)
            {
                List<KeyValuePair<RangeKey<T>, CalcOperand>> next = new List<KeyValuePair<RangeKey<T>, CalcOperand>>();
                CalcOperand layerCells = new CalcOperand();
                foreach (KeyValuePair<T, CalcOperand> entry in layer.GroupByValue())
                {
                    layerCells.AddRange(entry.Value);
                    CalcOperand rest = entry.Value.Clone();
                    foreach (KeyValuePair<RangeKey<T>, CalcOperand> group in groups)
                    {
                        CalcOperand both = group.Value.Clone();
                        both.IntersectWith(entry.Value);
                        if (!both.IsEmpty)
                        {
                            next.Add(new KeyValuePair<RangeKey<T>, CalcOperand>(group.Key.With(entry.Key, true), both));
                        }
                        rest.Subtract(group.Value);
                    }
                    if (!rest.IsEmpty)
                    {
                        next.Add(new KeyValuePair<RangeKey<T>, CalcOperand>(this.Defaults(this.layers.IndexOf(layer)).With(entry.Key, true), rest));
                    }
                }
                foreach (KeyValuePair<RangeKey<T>, CalcOperand> group in groups)
                {
                    CalcOperand outside = group.Value.Clone();
                    outside.Subtract(layerCells);
                    if (!outside.IsEmpty)
                    {
                        next.Add(new KeyValuePair<RangeKey<T>, CalcOperand>(group.Key.With(layer.DefaultValue, false), outside));
                    }
                }
                groups = Join(next);
            }
            return groups;
        }

        /// <summary>A key of the layers' default values for the first count layers.</summary>
        private RangeKey<T> Defaults(int count)
        {
            RangeKey<T> key = new RangeKey<T>();
            for (int i = 0; i < count; i++)
            {
                key = key.With(this.layers[i].DefaultValue, false);
            }
            return key;
        }

        /// <summary>Groups of equal keys (cut apart by a later layer and met again) as one.</summary>
        private static List<KeyValuePair<RangeKey<T>, CalcOperand>> Join(List<KeyValuePair<RangeKey<T>, CalcOperand>> groups)
        {
            Dictionary<RangeKey<T>, CalcOperand> joined = new Dictionary<RangeKey<T>, CalcOperand>();
            List<RangeKey<T>> order = new List<RangeKey<T>>();
            foreach (KeyValuePair<RangeKey<T>, CalcOperand> group in groups)
            {
                CalcOperand cells;
                if (joined.TryGetValue(group.Key, out cells))
                {
                    cells.AddRange(group.Value);
                }
                else
                {
                    joined.Add(group.Key, group.Value);
                    order.Add(group.Key);
                }
            }
            List<KeyValuePair<RangeKey<T>, CalcOperand>> result = new List<KeyValuePair<RangeKey<T>, CalcOperand>>();
            foreach (RangeKey<T> key in order)
            {
                result.Add(new KeyValuePair<RangeKey<T>, CalcOperand>(key, joined[key]));
            }
            return result;
        }
    }

    /// <summary>
    /// The values one group of cells holds in each layer of a RangeGroups: Values by layer (a layer's
    /// default where it has none), Keys the values the layers set, in layer order.
    /// </summary>
    internal sealed class RangeKey<T> : IEquatable<RangeKey<T>>
    {
        public T[] Values = new T[0];

        public List<T> Keys { get; } = new List<T>();

        /// <summary>This key with one more layer's value.</summary>
        public RangeKey<T> With(T value, bool isSet)
        {
            RangeKey<T> key = new RangeKey<T>();
            key.Values = new T[this.Values.Length + 1];
            Array.Copy(this.Values, key.Values, this.Values.Length);
            key.Values[this.Values.Length] = value;
            key.Keys.AddRange(this.Keys);
            if (isSet)
            {
                key.Keys.Add(value);
            }
            return key;
        }

        public bool Equals(RangeKey<T> other)
        {
            if (other == null || other.Values.Length != this.Values.Length || other.Keys.Count != this.Keys.Count)
            {
                return false;
            }
            for (int i = 0; i < this.Values.Length; i++)
            {
                if (!EqualityComparer<T>.Default.Equals(this.Values[i], other.Values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as RangeKey<T>);
        }

        public override int GetHashCode()
        {
            int hash = this.Keys.Count;
            foreach (T value in this.Values)
            {
                hash = hash * 31 + (value == null ? 0 : EqualityComparer<T>.Default.GetHashCode(value));
            }
            return hash;
        }
    }
}
