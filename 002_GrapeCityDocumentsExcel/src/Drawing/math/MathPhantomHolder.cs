/*
 * Wraps one VerticalPosition as Phantom; Clone returns a memberwise copy holding that same value.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathPhantomHolder
    {
        public VerticalPosition Phantom { get; set; }

        public MathPhantomHolder Clone()
        {
            var item = (MathPhantomHolder)MemberwiseClone();
            return item;
        }
    }
}
