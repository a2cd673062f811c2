namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A signature line of a sheet: a picture shape that shows where a digital signature of the
    /// workbook goes. A page draws the signature that names this line (ISignature.SignatureLineShape)
    /// in its place (SignatureRender), so the exports tell it apart from a plain picture.
    /// </summary>
    internal class SignatureShape : PictureShape
    {
        public SignatureShape(IDrawingHost sheet) : base(sheet)
        {
        }

        /// <summary>A copy on a sheet that stays a signature line (the model is written and read back).</summary>
        public override DrawingShape CopyTo(IDrawingHost sheet)
        {
            SignatureShape copy = new SignatureShape(sheet);
            copy.LoadFromModel(this.BuildModel(this.OwnerSheet.Workbook, false), sheet.Workbook);
            return copy;
        }
    }
}
