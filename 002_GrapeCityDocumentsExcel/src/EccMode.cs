namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The error correction of a Data Matrix barcode (the DATAMATRIX function's ecc mode, default
    /// "ECC000"): the older convolutional levels ECC000 to ECC140, or ECC200 (Reed-Solomon).
    /// </summary>
    public enum EccMode
    {
        ECC000,
        ECC050,
        ECC080,
        ECC100,
        ECC140,
        ECC200,
    }
}
