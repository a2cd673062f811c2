/*
 * Bundles the parts of one cell style as a property bag: a FontDefinition, a FillDefinition, a
 * BorderDefinition, alignment and protection objects, a format code string and a quote-prefix
 * flag. Properties holds the font, HasProperties the fill, ReplaceOnMerge the border and Json the
 * alignment. StyleSheet.AddStyle and UpdateStyle read the font, fill and border to look them up in
 * or merge them into its collections. GetStyle builds a new instance from stored entries plus the
 * format's alignment, and leaves Protection, FormatCode and QuotePrefix unset.
 */
using System;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class CellStyleData : PropertyBag, ICopyable<CellStyleData>, IEquatable<CellStyleData>
    {
        public static readonly PropertyKey FontKey = PropertyKey.Define("Font", null, typeof(FontDefinition), typeof(CellStyleData));

        public static readonly PropertyKey FillKey = PropertyKey.Define("Fill", null, typeof(FillDefinition), typeof(CellStyleData));

        public static readonly PropertyKey BorderKey = PropertyKey.Define("Border", null, typeof(BorderDefinition), typeof(CellStyleData));

        public static readonly PropertyKey AlignmentKey = PropertyKey.Define("Alignment", null, typeof(AlignmentProperties), typeof(CellStyleData));

        public static readonly PropertyKey ProtectionKey = PropertyKey.Define("Protection", null, typeof(ProtectionProperties), typeof(CellStyleData));

        public static readonly PropertyKey FormatCodeKey = PropertyKey.Define("FormatCode", null, typeof(string), typeof(CellStyleData));

        public static readonly PropertyKey QuotePrefixKey = PropertyKey.Define("QuotePrefix", false, typeof(bool), typeof(CellStyleData));

        public FontDefinition Properties
        {
            get
            {
                return this.GetValue<FontDefinition>(FontKey);
            }
            set
            {
                this.SetValue(FontKey, value);
            }
        }

        public FillDefinition HasProperties
        {
            get
            {
                return this.GetValue<FillDefinition>(FillKey);
            }
            set
            {
                this.SetValue(FillKey, value);
            }
        }

        public BorderDefinition ReplaceOnMerge
        {
            get
            {
                return this.GetValue<BorderDefinition>(BorderKey);
            }
            set
            {
                this.SetValue(BorderKey, value);
            }
        }

        public AlignmentProperties Json
        {
            get
            {
                return this.GetValue<AlignmentProperties>(AlignmentKey);
            }
            set
            {
                this.SetValue(AlignmentKey, value);
            }
        }

        public ProtectionProperties Protection
        {
            get
            {
                return this.GetValue<ProtectionProperties>(ProtectionKey);
            }
            set
            {
                this.SetValue(ProtectionKey, value);
            }
        }

        public string FormatCode
        {
            get
            {
                return this.GetValue<string>(FormatCodeKey);
            }
            set
            {
                this.SetValue(FormatCodeKey, value);
            }
        }

        public bool QuotePrefix
        {
            get
            {
                return this.GetValue<bool>(QuotePrefixKey);
            }
            set
            {
                this.SetValue(QuotePrefixKey, value);
            }
        }

        /// <summary>
        /// This is an explicit implementation, so it can be reached only through
        /// ICopyable&lt;CellStyleData&gt;. The cast with as yields null if CloneProperties returns
        /// an object of another type.
        /// </summary>
        CellStyleData ICopyable<CellStyleData>.Clone()
        {
            return this.CloneProperties() as CellStyleData;
        }

        /// <summary>
        /// object.Equals returns true for the same reference and false when other is null.
        /// Otherwise it calls the Equals(object) that this instance inherits through PropertyBag,
        /// so this interface and object-level equality agree.
        /// </summary>
        bool IEquatable<CellStyleData>.Equals(CellStyleData other)
        {
            return object.Equals(this, other);
        }
    }
}
