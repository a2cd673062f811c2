/*
 * Returns DrawingNode.CloneElement's deep copy typed as DrawingLine.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class DrawingLine : DrawingNode
    {
        public new DrawingLine CloneElement()
        {
            return (DrawingLine)base.CloneElement();
        }
    }
}
