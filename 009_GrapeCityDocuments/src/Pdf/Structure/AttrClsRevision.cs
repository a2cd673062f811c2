using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// A revision item of a structure element's attributes (the 'C' key in the dictionary of the structure element).
    /// </summary>
    public class AttrClsRevision : RevisionItem
    {
        IPdfName m_Value;

        /// <summary>
        /// rnumObj is kept as read, so that CloneForMerge can pass the same revision number object
        /// on.
        /// </summary>
        internal AttrClsRevision(IPdfName value, IPdfNumber rnumObj) : base(rnumObj)
        {
            m_Value = value;
        }

        /// <summary>
        /// Creates a new item.
        /// </summary>
        /// <param name="attrClsName">A name object that specifies an attribute owner class. The attribute owner class is an attribute object that specifies a set of attributes that apply to an entire structure element or, more properly, to all content items associated with the structure element.</param>
        /// <param name="revision">The revision value.</param>
        public AttrClsRevision(string attrClsName, int revision = 0) : base(revision)
        {
            m_Value = PdfName.GetOrCreate(attrClsName);
        }

        internal override RevisionItem CloneForMerge(MergeDocumentsData data)
        {
            // The clone shares the same name object and revision number object with this item.
            // Neither is copied.
            return new AttrClsRevision(m_Value, m_RevNumObj);
        }

        internal override IPdfObject ToPdfObject()
        {
            // The item is written out as its bare name object, or as null when no name is set.
            return m_Value;
        }

        /// <summary>
        /// Gets the <see cref="AttrClsRevisionCollection"/> to which the current item belongs.
        /// </summary>
        public new AttrClsRevisionCollection Owner
        {
            get
            {
                return (AttrClsRevisionCollection)m_Owner;
            }
        }

        /// <summary>
        /// Gets the <see cref="StructElement"/> to which the current item belongs.
        /// </summary>
        public StructElement StructElement
        {
            get
            {
                var owner = Owner;
                // Null while the item belongs to no collection.
                return owner?.Owner;
            }
        }

        /// <summary>
        /// Gets or sets an attribute owner class name. The attribute owner class is an attribute object that specifies a set of attributes that apply to an entire structure element or, more properly, to all content items associated with the structure element.
        /// </summary>
        public string AttrClsName
        {
            get
            {
                return m_Value?.AsString();
            }
            set
            {
                // Assigning the current name does nothing, so the owner is not marked changed.
                // Changed is set only while the item sits in a collection.
                var name = AttrClsName;
                if (name == value)
                    return;
                m_Value = PdfName.GetOrCreate(value);
                if (m_Owner != null)
                    m_Owner.Changed = true;
            }
        }
    }
}
