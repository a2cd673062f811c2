namespace GrapeCity.Documents.Imaging.Exif
{
    /// <summary>
    /// The type of an Exif (TIFF) entry's values, by its number in the entry.
    /// </summary>
    public enum ExifDataType
    {
        Byte = 1,
        Ascii = 2,
        Short = 3,
        Long = 4,
        Rational = 5,
        SByte = 6,
        Undefined = 7,
        SShort = 8,
        SLong = 9,
        SRational = 10,
        Float = 11,
        Double = 12,
    }

    /// <summary>
    /// The directory (IFD) an Exif entry belongs to.
    /// </summary>
    public enum ExifDestination
    {
        /// <summary>The main image's directory.</summary>
        Ifd0,
        /// <summary>The Exif sub-directory.</summary>
        ExifIfd,
        /// <summary>The GPS sub-directory.</summary>
        GpsIfd,
        /// <summary>The interoperability sub-directory.</summary>
        InteropIfd,
        /// <summary>The thumbnail's directory.</summary>
        Ifd1,
    }
}
