/*
 * Models one axis of a template region, either rows or columns. Per-index style ids point into the
 * context's layout options, and from them a lazily built list of ranges gives each run of indexes
 * a size and a packed position. Runs whose size resolves to zero or less are left out of that
 * list, so positions count only sized indexes. PositionToIndex and IndexToPosition convert between
 * the two numberings through this list. Style changes reset the cached list so the next read
 * rebuilds it, and sizes are converted from points for rows or by character width for columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  /// <summary>
  /// One run of consecutive indexes sharing a size. index is the first axis index, position is its
  /// place in the packed numbering, and both End properties are exclusive.
  /// </summary>
  internal struct AxisRange
  {
    public int position;
    public int index;
    public int count;
    public double size;

    public int EndPosition
    {
      get { return position + count; }
    }

    public int EndIndex
    {
      get { return index + count; }
    }
  }

  /// <summary>
  /// Provides information about the spreadsheet axis of vertical or horizontal
  /// directions.
  /// </summary>
  internal class AxisLayout
  {
    #region members and properties

    AxisKind _orientation;
    LengthUnit _unit;
    int _maxCount;
    /// <summary>
    /// Style id per axis index, where 0 means no override.
    /// </summary>
    AnchorCollection<int> _sizeOverrides;
    /// <summary>
    /// Cached result of Ranges; null means it must be rebuilt on next access.
    /// </summary>
    List<AxisRange> _ranges;
    double _characterWidth;
    bool _isDefaultHidden;
    bool _isDefaultBestFit;
    double _defaultSize;
    bool _isDefaultCollapsed;
    bool _isDefaultCustom;
    double? _customDefaultSize;
    double? _fallbackSize;
    TemplateRegion _region;

    public AnchorCollection<int> SizeOverrides
    {
      get { return _sizeOverrides; }
    }

    public bool IsDefaultHidden
    {
      get { return _isDefaultHidden; }
      set { _isDefaultHidden = value; }
    }

    public bool IsDefaultBestFit
    {
      get { return _isDefaultBestFit; }
      set { _isDefaultBestFit = value; }
    }

    public double DefaultSize
    {
      get { return _defaultSize; }
      set { _defaultSize = value; }
    }

    public bool IsDefaultCollapsed
    {
      get { return _isDefaultCollapsed; }
      set { _isDefaultCollapsed = value; }
    }

    public bool IsDefaultCustom
    {
      get { return _isDefaultCustom; }
      set { _isDefaultCustom = value; }
    }

    public double? CustomDefaultSize
    {
      get { return _customDefaultSize; }
      set { _customDefaultSize = value; }
    }

    public double? FallbackSize
    {
      get { return _fallbackSize; }
      set { _fallbackSize = value; }
    }

    public double DefaultCharacterWidth
    {
      get
      {
        // The width is measured and cached; a result of zero or less is not kept, so the next call
        // measures again.
        if (_characterWidth <= 0d)
        {
          _characterWidth = Context.Measure();
        }
        return _characterWidth;
      }
    }

    /// <summary>
    /// Built lazily and cleared by SetStyle and ApplyStyle. Gaps between overrides use style 0 size;
    /// an override whose size is zero or less gets no run.
    /// </summary>
    private List<AxisRange> Ranges
    {
      get
      {
        if (_ranges == null)
        {
          // sizeCache keeps each style id's converted size for this one build, so GetSize resolves
          // each style only once.
          Dictionary<int, double> sizeCache = new Dictionary<int, double>();
          AnchorCollection<double> sizes = new AnchorCollection<double>(0d, false);
          int last = 0;
          foreach (RangeEntry<int> entry in _sizeOverrides)
          {
            if (entry.Start > last)
            {
              RangeEntry<double> gap = default(RangeEntry<double>);
              gap.SetBounds(last, entry.Start);
              gap.Value = GetSize(0, sizeCache);
              sizes.SetRun(gap, true);
            }
            double size = GetSize(entry.Value, sizeCache);
            // This is where runs are dropped. If indexes 2 and 3 resolve to 0, the next run starts
            // at index 4 but at position 2.
            if (size > 0d)
            {
              RangeEntry<double> sized = default(RangeEntry<double>);
              sized.SetBounds(entry.Start, entry.End);
              sized.Value = size;
              sizes.SetRun(sized, true);
            }
            last = entry.End;
          }
          // Indexes after the last override, up to the axis limit, take the style 0 size.
          if (last < _maxCount)
          {
            RangeEntry<double> tail = default(RangeEntry<double>);
            tail.SetBounds(last, _maxCount);
            tail.Value = GetSize(0, sizeCache);
            sizes.SetRun(tail, true);
          }

          _ranges = new List<AxisRange>();
          int position = 0;
          foreach (RangeEntry<double> entry in sizes)
          {
            AxisRange range = default(AxisRange);
            range.index = entry.Start;
            range.position = position;
            range.count = entry.Count;
            range.size = entry.Value;
            _ranges.Add(range);
            position += range.count;
          }
        }
        return _ranges;
      }
    }

    private TemplateRegion Region
    {
      get { return _region; }
      set { _region = value; }
    }

    private TemplateContext Context
    {
      get { return Region.Context; }
    }

    #endregion

    /// <summary>
    /// Rows span 1048576 indexes in points with a default of 15; columns span 16384 indexes in
    /// character units.
    /// </summary>
    public AxisLayout(TemplateRegion region, AxisKind orientation)
    {
      _sizeOverrides = new AnchorCollection<int>();
      Region = region;
      _orientation = orientation;
      if (_orientation == AxisKind.Row)
      {
        _maxCount = 1048576;
        _unit = LengthUnit.Point;
        DefaultSize = 15d;
      }
      else
      {
        _maxCount = 16384;
        _unit = LengthUnit.Character;
        DefaultSize = 9.140625;
      }
    }

    /// <summary>
    /// Linear scan that returns the first range whose position (when byPosition is set) or first
    /// index is at or past value, or -1 if there is none.
    /// </summary>
    private int FindRangeIndex(int value, bool byPosition)
    {
      for (int i = 0; i < Ranges.Count; i++)
      {
        if ((byPosition ? Ranges[i].position : Ranges[i].index) >= value)
          return i;
      }
      return -1;
    }

    /// <summary>
    /// Turns the cached ranges back into index-keyed sizes; dropped runs do not appear.
    /// </summary>
    public AnchorCollection<double> ExportSizes()
    {
      AnchorCollection<double> result = new AnchorCollection<double>();
      foreach (AxisRange range in Ranges)
      {
        RangeEntry<double> entry = default(RangeEntry<double>);
        entry.SetBounds(range.index, range.EndIndex);
        entry.Value = range.size;
        result.SetRun(entry, true);
      }
      return result;
    }

    private double GetSize(int styleId, Dictionary<int, double> sizeCache)
    {
      double cached;
      if (sizeCache.TryGetValue(styleId, out cached))
        return cached;

      double? fallback = FallbackSize;
      // When FallbackSize is set it replaces DefaultSize as the base, and a non-zero style with
      // its own Size overrides both.
      double size = fallback.HasValue ? fallback.GetValueOrDefault() : DefaultSize;
      if (styleId > 0)
      {
        AxisData data = Context.LayoutOptions.GetAt(styleId);
        if (data.HasValue(AxisData.Size))
          size = data.Extent;
      }

      // Point units are multiplied by 72/96, so the row default of 15 becomes 11.25. Character
      // units are multiplied by DefaultCharacterWidth.
      if (_unit == LengthUnit.Point)
      {
        size = size * 72d / 96d;
      }
      else if (_unit == LengthUnit.Character)
      {
        size *= DefaultCharacterWidth;
      }

      sizeCache.Add(styleId, size);
      return size;
    }

    /// <summary>
    /// Finds the first range ending after position and offsets into it. With ranges (index 0,
    /// position 0, count 2) and (index 4, position 2, count 3), position 3 gives 3 - 2 + 4 = 5. A
    /// position past every range gives the last EndIndex, and an empty list gives 0.
    /// </summary>
    public int PositionToIndex(int position)
    {
      if (Ranges.Count == 0)
        return 0;

      foreach (AxisRange range in Ranges)
      {
        if (range.EndPosition > position)
          return position - range.position + range.index;
      }
      return Ranges.Last().EndIndex;
    }

    public int GetOffset(int index)
    {
      return IndexToPosition(index);
    }

    /// <summary>
    /// Uses the same ranges as PositionToIndex in the other direction. In its example, index 5
    /// gives 5 - 4 + 2 = 3, and an index past every range gives the last EndPosition.
    /// </summary>
    public int IndexToPosition(int index)
    {
      if (Ranges.Count == 0)
        return 0;

      foreach (AxisRange range in Ranges)
      {
        if (range.EndIndex > index)
          return index - range.index + range.position;
      }
      return Ranges.Last().EndPosition;
    }

    /// <summary>
    /// Clips each range to the window from start to start + count in positions and returns one span
    /// per range touched. With byIndex, both window bounds are converted to positions first. The
    /// results are always in positions.
    /// </summary>
    public IEnumerable<IndexSpan> GetRangesInRegion(int start, int count, bool byIndex = false)
    {
      int from = start;
      int to = start + count;
      if (byIndex)
      {
        from = IndexToPosition(from);
        to = IndexToPosition(to);
      }

      List<IndexSpan> result = new List<IndexSpan>();
      foreach (AxisRange range in Ranges)
      {
        if (range.EndPosition > from)
        {
          if (range.position >= to)
            break;

          IndexSpan span = default(IndexSpan);
          span.SetBounds(Math.Max(from, range.position), Math.Min(to, range.EndPosition));
          result.Add(span);
        }
      }
      return result;
    }

    public AxisData GetStyleAt(int index)
    {
      int styleId = _sizeOverrides.GetValue(index);
      if (styleId == 0)
        return null;

      return Context.LayoutOptions.GetAt(styleId);
    }

    /// <summary>
    /// Gets the data's id from the layout options, writes it over the whole span, and drops the
    /// cached ranges.
    /// </summary>
    public void SetStyle(int start, int count, AxisData data)
    {
      int styleId = Context.LayoutOptions.FindIndex(data);
      _sizeOverrides.SetValue(start, count, styleId);
      _ranges = null;
    }

    /// <summary>
    /// Unlike SetStyle, keeps each existing style in the span and merges data into it through
    /// CloneAt. It writes the resulting ids back run by run, then drops the cached ranges.
    /// </summary>
    public void ApplyStyle(int start, int count, AxisData data)
    {
      AnchorCollection<int> existing = _sizeOverrides.Copy();
      existing.KeepRange(start, count);
      AnchorCollection<int> updated = new AnchorCollection<int>();
      foreach (RangeEntry<int> entry in existing)
      {
        int styleId = Context.LayoutOptions.CloneAt(entry.Value, data);
        updated.SetValue(entry.Start, entry.Count, styleId, true);
      }
      foreach (RangeEntry<int> entry in updated)
        _sizeOverrides.SetRun(entry, true);
      _ranges = null;
    }

    public void SetSize(int start, int count, double size)
    {
    }

    public void SetSizeWithUnit(int start, int count, double size, LengthUnit unit)
    {
    }

    public void ResetRange(int start, int count)
    {
    }

    public bool IsDefaultSizeAt(int index)
    {
      // Style 0, or a style with no Size value, counts as default size.
      int styleId = _sizeOverrides.GetValue(index);
      if (styleId == 0)
        return true;

      return !Context.LayoutOptions.GetAt(styleId).HasValue(AxisData.Size);
    }

    public void SetHidden(int start, int count, bool hidden)
    {
    }

    public bool IsHiddenAt(int index)
    {
      int styleId = _sizeOverrides.GetValue(index);
      if (styleId == 0)
        return false;

      return Context.LayoutOptions.GetAt(styleId).IsHidden;
    }

    /// <summary>
    /// Returns the style's Extent when it is 0 or more. An unset Size reads as -1, so the method
    /// then falls back to FallbackSize or DefaultSize. Unlike GetSize, it applies no unit
    /// conversion.
    /// </summary>
    public double GetPointSize(int index)
    {
      int styleId = _sizeOverrides.GetValue(index);
      AxisData data = Context.LayoutOptions.GetAt(styleId);
      if (data.Extent >= 0d)
        return data.Extent;

      double? fallback = FallbackSize;
      if (!fallback.HasValue)
        return DefaultSize;

      return fallback.GetValueOrDefault();
    }

    public double GetSizeInUnit(int index, LengthUnit unit)
    {
      return GetPointSize(index);
    }
  }
}
