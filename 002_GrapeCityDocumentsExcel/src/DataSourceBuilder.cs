/*
 * Builds rich-value records for tables whose items carry references, then chooses the metadata
 * object assigned to loadingContext.Renderer. BuildDataSource takes the ValueTable at
 * loadingContext.Protection.u, lets AddBoundTables append records to it, and passes RowRecord
 * indices to a RichValueMetadata that becomes the Renderer, or null when it ends up with no parts.
 * AddBoundTables works per sheet. Each referenced item becomes a value record through
 * AddValueRecord, each table becomes an array record, and one container record per sheet lists
 * those arrays. GetOrAddNamedDataType and GetOrAddDataType keep UniqueItems free of structures
 * that compare equal, so records of the same shape share one structure index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
  internal static class DataSourceBuilder
  {
    internal static void BuildDataSource(SpreadsheetDocument loadingContext)
    {
      // The dynamic array part is added only when IsSaved is set, and it is added before any rich
      // value part.
      var rsl = new RichValueMetadata();
      if (loadingContext.IsSaved) {
        rsl.AddDynamicArrayPart();
      }

      var rm = loadingContext.Protection.u;

      rm.BuildTables();

      // The count is taken before AddBoundTables runs, so the index list below covers only records
      // that existed beforehand, not the ones binding appends. With 4 existing records the list is
      // 0, 1, 2, 3.
      var taskBaseItemsCount = rm.RowRecords != null ? rm.RowRecords.Count : 0;

      AddBoundTables(loadingContext, rm);
      if (taskBaseItemsCount > 0) {
        var taskIndices = new List<int>();
        for (int i = 0; i < taskBaseItemsCount; i++)
          taskIndices.Add(i);

        rsl.AddRichValuePart(taskIndices);
      }

      // When no part was added, Renderer is set to null rather than to an empty metadata object.
      if (rsl.Parts.Count > 0)
        loadingContext.Renderer = rsl;
      else
        loadingContext.Renderer = null;
    }

    /// <summary>
    /// Appends to data and creates any of its lists that are still null. The container record for a
    /// sheet is added after that sheet's array records, because it stores their RowRecord indices.
    /// </summary>
    private static void AddBoundTables(SpreadsheetDocument loadingContext, ValueTable data)
    {
      if (data == null)
        return;

      // Only sheets whose bi.Footer2 is set are processed, and that value becomes the container
      // record's first value.
      foreach (var sheet in loadingContext.Styles.CachesToSave) {
        if (sheet.bi.Footer2 != null)
        {
          var bndTables = new List<ColumnBinding>();

          // A table counts as bound when at least one of its items has a Reference. Tables with
          // none are skipped, and a sheet with no bound table adds nothing.
          foreach (var t in sheet.be)
          {
            bool hasBndProps = false;
            foreach (var f in t.Items)
            {
              if (f.Reference != null)
              {
                hasBndProps = true;
                break;
              }
            }
            if (hasBndProps)
              bndTables.Add(new ColumnBinding(t.Text, t.Items));
          }

          if (bndTables.Count != 0)
          {
            if (data.RowRecords == null)
            {
              data.RowRecords = new List<RowRecord>();
            }

            if (data.UniqueItems == null)
            {
              data.UniqueItems = new List<RichValueStructure>();
            }

            // The container structure's key order matches the value order written to dsCtrl below.
            // %XLUID gets Footer2, _CRID gets "0", _Display gets the metadata entry index, and
            // each table name gets the index of that table's array record.
            int positionsDtId = GetOrAddNamedDataType(data.UniqueItems, "_array", new RichValueKey2("array", "a"));

            var dsCtrlProps = new List<RichValueKey2>();
            dsCtrlProps.Add(new RichValueKey2("%XLUID", "s"));
            dsCtrlProps.Add(new RichValueKey2("_CRID", "i"));
            dsCtrlProps.Add(new RichValueKey2("_Display", "spb"));
            foreach (var bt in bndTables)
            {
              dsCtrlProps.Add(new RichValueKey2(bt.Name, "r"));
            }               
            int dsControlDtId = GetOrAddNamedDataType(data.UniqueItems, "_datasourcecontainer", dsCtrlProps.ToArray());

            if (data.ExtensionGroups == null)
            {
              data.ExtensionGroups = new List<ExtensionGroup>();
            }

            if (data.OtherItems == null)
            {
              data.OtherItems = new List<RichValueStructure>();
            }

            if (data.ItemLists == null)
            {
              data.ItemLists = new List<List<PropertyBagValue>>();
            }

            if (data.MetaEntries == null)
            {
              data.MetaEntries = new List<PropertyBagEntry>();
            }

            var rowIndices = new List<int>();

            foreach (var bt in bndTables)
            {
              var itemIndices = new int[bt.Cells.Count];
              for (int i = 0; i < bt.Cells.Count; i++)
              {
                var f = bt.Cells[i];
                if (f.Reference != null)
                {
                  // AddValueRecord returns -1 for a reference that is neither a KeyedValue nor an
                  // ItemProperties, so such an item ends up as #NULL! just like an item with no
                  // reference.
                  itemIndices[i] = AddValueRecord(data, f.Reference);
                }
                else
                {
                  itemIndices[i] = -1;
                }
              }

              // Example: a table with two items gives indices [k, -1] when the first item
              // references a KeyedValue stored at record k and the second item has no Reference.
              // The group then holds ("r", k), ("e", "#NULL!") and ("i", "1").
              var tData = new ExtensionGroup(bt.Cells.Count + 1);   // additional _CRID item
              for (int c = 0; c < bt.Cells.Count; c++)
              {
                if (itemIndices[c] >= 0)
                {
                  tData.Items.Add(new NamedValue("r", itemIndices[c].ToString()));
                }
                else
                {
                  tData.Items.Add(new NamedValue("e", "#NULL!"));
                }
              }
              tData.Items.Add(new NamedValue("i", "1"));
              var tDataIndex = data.ExtensionGroups.Count;
              data.ExtensionGroups.Add(tData);

              // Each array record finds its extension group by position, and that position is read
              // before the Add.
              var controlTask = new RowRecord(positionsDtId);

              controlTask.Values.Add(tDataIndex.ToString());
              var controlTaskIndex = data.RowRecords.Count;
              data.RowRecords.Add(controlTask);

              rowIndices.Add(controlTaskIndex);
            }

            // The ^Order structure, the name list and the metadata entry are linked by position.
            // The entry stores the item list's index, and the container stores the entry's index.
            var bindArrayProps = new RichValueStructure { };
            bindArrayProps.jht.Add(new RichValueKey2("^Order", "spba"));
            var propsDtIndex = data.OtherItems.Count;
            data.OtherItems.Add(bindArrayProps);

            // The list holds the table names in discovery order, followed by _CRID, %XLUID and
            // _Display. This differs from the container structure, which puts the three fixed keys
            // first and in another order.
            var datasourceControlProps = new List<PropertyBagValue>();
            foreach (var bt in bndTables)
            {
              datasourceControlProps.Add(new PropertyBagValue("s", bt.Name));
            }
            datasourceControlProps.Add(new PropertyBagValue("s", "_CRID"));
            datasourceControlProps.Add(new PropertyBagValue("s", "%XLUID"));
            datasourceControlProps.Add(new PropertyBagValue("s", "_Display"));

            var ctrlProps = new PropertyBagEntry(propsDtIndex);
            var colsPropertyValue = data.ItemLists.Count;
            data.ItemLists.Add(datasourceControlProps);
            ctrlProps.Values.Add(colsPropertyValue.ToString());

            var ctrlPropsIndex = data.MetaEntries.Count;
            data.MetaEntries.Add(ctrlProps);

            var dsCtrl = new RowRecord(dsControlDtId);

            dsCtrl.Values.Add(sheet.bi.Footer2);

            dsCtrl.Values.Add("0");

            dsCtrl.Values.Add(ctrlPropsIndex.ToString());

            foreach (var idx in rowIndices)
              dsCtrl.Values.Add(idx.ToString());


            data.RowRecords.Add(dsCtrl);


            // Default sections are added only when data has none yet.
            if (data.ItemSections == null)
              data.AddDefaultSections();
          }
        }
      }
    }

    /// <summary>
    /// The candidate structure is built first so that the comparison covers both its name and its
    /// keys. The method returns the index of an equal existing entry, or appends the candidate and
    /// returns its index. Two calls with the same name and keys give the same index.
    /// </summary>
    private static int GetOrAddNamedDataType(List<RichValueStructure> dataTypes, string name, params RichValueKey2[] props)
    {
      var dt = new RichValueStructure(name);
      foreach (var prop in props)
      {
        dt.jht.Add(prop);
      }
      for (int i = 0; i < dataTypes.Count; i++)
      {
        if (dataTypes[i].Equals(dt))
        {
          return i;
        }
      }
      dataTypes.Add(dt);
      return dataTypes.Count - 1;
    }

    private static int GetOrAddDataType(List<RichValueStructure> dataTypes, RichValueStructure dt)
    {
      for (int i = 0; i < dataTypes.Count; i++)
      {
        if (dataTypes[i].Equals(dt))
          return i;
      }
      dataTypes.Add(dt);
      return dataTypes.Count - 1;
    }

    /// <summary>
    /// Returns the new RowRecord's index, or -1 without adding anything. Values are positional, so
    /// an omitted optional value shifts every value after it.
    /// </summary>
    private static int AddValueRecord(ValueTable data, object v)
    {
      #region add data
      RowRecord value = null;
      KeyedValue r = v as KeyedValue;
      if (r != null)
      {
        value = new RowRecord(GetOrAddDataType(data.UniqueItems, RichValueStructure.ForLocalImage(r)));
        value.Values.Add(r.Id.ToString());
        value.Values.Add(r.Rank.ToString());
        if (r.Name != null)
          value.Values.Add(r.Name);
      }
      else
      {
        ItemProperties c = v as ItemProperties;
        if (c != null)
        {
          value = new RowRecord(GetOrAddDataType(data.UniqueItems, RichValueStructure.ForWebImage(c)));
          value.Values.Add(c.Index.ToString());
          value.Values.Add(c.Version.ToString());
          value.Values.Add(c.IsActive ? "1" : "0");
          // For Custom priority the record may carry Weight before the priority and Scale after
          // it. Both are formatted with the invariant culture, so the decimal separator is always
          // '.'. Other priorities write only the priority's ToString text.
          if (c.Priority == ColumnType.Custom)
          {
            if (c.Weight != null)
              value.Values.Add(c.Weight.Value.ToString(CultureInfo.InvariantCulture));
            value.Values.Add(c.Priority.ToString());
            if (c.Scale != null)
              value.Values.Add(c.Scale.Value.ToString(CultureInfo.InvariantCulture));
          }
          else
          {
            value.Values.Add(c.Priority.ToString());
          }
          if (c.Label != null)
            value.Values.Add(c.Label);
        }
      }
      if (value == null)
        return -1;
      var valueTaskIndex = data.RowRecords.Count;
      data.RowRecords.Add(value);
      #endregion

      return valueTaskIndex;
    }

    /// <summary>
    /// Pairs a bound table's Text with its item list. Cells is the same list instance, not a copy.
    /// </summary>
    private class ColumnBinding
    {
      public readonly string Name;
      public readonly List<CellValue2> Cells;

      public ColumnBinding(string str, List<CellValue2> t)
      {
        this.Name = str;
        this.Cells = t;
      }
    }
  }
}
