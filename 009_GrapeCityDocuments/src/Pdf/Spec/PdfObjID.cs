using System;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// The number and generation of an indirect object, as written in "N G obj" and "N G R".
    /// </summary>
    public struct PdfObjID : IEquatable<PdfObjID>
    {
        public static readonly PdfObjID Empty = default(PdfObjID);

        public int ID;
        public ushort Gen;

        public PdfObjID(int id, int gen)
        {
            ID = id;
            Gen = (ushort)gen;
        }

        public PdfObjID(int id, ushort gen)
        {
            ID = id;
            Gen = gen;
        }

        /// <summary>
        /// Object number 0 is the head of the free list and never a real object.
        /// </summary>
        public bool IsEmpty() => ID == 0;

        public bool Equals(PdfObjID other) => ID == other.ID && Gen == other.Gen;

        public override bool Equals(object obj) => obj is PdfObjID other && Equals(other);

        public override int GetHashCode() => (ID * 397) ^ Gen;

        public static bool operator ==(PdfObjID a, PdfObjID b) => a.Equals(b);

        public static bool operator !=(PdfObjID a, PdfObjID b) => !a.Equals(b);

        public override string ToString() => ID.ToString() + " " + Gen.ToString() + " R";
    }
}
