using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's named cell styles as the public API hands them out (Workbook.Styles): the
    /// visible named styles of the style sheet in its order, by index or by name, and new ones made
    /// from a range's first cell or from another style. Each is a NamedCellStyle over its name.
    /// </summary>
    internal sealed class WorkbookStyles : IStyleCollection
    {
        private readonly Workbook workbook;

        public WorkbookStyles(Workbook workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>The number of visible named styles.</summary>
        public int Count => this.workbook.Model.Events.CountNamedStyles();

        /// <summary>The style of the name, or null when the workbook has no visible style of that name.</summary>
        public IStyle this[string name]
        {
            get { return this.Contains(name) ? new NamedCellStyle(this.workbook, name) : null; }
        }

        /// <summary>The visible named style at index.</summary>
        public IStyle this[int index]
        {
            get
            {
                string name = this.workbook.Model.Events.GetNamedStyleName(index);
                if (name == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return new NamedCellStyle(this.workbook, name);
            }
        }

        public bool Contains(string name)
        {
            return !string.IsNullOrEmpty(name) && this.workbook.GetModelStyleByName(name) != null;
        }

        /// <summary>
        /// A new custom style of the name with the whole format of the range's first cell (the
        /// Normal style's format without a range).
        /// </summary>
        public IStyle Add(string name, IRange baseOn = null)
        {
            CellFormat4 format = null;
            if (baseOn != null && baseOn.Worksheet is WorksheetImpl sheet)
            {
                format = sheet.GetCellFormat(baseOn.Row, baseOn.Column);
            }
            if (format == null)
            {
                format = this.workbook.GetModelStyleByName("Normal")?.Format;
            }
            return this.AddStyle(name, new CellFormatState { Format = format != null ? format.Clone() : new CellFormat4() });
        }

        /// <summary>A new custom style of the name with the format and the included parts of another style.</summary>
        public IStyle Add(string name, IStyle baseOn)
        {
            CellFormatState source = baseOn != null ? this.workbook.GetModelStyleByName(baseOn.Name) : null;
            return this.AddStyle(name, source != null ? source.Clone() : new CellFormatState { Format = new CellFormat4() });
        }

        private IStyle AddStyle(string name, CellFormatState state)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(nameof(name));
            }
            // A new style is custom (no built-in id) and visible.
            state.FontIndex = -1;
            state.IncludeCellControl = false;
            state.FormatCodeText = name;
            if (!this.workbook.Model.Events.AddNamedStyle(state))
            {
                throw new ArgumentException(string.Format(Resources.LocalizedMessages.ExceptionInvalidArgumentDuplicate, "name style", name));
            }
            return new NamedCellStyle(this.workbook, name);
        }

        public IEnumerator<IStyle> GetEnumerator()
        {
            int count = this.Count;
            for (int i = 0; i < count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// A named cell style of the workbook (IStyle) over the style sheet's record of its name: its
    /// format's alignment, number format, protection, font, borders and fill (read from the
    /// record, each change written back to it), the parts of the format a cell takes from it
    /// (the Include flags), whether it is built in (it has a built-in id), its JSON form, and
    /// deleting it (a built-in style is hidden, Normal stays).
    /// </summary>
    internal sealed class NamedCellStyle : IStyle, IFormatTarget
    {
        private readonly Workbook workbook;
        private IFont font;
        private IBorders borders;
        private IInterior interior;

        public NamedCellStyle(Workbook workbook, string name)
        {
            this.workbook = workbook;
            this.Name = name;
        }

        public string Name { get; }

        /// <summary>A copy of the style's record (the style sheet hands out copies).</summary>
        private CellFormatState State
        {
            get
            {
                CellFormatState state = this.workbook.GetModelStyleByName(this.Name);
                if (state == null)
                {
                    throw new InvalidOperationException(string.Format(Resources.LocalizedMessages.ExceptionInvalidArgumentDuplicateName, "style", this.Name, string.Empty));
                }
                if (state.Format == null)
                {
                    state.Format = new CellFormat4();
                }
                return state;
            }
        }

        /// <summary>Changes the style's record and stores it back under its name.</summary>
        private void Update(Action<CellFormatState> change)
        {
            CellFormatState state = this.State;
            change(state);
            this.workbook.SetModelEntry(this.Name, state);
        }

        public CellFormat4 GetFormat() => this.State.Format;

        /// <summary>Merges the parts a format sets into the style's format.</summary>
        public void ApplyFormat(CellFormat4 format, bool update = true)
        {
            this.Update(state => state.Format.Add(format, true));
        }

        public void ClearEdges(BorderSides sides)
        {
            this.Update(state => this.workbook.Model.Events.ClearBorderSides(sides, state.Format));
        }

        public ColorValue ToColor(ThemeColor2 color)
        {
            if (color.Kind == ColorKind.RGB)
            {
                return ColorValue.b(color.Value);
            }
            return this.workbook.Model.Events.GetColorValue(color);
        }

        /// <summary>Whether the style is one of the built-in styles (its record has a built-in id).</summary>
        public bool BuiltIn => this.State.FontIndex >= 0;

        public IFont Font => this.font ?? (this.font = new RangeFont(this, this.workbook));

        public IBorders Borders => this.borders ?? (this.borders = new BordersImpl(this, null));

        public IInterior Interior => this.interior ?? (this.interior = new InteriorImpl(this));

        public bool IncludeAlignment
        {
            get { return this.State.IncludeAlignment; }
            set { this.Update(state => state.IncludeAlignment = value); }
        }

        public bool IncludeBorder
        {
            get { return this.State.IncludeBorder; }
            set { this.Update(state => state.IncludeBorder = value); }
        }

        public bool IncludeFont
        {
            get { return this.State.IncludeFont; }
            set { this.Update(state => state.IncludeFont = value); }
        }

        public bool IncludeNumber
        {
            get { return this.State.IncludeFormatCode; }
            set { this.Update(state => state.IncludeFormatCode = value); }
        }

        public bool IncludePatterns
        {
            get { return this.State.IncludeFill; }
            set { this.Update(state => state.IncludeFill = value); }
        }

        public bool IncludeProtection
        {
            get { return this.State.IncludeProtection; }
            set { this.Update(state => state.IncludeProtection = value); }
        }

        private AlignmentInfo Alignment => this.GetFormat().Alignment ?? new AlignmentInfo();

        /// <summary>Sets one part of the style's alignment.</summary>
        private void SetAlignment(AlignmentProperties part, Action<AlignmentInfo> set)
        {
            AlignmentInfo alignment = new AlignmentInfo();
            set(alignment);
            alignment.nat = part;
            this.ApplyFormat(new CellFormat4 { Alignment = alignment, appliedFlags = StyleParts.Alignment });
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return this.Alignment.Horizontal; }
            set { this.SetAlignment(AlignmentProperties.HAlignment, a => a.Horizontal = value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return this.Alignment.Vertical; }
            set { this.SetAlignment(AlignmentProperties.VAlignment, a => a.Vertical = value); }
        }

        public int IndentLevel
        {
            get { return this.Alignment.Indent; }
            set { this.SetAlignment(AlignmentProperties.Indent, a => a.Indent = value); }
        }

        public bool AddIndent
        {
            get { return this.Alignment.RelativeIndent != 0; }
            set { this.SetAlignment(AlignmentProperties.RelativeIndent, a => a.RelativeIndent = value ? 1 : 0); }
        }

        public bool WrapText
        {
            get { return this.Alignment.WrapText; }
            set { this.SetAlignment(AlignmentProperties.WrapText, a => a.WrapText = value); }
        }

        public bool ShrinkToFit
        {
            get { return this.Alignment.ShrinkToFit; }
            set { this.SetAlignment(AlignmentProperties.ShrinkToFit, a => a.ShrinkToFit = value); }
        }

        /// <summary>The text rotation in degrees as the public API gives it (-90..90; 255 vertical), as a range gives it.</summary>
        public int Orientation
        {
            get
            {
                int rotation = (int)this.Alignment.TextRotation;
                return rotation > 90 && rotation <= 180 ? 90 - rotation : rotation;
            }
            set
            {
                double stored = value < 0 && value >= -90 ? 90 - value : value;
                this.SetAlignment(AlignmentProperties.TextRotation, a => a.TextRotation = stored);
            }
        }

        public bool Locked
        {
            get
            {
                CellProtection protection = this.GetFormat().Protection;
                return (protection.Flags & ProtectionFlags.Locked) == 0 || protection.IsLocked;
            }
            set { this.SetProtection(ProtectionFlags.Locked, value); }
        }

        public bool FormulaHidden
        {
            get
            {
                CellProtection protection = this.GetFormat().Protection;
                return (protection.Flags & ProtectionFlags.Hidden) != 0 && protection.IsHidden;
            }
            set { this.SetProtection(ProtectionFlags.Hidden, value); }
        }

        private void SetProtection(ProtectionFlags part, bool value)
        {
            CellProtection protection = new CellProtection();
            if (part == ProtectionFlags.Locked)
            {
                protection.IsLocked = value;
            }
            else
            {
                protection.IsHidden = value;
            }
            protection.Flags = part;
            this.ApplyFormat(new CellFormat4 { Protection = protection, appliedFlags = StyleParts.Protection });
        }

        /// <summary>The style's number format code ("General" when it has none).</summary>
        public string NumberFormat
        {
            get
            {
                string code = this.GetFormat().FormatCode;
                return string.IsNullOrEmpty(code) ? "General" : code;
            }
            set { this.ApplyFormat(new CellFormat4 { FormatCode = value, appliedFlags = StyleParts.FormatCode }); }
        }

        /// <summary>Removes a custom style, hides a built-in one; Normal is kept (false).</summary>
        public bool Delete()
        {
            return this.workbook.Model.RemoveProperty(this.Name);
        }

        /// <summary>The style's format as the style JSON a cell's style is written with.</summary>
        public string ToJson()
        {
            CellFormatState state = this.State;
            var data = WorksheetStyleConverter.BuildWorksheetStyle(null, null, state.Format, (SpreadsheetDocument)this.workbook.Model, state);
            using (StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
            using (Newtonsoft.Json.JsonTextWriter writer = new Newtonsoft.Json.JsonTextWriter(text))
            {
                AutoIo.StyleJsonSerializer.WriteCellStyle(writer, data);
                writer.Flush();
                return text.ToString();
            }
        }

        /// <summary>Takes the format a style JSON gives as the style's whole format.</summary>
        public void FromJson(string json)
        {
            StyleReference parsed = SheetSerializer.ParseStyle(json);
            CellFormat4 format = parsed != null ? parsed.style : null;
            if (format != null)
            {
                this.Update(state => state.Format = format.Clone());
            }
        }
    }
}
