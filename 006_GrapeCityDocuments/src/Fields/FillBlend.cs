/*
 * Pairs a FillStyle with a drawing-layer blend mode converted from the Word BlendMode given to the
 * constructor; both values are fixed once the object is built.
 */
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Fields
{
    internal class FillBlend
    {
        /// <summary>
        /// Stored as passed with no null check; ShapeEffectSet only passes a fill after testing it
        /// for null.
        /// </summary>
        private readonly FillStyle fill;

        private readonly BlendMode blendMode;

        internal BlendMode BlendMode
        {
            get
            {
                return this.blendMode;
            }
        }

        internal FillStyle Fill
        {
            get
            {
                return this.fill;
            }
        }

        internal FillBlend(FillStyle fill, GrapeCity.Documents.Word.BlendMode mode)
        {
            this.fill = fill;
            // Multiply, Screen, Darken and Lighten map to the drawing modes of the same name;
            // every other Word value falls to the default case and becomes Overlay.
            switch (mode)
            {
                case GrapeCity.Documents.Word.BlendMode.Multiply:
                    this.blendMode = BlendMode.Multiply;
                    break;
                case GrapeCity.Documents.Word.BlendMode.Screen:
                    this.blendMode = BlendMode.Screen;
                    break;
                case GrapeCity.Documents.Word.BlendMode.Darken:
                    this.blendMode = BlendMode.Darken;
                    break;
                case GrapeCity.Documents.Word.BlendMode.Lighten:
                    this.blendMode = BlendMode.Lighten;
                    break;
                default:
                    this.blendMode = BlendMode.Overlay;
                    break;
            }
        }

    }
}
