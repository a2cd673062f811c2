/*
 * Exposes the sparkline groups of a worksheet range through the public sparkline interfaces, as
 * live views over the sheet's SparklineGroupCollection. RangeSparklineGroups finds the groups that
 * have a sparkline inside one of the range's areas, and it creates, merges, splits or removes
 * them, calling j on the range after each change it makes. The facades wrap one SparklineGroup or
 * Sparkline2 and read and write straight through to it, so nothing is cached and each property
 * shows the store as it is at the time of the call. The axis, point and colour wrappers carry
 * delegates that pick one colour field and one show flag of the group. JSON round trips go through
 * Newtonsoft JObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The sparkline groups that have a sparkline in the range.</summary>
    internal partial class RangeImpl
    {
        /// <summary>
        /// Each access builds a new view that keeps only the range, so groups added or removed
        /// later show up in it.
        /// </summary>
        public ISparklineGroups SparklineGroups => new RangeSparklineGroups(this);
    }

    /// <summary>
    /// The sparkline groups of a range: the groups of the sheet's sparkline store
    /// (Worksheet2.Filters, SparklineGroupCollection) that have a sparkline in one of the range's
    /// areas; adding makes a group with one sparkline per cell of the range.
    /// </summary>
    internal sealed class RangeSparklineGroups : ISparklineGroups
    {
        /// <summary>
        /// The range whose areas decide which groups and sparklines belong to this view. Every
        /// query reads its CellRanges again.
        /// </summary>
        private readonly RangeImpl range;

        public RangeSparklineGroups(RangeImpl range)
        {
            this.range = range;
        }

        /// <summary>
        /// The sheet's sparkline store, read through the owner sheet on every use rather than held
        /// in a field.
        /// </summary>
        internal SparklineGroupCollection Store => this.range.OwnerSheet.SheetDataAccess.Filters;

        /// <summary>
        /// A sparkline belongs to a range when its anchor cell (Range.Column, Range.Row) lies in
        /// any area. One area containing it is enough, and an empty area list gives false.
        /// </summary>
        internal static bool Covers(IEnumerable<CellRange5> areas, Sparkline2 sparkline)
        {
            foreach (CellRange5 area in areas)
            {
                if (area.ContainsCell(sparkline.Range.Column, sparkline.Range.Row))
                {
                    return true;
                }
            }
            return false;
        }

        private List<SparklineGroup> Groups
        {
            get
            {
                // Built new on every read, so callers may remove groups from the store while
                // looping over the result without breaking the loop.
                List<SparklineGroup> found = new List<SparklineGroup>();
                // Store order is kept, so index 0 of this view is the first matching group in the
                // store.
                foreach (SparklineGroup group in this.Store.SparklineGroups)
                {
                    foreach (Sparkline2 sparkline in group.Sparklines)
                    {
                        if (Covers(this.range.CellRanges, sparkline))
                        {
                            found.Add(group);
                            // One covered sparkline is enough; the break keeps a group from being
                            // listed once per covered sparkline.
                            break;
                        }
                    }
                }
                return found;
            }
        }

        /// <summary>
        /// Recomputes the whole scan, costing groups times sparklines on each call.
        /// </summary>
        public int Count => this.Groups.Count;

        /// <summary>
        /// The index refers to the scan made for this call, so it can point at a different group
        /// after the store changes.
        /// </summary>
        public ISparklineGroup this[int index] => new SparklineGroupFacade(this.range.OwnerSheet, this.Groups[index]);

        /// <summary>
        /// A new group of the type with one sparkline per cell of the range's first area, their
        /// sources the rows (or columns) of the source data in order: a range as tall as the
        /// location gives each location row its source row, else each location column its column.
        /// </summary>
        public ISparklineGroup Add(SparkType type, string sourceData)
        {
            // Both null and "" are rejected, with the same exception type.
            if (string.IsNullOrEmpty(sourceData))
            {
                throw new ArgumentNullException(nameof(sourceData));
            }
            SparklineGroupCollection store = this.Store;
            SparklineGroup group = new SparklineGroup(store);
            group.SparkType = type;
            // Only the first area is used as the location, even when the range has several areas.
            CellRange5 location = this.range.CellRanges[0];
            // The shape of the source comes from the address after the last '!', and that address
            // is looked up on the range's own sheet. For example, "Data!B1:E3" is looked up as
            // B1:E3.
            IRange source = this.range.OwnerSheet.Range[sourceData.Substring(sourceData.LastIndexOf('!') + 1)];
            // For "Data!B1:E3" this gives "Data!", which is put back in front of each part's
            // address. With no '!', LastIndexOf returns -1 and the prefix is empty.
            string prefix = sourceData.LastIndexOf('!') >= 0 ? sourceData.Substring(0, sourceData.LastIndexOf('!') + 1) : string.Empty;
            // Rows are used when the location is one column wide and the source has as many rows
            // as the location. For example, location A1:A3 with source B1:E3 gives byRows = true,
            // so row i of the source feeds cell Ai+1.
            bool byRows = location.ColumnCount == 1 && source.RowCount == location.RowCount;
            // One sparkline per cell of the area. A 1x1 location gives exactly one.
            int count = location.RowCount * location.ColumnCount;
            for (int i = 0; i < count; i++)
            {
                // A one-column location walks down its rows. Any wider location stays on its first
                // row and steps across columns by i.
                int row = location.Row + (location.ColumnCount == 1 ? i : 0);
                int column = location.Column + (location.ColumnCount == 1 ? 0 : i);
                // Example: location A5:C5 with source B1:D4 is not by rows, so cell i takes source
                // column i (B1:B4, C1:C4, D1:D4). A 1x1 location whose source does not have
                // exactly one row takes the whole source.
                IRange part = byRows ? source.Rows[i] : (location.ColumnCount == 1 && location.RowCount == 1 ? source : source.Columns[i]);
                Sparkline2 sparkline = new Sparkline2(store);
                CellRange5 cell = new CellRange5(row, column, 1, 1);
                sparkline.Range = cell;
                // The formula is the prefix plus the part's address from GetAddress(true, true).
                // For "Data!B1:E3" with byRows, the first part becomes "Data!" followed by the
                // address of B1:E1.
                sparkline.SetFormula(prefix + part.GetAddress(true, true), false);
                group.Sparklines.Add(sparkline);
            }
            // The group is added to the store only after all its sparklines are built, so the
            // store never holds a partly filled new group.
            store.SparklineGroups.Add(group);
            // Called after the store changes, as in every other method here that changes the
            // store.
            this.range.j();
            return new SparklineGroupFacade(this.range.OwnerSheet, group);
        }

        /// <summary>Removes the sparklines in the range (groups left empty go too).</summary>
        public void Clear()
        {
            // The store's own ClearRanges does the work over all of the range's areas.
            this.Store.ClearRanges(this.range.CellRanges);
            this.range.j();
        }

        /// <summary>Removes the whole groups that have a sparkline in the range.</summary>
        public void ClearGroups()
        {
            // Groups is a fresh list, so removing from the store inside this loop does not disturb
            // the enumeration.
            foreach (SparklineGroup group in this.Groups)
            {
                this.Store.SparklineGroups.Remove(group);
            }
            this.range.j();
        }

        /// <summary>
        /// Puts the range's sparklines into one group: the group of the location's first
        /// sparkline (the range's first group without a location), taking its settings.
        /// </summary>
        public void Group(IRange Location = null)
        {
            // With no group in the range there is nothing to merge, and j is not called.
            List<SparklineGroup> groups = this.Groups;
            if (groups.Count == 0)
            {
                return;
            }
            // Without a Location, the first group found in the range (in store order) receives the
            // sparklines.
            SparklineGroup target = groups[0];
            if (Location != null)
            {
                // All the store's groups are searched, not only the range's, so the target may be
                // a group lying wholly outside this range. Location must be a RangeImpl for the
                // cast to work.
                foreach (SparklineGroup group in this.Store.SparklineGroups)
                {
                    if (group.Sparklines.Exists(s => Covers(((RangeImpl)Location).CellRanges, s)))
                    {
                        target = group;
                        break;
                    }
                }
            }
            // The target is skipped, so its own sparklines stay in place. Each other group in the
            // range gives up only the sparklines that lie inside the range.
            foreach (SparklineGroup group in groups)
            {
                if (ReferenceEquals(group, target))
                {
                    continue;
                }
                // The matches are collected before anything is removed, so the same list drives
                // both the removal and the append.
                List<Sparkline2> moving = group.Sparklines.FindAll(s => Covers(this.range.CellRanges, s));
                group.Sparklines.RemoveAll(s => moving.Contains(s));
                target.Sparklines.AddRange(moving);
                // A group that had only in-range sparklines is now empty and is dropped from the
                // store.
                if (group.Sparklines.Count == 0)
                {
                    this.Store.SparklineGroups.Remove(group);
                }
            }
            this.range.j();
        }

        /// <summary>Gives each sparkline of the range a group of its own (with its group's settings).</summary>
        public void Ungroup()
        {
            // Read once, so every clone and every store change uses the same collection.
            SparklineGroupCollection store = this.Store;
            foreach (SparklineGroup group in this.Groups)
            {
                List<Sparkline2> own = group.Sparklines.FindAll(s => Covers(this.range.CellRanges, s));
                // A group whose only sparkline is in the range is already on its own and is left
                // unchanged.
                if (own.Count == group.Sparklines.Count && own.Count == 1)
                {
                    continue;
                }
                foreach (Sparkline2 sparkline in own)
                {
                    // The clone copies the group's settings. Its sparkline list is then emptied
                    // and given just this one sparkline.
                    SparklineGroup single = group.Clone(store);
                    single.Sparklines.Clear();
                    single.Sparklines.Add(sparkline);
                    group.Sparklines.Remove(sparkline);
                    store.SparklineGroups.Add(single);
                }
                // Once all its sparklines have been split off, the old group is dropped from the
                // store.
                if (group.Sparklines.Count == 0)
                {
                    store.SparklineGroups.Remove(group);
                }
            }
            this.range.j();
        }

        /// <summary>
        /// The scan runs when enumeration starts, and each group is wrapped as it is yielded.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (SparklineGroup group in this.Groups)
            {
                yield return new SparklineGroupFacade(this.range.OwnerSheet, group);
            }
        }
    }

    /// <summary>One sparkline group of a sheet seen through the public API.</summary>
    internal sealed class SparklineGroupFacade : ISparklineGroup
    {
        /// <summary>
        /// Used to build ranges and colours and to reach the workbook's model styles.
        /// </summary>
        private readonly WorksheetImpl sheet;

        /// <summary>
        /// The live group in the store. All properties read and write it directly.
        /// </summary>
        private readonly SparklineGroup group;

        public SparklineGroupFacade(WorksheetImpl sheet, SparklineGroup group)
        {
            this.sheet = sheet;
            this.group = group;
        }

        internal SparklineGroup Group => this.group;

        /// <summary>A colour of the group as a format colour whose changes go back to the group.</summary>
        internal IFormatColor ColorOf(Func<SparklineGroup, ColorValue> read, Action<SparklineGroup, ColorValue> write)
        {
            // The colour is read into a new RGB ThemeColor2 with all components set. The value is
            // a snapshot, not a live link to the group.
            ThemeColor2 color = new ThemeColor2 { Kind = ColorKind.RGB, Value = read(this.group).fl, Flags = ColorComponents.All };
            // On each change the adapter turns the colour into a model style through the workbook,
            // writes it to the group, and marks the group as customised.
            return new ColorFormatAdapter(color, c =>
            {
                write(this.group, this.sheet.ParentWorkbook.GetModelStyle(c));
                this.group.IsCustomized = true;
            }, this.sheet);
        }

        /// <summary>
        /// A new wrapper is made on each access. It refers to the stored Sparkline2, not a copy of
        /// it.
        /// </summary>
        public ISparkline this[int index] => new SparklineFacade(this.sheet, this.group.Sparklines[index]);

        public ISparkAxes Axes => new SparkAxesFacade(this);

        public int Count => this.group.Sparklines.Count;

        /// <summary>The date range of the group's horizontal axis (its formula; "" when it has none).</summary>
        public string DateRange
        {
            // A group with no Formula has no date axis and reports "". The setter passes the text
            // to SetLocation as is.
            get { return this.group.Formula != null ? this.group.GetFormulaText() : string.Empty; }
            set { this.group.SetLocation(value, false); }
        }

        public DisplayBlanksAs DisplayBlanksAs
        {
            get { return this.group.DisplayBlanksAs; }
            set { this.group.DisplayBlanksAs = value; }
        }

        public bool DisplayHidden
        {
            get { return this.group.ShowHiddenData; }
            set { this.group.ShowHiddenData = value; }
        }

        public double LineWeight
        {
            get { return this.group.LineWeight; }
            set { this.group.LineWeight = value; }
        }

        /// <summary>The cells of the group's sparklines (set: the sparklines move to the cells, in order).</summary>
        public IRange Location
        {
            get
            {
                // One 1x1 area per sparkline, in group order, so the range returned can have many
                // areas and can repeat a cell.
                List<CellRange5> cells = new List<CellRange5>();
                foreach (Sparkline2 sparkline in this.group.Sparklines)
                {
                    cells.Add(new CellRange5(sparkline.Range.Row, sparkline.Range.Column, 1, 1));
                }
                return new RangeImpl(this.sheet, cells, SelectionScope.Cell);
            }
            set
            {
                // Any IRange that is not a RangeImpl makes this cast throw.
                RangeImpl target = (RangeImpl)value;
                int i = 0;
                // Cells are handed out area by area, row by row. For example, three sparklines and
                // A1:B2 give A1, B1, A2.
                foreach (CellRange5 area in target.CellRanges)
                {
                    // Stops when either the cells or the sparklines run out. Extra cells are
                    // ignored, and extra sparklines keep their old cells.
                    for (int r = area.Row; r < area.Row + area.RowCount && i < this.group.Sparklines.Count; r++)
                    {
                        for (int c = area.Column; c < area.Column + area.ColumnCount && i < this.group.Sparklines.Count; c++)
                        {
                            CellRange5 cell = new CellRange5(r, c, 1, 1);
                            this.group.Sparklines[i++].Range = cell;
                        }
                    }
                }
            }
        }

        public SparklineRowCol PlotBy
        {
            get { return this.group.GetRowColKind(); }
            set { this.group.SetRowColKind(value); }
        }

        public ISparkPoints Points => new SparkPointsFacade(this);

        public IFormatColor SeriesColor => this.ColorOf(g => g.SeriesFormat, (g, c) => g.SeriesFormat = c);

        /// <summary>The sources of the group's sparklines, joined by commas (set: one source per sparkline, in order).</summary>
        public string SourceData
        {
            get
            {
                List<string> sources = new List<string>();
                foreach (Sparkline2 sparkline in this.group.Sparklines)
                {
                    sources.Add(sparkline.GetFormulaText(null));
                }
                return string.Join(",", sources);
            }
            set
            {
                // A null value is treated as an empty string. Sources are split only on commas,
                // matching how the getter joins them.
                string[] sources = (value ?? string.Empty).Split(',');
                // Sources are paired with sparklines by position. If there are fewer sources than
                // sparklines, the later sparklines keep their formulas.
                for (int i = 0; i < this.group.Sparklines.Count && i < sources.Length; i++)
                {
                    this.group.Sparklines[i].SetFormula(sources[i].Trim(), false);
                }
            }
        }

        public SparkType Type
        {
            get { return this.group.SparkType; }
            set { this.group.SparkType = value; }
        }

        /// <summary>Removes the group and its sparklines from the sheet.</summary>
        public void Delete()
        {
            // The group is removed from the store directly, so any other facade over it keeps
            // pointing at a group the sheet no longer holds.
            this.sheet.SheetDataAccess.Filters.SparklineGroups.Remove(this.group);
        }

        /// <summary>Takes the settings of a group written by ToJson.</summary>
        public void FromJson(string json)
        {
            Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.Linq.JObject.Parse(json);
            // Enum values are read as numbers and cast through int, the same numbers ToJson
            // writes.
            this.Type = (SparkType)(int)data.Value<long>("type");
            this.LineWeight = data.Value<double>("lineWeight");
            this.DisplayBlanksAs = (DisplayBlanksAs)(int)data.Value<long>("displayBlanksAs");
            this.DisplayHidden = data.Value<bool>("displayHidden");
            // A missing or empty dateRange or sourceData keeps the group's current value. The
            // location that ToJson writes is not read here.
            string dateRange = data.Value<string>("dateRange");
            if (!string.IsNullOrEmpty(dateRange))
            {
                this.DateRange = dateRange;
            }
            string source = data.Value<string>("sourceData");
            if (!string.IsNullOrEmpty(source))
            {
                this.SourceData = source;
            }
        }

        /// <summary>The group's settings and sources as JSON.</summary>
        public string ToJson()
        {
            // The keys match those read by FromJson. "location" is written for reference only.
            Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject
            {
                ["type"] = (int)this.Type,
                ["lineWeight"] = this.LineWeight,
                ["displayBlanksAs"] = (int)this.DisplayBlanksAs,
                ["displayHidden"] = this.DisplayHidden,
                ["dateRange"] = this.DateRange,
                ["sourceData"] = this.SourceData,
                ["location"] = this.Location.Address,
            };
            // Formatting.None gives compact JSON on a single line.
            return data.ToString(Newtonsoft.Json.Formatting.None);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < this.Count; i++)
            {
                yield return this[i];
            }
        }
    }

    /// <summary>One sparkline: its cell and its source.</summary>
    internal sealed class SparklineFacade : ISparkline
    {
        private readonly WorksheetImpl sheet;

        private readonly Sparkline2 sparkline;

        public SparklineFacade(WorksheetImpl sheet, Sparkline2 sparkline)
        {
            this.sheet = sheet;
            this.sparkline = sparkline;
        }

        public IRange Location
        {
            // Always a single cell built from the anchor, wrapped in a new range on each read.
            get { return new RangeImpl(this.sheet, new CellRange5(this.sparkline.Range.Row, this.sparkline.Range.Column, 1, 1), SelectionScope.Cell); }
            set
            {
                // Only the range's Row and Column are used, so a multi-cell range moves the
                // sparkline to that one cell.
                CellRange5 cell = new CellRange5(value.Row, value.Column, 1, 1);
                this.sparkline.Range = cell;
            }
        }

        public string SourceData
        {
            get { return this.sparkline.GetFormulaText(null); }
            set { this.sparkline.SetFormula(value, false); }
        }

        public void FromJson(string json)
        {
            // Keys missing or empty are skipped, so an empty object changes nothing. The source is
            // set before the location.
            Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.Linq.JObject.Parse(json);
            string source = data.Value<string>("sourceData");
            if (!string.IsNullOrEmpty(source))
            {
                this.SourceData = source;
            }
            // The address is looked up on this sparkline's own sheet.
            string location = data.Value<string>("location");
            if (!string.IsNullOrEmpty(location))
            {
                this.Location = this.sheet.Range[location];
            }
        }

        public string ToJson()
        {
            Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject
            {
                ["location"] = this.Location.Address,
                ["sourceData"] = this.SourceData,
            };
            return data.ToString(Newtonsoft.Json.Formatting.None);
        }
    }

    /// <summary>The axes of a sparkline group.</summary>
    internal sealed class SparkAxesFacade : ISparkAxes, ISparkHorizontalAxis, ISparkVerticalAxis
    {
        private readonly SparklineGroupFacade owner;

        public SparkAxesFacade(SparklineGroupFacade owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// One object serves both axes, so Horizontal and Vertical share the same group fields.
        /// </summary>
        public ISparkHorizontalAxis Horizontal => this;

        public ISparkVerticalAxis Vertical => this;

        /// <summary>The horizontal axis line (shown or not, its colour).</summary>
        public ISparkColor Axis => new SparkColorFacade(this.owner, g => g.AxisFormat, (g, c) => g.AxisFormat = c, g => g.ShowAxis, (g, v) => g.ShowAxis = v);

        /// <summary>Whether the group plots against a date range.</summary>
        public bool IsDateAxis => this.owner.Group.Formula != null;

        public bool RightToLeftPlotOrder
        {
            get { return this.owner.Group.IsRightToLeft; }
            set { this.owner.Group.IsRightToLeft = value; }
        }

        public double CustomMaxScaleValue
        {
            get { return this.owner.Group.ManualMax; }
            set { this.owner.Group.ManualMax = value; }
        }

        public double CustomMinScaleValue
        {
            get { return this.owner.Group.ManualMin; }
            set { this.owner.Group.ManualMin = value; }
        }

        /// <summary>The scale kinds as the sparkline group keeps them (the x14 axis types individual, group, custom).</summary>
        private static SparkScale ToScale(string text)
        {
            // Any text other than "group" or "custom", including "individual" and null, reads as
            // SparkScaleSingle.
            switch (text)
            {
                case "group":
                    return SparkScale.SparkScaleGroup;
                case "custom":
                    return SparkScale.SparkScaleCustom;
                default:
                    return SparkScale.SparkScaleSingle;
            }
        }

        /// <summary>
        /// Maps the other way. SparkScaleSingle and any other value are written as "individual", so
        /// a get after a set gives the value back for the three known kinds.
        /// </summary>
        private static string FromScale(SparkScale scale)
        {
            switch (scale)
            {
                case SparkScale.SparkScaleGroup:
                    return "group";
                case SparkScale.SparkScaleCustom:
                    return "custom";
                default:
                    return "individual";
            }
        }

        /// <summary>
        /// Stored in the group as text and converted on each get and set.
        /// </summary>
        public SparkScale MaxScaleType
        {
            get { return ToScale(this.owner.Group.MaxScale); }
            set { this.owner.Group.MaxScale = FromScale(value); }
        }

        public SparkScale MinScaleType
        {
            get { return ToScale(this.owner.Group.MinScale); }
            set { this.owner.Group.MinScale = FromScale(value); }
        }
    }

    /// <summary>The marked points of a sparkline group.</summary>
    internal sealed class SparkPointsFacade : ISparkPoints
    {
        private readonly SparklineGroupFacade owner;

        public SparkPointsFacade(SparklineGroupFacade owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Each point property builds a new wrapper around one pair of group fields: a marker
        /// colour and the flag that shows that marker.
        /// </summary>
        public ISparkColor Firstpoint => new SparkColorFacade(this.owner, g => g.FirstMarkerFormat, (g, c) => g.FirstMarkerFormat = c, g => g.ShowFirst, (g, v) => g.ShowFirst = v);

        public ISparkColor Highpoint => new SparkColorFacade(this.owner, g => g.HighMarkerFormat, (g, c) => g.HighMarkerFormat = c, g => g.ShowHigh, (g, v) => g.ShowHigh = v);

        public ISparkColor Lastpoint => new SparkColorFacade(this.owner, g => g.LastMarkerFormat, (g, c) => g.LastMarkerFormat = c, g => g.ShowLast, (g, v) => g.ShowLast = v);

        public ISparkColor Lowpoint => new SparkColorFacade(this.owner, g => g.LowMarkerFormat, (g, c) => g.LowMarkerFormat = c, g => g.ShowLow, (g, v) => g.ShowLow = v);

        public ISparkColor Markers => new SparkColorFacade(this.owner, g => g.MarkerFormat, (g, c) => g.MarkerFormat = c, g => g.ShowMarkers, (g, v) => g.ShowMarkers = v);

        public ISparkColor Negative => new SparkColorFacade(this.owner, g => g.NegativeFormat, (g, c) => g.NegativeFormat = c, g => g.ShowNegative, (g, v) => g.ShowNegative = v);
    }

    /// <summary>A marked point (or the axis) of a sparkline group: its colour and whether it shows.</summary>
    internal sealed class SparkColorFacade : ISparkColor
    {
        private readonly SparklineGroupFacade owner;

        /// <summary>
        /// These four delegates choose which colour field and show flag of the group this wrapper
        /// reads and writes.
        /// </summary>
        private readonly Func<SparklineGroup, ColorValue> readColor;

        private readonly Action<SparklineGroup, ColorValue> writeColor;

        private readonly Func<SparklineGroup, bool> readVisible;

        private readonly Action<SparklineGroup, bool> writeVisible;

        public SparkColorFacade(SparklineGroupFacade owner, Func<SparklineGroup, ColorValue> readColor, Action<SparklineGroup, ColorValue> writeColor, Func<SparklineGroup, bool> readVisible, Action<SparklineGroup, bool> writeVisible)
        {
            this.owner = owner;
            this.readColor = readColor;
            this.writeColor = writeColor;
            this.readVisible = readVisible;
            this.writeVisible = writeVisible;
        }

        /// <summary>
        /// A new format colour on each access. Changes made to it are written back through
        /// writeColor.
        /// </summary>
        public IFormatColor Color => this.owner.ColorOf(this.readColor, this.writeColor);

        public bool Visible
        {
            // The group is read through the owner on every call, so the value always reflects the
            // current flag.
            get { return this.readVisible(this.owner.Group); }
            set { this.writeVisible(this.owner.Group, value); }
        }
    }
}
