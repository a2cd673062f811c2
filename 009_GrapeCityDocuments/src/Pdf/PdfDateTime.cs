/*
 * Holds a PDF date as a DateTime plus an optional UTC offset, converts implicitly to and from
 * DateTime, and writes and reads the "D:" string form. TryParse accepts dates that lack any field
 * after the year: it fills defaults and clamps out-of-range fields. ToString always writes every
 * field down to the second. Equality takes both the time and the offset into account.
 */
using System;
using System.Globalization;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A date of a PDF file ("D:YYYYMMDDHHmmSSOHH'mm'"): the local time and its offset from UTC
    /// when the file gives one.
    /// </summary>
    public struct PdfDateTime : IEquatable<PdfDateTime>
    {
        public PdfDateTime(DateTime dateTime)
        {
            DateTime = dateTime;
            // The offset comes from the DateTime's Kind. Utc gives zero, and Local gives the local
            // zone's offset at that moment, so daylight saving counts. Unspecified leaves it null,
            // and then ToString writes no zone.
            Offset = dateTime.Kind == DateTimeKind.Utc ? TimeSpan.Zero : dateTime.Kind == DateTimeKind.Local ? TimeZoneInfo.Local.GetUtcOffset(dateTime) : (TimeSpan?)null;
        }

        public PdfDateTime(DateTime dateTime, TimeSpan? offset)
        {
            DateTime = dateTime;
            Offset = offset;
        }

        /// <summary>The date and time as written (local to Offset).</summary>
        public DateTime DateTime { get; }

        /// <summary>The offset from UTC; null when the date gives none.</summary>
        public TimeSpan? Offset { get; }

        public static implicit operator PdfDateTime(DateTime dateTime) => new PdfDateTime(dateTime);

        public static implicit operator DateTime(PdfDateTime date) => date.DateTime;

        /// <summary>The date as a PDF date string.</summary>
        public override string ToString()
        {
            var s = "D:" + DateTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            if (Offset.HasValue)
            {
                var o = Offset.Value;
                if (o == TimeSpan.Zero)
                    s += "Z";
                else
                    s += (o < TimeSpan.Zero ? "-" : "+") + Math.Abs(o.Hours).ToString("00") + "'" + Math.Abs(o.Minutes).ToString("00") + "'";
            }
            return s;
        }

        /// <summary>
        /// Reads a PDF date; every part after the year may be missing, the "D:" prefix too, and
        /// the apostrophes of the offset.
        /// </summary>
        public static bool TryParse(string text, out PdfDateTime result)
        {
            result = default;
            if (string.IsNullOrEmpty(text))
                return false;
            text = text.Trim();
            if (text.StartsWith("D:", StringComparison.Ordinal))
                text = text.Substring(2);
            int pos = 0;
            // Reads a fixed number of digits at pos and moves past them. When too few characters
            // remain, or they are not all digits (NumberStyles.None rejects signs and spaces), it
            // returns def and leaves pos in place, so every later part falls back as well.
            int Part(int digits, int def)
            {
                if (pos + digits > text.Length || !int.TryParse(text.AsSpan(pos, digits), NumberStyles.None, CultureInfo.InvariantCulture, out int v))
                    return def;
                pos += digits;
                return v;
            }
            int year = Part(4, -1);
            if (year < 1)
                return false;
            // A missing part takes the first value of its range: month and day 1, the time parts
            // 0.
            int month = Part(2, 1), day = Part(2, 1), hour = Part(2, 0), minute = Part(2, 0), second = Part(2, 0);
            TimeSpan? offset = null;
            if (pos < text.Length)
            {
                // Any other character after the seconds is ignored together with the rest, and the
                // date then has no offset.
                char sign = text[pos++];
                if (sign == 'Z')
                    offset = TimeSpan.Zero;
                else if (sign == '+' || sign == '-')
                {
                    int oh = Part(2, 0);
                    // The apostrophe between offset hours and minutes is optional, and a trailing
                    // one is ignored; "+05'30'" and "+0530" both give +5:30.
                    if (pos < text.Length && text[pos] == '\'')
                        pos++;
                    int om = Part(2, 0);
                    var o = new TimeSpan(oh, om, 0);
                    offset = sign == '-' ? -o : o;
                }
            }
            try
            {
                // Parts out of range are clamped rather than rejected: month 13 becomes 12, day 31
                // in a 30-day month becomes 30, and hour 24 becomes 23. A year above 9999 makes
                // DaysInMonth or the constructor throw, and the parse then fails.
                result = new PdfDateTime(new DateTime(year, Math.Max(1, Math.Min(12, month)), Math.Max(1, Math.Min(DateTime.DaysInMonth(year, Math.Max(1, Math.Min(12, month))), day)), Math.Min(23, hour), Math.Min(59, minute), Math.Min(59, second)), offset);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        public PdfString ToPdfString() => PdfString.FromString(ToString());

        public bool Equals(PdfDateTime other) => DateTime == other.DateTime && Offset == other.Offset;

        public override bool Equals(object obj) => obj is PdfDateTime other && Equals(other);

        /// <summary>
        /// Only DateTime enters the hash; this stays consistent with Equals because equal values
        /// always share their DateTime.
        /// </summary>
        public override int GetHashCode() => DateTime.GetHashCode();

        public static bool operator ==(PdfDateTime a, PdfDateTime b) => a.Equals(b);

        public static bool operator !=(PdfDateTime a, PdfDateTime b) => !a.Equals(b);
    }
}
