/*
 * Groups block elements under one layout element so they are released together and drawn in list
 * order. ReleaseLayout frees every block before the list's own rect. DrawContent skips the whole
 * list unless the list's own rect has area, and then draws only the blocks that have area
 * themselves.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    internal class BlockList:LayoutElement
    {
        private readonly List<BlockElement> blocks;

        internal BlockList()
        {
            blocks = new List<BlockElement>();
        }

        /// <summary>
        /// Hides the inherited bool HasArea and returns the list; inside this class base.HasArea is
        /// still the area test.
        /// </summary>
        internal new List<BlockElement> HasArea => blocks;

        internal override void ReleaseLayout()
        {
            var list = blocks;
            for (int i = 0; i < list.Count; i++)
            {
                list[i].ReleaseLayout();
            }

            base.ReleaseLayout();
        }

        internal override void DrawContent(GcGraphics g)
        {
            if (!base.HasArea) return;

            var list = blocks;
            for (int i = 0; i < list.Count; i++)
            {
                var b = list[i];
                if (b.HasArea)
                {
                    b.DrawContent(g);
                }
            }
        }
    } 
}
