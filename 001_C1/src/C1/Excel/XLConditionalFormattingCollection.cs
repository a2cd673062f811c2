/*
 * Holds the conditional formats of one sheet and moves them through the binary record stream.
 * While loading, a CF record starts a new entry, and each following CFRULE record fills the first
 * empty rule slot of the most recently added entry. While saving, each entry whose first rule is
 * of a kind this writer handles is written, followed by its rules. Rule formulas are read and
 * written relative to the top-left cell of the entry's first range. Row and column insertions on
 * the owning sheet shift every stored range.
 */
namespace C1.Excel
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a collection of conditional formatting configurations associated with the sheet.
    /// </summary>
    public class XLConditionalFormattingCollection : Collection<XLConditionalFormatting>
    {
        private XLSheet _sheet;

        /// <summary>
        /// Only this constructor sets the owning sheet; the private setter keeps outside code from
        /// rebinding the collection later.
        /// </summary>
        internal XLConditionalFormattingCollection(XLSheet sheet)
        {
            this.Sheet = sheet;
        }

        /// <summary>
        /// Gets the XLSheet the conditional formattings collection is associated with.
        /// </summary>
        public XLSheet Sheet
        {
            get
            {
                return this._sheet;
            }

            private set
            {
                this._sheet = value;
            }
        }

        #region Clone
        internal XLConditionalFormattingCollection CloneForSheet(XLSheet sheet)
        {
            // Builds a new collection bound to the target sheet, holding each entry's Clone()
            // result, so the two collections never share the same list.
            var clone = new XLConditionalFormattingCollection(sheet);
            foreach (var cf in this)
            {
                clone.Add(cf.Clone());
            }

            return clone;
        }
        #endregion Clone

        #region Load
        internal void ReadRecord(BiffReader reader)
        {
            switch (reader.RecordType)
            {
                case RecordType.CF:
                    var cf = new XLConditionalFormatting();
                    cf.LoadRecord(reader);
                    this.Add(cf);
                    break;
                case RecordType.CFRULE:
                    // A CFRULE record depends on a preceding CF record; if no entry has been read
                    // yet, the rule record is skipped.
                    var count = this.Count;
                    if (count > 0)
                    {
                        XLConditionalFormatting last = this[count - 1];
                        // Rules are anchored to the first range's top-left corner, falling back to
                        // row 0, column 0 when the entry has no ranges.
                        var firstRow = last.Ranges.Count > 0 ? last.Ranges[0].RowFirst : 0;
                        var firstCol = last.Ranges.Count > 0 ? last.Ranges[0].ColumnFirst : 0;
                        foreach (var nextRule in last.Rules)
                        {
                            // Only the first empty rule slot is filled; when every slot is already
                            // filled, the record is dropped.
                            if (nextRule.IsEmpty)
                            {
                                nextRule.LoadRecord(reader, this.Sheet, firstRow, firstCol);
                                break;
                            }
                        }
                    }

                    break;
            }
        }
        #endregion Load

        #region Save
        internal void WriteRecords(BiffWriter writer)
        {
            // index counts only the entries actually written, so skipped entries leave no gaps in
            // the numbers passed to Save.
            int index = 0;
            for (int i = 0; i < this.Count; i++)
            {
                var cf = this[i];
                if (cf.Rules.Count == 0)
                {
                    continue;
                }

                // The first rule's kind decides for the whole entry. These kinds, like entries
                // with no rules at all, are left out of the output.
                switch (cf.Rules[0].Type)
                {
                    case XLConditionalFormattingRuleType.None:
                    case XLConditionalFormattingRuleType.ColorScale:
                    case XLConditionalFormattingRuleType.DataBars:
                    case XLConditionalFormattingRuleType.IconSet:
                    case XLConditionalFormattingRuleType.Top10:
                        continue;
                }

                cf.Save(writer, index++);
                // The same anchor used when loading is used here, so rules round-trip against the
                // same top-left cell.
                var firstRow = cf.Ranges.Count > 0 ? cf.Ranges[0].RowFirst : 0;
                var firstCol = cf.Ranges.Count > 0 ? cf.Ranges[0].ColumnFirst : 0;
                foreach (var rule in cf.Rules)
                {
                    rule.Save(writer, this.Sheet, firstRow, firstCol);
                }
            }
        }
        #endregion Save

        #region InsertRows
        internal void ShiftRowsInserted(XLSheet sheet, int index, int count)
        {
            // Insertions on another sheet are ignored, since this collection only tracks its own
            // sheet's ranges.
            if (this.Sheet != sheet)
            {
                return;
            }

            // An insertion at or past the last row leaves the ranges untouched; for example, with
            // 10 rows, inserting at index 10 does nothing here.
            if (index >= sheet.Rows.Count)
            {
                return;
            }

            for (int i = 0; i < this.Count; i++)
            {
                foreach (var r in this[i].Ranges)
                {
                    r.IncreaseRows(index, count);
                }
            }
        }
        #endregion InsertRows

        #region InsertCols
        internal void ShiftColumnsInserted(XLSheet sheet, int index, int count)
        {
            if (this.Sheet != sheet)
            {
                return;
            }

            // This is the column counterpart of the row guard: with 5 columns, inserting at index
            // 5 or later shifts nothing.
            if (index >= sheet.Columns.Count)
            {
                return;
            }

            for (int i = 0; i < this.Count; i++)
            {
                foreach (var r in this[i].Ranges)
                {
                    r.IncreaseCols(index, count);
                }
            }
        }
        #endregion InsertCols
    }
}
