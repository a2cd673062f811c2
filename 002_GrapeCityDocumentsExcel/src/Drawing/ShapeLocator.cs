/*
 * Matches a drawing anchor against an owner's drawing data. Two checks read the anchor's id
 * through anchor.Shape?.k?.c?.m, using -1 when any link is null. They report whether an entry in
 * owner.aai, or in the cb list of owner.aah, carries that id. The third method returns a
 * DrawingShape for the control in owner.aah's ce list whose g is this exact anchor instance, or
 * null if there is none.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
    using GrapeCity.Documents.Excel;
    using GrapeCity.Documents.Excel.Drawing.OOModels;

    internal class ShapeLocator : ezb
    {
        public bool MatchesIdInList(IDrawingAnchor owner, OOModels.DrawingAnchor anchor)
        {
            etd drawings = owner.aai;
            if (drawings == null)
            {
                return false;
            }
            foreach (ess res in drawings.All())
            {
                int? m = res.m;
                int num = anchor.Shape?.k?.c?.m ?? -1;
                // GetValueOrDefault turns a missing m into 0, so the m != null test is what stops
                // such an entry from matching when num is 0.
                if ((m.GetValueOrDefault() == num) && m != null)
                {
                    return true;
                }
            }
            return false;
        }

        public bool MatchesIdInShapes(IDrawingAnchor owner, OOModels.DrawingAnchor anchor)
        {
            eta shapes = ((gw)owner.aah).cb;
            if (shapes == null)
            {
                return false;
            }
            foreach (esx shape in shapes)
            {
                // An entry counts only when its j flag is set and its f equals the id as well.
                if (shape.j && (shape.f == (anchor.Shape?.k?.c?.m ?? -1)))
                {
                    return true;
                }
            }
            return false;
        }

        public Shape2 FindControlByObject(IDrawingAnchor owner, OOModels.DrawingAnchor anchor)
        {
            foreach (GrapeCity.Documents.Excel.Forms.ControlProperties control in ((gw)owner.aah).ce)
            {
                if (ReferenceEquals(control.g, anchor))
                {
                    return new DrawingShape(owner, control, null);
                }
            }
            return null;
        }
    }
}
