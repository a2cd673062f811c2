/*
 * Holds one calculation value whose Kind selects which typed field carries the data, and gives it
 * value equality so it can serve as a dictionary key. Equals and GetHashCode branch on Kind in the
 * same way. Text of kind S compares without regard to case unless a Payload is attached; in that
 * case a key from GetPayloadKey is compared exactly. UpperText caches the upper-cased text used
 * for the case-free hash.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class CalcValue : IEquatable<CalcValue>
    {
        public CalcKind Kind;
        public bool BoolValue;
        public DateTime DateValue;
        public CalcError ErrorValue;
        public double NumberValue;
        public string TextValue;
        public string Source;
        public int Rank;
        public bool IsArray;
        public bool IsReference;
        public object Payload;
        public string Key;
        public bool IsCaseSensitive;
        public int Start;
        public int Length;
        public bool IsNull;
        public int Order;
        public bool IsVolatile;
        public bool IsLocal;

        private string upperText;

        public object Value
        {
            get
            {
                // Kind M and any kind not listed both give null, so a null result does not tell
                // them apart.
                switch (Kind)
                {
                    case CalcKind.B:
                    return BoolValue;
                    case CalcKind.D:
                    return DateValue;
                    case CalcKind.E:
                    return ErrorValue;
                    case CalcKind.M:
                    return null;
                    case CalcKind.N:
                    return NumberValue;
                    case CalcKind.S:
                    return TextValue;
                    default:
                    return null;
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            // An argument that is not a CalcValue becomes null through as, and so compares
            // unequal.
            return Equals(obj as CalcValue);
        }

        private string UpperText
        {
            get
            {
                if (Kind != CalcKind.S)
                {
                    return null;
                }
                // The cache is refilled whenever it is null or empty, so an empty TextValue is
                // upper-cased again on each call.
                if (string.IsNullOrEmpty(upperText))
                {
                    upperText = TextValue.ToUpperInvariant();
                }
                return upperText;
            }
        }

        public override int GetHashCode()
        {
            // Each kind mixes its value with the kind number shifted by a different amount. For B,
            // true XORs with -1 and flips every bit, while false leaves the shifted kind
            // unchanged.
            switch (Kind)
            {
                case CalcKind.B:
                return ((int)Kind << 18) ^ (BoolValue ? -1 : 0);
                case CalcKind.D:
                return ((int)Kind) ^ DateValue.GetHashCode();
                case CalcKind.E:
                return ((int)Kind << 20) ^ ErrorValue.GetHashCode();
                case CalcKind.N:
                return ((int)Kind << 21) ^ NumberValue.GetHashCode();
                case CalcKind.S:
                // Mirrors Equals: a payload with a key hashes that key exactly and XORs in 1.
                // Otherwise the upper-cased text is hashed, so "abc" and "ABC" get the same hash,
                // as Equals requires.
                if (Payload != null)
                {
                    string text = GetPayloadKey();
                    if (text != null)
                    {
                        return ((int)Kind) ^ StringComparer.Ordinal.GetHashCode(text) ^ 1;
                    }
                }
                return ((int)Kind) ^ UpperText.GetHashCode() ^ ((Payload != null) ? 1 : 0);
                default:
                return Kind.GetHashCode();
            }
        }

        public bool Equals(CalcValue other)
        {
            if (other == null)
            {
                return false;
            }
            if (Kind == other.Kind)
            {
                switch (Kind)
                {
                    case CalcKind.B:
                    return BoolValue == other.BoolValue;
                    case CalcKind.D:
                    return DateValue.Equals(other.DateValue);
                    case CalcKind.E:
                    return ErrorValue == other.ErrorValue;
                    case CalcKind.M:
                    return true;
                    case CalcKind.N:
                    return NumberValue == other.NumberValue;
                    case CalcKind.S:
                    // A value with a payload never equals one without a payload.
                    if ((Payload != null) != (other.Payload != null))
                    {
                        return false;
                    }
                    if (Payload != null)
                    {
                        string text = GetPayloadKey();
                        string text2 = other.GetPayloadKey();
                        // If both payload keys are null, the case-insensitive text comparison
                        // below decides instead.
                        if (text != null || text2 != null)
                        {
                            return string.Equals(text, text2, StringComparison.Ordinal);
                        }
                    }
                    // OrdinalIgnoreCase makes "Total" equal "TOTAL".
                    return string.Equals(TextValue, other.TextValue, StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }

        private string GetPayloadKey()
        {
            // An explicit Key takes precedence; otherwise CacheKeys builds the key from the
            // payload.
            if (Key != null)
            {
                return Key;
            }
            string typeKey = CacheKeys.GetTypeKey(Payload);
            string lookupName = CacheKeys.GetLookupName(Payload);
            return CacheKeys.CombineKey(typeKey, lookupName);
        }

        public CalcValue Clone()
        {
            // The copy is shallow: Payload is shared and the cached upper-case text is carried
            // over.
            return (CalcValue)MemberwiseClone();
        }
    }
}
