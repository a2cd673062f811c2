/*
 * Collects the state shared across one workbook export and deduplicates the image bytes written as
 * media parts. WorkbookExportContext is a holder: it creates its maps, parts list, collections and
 * image registry on construction. Styles, options, visibility flags and the drawing part are left
 * for callers to assign. ImagePartRegistry keys images by content through ByteArrayComparer and
 * then by lowercase extension. Registering identical bytes with the same extension therefore
 * returns the existing media path instead of adding another MediaPart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal class WorkbookExportContext
    {
        public WorkbookExportContext() { }

        #region public proe

        public StyleConverter Model;

        public IndexMaps Maps
        {
            get { return this._maps; }
        }

        public StyleSheet Styles
        {
            get { return this._styles; }
            set { this._styles = value; }
        }

        public List<CacheKey> Parts
        {
            get { return this._parts; }
        }

        public ImagePartRegistry ImageRegistry
        {
            get { return this._imageRegistry; }
            set { this._imageRegistry = value; }
        }

        private SjsSaveOptions _xlsxSaveOptions;

        public SjsSaveOptions SaveOptions
        {
            get => _xlsxSaveOptions;
            set => _xlsxSaveOptions = value;
        }

        private Dictionary<StringPairKey, bool> defineNames;

        public Dictionary<StringPairKey, bool> VisibilityFlags
        {
            get => defineNames;
            set => defineNames = value;
        }

        /// <summary>
        /// Defaults to CellRange5.Empty rather than null, and IsEnabled defaults to true.
        /// </summary>
        public CellRange5 Mode { get; set; } = CellRange5.Empty;

        public Dictionary<int, RangeMap<int>> Ranges { get; } = new Dictionary<int, RangeMap<int>>();

        public bool IsEnabled { get; set; } = true;

        public Dictionary<int, AnchorCollection<int>> Links { get; } = new Dictionary<int, AnchorCollection<int>>();

        public Dictionary<int, AnchorCollection<int>> AltLinks { get; } = new Dictionary<int, AnchorCollection<int>>();

        public DrawingPart2 DrawingPart { get; set; }

        public List<NoteItem> Notes { get; } = new List<NoteItem>();

        public Dictionary<string, byte[]> Media { get; } = new Dictionary<string, byte[]>();

        /// <summary>
        /// ItemSequence is a plain settable counter starting at 0, and nothing here increments it.
        /// </summary>
        public int ItemSequence { get => _imageId; set => _imageId = value; }

        private int _imageId = 0;

        public List<(string name, DataLabelBlock data)> Relationships { get; } = new List<(string name, DataLabelBlock data)>();

        public ImageNameCache Defaults { get; } = new ImageNameCache();

        private readonly IndexMaps _maps = new IndexMaps();
        private StyleSheet _styles;
        private readonly List<CacheKey> _parts = new List<CacheKey>();
        private ImagePartRegistry _imageRegistry = new ImagePartRegistry();
        #endregion
    }

    internal class ImagePartRegistry
    {
        /// <summary>
        /// Outer keys compare by content and inner keys by extension, ignoring case. A dictionary
        /// assigned through this setter is used with whatever comparers it was built with.
        /// </summary>
        public Dictionary<byte[], Dictionary<string,string>> ImageVariants 
        {
            get => _imageData; 
            set => _imageData = value; 
        }

        public List<PartEntry> Parts 
        { 
            get => _imageFile;
            set => _imageFile = value;
        }
        #region private field

        private Dictionary<byte[], Dictionary<string, string>> _imageData = new Dictionary<byte[], Dictionary<string,string>>(ByteArrayComparer.Instance);

        private List<PartEntry> _imageFile = new List<PartEntry>();

        /// <summary>
        /// Counts registered images for naming and is independent of Parts, so replacing Parts does
        /// not reset it.
        /// </summary>
        private int _imageCount;
        #endregion
        public string GetImagePath(ImageSource2 imf) 
        {
            if (imf == null || imf.Value == null)
                return null;

            // The image type's ToString text becomes the extension, which RegisterImage then
            // lowercases.
            return RegisterImage(imf.Value, imf.ImageType.ToString());
        }

        public string RegisterImage(byte[] imv,string imt) 
        {
            if (imv == null)
                return null;

            // A null or empty type defaults to png. Lowercasing keeps paths uniform, e.g. "PNG"
            // becomes "png".
            string ext = (string.IsNullOrEmpty(imt) ? "png" : imt.ToLowerInvariant());
            var name = FindImageVariant(imv, ext);
            if (!string.IsNullOrEmpty(name))
                return name;

            // Pre-increment makes the first image image1. For example, new bytes as png give
            // media/image1.png, and the same bytes as png again return that path. The same bytes
            // as jpeg add media/image2.jpeg as a second part.
            name = "image" + (++_imageCount) + "." + ext;
            var path = "media/" + name;

            if (!_imageData.TryGetValue(imv, out Dictionary<string,string> exts))
            {
                exts = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
                _imageData.Add(imv, exts);
            }
            exts[ext] = path;
            // The part entry carries the bare file name, while the returned path includes the
            // media/ prefix.
            _imageFile.Add(new PartEntry(name, new MediaPart(imv), null));
            return path;
        }

        public string FindImagePath(byte[] v) 
        {
            return FindImageVariant(v, null);
        }

        public string FindImageVariant(byte[] v,string es) 
        {
            if (v == null)
                return null;

            if (_imageData.TryGetValue(v, out Dictionary<string, string> exts))
            {
                if (exts == null || exts.Count == 0)
                    return null;

                if (!string.IsNullOrEmpty(es))
                {
                    if (exts.TryGetValue(es, out string href))
                        return href;
                    return null;
                }
                // When no extension is requested, any stored variant serves, and this is the first
                // one the dictionary enumerates.
                return exts.Values.FirstOrDefault();
            }
            return null;
        }

        internal class ByteArrayComparer : IEqualityComparer<byte[]>
        {
            private static readonly ByteArrayComparer s_instance = new();
            static public ByteArrayComparer Instance => s_instance;
            public bool Equals(byte[] x, byte[] y)
            {
                if (ReferenceEquals(x,y))
                    return true;
                if (x == null || y == null)
                    return false;
                // Equality is by content, so two separately allocated arrays with the same bytes
                // map to one entry.
                return x.AsSpan().SequenceEqual(y);
            }

            public int GetHashCode(byte[] obj)
            {
                if (obj == null)
                    return -1;
                // The hash is just the array length, which is consistent with content equality
                // because equal arrays have equal lengths. Null hashes to -1.
                return obj.Length;
            }
        }
    }
}
