/*
 * Holds one calculated formula value in a compact struct, and orders, compares and converts such
 * values. CalcValue puts its number, text index, user index, logical and error on the same bytes
 * after the kind tag, so each typed setter overwrites the others and records the new kind. A
 * string, user object or lambda operand is kept apart in objectValue. Text and user-defined
 * content is either an index into an IIndexedValues store or a direct object, and GetText,
 * GetObject and the Write methods resolve it. ValueComparer ranks two CalcValues by kind and then
 * by content, and reports error operands through its result and a ref error parameter.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    [StructLayout(LayoutKind.Explicit)]
    internal partial struct CalcValue : IEquatable<CalcValue>
    {
        /// <summary>
        /// Kind tag that every switch below reads. Because the payload fields overlap, only the
        /// field that matches this tag holds a meaningful value.
        /// </summary>
        [FieldOffset(0)]
        CellValueType2 kind;
        /// <summary>
        /// number, textIndex, userIndex, logical and error all start at offset 8 and share storage,
        /// so writing one overwrites the bits of the others. For example, the Text setter's
        /// textIndex = -1 replaces any stored number.
        /// </summary>
        [FieldOffset(8)]
        double number;
        /// <summary>
        /// A non-negative textIndex means the text lives in an IIndexedValues store; -1 means
        /// objectValue holds the string itself.
        /// </summary>
        [FieldOffset(8)]
        int textIndex;
        /// <summary>
        /// A non-negative userIndex points into an IIndexedValues store; -1, set by ObjectValue,
        /// means objectValue holds the object. It shares bytes with textIndex, so only the kind
        /// says which of the two is meant.
        /// </summary>
        [FieldOffset(8)]
        int userIndex;
        [FieldOffset(8)]
        bool logical;
        [FieldOffset(8)]
        CalcError error;
        /// <summary>
        /// Sits outside the overlapped payload, so typed setters leave it alone; it can still hold
        /// an earlier string or object after the kind changes.
        /// </summary>
        [FieldOffset(16)]
        object objectValue;

        /// <summary>
        /// Actual DataType. UserDefined is reported as Error.
        /// </summary>
        public CellValueType2 Kind => kind == CellValueType2.UserDefined ? CellValueType2.Error : kind;

        /// <summary>
        /// DataType. This can be Empty if this contains nothing, which is not allowed for actual cell content.
        /// </summary>
        public CellValueType2 RawKind => kind;

        /// <summary>
        /// Numeric value when Number.
        /// </summary>
        public double Number
        {
            get { return number; }
            // Writes the payload and the tag together; without the tag, an earlier kind would read
            // these bytes as the wrong type.
            set
            {
                number = value;
                kind = CellValueType2.Number;
            }
        }

        /// <summary>
        /// SharedStrings index. -1 when not given. SharedStringTable.Item(Index) returns a text when this is given.
        /// </summary>
        public int TextIndex
        {
            get { return textIndex; }
            set
            {
                textIndex = value;
                kind = CellValueType2.Text;
            }
        }

        /// <summary>
        /// Value when Logical.
        /// </summary>
        public bool Logical
        {
            get { return logical; }
            set
            {
                logical = value;
                kind = CellValueType2.Logical;
            }
        }

        /// <summary>
        /// CalcError when this is Error or UserDefined.
        /// </summary>
        public CalcError Error
        {
            // A UserDefined value reports #VALUE! instead of reading the shared slot, which then
            // holds userIndex rather than an error.
            get { return kind == CellValueType2.UserDefined ? CalcError.Value : error; }
            set
            {
                error = value;
                kind = CellValueType2.Error;
            }
        }

        /// <summary>
        /// String object when this is Text without SharedStrings.
        /// </summary>
        public string Text
        {
            get { return (string)objectValue; }
            set
            {
                // A null string turns the value Empty; objectValue keeps whatever it held before.
                if (value == null)
                {
                    kind = CellValueType2.Empty;
                }
                else
                {
                    objectValue = value;
                    // Marks the text as direct, so GetText, Equals and the Write methods read
                    // objectValue instead of an index.
                    textIndex = -1;
                    kind = CellValueType2.Text;
                }
            }
        }

        /// <summary>
        /// Value when UserDefined.
        /// </summary>
        public int UserIndex
        {
            get => userIndex;
            internal set
            {
                userIndex = value;
                kind = CellValueType2.UserDefined;
            }
        }

        /// <summary>
        /// Direct user-defined object. A non-null value is stored with userIndex -1 so GetObject
        /// returns it as is, while null only sets the kind to Empty.
        /// </summary>
        public object ObjectValue
        {
            get => objectValue;
            internal set
            {
                if (value == null)
                {
                    kind = CellValueType2.Empty;
                }
                else
                {
                    objectValue = value;
                    userIndex = -1;
                    kind = CellValueType2.UserDefined;
                }
            }
        }

        /// <summary>
        /// Keeps an Operand in objectValue under the Lambda kind. The getter returns null whenever
        /// objectValue is not an Operand, for example after Text was set.
        /// </summary>
        public Operand Lambda
        {
            get => objectValue is Operand ? (Operand)objectValue : null;
            set
            {
                objectValue = value;
                kind = CellValueType2.Lambda;
            }
        }

        /// <summary>
        /// Indexed text is looked up in values, so values must be the store the index came from;
        /// with textIndex -1 the direct string is returned.
        /// </summary>
        public string GetText(IIndexedValues values)
        {
            if (textIndex >= 0)
                return values.GetString(textIndex);
            else
                return (string)objectValue;
        }

        /// <summary>
        /// Resolves against the indexed store found at state.Options.ja by passing it to
        /// ResolveKindIn.
        /// </summary>
        public CellValueType2 ResolveKind(ICalcState state)
        {
            IIndexedValues tShared = state.Options.ja;
            return this.ResolveKindIn(tShared);
        }

        /// <summary>
        /// Gets actual data type. UserDefined becomes Error when the passed values do not accept it.
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public CellValueType2 ResolveKindIn(IIndexedValues values)
        {
            // Only UserDefined depends on values: it stays UserDefined when
            // values.GetBool(userIndex) is true and becomes Error otherwise. Every other kind,
            // Empty and Lambda included, comes back unchanged.
            if (kind == CellValueType2.UserDefined)
            {
                if (values.GetBool(userIndex))
                    return CellValueType2.UserDefined;
                return CellValueType2.Error;
            }
            else
                return kind;
        }

        /// <summary>
        /// Meant for UserDefined values: a non-negative userIndex is looked up in values, otherwise
        /// the direct object is returned.
        /// </summary>
        public object GetObject(IIndexedValues values)
        {
            if (userIndex >= 0)
                return values.GetObject(userIndex);
            return objectValue;
        }

        /// <summary>
        /// Makes this value empty.
        /// </summary>
        public void SetEmpty() => kind = CellValueType2.Empty;

        /// <summary>
        /// Unlike ToBoxedValue, this maps both UserDefined and Lambda to CalcError.Value, so
        /// callers never receive a raw user object or operand.
        /// </summary>
        public object ToObject(IIndexedValues values)
        {
            switch (kind)
            {
                case CellValueType2.Number:
                    return number;
                case CellValueType2.Text:
                    return this.GetText(values);
                case CellValueType2.Logical:
                    return logical;
                case CellValueType2.Error:
                    return error;
                case CellValueType2.UserDefined:
                    return CalcError.Value;
                case CellValueType2.Lambda:
                    return CalcError.Value;
            }
            // Reached for Empty, which therefore converts to null.
            return null;
        }

        /// <summary>
        /// Gets content with no convert.
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public object ToBoxedValue(IIndexedValues values)
        {
            // UserDefined comes back as its resolved object; Lambda and Empty match no case and
            // yield null.
            switch (kind)
            {
                case CellValueType2.Number:
                    return number;
                case CellValueType2.Text:
                    return this.GetText(values);
                case CellValueType2.Logical:
                    return logical;
                case CellValueType2.Error:
                    return error;
                case CellValueType2.UserDefined:
                    return this.GetObject(values);
            }
            return null;
        }

        /// <summary>
        /// Sets operand. Empty is written as zero. No array. Does not set type to Reference because this is to be assigned to defined name.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="state"></param>
        public void WriteValue(ref CellValue3 target, ICalcState state)
        {
            // Switches on RawKind so that Empty and UserDefined are seen as themselves rather than
            // as the Error that Kind would report.
            switch (RawKind)
            {
                case CellValueType2.Empty:
                    // Empty is written as 0, so the target always ends up with a concrete value.
                    target.SetNumber(0d);
                    break;
                case CellValueType2.Number:
                    target.SetNumber(number);
                    break;
                case CellValueType2.Text:
                    // Indexed text is copied as is. A direct string is passed to the workbook's
                    // cx.i and the returned index is written, so the target only ever receives an
                    // index.
                    if (textIndex >= 0)
                        target.SetText(textIndex);
                    else
                    {
                        int tId = state.Sheet.Workbook.cx.i((string)objectValue, false, false);
                        target.SetText(tId);
                    }
                    // Set after either SetText branch, so the target's kind is Text whichever path
                    // ran.
                    target.ValueKind = CellValueType2.Text;
                    break;
                case CellValueType2.Logical:
                    target.SetLogical(logical);
                    break;
                case CellValueType2.Error:
                    target.SetError(error);
                    break;
                case CellValueType2.UserDefined:
                    // A direct object is added to the workbook's da table through AddValue with a
                    // second argument of 1, and the returned index is written in its place.
                    if (userIndex >= 0)
                        target.SetUserDefined(userIndex);
                    else
                    {
                        int tId = state.Sheet.Workbook.da.AddValue(objectValue, 1);
                        target.SetUserDefined(tId);
                    }
                    target.ValueKind = CellValueType2.UserDefined;
                    break;
                case CellValueType2.Lambda:
                    // A lambda operand is not copied to the target; the target receives the
                    // CalcError.Calc error instead.
                    target.SetError(CalcError.Calc);
                    break;

            }
        }

        /// <summary>
        /// Sets operand. Empty is written as zero. No array. Does not set type to Reference because this is to be assigned to defined name.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="strings"></param>
        /// <param name="table"></param>
        public void WriteValueWith(ref CellValue3 target, StringTable strings, DynamicTable table)
        {
            // Same mapping as WriteValue, except that direct text and objects go to the passed
            // strings and table. A Lambda matches no case here and leaves target unchanged.
            switch (RawKind)
            {
                case CellValueType2.Empty:
                    target.SetNumber(0d);
                    break;
                case CellValueType2.Number:
                    target.SetNumber(number);
                    break;
                case CellValueType2.Text:
                    if (textIndex >= 0)
                        target.SetText(textIndex);
                    else
                    {
                        int tId = strings.i((string)objectValue, false, false);
                        target.SetText(tId);
                    }
                    target.ValueKind = CellValueType2.Text;
                    break;
                case CellValueType2.Logical:
                    target.SetLogical(logical);
                    break;
                case CellValueType2.Error:
                    target.SetError(error);
                    break;
                case CellValueType2.UserDefined:
                    if (userIndex >= 0)
                        target.SetUserDefined(userIndex);
                    else
                    {
                        int tId = table.AddValue(objectValue, 1);
                        target.SetUserDefined(tId);
                    }
                    target.ValueKind = CellValueType2.UserDefined;
                    break;
            }
        }

        /// <summary>
        /// Compares RawKind first, so a UserDefined value never equals an Error even though Kind
        /// reports both as Error.
        /// </summary>
        public bool Equals(CalcValue other)
        {
            if (kind != other.kind)
                return false;
            switch (kind)
            {
                case CellValueType2.Empty:
                    return true;
                case CellValueType2.Number:
                    // Exact == with no tolerance, so NaN never equals itself here.
                    return number == other.number;
                case CellValueType2.Text:
                    // Indexed text compares by index only, so an indexed copy and a direct copy of
                    // the same string are unequal. Direct strings compare ordinally by content.
                    if (textIndex >= 0)
                        return textIndex == other.textIndex;
                    else
                        return objectValue as string == other.objectValue as string;
                case CellValueType2.Logical:
                    return logical == other.logical;
                case CellValueType2.Error:
                    return error == other.error;
            }
            // UserDefined and Lambda reach here: a non-negative userIndex is compared by value,
            // otherwise objectValue is compared by reference identity.
            if (userIndex >= 0)
                return userIndex == other.userIndex;
            return objectValue == other.objectValue;
        }

        /// <summary>
        /// Uses the invariant culture. Indexed text prints as "text:n" because no store is passed
        /// in, and UserDefined and Lambda fall into default and print as Empty.
        /// </summary>
        public override string ToString()
        {
            switch (kind)
            {
                case CellValueType2.Number:
                    return number.ToString(CultureInfo.InvariantCulture);
                case CellValueType2.Text:
                    if (textIndex >= 0)
                        return "text:" + textIndex.ToString(CultureInfo.InvariantCulture);
                    return (string)objectValue;
                case CellValueType2.Logical:
                    return logical.ToString(CultureInfo.InvariantCulture);
                case CellValueType2.Error:
                    return CalcErrors.GetErrorText(error);
                default:
                    return "Empty";
            }
        }
    }

    /// <summary>
    /// Static helpers that order, equate and stringify CalcValues; text lookups need the same
    /// IIndexedValues the indices were taken from.
    /// </summary>
    internal static class ValueComparer
    {
        /// <summary>
        /// Number ordering used for cell comparisons and for empty operands; all the work is done
        /// by ValueComparer2.f.
        /// </summary>
        internal static int CompareNumbers(double left, double right) =>  ValueComparer2.f(left, right);

        /// <summary>
        /// Performs comparison.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="values"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="exact"></param>
        /// <returns></returns>
        internal static int CompareValues(ref CalcError error, IIndexedValues values, CalcValue left, CalcValue right, bool exact = false)
        {
            // Cases are checked in a fixed order: a Lambda on either side, then errors, then two
            // non-empty values, then one empty side. error is only written while it is still None,
            // so the first error met is kept across repeated calls.
            CellValueType2 tType1 = left.RawKind;
            CellValueType2 tType2 = right.RawKind;
            if (tType1 == CellValueType2.Lambda || tType2 == CellValueType2.Lambda)
            {
                error = CalcError.Value;
                return -1;
            }
            if (tType1 == CellValueType2.Error)
            {
                if (error == CalcError.None)
                    error = left.Error;
                // Two errors order by their CalcError values. An error against any other kind
                // sorts after it; for example, an error on the left against the number 5 returns
                // 1.
                if (tType2 == CellValueType2.Error)
                    return left.Error.CompareTo(right.Error);
                return 1;
            }
            // Mirror of the left case: an error on the right makes the left value the smaller one.
            if (tType2 == CellValueType2.Error)
            {
                if (error == CalcError.None)
                    error = right.Error;
                return -1;
            }
            if (tType1 != CellValueType2.Empty && tType2 != CellValueType2.Empty)
            {
                // Values of different kinds order by their CellValueType2 numeric values, whatever
                // their content.
                if (tType1 < tType2)
                    return -1;
                if (tType1 > tType2)
                    return 1;
                if (tType1 == CellValueType2.Number)
                {
                    if (exact) // no tolerance in non cell comparison
                        return left.Number.CompareTo(right.Number);
                    else
                        return ValueComparer.CompareNumbers(left.Number, right.Number);
                }
                if (tType1 == CellValueType2.Text)
                {
                    // Indexed or direct text is resolved first, then compared ignoring case with
                    // the culture from CultureSources.Fallback.Culture.ch.
                    string tS1 = left.GetText(values);
                    string tS2 = right.GetText(values);
                    return string.Compare(tS1, tS2, true, CultureSources.Fallback.Culture.ch); // not CurrentCulture
                }
                if (tType1 == CellValueType2.Logical)
                    return ValueComparer.CompareLogical(left.Logical, right.Logical);
                // Two user-defined values have no order: the result is 0 and #VALUE! is reported.
                if (tType1 == CellValueType2.UserDefined)
                {
                    error = CalcError.Value;
                    return 0;
                }
            }
            else if (tType1 == CellValueType2.Empty)
            {
                // An empty left side stands for 0, empty text or FALSE, depending on the right
                // side's kind; for example, Empty against 3 calls CompareNumbers(0, 3).
                if (tType2 == CellValueType2.Empty)
                    return 0;
                if (tType2 == CellValueType2.Number)
                    return ValueComparer.CompareNumbers(0, right.Number);
                if (tType2 == CellValueType2.Text)
                    return StringCompareHelper.Compare(string.Empty, right.GetText(values));
                if (tType2 == CellValueType2.Logical)
                    return ValueComparer.CompareLogical(false, right.Logical);
                // Empty sorts before a user-defined value.
                if (tType2 == CellValueType2.UserDefined)
                    return -1;
            }
            else
            {
                if (tType1 == CellValueType2.Number)
                    return ValueComparer.CompareNumbers(left.Number, 0);
                if (tType1 == CellValueType2.Text)
                    return StringCompareHelper.Compare(left.GetText(values), string.Empty);
                if (tType1 == CellValueType2.Logical)
                    return ValueComparer.CompareLogical(left.Logical, false);
                if (tType1 == CellValueType2.UserDefined)
                {
                    // A user-defined value sorts after Empty.
                    if (tType2 == CellValueType2.Empty)
                        return 1;
                    error = CalcError.Value;
                    return 0;
                }
            }
            // Any kind pairing not handled above counts as equal.
            return 0;
        }

        /// <summary>
        /// Compares two bool values.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        internal static int CompareLogical(bool left, bool right)
        {
            // FALSE sorts before TRUE: (true, false) gives 1 and (false, true) gives -1.
            if (left == right)
                return 0;
            return left ? 1 : -1;
        }

        /// <summary>
        /// Checks if actual type is same and actual content is equal.
        /// </summary>
        /// <param name="error"></param>
        /// <param name="values"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        internal static bool ValuesEqual(ref CalcError error, IIndexedValues values, CalcValue left, CalcValue right)
        {
            // User-defined values only equal each other, by object.Equals on their resolved
            // objects. Every other pair is equal when the cell-style CompareValues returns 0,
            // which may also set error, for example #VALUE! for a Lambda.
            CellValueType2 tType1 = left.RawKind;
            CellValueType2 tType2 = right.RawKind;
            if (tType1 == CellValueType2.UserDefined && tType2 == CellValueType2.UserDefined)
            {
                object tV1 = left.GetObject(values);
                object tV2 = right.GetObject(values);
                return object.Equals(tV1, tV2);
            }
            if (tType1 == CellValueType2.UserDefined || tType2 == CellValueType2.UserDefined)
                return false;
#pragma warning disable 0252, 0253
            return ValueComparer.CompareValues(ref error, values, left, right, false) == 0;
#pragma warning restore 0252, 0253
        }

        /// <summary>
        /// Converts a value to string. It is recommended to use GetText directly if RawKind is Text.
        /// </summary>
        internal static string ToText(ref CalcError error, IIndexedValues values, CalcValue value)
        {
            // Switches on Kind, so UserDefined goes to the Error branch and records #VALUE!
            // through the Error property.
            switch (value.Kind)
            {
                case CellValueType2.Number:
                    return NumberFormatter2.FormatRounded(value.Number, ".", ",");
                case CellValueType2.Text:
                    return value.GetText(values);
                case CellValueType2.Logical:
                    // bool.ToString gives True or False, so upper-casing yields TRUE or FALSE.
                    return value.Logical.ToString(CultureInfo.InvariantCulture).ToUpperInvariant();
                case CellValueType2.Error:
                    // Errors and lambdas give an empty string; the error itself is passed back
                    // only through the ref parameter, and an error already recorded is kept.
                    if (error == CalcError.None)
                        error = value.Error;
                    break;
                case CellValueType2.Lambda:
                    error = CalcError.Value;
                    break;
            }
            // Also the result for Empty.
            return string.Empty;
        }
    }
}
