using System;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A signature line of a sheet: a picture shape that shows where a digital signature of the
    /// workbook goes, with the line's setup (ISignatureSetup: its id, the suggested signer and the
    /// instructions, as the VML o:signatureline keeps them) and where it stands against the workbook's
    /// signatures (d: added and not yet saved, to be removed, or in step). A page draws the signature
    /// that names this line (ISignature.SignatureLineShape) in its place (SignatureRender), so the
    /// exports tell it apart from a plain picture.
    /// </summary>
    internal class SignatureShape : PictureShape, ISignatureSetup
    {
        /// <summary>Where a signature line stands against the workbook's signatures.</summary>
        internal enum SignaturesCollectionSynchronizationState
        {
            Synchronized,
            PendingAdd,
            PendingRemove
        }

        /// <summary>Where the line stands against the workbook's signatures.</summary>
        public SignaturesCollectionSynchronizationState d;

        private Guid id = Guid.NewGuid();

        public SignatureShape(IDrawingHost sheet) : base(sheet)
        {
        }

        /// <summary>
        /// A new signature line at left, top with width and height (points) on the sheet, named as the
        /// sheet names its shapes; it waits to be added to the workbook's signatures.
        /// </summary>
        public static SignatureShape Create(IWorksheet worksheet, double left, double top, double width, double height)
        {
            Worksheet2 sheet = (Worksheet2)((WorksheetImpl)worksheet).SheetDataAccess;
            SignatureShape line = new SignatureShape(sheet);
            line.Name = sheet.Shapes.GenerateName("Signature Line ");
            line.Left = left;
            line.Top = top;
            line.Width = width;
            line.Height = height;
            line.d = SignaturesCollectionSynchronizationState.PendingAdd;
            sheet.Shapes.AddExistingShape(line);
            return line;
        }

        public bool AllowComments { get; set; }

        public Guid Id
        {
            get { return this.id; }
        }

        public bool ShowSignDate { get; set; }

        public string SigningInstructions { get; set; }

        public string SuggestedSigner { get; set; }

        public string SuggestedSignerEmail { get; set; }

        public string SuggestedSignerLine2 { get; set; }

        /// <summary>A copy on a sheet that stays a signature line (the model is written and read back).</summary>
        public override DrawingShape CopyTo(IDrawingHost sheet)
        {
            SignatureShape copy = new SignatureShape(sheet);
            copy.LoadFromModel(this.BuildModel(this.OwnerSheet.Workbook, false), sheet.Workbook);
            return copy;
        }
    }
}
