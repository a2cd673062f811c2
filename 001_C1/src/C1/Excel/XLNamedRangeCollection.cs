/*
 * Keeps a book's defined names in order and keeps cell formulas consistent with that order.
 * Formula name tokens refer to names by 1-based position, so every insert shifts later positions
 * up by one. Every removal either drops formulas that use a removed name or shifts later positions
 * down. Names are looked up case-insensitively, and a duplicate is refused only when the first
 * entry with the same text has the same non-negative sheet index. Adding cell ranges binds them to
 * the owning book, and row or column shifts on a sheet are pushed into each name's ranges while
 * clearing cached formula state.
 */
namespace C1.Excel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of XLNamedRange objects.
    /// </summary>
    /// <seealso cref="XLSheet.NamedRanges"/>
    /// <seealso cref="C1XLBook.NamedRanges"/>
    public class XLNamedRangeCollection : IEnumerable
    {
        #region Fields

        /// <summary>
        /// May be null. RemoveHandler and InsertHandler then skip formula maintenance, and ranges
        /// added through Add(string, XLCellRange[]) keep their sheet indices unchanged.
        /// </summary>
        internal C1XLBook ownerBook;
        /// <summary>
        /// Order matters: the entry at position i corresponds to NameIndex i + 1 in formula name
        /// tokens, as RemoveHandler and InsertHandler assume.
        /// </summary>
        private List<XLNamedRange> _namedRanges;

        #endregion

        #region C'Tors

        internal XLNamedRangeCollection(C1XLBook book)
        {
            _namedRanges = new List<XLNamedRange>();
            ownerBook = book;
        }

        #endregion

        #region IEnumerable implementation 

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Hands out the list's own enumerator, so adding or removing while a foreach over this
            // collection runs makes the enumerator throw.
            return _namedRanges.GetEnumerator();
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Gets the number of XLNamedRange objects in this collection.
        /// </summary>
        public int Count
        {
            get
            {
                return _namedRanges.Count;
            }
        }
        /// <summary>
        /// The book this XLNamedRangeCollection belongs to (can be local or global).
        /// </summary>
        /// <seealso cref="XLSheet.NamedRanges"/>
        /// <seealso cref="C1XLBook.NamedRanges"/>
        public C1XLBook Book
        {
            get
            {
                return this.ownerBook;
            }
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        public void Clear()
        {
            // Formulas are processed before the list is emptied because RemoveHandler checks
            // indices against the current count. On an empty list, lastIndex is -1 and the handler
            // returns at once.
            RemoveHandler(0, _namedRanges.Count - 1);
            _namedRanges.Clear();
        }

        /// <summary>
        /// Determines whether a XLNamedRange is in the collection.
        /// </summary>
        /// <param name="namedRange">The object to locate.</param>
        /// <returns>
        /// true if the object is found in the collection; otherwise, false.
        /// </returns>
        public bool Contains(XLNamedRange namedRange)
        {
            return _namedRanges.Contains(namedRange);
        }

        /// <summary>
        /// Determines whether a XLNamedRange with a given name is in the collection.
        /// </summary>
        /// <param name="name">The name of the object to locate.</param>
        /// <returns>
        /// true if the object is found in the collection; otherwise, false.
        /// </returns>
        public bool Contains(string name)
        {
            return IndexOf(name) != -1;
        }

        /// <summary>
        /// Returns the zero-based index of the first occurrence of a XLNamedRange 
        /// element in the whole collection.
        /// </summary>
        /// <param name="nr">The object to locate.</param>
        /// <returns>
        /// The zero-based index of the first occurrence of <paramref name="nr"/> 
        /// element in the entire collection, if found; otherwise, –1.
        /// </returns>
        public int IndexOf(XLNamedRange nr)
        {
            return _namedRanges.IndexOf(nr);
        }

        /// <summary>
        /// Returns the zero-based index of the first occurrence of a XLNamedRange 
        /// element with a given name in the whole collection.
        /// </summary>
        /// <param name="name">The name of the object to locate.</param>
        /// <returns>
        /// The zero-based index of the first occurrence of a XLNamedRange 
        /// element with a given name in the entire collection, if found; otherwise, –1.
        /// </returns>
        public int IndexOf(string name)
        {
            for (int i = 0; i < _namedRanges.Count; ++i)
            {
                // Both sides are upper-cased with the current culture, and the first match wins. A
                // null name throws here once the list holds at least one element.
                if (_namedRanges[i].Name.ToUpper().Equals(name.ToUpper()))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Removes the first occurrence of a specific XLNamedRange object 
        /// from the whole collection.
        /// </summary>
        /// <param name="nr">The object to remove.</param>
        /// <returns>
        /// true if <paramref name="nr"/> is successfully removed; otherwise, false.
        /// </returns>
        public bool Remove(XLNamedRange nr)
        {
            // Matches by the default equality of XLNamedRange, unlike IndexOf(string), which
            // matches by name.
            int index = _namedRanges.IndexOf(nr);
            if (index != -1)
            {
                RemoveAt(index);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the first occurrence of a specific XLNamedRange object 
        /// from the whole collection.
        /// </summary>
        /// <param name="name">The name of the object to remove.</param>
        public void Remove(string name)
        {
            int index = IndexOf(name);
            // Unlike the overload taking an XLNamedRange, a missing name throws instead of
            // returning false.
            if (index < 0)
            {
                throw new IndexOutOfRangeException(string.Format("Named range '{0}' not found.", name));
            }

            RemoveAt(index);
        }

        /// <summary>
        /// Removes the element at the specified index of the whole collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        public void RemoveAt(int index)
        {
            // The handler runs before the list changes because it validates the index against the
            // list as it still is. An out-of-range index makes the handler return silently, and
            // then List.RemoveAt throws.
            RemoveHandler(index, index);
            _namedRanges.RemoveAt(index);
        }

        /// <summary>
        /// Adds a XLNamedRange object to the end of the collection.
        /// <para>See also <see cref="Add(string, XLCellRange)"/>.</para>
        /// </summary>
        /// <param name="namedRange">The XLNamedRange to be added to the end of the whole collection.</param>
        /// <returns>The  XLNamedRange that is added.</returns>
        public XLNamedRange Add(XLNamedRange namedRange)
        {
            // Inserting at Count fails InsertHandler's bounds check, so no formula token is
            // renumbered; no existing name changes position in that case.
            return Insert(Count, namedRange);
        }

        /// <summary>
        /// Adds a named range to specified cell range.
        /// <para>See also <see cref="Add(XLNamedRange)"/>.</para>
        /// </summary>
        /// <param name="name">The name of the named range to be added to the end of the whole collection.</param>
        /// <param name="cellRange">The cell range this named range should point to.</param>
        /// <returns>The  XLNamedRange that is added.</returns>
        public XLNamedRange Add(string name, XLCellRange cellRange)
        {
            return Add(name, new XLCellRange[] { cellRange });
        }

        /// <summary>
        /// Adds a named range to specified cell ranges.
        /// <para>See also <see cref="Add(XLNamedRange)"/>.</para>
        /// </summary>
        /// <param name="name">The name of the named range to be added to the end of the whole collection.</param>
        /// <param name="cellRanges">The cell ranges this named range should point to.</param>
        /// <returns>The  XLNamedRange that is added.</returns>
        public XLNamedRange Add(string name, XLCellRange[] cellRanges)
        {
            // Invalid input yields null rather than an exception, so callers must check the
            // result.
            if (string.IsNullOrEmpty(name) || cellRanges == null || cellRanges.Length == 0)
            {
                return null;
            }

            foreach (XLCellRange cr in cellRanges)
            {
                // An empty range is accepted only when it is the max range. A null or other empty
                // entry aborts the whole add, while earlier entries in the array keep the Book
                // already assigned to them.
                if (cr == null || (cr.IsEmpty && !cr.IsMaxRange))
                {
                    return null;
                }

                cr.Book = this.ownerBook;
                // A range with no sheet (SheetFrom -1) is widened to every sheet in the book; for
                // example, with 3 sheets it spans sheets 0 to 2.
                if (ownerBook != null && cr.SheetFrom == -1 && !cr.IsMaxRange)
                {
                    cr.SheetFrom = 0;
                    cr.SheetTo = ownerBook.Sheets.Count - 1;
                }
            }

            return Add(new XLNamedRange(this.ownerBook, name, cellRanges));
        }

        internal XLNamedRange AddFromStack(string name, Stack<FormulaToken> tokens)
        {
            // A null name, a missing stack or an empty stack gives null instead of a named range.
            if (string.IsNullOrEmpty(name) || tokens == null || tokens.Count == 0)
            {
                return null;
            }

            return Add(new XLNamedRange(this.ownerBook, name, tokens));
        }

        /// <summary>
        /// Adds a named range to a single cell.
        /// <para>See also <see cref="Add(XLNamedRange)"/>.</para>
        /// </summary>
        /// <param name="name">The name of the XLNamedRange to be added to the end of the whole collection.</param>
        /// <param name="sheet">Sheet of the cell.</param>
        /// <param name="rowIndex">0-based row index of the cell.</param>
        /// <param name="colIndex">0-based column index of the cell.</param>
        /// <returns>The XLNamedRange that is added.</returns>
        public XLNamedRange Add(string name, XLSheet sheet, int rowIndex, int colIndex)
        {
            // Builds a one-cell range with default reference types in all four positions.
            return Add(name, new XLCellRange(sheet, rowIndex, rowIndex, colIndex, colIndex, default(XLReferenceType), default(XLReferenceType), default(XLReferenceType), default(XLReferenceType)));
        }

        /// <summary>
        /// Adds a named range to a single cell in a range of sheets.
        /// <para>See also <see cref="Add(XLNamedRange)"/>.</para>
        /// </summary>
        /// <param name="name">The name of the XLNamedRange to be added to the end of the whole collection.</param>
        /// <param name="firstSheetIndex">0-based index of the first sheet in range.</param>
        /// <param name="lastSheetIndex">0-based index of the last sheet in range.</param>
        /// <param name="rowIndex">0-based index of the row in range.</param>
        /// <param name="colIndex">0-based index of the column in range.</param>
        /// <returns>The XLNamedRange that is added.</returns>
        public XLNamedRange Add(string name, int firstSheetIndex, int lastSheetIndex, int rowIndex, int colIndex)
        {
            // Sheet indices are passed through as given, so this range skips the SheetFrom -1
            // widening in the array overload.
            return Add(name, new XLCellRange(firstSheetIndex, lastSheetIndex, rowIndex, rowIndex, colIndex, colIndex, default(XLReferenceType), default(XLReferenceType), default(XLReferenceType), default(XLReferenceType)));
        }

        /// <summary>
        /// Adds a named range to a range of cells.
        /// <para>See also <see cref="Add(XLNamedRange)"/>.</para>
        /// </summary>
        /// <param name="name">The name of the XLNamedRange to be added to the end of the whole collection.</param>
        /// <param name="sheet">Sheet of the cell.</param>
        /// <param name="rowIndex">0-based index of the first row in range.</param>
        /// <param name="colIndex">0-based index of the first column in range.</param>
        /// <param name="rowCount">Number of consecutive rows in range.</param>
        /// <param name="colCount">Number of consecutive columns in range.</param>
        /// <returns>The XLNamedRange that is added.</returns>
        public XLNamedRange Add(string name, XLSheet sheet, int rowIndex, int colIndex, int rowCount, int colCount)
        {
            // Counts become inclusive last indices: rowIndex 2 with rowCount 3 covers rows 2 to 4.
            // A count of 0 gives a last index one below the first.
            return Add(name, new XLCellRange(sheet, rowIndex, rowIndex + rowCount - 1, colIndex, colIndex + colCount - 1, default(XLReferenceType), default(XLReferenceType), default(XLReferenceType), default(XLReferenceType)));
        }

        /// <summary>
        /// Inserts an element into the whole collection at the specified index.
        /// <para>See also <see cref="Add(XLNamedRange)"/>.</para>
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="namedRange"/> should be inserted.</param>
        /// <param name="namedRange">The XLNamedRange to insert.</param>
        /// <returns>The XLNamedRange that is inserted.</returns>
        public XLNamedRange Insert(int index, XLNamedRange namedRange)
        {
            // Empty names are dropped unless they are built-in, name-only or hidden; the null
            // return then propagates out of every Add overload.
            if (namedRange.IsEmpty && !namedRange.IsBuiltInName && !namedRange.IsNameOnly && !namedRange.IsHiddenName)
            {
                return null;
            }

            // The duplicate check runs before any state changes, so a rejected name leaves both
            // the list and the formulas untouched.
            if (IsDuplicate(namedRange))
            {
                throw new ArgumentException(Strings.NamedRangeAlreadyInBook);
            }

            namedRange._book = ownerBook;
            // Tokens are renumbered before the insert because InsertHandler checks index against
            // the old count. For example, inserting at 1 into 3 names raises every token whose
            // NameIndex is 2 or more by one.
            InsertHandler(index);
            _namedRanges.Insert(index, namedRange);
            return namedRange;
        }

        /// <summary>
        /// A collection element.
        /// </summary>
        /// <param name="index">The zero-based index of the element to get.</param>
        /// <returns>The element at the specified index.</returns>
        public XLNamedRange this[int index]
        {
            get
            {
                // Out-of-range indices return null instead of throwing, unlike List indexing.
                if (index >= 0 && index < Count)
                {
                    return _namedRanges[index];
                }

                return null;
            }
        }

        /// <summary>
        /// A collection element that has a specific name.
        /// </summary>
        /// <param name="name">The name of the element to get.</param>
        /// <returns>The element with the specified name.</returns>
        public XLNamedRange this[string name]
        {
            get
            {
                // Uses the same case-insensitive first match as IndexOf(string), returning null
                // when nothing matches.
                int index = IndexOf(name);
                if (index != -1)
                {
                    return _namedRanges[index];
                }

                return null;
            }
        }

        #endregion

        #region Non-public methods

        internal bool IsDuplicate(XLNamedRange namedRange)
        {
            // Built-in names, names with no book and names with a negative SheetIndex are never
            // reported as duplicates. Only the first entry matching the name is compared.
            if (namedRange.Book != null && !namedRange.IsBuiltInName && namedRange.SheetIndex >= 0)
            {
                int index = IndexOf(namedRange.Name);
                if (index != -1)
                {
                    XLNamedRange nr = _namedRanges[index];
                    if (nr.SheetIndex >= 0 && namedRange.SheetIndex >= 0 && nr.SheetIndex == namedRange.SheetIndex)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal XLNamedRangeCollection CloneFor(C1XLBook book)
        {
            // Cloned names go straight into the list, bypassing Insert, so neither the duplicate
            // check nor formula renumbering runs for the copy.
            var clone = new XLNamedRangeCollection(book);
            foreach (XLNamedRange nr in this)
            {
                clone._namedRanges.Add(nr.Clone(book));
            }

            return clone;
        }

        /// <summary>
        /// Remove the invalid named ranges after loading.
        /// </summary>
        internal void RemoveInvalid()
        {
            // After RemoveAt, i steps back so the element that slid into position i is examined
            // next. For example, removing index 2 of 5 makes the old index 3 the new index 2.
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i] == null || !this[i].ShouldBeKept)
                {
                    this.RemoveAt(i);
                    i--;
                }
            }
        }

        private void RemoveHandler(int startIndex, int lastIndex)
        {
            // Empty or out-of-range spans return without touching formulas; the caller still
            // changes the list afterwards. When KeepFormulas is false, no formula is touched at
            // all.
            if (ownerBook == null || startIndex > lastIndex || startIndex < 0 || lastIndex >= _namedRanges.Count)
            {
                return;
            }

            // Remove formulas referring to the removed named ranges
            if (ownerBook.KeepFormulas)
            {
                foreach (XLSheet sheet in ownerBook.Sheets)
                {
                    // One ReferenceEnumerator per sheet collects the array formulas dropped below.
                    // Cells visited later in that sheet whose formula contains a name and
                    // references one of the collected targets also lose their formula.
                    ReferenceEnumerator v = new ReferenceEnumerator(sheet);
                    for (int i = 0; i < sheet.Rows.Count; i++)
                    {
                        XLRow r = sheet.Rows[i];
                        if (r._cells != null)
                        {
                            for (int j = 0; j < r._cells.Count; j++)
                            {
                                XLCell c = r._cells[j];

                                if (c == null || c._formula == null)
                                {
                                    continue;
                                }

                                if (c._formula.ContainsName)
                                {
                                    foreach (ReferenceTarget target in v)
                                    {
                                        if (c._formula.References(target))
                                        {
                                            c._formula = null;
                                            break;
                                        }
                                    }
                                }

                                if (c._formula == null)
                                {
                                    continue;
                                }

                                bool isArray = c._formula.IsArray;
                                // Array formulas keep their tokens in _arrayPtgs and others in
                                // _refPtgs, so the list scanned matches the formula kind.
                                var tokens = isArray ? c._formula._arrayPtgs : c._formula._refPtgs;
                                foreach (FormulaToken token in tokens)
                                {
                                    if (token is NameToken)
                                    {
                                        // NameIndex is 1-based, hence the minus one. For example,
                                        // removing positions 1 to 2 clears a formula whose token
                                        // has NameIndex 3 (position 2) and turns NameIndex 5 into
                                        // 3.
                                        int namedIndex = ((NameToken)token).NameIndex - 1;
                                        if (startIndex <= namedIndex && lastIndex >= namedIndex)
                                        {
                                            if (isArray)
                                            {
                                                v.Add(c._formula);
                                            }

                                            // Clearing _formula drops the whole formula from the
                                            // cell, and the break stops scanning its remaining
                                            // tokens.
                                            c._formula = null;
                                            break;
                                        }
                                        else if (namedIndex > lastIndex)
                                        {
                                            ((NameToken)token).NameIndex -= lastIndex - startIndex + 1;

                                            // Compiled token forms are cleared so no cached form
                                            // still holds the old index.
                                            c._formula._compiledTokens = null;
                                            c._formula._compiledSharedTokens = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void InsertHandler(int index)
        {
            // An index at or beyond Count (an append) returns early, since no existing name moves.
            // Unlike removal, this runs regardless of KeepFormulas.
            if (ownerBook == null || index < 0 || index >= _namedRanges.Count)
            {
                return;
            }

            // Shift name indices in formulas referring to named ranges after the inserted one
            foreach (XLSheet sheet in ownerBook.Sheets)
            {
                for (int i = 0; i < sheet.Rows.Count; i++)
                {
                    XLRow r = sheet.Rows[i];
                    if (r._cells == null)
                    {
                        continue;
                    }

                    for (int j = 0; j < r._cells.Count; j++)
                    {
                        XLCell c = r._cells[j];
                        if (c == null || c._formula == null)
                        {
                            continue;
                        }

                        var tokens = c._formula.IsArray ? c._formula._arrayPtgs : c._formula._refPtgs;
                        foreach (FormulaToken token in tokens)
                        {
                            // Tokens pointing at or after the insert position move up by one,
                            // keeping them on the same name.
                            if (token is NameToken && ((NameToken)token).NameIndex - 1 >= index)
                            {
                                ((NameToken)token).NameIndex += 1;
                                c._formula._compiledTokens = null;
                                c._formula._compiledSharedTokens = null;
                            }
                        }
                    }
                }
            }
        }

        internal void ResetSheetCaches(XLSheet sheet, int i)
        {
            for (int kk = 0; kk < this.Count; kk++)
            {
                // Every name whose Book lists the given sheet has its cached formula cleared.
                if (this[kk].Book.Sheets.Contains(sheet))
                {
                    this[kk]._formulaCache = null;
                }
            }
        }

        internal void ApplyRowShift(XLSheet sheet, int index, int count)
        {
            for (int kk = 0; kk < this.Count; kk++)
            {
                if (this[kk].Book.Sheets.Contains(sheet))
                {
                    foreach (XLCellRange cr in this[kk].CellRanges)
                    {
                        // Each range is shifted relative to the given sheet, then the name's
                        // cached formula is cleared so it no longer reflects the old cell
                        // positions.
                        cr.IncreaseRowsBase(sheet, index, count);
                    }

                    this[kk]._formulaCache = null;
                }
            }
        }

        internal void ApplyColumnShift(XLSheet sheet, int index, int count)
        {
            for (int kk = 0; kk < this.Count; kk++)
            {
                if (this[kk].Book.Sheets.Contains(sheet))
                {
                    foreach (XLCellRange cr in this[kk].CellRanges)
                    {
                        // This mirrors ApplyRowShift for columns: ranges shift, then the cache is
                        // cleared.
                        cr.IncreaseColsBase(sheet, index, count);
                    }

                    this[kk]._formulaCache = null;
                }
            }
        }

        #endregion
    }
}
