/*
 * Collects the image resources that rich-value records refer to and renumbers the records'
 * identifiers to compact slot numbers. BuildImageStore walks the RowRecords of the ValueTable at
 * loadingContext.Protection.u and uses each record's Row to find its structure in UniqueItems. For
 * "_webimage" and "_localImage" structures it reads the identifier value and fetches the
 * ContentEntry at that resource index. CreateImageLookup imports that store into an ImageLookup,
 * which hands out slots in first-seen order. RemapImageIdentifiers then overwrites each identifier
 * value with its slot, so it needs a lookup built from the same document before any remapping.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  internal static class ImageResourceMapper
  {
    private const string WebImageTypeName = "_webimage";
    private const string LocalImageTypeName = "_localImage";
    private const string WebImagePropertyName = "WebImageIdentifier";
    private const string LocalImagePropertyName = "_rvRel:LocalImageIdentifier";

    /// <summary>
    /// Returns an empty store, not null, when the document, its value table or either list is
    /// missing or empty. Example: records whose web identifiers read "7", "3", "7" store resources
    /// 7 and 3 in that order, and the second 7 is skipped as already present.
    /// </summary>
    internal static ImageStore BuildImageStore(SpreadsheetDocument loadingContext)
    {
      ImageStore rsl = new ImageStore();
      if (loadingContext == null || loadingContext.Protection == null) {
        return rsl;
      }

      ValueTable rm = loadingContext.Protection.u;
      if (rm == null || rm.RowRecords == null || rm.RowRecords.Count == 0 || rm.UniqueItems == null || rm.UniqueItems.Count == 0) {
        return rsl;
      }

      foreach (RowRecord vhh in rm.RowRecords) {
        if (vhh == null || vhh.Values == null) {
          continue;
        }

        // Row gives the position of the record's structure in UniqueItems. A value out of range
        // skips the record.
        int num = vhh.Row;
        if (num < 0 || num >= rm.UniqueItems.Count) {
          continue;
        }

        RichValueStructure vii = rm.UniqueItems[num];
        if (vii == null || string.IsNullOrEmpty(vii.jhs)) {
          continue;
        }

        if (vii.jhs == "_webimage") {
          CollectWebImage(loadingContext, vhh, vii, rsl);
        } else if (vii.jhs == "_localImage") {
          CollectLocalImage(loadingContext, vhh, vii, rsl);
        }
      }

      return rsl;
    }

    internal static ImageLookup CreateImageLookup(SpreadsheetDocument loadingContext)
    {
      ImageLookup result = new ImageLookup();
      result.Import(BuildImageStore(loadingContext));
      return result;
    }

    /// <summary>
    /// Rewrites values in place. Identifiers with no slot keep their old text, for example
    /// resources whose entry was null. Because the new values are slot numbers, a second call would
    /// treat them as resource indices.
    /// </summary>
    internal static void RemapImageIdentifiers(SpreadsheetDocument loadingContext, ImageLookup materializationContext)
    {
      if (loadingContext == null || loadingContext.Protection == null || materializationContext == null) {
        return;
      }

      ValueTable rm = loadingContext.Protection.u;
      if (rm == null || rm.RowRecords == null || rm.UniqueItems == null) {
        return;
      }

      foreach (RowRecord vhh in rm.RowRecords) {
        if (vhh == null || vhh.Values == null) {
          continue;
        }

        int num = vhh.Row;
        if (num < 0 || num >= rm.UniqueItems.Count) {
          continue;
        }

        RichValueStructure dataType = rm.UniqueItems[num];
        if (dataType == null || string.IsNullOrEmpty(dataType.jhs)) {
          continue;
        }

        if (dataType.jhs == "_webimage") {
          RemapIdentifier(vhh, dataType, "WebImageIdentifier", materializationContext, true);
        } else if (dataType.jhs == "_localImage") {
          RemapIdentifier(vhh, dataType, "_rvRel:LocalImageIdentifier", materializationContext, false);
        }
      }
    }

    private static void CollectWebImage(SpreadsheetDocument loadingContext, RowRecord item, RichValueStructure dataType, ImageStore rsl)
    {
      // The identifier's position among the structure's keys is also its position among the
      // record's values. A record shorter than that is skipped.
      int num = FindPropertyIndex(dataType, "WebImageIdentifier");
      if (num < 0 || num >= item.Values.Count) {
        return;
      }

      // Unparsable text is skipped. A negative or out-of-range index parses, but
      // GetWebImageResource returns null for it and AddWebImage ignores null.
      if (!TryParseIndex(item.Values[num], out var b) || rsl.ContainsWebImage(b)) {
        return;
      }

      rsl.AddWebImage(b, GetWebImageResource(loadingContext, b));
    }

    private static void CollectLocalImage(SpreadsheetDocument loadingContext, RowRecord item, RichValueStructure dataType, ImageStore rsl)
    {
      int num = FindPropertyIndex(dataType, "_rvRel:LocalImageIdentifier");
      if (num < 0 || num >= item.Values.Count) {
        return;
      }

      if (!TryParseIndex(item.Values[num], out var b) || rsl.ContainsLocalImage(b)) {
        return;
      }

      rsl.AddLocalImage(b, GetLocalImageResource(loadingContext, b));
    }

    /// <summary>
    /// Compares each key's a field with propName and returns the first match, or -1. Null keys are
    /// passed over.
    /// </summary>
    private static int FindPropertyIndex(RichValueStructure dataType, string propName)
    {
      if (dataType == null || dataType.jht == null || string.IsNullOrEmpty(propName)) {
        return -1;
      }

      for (int i = 0; i < dataType.jht.Count; i++) {
        if (dataType.jht[i] != null && dataType.jht[i].a == propName) {
          return i;
        }
      }

      return -1;
    }

    private static void RemapIdentifier(RowRecord item, RichValueStructure dataType, string propName, ImageLookup materializationContext, bool wantWebImage)
    {
      int num = FindPropertyIndex(dataType, propName);
      if (num < 0 || num >= item.Values.Count) {
        return;
      }

      if (!TryParseIndex(item.Values[num], out var num2)) {
        return;
      }

      // wantWebImage selects the web or local slot map. The two numberings are independent, so
      // slot 0 can exist in both.
      bool flag = (wantWebImage ? materializationContext.TryGetWebImageSlot(num2, out var b) : materializationContext.TryGetLocalImageSlot(num2, out b));
      if (flag) {
        item.Values[num] = b.ToString();
      }
    }

    /// <summary>
    /// Null or empty text gives -1 and false. Any other text goes to int.TryParse, which fails on
    /// non-numeric text or values beyond the int range.
    /// </summary>
    private static bool TryParseIndex(string text, out int value)
    {
      if (string.IsNullOrEmpty(text)) {
        value = -1;
        return false;
      }

      return int.TryParse(text, out value);
    }

    /// <summary>
    /// The bounds check and the read from Protection.db both happen while holding
    /// WebRequestHandlers.SyncRoot, while the local counterpart reads Protection.dc without a lock.
    /// Both return null for an out-of-range index or for an entry that is not a ContentEntry.
    /// </summary>
    private static ContentEntry GetWebImageResource(SpreadsheetDocument loadingContext, int resourceIndex)
    {
      lock (WebRequestHandlers.SyncRoot) {
        if (loadingContext == null || loadingContext.Protection == null || resourceIndex < 0 || resourceIndex >= loadingContext.Protection.db.Count) {
          return null;
        }

        return loadingContext.Protection.db.GetValue(resourceIndex) as ContentEntry;
      }
    }

    private static ContentEntry GetLocalImageResource(SpreadsheetDocument loadingContext, int resourceIndex)
    {
      if (loadingContext == null || loadingContext.Protection == null) {
        return null;
      }

      if (resourceIndex < 0 || resourceIndex >= loadingContext.Protection.dc.Count) {
        return null;
      }

      return loadingContext.Protection.dc.GetValue(resourceIndex) as ContentEntry;
    }

    /// <summary>
    /// Keeps each kind's entries keyed by resource index, together with a list of those indices in
    /// insertion order. The Add methods drop null entries and repeats, so each list holds unique
    /// indices that match the dictionary keys.
    /// </summary>
    internal sealed class ImageStore
    {
      private readonly Dictionary<int, ContentEntry> webImagesById = new Dictionary<int, ContentEntry>();

      private readonly Dictionary<int, ContentEntry> localImagesById = new Dictionary<int, ContentEntry>();

      private readonly List<int> webImageOrder = new List<int>();

      private readonly List<int> localImageOrder = new List<int>();

      internal bool ContainsWebImage(int resourceIndex)
      {
        return webImagesById.ContainsKey(resourceIndex);
      }

      internal bool ContainsLocalImage(int resourceIndex)
      {
        return localImagesById.ContainsKey(resourceIndex);
      }

      /// <summary>
      /// Returns a copy, so callers can change it without touching the store. WebImageIds below
      /// returns the live list instead.
      /// </summary>
      internal List<int> GetWebImageIds()
      {
        return new List<int>(webImageOrder);
      }

      internal List<int> GetLocalImageIds()
      {
        return new List<int>(localImageOrder);
      }

      internal ContentEntry GetStoredWebImage(int resourceIndex)
      {
        if (webImagesById.TryGetValue(resourceIndex, out var value)) {
          return value;
        }

        return null;
      }

      internal ContentEntry GetStoredLocalImage(int resourceIndex)
      {
        if (localImagesById.TryGetValue(resourceIndex, out var value)) {
          return value;
        }

        return null;
      }

      internal List<int> WebImageIds()
      {
        return webImageOrder;
      }

      internal List<int> LocalImageIds()
      {
        return localImageOrder;
      }

      internal void AddWebImage(int resourceIndex, ContentEntry rp)
      {
        // The first entry for an index wins, and later adds for that index do nothing.
        if (rp != null && !webImagesById.ContainsKey(resourceIndex)) {
          webImagesById[resourceIndex] = rp;
          webImageOrder.Add(resourceIndex);
        }
      }

      internal void AddLocalImage(int resourceIndex, ContentEntry rp)
      {
        if (rp != null && !localImagesById.ContainsKey(resourceIndex)) {
          localImagesById[resourceIndex] = rp;
          localImageOrder.Add(resourceIndex);
        }
      }
    }

    /// <summary>
    /// Gives each imported resource index a slot equal to its position in the matching entry list,
    /// so WebImages()[slot] is that resource's entry.
    /// </summary>
    internal sealed class ImageLookup
    {
      private readonly ImageStore store = new ImageStore();

      private readonly Dictionary<int, int> webImageSlots = new Dictionary<int, int>();

      private readonly Dictionary<int, int> localImageSlots = new Dictionary<int, int>();

      private readonly List<ContentEntry> webImageEntries = new List<ContentEntry>();

      private readonly List<ContentEntry> localImageEntries = new List<ContentEntry>();

      internal bool HasWebImages()
      {
        return webImageEntries.Count > 0;
      }

      internal bool HasLocalImages()
      {
        return localImageEntries.Count > 0;
      }

      /// <summary>
      /// Returns the live list in slot order.
      /// </summary>
      internal List<ContentEntry> WebImages()
      {
        return webImageEntries;
      }

      internal List<ContentEntry> LocalImages()
      {
        return localImageEntries;
      }

      internal List<int> WebImageIdList()
      {
        return store.GetWebImageIds();
      }

      internal List<int> LocalImageIdList()
      {
        return store.GetLocalImageIds();
      }

      internal ContentEntry FindWebImage(int resourceIndex)
      {
        return store.GetStoredWebImage(resourceIndex);
      }

      internal ContentEntry FindLocalImage(int resourceIndex)
      {
        return store.GetStoredLocalImage(resourceIndex);
      }

      /// <summary>
      /// Each slot is the entry count before its Add, so web ids 7 then 3 get slots 0 and 1.
      /// Entries read from an ImageStore are never null, so neither entry list gains a null.
      /// </summary>
      internal void Import(ImageStore existingMaterialization)
      {
        if (existingMaterialization == null) {
          return;
        }

        foreach (int item in existingMaterialization.WebImageIds()) {
          ContentEntry value = existingMaterialization.GetStoredWebImage(item);
          store.AddWebImage(item, value);
          webImageSlots[item] = webImageEntries.Count;
          webImageEntries.Add(value);
        }

        foreach (int item2 in existingMaterialization.LocalImageIds()) {
          ContentEntry value2 = existingMaterialization.GetStoredLocalImage(item2);
          store.AddLocalImage(item2, value2);
          localImageSlots[item2] = localImageEntries.Count;
          localImageEntries.Add(value2);
        }
      }

      internal bool TryGetWebImageSlot(int resourceIndex, out int newStreamImageIndex)
      {
        return webImageSlots.TryGetValue(resourceIndex, out newStreamImageIndex);
      }

      internal bool TryGetLocalImageSlot(int resourceIndex, out int newStreamImageIndex)
      {
        return localImageSlots.TryGetValue(resourceIndex, out newStreamImageIndex);
      }
    }
  }
}
