using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Several maps of values over a sheet's cells laid over one another (SheetSerializer.SheetDataWriting.cs lays
    /// the style, hyperlink, layer and overlay ids of the cells over each other): Add adds a map,
    /// GetRegions gives each region of cells whose values are the same in every map, with those values in
    /// the order the maps were added (a map that does not cover a cell gives no value there, as
    /// SheetSerializer.SheetDataWriting.cs's style keys name only the ids that cover a region). Only the cells
    /// some map covers are in a region.
    /// </summary>
    internal class RangeMapOverlay<T>
    {
        private readonly List<RangeMap<T>> layers = new List<RangeMap<T>>();

        /// <summary>Adds a map on top of the ones added before.</summary>
        public void Add(RangeMap<T> map)
        {
            if (map != null)
            {
                this.layers.Add(map);
            }
        }

        /// <summary>Each region with the values the maps give its cells.</summary>
        public IEnumerable<KeyValuePair<OverlayValues<T>, CalcOperand>> GetRegions()
        {
            CalcOperand covered = new CalcOperand();
            foreach (RangeMap<T> layer in this.layers)
            {
                covered.n(layer.ToCollection());
            }
            List<KeyValuePair<List<T>, CalcOperand>> parts = new List<KeyValuePair<List<T>, CalcOperand>>();
            if (covered.Count > 0)
            {
                parts.Add(new KeyValuePair<List<T>, CalcOperand>(new List<T>(), covered));
            }
            foreach (RangeMap<T> layer in this.layers)
            {
                List<KeyValuePair<List<T>, CalcOperand>> split = new List<KeyValuePair<List<T>, CalcOperand>>();
                foreach (KeyValuePair<List<T>, CalcOperand> part in parts)
                {
                    CalcOperand rest = part.Value.Clone();
                    foreach (KeyValuePair<T, CalcOperand> group in layer.GroupByValue())
                    {
                        CalcOperand common = part.Value.Clone();
                        common.IntersectWith(group.Value);
                        if (common.Count == 0)
                        {
                            continue;
                        }
                        List<T> values = new List<T>(part.Key);
                        values.Add(group.Key);
                        split.Add(new KeyValuePair<List<T>, CalcOperand>(values, common));
                        rest.Exclude(group.Value);
                    }
                    if (rest.Count > 0)
                    {
                        split.Add(new KeyValuePair<List<T>, CalcOperand>(part.Key, rest));
                    }
                }
                parts = split;
            }
            foreach (KeyValuePair<List<T>, CalcOperand> part in parts)
            {
                yield return new KeyValuePair<OverlayValues<T>, CalcOperand>(new OverlayValues<T>(part.Key.ToArray()), part.Value);
            }
        }
    }

    /// <summary>The values the overlaid maps (RangeMapOverlay) give a region's cells, one per map in the order they were added (Values).</summary>
    internal class OverlayValues<T>
    {
        public OverlayValues(T[] values)
        {
            this.Values = values;
        }

        public readonly T[] Values;
    }

    /// <summary>
    /// The border lines conditional formats draw over a range (IConditionalFormats.CreateRule): RowLines
    /// the lines between rows, ColumnLines the lines between columns; null where the rules draw none.
    /// </summary>
    internal class ConditionalBorderLines
    {
        public CellFormatList<BorderLine> RowLines;

        public CellFormatList<BorderLine> ColumnLines;
    }
}
