/*
 * Resolves and caches file names for the local and web images of a workbook. Initialize must run
 * first to set the workbook and optional registry and to clear all state. Build then runs once per
 * workbook to prepare the data source and build the image lookup. Name lookups compute a result
 * once per id and cache it, including null for missing or empty images, so later calls return the
 * stored value.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo;

namespace GrapeCity.Documents.Excel;

class ImageNameCache
{
    private SpreadsheetDocument _workbook;
    private ImagePartRegistry _docIO;
    /// <summary>
    /// True once Build has run for the current workbook; only Initialize resets it.
    /// </summary>
    private bool _isClr;
    private ImageResourceMapper.ImageLookup _imgObj = new ImageResourceMapper.ImageLookup();
    // save write same image only once
    private readonly Dictionary<int, string> _imageNameDic = new Dictionary<int, string>();
    // save write same image only once
    private readonly Dictionary<int, string> _webImgNameDic = new Dictionary<int, string>();

    public SpreadsheetDocument Workbook { get { return _workbook; } }

    public void Initialize(SpreadsheetDocument img, ImagePartRegistry docIO)
    {
        _workbook = img;
        _docIO = docIO;
        _isClr = false;
        _imgObj = new ImageResourceMapper.ImageLookup();
        _imageNameDic.Clear();
        _webImgNameDic.Clear();
    }

    /// <summary>
    /// Call this before resolving names, because names cached earlier, including nulls, are kept
    /// and not recomputed after Build.
    /// </summary>
    internal void Build()
    {
        if (_isClr || _workbook == null)
            return;
        DataSourceBuilder.BuildDataSource(_workbook);
        _imgObj = ImageResourceMapper.CreateImageLookup(_workbook);
        ImageResourceMapper.RemapImageIdentifiers(_workbook, _imgObj);
        _isClr = true;
    }

    public ValueTable GetDrawingSettings()
    {
        // Returns null when no workbook is set or it has no Protection.
        return _workbook?.Protection?.u;
    }

    public ContentEntry GetPicture(int id)
    {
        if (id < 0)
            return null;
        return _imgObj.FindLocalImage(id);
    }

    public ContentEntry GetWebPicture(int id)
    {
        if (id < 0)
            return null;
        return _imgObj.FindWebImage(id);
    }

    public string GetImageName(int id)
    {
        return ImgNameById("image", id, GetPicture(id), _imageNameDic);
    }

    public string GetWebImageName(int id)
    {
        return ImgNameById("webimage", id, GetWebPicture(id), _webImgNameDic);
    }

    public IEnumerable<int> GetPictureIds()
    {
        return _imgObj.LocalImageIdList();
    }

    public IEnumerable<int> GetWebPictureIds()
    {
        return _imgObj.WebImageIdList();
    }

    /// <summary>
    /// Fills both caches up front; with a registry, this registers each image payload once.
    /// </summary>
    public void ResolveAllNames()
    {
        foreach (int id in _imgObj.LocalImageIdList())
            GetImageName(id);
        foreach (int id in _imgObj.WebImageIdList())
            GetWebImageName(id);
    }

    // by Id
    private string ImgNameById(string name, int id, ContentEntry img, Dictionary<int, string> imgNameDic)
    {
        // The cache check comes first, so even negative or failed ids return their cached null
        // without recomputing.
        if (imgNameDic.ContainsKey(id))
        {
            return imgNameDic[id];
        }
        if (id < 0 || img == null)
        {
            imgNameDic[id] = null;
            return null;
        }
        var imgStream = img.Payload;
        if (imgStream == null || imgStream.Length == 0)
        {
            imgNameDic[id] = null;
            return null;
        }

        string imgPath = null;

        // Without a registry the name is built, not stored, e.g. id 3 of a JPEG gives
        // "image3.jpg".
        if (_docIO == null)
        {
            imgPath = name + id + "." + BmpImagePostfix(img);
            imgNameDic[id] = imgPath;
            return imgPath;
        }

        var path = _docIO.RegisterImage(imgStream, BmpImagePostfix(img));
        if (string.IsNullOrEmpty(path))
        {
            imgNameDic[id] = null;
            return null;
        }
        // Keeps the text after the last '/': "media/image1.png" gives p=6 and "image1.png". With
        // no slash p is 0, and with a trailing slash p equals the length, so the whole path is
        // kept in both cases.
        int p = path.LastIndexOf('/') + 1;
        imgPath = p > 0 && p < path.Length ? path.Substring(p) : path;
        imgNameDic[id] = imgPath;
        return imgPath;
    }


    /// <summary>
    /// Prefers the extension from Key, then the format detected from the bytes, and falls back to
    /// "png".
    /// </summary>
    private static string BmpImagePostfix(ContentEntry img)
    {
        if (img == null)
            return "png";
        byte[] bytes;
        if (!string.IsNullOrEmpty(img.Key))
        {
            var ext = VisibilityConverter.GetExtension(img.Key);
            if (!string.IsNullOrEmpty(ext))
                return ext.Substring(1).ToLowerInvariant();
        }
        bytes = img.Payload;
        if (bytes != null && bytes.Length != 0)
        {
            var ext = ImageDataUris.DetectImageFormat(bytes);
            if (!string.IsNullOrEmpty(ext))
                return ext.ToLowerInvariant();
        }
        return "png";
    }
}//class ImageNameCache
