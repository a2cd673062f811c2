/*
 * Wraps another IBaseMetrics object and passes each property read and method call straight through
 * to it, returning its result unchanged. A subclass can change selected members by overriding
 * them, and the rest keep the wrapped object's behaviour. The only state of its own is
 * savedPosition, which is refreshed from XHeight after SetPair and Reset. GetGlyph is left
 * abstract for each subclass to supply.
 */
using System;

namespace GrapeCity.Documents.Jpeg2000
{
    // Wavelet filter which forwards every method to an underlying implementation.
    // This class is meant to be derived, by overriding the methods that need to
    // be changed.
    internal abstract class FilterDecorator : IBaseMetrics
    {
        /// <summary>
        /// Holds the XHeight value read at the end of the latest SetPair or Reset call; it stays 0
        /// until one of them runs.
        /// </summary>
        protected internal int savedPosition;

        // The underlying filter.
        protected internal IBaseMetrics inner;

        /// <summary>
        /// Overriding any of these virtual members changes only calls made through this wrapper;
        /// the wrapped object itself is left untouched.
        /// </summary>
        public virtual int GlyphCount
        {
            get
            {
                return this.inner.GlyphCount;
            }
        }

        public virtual int UnitsPerEm
        {
            get
            {
                return this.inner.UnitsPerEm;
            }
        }

        public virtual int CapHeight
        {
            get
            {
                return this.inner.CapHeight;
            }
        }

        public virtual int XHeight
        {
            get
            {
                return this.inner.XHeight;
            }
        }

        public virtual int StrikeoutSize
        {
            get
            {
                return this.inner.StrikeoutSize;
            }
        }

        public virtual int StrikeoutPosition
        {
            get
            {
                return this.inner.StrikeoutPosition;
            }
        }

        // Creates a filter wrapper using the specified filter.
        protected internal FilterDecorator(IBaseMetrics inner)
        {
            // No null check is made here, so a null inner is only noticed when a forwarding member
            // first runs and throws NullReferenceException.
            this.inner = inner;
        }

        public virtual int GetAdvance(int index)
        {
            return this.inner.GetAdvance(index);
        }

        public virtual int GetLeftSideBearing(int index)
        {
            return this.inner.GetLeftSideBearing(index);
        }

        public virtual int GetKerning(int index)
        {
            return this.inner.GetKerning(index);
        }

        public virtual int GetClassIndex(int index)
        {
            return this.inner.GetClassIndex(index);
        }

        public virtual int GetCoverage(int index)
        {
            return this.inner.GetCoverage(index);
        }

        public virtual int GetFeature(int index)
        {
            return this.inner.GetFeature(index);
        }

        public virtual int GetLookup(int first, int second, int third)
        {
            return this.inner.GetLookup(first, second, third);
        }

        public virtual int GetSubstitute(int first, int second, int third)
        {
            return this.inner.GetSubstitute(first, second, third);
        }

        public virtual int GetPosition(int first, int second)
        {
            return this.inner.GetPosition(first, second);
        }

        public virtual int GetAnchor(int first, int second)
        {
            return this.inner.GetAnchor(first, second);
        }

        public virtual void SetPair(int first, int second)
        {
            this.inner.SetPair(first, second);
            // XHeight is read only after inner.SetPair has run, so the saved value reflects the
            // state after the pair change; because XHeight is virtual, a subclass override decides
            // what is stored.
            this.savedPosition = this.XHeight;
        }

        public virtual void Reset()
        {
            this.inner.Reset();
            // Follows the same order as SetPair: the wrapped object is reset first, then XHeight
            // is read through the possibly overridden property.
            this.savedPosition = this.XHeight;
        }

        public virtual Region2 Transform(Region2 region)
        {
            return this.inner.Transform(region);
        }

        public virtual int GetOffset(int first, int second)
        {
            return this.inner.GetOffset(first, second);
        }

        public virtual int GetSpacing(int first, int second)
        {
            return this.inner.GetSpacing(first, second);
        }

        public virtual int GetScript(int index)
        {
            return this.inner.GetScript(index);
        }

        public virtual int GetLanguage(int index)
        {
            return this.inner.GetLanguage(index);
        }

        public virtual Region2 Normalize(Region2 region)
        {
            return this.inner.Normalize(region);
        }

        /// <summary>
        /// The parameterless overload is forwarded separately from the Region2 overload, so a
        /// subclass overriding one still forwards the other.
        /// </summary>
        public virtual int Normalize()
        {
            return this.inner.Normalize();
        }

        /// <summary>
        /// This is the only member not forwarded, so every concrete subclass must build the Band
        /// itself, using inner if it needs to.
        /// </summary>
        public abstract Band GetGlyph(int first, int second);
    }
}
