using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>Enum entries read and written through an EnumPdfMap.</summary>
    internal static class EnumPdfMapExt
    {
        /// <summary>The value of the entry; defValue when there is none, the map's default when the map does not know it.</summary>
        public static T GetEnum<T>(this IPdfDict dict, PdfName key, EnumPdfMap<T> map, T defValue) where T : struct
        {
            var obj = dict.Get<IPdfObject>(key);
            return obj == null ? defValue : map.ToValue(obj);
        }

        /// <summary>Sets the entry to the map's object for the value; defValue removes the entry.</summary>
        public static void SetEnum<T>(this IPdfDict dict, PdfName key, T value, EnumPdfMap<T> map, T defValue) where T : struct
        {
            dict.Set(key, EqualityComparer<T>.Default.Equals(value, defValue) ? null : map.ToPdfObject(value));
        }
    }
}
