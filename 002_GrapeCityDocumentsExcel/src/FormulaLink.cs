global using CellItem = GrapeCity.Documents.Excel.FormulaLink;
global using TextSourceKind = GrapeCity.Documents.Excel.OutputFormat;

using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A formula that something outside the cells keeps on a sheet (a chart series' name, values
    /// and categories, a linked picture, a shape's text, a sparkline's data: IDrawingHost.aho makes
    /// one through the sheet's formula context, ahp lets it go). It holds the parsed formula (Formula: a
    /// FormulaTarget, or a FormulaBase marked as an error when the text does not parse) and the
    /// sheet it was made on (Sheet), and tells its owner when the cells it reads were changed (m,
    /// dirty) and recalculated (l, changed): the sheet's context raises both after a recalculation
    /// of cells the formula reads. CellItem is its other name (PictureFormat, the sparklines).
    /// </summary>
    internal class FormulaLink
    {
        public FormulaLink(FormulaBase formula, Worksheet2 sheet)
        {
            this.Formula = formula;
            this.Sheet = sheet;
        }

        /// <summary>The parsed formula.</summary>
        public FormulaBase Formula;

        /// <summary>The sheet the formula was made on (its references without a sheet name are this sheet's).</summary>
        public Worksheet2 Sheet;

        /// <summary>The row and column of the cell the formula was made at (its relative references are from there; a sparkline's own cell).</summary>
        public int Row;

        public int Column;

        /// <summary>The row and column the formula was made at (Row, Column), under the letters the sheet's sparkline pictures read them by.</summary>
        public int gi => this.Row;

        public int gj => this.Column;

        /// <summary>The cells the formula reads were recalculated.</summary>
        public event EventHandler l;

        /// <summary>The cells the formula reads were changed.</summary>
        public event EventHandler m;

        /// <summary>Tells the owner that the formula's cells changed and were recalculated.</summary>
        internal void Notify(bool recalculated)
        {
            EventHandler dirty = this.m;
            if (dirty != null)
            {
                dirty(this, EventArgs.Empty);
            }
            if (recalculated)
            {
                EventHandler changed = this.l;
                if (changed != null)
                {
                    changed(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// A link's formula as given. This base stands for text that did not parse (IsError): it keeps the
    /// text and gives it back as it was; FormulaTarget is a formula that parsed.
    /// </summary>
    internal class FormulaBase
    {
        private readonly string text;

        public FormulaBase(string text)
        {
            this.text = text;
        }

        /// <summary>The formula's text as given.</summary>
        public string Text => this.text;

        /// <summary>The text did not parse (an error formula).</summary>
        public virtual bool IsError => true;

        /// <summary>The cell references the formula reads (an error formula reads none).</summary>
        public virtual System.Collections.Generic.IEnumerable<CellReference> ReferencedCells => Array.Empty<CellReference>();

        /// <summary>The formula is no plain reference to cells (a constant, an expression or an error), so it names no cell.</summary>
        public virtual bool IsNotCellReference => true;

        /// <summary>The formula as text (an error formula: the text as given).</summary>
        public virtual string ToText(IWorksheet3 sheet, int row, int column, bool r1c1, OutputFormat format, bool withEquals, bool option1, bool option2, bool option3)
        {
            return this.text;
        }

        /// <summary>The same on a sheet of the model (the sparkline readers): written on its calculation sheet (Worksheet4, its ChartObjects).</summary>
        public string ToText(Worksheet2 sheet, int row, int column, bool r1c1, OutputFormat format, bool withEquals, bool option1, bool option2, bool option3)
        {
            return this.ToText(sheet?.ChartObjects, row, column, r1c1, format, withEquals, option1, option2, option3);
        }
    }

    /// <summary>
    /// A link's formula that parsed: its tree (Parsed; its RootNode the root token, its FormulaChars the characters) and its
    /// compiled form (Compiled), which evaluates it on a sheet.
    /// </summary>
    internal class FormulaTarget : FormulaBase
    {
        private readonly FeatureBuilder engine;

        public FormulaTarget(string text, FormulaArrayContext parsed, Formula2 compiled, FeatureBuilder engine) : base(text)
        {
            this.Parsed = parsed;
            this.Compiled = compiled;
            this.engine = engine;
        }

        /// <summary>The parsed tree.</summary>
        public FormulaArrayContext Parsed;

        /// <summary>The compiled formula.</summary>
        public Formula2 Compiled;

        public override bool IsError => false;

        public override bool IsNotCellReference => !(this.Parsed.RootNode is CellReferenceToken) && !(this.Parsed.RootNode is SheetRangeToken);

        /// <summary>The formula written at a cell (option1: with the sheet name always written).</summary>
        public override string ToText(IWorksheet3 sheet, int row, int column, bool r1c1, OutputFormat format, bool withEquals, bool option1, bool option2, bool option3)
        {
            string written = this.engine.WriteFormula(this.Parsed, new ParsedFormula(this.engine.ei, row, column, r1c1, format, (string)null, option1, option2, option3, (FormatContext)null, false));
            return withEquals && written != null ? "=" + written : written;
        }

        public override System.Collections.Generic.IEnumerable<CellReference> ReferencedCells => this.References;

        /// <summary>The cell references the formula reads.</summary>
        internal System.Collections.Generic.IEnumerable<CellReference> References
        {
            get
            {
                foreach (CellReferenceToken token in this.Parsed.GetNodes<CellReferenceToken>())
                {
                    yield return token.n;
                }
            }
        }
    }
}
