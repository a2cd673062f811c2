using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Writes the outline groups of a sheet's rows or columns in the sheet JSON ("rowOutlines",
    /// "columnOutlines") and reads them back. No reader or writer of the code holds these objects'
    /// names, so a group is written under the model's own member names (RowOutline) in camelCase:
    /// "start", "count", "level", "isCollapsed" and its inner groups under "children"; the value is
    /// the array of the axis' top-level groups. The reader reads exactly what the writer writes: it
    /// gives the rows (columns) of each group its level, outer groups first, and collapses the
    /// groups that were collapsed once the axis has built its groups again.
    /// </summary>
    internal class OutlineReader
    {
        /// <summary>Writes the outline groups of the sheet's rows (or columns).</summary>
        public void a(Worksheet2 sheet, JsonWriter2 writer, bool rows)
        {
            ISheet axis = rows ? sheet.Rows : sheet.Columns;
            WriteGroups(axis.OutlineGroups, writer);
        }

        private static void WriteGroups(List<RowOutline> groups, JsonWriter2 writer)
        {
            writer.WriteStartArray();
            foreach (RowOutline group in groups)
            {
                writer.WriteStartObject();
                writer.WriteProperty("start", group.Start);
                writer.WriteProperty("count", group.Count);
                writer.WriteProperty("level", group.Level);
                writer.WriteProperty("isCollapsed", group.IsCollapsed);
                if (group.Children != null && group.Children.Count > 0)
                {
                    writer.WritePropertyName("children");
                    WriteGroups(group.Children, writer);
                    writer.WriteEmptyProperty();
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Reads the groups of the value the reader stands on into the axis; with skip (the sheet is
        /// read only for its filter state) the value is passed over.
        /// </summary>
        public void Read(ISheet axis, JsonTokenReader reader, bool skip)
        {
            JArray groups = JToken.ReadFrom(reader) as JArray;
            if (skip || groups == null)
            {
                return;
            }
            HashSet<long> collapsed = new HashSet<long>();
            ApplyLevels(axis, groups, collapsed);
            if (collapsed.Count > 0)
            {
                Collapse(axis.OutlineGroups, collapsed);
            }
        }

        private static void ApplyLevels(ISheet axis, JArray groups, HashSet<long> collapsed)
        {
            foreach (JToken item in groups)
            {
                JObject group = item as JObject;
                if (group == null)
                {
                    continue;
                }
                int start = (int?)group["start"] ?? 0;
                int count = (int?)group["count"] ?? 0;
                int level = (int?)group["level"] ?? 0;
                if (count > 0 && level > 0)
                {
                    axis.SetOutlineLevels(start, count, level);
                    if ((bool?)group["isCollapsed"] == true)
                    {
                        collapsed.Add(Key(start, level));
                    }
                }
                JArray children = group["children"] as JArray;
                if (children != null)
                {
                    ApplyLevels(axis, children, collapsed);
                }
            }
        }

        private static void Collapse(List<RowOutline> groups, HashSet<long> collapsed)
        {
            foreach (RowOutline group in groups)
            {
                if (group.Children != null)
                {
                    Collapse(group.Children, collapsed);
                }
                if (collapsed.Contains(Key(group.Start, group.Level)))
                {
                    group.Collapse();
                }
            }
        }

        private static long Key(int start, int level)
        {
            return ((long)start << 8) | (uint)level;
        }
    }
}
