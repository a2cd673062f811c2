using System;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using GrapeCity.Documents.Excel.Forms;

namespace GrapeCity.Documents.Excel.Forms
{
    internal class ButtonControl : TextControlBase<ButtonControl, IButton>, IButton
    {
        public HorizontalAlignment HorizontalTextAlignment
        {
            get
            {
                // Returns the value the setter stored, so General reads back as General even
                // though the text body gets left justification for it.
                return ControlModel.Drawing.at.ax;
            }

            set
            {
                string text;
                Drawing.OOModels.TextJustification alignment;
                int lIns;
                // All outputs are chosen here before any field is written, so the two throwing
                // cases leave both models unchanged. Example: Center gives the style string
                // "text-align:center", Center justification and an inset of 36576 for tx.d.ar.
                switch (value)
                {
                    case HorizontalAlignment.General:
                    case HorizontalAlignment.Left:
                        {
                            text = "text-align:left";
                            alignment = Drawing.OOModels.TextJustification.Left;
                            lIns = 0;
                            break;
                        }

                    case HorizontalAlignment.Center:
                        {
                            text = "text-align:center";
                            alignment = Drawing.OOModels.TextJustification.Center;
                            lIns = 36576;
                            break;
                        }

                    case HorizontalAlignment.Right:
                        {
                            text = "text-align:right";
                            alignment = Drawing.OOModels.TextJustification.Right;
                            lIns = 0;
                            break;
                        }

                    case HorizontalAlignment.Fill:
                    case HorizontalAlignment.Distributed:
                        {
                            text = null;
                            alignment = Drawing.OOModels.TextJustification.dist;
                            lIns = 36576;
                            break;
                        }

                    case HorizontalAlignment.Justify:
                        {
                            alignment = Drawing.OOModels.TextJustification.just;
                            text = "text-align:justify";
                            lIns = 36576;
                            break;
                        }

                    case HorizontalAlignment.CenterContinuous:
                        {
                            throw new ArgumentException("Assert value ≠ CenterAcrossSelection failed.");
                        }

                    default:
                        {
                            throw new ArgumentException("value is out of enum values");
                        }
                }

                // The requested enum is kept as given rather than the mapped justification, which
                // is what lets the getter tell General and Left apart.
                ControlModel.Drawing.at.ax = value;
                ControlModel.Drawing.@as.j = text;

                var tx = ControlModel.ShapeModel.n;
                tx.d.ar = lIns;
                // Only the first paragraph's justification is set; tx.f must hold at least one
                // paragraph, or the index throws after the drawing fields above have already been
                // written.
                tx.f[0].d.ax = alignment;

            }
        }

        public TickLabelOrientation Orientation
        {
            get
            {
                TextVerticalType? val;
                val = ControlModel.ShapeModel.n.d.an;
                // A text body with no vertical type reads as horizontal, the same as horz.
                if (!val.HasValue)
                {
                    return TickLabelOrientation.OrientationHorizontal;
                }

                switch (val.Value)
                {
                    // Several vertical types fold into horizontal here, so reading a body loaded
                    // with eaVert, mongolianVert or wordArtVertRtl and assigning the result back
                    // rewrites it as horz.
                    case TextVerticalType.horz:
                    case TextVerticalType.eaVert:
                    case TextVerticalType.mongolianVert:
                    case TextVerticalType.wordArtVertRtl:
                        {
                            return TickLabelOrientation.OrientationHorizontal;
                        }

                    case TextVerticalType.vert:
                        {
                            return TickLabelOrientation.OrientationDownward;
                        }

                    case TextVerticalType.vert270:
                        {
                            return TickLabelOrientation.OrientationUpward;
                        }

                    case TextVerticalType.wordArtVert:
                        {
                            return TickLabelOrientation.OrientationVertical;
                        }

                    default:
                        {
                            // Any vertical type not listed above has no matching orientation and
                            // throws.
                            throw new InvalidOperationException("No orientation mapping for " + val.Value.ToString());
                        }
                }
            }

            set
            {
                TextVerticalType vtType;
                // Both style strings start null, and a case that leaves one unset clears that
                // field when it is written below: Horizontal clears both, Downward clears only the
                // direction string.
                string tbCss = null, tbVert = null;
                int lIns, tIns;
                switch (value)
                {
                    case TickLabelOrientation.OrientationUpward:
                        {
                            lIns = 27432;
                            tIns = 27432;
                            vtType = TextVerticalType.vert270;
                            tbCss = "vertical";
                            tbVert = "bottom-to-top";
                            break;
                        }

                    case TickLabelOrientation.OrientationDownward:
                        {
                            lIns = 27432;
                            tIns = 27432;
                            vtType = TextVerticalType.vert;
                            tbCss = "vertical";
                            break;
                        }

                    case TickLabelOrientation.OrientationVertical:
                        {
                            lIns = 0;
                            tIns = 0;
                            vtType = TextVerticalType.wordArtVert;
                            tbCss = "vertical";
                            tbVert = "top-to-bottom";
                            break;
                        }

                    case TickLabelOrientation.OrientationHorizontal:
                        {
                            lIns = 27432;
                            tIns = 27432;
                            vtType = TextVerticalType.horz;
                            break;
                        }

                    default:
                        {
                            throw new ArgumentException("Invalid TickLabelOrientation value.", "value");
                        }
                }

                var tx = ControlModel.ShapeModel.n.d;
                tx.an = vtType;
                // tx.@as is also written by the VerticalTextAlignment setter, so the top inset
                // ends as whichever of the two setters ran last.
                tx.@as = tIns;
                tx.aq = lIns;

                var style = ControlModel.Drawing.ao;
                style.u = tbCss;
                style.v = tbVert;

            }
        }

        public VerticalAlignment VerticalTextAlignment
        {
            get
            {
                return ControlModel.Drawing.at.ay;
            }

            set
            {
                string text;
                int tIns;
                TextAnchoring alignment;
                // Example: Center gives anchoring ctr with top inset 27432, while Top and Bottom
                // use inset 0. Justify and Distributed both anchor at center and clear the style
                // string.
                switch (value)
                {
                    case VerticalAlignment.Top:
                        {
                            tIns = 0;
                            alignment = TextAnchoring.t;
                            text = "text-align:center";
                            break;
                        }

                    case VerticalAlignment.Center:
                        {
                            tIns = 27432;
                            alignment = TextAnchoring.ctr;
                            text = "text-align:center";
                            break;
                        }

                    case VerticalAlignment.Bottom:
                        {
                            tIns = 0;
                            text = "text-align:center";
                            alignment = TextAnchoring.b;
                            break;
                        }

                    case VerticalAlignment.Justify:
                    case VerticalAlignment.Distributed:
                        {
                            tIns = 27432;
                            text = null;
                            alignment = TextAnchoring.ctr;
                            break;
                        }

                    default:
                        {
                            throw new ArgumentException("Invalid VerticalAlignment value.", "value");
                        }
                }

                ControlModel.Drawing.@as.j = text;
                ControlModel.Drawing.at.ay = value;

                var tx = ControlModel.ShapeModel.n.d;
                tx.ax = alignment;
                tx.@as = tIns;

            }
        }

        /// <summary>
        /// The four role flags below are plain stored booleans in the drawing record; setting one
        /// does not touch the others.
        /// </summary>
        public bool CancelButton
        {
            get
            {
                return ControlModel.Drawing.at.ch;
            }

            set
            {
                ControlModel.Drawing.at.ch = value;
            }
        }

        public bool DefaultButton
        {
            get
            {
                return ControlModel.Drawing.at.ci;
            }

            set
            {
                ControlModel.Drawing.at.ci = value;
            }
        }

        public bool DismissButton
        {
            get
            {
                return ControlModel.Drawing.at.cj;
            }

            set
            {
                ControlModel.Drawing.at.cj = value;
            }
        }

        public bool HelpButton
        {
            get
            {
                return ControlModel.Drawing.at.ck;
            }

            set
            {
                ControlModel.Drawing.at.ck = value;
            }
        }

        public override FormControlType FormControlType
        {
            get
            {
                return FormControlType.Button;
            }
        }

        public override ControlPeer CreateRenderer()
        {
            // The renderer is built with the workbook's locale settings, read through
            // ControlBase.Locale, so the control must still be attached to a sheet.
            return new ButtonRenderer(Locale);
        }
    }
}
