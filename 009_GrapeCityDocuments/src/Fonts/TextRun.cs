/*
 * Holds a piece of text with a transform and an id, plus a ContentProcessor.PathBuilder in Source,
 * as a plain record with no behaviour of its own.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Recognition.Core;
using GrapeCity.Documents.Pdf.TextMap;
using GrapeCity.Documents.Pdf;
using L = GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Fonts
{
    internal class TextRun
    {
        public ContentProcessor.PathBuilder Source;
        public System.Numerics.Matrix3x2 Transform;
        public string Text;
        public int Id;
    }
}
