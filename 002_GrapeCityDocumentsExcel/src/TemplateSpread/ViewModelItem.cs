/*
 * Defines the row or column layout record as a property bag keyed by static PropertyKeys. Each
 * property reads and writes its key and returns the key's default when unset. AxisDataCollection
 * registers these records and hands out integer indexes for them. Its CloneAt builds a new record
 * from a stored one by working on the result of CloneProperties.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class AxisData : PropertyBag
  {
    public static readonly PropertyKey Size;
    public static readonly PropertyKey CustomSize;
    public static readonly PropertyKey Hidden;
    public static readonly PropertyKey BestFit;
    public static readonly PropertyKey TickBot;
    public static readonly PropertyKey TickTop;
    public static readonly PropertyKey OutlineLevel;
    public static readonly PropertyKey Collapsed;
    public static readonly PropertyKey Style;

    public double Extent
    {
      // Reads -1 when no size is set, which AxisLayout.GetPointSize treats as unset.
      get { return GetValue<double>(Size); }
      set { SetValue(Size, value); }
    }

    public bool IsCustomSized
    {
      get { return GetValue<bool>(CustomSize); }
      set { SetValue(CustomSize, value); }
    }

    public bool IsHidden
    {
      get { return GetValue<bool>(Hidden); }
      set { SetValue(Hidden, value); }
    }

    public bool IsBestFit
    {
      get { return GetValue<bool>(BestFit); }
      set { SetValue(BestFit, value); }
    }

    public bool HasTickBottom
    {
      get { return GetValue<bool>(TickBot); }
      set { SetValue(TickBot, value); }
    }

    public bool HasTickTop
    {
      get { return GetValue<bool>(TickTop); }
      set { SetValue(TickTop, value); }
    }

    public int Outline
    {
      get { return GetValue<int>(OutlineLevel); }
      set { SetValue(OutlineLevel, value); }
    }

    public bool IsCollapsed
    {
      get { return GetValue<bool>(Collapsed); }
      set { SetValue(Collapsed, value); }
    }

    public int StyleIndex
    {
      get { return GetValue<int>(Style); }
      set { SetValue(Style, value); }
    }

    static AxisData()
    {
      // Size defaults to -1 so that a real size of 0 or more can be told apart from none. Flags
      // default to false, and OutlineLevel and Style default to 0.
      Size = PropertyKey.Define("Size", -1d, typeof(double), typeof(AxisData));
      CustomSize = PropertyKey.Define("CustomSize", false, typeof(bool), typeof(AxisData));
      Hidden = PropertyKey.Define("Hidden", false, typeof(bool), typeof(AxisData));
      BestFit = PropertyKey.Define("BestFit", false, typeof(bool), typeof(AxisData));
      TickBot = PropertyKey.Define("TickBot", false, typeof(bool), typeof(AxisData));
      TickTop = PropertyKey.Define("TickTop", false, typeof(bool), typeof(AxisData));
      OutlineLevel = PropertyKey.Define("OutlineLevel", 0, typeof(int), typeof(AxisData));
      Collapsed = PropertyKey.Define("Collapsed", false, typeof(bool), typeof(AxisData));
      Style = PropertyKey.Define("Style", 0, typeof(int), typeof(AxisData));
    }

    public AxisData()
    {
    }
  }
}

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class AxisDataCollection
  {
    NamedStyleCollection<AxisData> _entryList = new NamedStyleCollection<AxisData>("axisDatas", "axisDatas");

    public AxisDataCollection()
    {
      // An empty record is registered at construction so the collection already holds an entry
      // before any lookup.
      _entryList.GetOrAdd(new AxisData());
    }

    public int FindIndex(AxisData newEntry)
    {
      return _entryList.GetOrAdd(newEntry);
    }

    /// <summary>
    /// Takes the record at index, fills in what it lacks from newEntry via MergeMissing, registers
    /// the result and returns its index. The merge acts on the CloneProperties result, not on the
    /// stored record at index.
    /// </summary>
    public int CloneAt(int index, AxisData newEntry)
    {
      AxisData old = _entryList.ItemAt(index).CloneProperties() as AxisData;
      old.MergeMissing(newEntry, true);
      return _entryList.GetOrAdd(old);
    }

    public AxisData GetAt(int index)
    {
      return _entryList.ItemAt(index);
    }
  }
}
