/*
 * Reads and writes the outline column settings of a worksheet through its SheetDataAccess model,
 * keeping only a lazily created image list of its own. Choosing a new column triggers Refresh,
 * which rebuilds the outline column index and then walks that column's indent levels, passing runs
 * of deeper-indented rows to AddHiddenRows. Check status lives in the Ids collection and spreads
 * from a group summary row to the rows nested under it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    internal class OutlineColumnAdapter : IOutlineColumn
    {
        private readonly WorksheetImpl _worksheet;
        private ImageSourceList _customImages;

        public OutlineColumnAdapter(WorksheetImpl worksheet)
        {
            _worksheet = worksheet;
        }

        public int ColumnIndex
        {
            get => _worksheet.SheetDataAccess.OutlineColumn.SelectedIndex;
            set
            {
                // A changed index is stored and refreshed; re-setting the current index does
                // nothing unless it is -1.
                if (value != _worksheet.SheetDataAccess.OutlineColumn.SelectedIndex)
                {
                    _worksheet.SheetDataAccess.OutlineColumn.SelectedIndex = value;
                    Refresh();
                }
                else
                {
                    // For -1 the index is re-assigned and only the outline column index is
                    // rebuilt, skipping the row pass in Refresh.
                    if (value == -1)
                    {
                        _worksheet.SheetDataAccess.OutlineColumn.SelectedIndex = value;
                        _worksheet.SheetDataAccess.RefreshOutlineColumnIndex(((RangeImpl)_worksheet.Range[0, 0, 1048576, 16384]).RangeSet);
                    }
                }
            }
        }

        /// <summary>
        /// The row pass needs data, so an empty used range stops after the index rebuild.
        /// </summary>
        public void Refresh()
        {
            _worksheet.SheetDataAccess.RefreshOutlineColumnIndex(((RangeImpl)_worksheet.Range[0, 0, 1048576, 16384]).RangeSet);
            var usedRange = _worksheet.SheetDataAccess.GetUsedRange(UsedRangeType.Data | UsedRangeType.Style, null);
            if (usedRange.IsEmpty)
            {
                return;
            }

            // Reads just the selected column, from row 0 to the used range's end.
            var cells = _worksheet.GetRangeData(0, _worksheet.SheetDataAccess.OutlineColumn.SelectedIndex,
                usedRange.Row + usedRange.RowCount, 1);
            // Stack of (start row, indent level) runs, with the deepest run on top.
            var validate = new List<Tuple<int, int>>();
            for (int i = 0; i < cells.GetLength(0); i++)
            {
                if (cells[i, 0] == null)
                {
                    // The walk stops at the first empty cell, so later rows are ignored.
                    break;
                }

                var currentLevel = 0;
                if (cells[i, 0].Alignment != null)
                {
                    currentLevel = cells[i, 0].Alignment.Indent;
                }

                if (validate.Count == 0)
                {
                    validate.Add(new Tuple<int, int>(i, currentLevel));
                    continue;
                }

                // For example, indents 0,1,1,0 on rows 0 to 3 push (0,0) and (1,1); row 2 changes
                // nothing; row 3 pops (1,1) and calls AddHiddenRows(1, 2) for rows 1 and 2, then
                // replaces (0,0) with (3,0) without hiding because its level is 0.
                if (currentLevel > validate[validate.Count - 1].Item2)
                {
                    validate.Add(new Tuple<int, int>(i, currentLevel));
                }
                else
                {
                    var clear = false;
                    // Each deeper run closes here, covering rows from its start up to i minus one.
                    while (validate.Count > 0 && currentLevel < validate[validate.Count - 1].Item2)
                    {
                        clear = true;
                        var ss = validate[validate.Count - 1].Item1;
                        _worksheet.SheetDataAccess.Rows.AddHiddenRows(ss, i - ss);
                        validate.RemoveAt(validate.Count - 1);
                    }

                    // Only after a pop, a run at the same level is also closed when its level is
                    // nonzero, and it is restarted at row i.
                    if (clear && validate.Count > 0 && currentLevel == validate[validate.Count - 1].Item2)
                    {
                        if (validate[validate.Count - 1].Item2 > 0)
                        {
                            var ss = validate[validate.Count - 1].Item1;
                            _worksheet.SheetDataAccess.Rows.AddHiddenRows(ss, i - ss);
                        }

                        validate[validate.Count - 1] = new Tuple<int, int>(i, currentLevel);
                    }
                }
            }

            // Runs left open close at the used range's end; level 0 runs are skipped.
            var rr = usedRange.Row + usedRange.RowCount;
            if (validate.Count > 0)
            {
                for (int i = validate.Count - 1; i >= 0; i--)
                {
                    if (validate[i].Item2 > 0)
                    {
                        var ss = validate[i].Item1;
                        _worksheet.SheetDataAccess.Rows.AddHiddenRows(ss, rr - ss);
                    }
                }
            }
        }

        /// <summary>
        /// These four properties pass straight through to the outline column model; none of them
        /// calls Refresh.
        /// </summary>
        public bool ShowImage
        {
            get => _worksheet.SheetDataAccess.OutlineColumn.IsEnabled;
            set => _worksheet.SheetDataAccess.OutlineColumn.IsEnabled = value;
        }

        public bool ShowCheckBox
        {
            get => _worksheet.SheetDataAccess.OutlineColumn.IsLoaded;
            set => _worksheet.SheetDataAccess.OutlineColumn.IsLoaded = value;
        }

        public bool ShowIndicator
        {
            get => _worksheet.SheetDataAccess.OutlineColumn.AutoRelease;
            set => _worksheet.SheetDataAccess.OutlineColumn.AutoRelease = value;
        }

        public int MaxLevel
        {
            get => _worksheet.SheetDataAccess.OutlineColumn.MaxSize;
            set => _worksheet.SheetDataAccess.OutlineColumn.MaxSize = value;
        }

        public IList<ImageSource> Images
        {
            get
            {
                if (_customImages == null)
                {
                    _customImages = new ImageSourceList(_worksheet);
                }

                return _customImages;
            }
        }

        public ImageSource ExpandIndicator
        {
            // Each read builds a new MemoryStream and ImageSource from the stored tuple, whose
            // Item1 must be a byte[].
            get => new ImageSource(
                new MemoryStream((_worksheet.SheetDataAccess.OutlineColumn.Primary.Item1 as byte[])),
                _worksheet.SheetDataAccess.OutlineColumn.Primary.Item2);
            set =>
                _worksheet.SheetDataAccess.OutlineColumn.Primary =
                    new Tuple<object, Drawing.ImageType>(value.ImageBytes, value.Type);
        }

        public ImageSource CollapseIndicator
        {
            get => new ImageSource(
                new MemoryStream((_worksheet.SheetDataAccess.OutlineColumn.Secondary.Item1 as byte[])),
                _worksheet.SheetDataAccess.OutlineColumn.Secondary.Item2);
            set =>
                _worksheet.SheetDataAccess.OutlineColumn.Secondary =
                    new Tuple<object, Drawing.ImageType>(value.ImageBytes, value.Type);
        }

        public bool GetCheckStatus(int rowIndex)
        {
            if (_worksheet.SheetDataAccess.OutlineColumn.Ids.Contains(rowIndex))
            {
                return true;
            }

            return false;
        }

        public void SetCheckStatus(int rowIndex, bool value)
        {
            // For a group summary row this includes every nested row, so the change applies to the
            // whole group.
            var rows = GetAllRows(rowIndex);
            if (value)
            {
                foreach (var row in rows)
                {
                    _worksheet.SheetDataAccess.OutlineColumn.Ids.Add(row);
                }
            }
            else
            {
                foreach (var row in rows)
                {
                    if (_worksheet.SheetDataAccess.OutlineColumn.Ids.Contains(row))
                    {
                        _worksheet.SheetDataAccess.OutlineColumn.Ids.Remove(row);
                    }
                }
            }
        }

        private IList<int> GetAllRows(int row)
        {
            IList<int> rows = new List<int>();
            rows.Add(row);
            if (_worksheet.SheetDataAccess.Rows.IsRowInGroupSummary(row))
            {
                var usedRange = _worksheet.SheetDataAccess.GetUsedRange(UsedRangeType.Style, null);
                var level = _worksheet.SheetDataAccess.Rows.GetOutlineLevelIndex(row);

                // Stops before usedRange.EndRow or at the first row whose level is not deeper than
                // the summary's; for example, a level 0 summary followed by levels 1,2,1,0 adds
                // three rows after it.
                for (int i = row + 1; i < usedRange.EndRow; i++)
                {
                    if (_worksheet.SheetDataAccess.Rows.GetOutlineLevelIndex(i) <= level)
                    {
                        break;
                    }

                    rows.Add(i);
                }
            }

            return rows;
        }

        public bool GetCollapsed(int rowIndex)
        {
            return _worksheet.SheetDataAccess.Rows.IsCollapsed(rowIndex);
        }

        public void SetCollapsed(int rowIndex, bool value)
        {
            // SetGroupCollapsed receives the negation of value.
            _worksheet.SheetDataAccess.Rows.SetGroupCollapsed(rowIndex, !value);
        }
    }
}
