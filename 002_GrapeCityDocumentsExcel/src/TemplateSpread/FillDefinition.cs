/*
 * Abstract base of PatternFill and GradientFill. It gives both kinds a copy through
 * CloneProperties and equality through object.Equals, so the one fills collection can compare
 * either kind.
 */
using System;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal abstract class FillDefinition : PropertyBag, ICopyable<FillDefinition>, IEquatable<FillDefinition>
    {
        public FillDefinition Clone()
        {
            return this.CloneProperties() as FillDefinition;
        }

        public virtual bool Equals(FillDefinition other)
        {
            return object.Equals(this, other);
        }
    }
}
