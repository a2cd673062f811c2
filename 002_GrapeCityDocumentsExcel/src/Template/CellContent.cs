/*
 * Holds the parsed form of a template cell and the template token kinds that carry a payload.
 * CellContent groups a cell's label, source text, format, default style, nesting level and token
 * list. Each token class below adds one typed property to TemplateToken, except RangePairToken,
 * which adds two, and EmptyToken, which adds none. Every property is a plain get/set wrapper with
 * no validation, so the defaults (null, 0, false) stay until a builder assigns values.
 */
namespace GrapeCity.Documents.Excel.Template
{
    // The template's tokens (FormulaToken in this file) are TemplateToken, not the formula token tree's FormulaToken.
    using FormulaToken = GrapeCity.Documents.Excel.Template.TemplateToken;

    // The template token classes that ExpressionTokens.cs also holds (ObjectPairToken, FunctionToken,
    // OperatorToken, ArrayToken, NameToken, IntegerToken, ErrorToken, FlagToken) are built from there,
    // where the template parser and processor find the members they use (First, Callee...).
    /// <summary>
    /// Parsed content of one template cell. Children holds the expression tokens and is null until
    /// assigned.
    /// </summary>
    internal class CellContent
    {
        /// <summary>
        /// Label and Source are public fields rather than properties, and both start as null.
        /// </summary>
        public string Label;
        public string Source;
        System.Collections.Generic.IList<FormulaToken> children;
        private Format2 cellFormat;
        /// <summary>
        /// CellFormat holds a Format2 while DefaultStyle below is typed Formula2; they are separate
        /// values, and setting one leaves the other unchanged.
        /// </summary>
        public Format2 CellFormat
        {
            get { return this.cellFormat; }
            set { this.cellFormat = value; }
        }

        private Formula2 defaultStyle;
        public Formula2 DefaultStyle
        {
            get { return this.defaultStyle; }
            set { this.defaultStyle = value; }
        }

        private int level;
        /// <summary>
        /// Level accepts any int, including negatives, and is 0 until set.
        /// </summary>
        public int Level
        {
            get { return this.level; }
            set { this.level = value; }
        }

        public System.Collections.Generic.IList<FormulaToken> Children
        {
            get { return this.children; }
            set { this.children = value; }
        }
    }

    /// <summary>
    /// StyleSource is null until assigned, so readers must check it before use.
    /// </summary>
    internal class StyleReferenceToken : FormulaToken
    {
        private CellResult styleSource;
        public CellResult StyleSource
        {
            get { return this.styleSource; }
            set { this.styleSource = value; }
        }
    }

    /// <summary>
    /// ReferenceToken, CellAnchorToken, RangeReferenceToken and StyleReferenceToken all hold one
    /// CellResult. Only the token type tells them apart.
    /// </summary>
    internal class ReferenceToken : FormulaToken
    {
        private CellResult target;
        public CellResult Target
        {
            get { return this.target; }
            set { this.target = value; }
        }
    }

    /// <summary>
    /// Value is typed object, so consumers must test or cast it to the type they expect; null is a
    /// legal value.
    /// </summary>
    internal class ObjectToken : FormulaToken
    {
        private object value;
        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }

    internal class ParenthesisToken : FormulaToken
    {
        private NoRepeatAction inner;
        public NoRepeatAction Inner
        {
            get { return this.inner; }
            set { this.inner = value; }
        }
    }

    internal class CellAnchorToken : FormulaToken
    {
        private CellResult anchor;
        public CellResult Anchor
        {
            get { return this.anchor; }
            set { this.anchor = value; }
        }
    }
    internal class ExpressionToken : FormulaToken
    {
        private DirectionKind body;
        public DirectionKind Body
        {
            get { return this.body; }
            set { this.body = value; }
        }
    }

    internal class RangeReferenceToken : FormulaToken
    {
        private CellResult origin;
        public CellResult Origin
        {
            get { return this.origin; }
            set { this.origin = value; }
        }
    }

    /// <summary>
    /// EnabledFlagToken and BoolFlagToken each carry one bool that starts false; the token type,
    /// not the field name, tells them apart.
    /// </summary>
    internal class EnabledFlagToken : FormulaToken
    {
        private bool enabled;
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }
    }

    /// <summary>
    /// EmptyToken has no payload; its type alone is the information it carries.
    /// </summary>
    internal class EmptyToken : FormulaToken { }

    /// <summary>
    /// Amount, and Scale in ScaleToken, accept any double, including NaN, infinities and negatives,
    /// because the setters do no checks.
    /// </summary>
    internal class AmountToken : FormulaToken
    {
        private double amount;
        public double Amount
        {
            get { return this.amount; }
            set { this.amount = value; }
        }
    }

    internal class ScaleToken : FormulaToken
    {
        private double scale;
        public double Scale
        {
            get { return this.scale; }
            set { this.scale = value; }
        }
    }

    internal class BoolFlagToken : FormulaToken
    {
        private bool isSet;
        public bool IsSet
        {
            get { return this.isSet; }
            set { this.isSet = value; }
        }
    }

    /// <summary>
    /// Text is null until set, which is distinct from an empty string.
    /// </summary>
    internal class StringToken : FormulaToken
    {
        private string text;
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

    }


    /// <summary>
    /// Start and End are stored independently; nothing checks that both are set or how they relate.
    /// </summary>
    internal class RangePairToken : FormulaToken
    {
        private Criteria start;
        private Criteria end;
        public Criteria Start
        {
            get { return this.start; }
            set { this.start = value; }
        }

        public Criteria End
        {
            get { return this.end; }
            set { this.end = value; }
        }
    }
}
