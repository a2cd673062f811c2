using GrapeCity.Documents.Fields;
using System;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Represents a managed collection of <see cref="ShapeEffects"/> objects which represent the shadow, reflection, glow, soft edges and 3-D formatting properties of various shapes.
    /// </summary>
    public class ShapeEffectsList : FormattingBagList<ShapeEffects>
    {
        /// <summary>
        /// Each entry parsed from the XML is built by this factory as a ShapeEffects bound to the
        /// given document.
        /// </summary>
        internal ShapeEffectsList(IFormattingSource document, string xml) : base(document, xml, (doc, x) => new ShapeEffects(doc, x, true)) { }

        /// <summary>
        /// Adds a new <see cref="ShapeEffects"/> object to the list with the default formatting.
        /// </summary>
        /// <returns>The new <see cref="ShapeEffects"/> object.</returns>
        public ShapeEffects Add()
        {
            return AddDefault();
        }

        /// <summary>
        /// Removes the item at the specified index. The first three items cannot be removed as they represent minimal effects styles that must be defined.
        /// </summary>
        /// <param name="index">The item index.</param>
        public override void Remove(int index)
        {
            // Removal is refused while three or fewer items remain, whatever the index. With four
            // items one removal succeeds and the next throws.
            if (Count <= 3) { throw new InvalidOperationException(string.Format(FieldMessages.MinimalItemsCannotBeRemoved, 3)); }
            base.Remove(index);
        }
    }
}
