using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// A tab stop of a paragraph, at a position from the paragraph's start indent, in points.
    /// </summary>
    public class TabStop
    {
        internal TabStop(float position, TabStopAlignment alignment, TabStopLeader leader)
        {
            Position = position;
            Alignment = alignment;
            Leader = leader;
        }

        /// <summary>Gets the position in points.</summary>
        public float Position { get; }

        /// <summary>Gets how text aligns at the stop.</summary>
        public TabStopAlignment Alignment { get; }

        /// <summary>Gets the characters that fill the space before the stop.</summary>
        public TabStopLeader Leader { get; }
    }

    /// <summary>
    /// The tab stops that apply to a paragraph, by position: those of the document defaults and the
    /// style chain (base styles first), then the paragraph's own; a "clear" stop takes away the stop
    /// at its position.
    /// </summary>
    public class TabStopCollection : IReadOnlyList<TabStop>
    {
        private readonly List<TabStop> _stops;

        internal TabStopCollection(IEnumerable<OpenXmlCompositeElement> nearestFirst)
        {
            var byPosition = new SortedDictionary<int, TabStop>();
            foreach (var props in nearestFirst.Where(p => p != null).Reverse())
            {
                var tabs = props.GetFirstChild<W.Tabs>();
                if (tabs == null)
                    continue;
                foreach (var tab in tabs.Elements<W.TabStop>())
                {
                    int pos = tab.Position?.Value ?? 0;
                    var alignment = ToAlignment(tab.Val);
                    if (alignment == TabStopAlignment.Clear)
                        byPosition.Remove(pos);
                    else
                        byPosition[pos] = new TabStop(pos / 20f, alignment, ToLeader(tab.Leader));
                }
            }
            _stops = byPosition.Values.ToList();
        }

        /// <summary>Gets the number of stops.</summary>
        public int Count => _stops.Count;

        /// <summary>Gets the stop at the index, in order of position.</summary>
        public TabStop this[int index] => _stops[index];

        public IEnumerator<TabStop> GetEnumerator() => _stops.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private static TabStopAlignment ToAlignment(EnumValue<W.TabStopValues> value)
        {
            if (value == null)
                return TabStopAlignment.Left;
            var v = value.Value;
            if (v == W.TabStopValues.Clear) return TabStopAlignment.Clear;
            if (v == W.TabStopValues.Center) return TabStopAlignment.Center;
            if (v == W.TabStopValues.Right || v == W.TabStopValues.End) return TabStopAlignment.Right;
            if (v == W.TabStopValues.Decimal) return TabStopAlignment.Decimal;
            if (v == W.TabStopValues.Bar) return TabStopAlignment.Bar;
            if (v == W.TabStopValues.Number) return TabStopAlignment.List;
            return TabStopAlignment.Left;
        }

        private static TabStopLeader ToLeader(EnumValue<W.TabStopLeaderCharValues> value)
        {
            if (value == null)
                return TabStopLeader.None;
            var v = value.Value;
            if (v == W.TabStopLeaderCharValues.Dot) return TabStopLeader.Dot;
            if (v == W.TabStopLeaderCharValues.Hyphen) return TabStopLeader.Dashe;
            if (v == W.TabStopLeaderCharValues.Underscore) return TabStopLeader.Line;
            if (v == W.TabStopLeaderCharValues.Heavy) return TabStopLeader.Heavy;
            if (v == W.TabStopLeaderCharValues.MiddleDot) return TabStopLeader.MiddleDot;
            return TabStopLeader.None;
        }
    }
}
