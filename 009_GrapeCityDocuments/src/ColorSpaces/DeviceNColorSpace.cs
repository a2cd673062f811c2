/*
 * Handles DeviceN and NChannel colour spaces given as a PDF array whose second item lists the
 * colorant names. Component counts, default colours and parsed colours come straight from that
 * name list and are held as ArrayColorValue float arrays. Conversion to ARGB first uses whatever
 * decoder the base class builds, and otherwise falls back to DeviceNDecoder. That decoder only
 * understands a single Black colorant, one named spot gray under NChannel, and sets of two or
 * three process inks; any other set of names fails to decode.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.ColorSpaces
{
    // N-Channel colorspace wrapper.
    internal class DeviceNColorSpace : ArrayColorSpace
    {
        /// <summary>
        /// xValues is the whole colour space array, and its items are read by index through
        /// X_ObjectWrapperArray.
        /// </summary>
        public DeviceNColorSpace(IPdfArray xValues) : base(xValues) { }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData dData) => new DeviceNColorSpace(null);

        /// <summary>
        /// Item 1 of the array, the colorant name list; it is null when absent, which produces the
        /// 0 and -1 counts below.
        /// </summary>
        internal IPdfArray ColorArray => this.X_ObjectWrapperArray.Get<IPdfArray>(1, true);

        internal override int ComponentCount
        {
            get
            {
                var xColorants = ColorArray;
                return xColorants?.Count() ?? 0;
            }
        }

        internal override int ExpectedComponentCount
        {
            get
            {
                var xColorants = ColorArray;
                return xColorants?.Count() ?? -1/*unspecified*/;
            }
        }

        /// <summary>
        /// Prefers the base class decoder and builds a DeviceNDecoder only when that is null. The
        /// subtype comes from the Subtype key of the attributes dictionary at item 4 and defaults
        /// to DeviceN. No decoder is built when the name list is missing or AsNameArrayStr gives
        /// null.
        /// </summary>
        private protected override ColorDecoder CreateDecoder()
        {
            var decoder = base.CreateDecoder();
            if (decoder != null)
                return decoder;

            var xPdfArr = ColorArray;
            if (xPdfArr is null)
                return null;

            var strs = xPdfArr.AsNameArrayStr();
            if (strs is null)
                return null;

            var subtype = PdfName.Std.DeviceN;
            if (X_ObjectWrapperArray.TryGet<IPdfDict>(4, out var xColorantsDict, true))
                subtype = xColorantsDict.Get(PdfName.Std.Subtype, subtype);

            return new DeviceNDecoder(subtype, strs);
        }

        /// <summary>
        /// One zero per colorant; with no name list this is an empty array.
        /// </summary>
        internal override ColorValue DefaultColor() => new ArrayColorValue(this, new float[ComponentCount]);

        internal override ColorValue TryParseColor(IList<IPdfObject> pdfObjects, int numberBeforeTops, PdfContext localSpaces)
        {
            var n = ComponentCount;
            // A space without colorant names never parses a colour.
            if (n <= 0)
                return null;

            var pdfObjs = pdfObjects;
            var floats = new float[n];
            // Walks from the last component down, reading the operand (n - i) entries below the
            // tops, so floats keeps operand order. For n = 3, numberBeforeTops = 0 and 5 objects,
            // i = 2, 1, 0 read entries 4, 3 and 2. Any non-number aborts with null.
            for (var i = n - 1; i >= 0; i -= 1)
            {
                if (!(pdfObjs[pdfObjs.Count - numberBeforeTops - (n - i)] is IPdfNumber xNum))
                    return null;
                floats[i] = xNum.AsFloat();
            }
            return new ArrayColorValue(this, floats);
        }
        /// <summary>
        /// Converts tints to opaque ARGB only for a few known colorant sets; SpaceType holds the
        /// Subtype, and Colorants holds the names in channel order.
        /// </summary>
        internal class DeviceNDecoder : ColorDecoder
        {
            public PdfName SpaceType;

            public string[] Colorants;

            private float[] _decode;

            public DeviceNDecoder(PdfName subtype, string[] colorants)
            {
                this.SpaceType = subtype;
                this.Colorants = colorants;

                // One 0..1 range pair per colorant, for example six floats for three colorants;
                // GetDecodeRanges returns this array whatever numComponents is.
                _decode = new float[colorants.Length * 2];
                for (int i = 0; i < _decode.Length; i += 2)
                {
                    _decode[i] = 0f;
                    _decode[i + 1] = 1f;
                }
            }

            internal override bool TryDecodeToArgb(float[] floats, out uint color)
            {
                var n = Colorants.Length;

                if (SpaceType == PdfName.Std.NChannel)
                {
                    switch (n)
                    {
                        case 1:
                            // A single Black, matched ignoring case, becomes a gray where gray =
                            // 255 - round(t * 255), so t = 0.25 gives 255 - 64 = 191. Math.Round
                            // uses its default, which rounds ties to even.
                            if (string.Compare(Colorants[0], "Black", true) == 0)
                            {
                                var gray = (uint)(255 - Math.Min(255, (int)Math.Round(floats[0] * 255)));
                                color = 0xff000000 | (gray << 16) | (gray << 8) | gray;
                                return true;
                            }
                            else if (string.Compare(Colorants[0], "PANTONE Cool Gray 10 U", true) == 0)
                            {
                                // This named spot ink gets the same inverted-tint gray as Black,
                                // and it is recognised only in the NChannel branch.
                                var gray = (uint)(255 - Math.Min(255, (int)Math.Round(floats[0] * 255)));
                                color = 0xff000000 | (gray << 16) | (gray << 8) | gray;
                                return true;
                            }
                            break;

                        case 2:
                        case 3:
                            // Index of each process ink, where i is cyan. The value -1 means
                            // absent, and an absent ink counts as 0. Names here match
                            // case-sensitively, and any name other than these four returns false.
                            var i = -1;
                            var m = -1;
                            var y = -1;
                            var k = -1;
                            for (var j = 0; j < n; j++)//find which channel is which
                            {
                                var cname = Colorants[j];
                                // If a name repeats, the later channel index wins.
                                if (cname == "Cyan") i = j;
                                else if (cname == "Yellow") y = j;
                                else if (cname == "Black") k = j;
                                else if (cname == "Magenta") m = j;
                                else { color = 0; return false; }
                            }
                            var c0 = i < 0 ? 0f : floats[i];
                            var m0 = m < 0 ? 0f : floats[m];
                            var y0 = y < 0 ? 0f : floats[y];
                            var k0 = k < 0 ? 0f : floats[k];
                            // Each RGB channel is 1 minus its ink combined with black, c(1 - k) +
                            // k, then scaled and rounded half up. With c = 0.5 and k = 0.5 that is
                            // 0.75, so red = 0.25 * 255 + .5 = 64.25, giving 64. A Black channel
                            // of 1 gives 0 in every channel.
                            var r = (uint)((1d - (c0 * (1d - k0) + k0)) * 255d + .5);
                            var g = (uint)((1d - (m0 * (1d - k0) + k0)) * 255d + .5);
                            var b = (uint)((1d - (y0 * (1d - k0) + k0)) * 255d + .5);
                            color = 0xff000000 | (r << 16) | (g << 8) | b;
                            return true;
                    }
                }
                else if (SpaceType == PdfName.Std.DeviceN)
                {
                    // Differs from the NChannel branch only in not accepting the spot gray name
                    // for a single colorant.
                    switch (n)
                    {
                        case 1:
                            if (string.Compare(Colorants[0], "Black", true) == 0)
                            {
                                var gray = (uint)(255 - Math.Min(255, (int)Math.Round(floats[0] * 255)));
                                color = 0xff000000 | (gray << 16) | (gray << 8) | gray;
                                return true;
                            }
                            break;

                        // Same mapping as the NChannel branch: two or three process inks, and any
                        // other name returns false.
                        case 2:
                        case 3:
                            var i = -1;
                            var m = -1;
                            var y = -1;
                            var k = -1;
                            for (var j = 0; j < n; j++)//find which channel is which
                            {
                                var cname = Colorants[j];
                                if (cname == "Cyan") i = j;
                                else if (cname == "Yellow") y = j;
                                else if (cname == "Black") k = j;
                                else if (cname == "Magenta") m = j;
                                else { color = 0; return false; }
                            }
                            var c0 = i < 0 ? 0f : floats[i];
                            var m0 = m < 0 ? 0f : floats[m];
                            var y0 = y < 0 ? 0f : floats[y];
                            var k0 = k < 0 ? 0f : floats[k];
                            var r = (uint)((1d - (c0 * (1d - k0) + k0)) * 255d + .5);
                            var g = (uint)((1d - (m0 * (1d - k0) + k0)) * 255d + .5);
                            var b = (uint)((1d - (y0 * (1d - k0) + k0)) * 255d + .5);
                            color = 0xff000000 | (r << 16) | (g << 8) | b;
                            return true;
                    }
                }

                // Reached for any other subtype, for four or more colorants, or for a single
                // colorant with another name.
                color = 0;
                return false;
            }

            internal override float[] GetDecodeRanges(int numComponents)
            {
                return _decode;
            }
        }
    }
}
