/*
 * Drives an annotation's protected colour, highlighting and border helpers through a small
 * subclass and checks the entries they write. It then replaces an additional action through
 * VisitActions.
 */
using System.Drawing;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Annotations
{
    public class AnnotationStyleTests
    {
        /// <summary>
        /// Opens up protected members of AnnotationBase so the test can call them.
        /// </summary>
        class Styled : AnnotationBase
        {
            public Styled() : base(PdfName.Std.Link) { }
            public bool Color(Color c) => SetColor(c);
            public HighlightingMode H { get => GetHighlighting(); set => SetHighlighting(value); }
            public void WriteBorder(float width)
            {
                m_Border.Width = width;
                m_Border.Style = BorderStyle.Dashed;
                m_Border.DashPattern = new[] { 3f, 1f };
                // The border fields are set first and ApplyBorder then writes them into the BS
                // dictionary.
                ApplyBorder();
            }
        }

        [Fact]
        public void ColorHighlightingBorderAndActions()
        {
            var a = new Styled();
            Assert.True(a.Color(System.Drawing.Color.Red));
            // SetColor returns false when the colour is already that value.
            Assert.False(a.Color(System.Drawing.Color.Red));
            // An annotation with no H entry reports Invert.
            Assert.Equal(HighlightingMode.Invert, a.H);
            a.H = HighlightingMode.Push;
            Assert.Equal("P", ((IPdfDict)a.PdfObject).GetName(PdfName.GetOrCreate("H")).Value);
            a.WriteBorder(2);
            var bs = ((IPdfDict)a.PdfObject).Get<IPdfDict>(PdfName.GetOrCreate("BS"));
            // A dashed style is written as S = D, and the width as W.
            Assert.Equal("D", bs.GetName(PdfName.Std.S).Value);
            Assert.Equal(2f, bs.GetFloat(PdfName.GetOrCreate("W"), 0));

            // An additional action can be visited and replaced.
            var aa = new PdfDict();
            aa.Set(PdfName.GetOrCreate("E"), new ActionURI("http://a"));
            ((IPdfDict)a.PdfObject).Set(PdfName.Std.AA, aa);
            // The callback gets each action and a setter; here it returns true and the setter puts
            // a new action under key E.
            Assert.True(a.VisitActions((action, set) => { set(new ActionURI("http://b")); return true; }));
            Assert.Equal("http://b", ((ActionURI)aa.Dict[PdfName.GetOrCreate("E")]).URI);
        }
    }
}
