/*
 * Holds one position in a pivot table's field list: either a real field with an optional data
 * item, or an empty placeholder tied to a table and an axis orientation. The comparer orders slots
 * by position, reading a field's bz value or, for a placeholder, the index of -2 in the matching
 * axis list.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class PivotFieldSlot
  {
    private readonly PivotFieldOrientation orientation;

    private readonly PivotTableModel table;

    private PivotField field;

    private CellKey item;

    /// <summary>
    /// Used for real fields, which leaves table and orientation at their defaults.
    /// </summary>
    public PivotFieldSlot(PivotField axItem, CellKey dataItem)
    {
        this.field = axItem;
        this.item = dataItem;
    }

    /// <summary>
    /// Used for the placeholder slot, which has neither a field nor a data item and is read through
    /// its owner table.
    /// </summary>
    public PivotFieldSlot(PivotTableModel owner, PivotFieldOrientation orientation)
    {
        this.table = owner;
        this.orientation = orientation;
    }

    public PivotFieldOrientation Orientation
    {
      get
      {
        return this.orientation;
      }
    }

    public PivotTableModel Table
    {
      get
      {
        return this.table;
      }
    }

    public bool IsEmpty
    {
      get
      {
        // A slot counts as empty only when both the field and the data item are null.
        return this.field == null && this.item == null;
      }
    }

    public PivotField Field
    {
      get
      {
        return this.field;
      }
      private set
      {
        this.field = value;
      }
    }

    public CellKey Item
    {
      get
      {
        return this.item;
      }
      private set
      {
        this.item = value;
      }
    }

    public static IComparer<PivotFieldSlot> Comparer
    {
      get
      {
        return PivotFieldSlot.defaultComparer;
      }
    }

    private static readonly IComparer<PivotFieldSlot> defaultComparer = (IComparer<PivotFieldSlot>) new PivotFieldSlot.SlotComparer();

    private class SlotComparer : IComparer<PivotFieldSlot>
    {
      /// <summary>
      /// A slot without a field is positioned through its Table, so such a slot must come from the
      /// owner constructor. A placeholder on any orientation other than ColumnField is looked up on
      /// the row axis.
      /// </summary>
      public int Compare(PivotFieldSlot x, PivotFieldSlot y)
      {
        int num1;
        if (x.Field != null)
          num1 = x.Field.bz;
        else if (x.Orientation == PivotFieldOrientation.ColumnField)
          num1 = x.Table.colAxis.IndexOf(-2);
        else
          num1 = x.Table.rowAxis.IndexOf(-2);
        int num2;
        if (y.Field != null)
          num2 = y.Field.bz;
        else if (y.Orientation == PivotFieldOrientation.ColumnField)
          num2 = y.Table.colAxis.IndexOf(-2);
        else
          num2 = y.Table.rowAxis.IndexOf(-2);
        // Subtracting the positions gives the sign the sort needs. For example, positions 3 and 1
        // give 2, so x sorts after y.
        return num1 - num2;
      }
    }
  }
}
