/*
 * Models the PDF scalar values and the holders for indirect objects. PdfNumber stores every number
 * as a double, plus a flag set by its constructor that picks integer or real output in Write.
 * PdfBool and PdfNull have fixed shared instances behind private constructors. PdfNameObject and
 * the PdfIndirectObjectBase classes report themselves as Indirect, so wherever they appear only a
 * reference is written, and their body goes out separately in WriteIndirectObject between BeginObj
 * and EndObj. PdfIndirectValue copies itself for a document merge through a mapping table, so each
 * source object is copied once.
 */
using System;
using System.Globalization;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// A PDF number. Integers and reals share the class; IsInteger tells how it is written.
    /// </summary>
    public sealed class PdfNumber : PdfObjectBase, IPdfNumber, IEquatable<PdfNumber>
    {
        /// <summary>
        /// Shared read-only instances. Equals compares by value, so a shared instance and a new one
        /// with the same value are always equal.
        /// </summary>
        public static class Std
        {
            public static readonly PdfNumber V0 = new PdfNumber(0);
            public static readonly PdfNumber V1 = new PdfNumber(1);
            public static readonly PdfNumber V2 = new PdfNumber(2);
            public static readonly PdfNumber V3 = new PdfNumber(3);
            public static readonly PdfNumber V12 = new PdfNumber(12);
            public static readonly PdfNumber V90 = new PdfNumber(90);
            public static readonly PdfNumber V180 = new PdfNumber(180);
            public static readonly PdfNumber V270 = new PdfNumber(270);
            public static readonly PdfNumber V315 = new PdfNumber(315);
        }

        private readonly double m_Value;
        /// <summary>
        /// Set only by the constructor: true for int and long sources, false for float and double.
        /// It alone decides how Write formats the value.
        /// </summary>
        private readonly bool m_IsInteger;

        public PdfNumber(int value)
        {
            m_Value = value;
            m_IsInteger = true;
        }

        /// <summary>
        /// The long is stored as a double, so values beyond 2^53 can lose precision; for example,
        /// 2^53 + 1 is kept as 2^53.
        /// </summary>
        public PdfNumber(long value)
        {
            m_Value = value;
            m_IsInteger = true;
        }

        /// <summary>
        /// The float is widened to double, so 0.1f is kept as about 0.100000001490116, and the
        /// six-decimal format of ToString prints it back as 0.1.
        /// </summary>
        public PdfNumber(float value)
        {
            m_Value = value;
            m_IsInteger = false;
        }

        public PdfNumber(double value)
        {
            m_Value = value;
            m_IsInteger = false;
        }

        /// <summary>
        /// Only 0 through 3 return the shared Std instances. Any other value gets a new object,
        /// including 12 or 90, which also have Std fields.
        /// </summary>
        public static PdfNumber GetOrCreate(int value)
        {
            switch (value)
            {
                case 0: return Std.V0;
                case 1: return Std.V1;
                case 2: return Std.V2;
                case 3: return Std.V3;
                default: return new PdfNumber(value);
            }
        }

        public static PdfNumber Create(float value) => new PdfNumber(value);

        public static PdfNumber Create(double value) => new PdfNumber(value);

        /// <summary>A number, or null for no value (an entry left out, or null in an array).</summary>
        public static PdfNumber Create(float? value) => value.HasValue ? new PdfNumber(value.Value) : null;

        public double Number => m_Value;

        /// <summary>
        /// Reports whether the value is whole, not how it is written. For example, new
        /// PdfNumber(2.0) gives true here, yet Write still uses WriteDoubleValue because
        /// m_IsInteger is false. A whole value of magnitude int.MaxValue or more counts only if it
        /// was built from an integer.
        /// </summary>
        public bool IsInteger => m_IsInteger || (m_Value == Math.Floor(m_Value) && Math.Abs(m_Value) < int.MaxValue);

        /// <summary>
        /// Math.Round rounds halves to even by default, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        public int AsInt() => (int)Math.Round(m_Value);

        public long AsLong() => (long)Math.Round(m_Value);

        public float AsFloat() => (float)m_Value;

        public double AsDouble() => m_Value;

        public override void Write(PdfStreamWriterBase w)
        {
            if (m_IsInteger)
                w.WriteLongValue((long)m_Value);
            else
                w.WriteDoubleValue(m_Value);
        }

        /// <summary>
        /// Compares only the stored double, so an integer 2 and a real 2.0 are equal. GetHashCode
        /// hashes that same double, which keeps it consistent with Equals.
        /// </summary>
        public bool Equals(PdfNumber other) => (object)other != null && other.m_Value == m_Value;

        public override bool Equals(object obj) => Equals(obj as PdfNumber);

        public override int GetHashCode() => m_Value.GetHashCode();

        /// <summary>
        /// Reals print with at most six decimals and no trailing zeros: 1.5 prints as "1.5" and
        /// 0.1234567 as "0.123457".
        /// </summary>
        public override string ToString() => m_IsInteger ? ((long)m_Value).ToString(CultureInfo.InvariantCulture) : m_Value.ToString("0.######", CultureInfo.InvariantCulture);
    }

    public sealed class PdfBool : PdfObjectBase, IPdfBool
    {
        public static readonly PdfBool True = new PdfBool(true);
        public static readonly PdfBool False = new PdfBool(false);

        private readonly bool m_Value;

        /// <summary>
        /// The constructor is private, so True and False are the only instances, and comparing a
        /// reference against them tells the value.
        /// </summary>
        private PdfBool(bool value)
        {
            m_Value = value;
        }

        /// <summary>The shared instance for the value.</summary>
        public static PdfBool FromValue(bool value) => value ? True : False;

        public bool Bool => m_Value;

        public override void Write(PdfStreamWriterBase w) => w.WriteBool(m_Value);

        public override string ToString() => m_Value ? "true" : "false";
    }

    public sealed class PdfNull : PdfObjectBase, IPdfNull
    {
        public static readonly PdfNull Instance = new PdfNull();

        private PdfNull()
        {
        }

        public string Null => "null";

        public override void Write(PdfStreamWriterBase w) => w.WriteNull();

        public override string ToString() => "null";
    }
}

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// A name that stands alone in the file as an indirect object ("5 0 obj /Identity-H endobj");
    /// where it is used, a reference is written.
    /// </summary>
    public sealed class PdfNameObject : PdfObjectBase, IPdfName
    {
        public PdfNameObject(PdfName name)
        {
            Name = name;
        }

        public PdfName Name { get; }

        /// <summary>
        /// Being indirect makes Write emit only a reference. The name itself is written once, in
        /// WriteIndirectObject.
        /// </summary>
        public override bool Indirect => true;

        public override void Write(Writer.PdfStreamWriterBase w) => w.WriteReference(this);

        public override void WriteIndirectObject(Writer.PdfDocStreamWriter w)
        {
            w.BeginObj(ObjID, true);
            Name.Write(w);
            w.EndObj();
        }

        public override string ToString() => Name?.ToString();
    }
}

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// An indirect object that holds a value other than a dictionary (a string, a number, an
    /// array...): written once as "N G obj value endobj"; typed access reads through it to the value.
    /// </summary>
    public abstract class PdfIndirectObjectBase : PdfObjectBase
    {
        public override bool Indirect => true;

        /// <summary>The value held.</summary>
        public abstract IPdfObject Value { get; set; }

        /// <summary>
        /// A null Value counts as unchanged. Otherwise change tracking is left entirely to the held
        /// value.
        /// </summary>
        public override bool IsContentChanged(EldeRaDocument doc) => Value != null && Value.IsContentChanged(doc);

        public override void ResetContentChanged(EldeRaDocument doc) => Value?.ResetContentChanged(doc);

        public override void Write(Writer.PdfStreamWriterBase w) => w.WriteReference(this);

        public override void WriteIndirectObject(Writer.PdfDocStreamWriter w)
        {
            w.BeginObj(ObjID, true);
            w.Write(Value);
            w.EndObj();
        }
    }

    /// <summary>A value read from a file where it stood as an indirect object, or made to stand so.</summary>
    public sealed class PdfIndirectValue : PdfIndirectObjectBase
    {
        public PdfIndirectValue(IPdfObject value)
        {
            Value = value;
        }

        public override IPdfObject Value { get; set; }

        /// <summary>
        /// The copy is registered before its Value is cloned. A cycle that leads back to this
        /// object then finds the mapping and gets the copy, instead of recursing without end, and
        /// any later request for the same source also returns that one copy.
        /// </summary>
        public override IPdfObject CloneForMerge(MergeDocumentsData data)
        {
            if (data.TryGetMapped(this, out var mapped))
                return mapped;
            var copy = new PdfIndirectValue(null);
            data.RegisterMapping(this, copy);
            copy.Value = Value?.CloneForMerge(data);
            return copy;
        }
    }
}
