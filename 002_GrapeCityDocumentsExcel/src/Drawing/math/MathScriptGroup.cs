/*
 * Groups a MathRunHolder under Spacing with Sub, Sup and SubSup Shape2 values. Clone starts from a
 * memberwise copy and replaces every non-null member with its Clone() result. Through
 * MathRunHolder.Clone the Spacing fill is cloned too.
 */
namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class MathScriptGroup
    {
        public MathRunHolder Spacing { get; set; }

        public Shape2 Sub { get; set; }

        public Shape2 Sup { get; set; }

        public Shape2 SubSup { get; set; }

        public MathScriptGroup Clone()
        {
            var item = (MathScriptGroup)MemberwiseClone();
            if (Spacing != null)
            {
                item.Spacing = Spacing.Clone();
            }
            if (Sub != null)
            {
                item.Sub = Sub.Clone();
            }
            if (Sup != null)
            {
                item.Sup = Sup.Clone();
            }
            if (SubSup != null)
            {
                item.SubSup = SubSup.Clone();
            }
            return item;
        }
    }
}
