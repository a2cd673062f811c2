/*
 * Finds and reads sorted, non-overlapping segments [Col, ColPast), either from a CellValueStore or
 * from an array. With a store, Count, the indexer and FindSegment are passed on to it. With an
 * array, FindSegment remembers the last hit in _current and checks that segment and its neighbours
 * before a binary search, so lookups that move steadily through positions rarely need to search.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
    internal class SpanList
    {
        private CellValueStore _store;
        private SegmentInfo[] _segments;
        /// <summary>
        /// Index of the last segment found; may equal the array length after a lookup past the end.
        /// </summary>
        private int _current;

        public int Count
        {
            get
            {
                if (_store != null)
                    return _store.RunCount;
                return _segments.Length;
            }
        }

        public SegmentInfo this[int index]
        {
            get
            {
                if (_store != null)
                    return _store.Runs[index];
                return _segments[index];
            }
        }

        public SpanList(SegmentInfo[] segments)
        {
            _segments = segments;
        }

        public SpanList(CellValueStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Returns the segment containing position or, when position falls in a gap, the next
        /// segment after it; -1 if position is past the last segment or there are no segments. With
        /// [0,5), [10,20), [30,40), position 12 gives 1, 7 gives 1 and 45 gives -1.
        /// </summary>
        public int FindSegment(int position)
        {
            if (_store != null)
                return _store.FindRunIndex(position);

            // An earlier past-the-end result left _current out of range, so the search restarts
            // from the last segment.
            if (_current >= _segments.Length)
            {
                if (_segments.Length == 0)
                    return -1;
                _current = _segments.Length - 1;
            }

            int low = 0;
            int high = _segments.Length - 1;
            SegmentInfo segment = _segments[_current];
            if (position < segment.ColPast)
            {
                // A position before the first segment still maps to segment 0.
                if (position >= segment.Col || _current == 0)
                    return _current;
                SegmentInfo previous = _segments[_current - 1];
                // The position lies in the gap just before the current segment.
                if (position >= previous.ColPast)
                    return _current;
                _current--;
                if (position >= previous.Col || _current == 0)
                    return _current;
                if (position < _segments[0].ColPast)
                {
                    _current = 0;
                    return _current;
                }
                // Only segments up to _current can hold the position.
                high = _current;
            }
            else
            {
                _current++;
                if (_current >= _segments.Length)
                    return -1;
                if (position < _segments[_current].ColPast)
                    return _current;
                _current++;
                if (_current >= _segments.Length)
                    return -1;
                // Past the last segment, _current is parked at the end so the next call clamps it.
                if (position >= _segments[_segments.Length - 1].ColPast)
                {
                    _current = _segments.Length;
                    return -1;
                }
                low = _current;
            }

            while (low <= high)
            {
                int mid = (low + high) / 2;
                if (position < _segments[mid].Col)
                {
                    // The previous segment may still contain or follow the position, so the search
                    // moves lower; otherwise mid is the first segment ending after position.
                    if (mid > low && position < _segments[mid - 1].ColPast)
                    {
                        high = mid - 1;
                    }
                    else
                    {
                        _current = mid;
                        return _current;
                    }
                }
                else if (position >= _segments[mid].ColPast)
                {
                    low = mid + 1;
                }
                else
                {
                    _current = mid;
                    return _current;
                }
            }

            return -1;
        }
    }
}
