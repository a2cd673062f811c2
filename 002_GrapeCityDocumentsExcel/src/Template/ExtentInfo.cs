/*
 * Holds a width and a height as doubles, plus a flag marking that extent as fixed.
 */
using System.Collections.Concurrent;
using System.Numerics;
using GrapeCity.Documents.Excel.Drawing;
#pragma warning disable
namespace GrapeCity.Documents.Excel.Template 
{
    internal class ExtentInfo
    {
        public double Width;
        public double Height;
        public bool IsFixed;
    }
}
