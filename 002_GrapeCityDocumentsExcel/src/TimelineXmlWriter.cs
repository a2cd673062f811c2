/*
 * Serializes timeline data into a package as SpreadsheetML XML parts. WriteTimelineCaches writes
 * one numbered timeline cache part per entry in the document's collection. It calls
 * ApplyPivotFilter on each cache, then writes the cache's name, its pivot table list, its filter
 * state and its pivot filter settings. Date ranges in the state go through WriteDateRange.
 * WriteTimelines writes one part per sheet that has timelines. Both methods use the same UTF-8
 * writer settings and a standalone declaration.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
  internal static class TimelineXmlWriter
  {
    public static void WriteTimelineCaches(IPackage package, SpreadsheetDocument document)
    {
      // The loop is 1-based so index can go straight into the part name, while the list is read at
      // index - 1; three entries give timelineCache1.xml to timelineCache3.xml.
      for (int index = 1; index <= document.Pictures.qe.Count; ++index)
      {
        string str = "xl/timelineCaches/timelineCache" + index.ToString() + ".xml";
        IPackageEntry partByUriRaw = package.OpenEntry(str);
        // The parameterless UTF8Encoding constructor emits no byte order mark, so the parts start
        // directly with the XML declaration.
        XmlWriterSettings settings = new XmlWriterSettings()
        {
          Encoding = (Encoding) new UTF8Encoding()
        };
        using (Stream stream = partByUriRaw.Open())
        {
          // The writer is nested inside the stream's using, so it is disposed and flushed into the
          // entry before the stream closes.
          using (XmlWriter writer = XmlWriter.Create(stream, settings))
          {
            SlicerCache4 timelineCache = (object) ((IList<GrapeCity.Documents.Excel.Drawing.DrawingObject>) document.Pictures.qe)[index - 1] as SlicerCache4;
            // ApplyPivotFilter is called before any of the cache's properties are read below.
            timelineCache.ApplyPivotFilter();
            // Passing true writes standalone="yes" in the declaration.
            writer.WriteStartDocument(true);
            writer.WriteStartElement("timelineCacheDefinition", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
            // The x15 prefix is bound to the same namespace as the root element's default
            // namespace.
            writer.WriteAttributeString("xmlns", "x15", (string) null, "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
            writer.WriteAttributeString("xmlns", "mc", (string) null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
            writer.WriteAttributeString("mc", "Ignorable", (string) null, "xr10");
            writer.WriteAttributeString("xmlns", "xr10", (string) null, "http://schemas.microsoft.com/office/spreadsheetml/2016/revision10");
            if (timelineCache.FieldName != null)
              writer.WriteAttributeString("name", timelineCache.FieldName);
            if (timelineCache.PivotFieldName != null)
              writer.WriteAttributeString("sourceName", timelineCache.PivotFieldName);
            // The pivotTables element is left out entirely when Items is null or empty, so no
            // empty container is written.
            if (timelineCache.Items != null && timelineCache.Items.Count > 0)
            {
              writer.WriteStartElement("pivotTables");
              foreach (PivotFieldItem pivotItem in timelineCache.Items)
              {
                writer.WriteStartElement("pivotTable");
                // A negative Index leaves tabId off; for example, an Index of 3 is written as
                // tabId="3", formatted with FormatContext.e.
                if (pivotItem.Index >= 0)
                  writer.WriteAttributeString("tabId", pivotItem.Index.ToString((IFormatProvider) FormatContext.e));
                if (pivotItem.ItemName != null)
                  writer.WriteAttributeString("name", pivotItem.ItemName);
                writer.WriteEndElement();
              }
              writer.WriteEndElement();
            }
            if (timelineCache.Filter != null)
            {
              writer.WriteStartElement("state");
              // singleRangeFilterState appears only when the filter is inactive; the true case is
              // expressed by omitting it.
              if (!timelineCache.Filter.IsActive)
                writer.WriteAttributeString("singleRangeFilterState", "false");
              // These three numeric attributes are always written whenever a Filter exists.
              writer.WriteAttributeString("minimalRefreshVersion", timelineCache.Filter.TopCount.ToString());
              writer.WriteAttributeString("lastRefreshVersion", timelineCache.Filter.Rank.ToString());
              writer.WriteAttributeString("pivotCacheId", timelineCache.Filter.Limit.ToString());
              // The enum name has its first letter lowered when it has at least three characters
              // and does not start with M; a name Xyz would become xyz, while a name starting with
              // M is kept. A null FilterType yields "unknown".
              string input = !timelineCache.Filter.FilterType.HasValue ? "unknown" : timelineCache.Filter.FilterType.ToString();
              if (input.Length >= 3 && !input.StartsWith("M"))
                input = input.Substring(0, 1).ToLower() + input.Substring(1);
              writer.WriteAttributeString("filterType", !timelineCache.Filter.FilterType.HasValue ? "unknown" : input);
              if (timelineCache.Filter.ValueRange != null)
              {
                // selection and bounds each carry startDate and endDate, and either one is omitted
                // when its range is null.
                writer.WriteStartElement("selection");
                TimelineXmlWriter.WriteDateRange(writer, timelineCache.Filter.ValueRange);
                writer.WriteEndElement();
              }
              if (timelineCache.Filter.DynamicRange != null)
              {
                writer.WriteStartElement("bounds");
                TimelineXmlWriter.WriteDateRange(writer, timelineCache.Filter.DynamicRange);
                writer.WriteEndElement();
              }
              writer.WriteEndElement();
            }
            if (timelineCache.Settings != null)
            {
              writer.WriteStartElement("timelinePivotFilter");
              // useWholeDay is written only when ShowNoData is true; otherwise the attribute is
              // absent.
              if (timelineCache.Settings.ShowNoData)
                writer.WriteAttributeString("useWholeDay", "true");
              writer.WriteAttributeString("fld", timelineCache.Settings.ItemIndex.ToString());
              writer.WriteAttributeString("id", timelineCache.Settings.SortOrder.ToString());
              if (timelineCache.Settings.Caption != null)
                writer.WriteAttributeString("name", timelineCache.Settings.Caption.ToString());
              if (timelineCache.Settings.Header != null)
                writer.WriteAttributeString("description", timelineCache.Settings.Header.ToString());
              AutoFilterColumn filterColumn = timelineCache.Settings.SourceFilter;
              // The source filter column is written inside timelinePivotFilter by
              // TableStylesWriter.g with the string "x".
              if (filterColumn != null)
                TableStylesWriter.g(writer, filterColumn, "x");
              writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndDocument();
          }
        }
      }
    }

    /// <summary>
    /// Adds startDate and endDate to whatever element the caller has open, so a start element must
    /// precede the call. The invariant culture and 24-hour pattern turn 5 March 2021 14:07:09 into
    /// "2021-03-05T14:07:09", with no fractional seconds or offset.
    /// </summary>
    public static void WriteDateRange(XmlWriter writer, DateRange range)
    {
      string startDate = range.Start.ToString("yyyy-MM-ddTHH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
      writer.WriteAttributeString("startDate", startDate);
      string endDate = range.End.ToString("yyyy-MM-ddTHH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
      writer.WriteAttributeString("endDate", endDate);
    }

    public static void WriteTimelines(IPackage package, SpreadsheetDocument document)
    {
      // The part counter is separate from the sheet position and advances only when a part is
      // written. A single sheet with timelines gets timeline1.xml even if it is the third sheet.
      int timelineIndex = 1;
      foreach (Worksheet2 sheet in document.GetSheets(false))
      {
        // Sheets with an empty timeline collection produce no part, which keeps the numbering
        // without gaps.
        if (sheet.Merges.qj.Count > 0)
        {
          string str = "xl/timelines/timeline" + timelineIndex++.ToString() + ".xml";
          IPackageEntry partByUriRaw = package.OpenEntry(str);
          XmlWriterSettings settings = new XmlWriterSettings()
          {
            Encoding = (Encoding) new UTF8Encoding()
          };
          using (Stream stream = partByUriRaw.Open())
          {
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
              w.WriteStartDocument(true);
              w.WriteStartElement("timelines", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
              w.WriteAttributeString("xmlns", "mc", (string) null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
              // Both prefixes listed in mc:Ignorable are declared on this same root element.
              w.WriteAttributeString("mc", "Ignorable", (string) null, "x xr10");
              w.WriteAttributeString("xmlns", "x", (string) null, "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
              w.WriteAttributeString("xmlns", "xr10", (string) null, "http://schemas.microsoft.com/office/spreadsheetml/2016/revision10");
              foreach (IShape2 timeline in sheet.Merges.qj)
              {
                w.WriteStartElement("timeline");
                // Only line feeds are replaced, using the SpreadsheetML escape for a line feed;
                // carriage returns pass through unchanged.
                if (timeline.qk != null)
                  w.WriteAttributeString("name", timeline.qk.Replace("\n", "_x000a_"));
                if (timeline.qm != null)
                  w.WriteAttributeString("cache", timeline.qm);
                if (timeline.qn != null)
                  w.WriteAttributeString("caption", timeline.qn);
                // The four display flags are written only when false, so attributes that are
                // absent stand for true.
                if (!timeline.qo)
                  w.WriteAttributeString("showHeader", "false");
                if (!timeline.qp)
                  w.WriteAttributeString("showSelectionLabel", "false");
                if (!timeline.qq)
                  w.WriteAttributeString("showTimeLevel", "false");
                if (!timeline.qr)
                  w.WriteAttributeString("showHorizontalScrollbar", "false");
                // The level and selectionLevel attributes are written only for non-negative
                // values.
                if (timeline.qs >= 0)
                  w.WriteAttributeString("level", timeline.qs.ToString((IFormatProvider) FormatContext.e));
                if (timeline.qt >= 0)
                  w.WriteAttributeString("selectionLevel", timeline.qt.ToString((IFormatProvider) FormatContext.e));
                if (timeline.qv != null)
                  w.WriteAttributeString("style", timeline.qv);
                if (timeline.qu.HasValue)
                {
                  // scrollPosition uses the same invariant pattern as WriteDateRange.
                  string scrollPosition = timeline.qu.Value.ToString("yyyy-MM-ddTHH:mm:ss", (IFormatProvider) CultureInfo.InvariantCulture);
                  w.WriteAttributeString("scrollPosition", scrollPosition);
                }
                if (timeline.qw != null)
                {
                  string text = timeline.qw;
                  // WriteRaw inserts the text without escaping, so it must already be well-formed
                  // XML. It stays after every attribute because no attribute can be written once
                  // element content has started.
                  w.WriteRaw(text);
                }
                w.WriteEndElement();
              }
              // This closes the timelines root; WriteEndDocument then closes anything still open.
              w.WriteEndElement();
              w.WriteEndDocument();
            }
          }
        }
      }
    }
  }
}
