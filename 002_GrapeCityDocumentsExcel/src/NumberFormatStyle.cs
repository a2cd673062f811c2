/*
 * Holds a number format as a property bag with three values: a numeric format id, a format code
 * string and a custom formatter. Each value is read and written through its own static
 * PropertyKey, and these keys are set by field initializers that run in declaration order.
 */
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

namespace GrapeCity.Documents.Excel
{
  internal class NumberFormatStyle : PropertyBag
  {
    /// <summary>
    /// The property is int? and reads through GetValue&lt;int?&gt;, so it can hold null as well as
    /// an id; Define here passes null with typeof(int).
    /// </summary>
    public static readonly PropertyKey NumFmtIdProperty = PropertyKey.Define(nameof (NumFmtId), (object) null, typeof (int), typeof (NumberFormatStyle));
    public static readonly PropertyKey FormatCodeProperty = PropertyKey.Define(nameof (FormatCode), (object) null, typeof (string), typeof (NumberFormatStyle));
    public static readonly PropertyKey CustomFormatterProperty = PropertyKey.Define(nameof (CustomFormatter), (object) null, typeof (IWorksheetStyleData), typeof (NumberFormatStyle));

    public int? NumFmtId
    {
      get => this.GetValue<int?>(NumberFormatStyle.NumFmtIdProperty);
      set => this.SetValue(NumberFormatStyle.NumFmtIdProperty, (object) value);
    }

    public string FormatCode
    {
      get => this.GetValue<string>(NumberFormatStyle.FormatCodeProperty);
      set => this.SetValue(NumberFormatStyle.FormatCodeProperty, (object) value);
    }

    /// <summary>
    /// The formatter is stored as an IWorksheetStyleData reference under its own key, separate from
    /// FormatCode and NumFmtId.
    /// </summary>
    public IWorksheetStyleData CustomFormatter
    {
      get => this.GetValue<IWorksheetStyleData>(NumberFormatStyle.CustomFormatterProperty);
      set => this.SetValue(NumberFormatStyle.CustomFormatterProperty, (object) value);
    }
  }
}
