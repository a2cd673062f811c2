namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The details a signer gives when signing a workbook (ISignature.Sign); the code reads none of them.
    /// </summary>
    public class SignatureDetails
    {
    }
}
