using GrapeCity.Documents.Excel.TemplateSpread;

/// <summary>
/// A run of cells of one kind in a row of the template's cell grid (ValueRun, EmptyRun): where it
/// starts and how long it is, its values by index, and how it is copied, cut, moved and joined.
/// </summary>
internal interface CellRun
{
    RunKind Kind { get; }

    /// <summary>The run's values (or null for an empty run).</summary>
    object Data { get; }

    int StartIndex { get; set; }

    int Length { get; }

    /// <summary>One past the run's last index.</summary>
    int EndIndex { get; }

    object GetValueAt(int index);

    void SetValueAt(int index, object value);

    void Append(object value);

    /// <summary>Moves the run by offset indexes.</summary>
    void Shift(int offset);

    CellRun Clone();

    /// <summary>The part of the run from start, count indexes long.</summary>
    CellRun Slice(int start, int count);

    /// <summary>Cuts the run at index and gives the part from there on.</summary>
    CellRun SplitAt(int index);

    /// <summary>Joins a following run of the same kind to this one; false when they cannot be joined.</summary>
    bool TryAppend(CellRun other);
}
