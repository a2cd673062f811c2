/*
 * Shared logic for form controls that hold a bounded integer, used by the scroll bar and the
 * spinner. Max, Min and SmallChange are kept on fields of ControlModel.Parent, and each must lie
 * in 0..30000. Value prefers the number in the linked cell, clamps it to Min..Max and caches it on
 * the model, falling back to the cached number when the cell gives no finite number; setting Value
 * writes the model, the control format and the linked cell.
 */
using GrapeCity.Documents.Excel.Drawing;
using System;

namespace GrapeCity.Documents.Excel.Forms
{
  // These controls are special form controls and have IRange Properties, which need to be based on ICellLinkControl to implement.
  internal abstract class RangeControlBase<TSelf, TInterface> : FormControl2<TSelf, TInterface>, IRangeBase, ICellLinkControl<int> where TSelf : FormControl2<TSelf, TInterface>, TInterface, new() where TInterface : IControl<TInterface>
  {
    protected static void ValidateScrollValue(int value)
    {
      if(value < 0 || value > 30000)
        throw new ArgumentOutOfRangeException("value", "Scroll value must be between 0 and 30000.");
    }

    public int Max
    {
      get
      {
        return ControlModel.Parent.Color ?? 0;
      }
      set
      {
        RangeControlBase<TSelf, TInterface>.ValidateScrollValue(value);
        ControlModel.Parent.Color = value;
      }
    }

    public int Min
    {
      get
      {
        return ControlModel.Parent.Weight ?? 0;
      }
      set
      {
        RangeControlBase<TSelf, TInterface>.ValidateScrollValue(value);
        ControlModel.Parent.Weight = value;
      }
    }

    public int SmallChange
    {
      get
      {
        return ControlModel.Parent.Scale ?? 1;
      }
      set
      {
        RangeControlBase<TSelf, TInterface>.ValidateScrollValue(value);
        // 1 is stored as null and the getter turns null back into 1, so the default round-trips
        // without a stored value.
        ControlModel.Parent.Scale = (value == 1 ? (int?)null : value);
      }
    }

    public bool Display3DShading
    {
      get
      {
        return ControlCellHelper.IsUnselected(ControlModel);
      }
      set
      {
        ControlCellHelper.ApplyStateFlag(ControlModel, value, false);
      }
    }

    public IRange LinkedCell
    {
      get
      {
        return ControlCellHelper.GetLinkedRange(ControlModel, Sheet);
      }
      set
      {
        ControlCellHelper.SetLinkedRange(ControlModel, value, Sheet.Worksheet);
      }
    }

    public int Value
    {
      get
      {
        double value = ControlCellHelper.GetDoubleValue(ControlModel, Sheet);

        if(!double.IsNaN(value) && !double.IsInfinity(value))
        {
          // The cell number is truncated, then clamped: 12.7 with Min 0 and Max 10 gives 12, then
          // 10, which this getter also writes back to the model.
          int intValue = (int)value;
          int result = Clamp(intValue);
          ControlModel.Parent.Angle = result;
          return result;
        }

        int val = ControlModel.Parent.Angle ?? 0;
        return Clamp(val);
      }
      set
      {
        // Validation runs on the raw value before clamping, so 40000 throws while 20000 with Max
        // 100 is stored as 100.
        RangeControlBase<TSelf, TInterface>.ValidateScrollValue(value);

        int intValue = Clamp(value);
        ControlModel.Parent.Angle = intValue;
        ControlModel.Drawing.ControlFormat.CurrentValue = intValue;
        IRange linkedRange = ControlCellHelper.GetSingleCell(ControlModel, Sheet);

        if(linkedRange != null)
        {
          linkedRange.Value = intValue;
        }
      }
    }

    /// <summary>
    /// When Max is below Min, Min wins: with Min 5 and Max 3, both 4 and 7 return 5.
    /// </summary>
    private int Clamp(int value)
    {
      if(value < Min)
      {
        return Min;
      }
      if(value > Max)
      {
        return Math.Max(Min, Max);
      }

      return value;
    }
  }
}
