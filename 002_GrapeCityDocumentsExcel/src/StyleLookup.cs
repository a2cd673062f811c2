/*
 * Maps style indexes through lookup tables on a DxfXmlWriter and returns 0 whenever a table has no
 * entry.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class StyleLookup
    {
        public static int LookupStyle(DxfXmlWriter book, int index)
        {
            int num;
            bool mIsTheme = !book.bh.TryGetValue(index, out num);
            int num1;
            if (mIsTheme)
            {
                num1 = 0;
            }
            else
            {
                num1 = num;
            }
            return num1;
        }

        /// <summary>
        /// A two-step lookup. An index found in bw gives 0 at once; otherwise bf maps it to a key,
        /// which bh then maps to the result. With bf[5] = 2 and bh[2] = 9, index 5 gives 9, and a
        /// miss in either table gives 0.
        /// </summary>
        public static int LookupCellStyle(DxfXmlWriter book, int index)
        {
            bool mIsTheme = book.bw.Contains(index);
            int num1;
            if (mIsTheme)
            {
                num1 = 0;
            }
            else
            {
                int num;
                bool mIsTheme1 = !book.bf.TryGetValue(index, out num);
                if (mIsTheme1)
                {
                    num1 = 0;
                }
                else
                {
                    int num2;
                    bool mIsTheme2 = !book.bh.TryGetValue(num, out num2);
                    if (mIsTheme2)
                    {
                        num1 = 0;
                    }
                    else
                    {
                        num1 = num2;
                    }
                }
            }
            return num1;
        }
    }
}
