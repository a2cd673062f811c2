using System;
using System.Collections.Generic;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics;
using DSColors = GrapeCity.Documents.Drawing.Colors;
using DSColorHelper = GrapeCity.Documents.Drawing.ColorHelper;
using DSBrush = GrapeCity.Documents.Drawing.Brush;
using DSPath = GrapeCity.Documents.Drawing.GraphicsPath;
using DSPen = GrapeCity.Documents.Drawing.Pen;
using DSFont = GrapeCity.Documents.Drawing.Font;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds attribute name and value pairs in insertion order.
    /// </summary>
    internal class AttributeBag
    {
        /// <summary>
        /// A list rather than a dictionary, so duplicate names are kept and lookup is linear.
        /// </summary>
        public List<Tuple<string, object>> Entries = new List<Tuple<string, object>>();
    }
}
