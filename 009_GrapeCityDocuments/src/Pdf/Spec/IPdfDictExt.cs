using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Log;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// Helpers shared by every object: reading through references and the typed views of numbers and names.
    /// </summary>
    public static class IPdfObjectExt
    {
        /// <summary>Follows references (and indirect values) until a value is reached (null for a dangling reference).</summary>
        public static IPdfObject Resolve(this IPdfObject obj)
        {
            for (int depth = 0; depth < 32; depth++)
            {
                if (obj is IPdfRef r)
                    obj = r.Ref;
                else if (obj is PdfIndirectObjectBase held)
                    obj = held.Value;
                else
                    break;
            }
            return obj is IPdfRef || obj is PdfIndirectObjectBase ? null : obj;
        }

        /// <summary>The object followed through references as T; null (logged unless silent) when it is of another type.</summary>
        public static T Resolve<T>(this IPdfObject obj, bool silent) where T : class
        {
            var value = Resolve(obj);
            var result = value as T;
            if (result == null && value != null && !silent)
                EldeRaDocument.ParserLog?.AddItem(new LogEntry(LogEntrySeverity.Warning, string.Format("Unexpected object type: {0} expected, {1} found.", typeof(T).Name, value.GetType().Name)));
            return result;
        }

        /// <summary>The object, followed through references, as T; null when it is of another type.</summary>
        public static T ResolveAs<T>(this IPdfObject obj) where T : class => Resolve(obj) as T;

        /// <summary>
        /// The object a reference points to: the wrapper the document keeps for it when one was
        /// made (a page, a structure element...), else the object itself; false when it is missing.
        /// </summary>
        public static bool TryGetObject(this IPdfRef r, out IPdfObject obj)
        {
            obj = null;
            if (r == null)
                return false;
            if (r is PdfRef pr && pr.Document != null && pr.Document.GetParsedObject(pr.ObjID) is IPdfObject wrapper)
                obj = wrapper;
            else
                obj = r.Ref;
            return obj != null;
        }

        /// <summary>The object a reference points to as a T (see Resolve); false when it is missing or of another type.</summary>
        public static bool TryResolve<T>(this IPdfRef r, out T value, bool silent = true) where T : class
            => TryAs(r, out value, silent);

        internal static bool TryAs<T>(IPdfObject value, out T result, bool silent) where T : class
        {
            value = Resolve(value);
            if (value == null)
            {
                result = null;
                return false;
            }
            result = value as T;
            if (result == null && typeof(T) == typeof(PdfName) && value is IPdfName n)
                result = n.Name as T;
            if (result == null && !silent)
                EldeRaDocument.ParserLog?.AddItem(new LogEntry(LogEntrySeverity.Warning, string.Format("Unexpected object type: {0} expected, {1} found.", typeof(T).Name, value.GetType().Name)));
            return result != null;
        }

        public static string AsString(this IPdfName name) => name?.Name?.AsString();

        /// <summary>Writes a dictionary (a wrapper of one) as an indirect object: "N G obj", its entries, "endobj".</summary>
        internal static void WriteIndirect(IPdfObject obj, Writer.PdfDocStreamWriter w, bool compressible)
        {
            w.BeginObj(obj.ObjID, compressible);
            if (obj is IPdfDict dict)
                w.WriteDict(dict.Dict);
            else
                obj.Write(w);
            w.EndObj();
        }

        public static float AsFloat(this IPdfNumber number) => (float)number.Number;

        public static double AsDouble(this IPdfNumber number) => number.Number;

        public static int AsInt(this IPdfNumber number) => (int)Math.Round(number.Number);

        internal static bool TryGetNumber(IPdfObject value, out double number)
        {
            if (Resolve(value) is IPdfNumber n)
            {
                number = n.Number;
                return true;
            }
            number = 0;
            return false;
        }
    }

    /// <summary>
    /// Typed access to dictionary entries. Getters follow references; "silent" keeps a value of
    /// an unexpected type out of the parser log. Set marks the dictionary changed, SetSilent does not.
    /// </summary>
    public static class IPdfDictExt
    {
        // Vertices of annotations (Vertices, QuadPoints...): x, y pairs in the page's PDF space, or,
        // while the bit 'flag' of 'flags' is set, in page space (y down from the top of the media
        // box), as an annotation given points before it had a page keeps them until it is saved.

        /// <summary>The points of an entry in page space (y down from the top of the media box).</summary>
        internal static System.Collections.Generic.IReadOnlyList<System.Drawing.PointF> GetPagePoints(IPdfDict dict, PdfName key, int flags, int flag, Page page)
        {
            var pts = ReadPoints(dict, key);
            if (pts != null && (flags & flag) == 0)
                ConvertPoints(pts, page, true);
            return pts;
        }

        /// <summary>Sets the points of an entry given in page space; they are kept so (the flag is set) until ConvertPagePoints converts them.</summary>
        internal static void SetPagePoints(IPdfDict dict, PdfName key, System.Collections.Generic.IReadOnlyList<System.Drawing.PointF> value, ref int flags, int flag)
        {
            WritePoints(dict, key, value);
            flags |= flag;
        }

        /// <summary>The points of an entry in the page's PDF space.</summary>
        internal static System.Drawing.PointF[] GetPdfPoints(IPdfDict dict, PdfName key, int flags, int flag, Page page)
        {
            var pts = ReadPoints(dict, key);
            if (pts != null && (flags & flag) != 0)
                ConvertPoints(pts, page, false);
            return pts;
        }

        /// <summary>Sets the points of an entry given in the page's PDF space (the flag is cleared).</summary>
        internal static void SetPdfPoints(IPdfDict dict, PdfName key, System.Collections.Generic.IReadOnlyList<System.Drawing.PointF> value, ref int flags, int flag)
        {
            WritePoints(dict, key, value);
            flags &= ~flag;
        }

        /// <summary>Before a save: points kept in page space are written in the page's PDF space (when the page is known).</summary>
        internal static void ConvertPagePoints(IPdfDict dict, PdfName key, ref int flags, int flag, Page page)
        {
            if ((flags & flag) == 0 || page == null)
                return;
            var pts = ReadPoints(dict, key);
            if (pts != null)
            {
                ConvertPoints(pts, page, false);
                WritePoints(dict, key, pts);
            }
            flags &= ~flag;
        }

        private static System.Drawing.PointF[] ReadPoints(IPdfDict dict, PdfName key)
        {
            var a = GetFloatArray(dict, key, true);
            if (a == null)
                return null;
            var pts = new System.Drawing.PointF[a.Length / 2];
            for (int i = 0; i < pts.Length; i++)
                pts[i] = new System.Drawing.PointF(a[2 * i], a[2 * i + 1]);
            return pts;
        }

        private static void WritePoints(IPdfDict dict, PdfName key, System.Collections.Generic.IReadOnlyList<System.Drawing.PointF> pts)
        {
            if (pts == null)
            {
                Remove(dict, key);
                return;
            }
            var a = new float[pts.Count * 2];
            for (int i = 0; i < pts.Count; i++)
            {
                a[2 * i] = pts[i].X;
                a[2 * i + 1] = pts[i].Y;
            }
            Set(dict, key, new PdfArray(a));
        }

        /// <summary>Maps points from the page's PDF space to page space (toPage) or back, in place.</summary>
        private static void ConvertPoints(System.Drawing.PointF[] pts, Page page, bool toPage)
        {
            if (page == null)
                return;
            var box = page.MediaBox;
            float dx = toPage ? -box.X : box.X;
            for (int i = 0; i < pts.Length; i++)
                pts[i] = new System.Drawing.PointF(pts[i].X + dx, box.Y + box.Height - pts[i].Y);
        }

        private static IPdfObject Raw(IPdfDict dict, PdfName key)
        {
            if (dict == null)
                return null;
            return dict.Dict.TryGetValue(key, out var v) ? v : null;
        }

        public static int Count(this IPdfDict dict) => dict.Dict.Count;

        public static bool ContainsKey(this IPdfDict dict, PdfName key) => dict.Dict.ContainsKey(key);

        /// <summary>The entry of the key as it stands (a reference is not resolved); false when there is none.</summary>
        public static bool TryGetValue(this IPdfDict dict, PdfName key, out IPdfObject value) => dict.Dict.TryGetValue(key, out value);

        public static void Clear(this IPdfDict dict)
        {
            if (dict.Dict.Count == 0)
                return;
            dict.Dict.Clear();
            dict.Changed = true;
        }

        public static bool Remove(this IPdfDict dict, PdfName key)
        {
            if (!dict.Dict.Remove(key))
                return false;
            dict.Changed = true;
            return true;
        }

        /// <summary>Sets an entry; a null value removes it.</summary>
        public static void Set(this IPdfDict dict, PdfName key, IPdfObject value)
        {
            SetSilent(dict, key, value);
            dict.Changed = true;
        }

        public static void SetSilent(this IPdfDict dict, PdfName key, IPdfObject value)
        {
            if (value == null)
                dict.Dict.Remove(key);
            else
                dict.Dict[key] = value;
        }

        /// <summary>Sets a flag; the default value is not written.</summary>
        public static void SetBool(this IPdfDict dict, PdfName key, bool value, bool defValue)
        {
            Set(dict, key, value == defValue ? null : PdfBool.FromValue(value));
        }

        public static void SetInt(this IPdfDict dict, PdfName key, int value, int defValue)
        {
            Set(dict, key, value == defValue ? null : PdfNumber.GetOrCreate(value));
        }

        public static void SetInt(this IPdfDict dict, PdfName key, int value)
        {
            Set(dict, key, PdfNumber.GetOrCreate(value));
        }

        public static void SetFloat(this IPdfDict dict, PdfName key, float value, float defValue)
        {
            Set(dict, key, value == defValue ? null : new PdfNumber(value));
        }

        public static void SetString(this IPdfDict dict, PdfName key, string value)
        {
            Set(dict, key, value == null ? null : PdfString.FromString(value));
        }

        /// <summary>Sets a string entry; a null or empty string removes the entry.</summary>
        public static void SetStringNotEmpty(this IPdfDict dict, PdfName key, string value)
        {
            SetString(dict, key, string.IsNullOrEmpty(value) ? null : value);
        }

        public static void SetName(this IPdfDict dict, PdfName key, string value)
        {
            Set(dict, key, value == null ? null : PdfName.GetOrCreate(value));
        }

        public static T Get<T>(this IPdfDict dict, PdfName key, bool silent = true) where T : class, IPdfObject
        {
            return IPdfObjectExt.TryAs<T>(Raw(dict, key), out var result, silent) ? result : null;
        }

        public static bool TryGet<T>(this IPdfDict dict, PdfName key, out T value, bool silent = true) where T : class, IPdfObject
        {
            return IPdfObjectExt.TryAs(Raw(dict, key), out value, silent);
        }

        public static bool TryGetInt(this IPdfDict dict, PdfName key, out int value)
        {
            if (IPdfObjectExt.TryGetNumber(Raw(dict, key), out var d))
            {
                value = (int)Math.Round(d);
                return true;
            }
            value = 0;
            return false;
        }

        public static bool TryGetFloat(this IPdfDict dict, PdfName key, out float value)
        {
            if (IPdfObjectExt.TryGetNumber(Raw(dict, key), out var d))
            {
                value = (float)d;
                return true;
            }
            value = 0;
            return false;
        }

        public static bool TryGetName(this IPdfDict dict, PdfName key, out string value)
        {
            if (IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfName n)
            {
                value = n.Name.AsString();
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>An int entry; null when there is none.</summary>
        public static int? GetInt(this IPdfDict dict, PdfName key) => TryGetInt(dict, key, out var v) ? v : (int?)null;

        /// <summary>A rectangle entry (an array of four numbers: two opposite corners), normalized; null when there is none.</summary>
        public static System.Drawing.RectangleF? GetRect(this IPdfDict dict, PdfName key)
        {
            var values = GetFloatArray(dict, key);
            if (values == null || values.Length < 4)
                return null;
            float x = Math.Min(values[0], values[2]);
            float y = Math.Min(values[1], values[3]);
            return new System.Drawing.RectangleF(x, y, Math.Max(values[0], values[2]) - x, Math.Max(values[1], values[3]) - y);
        }

        /// <summary>Sets a rectangle entry (lower left and upper right corners).</summary>
        public static void SetRect(this IPdfDict dict, PdfName key, System.Drawing.RectangleF rect) => Set(dict, key, new PdfArray(rect));

        public static int GetInt(this IPdfDict dict, PdfName key, int defValue) => TryGetInt(dict, key, out var v) ? v : defValue;

        public static float GetFloat(this IPdfDict dict, PdfName key, float defValue) => TryGetFloat(dict, key, out var v) ? v : defValue;

        public static bool GetBool(this IPdfDict dict, PdfName key, bool defValue)
        {
            return IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfBool b ? b.Bool : defValue;
        }

        /// <summary>The wrapper of an entry, made by create the first time (it then takes the entry's place; see PdfObjectHelper.Get).</summary>
        public static TW Get<TW, TO>(this IPdfDict dict, PdfName key, EldeRaDocument doc, Func<EldeRaDocument, TO, TW> create)
            where TW : class
            where TO : class, IPdfObject
            => Fonts.PdfObjectHelper.Get(dict, key, doc, create);

        /// <summary>The wrapper of an entry (see Get); when the entry is missing, a new wrapper put in its place.</summary>
        public static TW GetOrCreate<TW, TO>(this IPdfDict dict, PdfName key, EldeRaDocument doc, Func<TW> createNew, Func<EldeRaDocument, TO, TW> load)
            where TW : class
            where TO : class, IPdfObject
            => Fonts.PdfObjectHelper.GetOrCreate(dict, key, doc, createNew, load);

        /// <summary>The text of a string (or name) entry; null when there is none.</summary>
        public static string GetString(this IPdfDict dict, PdfName key) => GetString(dict, key, null);

        /// <summary>
        /// The wrapper of a dictionary entry, made by create the first time (it then takes the
        /// entry's place, see PdfObjectHelper.Get); null when the entry is missing or not a dictionary.
        /// </summary>
        public static TW TryGet<TW>(this IPdfDict dict, PdfName key, EldeRaDocument doc, Func<EldeRaDocument, IPdfDict, TW> create) where TW : class
            => Fonts.PdfObjectHelper.Get(dict, key, doc, create);

        public static string GetString(this IPdfDict dict, PdfName key, string defValue)
        {
            var v = IPdfObjectExt.Resolve(Raw(dict, key));
            if (v is IPdfString s)
                return s.AsString();
            if (v is IPdfName n)
                return n.Name.AsString();
            return defValue;
        }

        public static PdfName GetName(this IPdfDict dict, PdfName key, PdfName defValue = null)
        {
            return IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfName n ? n.Name : defValue;
        }

        /// <summary>
        /// An enumeration stored as a name whose text is the member's name; an unknown or missing name gives the default.
        /// </summary>
        /// <summary>Sets an enum entry as the name of the value; the default value removes the entry.</summary>
        public static void SetEnum<T>(this IPdfDict dict, PdfName key, T value, T defValue) where T : struct, Enum
        {
            Set(dict, key, EqualityComparer<T>.Default.Equals(value, defValue) ? null : PdfName.GetOrCreate(value.ToString()));
        }

        /// <summary>Sets an optional enum entry; null or the default value removes the entry.</summary>
        public static void SetEnum<T>(this IPdfDict dict, PdfName key, T? value, T? defValue) where T : struct, Enum
        {
            Set(dict, key, value == null || Nullable.Equals(value, defValue) ? null : PdfName.GetOrCreate(value.Value.ToString()));
        }

        /// <summary>Sets a name entry; null or the default value removes the entry.</summary>
        public static void SetName(this IPdfDict dict, PdfName key, string value, string defValue)
        {
            SetName(dict, key, value == defValue ? null : value);
        }

        /// <summary>Sets a string entry; null or the default value removes the entry.</summary>
        public static void SetString(this IPdfDict dict, PdfName key, string value, string defValue)
        {
            SetString(dict, key, value == defValue ? null : value);
        }

        public static T GetEnum<T>(this IPdfDict dict, PdfName key, T defValue) where T : struct, Enum
        {
            if (IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfName n && Enum.TryParse<T>(n.Name.AsString(), false, out var v))
                return v;
            return defValue;
        }

        public static T? GetEnum<T>(this IPdfDict dict, PdfName key, T? defValue) where T : struct, Enum
        {
            if (IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfName n && Enum.TryParse<T>(n.Name.AsString(), false, out var v))
                return v;
            return defValue;
        }

        /// <summary>Items of a one-or-many entry: a single value counts as an array of one.</summary>
        private static List<IPdfObject> Items(IPdfDict dict, PdfName key)
        {
            var v = IPdfObjectExt.Resolve(Raw(dict, key));
            if (v == null)
                return null;
            var list = new List<IPdfObject>();
            if (v is IPdfArray a)
            {
                foreach (var item in a.Array)
                    list.Add(IPdfObjectExt.Resolve(item));
            }
            else
                list.Add(v);
            return list;
        }

        /// <summary>Names of an entry that holds a name or an array of names (a filter chain).</summary>
        public static PdfName[] GetNameArray(this IPdfDict dict, PdfName key, bool silent = true)
        {
            var items = Items(dict, key);
            if (items == null)
                return null;
            var result = new PdfName[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                if (!(items[i] is IPdfName n))
                {
                    if (!silent)
                        EldeRaDocument.ParserLog?.AddItem(new LogEntry(LogEntrySeverity.Warning, string.Format("Unexpected object type: {0} expected, {1} found.", nameof(PdfName), items[i]?.GetType().Name)));
                    return null;
                }
                result[i] = n.Name;
            }
            return result;
        }

        /// <summary>Dictionaries of an entry that holds a dictionary or an array of them; null items stay null.</summary>
        public static IPdfDict[] GetDictArray(this IPdfDict dict, PdfName key, bool silent = true)
        {
            var items = Items(dict, key);
            if (items == null)
                return null;
            var result = new IPdfDict[items.Count];
            for (int i = 0; i < items.Count; i++)
                result[i] = items[i] as IPdfDict;
            return result;
        }

        public static int[] GetIntArray(this IPdfDict dict, PdfName key, bool silent = true)
        {
            if (!(IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfArray a))
                return null;
            var result = new int[a.Array.Count];
            for (int i = 0; i < result.Length; i++)
            {
                if (!IPdfObjectExt.TryGetNumber(a.Array[i], out var d))
                    return null;
                result[i] = (int)Math.Round(d);
            }
            return result;
        }

        public static float[] GetFloatArray(this IPdfDict dict, PdfName key, bool silent = true)
        {
            if (!(IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfArray a))
                return null;
            var result = new float[a.Array.Count];
            for (int i = 0; i < result.Length; i++)
            {
                if (!IPdfObjectExt.TryGetNumber(a.Array[i], out var d))
                    return null;
                result[i] = (float)d;
            }
            return result;
        }

        /// <summary>The numbers of an array entry; false when the entry is missing or holds a non-number.</summary>
        public static bool TryGetFloatArray(this IPdfDict dict, PdfName key, out float[] values, bool silent = true)
        {
            values = GetFloatArray(dict, key, silent);
            return values != null;
        }

        /// <summary>The booleans of an array entry (a shading's Extend); false when the entry is missing or holds a non-boolean.</summary>
        public static bool TryGetBoolArray(this IPdfDict dict, PdfName key, out bool[] values, bool silent = true)
        {
            values = null;
            if (!(IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfArray a))
                return false;
            var result = new bool[a.Array.Count];
            for (int i = 0; i < result.Length; i++)
            {
                if (!(IPdfObjectExt.Resolve(a.Array[i]) is IPdfBool b))
                    return false;
                result[i] = b.Bool;
            }
            values = result;
            return true;
        }

        /// <summary>The items of an array entry, as they stand (a shading's Background); false when the entry is no array.</summary>
        public static bool TryGetArray(this IPdfDict dict, PdfName key, out IPdfObject[] items, bool silent)
        {
            items = IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfArray a ? new List<IPdfObject>(a.Array).ToArray() : null;
            return items != null;
        }

        /// <summary>The references held by an array entry (a page's Kids, a form's Fields).</summary>
        public static IPdfRef[] GetRefArray(this IPdfDict dict, PdfName key, bool silent = true)
        {
            return TryGetRefArray(dict, key, out var refs, silent) ? refs : null;
        }

        public static bool TryGetRefArray(this IPdfDict dict, PdfName key, out IPdfRef[] refs, bool silent = true)
        {
            refs = null;
            if (!(IPdfObjectExt.Resolve(Raw(dict, key)) is IPdfArray a))
                return false;
            var list = new List<IPdfRef>(a.Array.Count);
            foreach (var item in a.Array)
            {
                if (item is IPdfRef r)
                    list.Add(r);
                else if (!silent)
                    EldeRaDocument.ParserLog?.AddItem(new LogEntry(LogEntrySeverity.Warning, string.Format("Unexpected object type: {0} expected, {1} found.", nameof(IPdfRef), item?.GetType().Name)));
            }
            refs = list.ToArray();
            return true;
        }

        public static bool TryGetArray(this IPdfDict dict, PdfName key, out IPdfRef[] refs) => TryGetRefArray(dict, key, out refs, true);

        /// <summary>The texts of an entry that holds a string or an array of strings; null when missing or of another type.</summary>
        public static string[] GetStringArray(this IPdfDict dict, PdfName key, bool silent = true)
        {
            var items = Items(dict, key);
            if (items == null)
                return null;
            var result = new string[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] is IPdfString s)
                    result[i] = s.AsString();
                else if (items[i] is IPdfName n)
                    result[i] = n.Name.AsString();
                else
                    return null;
            }
            return result;
        }

        /// <summary>Sets an array of text strings (removes the entry for null); with notEncrypt they are written as they are.</summary>
        public static void SetStringArray(this IPdfDict dict, PdfName key, string[] values, bool notEncrypt)
        {
            Set(dict, key, values == null ? null : PdfArray.CreateStringsArray(values, notEncrypt));
        }

        public static void SetIntArray(this IPdfDict dict, PdfName key, int[] values)
        {
            if (values == null)
            {
                Set(dict, key, null);
                return;
            }
            var array = new PdfArray(values.Length);
            foreach (var v in values)
                array.Add(PdfNumber.GetOrCreate(v));
            Set(dict, key, array);
        }

        /// <summary>A date entry; the default when it is missing or no date.</summary>
        public static PdfDateTime? GetPdfDateTime(this IPdfDict dict, PdfName key, PdfDateTime? defValue)
        {
            var s = Get<IPdfString>(dict, key);
            return s != null && PdfDateTime.TryParse(s.AsString(), out var date) ? date : defValue;
        }

        /// <summary>Sets a date entry; null or the default removes it.</summary>
        public static void SetPdfDateTime(this IPdfDict dict, PdfName key, PdfDateTime? value, PdfDateTime? defValue)
        {
            Set(dict, key, value == null || value == defValue ? null : value.Value.ToPdfString());
        }
    }

    /// <summary>
    /// Typed access to array items, following references like IPdfDictExt.
    /// </summary>
    public static class IPdfArrayExt
    {
        public static int Count(this IPdfArray array) => array.Array.Count;

        public static IPdfObject GetItem(this IPdfArray array, int index)
        {
            var list = array.Array;
            return index >= 0 && index < list.Count ? list[index] : null;
        }

        public static T Get<T>(this IPdfArray array, int index, bool silent = true) where T : class, IPdfObject
        {
            return IPdfObjectExt.TryAs<T>(GetItem(array, index), out var result, silent) ? result : null;
        }

        public static bool TryGet<T>(this IPdfArray array, int index, out T value, bool silent = true) where T : class, IPdfObject
        {
            return IPdfObjectExt.TryAs(GetItem(array, index), out value, silent);
        }

        public static bool TryGetInt(this IPdfArray array, int index, out int value, bool silent = true)
        {
            if (IPdfObjectExt.TryGetNumber(GetItem(array, index), out var d))
            {
                value = (int)Math.Round(d);
                return true;
            }
            value = 0;
            return false;
        }

        public static bool TryGetFloat(this IPdfArray array, int index, out float value, bool silent = true)
        {
            if (IPdfObjectExt.TryGetNumber(GetItem(array, index), out var d))
            {
                value = (float)d;
                return true;
            }
            value = 0;
            return false;
        }

        public static float? GetFloat(this IPdfArray array, int index) => TryGetFloat(array, index, out var v) ? v : (float?)null;

        public static void Add(this IPdfArray array, IPdfObject item)
        {
            array.Array.Add(item);
            array.Changed = true;
        }

        public static void Clear(this IPdfArray array)
        {
            array.Array.Clear();
            array.Changed = true;
        }

        public static void Set(this IPdfArray array, int index, IPdfObject item)
        {
            SetSilent(array, index, item);
            array.Changed = true;
        }

        /// <summary>Sets an item, growing the array with nulls when the index is past its end.</summary>
        public static void SetSilent(this IPdfArray array, int index, IPdfObject item)
        {
            var list = array.Array;
            while (list.Count <= index)
                list.Add(PdfNull.Instance);
            list[index] = item ?? PdfNull.Instance;
        }

        /// <summary>Grows with nulls or cuts the array to the count.</summary>
        public static void SetCount(this IPdfArray array, int count)
        {
            var list = array.Array;
            if (list.Count == count)
                return;
            while (list.Count < count)
                list.Add(PdfNull.Instance);
            while (list.Count > count)
                list.RemoveAt(list.Count - 1);
            array.Changed = true;
        }

        /// <summary>The items of the array at index when they are all of type T.</summary>
        public static bool TryGetArray<T>(this IPdfArray array, int index, out T[] items, bool silent = true) where T : class, IPdfObject
        {
            items = null;
            if (!TryGet<IPdfArray>(array, index, out var inner, silent))
                return false;
            var result = new T[inner.Array.Count];
            for (int i = 0; i < result.Length; i++)
            {
                if (!IPdfObjectExt.TryAs(inner.Array[i], out result[i], silent))
                    return false;
            }
            items = result;
            return true;
        }

        /// <summary>The names of the array as text; null when an item is not a name.</summary>
        public static string[] AsNameArrayStr(this IPdfArray array)
        {
            var list = array.Array;
            var result = new string[list.Count];
            for (int i = 0; i < result.Length; i++)
            {
                if (!(IPdfObjectExt.Resolve(list[i]) is IPdfName n))
                    return null;
                result[i] = n.Name.AsString();
            }
            return result;
        }
    }
}
