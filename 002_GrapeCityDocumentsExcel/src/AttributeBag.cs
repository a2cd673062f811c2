/*
 * Keeps an ordered list of name and value pairs; since entries sit in a list, not a dictionary, a
 * name may repeat.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics;
using DSBrush = GrapeCity.Documents.Drawing.Brush;
using DSPen = GrapeCity.Documents.Drawing.Pen;

namespace GrapeCity.Documents.Excel
{
    internal class AttributeBag
    {
        public List<Tuple<string, object>> Entries = new List<Tuple<string, object>>();
    }
}
