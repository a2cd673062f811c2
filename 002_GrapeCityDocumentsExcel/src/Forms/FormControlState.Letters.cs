using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>
    /// The stored form control properties (a ctrlProp part's formControlPr) under the letters the
    /// part reader and writer (FormControlReader) use, in the order of the attributes: objectType,
    /// lockText, firstButton, noThreeD, checked, dx, fmlaLink, max, min, inc, page, val, horiz,
    /// dropStyle, sel, dropLines, fmlaRange, multiSel, seltype and the item list.
    /// </summary>
    internal partial class FormControlState
    {
        public FormControlKind u { get => LayoutOptions; set => LayoutOptions = value; }
        public int? v { get => Row; set => Row = value; }
        public int? w { get => Column; set => Column = value; }
        public int? x { get => Span; set => Span = value; }
        public CheckState y { get => Frame; set => Frame = value; }
        public int? z { get => Index; set => Index = value; }
        public string aa { get => Label; set => Label = value; }
        public int? ab { get => Color; set => Color = value; }
        public int? ac { get => Weight; set => Weight = value; }
        public int? ad { get => Scale; set => Scale = value; }
        public int? ae { get => Offset; set => Offset = value; }
        public int? af { get => Angle; set => Angle = value; }
        public int? ag { get => Opacity; set => Opacity = value; }
        public string ah { get => Title; set => Title = value; }
        public int? ai { get => Priority; set => Priority = value; }
        public int? aj { get => Order; set => Order = value; }
        public string ak { get => Tag; set => Tag = value; }
        public List<int> al => Values;
        public ListSelectionMode am { get => Anchor; set => Anchor = value; }
        public List<FormItemText> an => Items;
    }

    /// <summary>An item of a list control's stored item list (itemLst/item/@val) under its letter.</summary>
    internal partial class FormItemText
    {
        public string b { get => Text; set => Text = value; }
    }
}
