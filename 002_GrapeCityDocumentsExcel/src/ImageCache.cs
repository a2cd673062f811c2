/*
 * Avoids writing duplicate media into a package by keeping, per thread, a map from each written
 * part path to its bytes, plus a list of the image formats seen. SaveImage first asks
 * FindImageName for an earlier image with identical bytes. It reuses that file name when the
 * extension matches the requested format; otherwise it writes a new imageN part, records it and
 * registers the format. Only ClearImages resets this state, so names and numbering carry over
 * between packages on the same thread until it is called.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    class ImageCache
    {
        /// <summary>
        /// ThreadStatic gives each thread its own dictionary; the getter creates it lazily because
        /// a field initializer would run only for the first thread.
        /// </summary>
        [ThreadStatic]
        static Dictionary<string, byte[]> images;

        static Dictionary<string, byte[]> Images
        {
            get
            {
                if (images == null)
                    images = new Dictionary<string, byte[]>();

                return images;
            }
        }

        static int NextImageIndex
        {
            get
            {
                // Numbers come from the cache size: with two images stored, the next name is
                // image3. The map only grows, so names stay unique until ClearImages.
                return Images.Count + 1;
            }
        }

        [ThreadStatic]
        static List<ImageFormat2> imageFormats;

        static List<ImageFormat2> ImageFormats
        {
            get
            {
                if (imageFormats == null)
                    imageFormats = new List<ImageFormat2>();

                return imageFormats;
            }
        }

        static void AddImageFormat(ImageFormat2 _extension)
        {
            // The membership check keeps each format in the list once.
            if (!ImageFormats.Contains(_extension))
            {
                ImageFormats.Add(_extension);
            }
        }

        public static ImageFormat2[] RegisteredImages
        {
            get
            {
                // Returns a copy, so callers cannot change the internal list.
                return ImageFormats.ToArray();
            }
        }

        public static string SaveImage(IPackage _pkg, ImageSource2 _image)
        {
            string image = FindImageName(_image.c);

            // 图片已经存在
            if (!string.IsNullOrEmpty(image))
            {
                // 后缀名相同
                if (string.Equals(image.Substring(image.LastIndexOf(".") + 1), _image.d.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return image;
                }
            }

            image = "image" + NextImageIndex + "." + _image.d;
            string rootUri = "xl/media/" + image;

            // 写出到 package 中
            IPackageEntry pkgImage = _pkg.OpenEntry(rootUri);
            using (System.IO.Stream imageStream = pkgImage.Open())
            {
                imageStream.Write(_image.c, 0, _image.c.Length);
            }

            // The key is the full part path, such as "xl/media/image3.png"; FindImageName strips
            // the folder when it returns a name.
            Images.Add(rootUri, _image.c);

            ImageCache.AddImageFormat(_image.d);

            return image;
        }

        public static string FindImageName(byte[] _data)
        {
            if (_data == null)
                return null;

            // Scans linearly and compares byte by byte, returning the first match, so cost grows
            // with the number and size of cached images.
            foreach (var kv in Images)
            {
                var bytes = kv.Value;

                if (BytesEqual(_data, bytes))
                {
                    int index = kv.Key.LastIndexOf("/", StringComparison.Ordinal);
                    if (index != -1)
                    {
                        return kv.Key.Substring(index + 1);
                    }
                }
            }
            return null;
        }

        static bool BytesEqual(byte[] _byteFirst, byte[] _byteSecond)
        {
            // A null array on either side, or a length mismatch, counts as unequal.
            if (_byteFirst != null && _byteSecond != null)
            {
                if (_byteSecond.Length == _byteFirst.Length)
                {
                    for (int i = 0; i < _byteFirst.Length; i++)
                    {
                        if (_byteFirst[i] != _byteSecond[i])
                        {
                            return false; // 值不同
                        }
                    }
                    return true; // 值相同
                }
            }
            return false;
        }

        /// <summary>
        /// Resets both the format list and the byte map, so numbering restarts at image1 on this
        /// thread.
        /// </summary>
        public static void ClearImages()
        {
            ImageFormats.Clear();
            Images.Clear();
        }
    }
}
