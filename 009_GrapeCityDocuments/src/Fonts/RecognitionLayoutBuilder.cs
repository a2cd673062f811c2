/*
 * Turns one page's recognized text lines into paragraph-structured text. Lines are linked to
 * nearby lines on their right and chained into clusters (LineSegment). The clusters are merged and
 * grouped into blocks, the blocks are split and put into reading order, and the result is
 * flattened into a PageTextMap that holds one string. Recognize runs the stages in a fixed order,
 * and each stage reads the state left by the one before: neighbor lists feed clustering, each
 * line's Segment link feeds merging and block grouping, and LayoutItems feeds the final text.
 * ColumnGroups and LayoutItems live on the builder, so Recognize adds to whatever they already
 * hold.
 */
namespace GrapeCity.Documents.Fonts
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Text;
    using GrapeCity.Documents.Pdf.Recognition;
    using GrapeCity.Documents.ColorSpaces;

    /// <summary>
    /// Holds the per-page layout state (ColumnGroups, LayoutItems) that the recognition stages
    /// share, plus the stage methods that rewrite that state in place.
    /// </summary>
    internal class RecognitionLayoutBuilder
    {
        /// <summary>
        /// Dictionary keyed by object. Clone creates a single instance and passes it to every tree
        /// and item clone.
        /// </summary>
        internal class ObjectBag : Dictionary<object, object>
        {
            /// <summary>
            /// On a hit the stored value is cast to T, so a stored value of another type throws
            /// InvalidCastException. On a miss, value gets default(T) and the method returns false.
            /// </summary>
            public bool GetAs<T>(object key, out T value)
            {
                object stored;
                if (TryGetValue(key, out stored))
                {
                    value = (T)stored;
                    return true;
                }
                else
                {
                    value = default(T);
                    return false;
                }
            }
        }

        #region Объединение строк

        /// <summary>
        /// For each tree, finds for every line the lines of the same Order that lie just to its
        /// right and overlap it vertically, and records them through AddRightNeighbor. A candidate
        /// qualifies when the horizontal gap is positive and smaller than the smaller
        /// HorizontalScale times CoefLinearization. For example, scales 10 and 8 with a coefficient
        /// of 2 accept gaps in (0, 16).
        /// </summary>
        private void LinkLines(LayoutContext context)
        {
            float linearization = context.Options.CoefLinearization;
            float horzOverlay = context.Options.CoefHorzOverlay;
            foreach (LayoutTree tree in ColumnGroups)
            {
                // Sorting by left edge means the gap to later lines only grows, which lets the
                // inner scan stop early once the gap passes maxGap.
                tree.Lines.Sort(new Comparison<LineEntry>(context.CompareLineLeft));
                for (int i = 0, count = tree.Lines.Count; i < count; i++)
                {
                    LineEntry line = tree.Lines[i];
                    RectangleF lineBounds = line.Line.LineBounds;
                    // The stop distance uses only the current line's scale, while the acceptance
                    // test below uses the smaller of both scales.
                    float maxGap = line.Line.Attributes.HorizontalScale * linearization;
                    for (int j = i + 1; j < count; j++)
                    {
                        LineEntry next = tree.Lines[j];
                        RectangleF nextBounds = next.Line.LineBounds;
                        // Lines of a different Order are skipped without ending the scan, so lines
                        // of another Order in between do not hide a later match.
                        if (line.Line.Order == next.Line.Order)
                        {
                            float gap = nextBounds.Left - lineBounds.Right;
                            float overlap = BitFlags.Overlap(lineBounds.Top, lineBounds.Bottom, nextBounds.Top, nextBounds.Bottom);
                            float minWidth = Math.Min(line.Line.Attributes.HorizontalScale, next.Line.Attributes.HorizontalScale);
                            // A gap of zero or less (touching or overlapping lines) falls to the
                            // else branch. There it never exceeds maxGap, so the scan continues.
                            if (gap > 0 && gap < minWidth * linearization)
                            {
                                if (overlap > 0)
                                {
                                    // A candidate is skipped when an already linked right neighbor
                                    // overlaps it vertically and the candidate does not lie left
                                    // of that neighbor's right edge by more than horzOverlay times
                                    // their smaller scale. The candidate then sits behind that
                                    // neighbor. For example, with scales 10 and a factor of 0.5
                                    // the limit is -5, so a distance of -3 blocks the candidate.
                                    if (line.RightNeighbors != null)
                                    {
                                        int k = 0;
                                        while (k < line.RightNeighbors.Count)
                                        {
                                            LineEntry neighbor = line.RightNeighbors[k];
                                            RectangleF neighborBounds = neighbor.Line.LineBounds;
                                            float distance = nextBounds.Left - neighborBounds.Right;
                                            float neighborOverlap = BitFlags.Overlap(nextBounds.Top, nextBounds.Bottom, neighborBounds.Top, neighborBounds.Bottom);
                                            if (distance > -Math.Min(next.Line.Attributes.HorizontalScale, neighbor.Line.Attributes.HorizontalScale) * horzOverlay &&
                                                neighborOverlap > 0)
                                            {
                                                break;
                                            }

                                            k++;
                                        }

                                        if (k < line.RightNeighbors.Count)
                                        {
                                            // Skips only this candidate; the scan goes on with the
                                            // next line to the right.
                                            continue;
                                        }
                                    }

                                    line.AddRightNeighbor(next);
                                    // Once a neighbor at least as tall as this line, with an
                                    // overlap value of exactly 1, has been linked, no farther
                                    // lines are linked to this line.
                                    if (lineBounds.Height <= nextBounds.Height && overlap == 1)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (gap > maxGap) break;
                            }
                        }
                    }

                    // Neighbor lists are kept in top-to-bottom order because clustering takes the
                    // first matching right neighbor and edge merging uses index 0 as its
                    // reference.
                    if (line.RightNeighbors != null) line.RightNeighbors.Sort(new Comparison<LineEntry>(context.CompareFullTop));
                    if (line.LeftNeighbors != null) line.LeftNeighbors.Sort(new Comparison<LineEntry>(context.CompareFullTop));
                }
            }
        }

        #endregion

        #region Формирование кластеров

        /// <summary>
        /// Walks each tree's lines in left-to-right order. Each line without a segment starts a new
        /// LineSegment, and the chain follows to the right through the first neighbor (top to
        /// bottom) whose font size and baseline both differ by less than the smaller font size
        /// times CoefPrecision. For example, sizes 12 and 11.5 with precision 0.1 give a tolerance
        /// of 1.15: the sizes differ by 0.5 and pass, and the baselines must also be closer than
        /// 1.15.
        /// </summary>
        private void BuildClusters(LayoutContext context)
        {
            float precision = context.Options.CoefPrecision;
            foreach (LayoutTree tree in ColumnGroups)
            {
                int index = 0, count = tree.Lines.Count;
                while (index < count)
                {
                    while (index < count && tree.Lines[index].Segment != null) index++;
                    if (index < count)
                    {
                        LineSegment segment = new LineSegment();
                        tree.Segments.Add(segment);
                        LineEntry line = tree.Lines[index];
                        while (true)
                        {
                            segment.Add(line);
                            line.Segment = segment;
                            if (line.RightNeighbors == null) break;

                            int k = 0;
                            for (; k < line.RightNeighbors.Count; k++)
                            {
                                LineEntry candidate = line.RightNeighbors[k];
                                float tolerance = Math.Min(line.Line.Attributes.FontSize, candidate.Line.Attributes.FontSize) * precision;
                                if (Math.Abs(line.Line.Attributes.FontSize - candidate.Line.Attributes.FontSize) < tolerance &&
                                    Math.Abs(line.Line.Baseline - candidate.Line.Baseline) < tolerance)
                                {
                                    break;
                                }
                            }

                            // The chain ends at the first line that has no right neighbor with a
                            // matching size and baseline.
                            if (k >= line.RightNeighbors.Count) break;

                            LineEntry next = line.RightNeighbors[k];
                            line.Chain(next);
                            line = next;
                        }
                    }

                    // The starting line now has a segment, so moving past it is the same as what
                    // the skip loop would do.
                    index++;
                }
            }
        }

        #endregion

        #region Склеивание кластеров по выравниванию осей пересекающихся строк

        /// <summary>
        /// Repeatedly merges a segment into the single other segment its one-to-one neighbor links
        /// point to. After each merge the scan restarts from index 0, because the moved lines
        /// change which segment other segments' neighbors belong to. The loop ends after a full
        /// pass with no merge, and each merge removes one segment, so the number of merges is
        /// bounded.
        /// </summary>
        private void MergeClustersByAxes()
        {
            foreach (LayoutTree tree in ColumnGroups)
            {
                int index = 0;
                while (index < tree.Segments.Count)
                {
                    SourceClusterHolder source;
                    source.Cluster = tree.Segments[index];
                    // FindMergeTarget never returns the source segment itself, so lines always
                    // move to a different segment.
                    LineSegment target = FindMergeTarget(ref source);
                    if (target != null)
                    {
                        foreach (LineEntry line in source.Cluster)
                        {
                            line.Segment = target;
                            line.Detach();
                            target.Add(line);
                        }

                        // Lines appended from the source may lie left of the target's lines, so
                        // the target is put back into left-to-right order by FullBounds.X.
                        target.Sort((x, y) => Math.Sign(x.Line.FullBounds.X - y.Line.FullBounds.X));
                        tree.Segments.RemoveAt(index);
                        index = 0;
                    }
                    else
                    {
                        index++;
                    }
                }
            }
        }

        #endregion

        #region Склеивание кластеров по выравниванию по краю соседних строк

        /// <summary>
        /// Attaches a cluster whose only links come from its end line to a column of several
        /// neighbors whose facing edges line up. The first branch handles a first line with two or
        /// more left neighbors whose right edges agree; the second handles a last line with two or
        /// more right neighbors whose left edges agree. Segments are visited from last to first, so
        /// RemoveAt does not shift entries that have not been visited yet.
        /// </summary>
        private void MergeClustersByEdge(LayoutContext context)
        {
            float precision = context.Options.CoefPrecision;
            foreach (LayoutTree tree in ColumnGroups)
            {
                for (int index = tree.Segments.Count - 1; index >= 0; index--)
                {
                    TargetClusterHolder holder;
                    holder.Cluster = tree.Segments[index];
                    if (holder.Cluster.First.LeftCount > 1 && holder.Cluster.First.RightCount == 0 && !HasNeighbors(1, holder.Cluster.Count - 1, ref holder))
                    {
                        // Edges are compared against the first (topmost) left neighbor. For
                        // example, right edges of 100, 100.4 and 99.8 with scales 10 and precision
                        // 0.1 are all within 1, so the cluster merges.
                        float right = holder.Cluster.First.LeftNeighbors[0].Line.FullBounds.Right;
                        float width = holder.Cluster.First.LeftNeighbors[0].Line.Attributes.HorizontalScale;
                        int k = 1;
                        for (; k < holder.Cluster.First.LeftNeighbors.Count; k++)
                        {
                            LineEntry neighbor = holder.Cluster.First.LeftNeighbors[k];
                            if (Math.Abs(right - neighbor.Line.FullBounds.Right) > Math.Min(width, neighbor.Line.Attributes.HorizontalScale) * precision)
                            {
                                break;
                            }
                        }

                        if (k >= holder.Cluster.First.LeftNeighbors.Count)
                        {
                            LineSegment target = holder.Cluster.First.LeftNeighbors[0].Segment;
                            // 1. Добавляем другие кластеры в этот.
                            // 2. Удаляем другие кластеры.
                            for (int m = 0; m < holder.Cluster.Count; m++)
                            {
                                LineEntry line = holder.Cluster[m];
                                line.Segment = target;
                                // Marks the moved lines as Aligned. BuildPageContext lays out a
                                // leading run of Aligned lines in a segment separately from the
                                // rest.
                                line.Flags |= LineFlags.Aligned;
                                line.Detach();
                                target.Add(line);
                            }

                            tree.Segments.RemoveAt(index);
                        }
                    }
                    else if (holder.Cluster.Last.RightCount > 1 && holder.Cluster.Last.LeftCount == 0 && !HasNeighbors(0, holder.Cluster.Count - 2, ref holder))
                    {
                        float left = holder.Cluster.Last.RightNeighbors[0].Line.FullBounds.Left;
                        float width = holder.Cluster.Last.RightNeighbors[0].Line.Attributes.HorizontalScale;
                        int k = 1;
                        for (; k < holder.Cluster.Last.RightNeighbors.Count; k++)
                        {
                            LineEntry neighbor = holder.Cluster.Last.RightNeighbors[k];
                            if (Math.Abs(left - neighbor.Line.FullBounds.Left) > Math.Min(width, neighbor.Line.Attributes.HorizontalScale) * precision)
                            {
                                break;
                            }
                        }

                        if (k >= holder.Cluster.Last.RightNeighbors.Count)
                        {
                            LineSegment target = holder.Cluster.Last.RightNeighbors[0].Segment;
                            // 1. Добавляем другие кластеры в этот, в начало.
                            // 2. Удаляем другие кластеры.
                            for (int m = 0; m < holder.Cluster.Count; m++)
                            {
                                LineEntry line = holder.Cluster[m];
                                line.Segment = target;
                                line.Flags |= LineFlags.Aligned;
                                line.Detach();
                                // Inserting at m keeps the moved lines in their original order at
                                // the front of the target.
                                target.Insert(m, line);
                            }

                            tree.Segments.RemoveAt(index);
                        }
                    }
                }
            }
        }

        #endregion

        #region Объединение кластеров одной строки

        /// <summary>
        /// Sorts a block's segments by glyph top and groups consecutive segments whose vertical
        /// glyph ranges overlap. If no two adjacent segments in a group, ordered by LineComparer,
        /// overlap horizontally, the whole group is merged into its first segment as one row. If
        /// some pair does overlap, the group stays split but sorted, and the scan resumes after it.
        /// </summary>
        private void MergeClusterRows(TextBlock2 block, LayoutContext context)
        {
            block.Runs.Sort(new Comparison<LineSegment>(context.CompareGlyphTop));
            int index = 0;
            while (index < block.Runs.Count)
            {
                RectangleF bounds = block.Runs[index].GetGlyphBounds();
                float top = bounds.Top, bottom = bounds.Bottom;
                int start = index;
                index++;
                // Определяем ряд пересекающихся кластеров...
                for (; index < block.Runs.Count; index++)
                {
                    RectangleF next = block.Runs[index].GetGlyphBounds();
                    // The range grows with each accepted segment, so A, B and C form one group
                    // when A overlaps B and B overlaps C, even if A and C do not overlap.
                    if (top < next.Bottom && next.Top < bottom)
                    {
                        top = Math.Min(top, next.Top);
                        bottom = Math.Max(bottom, next.Bottom);
                    }
                    else
                    {
                        break;
                    }
                }

                // ... и упорядочиваем их по оси X.
                if (index - start > 1)
                {
                    block.Runs.Sort(start, index - start, context.LineComparer);
                    // Проверяем, действительно ли эти кластеры находятся на одной строке.
                    int k = start;
                    for (; k < index - 1; k++)
                    {
                        RectangleF current = block.Runs[k].GetGlyphBounds(), following = block.Runs[k + 1].GetGlyphBounds();
                        // Only neighbors in the sorted order are tested; a horizontal overlap
                        // between any adjacent pair keeps the group apart.
                        if (current.Left < following.Right && following.Left < current.Right) // Если кластеры пересекаются по оси X, значит, по отдельности на одной строке они не могут находиться.
                        {
                            break;
                        }
                    }

                    if (k >= index - 1)
                    {
                        // Если по оси X кластеры не пересекаются, значит, это один кластер.
                        LineSegment target = block.Runs[start];
                        // For example, a group at indices 4..6 gives mergeCount 2, and Runs[5] is
                        // merged and removed twice, because each removal shifts the next segment
                        // into index 5.
                        int mergeCount = index - start - 1;
                        for (k = 0; k < mergeCount; k++)
                        {
                            foreach (LineEntry line in block.Runs[start + 1])
                            {
                                // 1. Добавляем строки кластера в этот.
                                // 2. Удаляем кластер.
                                line.Segment = target;
                                target.Add(line);
                            }

                            block.Runs.RemoveAt(start + 1);
                        }

                        // The merged segment stays at start, so the scan continues with the
                        // segment after it.
                        index = start + 1;
                    }
                }
            }
        }

        #endregion

        #region Формирование текстовых блоков

        /// <summary>
        /// Per tree, sorts the segments into reading order and grows blocks greedily. Each segment
        /// without a block seeds a new TextBlock2. A later segment joins when it has the block's
        /// Order, an estimated spacing close to the first segment's, and overlaps some run of the
        /// block horizontally with a vertical gap below the smaller height times CoefClustering.
        /// After that, blocks whose lines all neighbor one single other block are folded into that
        /// block, and rows inside each block are merged.
        /// </summary>
        private void BuildBlocks(LayoutContext context)
        {
            float precision = context.Options.CoefPrecision;
            float clustering = context.Options.CoefClustering;
            foreach (LayoutTree tree in ColumnGroups)
            {
                tree.Segments.Sort(new Comparison<LineSegment>(context.CompareReadingOrder));
                List<LineSegment> segments = tree.Segments;
                int i = 0;
                while (i < segments.Count)
                {
                    while (i < segments.Count && segments[i].Parent != null) i++;
                    if (i < segments.Count)
                    {
                        LineSegment first = segments[i];
                        TextBlock2 block = new TextBlock2() { Layout = tree };
                        tree.Blocks.Add(block);
                        block.Runs.Add(first);
                        first.Parent = block;
                        int order = block.Order;
                        // The seed segment's spacing is the reference for every candidate, even
                        // after other segments have joined the block.
                        float spacing = first.EstimateSpacing(precision);
                        for (int j = i + 1; j < segments.Count; j++)
                        {
                            while (j < segments.Count && segments[j].Parent != null) j++;
                            if (j < segments.Count)
                            {
                                LineSegment candidate = segments[j];
                                if (candidate.Order == order)
                                {
                                    float candidateSpacing = candidate.EstimateSpacing(precision);
                                    // Spacing must agree within CoefPrecision times the smaller
                                    // value. For example, 12 and 13 with precision 0.1 differ by
                                    // 1, which is within 1.2.
                                    if (Math.Abs(spacing - candidateSpacing) <= precision * Math.Min(spacing, candidateSpacing))
                                    {
                                        RectangleF candidateBounds = candidate.GetBounds();
                                        int k = 0;
                                        for (; k < block.Runs.Count; k++)
                                        {
                                            RectangleF runBounds = block.Runs[k].GetBounds();
                                            if (candidateBounds.Left < runBounds.Right && runBounds.Left < candidateBounds.Right)
                                            {
                                                float distance;
                                                // The distance is measured between the facing edges.
                                                // Runs that overlap vertically give a negative
                                                // distance, which always passes the test below.
                                                if (candidateBounds.Top > runBounds.Top)
                                                {
                                                    distance = candidateBounds.Top - runBounds.Bottom;
                                                }
                                                else
                                                {
                                                    distance = runBounds.Top - candidateBounds.Bottom;
                                                }

                                                if (distance < Math.Min(candidateBounds.Height, runBounds.Height) * clustering)
                                                {
                                                    break;
                                                }
                                            }
                                        }

                                        if (k < block.Runs.Count)
                                        {
                                            candidate.Parent = block;
                                            block.Runs.Add(candidate);
                                            // Setting j to i makes the loop continue from i+1, so
                                            // segments skipped before are tested again against the
                                            // newly added run.
                                            j = i; // Возвращаемся в начало внутреннего цикла.
                                        }
                                    }
                                }
                            }
                        }
                    }

                    i++;
                }

                // Присоединяем блоки, все соседние строки которых принадлежат одному другому блоку.
                int blockIndex = 0;
                while (blockIndex < tree.Blocks.Count)
                {
                    SourceLineHolder holder;
                    holder.Block = tree.Blocks[blockIndex];
                    TextBlock2 target = FindSingleNeighborBlock(ref holder);
                    if (target != null)
                    {
                        holder.Block.ResetRuns();
                        foreach (LineSegment segment in holder.Block.Runs)
                        {
                            segment.Parent = target;
                            target.Runs.Add(segment);
                        }

                        tree.Blocks.RemoveAt(blockIndex);
                        // Folding one block into another changes which block the lines' neighbors
                        // belong to, so the search restarts from the first block.
                        blockIndex = 0;
                    }
                    else
                    {
                        blockIndex++;
                    }
                }

                foreach (TextBlock2 item in tree.Blocks)
                {
                    // Rows are merged only after the block membership is final.
                    MergeClusterRows(item, context);
                }
            }
        }

        #endregion

        #region Разделение текстовых блоков

        /// <summary>
        ///     Удаляет кластеры из блока до конца блока и записывает их в новый блок, который возвращает.
        /// </summary>
        private static TextBlock2 SplitBlock(TextBlock2 block, int start)
        {
            TextBlock2 result = new TextBlock2() { Layout = block.Layout };
            // Always takes the element at start, because RemoveAt shifts the rest down. All runs
            // from start to the end move, in order. When start is at or past the end, the new
            // block is empty.
            while (start < block.Runs.Count)
            {
                LineSegment segment = block.Runs[start];
                // 1. Добавляем кластера из исходного блока в новый.
                // 2. Удаляем кластера из исходного блока.
                segment.Parent = result;
                result.Runs.Add(segment);
                block.Runs.RemoveAt(start);
            }

            return result;
        }

        /// <summary>
        /// Splits each block with three or more runs at the first unusually large vertical gap
        /// between consecutive runs. The gaps are averaged while leaving out one smallest and one
        /// largest gap. A split happens at the first positive gap that is above the average by more
        /// than the smaller adjacent run height times CoefInterlineChange. The tail is inserted
        /// right after the block and visited next, so it can be split again.
        /// </summary>
        private void SplitBlocksByInterline(LayoutContext context)
        {
            float interlineChange = context.Options.CoefInterlineChange;
            List<float> distances = new List<float>();
            foreach (LayoutTree tree in ColumnGroups)
            {
                int index = 0;
                // Разделяем текстовые блоки, если расстояние между кластерами значительно изменяется.
                while (index < tree.Blocks.Count)
                {
                    TextBlock2 block = tree.Blocks[index];
                    if (block.Runs.Count >= 3)
                    {
                        // Определяем расстояние между кластерами
                        distances.Clear();
                        float minDistance = float.MaxValue;
                        int minIndex = -1;
                        float maxDistance = float.MinValue;
                        int maxIndex = -1;
                        RectangleF previous = block.Runs[0].GetBounds();
                        for (int k = 1; k < block.Runs.Count; k++)
                        {
                            RectangleF current = block.Runs[k].GetBounds();
                            // The gap is the next run's top minus the previous run's bottom, so
                            // the runs are assumed to be in top-to-bottom order.
                            float distance = current.Top - previous.Bottom;
                            distances.Add(distance);
                            // The strict comparisons keep the first occurrence, so with equal gaps
                            // only the first one is left out of the average.
                            if (minDistance > distance)
                            {
                                minDistance = distance;
                                minIndex = k - 1;
                            }

                            if (maxDistance < distance)
                            {
                                maxDistance = distance;
                                maxIndex = k - 1;
                            }

                            previous = current;
                        }

                        // Вычисляем среднее расстояние между кластерами, исключая самое меньшее и самое большее расстояния.
                        float sum = 0;
                        for (int k = 0; k < distances.Count; k++)
                        {
                            if (k != minIndex && k != maxIndex)
                            {
                                sum += distances[k];
                            }
                        }

                        // For example, gaps 4, 4, 5 and 20 leave out index 0 (smallest) and index
                        // 3 (largest), which gives an average of (4 + 5) / 2 = 4.5.
                        float average = sum / (distances.Count - 2);

                        // Поиск аномального расстояния - больше среднего и отклоняется от него более чем на (коэффициент * высота_кластера).
                        int splitIndex = -1;
                        for (int k = 0; k < distances.Count; k++)
                        {
                            // Zero or negative gaps (touching or overlapping runs) never cause a
                            // split.
                            if (distances[k] > 0)
                            {
                                float height = Math.Min(block.Runs[k].GetBounds().Height, block.Runs[k + 1].GetBounds().Height); // Высота - минимум из двух кластеров.
                                // Continuing the example, with heights of 10 and a coefficient of
                                // 0.5 the limit is 5. The gap of 20 exceeds 4.5 by 15.5, so the
                                // split lands at index 4.
                                if (distances[k] > average && Math.Abs(average - distances[k]) > height * interlineChange)
                                {
                                    splitIndex = k + 1; // Добавляем 1, потому что расстояния пронумерованы не с единицы.
                                    break;
                                }
                            }
                        }

                        if (splitIndex >= 0)
                        {
                            TextBlock2 tail = SplitBlock(block, splitIndex);
                            tree.Blocks.Insert(index + 1, tail);
                        }
                    }

                    index++;
                }
            }
        }

        #endregion

        #region Формирование истинного порядка чтения для блоков

        /// <summary>
        /// Collects every tree's blocks, plus page images not flagged as intersecting text, into
        /// LayoutItems and sorts them by GetOrder. Items with equal order are sorted by top and
        /// then by left.
        /// </summary>
        private void BuildReadingOrder(LayoutContext context)
        {
            foreach (LayoutTree tree in ColumnGroups)
            {
                LayoutItems.AddRange(tree.Blocks);
                if (tree.Page.Images != null)
                {
                    foreach (ImageElement image in tree.Page.Images)
                    {
                        if ((image.Flags & GrapeCity.Documents.Pdf.Recognition.Core.ImageFlags.IntersectsWithText) ==
                            0) LayoutItems.Add(new ImageItem(image));
                    }
                }
            }

            LayoutItems.Sort((x, y) =>
            {
                // Сравнивает по порядку, затем по верхнему левому углу.
                int result = Math.Sign(x.GetOrder() - y.GetOrder());
                if (result != 0)
                {
                    return result;
                }

                RectangleF first = x.GetQuad().ToRect();
                RectangleF second = y.GetQuad().ToRect();
                float dy = first.Top - second.Top;
                // When FloatComparer treats the tops as equal, the items are ordered by their left
                // edges.
                if (FloatComparer.AreEqual(dy, 0))
                {
                    return Math.Sign(first.Left - second.Left);
                }
                else
                {
                    return Math.Sign(dy);
                }
            });
        }

        #endregion

        #region Разделение блоков по отклонению смещения осей

        /// <summary>
        /// Captures a segment and its bounds once for the sliding window. Empty has a null Fragment
        /// and stands for a position outside the block, and the alignment tests treat it as
        /// aligned.
        /// </summary>
        private struct NeighborSlot
        {
            public static readonly NeighborSlot Empty;
            public LineSegment Fragment;
            public RectangleF Bounds;

            public NeighborSlot(LineSegment segment)
            {
                this.Fragment = segment;
                this.Bounds = segment.GetBounds();
            }
        }

        /// <summary>
        /// For each text block in LayoutItems with three or more runs, slides a six-run window
        /// (offsets -3 to +2) over positions 1..Count-2. It splits before the current run when the
        /// right or left edges show a break between two aligned stretches. The tail is inserted
        /// right after the block and visited next.
        /// </summary>
        private void SplitBlocksByAxes(LayoutContext context)
        {
            Tolerance tolerance;
            // The tolerance for each pair below is CoefPrecision times the smaller run height. For
            // example, 0.1 with heights of 10 gives 1.
            tolerance.Value = context.Options.CoefPrecision;
            int index = 0;
            while (index < LayoutItems.Count)
            {
                LineHolder holder;
                int splitIndex;
                holder.Block = LayoutItems[index] as TextBlock2;
                if (holder.Block != null && holder.Block.Runs.Count >= 3)
                {
                    /* Находим кластер, на котором начинается отклонение правой или левой границы кластера от
                     * границ предшествующих кластеров. Индекс этого кластера записывается в splitIndex. */
                    splitIndex = -1;
                    IndexHolder position;
                    position.Index = 1;
                    while (position.Index < holder.Block.Runs.Count - 1)
                    {
                        NeighborSlot prev3 = GetSlot(-3, ref holder, ref position);
                        NeighborSlot prev2 = GetSlot(-2, ref holder, ref position);
                        NeighborSlot prev1 = GetSlot(-1, ref holder, ref position);
                        NeighborSlot current = GetSlot(0, ref holder, ref position);
                        NeighborSlot next1 = GetSlot(1, ref holder, ref position);
                        NeighborSlot next2 = GetSlot(2, ref holder, ref position);
                        // Right-edge case: prev3 and prev2 are aligned, prev2 breaks from prev1,
                        // prev1 breaks from next1 with next1 reaching further right, and current
                        // lines up with next1.
                        if (!RightAligned(ref prev2, ref prev1, ref tolerance) && !RightAligned(ref prev1, ref next1, ref tolerance) && RightShifted(ref prev1, ref next1, ref tolerance) && RightAligned(ref prev3, ref prev2, ref tolerance) && RightAligned(ref current, ref next1, ref tolerance))
                        {
                            splitIndex = position.Index;
                            break;
                        }

                        // Left-edge case: the current run's left edge sits right of both neighbors
                        // while prev2/prev1 and next1/next2 are aligned. For example, left edges
                        // 50, 50, 58, 50 and 50 split at index 2.
                        if (!LeftAligned(ref prev1, ref current, ref tolerance) && !LeftAligned(ref current, ref next1, ref tolerance) && LeftShifted(ref current, ref next1, ref tolerance) && LeftAligned(ref prev2, ref prev1, ref tolerance) && LeftAligned(ref next1, ref next2, ref tolerance))
                        {
                            splitIndex = position.Index;
                            break;
                        }

                        position.Index++;
                    }

                    if (splitIndex != -1)
                    {
                        TextBlock2 tail = SplitBlock(holder.Block, splitIndex);
                        LayoutItems.Insert(index + 1, tail);
                    }

                    // The index moves by one in both branches, so a newly inserted tail is the
                    // next item examined.
                    index++;
                }
                else
                {
                    index++;
                }
            }
        }

        #endregion

        #region Формирование текстовой плоскости

        /// <summary>
        /// Flattens the ordered LayoutItems into one string. Blocks are separated by "\r\n" and
        /// segments within a block by a space. Each block becomes a TextParagraph and each segment
        /// a ColorSpaces.TextLine, and within a paragraph consecutive fragments with matching
        /// attributes share a ColorSpaces.TextRun. Items that are not TextBlock2 add no text.
        /// </summary>
        private PageTextMap BuildPageContext(GrapeCity.Documents.Pdf.Page page, LayoutContext context)
        {
            SpacingState spacing;
            spacing.Coefficient = context.Options.CoefSpacing;
            PageTextMap result = new PageTextMap(page);
            Dictionary<float, LineTransform> fonts = new Dictionary<float, LineTransform>();
            StringBuilder text = new StringBuilder();
            spacing.Segments = new List<TextFormatting.FormattedText>();
            int index;
            // The state is reused across blocks; every field is assigned at the start of each
            // block.
            BlockState state;
            for (index = 0; index < LayoutItems.Count; index++)
            {
                TextBlock2 block = LayoutItems[index] as TextBlock2;
                if (block != null)
                {
                    if (text.Length > 0)
                    {
                        // The separator is appended before StartIndex is taken, so a paragraph's
                        // range never includes it.
                        text.Append("\r\n");
                    }

                    state.Block = new TextParagraph();
                    result.ParagraphList.Add(state.Block);
                    state.Block.TextMap = result;
                    state.Block.StartIndex = text.Length;
                    LineTransform font;
                    // One LineTransform is shared per page angle across all blocks.
                    if (!fonts.TryGetValue(block.Layout.Page.Angle, out font))
                    {
                        font = new LineTransform(block.Layout.Page.Angle);
                        fonts.Add(block.Layout.Page.Angle, font);
                    }

                    state.Block.Transform = font;
                    // Clearing the column makes the first fragment of each paragraph open a new
                    // TextRun in that paragraph.
                    state.Column = null;
                    for (int k = 0; k < block.Runs.Count; k++)
                    {
                        WordState word;
                        word.Segment = block.Runs[k];
                        if (k > 0)
                        {
                            text.Append(" ");
                        }

                        word.Lines = new ColorSpaces.TextLine();
                        word.Lines.Paragraph = state.Block;
                        word.Lines.StartIndex = text.Length;
                        // Character items are collected per segment and their Index numbering
                        // restarts at 0 for each segment.
                        spacing.Segments.Clear();
                        word.Counter = 0;
                        int alignedCount = 0;
                        // A leading run of Aligned lines is laid out in its own AddLines call, so
                        // it gets its own shared top and bottom range, separate from the rest of
                        // the segment.
                        while (alignedCount < word.Segment.Count && (word.Segment[alignedCount].Flags & LineFlags.Aligned) != 0)
                        {
                            alignedCount++;
                        }

                        if (alignedCount > 0)
                        {
                            AddLines(0, alignedCount, ref spacing, ref state, ref word);
                        }

                        AddLines(alignedCount, word.Segment.Count - alignedCount, ref spacing, ref state, ref word);
                        // Items are appended in the order Reorder leaves them, and each item's
                        // Start is set to its offset in the page text.
                        TextFormatting.Reorder(spacing.Segments);
                        foreach (TextFormatting.FormattedText item in spacing.Segments)
                        {
                            item.Segment.Start = text.Length;
                            text.Append(item.Text);
                        }

                        word.Lines.Length = text.Length - word.Lines.StartIndex;
                        result.Add(word.Lines);
                        state.Block.Add(word.Lines);
                    }

                    state.Block.Length = text.Length - state.Block.StartIndex;
                    state.Block.UpdateRunBounds();
                }
            }

            result.Text = text.ToString();
            return result;
        }

        #endregion

        /// <summary>
        /// Builds a new builder and clones each tree and layout item into it, passing one shared
        /// ObjectBag to every Clone call.
        /// </summary>
        public RecognitionLayoutBuilder Clone()
        {
            ObjectBag bag = new ObjectBag();
            RecognitionLayoutBuilder result = new RecognitionLayoutBuilder();
            foreach (LayoutTree tree in ColumnGroups)
            {
                result.ColumnGroups.Add(tree.Clone(bag));
            }

            foreach (LayoutItem item in LayoutItems)
            {
                result.LayoutItems.Add(item.Clone(bag));
            }

            return result;
        }

        /// <summary>
        /// Seeds one LayoutTree per baseline group and runs the stages in order, with each stage
        /// depending on the results of the ones before it. After every stage except the last,
        /// progress is called (when not null) with the stage just finished. The final stage
        /// produces the returned PageTextMap.
        /// </summary>
        public PageTextMap Recognize(GrapeCity.Documents.Pdf.Page page, PageContentLayout layout, AdvancedRecognitionOptions options, ProgressCallback progress)
        {
            LayoutContext context = new LayoutContext(this, options);
            foreach (PageLayout2 baseline in layout.Baselines)
            {
                ColumnGroups.Add(new LayoutTree(baseline));
            }

            LinkLines(context);
            if (progress != null) progress(this, RecognitionStage.LinesLinked);
            BuildClusters(context);
            if (progress != null) progress(this, RecognitionStage.ClustersBuilt);
            MergeClustersByAxes();
            if (progress != null) progress(this, RecognitionStage.ClustersMerged);
            MergeClustersByEdge(context);
            if (progress != null) progress(this, RecognitionStage.ClustersAligned);
            BuildBlocks(context);
            if (progress != null) progress(this, RecognitionStage.BlocksBuilt);
            SplitBlocksByInterline(context);
            if (progress != null) progress(this, RecognitionStage.BlocksSplit);
            BuildReadingOrder(context);
            if (progress != null) progress(this, RecognitionStage.ReadingOrderBuilt);
            SplitBlocksByAxes(context);
            if (progress != null) progress(this, RecognitionStage.BlocksSplitByAxes);
            return BuildPageContext(page, context);
        }

        /// <summary>
        /// One tree per baseline group of the input layout; filled by Recognize and read by every
        /// stage up to the reading-order one.
        /// </summary>
        public readonly List<LayoutTree> ColumnGroups = new List<LayoutTree>();
        /// <summary>
        /// Text blocks and non-overlapping images in reading order; filled by BuildReadingOrder and
        /// read by the later stages.
        /// </summary>
        public readonly List<LayoutItem> LayoutItems = new List<LayoutItem>();

        /// <summary>
        /// Carries the options and the comparers built from them through the stages. LineComparer
        /// is created once with CoefPrecision.
        /// </summary>
        private class LayoutContext
        {
            public readonly RecognitionLayoutBuilder Builder;
            public readonly AdvancedRecognitionOptions Options;
            public readonly LayoutContext.PrecisionComparer LineComparer;

            public LayoutContext(RecognitionLayoutBuilder builder, AdvancedRecognitionOptions options)
            {
                this.Builder = builder;
                this.Options = options;
                this.LineComparer = new LayoutContext.PrecisionComparer(this.Options.CoefPrecision);
            }

            /// <summary>
            /// Compares by the sign of the float difference, so lines with equal X compare as
            /// equal.
            /// </summary>
            public int CompareLineLeft(LineEntry x, LineEntry y)
            {
                return System.Math.Sign(x.Line.LineBounds.X - y.Line.LineBounds.X);
            }

            public int CompareFullTop(LineEntry x, LineEntry y)
            {
                return System.Math.Sign(x.Line.FullBounds.Top - y.Line.FullBounds.Top);
            }

            /// <summary>
            /// Orders by glyph-bounds top only, with no same-row tolerance.
            /// </summary>
            public int CompareGlyphTop(LineSegment x, LineSegment y)
            {
                // В отличие от метода CompareReadingOrder, не проверяет, находятся ли два кластера на одной строке, потому 
                // что в случае объединения в строки кластера этих строк находятся на одной строке, но сравнивать 
                // по левому нижнему углу тоже нельзя, потому что кластера уже объединены и не все имеют такой же 
                // левый нижний угол, как следующий после объединения кластер.
                RectangleF first = x.GetGlyphBounds();
                RectangleF second = y.GetGlyphBounds();
                return System.Math.Sign(first.Y - second.Y);
            }

            /// <summary>
            /// Segments whose tops differ by less than CoefPrecision times the smaller height count
            /// as one row and are ordered by left edge. For example, tops 100 and 101 with heights
            /// 12 and 10 and precision 0.15 are within 1.5, so they are on one row.
            /// </summary>
            public int CompareReadingOrder(LineSegment x, LineSegment y)
            {
                RectangleF first = x.GetBounds();
                RectangleF second = y.GetBounds();
                if (System.Math.Abs(first.Top - second.Top) < this.Options.CoefPrecision * System.Math.Min(first.Height, second.Height))
                {
                    return System.Math.Sign(first.Left - second.Left);
                }
                else
                {
                    return System.Math.Sign(first.Top - second.Top);
                }
            }

            /// <summary>
            /// Orders segments left to right by glyph bounds. Segments whose X positions are within
            /// the smaller first-line HorizontalScale times the precision count as one column and
            /// are ordered by Y.
            /// </summary>
            public class PrecisionComparer : IComparer<LineSegment>
            {
                public readonly float Precision;

                public PrecisionComparer(float precision)
                {
                    this.Precision = precision;
                }

                public int Compare(LineSegment x, LineSegment y)
                {
                    RectangleF first = x.GetGlyphBounds();
                    RectangleF second = y.GetGlyphBounds();
                    if (System.Math.Abs(first.X - second.X) < System.Math.Min(x.First.Line.Attributes.HorizontalScale, y.First.Line.Attributes.HorizontalScale) * this.Precision)
                    {
                        return System.Math.Sign(first.Y - second.Y);
                    }
                    else
                    {
                        return System.Math.Sign(first.X - second.X);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the segment to merge a cluster into, or null. Every line must have at most one
        /// left and one right neighbor, and each such neighbor must have at most one neighbor on
        /// the facing side. All neighbors outside the cluster must belong to one and the same
        /// segment. A cluster whose neighbors all lie inside it, or that has no neighbors, returns
        /// null.
        /// </summary>
        private static LineSegment FindMergeTarget(ref SourceClusterHolder source)
        {
            LineSegment target = null;
            foreach (LineEntry line in source.Cluster)
            {
                int leftCount = line.LeftCount, rightCount = line.RightCount;
                if (leftCount > 1 || rightCount > 1)
                {
                    return null;
                }

                if (leftCount == 1)
                {
                    LineEntry left = line.LeftNeighbors[0];
                    if (left.RightCount > 1)
                    {
                        return null;
                    }

                    LineSegment leftSegment = left.Segment;
                    if (leftSegment != source.Cluster)
                    {
                        if (target == null)
                        {
                            target = leftSegment;
                        }
                        else if (target != leftSegment)
                        {
                            return null;
                        }
                    }
                }

                if (rightCount == 1)
                {
                    LineEntry right = line.RightNeighbors[0];
                    if (right.LeftCount > 1)
                    {
                        return null;
                    }

                    LineSegment rightSegment = right.Segment;
                    if (rightSegment != source.Cluster)
                    {
                        if (target == null)
                        {
                            target = rightSegment;
                        }
                        else if (target != rightSegment)
                        {
                            return null;
                        }
                    }
                }
            }

            return target;
        }

        private struct Tolerance
        {
            public float Value;
        }

        private struct LineHolder
        {
            public TextBlock2 Block;
        }

        private struct IndexHolder
        {
            public int Index;
        }

        /// <summary>
        /// Segments collects the character items of the current segment. Coefficient is the
        /// CoefSpacing factor that decides when a gap becomes a space.
        /// </summary>
        private struct SpacingState
        {
            public List<TextFormatting.FormattedText> Segments;
            public float Coefficient;
        }

        /// <summary>
        /// Column is the TextRun that is reused while line attributes keep matching; Block is the
        /// paragraph being filled.
        /// </summary>
        private struct BlockState
        {
            public ColorSpaces.TextRun Column;
            public TextParagraph Block;
        }

        /// <summary>
        /// Counter numbers the items of the current segment; Lines is the TextLine being built from
        /// Segment.
        /// </summary>
        private struct WordState
        {
            public int Counter;
            public LineSegment Segment;
            public ColorSpaces.TextLine Lines;
        }

        private struct SourceClusterHolder
        {
            public LineSegment Cluster;
        }

        private struct TargetClusterHolder
        {
            public LineSegment Cluster;
        }

        private struct SourceLineHolder
        {
            public TextBlock2 Block;
        }

        #region private

        /// <summary>
        /// Checks lines from..to inclusive and returns true when any has a neighbor. A range with
        /// from greater than to is empty and gives false.
        /// </summary>
        private static bool HasNeighbors(int from, int to, ref TargetClusterHolder holder)
        {
            for (int k = from; k <= to; k++)
            {
                LineEntry line = holder.Cluster[k];
                if (line.LeftCount > 0 || line.RightCount > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the one other block that every neighbor outside the given block belongs to.
        /// Returns null when there is no such neighbor or when the neighbors belong to two
        /// different blocks.
        /// </summary>
        private static TextBlock2 FindSingleNeighborBlock(ref SourceLineHolder holder)
        {
            TextBlock2 result = null;
            foreach (LineSegment segment in holder.Block.Runs)
            {
                foreach (LineEntry line in segment)
                {
                    if (line.LeftNeighbors != null)
                    {
                        foreach (LineEntry left in line.LeftNeighbors)
                        {
                            TextBlock2 leftBlock = left.Block;
                            if (leftBlock != holder.Block)
                            {
                                if (result == null)
                                {
                                    result = leftBlock;
                                }
                                else if (result != leftBlock)
                                {
                                    return null;
                                }
                            }
                        }
                    }

                    if (line.RightNeighbors != null)
                    {
                        foreach (LineEntry right in line.RightNeighbors)
                        {
                            TextBlock2 rightBlock = right.Block;
                            if (rightBlock != holder.Block)
                            {
                                if (result == null)
                                {
                                    result = rightBlock;
                                }
                                else if (result != rightBlock)
                                {
                                    return null;
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Positions outside the block give NeighborSlot.Empty instead of throwing, so the window
        /// can reach past either end.
        /// </summary>
        private static NeighborSlot GetSlot(int offset, ref LineHolder holder, ref IndexHolder position)
        {
            int index = position.Index + offset;
            if (index < 0 || index >= holder.Block.Runs.Count)
            {
                return NeighborSlot.Empty;
            }

            return new NeighborSlot(holder.Block.Runs[index]);
        }

        /// <summary>
        /// A missing slot counts as aligned, so the window ends never block a split on their own.
        /// Otherwise the right edges must differ by less than the tolerance times the smaller
        /// height.
        /// </summary>
        private static bool RightAligned(ref NeighborSlot first, ref NeighborSlot second, ref Tolerance tolerance)
        {
            if (first.Fragment == null || second.Fragment == null)
            {
                return true;
            }

            float height = System.Math.Min(first.Bounds.Height, second.Bounds.Height);
            return System.Math.Abs(first.Bounds.Right - second.Bounds.Right) < (tolerance.Value * height);
        }

        /// <summary>
        /// True when the second slot's right edge lies further right than the first's by more than
        /// the tolerance. A missing first slot gives false and a missing second slot gives true.
        /// </summary>
        private static bool RightShifted(ref NeighborSlot first, ref NeighborSlot second, ref Tolerance tolerance)
        {
            if (first.Fragment == null)
            {
                return false;
            }

            if (second.Fragment == null)
            {
                return true;
            }

            float height = System.Math.Min(first.Bounds.Height, second.Bounds.Height);
            return (second.Bounds.Right - first.Bounds.Right) > (tolerance.Value * height);
        }

        private static bool LeftAligned(ref NeighborSlot first, ref NeighborSlot second, ref Tolerance tolerance)
        {
            if (first.Fragment == null || second.Fragment == null)
            {
                return true;
            }

            float height = System.Math.Min(first.Bounds.Height, second.Bounds.Height);
            return System.Math.Abs(first.Bounds.Left - second.Bounds.Left) < (tolerance.Value * height);
        }

        /// <summary>
        /// True when the first slot's left edge lies further right than the second's by more than
        /// the tolerance. Missing slots are handled as in RightShifted.
        /// </summary>
        private static bool LeftShifted(ref NeighborSlot first, ref NeighborSlot second, ref Tolerance tolerance)
        {
            if (first.Fragment == null)
            {
                return false;
            }

            if (second.Fragment == null)
            {
                return true;
            }

            float height = System.Math.Min(first.Bounds.Height, second.Bounds.Height);
            return (first.Bounds.Left - second.Bounds.Left) > (tolerance.Value * height);
        }

        /// <summary>
        /// Creates a TextChar with the given width and a length equal to the text's length, wraps
        /// it in a FormattedText numbered by word.Counter, and records it both in the fragment and
        /// in the segment's item list.
        /// </summary>
        private static TextFormatting.FormattedText AddSegment(TextRunFragment line, string text, float width, TextGlyph glyph, ref SpacingState spacing, ref WordState word)
        {
            TextChar segment = new TextChar();
            segment.Width = width;
            segment.Length = text.Length;
            TextFormatting.FormattedText item = new TextFormatting.FormattedText();
            item.Segment = segment;
            item.Text = text;
            item.Index = word.Counter;
            word.Counter++;
            line.Add(segment);
            spacing.Segments.Add(item);
            return item;
        }

        /// <summary>
        /// Lays out lines start..start+count-1 of the current segment. First, the vertical range of
        /// all their padded bounds is taken so every fragment made here shares one Y and Height.
        /// Then, for each line, the gap from the previous line becomes either a space item or extra
        /// width on the last character. The glyphs go either into a new fragment (when attributes
        /// change) or into the current one.
        /// </summary>
        private static void AddLines(int start, int count, ref SpacingState spacing, ref BlockState state, ref WordState word)
        {
            // Определяем верхнюю и нижнюю границы строки.
            float top = float.MaxValue, bottom = float.MinValue;
            for (int k = 0; k < count; k++)
            {
                RectangleF bounds = word.Segment[k + start].Line.GetPaddedBounds();
                top = System.Math.Min(top, bounds.Top);
                bottom = System.Math.Max(bottom, bounds.Bottom);
            }

            // Добавляем линии в строку.
            TextRunFragment lineSegment = null;
            for (int k = 0; k < count; k++)
            {
                TextLine2 line = word.Segment[k + start].Line;
                // In the second call from BuildPageContext with a nonzero start, the first line
                // looks back at the last Aligned line. With start 0 the fragment list is still
                // empty for the first line, so it never looks back.
                if (word.Lines.Count > 0)
                {
                    lineSegment = word.Lines[word.Lines.Count - 1];
                    TextLine2 previous = word.Segment[k + start - 1].Line;
                    float gap = line.FullBounds.X - previous.FullBounds.Right;
                    // For example, a Coefficient of 0.3 and scales of 10 and 12 give a threshold
                    // of 3.6. A gap of 5 becomes a space item of width 5, while a gap of 2 widens
                    // the last character by 2.
                    if (gap > spacing.Coefficient * System.Math.Max(previous.Attributes.HorizontalScale, line.Attributes.HorizontalScale))
                    {
                        AddSegment(lineSegment, " ", gap, null, ref spacing, ref word);
                    }
                    else
                    {
                        // A line that starts at the same StartIndex as a right-to-left previous
                        // line and has a hyphen also gets a space item, even when the gap is
                        // small.
                        if (previous.StartIndex == line.StartIndex && previous.IsRightToLeft && line.HasHyphen)
                        {
                            AddSegment(lineSegment, " ", gap, null, ref spacing, ref word);
                        }
                        else
                        {
                            lineSegment[lineSegment.Count - 1].Width += gap;
                        }
                    }

                    // The fragment's bounds widen by the gap in every case, so its width covers
                    // the space between the lines.
                    lineSegment.Bounds.Width += gap;
                }

                // A fragment exists here only after state.Column has been set in this paragraph,
                // so Attrs is never read from a null column. Attributes are compared within the
                // fixed tolerance passed to MatchesWithin.
                if (lineSegment == null || !state.Column.Attrs.MatchesWithin(line.Attributes, 0.000666f))
                {
                    // Добавляем строку в блок.
                    if (state.Column == null || !state.Column.Attrs.MatchesWithin(line.Attributes, 0.000666f))
                    {
                        state.Column = new ColorSpaces.TextRun();
                        state.Block.Runs.Add(state.Column);
                        state.Column.Paragraph = state.Block;
                        state.Column.Attrs = line.Attributes;
                    }

                    lineSegment = new TextRunFragment();
                    word.Lines.Add(lineSegment);
                    state.Column.Add(lineSegment);
                    lineSegment.Line = word.Lines;
                    lineSegment.Run = state.Column;
                    lineSegment.Baseline = line.Baseline;
                    // The padded bounds give the horizontal extent, and the vertical range is
                    // replaced by the range shared across the lines of this call.
                    lineSegment.Bounds = line.GetPaddedBounds();
                    lineSegment.Bounds.Y = top;
                    lineSegment.Bounds.Height = bottom - top;
                    lineSegment.Matrix = line.Transform;
                    for (int g = 0; g < line.Count; g++)
                    {
                        TextGlyph glyph = line[g];
                        AddSegment(lineSegment, glyph.GetText(), glyph.Advance, glyph, ref spacing, ref word);
                    }
                }
                else
                {
                    // Добавляем знаки в строку.
                    for (int g = 0; g < line.Count; g++)
                    {
                        TextGlyph glyph = line[g];
                        // When a fragment continues, its width grows by each glyph's advance,
                        // which keeps the bounds in step with the character widths.
                        lineSegment.Bounds.Width += glyph.Advance;
                        AddSegment(lineSegment, glyph.GetText(), glyph.Advance, glyph, ref spacing, ref word);
                    }
                }
            }
        }

        #endregion
    }
}
