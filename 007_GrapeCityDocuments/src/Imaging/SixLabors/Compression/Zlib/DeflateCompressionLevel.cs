namespace GrapeCity.Documents.Imaging.SixLabors.Compression.Zlib
{
    /// <summary>
    /// The zlib compression levels, from 0 (stored) to 9 (smallest output).
    /// </summary>
    internal enum DeflateCompressionLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9,
        NoCompression = Level0,
        BestSpeed = Level1,
        DefaultCompression = Level6,
        BestCompression = Level9,
    }
}
