/*
 * Pairs a DrawingRelationType with any payload object to form a key for hashed lookups; two keys
 * match only when both the type (compared with ==) and the payload (compared through
 * EqualityComparer<object>.Default) are equal.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    class CacheKey
    {
        public CacheKey(DrawingRelationType _type, object _value)
        {
            this.Owner = _type;
            this.Payload = _value;
        }

        private DrawingRelationType owner;
        public DrawingRelationType Owner
        {
            get { return owner; }
            private set { owner = value; }
        }

        private object payload;
        public object Payload
        {
            get { return payload; }
            private set { payload = value; }
        }

        public override bool Equals(object obj)
        {
            CacheKey casted = obj as CacheKey;
            return casted != null &&
                   Owner == casted.Owner &&
                   EqualityComparer<object>.Default.Equals(Payload, casted.Payload);
        }

        public override int GetHashCode()
        {
            // Combines a fixed seed with each part's hash; the default comparer hashes a null
            // payload as 0, so null payloads still work as keys.
            return ((unchecked(93029341 * -1521134295) + Owner.GetHashCode()) * -1521134295 + EqualityComparer<object>.Default.GetHashCode(Payload));
        }
    }
}
