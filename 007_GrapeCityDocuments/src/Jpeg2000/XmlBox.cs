/*
 * Wraps XML text and classifies it by plain, case-sensitive substring checks: IsXmp and IsIptc
 * each look for fixed markers, and ToString labels the box from those checks.
 */
using System;

namespace GrapeCity.Documents.Jpeg2000
{
    internal class XmlBox
    {
        private string contents;

        public string Contents
        {
            get
            {
                return this.contents;
            }
            set
            {
                this.contents = value;
            }
        }

        public bool IsXmp
        {
            get
            {
                string text = this.Contents;
                // Any one of the markers is enough, so a document that merely contains "rdf:RDF"
                // counts as XMP; null Contents is never XMP.
                if (!(text != null && text.Contains("x:xmpmeta")))
                {
                    string text2 = this.Contents;
                    if (!(text2 != null && text2.Contains("xmpmeta")))
                    {
                        string text3 = this.Contents;
                        return text3 != null && text3.Contains("rdf:RDF");
                    }
                }
                return true;
            }
        }

        public bool IsIptc
        {
            get
            {
                string text = this.Contents;
                // The match is case-sensitive, so text that contains "IPTC" only in capitals is
                // not detected.
                if (!(text != null && text.Contains("iptc")))
                {
                    string text2 = this.Contents;
                    return text2 != null && text2.Contains("Iptc4xmpCore");
                }
                return true;
            }
        }

        public override string ToString()
        {
            // XMP takes precedence over IPTC, so content containing both "rdf:RDF" and
            // "Iptc4xmpCore" is labelled "XMP Box".
            string arg = this.IsXmp ? "XMP" : (this.IsIptc ? "IPTC" : "XML");
            string text = this.Contents;
            return string.Format("{0} Box ({1} chars)", arg, (text != null) ? text.Length : 0);
        }
    }
}
