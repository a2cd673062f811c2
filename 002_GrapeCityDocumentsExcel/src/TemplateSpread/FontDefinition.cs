/*
 * Describes a font as a property bag with fifteen keys: colour, family, name, size, character set,
 * theme scheme, seven on-off flags, and the underline and vertical-alignment enums. Three
 * properties do not match their keys: HasProperties reads and writes ColorKey, ReplaceOnMerge uses
 * FamilyKey and Json uses NameKey. The other properties match their keys. StyleSheet stores fonts
 * in a NamedStyleCollection that removes duplicates by equality, and the index it hands out
 * becomes the font id of a CellFormatXf.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class FontDefinition : PropertyBag
    {
        /// <summary>
        /// ColorKey holds a ColorValue from this namespace. StyleSheet gives its first font a
        /// ColorKind.Theme colour with Value 1.
        /// </summary>
        public static readonly PropertyKey ColorKey = PropertyKey.Define("Color", null, typeof(ColorValue), typeof(FontDefinition));

        /// <summary>
        /// Family and CharSet are int keys defined with -1. StyleSheet sets the family of its first
        /// font to 2 through ReplaceOnMerge and leaves CharSet untouched.
        /// </summary>
        public static readonly PropertyKey FamilyKey = PropertyKey.Define("Family", -1, typeof(int), typeof(FontDefinition));

        public static readonly PropertyKey NameKey = PropertyKey.Define("Name", null, typeof(string), typeof(FontDefinition));

        public static readonly PropertyKey SizeKey = PropertyKey.Define("Size", -1, typeof(double), typeof(FontDefinition));

        public static readonly PropertyKey CharSetKey = PropertyKey.Define("CharSet", -1, typeof(int), typeof(FontDefinition));

        /// <summary>
        /// SchemeKey holds a ThemeFont defined with ThemeFont.None. StyleSheet sets Minor on its
        /// first font.
        /// </summary>
        public static readonly PropertyKey SchemeKey = PropertyKey.Define("Scheme", ThemeFont.None, typeof(ThemeFont), typeof(FontDefinition));

        /// <summary>
        /// The seven bool keys (Bold, Italic, Strike, Shadow, Outline, Condense and Extend) are all
        /// defined with false. StyleSheet calls none of their setters.
        /// </summary>
        public static readonly PropertyKey BoldKey = PropertyKey.Define("Bold", false, typeof(bool), typeof(FontDefinition));

        public static readonly PropertyKey ItalicKey = PropertyKey.Define("Italic", false, typeof(bool), typeof(FontDefinition));

        public static readonly PropertyKey StrikeKey = PropertyKey.Define("Strike", false, typeof(bool), typeof(FontDefinition));

        /// <summary>
        /// Underline and VertAlign are enums, defined with UnderlineType.None and
        /// ScriptPosition.Baseline rather than with false.
        /// </summary>
        public static readonly PropertyKey UnderlineKey = PropertyKey.Define("Underline", UnderlineType.None, typeof(UnderlineType), typeof(FontDefinition));

        public static readonly PropertyKey VertAlignKey = PropertyKey.Define("VertAlign", ScriptPosition.Baseline, typeof(ScriptPosition), typeof(FontDefinition));

        public static readonly PropertyKey ShadowKey = PropertyKey.Define("Shadow", false, typeof(bool), typeof(FontDefinition));

        public static readonly PropertyKey OutlineKey = PropertyKey.Define("Outline", false, typeof(bool), typeof(FontDefinition));

        public static readonly PropertyKey CondenseKey = PropertyKey.Define("Condense", false, typeof(bool), typeof(FontDefinition));

        public static readonly PropertyKey ExtendKey = PropertyKey.Define("Extend", false, typeof(bool), typeof(FontDefinition));

        public ColorValue HasProperties
        {
            get
            {
                return this.GetValue<ColorValue>(ColorKey);
            }
            set
            {
                this.SetValue(ColorKey, value);
            }
        }

        public int ReplaceOnMerge
        {
            get
            {
                return this.GetValue<int>(FamilyKey);
            }
            set
            {
                this.SetValue(FamilyKey, value);
            }
        }

        /// <summary>
        /// Json is the font name string under NameKey. StyleSheet sets it on the font that becomes
        /// entry 0 of its fonts collection.
        /// </summary>
        public string Json
        {
            get
            {
                return this.GetValue<string>(NameKey);
            }
            set
            {
                this.SetValue(NameKey, value);
            }
        }

        public double Size
        {
            get
            {
                return this.GetValue<double>(SizeKey);
            }
            set
            {
                this.SetValue(SizeKey, value);
            }
        }

        public int CharSet
        {
            get
            {
                return this.GetValue<int>(CharSetKey);
            }
            set
            {
                this.SetValue(CharSetKey, value);
            }
        }

        public ThemeFont Scheme
        {
            get
            {
                return this.GetValue<ThemeFont>(SchemeKey);
            }
            set
            {
                this.SetValue(SchemeKey, value);
            }
        }

        public bool Bold
        {
            get
            {
                return this.GetValue<bool>(BoldKey);
            }
            set
            {
                this.SetValue(BoldKey, value);
            }
        }

        public bool Italic
        {
            get
            {
                return this.GetValue<bool>(ItalicKey);
            }
            set
            {
                this.SetValue(ItalicKey, value);
            }
        }

        public bool Strike
        {
            get
            {
                return this.GetValue<bool>(StrikeKey);
            }
            set
            {
                this.SetValue(StrikeKey, value);
            }
        }

        public UnderlineType Underline
        {
            get
            {
                return this.GetValue<UnderlineType>(UnderlineKey);
            }
            set
            {
                this.SetValue(UnderlineKey, value);
            }
        }

        public ScriptPosition VertAlign
        {
            get
            {
                return this.GetValue<ScriptPosition>(VertAlignKey);
            }
            set
            {
                this.SetValue(VertAlignKey, value);
            }
        }

        public bool Shadow
        {
            get
            {
                return this.GetValue<bool>(ShadowKey);
            }
            set
            {
                this.SetValue(ShadowKey, value);
            }
        }

        public bool Outline
        {
            get
            {
                return this.GetValue<bool>(OutlineKey);
            }
            set
            {
                this.SetValue(OutlineKey, value);
            }
        }

        public bool Condense
        {
            get
            {
                return this.GetValue<bool>(CondenseKey);
            }
            set
            {
                this.SetValue(CondenseKey, value);
            }
        }

        public bool Extend
        {
            get
            {
                return this.GetValue<bool>(ExtendKey);
            }
            set
            {
                this.SetValue(ExtendKey, value);
            }
        }
    }
}
