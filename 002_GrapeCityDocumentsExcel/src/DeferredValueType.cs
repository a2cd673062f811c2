/*
 * Pairs a formula text with a value kind computed on demand and a pending marker. ResolveValueType
 * works out the kind on first use and caches it in the struct. Because the struct is copied on
 * assignment, the cache only sticks when the call is made on a stored field or variable.
 */
namespace GrapeCity.Documents.Excel
{
    internal partial struct DeferredValueType
    {
        private string m_formulaText;
        private ValueKind3 m_valueType;
        private bool m_pending;
        public bool IsConstant;

        public bool IsPending
        {
            // A constant is never reported as pending, whatever m_pending holds.
            get { return m_pending && !IsConstant; }
            set { m_pending = value; }
        }

        public bool IsResolved
        {
            get { return m_pending; }
        }

        public string FormulaText
        {
            get { return m_formulaText; }
            set { m_formulaText = value; }
        }

        /// <summary>
        /// A null formula text gives Double; otherwise the formatter's result for the text decides.
        /// The cache test compares against the enum default, so a result equal to the default is
        /// recomputed on every call.
        /// </summary>
        public ValueKind3 ResolveValueType(NumberFormatCache formatter, FormatContext context)
        {
            if (m_valueType == default)
            {
                if (FormulaText == null)
                {
                    m_valueType = ValueKind3.Double;
                }
                else
                {
                    IFormatter info = formatter.aky(FormulaText, context).akh();
                    m_valueType = info.rz;
                }
            }
            return m_valueType;
        }
    }
}
