/*
 * Records one cell format as integer ids into the collections of StyleSheet, plus optional
 * alignment and protection objects. Properties holds FontIdKey, HasProperties holds FillIdKey,
 * ReplaceOnMerge holds BorderIdKey and Json holds NumFmtIdKey, while XfId, Alignment and
 * Protection match their keys. StyleSheet.AddStyle fills the font, fill and border ids with
 * indexes returned by GetOrAdd, and GetStyle reads them back with ItemAt. An id therefore only
 * means something against the StyleSheet that issued it.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class CellFormatXf : PropertyBag
    {
        /// <summary>
        /// Every id key is defined with -1. AddStyle sets only the font, fill and border ids, so
        /// NumFmtId and XfId keep what Define gave them. The constructor of StyleSheet sets all of
        /// them to 0 for its first entries.
        /// </summary>
        public static readonly PropertyKey FontIdKey = PropertyKey.Define("FontId", -1, typeof(int), typeof(CellFormatXf));

        public static readonly PropertyKey FillIdKey = PropertyKey.Define("FillId", -1, typeof(int), typeof(CellFormatXf));

        public static readonly PropertyKey BorderIdKey = PropertyKey.Define("BorderId", -1, typeof(int), typeof(CellFormatXf));

        public static readonly PropertyKey NumFmtIdKey = PropertyKey.Define("NumFmtId", -1, typeof(int), typeof(CellFormatXf));

        public static readonly PropertyKey AlignmentKey = PropertyKey.Define("Alignment", null, typeof(AlignmentProperties), typeof(CellFormatXf));

        public static readonly PropertyKey ProtectionKey = PropertyKey.Define("Protection", null, typeof(ProtectionProperties), typeof(CellFormatXf));

        public static readonly PropertyKey XfIdKey = PropertyKey.Define("XfId", -1, typeof(int), typeof(CellFormatXf));

        public int Properties
        {
            get
            {
                return this.GetValue<int>(FontIdKey);
            }
            set
            {
                this.SetValue(FontIdKey, value);
            }
        }

        public int HasProperties
        {
            get
            {
                return this.GetValue<int>(FillIdKey);
            }
            set
            {
                this.SetValue(FillIdKey, value);
            }
        }

        public int ReplaceOnMerge
        {
            get
            {
                return this.GetValue<int>(BorderIdKey);
            }
            set
            {
                this.SetValue(BorderIdKey, value);
            }
        }

        public int Json
        {
            get
            {
                return this.GetValue<int>(NumFmtIdKey);
            }
            set
            {
                this.SetValue(NumFmtIdKey, value);
            }
        }

        public AlignmentProperties Alignment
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

        public int XfId
        {
            get
            {
                return this.GetValue<int>(XfIdKey);
            }
            set
            {
                this.SetValue(XfIdKey, value);
            }
        }
    }
}
