using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Structure
{
    /// <summary>
    /// A revision item of a structure element's attributes (the 'A' key in the dictionary of the structure element).
    /// </summary>
    public class AttrRevision : RevisionItem
    {
        Attr m_Attribute;

        internal AttrRevision(Attr attr, IPdfNumber revNumObj) : base(revNumObj)
        {
            m_Attribute = attr;
        }

        /// <summary>
        /// Creates a new item.
        /// </summary>
        /// <param name="attr">The attribute object that provides the attributes.</param>
        /// <param name="revision">The revision value.</param>
        public AttrRevision(Attr attr, int revision = 0) : base(revision)
        {
            m_Attribute = attr;
        }

        internal override RevisionItem CloneForMerge(MergeDocumentsData data)
        {
            // Unlike AttrClsRevision, the attribute wrapper is cloned for the merge target, while
            // the revision number object is reused. A null attribute stays null.
            return new AttrRevision((Attr)m_Attribute?.CloneForMerge(data), m_RevNumObj);
        }

        internal override IPdfObject ToPdfObject()
        {
            // The Attr wrapper itself is handed out as the PDF object of this item.
            return m_Attribute;
        }

        /// <summary>
        /// Gets the <see cref="AttrRevisionCollection"/> to which the current item belongs.
        /// </summary>
        public new AttrRevisionCollection Owner
        {
            get
            {
                return (AttrRevisionCollection)m_Owner;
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
                return owner?.Owner;
            }
        }

        /// <summary>
        /// Gets or sets an attribute object that provides a set of attributes that apply to an entire structure element or, more properly, to all content items associated with the structure element.
        /// </summary>
        public Attr Attr
        {
            get
            {
                return m_Attribute;
            }
            set
            {
                // Assigning the instance already held does nothing and leaves Changed untouched.
                // Changed is set only while the item has an owner.
                if (m_Attribute == value)
                    return;
                m_Attribute = value;
                if (m_Owner != null)
                    m_Owner.Changed = true;
            }
        }
    }
}
