/*
 * Hides DrawingElement.CloneElement to return its deep copy as a DrawingNode.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class DrawingNode : DrawingElement
    {
        public new DrawingNode CloneElement()
        {
            return (DrawingNode)base.CloneElement();
        }
    }
}
