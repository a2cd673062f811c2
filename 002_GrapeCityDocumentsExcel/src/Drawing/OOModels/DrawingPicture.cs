/*
 * Returns DrawingNode.CloneElement's deep copy typed as DrawingPicture.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal class DrawingPicture : DrawingNode
    {
        public new DrawingPicture CloneElement()
        {
            return (DrawingPicture)base.CloneElement();
        }
    }
}
