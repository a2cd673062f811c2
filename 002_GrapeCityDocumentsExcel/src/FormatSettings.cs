/*
 * Holds optional formatting values, each in a nullable so that an unset value can be told apart
 * from an explicit zero or false. Every property but Border is a plain get/set over its own field
 * with no checks, so any value is accepted, negative numbers included. HasContent reads a subset
 * of these values to decide whether the settings carry anything, and it treats null like false or
 * zero.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FormatSettings
    {
        /// <summary>
        /// Nothing is set here, so every nullable and Fill start as null, Border holds its default
        /// value and IsReady is false.
        /// </summary>
        public FormatSettings()
        {
        }

        /// <summary>
        /// A nonzero Level alone is enough for HasContent to return true.
        /// </summary>
        private int? level;

        public int? Level
        {
            get { return this.level; }
            set { this.level = value; }
        }

        private int? offset;

        public int? Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        /// <summary>
        /// HasContent checks Fill for null before it reads the nok member, so it treats a null Fill
        /// and one whose nok is 0 alike.
        /// </summary>
        private AlignmentFormat fill;

        public AlignmentFormat Fill
        {
            get { return this.fill; }
            set { this.fill = value; }
        }

        private LayoutInfo border;

        /// <summary>
        /// Returning by ref makes Border an alias of the stored field, so writes through it change
        /// this instance rather than a copy. HasContent reads Border.nqp the same way.
        /// </summary>
        public ref LayoutInfo Border => ref this.border;

        private int? indent;

        public int? Indent
        {
            get { return this.indent; }
            set { this.indent = value; }
        }

        /// <summary>
        /// Only true counts in HasContent for the tri-state flags. It reads Strike, Underline,
        /// Shadow, Outline, Bordered, Rounded and Visible, but not Bold, Italic, Wrap, Locked,
        /// Hidden or Enabled.
        /// </summary>
        private bool? wrap;

        public bool? Wrap
        {
            get { return this.wrap; }
            set { this.wrap = value; }
        }

        private bool? locked;

        public bool? Locked
        {
            get { return this.locked; }
            set { this.locked = value; }
        }

        private bool? hidden;

        public bool? Hidden
        {
            get { return this.hidden; }
            set { this.hidden = value; }
        }

        private bool? visible;

        public bool? Visible
        {
            get { return this.visible; }
            set { this.visible = value; }
        }

        private bool? bold;

        public bool? Bold
        {
            get { return this.bold; }
            set { this.bold = value; }
        }

        private bool? italic;

        public bool? Italic
        {
            get { return this.italic; }
            set { this.italic = value; }
        }

        private bool? underline;

        public bool? Underline
        {
            get { return this.underline; }
            set { this.underline = value; }
        }

        private bool? strike;

        public bool? Strike
        {
            get { return this.strike; }
            set { this.strike = value; }
        }

        private bool? shadow;

        public bool? Shadow
        {
            get { return this.shadow; }
            set { this.shadow = value; }
        }

        private bool? outline;

        public bool? Outline
        {
            get { return this.outline; }
            set { this.outline = value; }
        }

        private bool? bordered;

        public bool? Bordered
        {
            get { return this.bordered; }
            set { this.bordered = value; }
        }

        private bool? rounded;

        public bool? Rounded
        {
            get { return this.rounded; }
            set { this.rounded = value; }
        }

        /// <summary>
        /// Rotation through Padding are stored as given and play no part in HasContent, and neither
        /// do Direction, Order, Style, Mode and Priority.
        /// </summary>
        private int? rotation;

        public int? Rotation
        {
            get { return this.rotation; }
            set { this.rotation = value; }
        }

        private double? scale;

        public double? Scale
        {
            get { return this.scale; }
            set { this.scale = value; }
        }

        private int? weight;

        public int? Weight
        {
            get { return this.weight; }
            set { this.weight = value; }
        }

        private int? columns;

        public int? Columns
        {
            get { return this.columns; }
            set { this.columns = value; }
        }

        private int? rows;

        public int? Rows
        {
            get { return this.rows; }
            set { this.rows = value; }
        }

        private int? width;

        public int? Width
        {
            get { return this.width; }
            set { this.width = value; }
        }

        private int? height;

        public int? Height
        {
            get { return this.height; }
            set { this.height = value; }
        }

        private int? left;

        public int? Left
        {
            get { return this.left; }
            set { this.left = value; }
        }

        private int? top;

        public int? Top
        {
            get { return this.top; }
            set { this.top = value; }
        }

        private int? right;

        public int? Right
        {
            get { return this.right; }
            set { this.right = value; }
        }

        private int? bottom;

        public int? Bottom
        {
            get { return this.bottom; }
            set { this.bottom = value; }
        }

        private int? spacing;

        public int? Spacing
        {
            get { return this.spacing; }
            set { this.spacing = value; }
        }

        private int? padding;

        public int? Padding
        {
            get { return this.padding; }
            set { this.padding = value; }
        }

        private int? alignment;

        public int? Alignment
        {
            get { return this.alignment; }
            set { this.alignment = value; }
        }

        private int? direction;

        public int? Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }

        private int? order;

        public int? Order
        {
            get { return this.order; }
            set { this.order = value; }
        }

        private int? style;

        public int? Style
        {
            get { return this.style; }
            set { this.style = value; }
        }

        /// <summary>
        /// When every other check finds nothing, HasContent returns whether Kind is nonzero.
        /// </summary>
        private int? kind;

        public int? Kind
        {
            get { return this.kind; }
            set { this.kind = value; }
        }

        private int? mode;

        public int? Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        private bool? enabled;

        public bool? Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        private int? priority;

        public int? Priority
        {
            get { return this.priority; }
            set { this.priority = value; }
        }

        /// <summary>
        /// isReady is readonly, starts as false and is not set by the empty constructor, so it
        /// stays false and IsReady always returns false.
        /// </summary>
        private readonly bool isReady = false;

        public bool IsReady => this.isReady;

        /// <summary>
        /// Returns true as soon as one tested value is present. Each nested if passes only while
        /// its value is absent, and the first one that fails falls through to the final return
        /// true. Example: with only Bold = true every check passes and Kind is null, so the result
        /// is false. Adding Indent = 2 makes the Indent check fail and the result becomes true.
        /// </summary>
        public bool HasContent()
        {
            if (this.Fill == null || (int)this.Fill.nok == 0)
            {
                if (this.Shadow != true)
                {
                    if (this.Outline != true)
                    {
                        if (this.Strike != true)
                        {
                            if (this.Underline != true)
                            {
                                if (this.Rounded != true)
                                {
                                    if (this.Bordered != true)
                                    {
                                        // GetValueOrDefault turns null into 0, so an Indent, Level
                                        // or Offset set explicitly to 0 counts as absent, just
                                        // like an unset one.
                                        if (this.Indent.GetValueOrDefault() == 0)
                                        {
                                            if (this.Level.GetValueOrDefault() == 0)
                                            {
                                                if (this.Offset.GetValueOrDefault() == 0)
                                                {
                                                    // Alignment and Border are tested together: if
                                                    // either is nonzero, the condition fails and control
                                                    // reaches return true.
                                                    if (this.Alignment.GetValueOrDefault() == 0 && (int)this.Border.nqp == 0)
                                                    {
                                                        // Visible = false counts the same as null; only true
                                                        // marks the settings as having content.
                                                        if (this.Visible != true)
                                                        {
                                                            return this.Kind.GetValueOrDefault() != 0;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
