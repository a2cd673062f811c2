using System;

namespace GrapeCity.Documents.Jpeg2000
{
    /// <summary>
    /// The data part (D) of a license record, under the short keys LicenseSerializer reads and
    /// writes: l Id, m Evl (evaluation), n OId, o CNa, p CId, q Dms (domains), r Ips, s Exp (expiry
    /// date, when the license has one), t Crt (creation time), u Prd (products), v Anl.dsr.
    /// </summary>
    internal class LicenseInfo
    {
        internal string l;
        internal bool m;
        internal string n;
        internal string o;
        internal string p;
        internal string q;
        internal string r;
        internal DateTime? s;
        internal DateTime t;
        internal ProductInfo[] u = Array.Empty<ProductInfo>();
        internal bool? v;
    }

    /// <summary>
    /// A license record as it is stored: j the schema number (_s), k the signature (S) over the
    /// data and l the data (D). A record parsed from no key has no data and no signature, so it
    /// grants nothing.
    /// </summary>
    internal class SignedLicense
    {
        internal int j;
        internal string k;
        internal LicenseInfo l;
    }
}
