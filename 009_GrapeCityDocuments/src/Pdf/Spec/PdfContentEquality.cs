using System.IO;
using System.Linq;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// Equality of PDF objects by content: the same value for names, numbers, strings and
    /// booleans; the same items for arrays; the same keys with equal values for dictionaries; and
    /// for streams the same dictionary and the same data as stored. References are followed.
    /// </summary>
    public static class PdfContentEquality
    {
        public static bool IsContentEqual(this IPdfObject a, IPdfObject b) => IsContentEqual(a, b, 0);

        private static bool IsContentEqual(IPdfObject a, IPdfObject b, int depth)
        {
            a = a?.Resolve();
            b = b?.Resolve();
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null || a is IPdfNull || b is IPdfNull)
                return (a == null || a is IPdfNull) && (b == null || b is IPdfNull);
            // Deep cycles (an object that holds itself) are taken as equal past this depth.
            if (depth > 64)
                return true;
            if (a is IPdfDict da && b is IPdfDict db)
            {
                if (da.Dict.Count != db.Dict.Count)
                    return false;
                foreach (var kv in da.Dict)
                {
                    if (!db.Dict.TryGetValue(kv.Key, out var other) || !IsContentEqual(kv.Value, other, depth + 1))
                        return false;
                }
                if (a is PdfStreamObjectBase || b is PdfStreamObjectBase)
                {
                    if (!(a is PdfStreamObjectBase s1) || !(b is PdfStreamObjectBase s2))
                        return false;
                    return RawBytes(s1).SequenceEqual(RawBytes(s2));
                }
                return true;
            }
            if (a is IPdfArray aa && b is IPdfArray ab)
            {
                if (aa.Array.Count != ab.Array.Count)
                    return false;
                for (int i = 0; i < aa.Array.Count; i++)
                {
                    if (!IsContentEqual(aa.Array[i], ab.Array[i], depth + 1))
                        return false;
                }
                return true;
            }
            if (a is IPdfName na && b is IPdfName nb)
                return na.Name == nb.Name;
            if (a is IPdfBool ba && b is IPdfBool bb)
                return ba.Bool == bb.Bool;
            return a.Equals(b);
        }

        private static byte[] RawBytes(PdfStreamObjectBase stream)
        {
            using (var raw = stream.GetRawStream())
            using (var ms = new MemoryStream())
            {
                raw?.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
