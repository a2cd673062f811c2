/*
 * Models typed Exif directory entries: an abstract base keeps the tag ID, destination, component
 * count and data offset, and four concrete types hold unsigned bytes, signed bytes, undefined
 * bytes or ASCII text. A value is built in one of two ways. The internal constructors take the
 * data directly. Create takes an entry's count and offset, and ReadValue later seeks to baseOffset
 * + Offset to load the data. Writing happens in two phases: WriteExternalData places data longer
 * than four bytes in the writer's buffer and records its position in Offset, then WriteEntry emits
 * either the inline data padded to four bytes or that offset.
 */
using System;
using System.IO;
using System.Text;
using GrapeCity.Documents.Jpeg2000;

namespace GrapeCity.Documents.Imaging.Exif
{
    /// <summary>
    /// Represent Exif value in Exif IFD.
    /// </summary>
    public abstract class ExifValue: IComparable<ExifValue>
    {
        #region property

        /// <summary>
        /// Exif value type.
        /// </summary>
        public abstract ExifDataType DataType
        {
            get;
        }

        /// <summary>
        /// Set internally, together with TagID and NumberOfComponents. It feeds GetHashCode and
        /// every subclass's equality check, so entries with the same tag but different destinations
        /// never compare equal.
        /// </summary>
        private ExifDestination _destination;
        /// <summary>
        /// Exif value destination
        /// </summary>
        public ExifDestination Destination
        {
            get { return this._destination; }
            internal set { this._destination = value; }
        }

        /// <summary>
        /// Tag number of the entry, and the only key CompareTo sorts by; values with equal tags in
        /// different destinations compare as 0.
        /// </summary>
        private int _tagID;
        /// <summary>
        /// Exif value tag ID.
        /// </summary>
        public int TagID
        {
            get { return this._tagID; }
            internal set { this._tagID = value; }
        }

        /// <summary>
        /// Count of elements, each one byte for the types here, so it is also the byte length used
        /// by ReadValue and by the four-byte inline test in both writers. For ExifAscii it counts
        /// one slot beyond the string length.
        /// </summary>
        private int _numberOfComponents;
        /// <summary>
        /// Number of values of the tag.
        /// </summary>
        public int NumberOfComponents
        {
            get { return this._numberOfComponents; }
            internal set { this._numberOfComponents = value; }
        }

        /// <summary>
        /// Position of out-of-line data. On reading it is relative to the baseOffset given to
        /// ReadValue. On writing, WriteExternalData sets it to the writer's buffer position, or to
        /// 0 when the data fits inline.
        /// </summary>
        private uint _offset;
        internal uint Offset
        {
            get { return this._offset; }
            set { this._offset = value; }
        }

        #endregion

        #region IComparable<ExifValue> Members

        /// <summary>
        /// Orders values by ascending TagID through plain subtraction; for example, tags 0x0110 and
        /// 0x010F give 1, so this value sorts after the other, and destination, count and data play
        /// no part.
        /// </summary>
        int IComparable<ExifValue>.CompareTo(ExifValue other)
        {
            return this.TagID - other.TagID;
        }

        #endregion

        #region override method

        public override int GetHashCode()
        {
            // Packs the identity fields into one int: tag shifted by 16, destination by 14, then
            // the count shifted by 8 is XORed in. For tag 0x0112, a destination of numeric value 1
            // and one component: 0x01120000 | 0x4000 = 0x01124000, XOR 0x100 gives 0x01124100.
            // Subclasses XOR their data on top.
            return ((this._tagID << 16 | (int)this._destination << 14) ^ this._numberOfComponents << 8);
        }

        #endregion

        /// <summary>
        /// Fills the data from the stream at baseOffset + Offset; maxStreamLength bounds how far
        /// that data may reach.
        /// </summary>
        internal abstract void ReadValue(Stream stream, ExifReader reader, long baseOffset, long maxStreamLength);
        /// <summary>
        /// First writing phase, which must run before WriteEntry because it decides the Offset that
        /// WriteEntry emits for long data.
        /// </summary>
        internal abstract void WriteExternalData(ExifWriter writer);
        /// <summary>
        /// Second writing phase, which writes the entry's four-byte value field: inline data with
        /// padding, or the offset.
        /// </summary>
        internal abstract void WriteEntry(ExifWriter writer);
    }

    /// <summary>
    /// Represent a Exif unsigned byte value.
    /// </summary>
    public class ExifByte : ExifValue
    {
        #region fields

        /// <summary>
        /// Holds the data when the value was built from an array or loaded by ReadValue; while it
        /// is null, _byteValue is the data. Value, Values, equality and ToString all branch on
        /// this.
        /// </summary>
        private byte[] _byteValues;
        /// <summary>
        /// Set only by the single-byte constructor; since it is readonly it stays 0 for values made
        /// through Create.
        /// </summary>
        private readonly byte _byteValue;

        #endregion

        #region constructor

        /// <summary>
        /// Single-byte form: the array stays null and the count is 1.
        /// </summary>
        internal ExifByte(byte value)
        {
            this._byteValue = value;
            this.NumberOfComponents = 1;
        }

        /// <summary>
        /// Stores the given array reference itself as the data; a zero-length array gives a count
        /// of 0.
        /// </summary>
        internal ExifByte(byte[] values)
        {
            this._byteValues = values ?? throw new ArgumentNullException("values");
            this.NumberOfComponents = values.Length;
        }

        #endregion

        #region internal static method

        /// <summary>
        /// Builds a placeholder from a directory entry's count and offset, with no data until
        /// ReadValue runs. An offset of 0 yields null instead of an object, so callers must handle
        /// a null result.
        /// </summary>
        internal static ExifByte Create(int count, uint offset)
        {
            if (offset == 0) return null;

            return new ExifByte(count, offset);
        }

        #endregion

        #region private ctor

        /// <summary>
        /// Used only by Create; both storage fields keep their defaults.
        /// </summary>
        private ExifByte(int count, uint offset)
        {
            this.NumberOfComponents = count;
            this.Offset = offset;
        }

        #endregion

        #region property

        /// <summary>
        /// The Exif value type.
        /// </summary>
        public override ExifDataType DataType
        {
            get { return ExifDataType.Byte; }
        }

        /// <summary>
        /// Get the value.
        /// </summary>
        public byte Value
        {
            get
            {
                // Returns the first element when an array is held, so for a multi-byte value this
                // is just its first byte.
                return this._byteValues == null ? this._byteValue : this._byteValues[0];
            }
        }

        /// <summary>
        /// Get the values.
        /// </summary>
        public byte[] Values
        {
            // The single-byte form makes a new one-element array on each call; otherwise the
            // stored array itself is returned, so changing it changes this value.
            get { return this._byteValues == null ? new byte[] { this._byteValue } : this._byteValues; }
        }

        #endregion

        #region override method

        public override int GetHashCode()
        {
            // XORs the first byte into the base hash. This stays consistent with Equals, since
            // equal values share tag, destination, count and first byte.
            return base.GetHashCode() ^ this.Value;
        }

        #endregion

        #region operator methods

        public static bool operator ==(ExifByte left, ExifByte right)
        {
            // The casts to object keep this from calling itself. Two nulls are equal, and a null
            // on only one side gives false.
            if ((object)left != null)
                return left.Equals(right);
            else
                return ((object)right == null);
        }

        public static bool operator !=(ExifByte left, ExifByte right)
        {
            return !(left == right);
        }

        #endregion

        #region equality methods

        public override bool Equals(object obj)
        {
            // The as-cast means an object of any other ExifValue type is never equal, even with
            // the same tag and bytes.
            var other = obj as ExifByte;
            return (object)other != null && this.Equals(other);
        }

        public bool Equals(ExifByte other)
        {
            if (other is null)
                return false;
            if ((object)this == (object)other)
                return true;

            int ncomp = other.NumberOfComponents;
            // Tag, destination and count must all match before any data is compared.
            if (this.TagID == other.TagID
                && this.Destination == other.Destination
                && this.NumberOfComponents == ncomp)
            {
                // With one component Value reads either storage form, so a single-byte value and a
                // one-element array holding the same byte compare equal.
                if (ncomp == 1)
                    return (this.Value == other.Value);

                // Compares the held arrays element by element; for example, {1,2,3} and {1,2,4}
                // differ at index 2 and give false.
                for (var i = 0; i < ncomp; i++)
                {
                    if (this._byteValues[i] != other._byteValues[i])
                        return false;
                }

                return true;
            }

            return false;
        }

        #endregion

        #region override method

        public override string ToString()
        {
            if (this.NumberOfComponents == 1)
                return this.Value.ToString();

            // Joins elements with the current culture's list separator plus a space, so {1,2,3}
            // becomes "1, 2, 3" where that separator is a comma.
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
            var sb = new StringBuilder(this._byteValues[0].ToString());
            for (int i = 1; i < this._byteValues.Length; i++)
                sb.Append(separator).Append(this._byteValues[i].ToString());

            return sb.ToString();
        }

        #endregion

        internal override void ReadValue(Stream stream, ExifReader reader, long baseOffset, long maxStreamLength)
        {
            // End of the data in the stream; for example, baseOffset 12, Offset 26 and 8
            // components end at 46. If that end passes maxStreamLength nothing is read and the
            // data stays unset.
            long endVO = baseOffset + Offset + NumberOfComponents;
            if (maxStreamLength >= endVO)
            {
                // Seeks from the stream's start, so Offset is taken relative to baseOffset rather
                // than to the current position.
                stream.Seek(baseOffset + Offset, SeekOrigin.Begin);
                // The read from the stream comes first; the count-only call after it supplies the
                // array that is stored.
                reader.ReadBytes(stream, NumberOfComponents);
                _byteValues = reader.ReadBytes(NumberOfComponents);
            }
        }

        internal override void WriteExternalData(ExifWriter writer)
        {
            var nc = this.NumberOfComponents;
            // Up to four bytes fit in the entry's own value field, so no external data is written
            // and Offset is cleared.
            if (nc <= 4)
            {
                this.Offset = 0;
            }
            else
            {
                // Records where the data starts in the writer's buffer before writing it, so
                // WriteEntry can emit this position later.
                this.Offset = (uint)writer.BufferOffset;
                writer.Write(_byteValues, nc, true);
            }
        }

        internal override void WriteEntry(ExifWriter writer)
        {
            var nc = this.NumberOfComponents;
            if (nc == 1)
            {
                // One byte plus 3 fill bytes make up the four-byte field.
                writer.Write(this.Value);
                writer.Fill(3, true);
            }
            else if (nc <= 4)
            {
                // Two to four bytes go inline and are padded to four; for example, 3 bytes get 1
                // fill byte.
                writer.Write(this._byteValues, nc, false);
                writer.Fill(4 - nc, true);
            }
            else
            {
                // More than four bytes: the field holds the Offset chosen by WriteExternalData.
                writer.Write(this.Offset);
            }
        }
    }

    /// <summary>
    /// Represent a Exif signed sbyte value. 
    /// </summary>
    public class ExifSByte : ExifValue
    {
        #region fields

        /// <summary>
        /// Same storage scheme as ExifByte, with signed elements: the array when present, otherwise
        /// the single value.
        /// </summary>
        private sbyte[] _sbyteValues;
        private readonly sbyte _sbyteValue;

        #endregion

        #region constructor

        internal ExifSByte(sbyte value)
        {
            this._sbyteValue = value;
            this.NumberOfComponents = 1;
        }

        internal ExifSByte(sbyte[] values)
        {
            this._sbyteValues = values ?? throw new ArgumentNullException("values");
            this.NumberOfComponents = values.Length;
        }

        #endregion

        #region internal static method

        internal static ExifSByte Create(int count, uint offset)
        {
            // As with ExifByte, an offset of 0 yields null and any other offset yields an empty
            // placeholder for ReadValue.
            if (offset == 0) return null;

            return new ExifSByte(count, offset);
        }

        #endregion

        #region private ctor

        private ExifSByte(int count, uint offset)
        {
            this.NumberOfComponents = count;
            this.Offset = offset;
        }

        #endregion

        #region property

        /// <summary>
        /// The Exif value type.
        /// </summary>
        public override ExifDataType DataType
        {
            get { return ExifDataType.SByte; }
        }

        /// <summary>
        /// Get the value.
        /// </summary>
        public sbyte Value
        {
            get
            {
                return this._sbyteValues == null ? this._sbyteValue : this._sbyteValues[0];
            }
        }

        /// <summary>
        /// Get the values.
        /// </summary>
        public sbyte[] Values
        {
            get { return this._sbyteValues == null ? new sbyte[] { this._sbyteValue } : this._sbyteValues; }
        }

        #endregion

        #region override method

        public override int GetHashCode()
        {
            // Value is sign-extended before the XOR, so -1 becomes 0xFFFFFFFF and flips every bit
            // of the base hash, while 1 flips only the lowest bit.
            return base.GetHashCode() ^ this.Value;
        }

        #endregion

        #region operator methods

        public static bool operator ==(ExifSByte left, ExifSByte right)
        {
            if ((object)left != null)
                return left.Equals(right);
            else
                return ((object)right == null);
        }

        public static bool operator !=(ExifSByte left, ExifSByte right)
        {
            return !(left == right);
        }

        #endregion

        #region equality methods

        public override bool Equals(object obj)
        {
            var other = obj as ExifSByte;
            return (object)other != null && this.Equals(other);
        }

        public bool Equals(ExifSByte other)
        {
            if (other is null)
                return false;
            if ((object)this == (object)other)
                return true;

            int ncomp = other.NumberOfComponents;
            if (this.TagID == other.TagID
                && this.Destination == other.Destination
                && this.NumberOfComponents == ncomp)
            {
                if (ncomp == 1)
                    return (this.Value == other.Value);

                for (var i = 0; i < ncomp; i++)
                {
                    if (this._sbyteValues[i] != other._sbyteValues[i])
                        return false;
                }

                return true;
            }

            return false;
        }

        #endregion

        #region override method

        public override string ToString()
        {
            if (this.NumberOfComponents == 1)
                return this.Value.ToString();

            // Negative elements print with their sign, for example {-1,2} becomes "-1, 2" with a
            // comma list separator.
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
            var sb = new StringBuilder(this._sbyteValues[0].ToString());
            for (var i = 1; i < this._sbyteValues.Length; i++)
                sb.Append(separator).Append(this._sbyteValues[i].ToString());

            return sb.ToString();
        }

        #endregion

        internal override void ReadValue(Stream stream, ExifReader reader, long baseOffset, long maxStreamLength)
        {
            long endVO = baseOffset + Offset + NumberOfComponents;
            if (maxStreamLength >= endVO)
            {
                stream.Seek(baseOffset + Offset, SeekOrigin.Begin);
                reader.ReadBytes(stream, NumberOfComponents);
                // Uses the reader's signed read, so the stored elements are sbyte.
                _sbyteValues = reader.ReadSBytes(NumberOfComponents);
            }
        }

        internal override void WriteExternalData(ExifWriter writer)
        {
            var nc = this.NumberOfComponents;
            if (nc <= 4)
            {
                this.Offset = 0;
            }
            else
            {
                this.Offset = (uint)writer.BufferOffset;
                writer.Write(_sbyteValues, nc, true);
            }
        }

        internal override void WriteEntry(ExifWriter writer)
        {
            var nc = this.NumberOfComponents;
            // Same layout as ExifByte: up to four elements go inline with padding, otherwise the
            // offset is written.
            if (nc == 1)
            {
                writer.Write(this.Value);
                writer.Fill(3, true);
            }
            else if (nc <= 4)
            {
                writer.Write(this._sbyteValues, nc, false);
                writer.Fill(4 - nc, true);
            }
            else
            {
                writer.Write(this.Offset);
            }
        }
    }

    /// <summary>Represent a Exif undefined value.</summary>
    public class ExifUndefined : ExifValue
    {
        #region fields

        /// <summary>
        /// Raw bytes with the same storage, reading and writing rules as ExifByte; only DataType
        /// differs, and Equals never matches an ExifByte holding the same bytes.
        /// </summary>
        private byte[] _byteValues;
        private readonly byte _byteValue;

        #endregion

        #region constructor

        internal ExifUndefined(byte value)
        {
            this._byteValue = value;
            this.NumberOfComponents = 1;
        }

        internal ExifUndefined(byte[] values)
        {
            this._byteValues = values ?? throw new ArgumentNullException("values");
            this.NumberOfComponents = values.Length;
        }

        #endregion

        #region internal static method

        internal static ExifUndefined Create(int count, uint offset)
        {
            // An offset of 0 yields null; otherwise the bytes arrive later through ReadValue.
            if (offset == 0) return null;

            return new ExifUndefined(count, offset);
        }

        #endregion

        #region private ctor

        private ExifUndefined(int count, uint offset)
        {
            this.NumberOfComponents = count;
            this.Offset = offset;
        }

        #endregion

        #region property

        /// <summary>
        /// The Exif value type.
        /// </summary>
        public override ExifDataType DataType
        {
            get { return ExifDataType.Undefined; }
        }

        /// <summary>
        /// Get the value.
        /// </summary>
        public byte Value
        {
            get
            {
                return this._byteValues == null ? this._byteValue : this._byteValues[0];
            }
        }

        /// <summary>
        /// Get the values.
        /// </summary>
        public byte[] Values
        {
            get { return this._byteValues == null ? new byte[] { this._byteValue } : this._byteValues; }
        }

        #endregion

        #region override method

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ this.Value;
        }

        #endregion

        #region operator methods

        public static bool operator ==(ExifUndefined left, ExifUndefined right)
        {
            if ((object)left != null)
                return left.Equals(right);
            else
                return ((object)right == null);
        }

        public static bool operator !=(ExifUndefined left, ExifUndefined right)
        {
            return !(left == right);
        }

        #endregion

        #region equality methods

        public override bool Equals(object obj)
        {
            var other = obj as ExifUndefined;
            return (object)other != null && this.Equals(other);
        }

        public bool Equals(ExifUndefined other)
        {
            if (other is null)
                return false;
            if ((object)this == (object)other)
                return true;

            int ncomp = other.NumberOfComponents;
            if (this.TagID == other.TagID
                && this.Destination == other.Destination
                && this.NumberOfComponents == ncomp)
            {
                if (ncomp == 1)
                    return (this.Value == other.Value);

                for (var i = 0; i < ncomp; i++)
                {
                    if (this._byteValues[i] != other._byteValues[i])
                        return false;
                }

                return true;
            }

            return false;
        }

        #endregion

        #region override method

        public override string ToString()
        {
            if (NumberOfComponents == 1)
                return this.Value.ToString();

            // Undefined bytes are shown as decimal numbers joined by the culture's list separator,
            // not decoded as text.
            string separator = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ";
            var sb = new StringBuilder(this._byteValues[0].ToString());
            for (int i = 1; i < this._byteValues.Length; i++)
                sb.Append(separator).Append(this._byteValues[i].ToString());

            return sb.ToString();
        }

        #endregion

        internal override void ReadValue(Stream stream, ExifReader reader, long baseOffset, long maxStreamLength)
        {
            long endVO = baseOffset + Offset + NumberOfComponents;
            if (maxStreamLength >= endVO)
            {
                stream.Seek(baseOffset + Offset, SeekOrigin.Begin);
                reader.ReadBytes(stream, NumberOfComponents);
                _byteValues = reader.ReadBytes(NumberOfComponents);
            }
        }

        internal override void WriteExternalData(ExifWriter writer)
        {
            var nc = this.NumberOfComponents;
            if (nc <= 4)
            {
                this.Offset = 0;
            }
            else
            {
                // Long data is placed in the buffer and its start kept in Offset for WriteEntry.
                this.Offset = (uint)writer.BufferOffset;
                writer.Write(_byteValues, nc, true);
            }
        }

        internal override void WriteEntry(ExifWriter writer)
        {
            var nc = this.NumberOfComponents;
            if (nc == 1)
            {
                writer.Write(this.Value);
                writer.Fill(3, true);
            }
            else if (nc <= 4)
            {
                writer.Write(this._byteValues, nc, false);
                writer.Fill(4 - nc, true);
            }
            else
            {
                writer.Write(this.Offset);
            }
        }
    }

    /// <summary>
    /// Represent a Exif ascii value.
    /// </summary>
    public class ExifAscii : ExifValue
    {
        #region field

        /// <summary>
        /// Holds the text; NumberOfComponents counts one extra slot beyond its length.
        /// </summary>
        private string _value;

        #endregion

        #region constructor

        internal ExifAscii(string value)
        {
            this.Value = value ?? throw new ArgumentNullException("value");
            // Counts one slot more than the characters, so "Hello" gives 6.
            this.NumberOfComponents = (value.Length + 1);
        }

        #endregion

        #region internal static method

        internal static ExifAscii Create(int count, uint offset)
        {
            // An offset of 0 yields null; otherwise the text is filled in later by ReadValue.
            if (offset == 0) return null;

            return new ExifAscii(count, offset);
        }

        #endregion

        #region private ctor

        private ExifAscii(int count, uint offset)
        {
            this.NumberOfComponents = count;
            this.Offset = offset;
        }

        #endregion

        #region property

        /// <summary>
        /// The Exif value type.
        /// </summary>
        public override ExifDataType DataType
        {
            get { return ExifDataType.Ascii; }
        }

        /// <summary>
        /// Get the value.
        /// </summary>
        public string Value
        {
            get { return this._value; }
            // Private setter: only the constructor and ReadValue change the text.
            private set { this._value = value; }
        }

        #endregion

        #region override method

        public override int GetHashCode()
        {
            // Uses the string's own hash, so equal texts add the same bits.
            return base.GetHashCode() ^ this.Value.GetHashCode();
        }

        #endregion

        #region operator methods

        public static bool operator ==(ExifAscii left, ExifAscii right)
        {
            if ((object)left != null)
                return left.Equals(right);
            else
                return ((object)right == null);
        }

        public static bool operator !=(ExifAscii left, ExifAscii right)
        {
            return !(left == right);
        }

        #endregion

        #region equality methods

        public override bool Equals(object obj)
        {
            var other = obj as ExifAscii;
            return (object)other != null && this.Equals(other);
        }

        public bool Equals(ExifAscii other)
        {
            if (other is null)
                return false;
            if ((object)this == (object)other)
                return true;

            // Text is compared with the string == operator, which is ordinal and case-sensitive,
            // after tag, destination and count.
            return (this.TagID == other.TagID
                && this.Destination == other.Destination
                && this.NumberOfComponents == other.NumberOfComponents
                && this.Value == other.Value);
        }

        #endregion

        #region override method

        public override string ToString()
        {
            return this.Value.ToString();
        }

        #endregion

        internal override void ReadValue(Stream stream, ExifReader reader, long baseOffset, long maxStreamLength)
        {
            long endVO = baseOffset + Offset + NumberOfComponents;
            if (maxStreamLength >= endVO)
            {
                stream.Seek(baseOffset + Offset, SeekOrigin.Begin);
                reader.ReadBytes(stream, NumberOfComponents);
                // Reads the full count as the new text.
                Value = reader.ReadAsciiString(NumberOfComponents);
            }
        }

        internal override void WriteExternalData(ExifWriter writer)
        {
            var nc = this.NumberOfComponents;
            // A count of at most 4 fits inline, which is text of up to 3 characters plus its extra
            // slot.
            if (nc <= 4)
            {
                this.Offset = 0;
            }
            else
            {
                this.Offset = (uint)writer.BufferOffset;
                // Writes nc characters of the text to the buffer; for text given to the
                // constructor that is one more than its length.
                writer.Write(this._value, nc, true);
            }
        }

        internal override void WriteEntry(ExifWriter writer)
        {
            var nc = this.NumberOfComponents;
            // No single-element case here. "ab" has count 3 and is written inline with 1 fill
            // byte; "abcd" has count 5, so the field holds Offset.
            if (nc <= 4)
            {
                writer.Write(this._value, nc, false);
                writer.Fill(4 - nc, true);
            }
            else
            {
                writer.Write(this.Offset);
            }
        }
    }
}
