/*
 * Exposes a list of pivot field slots as IPivotField views, either as data fields or as axis
 * fields depending on the flag given at construction. Integer indexing reaches every slot,
 * including empty ones, but enumeration skips empty slots, so Count can be larger than the number
 * of items enumerated. Data-field views are cached on the slot's data item, so repeated lookups
 * return the same object, while axis-field views are built anew on each access. Lookup by name
 * falls back to an empty slot when asked for "Values".
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal class PivotFieldCollection : IPivotFields, IEnumerable<IPivotField>, IEnumerable
  {
    private readonly List<PivotFieldSlot> slots;
    private readonly bool isDataFields;

    public PivotFieldCollection(List<PivotFieldSlot> items, bool dataField)
    {
      this.slots = items;
      this.isDataFields = dataField;
    }

    private bool HasEmptySlot
    {
      get
      {
        bool flag = false;
        foreach (PivotFieldSlot axItem in this.slots)
        {
          if (axItem.IsEmpty)
          {
            flag = true;
            break;
          }
        }
        return flag;
      }
    }

    public int Count
    {
      get
      {
        return this.slots.Count;
      }
    }

    /// <summary>
    /// Walks the slots by position and yields only non-empty ones. With slots [field, empty,
    /// field], Count is 3 but two views are produced.
    /// </summary>
    public IEnumerator<IPivotField> GetEnumerator()
    {
      int num1 = 0;
      while (num1 < this.Count)
      {
        if (!this.slots[num1].IsEmpty)
          yield return this[num1];
        int num2 = num1 + 1;
        num1 = num2;
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return (IEnumerator) this.GetEnumerator();
    }

    public IPivotField this[int index]
    {
      get
      {
        PivotFieldSlot slot = this.slots[index];
        // A data-field view is stored in the data item's s member on first access, so later reads
        // of the same slot return that same view instance.
        if (this.isDataFields)
        {
          if (slot.Item.s != null)
            return slot.Item.s as IPivotField;
          slot.Item.s = (object) new PivotFieldView(slot, this.isDataFields);
          return slot.Item.s as IPivotField;
        }
        // An axis-field view is never cached, so two reads of the same index give two distinct
        // view objects over the same slot.
        return (IPivotField) new PivotFieldView(slot, this.isDataFields);
      }
    }

    public IPivotField this[string name]
    {
      get
      {
        // Matches names with an ordinal, case-sensitive comparison and returns the first hit in
        // slot order.
        for (int index = 0; index < this.Count; ++index)
        {
          IPivotField field = this[index];
          if (field != null && field.Name.Equals(name))
            return field;
        }
        // Only the exact string "Values" reaches the empty-slot fallback. The view it returns is
        // built as a non-data view and is not cached.
        if (string.Equals("Values", name, StringComparison.Ordinal))
        {
          foreach (PivotFieldSlot slot in this.slots)
          {
            if (slot.IsEmpty)
              return (IPivotField) new PivotFieldView(slot, false);
          }
        }
        throw new ArgumentOutOfRangeException(nameof (name), (object) name, "Field not found.");
      }
    }
  }
}
