/*
 * Draws one rectangle, outlined or filled in FillColor, at its layout rect's position and
 * rotation, and puts the caller's transform back afterwards.
 */
using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;

namespace GrapeCity.Documents.Fields
{
    internal class ColoredBlock:Word.Layout.BlockElement
    {
        internal ColoredBlock()
        {
        }

        public bool BorderOnly { get; set; }
        public Color FillColor { get; set; }

        internal override void DrawContent(GcGraphics g)
        {
            LayoutRect r = Rect;

            var t = g.Transform;

            // System.Numerics uses row vectors, so the left matrix applies first: points move to
            // the rect's top-left and then through the caller's transform.
            Matrix3x2 transform = Matrix3x2.CreateTranslation(r.P0X, r.P0Y) * t;
            if (r.RotationAngle != 0)
            {
                // The rotation is prepended, so it turns about the rect's top-left corner;
                // RotationAngle is in degrees, and 90 becomes π/2 radians.
                transform = Matrix3x2.CreateRotation((float)Math.PI * r.RotationAngle / 180.0f) * transform;
            }
            g.Transform = transform;

            try
            {
                // Bounds start at the local origin because position and rotation are already in
                // the transform.
                RectangleF bounds = new RectangleF(0,0,r.Width, r.Height);

                if (BorderOnly)
                {
                    g.DrawRectangle(bounds, FillColor);
                }
                else
                {
                    g.FillRectangle(bounds, FillColor);
                }
            }
            finally
            {
                // Restoring in finally keeps the caller's transform even when drawing throws.
                g.Transform = t;
            }
        }

    }
}
