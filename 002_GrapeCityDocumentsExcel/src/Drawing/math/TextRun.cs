/*
 * Holds nine formatting references, each with an Alias property that reads and writes the same
 * field. Clone replaces each non-null reference with the result of its own Clone. Paragraph.Clone
 * relies on this for its Format.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class TextRun
    {
        private MathCharacterStyleHolder font;

        private MathElementHolder color;

        private MathLengthValue shadow;

        private MathLengthValue glow;

        private MathWeightValue outline;

        private MathWeightValue fill;

        private MathWeightValue effect;

        private TabList tabs;

        private FillFormat highlight;

        /// <summary>
        /// As in Shape2, each Alias property forwards to the matching property, so either name gets
        /// and sets the same field.
        /// </summary>
        public MathCharacterStyleHolder Font { get => font; set => font = value; }

        public MathCharacterStyleHolder FontAlias { get => Font; set => Font = value; }

        public MathElementHolder Color { get => color; set => color = value; }

        public MathElementHolder ColorAlias { get => Color; set => Color = value; }

        public MathLengthValue Shadow { get => shadow; set => shadow = value; }

        public MathLengthValue ShadowAlias { get => Shadow; set => Shadow = value; }

        public MathLengthValue Glow { get => glow; set => glow = value; }

        public MathLengthValue GlowAlias { get => Glow; set => Glow = value; }

        public MathWeightValue Outline { get => outline; set => outline = value; }

        public MathWeightValue OutlineAlias { get => Outline; set => Outline = value; }

        public MathWeightValue Fill { get => fill; set => fill = value; }

        public MathWeightValue FillAlias { get => Fill; set => Fill = value; }

        public MathWeightValue Effect { get => effect; set => effect = value; }

        public MathWeightValue EffectAlias { get => Effect; set => Effect = value; }

        public TabList Tabs { get => tabs; set => tabs = value; }

        public TabList TabsAlias { get => Tabs; set => Tabs = value; }

        public FillFormat Highlight { get => highlight; set => highlight = value; }

        public FillFormat HighlightAlias { get => Highlight; set => Highlight = value; }

        /// <summary>
        /// Most types here use a plain MemberwiseClone, but this one replaces all nine fields with
        /// their Clone results. The null-conditional calls leave null fields as null. Two of these
        /// Clones are shown in this code. TabList.Clone makes a new list of the same Connector
        /// objects. FillFormat.Clone calls a() on its model when one is present.
        /// </summary>
        public TextRun Clone()
        {
            TextRun clone = (TextRun)MemberwiseClone();
            clone.font = font?.Clone();
            clone.color = this.color?.Clone();
            clone.shadow = this.shadow?.Clone();
            clone.glow = this.glow?.Clone();
            clone.outline = this.outline?.Clone();
            clone.fill = this.fill?.Clone();
            clone.effect = this.effect?.Clone();
            clone.tabs = this.tabs?.Clone();
            clone.highlight = this.highlight?.Clone();
            return clone;
        }
    }
}
