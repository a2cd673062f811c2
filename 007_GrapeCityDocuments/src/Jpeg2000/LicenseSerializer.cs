/*
 * Writes a LicenseInfo as compact JSON with short keys, and reads a signed license JSON back into
 * a SignedLicense holding a LicenseInfo and its ProductInfo entries. ToJson emits members in a
 * fixed order and skips optional ones that are null, empty or false. ParseLicense reads the
 * top-level "_s" and "S" members and a nested "D" object. Both directions format dates with the
 * same invariant-culture patterns, so an expiry or creation time written by one is read back by
 * the other.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Jpeg2000
{
    static class LicenseSerializer
    {
        public static string ToJson(this LicenseInfo info)
        {
            if (info == null)
            {
                // A null license serializes to an empty string, not to a JSON null.
                return "";
            }
            var stringBuilder = new StringBuilder();
            using (var stringWriter = new StringWriter(stringBuilder, CultureInfo.InvariantCulture))
            {
                stringWriter.Write("{");
                if (info.v.HasValue)
                {
                    stringWriter.Write("\"{0}\":", "Anl");
                    stringWriter.Write("{");
                    // Convert.ToString on a bool gives "True" or "False", so lowercasing yields
                    // the JSON literal true or false.
                    stringWriter.Write("\"{0}\":{1}", "dsr", (object)Convert.ToString(info.v.Value)
                        .ToLowerInvariant());
                    stringWriter.Write("},");
                }
                // Id is always written; a null value formats as an empty string, giving "Id":"".
                stringWriter.Write("\"{0}\":\"{1}\",", "Id", info.l);
                // Evl is written only when true, so false is expressed by leaving the member out.
                if (info.m)
                {
                    stringWriter.Write("\"{0}\":{1},", "Evl", (object)Convert.ToString(info.m)
                        .ToLowerInvariant());
                }
                if (!string.IsNullOrEmpty(info.n))
                {
                    stringWriter.Write("\"{0}\":\"{1}\",", "OId", info.n);
                }
                if (!string.IsNullOrEmpty(info.o))
                {
                    stringWriter.Write("\"{0}\":\"{1}\",", "CNa", info.o);
                }
                if (!string.IsNullOrEmpty(info.p))
                {
                    stringWriter.Write("\"{0}\":\"{1}\",", "CId", info.p);
                }
                if (!string.IsNullOrEmpty(info.q))
                {
                    stringWriter.Write("\"{0}\":\"{1}\",", "Dms", info.q);
                }
                if (!string.IsNullOrEmpty(info.r))
                {
                    stringWriter.Write("\"{0}\":\"{1}\",", "Ips", info.r);
                }
                if (info.s.HasValue)
                {
                    stringWriter.Write("\"{0}\":\"{1}\",", "Exp", info.s.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                }
                // Crt is always written, unlike the optional Exp.
                stringWriter.Write("\"{0}\":\"{1}\",", "Crt", info.t.ToString("yyyyMMdd hhmmss", CultureInfo.InvariantCulture));
                // Every member before Prd ends with a comma, so Prd must stay last to keep the
                // object free of a trailing comma.
                stringWriter.Write("\"{0}\":[{1}]", "Prd", (object)string.Join(",", info.u.Select(o => o.ProductToJson())));
                stringWriter.Write("}");
                return stringBuilder.ToString();
            }
        }

        internal static SignedLicense ParseLicense(this string text)
        {
            // Null or empty text, or text that does not parse to a JSON object, yields null
            // instead of throwing.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            var license = new SignedLicense();

            var json = JsonParser.l(text) as JsonObject;
            if (json == null)
            {
                return null;
            }

            license.j = json.eg<int>("_s");
            license.k = json.eg<string>("S");
            // When the "D" lookup yields null, a license is still returned, with its info left
            // null.
            var data = json.d("D");
            if (data == null)
            {
                license.l = null;
            }
            else
            {
                var info = new LicenseInfo();
                info.l = data.eg<string>("Id");
                info.m = data.eg<bool>("Evl");
                info.n = data.eg<string>("OId");
                info.o = data.eg<string>("CNa");
                info.p = data.eg<string>("CId");
                info.q = data.eg<string>("Dms");
                info.r = data.eg<string>("Ips");
                string expDate = data.eg<string>("Exp");
                // Exp is optional: without it the expiry stays null, which matches ToJson's
                // conditional write.
                if (!string.IsNullOrEmpty(expDate))
                {
                    info.s = new DateTime?(DateTime.ParseExact(expDate, "yyyyMMdd", CultureInfo.InvariantCulture));
                }
                // Crt has no such guard; ParseExact throws when the text does not match "yyyyMMdd
                // hhmmss".
                info.t = DateTime.ParseExact(data.eg<string>("Crt"), "yyyyMMdd hhmmss", CultureInfo.InvariantCulture);
                var products = data.eg<JsonArray>("Prd");
                var analysis = data.eg<object>("Anl");
                if (analysis != null)
                {
                    // Anl is fetched as an object and reparsed from its string form; v is set only
                    // when that text is an object containing dsr, otherwise it stays null.
                    var json2 = JsonParser.l(analysis.ToString()) as JsonObject;
                    if (json2 != null && json2.d("dsr") != null)
                    {
                        info.v = new bool?(json2.eg<bool>("dsr"));
                    }
                }
                // A missing Prd leaves the product array null; each element's N and C become the
                // product's c and d.
                info.u = products == null ? null : (from o in products.ToArray()
                                                    select new ProductInfo
                                                    {
                                                        c = o.eg<string>("N"),
                                                        d = o.eg<string>("C")
                                                    }).ToArray<ProductInfo>();
                license.l = info;
            }
            return license;
        }

        public static string ProductToJson(this ProductInfo product)
        {
            // Doubled braces are literal braces in string.Format, so N = A and C = B give
            // {"N":"A","C":"B"}.
            return string.Format(CultureInfo.InvariantCulture,"{{\"N\":\"{0}\",\"C\":\"{1}\"}}", product.c, product.d);
        }
    }
}
