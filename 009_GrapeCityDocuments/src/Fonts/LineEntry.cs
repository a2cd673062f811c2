using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// How the paragraph recognition treats a line.
    /// </summary>
    [System.Flags]
    internal enum LineFlags
    {
        None = 0,
        /// <summary>
        /// The line was joined to a cluster by aligning it with the cluster's edge (a list label, a
        /// drop cap): it is laid out before the cluster's other lines and takes no part in the
        /// cluster's line spacing.
        /// </summary>
        Aligned = 1,
    }

    /// <summary>
    /// A text line of a rotation group as paragraph recognition sees it: the cluster (segment) it
    /// belongs to and the lines next to it on the left and on the right.
    /// </summary>
    internal class LineEntry
    {
        public readonly TextLine2 Line;
        public LineFlags Flags;
        public LineSegment Segment;
        public List<LineEntry> LeftNeighbors;
        public List<LineEntry> RightNeighbors;

        public LineEntry(TextLine2 line)
        {
            Line = line;
        }

        /// <summary>
        /// The block (paragraph) of the line's cluster, null before blocks are built.
        /// </summary>
        public TextBlock2 Block => Segment?.Parent;

        /// <summary>
        /// Clears the flags the line got in its block, before the block is merged into another.
        /// </summary>
        public void ResetFlags()
        {
            Flags = LineFlags.None;
        }

        public int LeftCount => LeftNeighbors == null ? 0 : LeftNeighbors.Count;

        public int RightCount => RightNeighbors == null ? 0 : RightNeighbors.Count;

        /// <summary>
        /// Links next as a neighbor on the right (and this one as next's neighbor on the left).
        /// </summary>
        public void AddRightNeighbor(LineEntry next)
        {
            if (RightNeighbors == null)
                RightNeighbors = new List<LineEntry>();
            if (!RightNeighbors.Contains(next))
                RightNeighbors.Add(next);
            if (next.LeftNeighbors == null)
                next.LeftNeighbors = new List<LineEntry>();
            if (!next.LeftNeighbors.Contains(this))
                next.LeftNeighbors.Add(this);
        }

        /// <summary>
        /// Makes next this line's continuation in a cluster: next stays the only neighbor on the
        /// right of this line and this line the only one on the left of next.
        /// </summary>
        public void Chain(LineEntry next)
        {
            if (RightNeighbors != null)
            {
                foreach (var other in RightNeighbors)
                    if (other != next)
                        other.LeftNeighbors?.Remove(this);
            }
            if (next.LeftNeighbors != null)
            {
                foreach (var other in next.LeftNeighbors)
                    if (other != this)
                        other.RightNeighbors?.Remove(next);
            }
            RightNeighbors = new List<LineEntry> { next };
            next.LeftNeighbors = new List<LineEntry> { this };
        }

        /// <summary>
        /// Removes every link of this line to its neighbors, on both sides.
        /// </summary>
        public void Detach()
        {
            if (LeftNeighbors != null)
                foreach (var other in LeftNeighbors)
                    other.RightNeighbors?.Remove(this);
            if (RightNeighbors != null)
                foreach (var other in RightNeighbors)
                    other.LeftNeighbors?.Remove(this);
            LeftNeighbors = null;
            RightNeighbors = null;
        }

        /// <summary>
        /// Clones through the bag, so neighbors and the segment shared by several lines are copied once.
        /// </summary>
        public LineEntry Clone(RecognitionLayoutBuilder.ObjectBag bag)
        {
            if (bag.GetAs(this, out LineEntry clone))
                return clone;
            clone = new LineEntry(Line);
            bag.Add(this, clone);
            clone.Flags = Flags;
            clone.Segment = Segment?.Clone(bag);
            if (LeftNeighbors != null)
            {
                clone.LeftNeighbors = new List<LineEntry>(LeftNeighbors.Count);
                foreach (var n in LeftNeighbors)
                    clone.LeftNeighbors.Add(n.Clone(bag));
            }
            if (RightNeighbors != null)
            {
                clone.RightNeighbors = new List<LineEntry>(RightNeighbors.Count);
                foreach (var n in RightNeighbors)
                    clone.RightNeighbors.Add(n.Clone(bag));
            }
            return clone;
        }
    }
}
