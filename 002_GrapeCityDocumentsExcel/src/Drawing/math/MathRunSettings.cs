/*
 * Holds one Gradient2, exposed both as RunSettings and as the alias Properties. Clone is
 * memberwise, so the copy refers to the same Gradient2.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathRunSettings
    {
        public Gradient2 RunSettings { get; set; }

        public Gradient2 Properties
        {
            get { return RunSettings; }
            set { RunSettings = value; }
        }

        public MathRunSettings Clone()
        {
            var item = (MathRunSettings)MemberwiseClone();
            return item;
        }
    }
}
