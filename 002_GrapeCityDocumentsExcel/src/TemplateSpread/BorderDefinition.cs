/*
 * Holds the border of one cell style as a property bag: seven BorderSide entries and two diagonal
 * flags, each stored under a static PropertyKey and read and written through GetValue and SetValue
 * of PropertyBag. For the first four sides the property names do not match the keys: Properties
 * uses LeftKey, HasProperties uses RightKey, ReplaceOnMerge uses TopKey and Json uses BottomKey.
 * StyleSheet keeps instances in a NamedStyleCollection and uses their position there as a border
 * id. CellStyleData carries one under its ReplaceOnMerge property.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class BorderDefinition : PropertyBag
    {
        /// <summary>
        /// Each side key passes null to Define together with typeof(BorderSide). The border that
        /// StyleSheet adds first is built without setting any of them.
        /// </summary>
        public static readonly PropertyKey LeftKey = PropertyKey.Define("Left", null, typeof(BorderSide), typeof(BorderDefinition));

        public static readonly PropertyKey RightKey = PropertyKey.Define("Right", null, typeof(BorderSide), typeof(BorderDefinition));

        public static readonly PropertyKey TopKey = PropertyKey.Define("Top", null, typeof(BorderSide), typeof(BorderDefinition));

        public static readonly PropertyKey BottomKey = PropertyKey.Define("Bottom", null, typeof(BorderSide), typeof(BorderDefinition));

        public static readonly PropertyKey HorizontalKey = PropertyKey.Define("Horizontal", null, typeof(BorderSide), typeof(BorderDefinition));

        public static readonly PropertyKey VerticalKey = PropertyKey.Define("Vertical", null, typeof(BorderSide), typeof(BorderDefinition));

        public static readonly PropertyKey DiagonalKey = PropertyKey.Define("Diagonal", null, typeof(BorderSide), typeof(BorderDefinition));

        /// <summary>
        /// The two diagonal flags are bool keys defined with false. They are stored apart from the
        /// BorderSide under DiagonalKey, so the diagonal line and its direction flags are set
        /// independently of each other.
        /// </summary>
        public static readonly PropertyKey DiagonalDownKey = PropertyKey.Define("DiagonalDown", false, typeof(bool), typeof(BorderDefinition));

        public static readonly PropertyKey DiagonalUpKey = PropertyKey.Define("DiagonalUp", false, typeof(bool), typeof(BorderDefinition));

        public BorderSide Properties
        {
            get
            {
                return this.GetValue<BorderSide>(LeftKey);
            }
            set
            {
                this.SetValue(LeftKey, value);
            }
        }

        public BorderSide HasProperties
        {
            get
            {
                return this.GetValue<BorderSide>(RightKey);
            }
            set
            {
                this.SetValue(RightKey, value);
            }
        }

        public BorderSide ReplaceOnMerge
        {
            get
            {
                return this.GetValue<BorderSide>(TopKey);
            }
            set
            {
                this.SetValue(TopKey, value);
            }
        }

        public BorderSide Json
        {
            get
            {
                return this.GetValue<BorderSide>(BottomKey);
            }
            set
            {
                this.SetValue(BottomKey, value);
            }
        }

        /// <summary>
        /// Horizontal, Vertical and Diagonal, unlike the four outer sides above, use the keys that
        /// match their names.
        /// </summary>
        public BorderSide Horizontal
        {
            get
            {
                return this.GetValue<BorderSide>(HorizontalKey);
            }
            set
            {
                this.SetValue(HorizontalKey, value);
            }
        }

        public BorderSide Vertical
        {
            get
            {
                return this.GetValue<BorderSide>(VerticalKey);
            }
            set
            {
                this.SetValue(VerticalKey, value);
            }
        }

        public BorderSide Diagonal
        {
            get
            {
                return this.GetValue<BorderSide>(DiagonalKey);
            }
            set
            {
                this.SetValue(DiagonalKey, value);
            }
        }

        public bool DiagonalDown
        {
            get
            {
                return this.GetValue<bool>(DiagonalDownKey);
            }
            set
            {
                this.SetValue(DiagonalDownKey, value);
            }
        }

        public bool DiagonalUp
        {
            get
            {
                return this.GetValue<bool>(DiagonalUpKey);
            }
            set
            {
                this.SetValue(DiagonalUpKey, value);
            }
        }
    }
}
