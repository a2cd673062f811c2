/*
 * Keeps two string-keyed lookups, one of Shape2 pictures and one of byte arrays, and exposes both
 * directly through properties. A caller-supplied picture dictionary is held by reference, so later
 * changes through either side are shared. Both add methods silently ignore a null or empty key or
 * a null value.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;



namespace GrapeCity.Documents.Excel
{
    sealed class ImageStore
    {
        readonly Dictionary<string, Shape2> pictures;
        readonly Dictionary<string, byte[]> dataBlobs;

        public ImageStore()
            : this(null)
        {
        }

        public ImageStore(Dictionary<string, Shape2> initialPictures)
        {
            pictures = initialPictures ?? new Dictionary<string, Shape2>();

            dataBlobs = new Dictionary<string, byte[]>();
        }

        public Dictionary<string, Shape2> Pictures => pictures;

        public Dictionary<string, byte[]> DataBlobs => dataBlobs;


        public void AddPicture(string key, Shape2 imgData)
        {
            if (string.IsNullOrEmpty(key) || imgData == null)
            {
                return;
            }
            // Indexer assignment replaces any earlier picture under the same key, where Add would
            // throw.
            pictures[key] = imgData;
        }

        public void AddBlob(string key, byte[] value)
        {
            if (string.IsNullOrEmpty(key) || value == null)
            {
                return;
            }
            dataBlobs[key] = value;
        }
    }
}
