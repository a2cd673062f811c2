/*
 * Draws preset shapes into a GcGraphics by building a path for each shape from its width, height,
 * PathIndices values and flip flags. The static constructor fills Fragments, a table of
 * ShapeDrawHandler delegates placed by slot number, so a shape kind can be mapped to its drawer by
 * number. Open shapes such as lines, connectors, arcs, braces and brackets only stroke with the
 * shape's Outline4, trimming their ends and drawing arrowheads through it. Closed shapes hand
 * their path to the ShapeFragment's PaintShape or PaintPath. Shared helpers scale, blend and
 * mirror point arrays; the mirroring ones rewrite arrays in place, so they are only given fresh
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Word.Layout;
using Pen = GrapeCity.Documents.Drawing.Pen;

namespace GrapeCity.Documents.Rendering
{
    /// <summary>
    /// Every member is static. The point tables and Fragments are set once in the static
    /// constructor and only read afterwards, and each drawer works from its arguments and locals
    /// alone.
    /// </summary>
    internal static class PresetShapeDrawer
    {
        /// <summary>
        /// Equals 1/576, since 576 × 0.0017361111 ≈ 1.0. DrawCloud and DrawMoon multiply the shape
        /// width by this same literal, so table x values up to 576 land across the full width; for
        /// a width of 288, a table x of 576 becomes 288.
        /// </summary>
        private const float UnitScaleX = 0.0017361111f;
        /// <summary>
        /// Equals 1/432 and is the vertical partner of UnitScaleX. DrawCloud and DrawMoon scale
        /// table y values, which reach 432 in the moon tables, by the height times this literal, so
        /// a table y of 216 lands at mid-height.
        /// </summary>
        private const float UnitScaleY = 0.0023148148f;
        /// <summary>
        /// Turns the 216000-per-turn angle units used by DrawArc, DrawBlockArc, DrawChord and
        /// DrawPie into radians for Math.Cos and Math.Sin: 108000 × 2.908882E-05 ≈ 3.14159 and
        /// 216000 units ≈ 6.28318. Those methods write the literal inline.
        /// </summary>
        private const float AngleToRadians = 2.908882E-05f;

        /// <summary>
        /// Dispatch table of drawers with one slot per name in ShapeGeometryType, filled by the
        /// static constructor. A slot that gets no assignment, such as slot 0, holds null.
        /// </summary>
        internal static readonly ShapeFragment.ShapeDrawHandler[] Fragments;

        /// <summary>
        /// Control points for the cloud in a design space of roughly 580 by 440 units, later scaled
        /// by width/576 and height/432. Points 0 to 63 form one closed outline: a start point plus
        /// 21 cubic Béziers of three points each, ending back at point 0's coordinates. Points 64
        /// to 107 form eleven separate four-point open curves that DrawCloud strokes on their own.
        /// </summary>
        private static readonly PointF[] CloudPoints;
        /// <summary>
        /// Diamond corners in a unit square, in the order top, right, bottom, left; ScalePoints
        /// stretches them to the shape's width and height.
        /// </summary>
        private static readonly PointF[] DiamondPoints;
        /// <summary>
        /// Start table for the thin moon. InterpolatePoints blends it with MoonThinTo point by
        /// point, so both must hold the same count. Its 13 entries are a start point and four cubic
        /// Béziers, which is why DrawMoon adds a fourth curve only on the thin branch.
        /// </summary>
        private static readonly PointF[] MoonThinFrom;
        /// <summary>
        /// End table for the thin moon. Its first seven points and its last point match
        /// MoonThinFrom, so the outer curve stays fixed while points 7 to 11 move as the value
        /// grows.
        /// </summary>
        private static readonly PointF[] MoonThinTo;
        /// <summary>
        /// Start table for the thick moon: a start point and three cubic Béziers, 10 entries in
        /// all. The first seven points and the last match MoonThickTo, so only points 7 and 8 move
        /// under interpolation.
        /// </summary>
        private static readonly PointF[] MoonThickFrom;
        /// <summary>
        /// End table for the thick moon, paired index by index with MoonThickFrom.
        /// </summary>
        private static readonly PointF[] MoonThickTo;
        /// <summary>
        /// Right-triangle corners in a unit square. The right angle sits at (0,1), the bottom-left
        /// corner in y-down coordinates, with one leg up to (0,0) and one across to (1,1).
        /// </summary>
        private static readonly PointF[] RightTrianglePoints;

        /// <summary>
        /// Builds the constant point tables and then the handler table. The readonly fields can
        /// only be assigned here.
        /// </summary>
        static PresetShapeDrawer()
        {
            CloudPoints = new PointF[]
            {
                new PointF(52.412f, 142.2275f), new PointF(48.8034f, 115.1094f), new PointF(57.2191f, 87.7614f), new PointF(75.3557f, 67.6302f),
                new PointF(104.0118f, 35.8343f), new PointF(150.4716f, 28.7473f), new PointF(186.9709f, 50.5877f), new PointF(209.2487f, 7.6766f),
                new PointF(265.6557f, -1.1894f), new PointF(299.5051f, 32.8955f), new PointF(308.0407f, 15.4132f), new PointF(324.4328f, 3.3285f),
                new PointF(343.3549f, 0.5898f), new PointF(364.1813f, -2.4289f), new PointF(384.981f, 6.2872f), new PointF(397.7377f, 23.3897f),
                new PointF(416.1406f, 1.2594f), new PointF(446.5811f, -6.0073f), new PointF(472.7072f, 5.4876f), new PointF(492.6147f, 14.2437f),
                new PointF(506.8896f, 32.5757f), new PointF(510.7247f, 54.3261f), new PointF(533.7348f, 60.7433f), new PointF(552.0577f, 78.5354f),
                new PointF(559.5147f, 101.7253f), new PointF(564.9343f, 118.5579f), new PointF(564.162f, 136.8398f), new PointF(557.3309f, 153.1227f),
                new PointF(574.1224f, 175.4528f), new PointF(579.9948f, 204.4001f), new PointF(573.2836f, 231.7081f), new PointF(564.3618f, 268.0121f),
                new PointF(534.8267f, 295.2002f), new PointF(498.5537f, 300.4979f), new PointF(498.3806f, 323.1579f), new PointF(488.6199f, 344.6484f),
                new PointF(471.8018f, 359.4419f), new PointF(446.2482f, 381.9221f), new PointF(409.3361f, 384.8108f), new PointF(380.7198f, 366.5787f),
                new PointF(371.4651f, 397.895f), new PointF(346.6839f, 421.8345f), new PointF(315.6309f, 429.4611f), new PointF(279.0383f, 438.4472f),
                new PointF(240.8478f, 423.1339f), new PointF(219.9283f, 391.078f), new PointF(170.5523f, 421.5046f), new PointF(106.422f, 404.4021f),
                new PointF(77.7658f, 353.1546f), new PointF(49.6157f, 356.5232f), new PointF(23.1833f, 338.681f), new PointF(15.2602f, 310.9532f),
                new PointF(9.521f, 290.8921f), new PointF(14.5944f, 269.2416f), new PointF(28.6162f, 253.9883f), new PointF(8.722f, 242.0235f),
                new PointF(-2.3569f, 219.0636f), new PointF(0.4128f, 195.544f), new PointF(3.6619f, 168.0061f), new PointF(25.0476f, 146.4356f),
                new PointF(51.9194f, 143.5968f), new PointF(52.0791f, 143.137f), new PointF(52.2523f, 142.6872f), new PointF(52.412f, 142.2275f),
                new PointF(62.9717f, 260.2455f), new PointF(51.2003f, 261.1851f), new PointF(39.4289f, 258.4064f), new PointF(29.2421f, 252.2791f),
                new PointF(92.7332f, 347.4272f), new PointF(88.0059f, 349.3564f), new PointF(83.0391f, 350.6357f), new PointF(77.9789f, 351.2355f),
                new PointF(219.9016f, 389.3187f), new PointF(216.3462f, 383.8612f), new PointF(213.3634f, 378.0337f), new PointF(211.0065f, 371.9265f),
                new PointF(384.3418f, 345.9479f), new PointF(383.8224f, 352.415f), new PointF(382.624f, 358.8122f), new PointF(380.7864f, 365.0294f),
                new PointF(454.9436f, 228.0297f), new PointF(481.629f, 241.3039f), new PointF(498.4739f, 269.0517f), new PointF(498.2342f, 299.3583f),
                new PointF(557.0646f, 152.0632f), new PointF(552.7369f, 162.3786f), new PointF(546.1453f, 171.5346f), new PointF(537.7829f, 178.8113f),
                new PointF(510.8045f, 52.8268f), new PointF(511.5369f, 56.995f), new PointF(511.8832f, 61.2231f), new PointF(511.8165f, 65.4612f),
                new PointF(387.6841f, 38.0932f), new PointF(390.2009f, 32.2658f), new PointF(393.5165f, 26.8382f), new PointF(397.5646f, 21.9803f),
                new PointF(295.3105f, 45.7698f), new PointF(296.3358f, 40.952f), new PointF(297.9471f, 36.284f), new PointF(300.091f, 31.876f),
                new PointF(186.9044f, 50.4878f), new PointF(193.1896f, 54.2461f), new PointF(198.9954f, 58.7742f), new PointF(204.2153f, 63.9619f),
                new PointF(55.4348f, 156.4112f), new PointF(54.0632f, 151.7732f), new PointF(53.0513f, 147.0354f), new PointF(52.412f, 142.2275f)
            };
            DiamondPoints = new PointF[]
            {
                new PointF(0.5f, 0f), new PointF(1f, 0.5f), new PointF(0.5f, 1f), new PointF(0f, 0.5f)
            };
            MoonThinFrom = new PointF[]
            {
                new PointF(576f, 432f), new PointF(257.884f, 432f), new PointF(0f, 335.2935f), new PointF(0f, 216f),
                new PointF(0f, 96.7065f), new PointF(257.884f, 0f), new PointF(576f, 0f), new PointF(260.5323f, 1.3947f),
                new PointF(6.7505f, 97.6917f), new PointF(6.7508f, 216.0002f), new PointF(6.751f, 335.8087f), new PointF(260.5328f, 430.6053f),
                new PointF(576f, 432f)
            };
            MoonThinTo = new PointF[]
            {
                new PointF(576f, 432f), new PointF(257.884f, 432f), new PointF(0f, 335.2935f), new PointF(0f, 216f),
                new PointF(0f, 96.7065f), new PointF(257.884f, 0f), new PointF(576f, 0f), new PointF(334.871f, 33.4076f),
                new PointF(174.7527f, 119.6026f), new PointF(174.7527f, 216f), new PointF(174.7527f, 312.3973f), new PointF(334.871f, 398.5924f),
                new PointF(576f, 432f)
            };
            MoonThickFrom = new PointF[]
            {
                new PointF(576f, 432f), new PointF(257.884f, 432f), new PointF(0f, 335.2935f), new PointF(0f, 216f),
                new PointF(0f, 96.7065f), new PointF(257.884f, 0f), new PointF(576f, 0f), new PointF(45.0047f, 75.1631f),
                new PointF(45.0047f, 356.8369f), new PointF(576f, 432f)
            };
            MoonThickTo = new PointF[]
            {
                new PointF(576f, 432f), new PointF(257.884f, 432f), new PointF(0f, 335.2935f), new PointF(0f, 216f),
                new PointF(0f, 96.7065f), new PointF(257.884f, 0f), new PointF(576f, 0f), new PointF(480f, 141.75f),
                new PointF(480f, 290.25f), new PointF(576f, 432f)
            };
            RightTrianglePoints = new PointF[]
            {
                new PointF(0f, 1f), new PointF(0f, 0f), new PointF(1f, 1f)
            };

            // Sizes the table by the number of enum names. The assignments below use slots 1 to
            // 56, so the enum needs at least 57 names or they throw IndexOutOfRangeException.
            int count = Enum.GetNames(typeof(ShapeGeometryType)).Length;
            // Filled in a local and stored in Fragments only once every slot is set.
            var handlers = new ShapeFragment.ShapeDrawHandler[count];
            // Slots are filled by number rather than by casting enum members. Slot 0 is left null.
            handlers[1] = new ShapeFragment.ShapeDrawHandler(DrawArc);
            handlers[2] = new ShapeFragment.ShapeDrawHandler(DrawBentConnector);
            handlers[4] = new ShapeFragment.ShapeDrawHandler(DrawBracePair);
            handlers[5] = new ShapeFragment.ShapeDrawHandler(DrawBracketPair);
            // Listed out of order but still slot 3. The order of these assignments has no effect.
            handlers[3] = new ShapeFragment.ShapeDrawHandler(DrawBlockArc);
            handlers[6] = new ShapeFragment.ShapeDrawHandler(DrawChord);
            handlers[7] = new ShapeFragment.ShapeDrawHandler(DrawCloud);
            handlers[8] = new ShapeFragment.ShapeDrawHandler(DrawCloudCallout);
            handlers[9] = new ShapeFragment.ShapeDrawHandler(DrawCorner);
            handlers[10] = new ShapeFragment.ShapeDrawHandler(DrawCurvedConnector);
            handlers[11] = new ShapeFragment.ShapeDrawHandler(DrawCurvedDownArrow);
            handlers[12] = new ShapeFragment.ShapeDrawHandler(DrawCurvedLeftArrow);
            handlers[13] = new ShapeFragment.ShapeDrawHandler(DrawCurvedRightArrow);
            handlers[14] = new ShapeFragment.ShapeDrawHandler(DrawCurvedUpArrow);
            handlers[15] = new ShapeFragment.ShapeDrawHandler(DrawDiagonalStripe);
            handlers[16] = new ShapeFragment.ShapeDrawHandler(DrawDiamond);
            handlers[17] = new ShapeFragment.ShapeDrawHandler(DrawDonut);
            handlers[18] = new ShapeFragment.ShapeDrawHandler(DrawDownArrow);
            handlers[19] = new ShapeFragment.ShapeDrawHandler(DrawEllipse);
            handlers[20] = new ShapeFragment.ShapeDrawHandler(DrawFrame);
            handlers[21] = new ShapeFragment.ShapeDrawHandler(DrawHalfFrame);
            handlers[22] = new ShapeFragment.ShapeDrawHandler(DrawHexagon);
            handlers[23] = new ShapeFragment.ShapeDrawHandler(DrawLeftArrow);
            handlers[24] = new ShapeFragment.ShapeDrawHandler(DrawLeftBrace);
            handlers[25] = new ShapeFragment.ShapeDrawHandler(DrawLeftBracket);
            handlers[26] = new ShapeFragment.ShapeDrawHandler(DrawLeftRightArrow);
            handlers[27] = new ShapeFragment.ShapeDrawHandler(DrawLine);
            handlers[28] = new ShapeFragment.ShapeDrawHandler(DrawMathDivide);
            handlers[29] = new ShapeFragment.ShapeDrawHandler(DrawMathEqual);
            handlers[30] = new ShapeFragment.ShapeDrawHandler(DrawMathMinus);
            handlers[31] = new ShapeFragment.ShapeDrawHandler(DrawMathMultiply);
            handlers[32] = new ShapeFragment.ShapeDrawHandler(DrawMathNotEqual);
            handlers[33] = new ShapeFragment.ShapeDrawHandler(DrawMathPlus);
            handlers[34] = new ShapeFragment.ShapeDrawHandler(DrawMoon);
            handlers[35] = new ShapeFragment.ShapeDrawHandler(DrawNoSmoking);
            handlers[36] = new ShapeFragment.ShapeDrawHandler(DrawOctagon);
            handlers[37] = new ShapeFragment.ShapeDrawHandler(DrawParallelogram);
            handlers[38] = new ShapeFragment.ShapeDrawHandler(DrawPie);
            handlers[39] = new ShapeFragment.ShapeDrawHandler(DrawPlaque);
            handlers[40] = new ShapeFragment.ShapeDrawHandler(DrawPlus);
            handlers[41] = new ShapeFragment.ShapeDrawHandler(DrawRectangle);
            handlers[42] = new ShapeFragment.ShapeDrawHandler(DrawRightArrow);
            handlers[43] = new ShapeFragment.ShapeDrawHandler(DrawRightBrace);
            handlers[44] = new ShapeFragment.ShapeDrawHandler(DrawRightBracket);
            handlers[45] = new ShapeFragment.ShapeDrawHandler(DrawRightTriangle);
            handlers[46] = new ShapeFragment.ShapeDrawHandler(DrawRound1Rect);
            handlers[47] = new ShapeFragment.ShapeDrawHandler(DrawRound2DiagRect);
            handlers[48] = new ShapeFragment.ShapeDrawHandler(DrawRound2SameRect);
            handlers[49] = new ShapeFragment.ShapeDrawHandler(DrawRoundRect);
            handlers[50] = new ShapeFragment.ShapeDrawHandler(DrawSnip1Rect);
            handlers[51] = new ShapeFragment.ShapeDrawHandler(DrawSnip2DiagRect);
            handlers[52] = new ShapeFragment.ShapeDrawHandler(DrawSnip2SameRect);
            handlers[53] = new ShapeFragment.ShapeDrawHandler(DrawSnipRoundRect);
            handlers[54] = new ShapeFragment.ShapeDrawHandler(DrawTrapezoid);
            handlers[55] = new ShapeFragment.ShapeDrawHandler(DrawUpArrow);
            handlers[56] = new ShapeFragment.ShapeDrawHandler(DrawUpDownArrow);
            Fragments = handlers;
        }

        /// <summary>
        /// Strokes an open elliptical arc inscribed in the shape's box, from a start angle to an
        /// end angle taken from the first two PathIndices values, with optional arrowheads at
        /// either end.
        /// </summary>
        private static void DrawArc(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // Without an outline there is nothing to stroke, because this drawer never fills.
            var ds = shape.Outline4;
            // Returns when fill holds a non-empty colour. The arc is stroked only when fill is
            // null or Color.Empty.
            if (ds == null || (fill.HasValue && !fill.Value.IsEmpty))
                return;
            // The default angles are 162 and 0. PathIndices values are divided by 100000, so a
            // stored 16200000 also gives 162.
            float num1 = 162f;
            float num2 = 0.0f;
            List<int> adjustmentValues = shape.PathIndices;
            // Both values are needed; with fewer than two, both defaults are kept.
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            // Multiplying by 1000 puts the angle into 216000-per-turn units, so 162 becomes
            // 162000.
            var angle1 = num1 * 1000f;
            var angle2 = num2 * 1000f;
            // Rounds half away from zero: 2.5 becomes 3 and -2.5 becomes -3.
            int num3 = angle1 < 0.0f ? (int)(angle1 - 0.5f) : (int)(angle1 + 0.5f);
            int num4 = angle2 < 0.0f ? (int)(angle2 - 0.5f) : (int)(angle2 + 0.5f);
            // The C# remainder keeps the sign of the left operand, so -54000 stays -54000 and
            // 270000 becomes 54000.
            int num5 = num3 % 216000;
            int num6 = num4 % 216000;
            // Moves the end past the start so the sweep is positive. A start of 162000 and an end
            // of 0 become an end of 216000, a span of 54000.
            if (num6 < num5)
                num6 += 216000;
            // A span of up to half a turn (108000) picks the small arc. The default 54000 is
            // small; 135000 would be large.
            ArcSize arcSize = num6 - num5 <= 108000 ? ArcSize.Small : ArcSize.Large;
            // Converts to radians: 162000 × 2.908882E-05 ≈ 4.712 and 216000 ≈ 6.283.
            var num7 = num5 * 2.908882E-05f;
            var num8 = num6 * 2.908882E-05f;
            var width = shape.Width;
            var height = shape.Height;
            // The ellipse fills the box, so its radii are half the width and half the height and
            // its centre is (num9, num10).
            var num9 = width * 0.5f;
            var num10 = height * 0.5f;
            // Endpoint on the ellipse at the start angle. For width 100 and height 50, the
            // defaults give (50, 0) for the start and (100, 25) for the end, since y grows
            // downward.
            float num11 = num9 * (float)Math.Cos(num7) + num9;
            float num12 = num10 * (float)Math.Sin(num7) + num10;
            float num13 = num9 * (float)Math.Cos(num8) + num9;
            float num14 = num10 * (float)Math.Sin(num8) + num10;
            // Working copies that the arrowhead solving below can move. num11 to num14 keep the
            // untouched ends for DrawEnd.
            var num15 = num11;
            var pt1Y = num12;
            var pt2X = num13;
            var pt2Y = num14;
            PointF ptAdjOnArc1 = PointF.Empty;
            PointF ptAdjOnArc2 = PointF.Empty;
            bool flag1 = false;
            bool flag2 = false;
            // The start angle and point are passed by reference, so SolveEllipseIntersection can
            // shorten the arc for a head. Its result decides whether the head is drawn, and
            // ptAdjOnArc1 receives the point DrawEnd uses.
            if (ds.HasHeadEnd)
                flag1 = ds.SolveEllipseIntersection(false, num9, num10, num9, num10, ref num7, ref num15, ref pt1Y, out ptAdjOnArc1);
            // The same for the tail end, with true selecting the tail and the end angle and point
            // passed by reference.
            if (ds.HasTailEnd)
                flag2 = ds.SolveEllipseIntersection(true, num9, num10, num9, num10, ref num8, ref pt2X, ref pt2Y, out ptAdjOnArc2);
            // Sweep sense of the arc: clockwise unless an odd number of flips mirrors the figure.
            bool flag3 = true;
            // Mirrors every x, including the points returned by the solver, and reverses the sweep
            // so the arc still runs between its mirrored ends.
            if (shape.HorizontalFlip)
            {
                num11 = width - num11;
                num13 = width - num13;
                num15 = width - num15;
                pt2X = width - pt2X;
                ptAdjOnArc1.X = width - ptAdjOnArc1.X;
                ptAdjOnArc2.X = width - ptAdjOnArc2.X;
                flag3 = false;
            }

            // A second mirror toggles the sweep back. Both flips together make a half turn, which
            // keeps the direction clockwise.
            if (shape.VerticalFlip)
            {
                num12 = height - num12;
                num14 = height - num14;
                pt1Y = height - pt1Y;
                pt2Y = height - pt2Y;
                ptAdjOnArc1.Y = height - ptAdjOnArc1.Y;
                ptAdjOnArc2.Y = height - ptAdjOnArc2.Y;
                flag3 = !flag3;
            }

            // The angles are compared after the solver has had a chance to change them. When they
            // meet, no arc is stroked, but heads still are.
            if (num7 < num8)
            {
                using (var p = gcGraphics.CreatePath())
                {
                    p.BeginFigure(new PointF(num15, pt1Y));
                    var l = new ArcSegment
                    {
                        Size = new SizeF(num9, num10),
                        SweepDirection = flag3 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                        Point = new PointF(pt2X, pt2Y),
                        ArcSize = arcSize
                    };
                    p.AddArc(l);
                    // Left open so the arc is not joined back to its start.
                    p.EndFigure(FigureEnd.Open);
                    p.Close();
                    gcGraphics.DrawPath(p, ds.CreatePen());
                }
            }

            // Each head is drawn from the solver's point and the untrimmed end, both already
            // flipped.
            if (flag1)
                ds.DrawEnd(gcGraphics, false, ptAdjOnArc1, new PointF(num11, num12));
            if (!flag2)
                return;
            ds.DrawEnd(gcGraphics, true, ptAdjOnArc2, new PointF(num13, num14));
        }

        /// <summary>
        /// Strokes a three-segment elbow connector: a horizontal leg from one corner to the elbow
        /// column, a vertical leg across the full height, and a horizontal leg to the opposite
        /// corner. Either horizontal leg can be trimmed for an arrowhead.
        /// </summary>
        private static void DrawBentConnector(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            if (ds == null || (fill.HasValue && !fill.Value.IsEmpty))
                return;
            List<int> adjustmentValues = shape.PathIndices;
            // Fraction of the width where the vertical leg sits, 0.5 by default.
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.5f : adjustmentValues[0] / 100000f;
            float width = shape.Width;
            float height = shape.Height;
            float num2;
            float num3;
            float num4;
            // Without a horizontal flip the connector runs from x = 0 to x = width; a flip swaps
            // the two ends.
            if (!shape.HorizontalFlip)
            {
                num2 = 0.0f;
                num3 = width;
                num4 = width * num1;
            }
            else
            {
                num2 = width;
                num3 = 0.0f;
                // The elbow mirrors with the ends. A fraction of 0.25 on width 200 puts it at 50
                // unflipped and at 150 flipped.
                num4 = (1f - num1) * width;
            }

            float num5;
            float num6;
            if (!shape.VerticalFlip)
            {
                num5 = 0.0f;
                num6 = height;
            }
            else
            {
                num5 = height;
                num6 = 0.0f;
            }

            // ptEnd is the start corner and pt1 the end corner; ptSwallow and pt2 are the top and
            // bottom of the vertical leg at x = num4.
            var ptEnd = new PointF(num2, num5);
            var pt1 = new PointF(num3, num6);
            var ptSwallow = new PointF(num4, num5);
            var pt2 = new PointF(num4, num6);
            var ptEnd1 = ptEnd;
            var ptSwallow1 = pt1;
            // Lengths of the two horizontal legs, passed by reference so GetTrimmedPoint can
            // shorten them for a head.
            var fWidth = GeometryUtil.Distance(ptEnd, ptSwallow);
            var fWidth1 = GeometryUtil.Distance(pt1, pt2);
            // The head end is moved along its leg toward the elbow. ptEnd itself stays untouched
            // for DrawEnd.
            if (ds.HasHeadEnd)
                ptEnd1 = ds.GetTrimmedPoint(false, ptSwallow, ptEnd, ref fWidth);
            if (ds.HasTailEnd)
                ptSwallow1 = ds.GetTrimmedPoint(true, pt2, pt1, ref fWidth1);
            Pen p = ds.CreatePen();
            // A leg no longer than 0.1 after trimming is left out. Four points are drawn when both
            // legs remain, three when one remains, and only the vertical leg when neither does;
            // the vertical leg is drawn in every case.
            if (fWidth > 0.100000001490116)
            {
                if (fWidth1 > 0.100000001490116)
                    gcGraphics.DrawLines(new PointF[4]
                    {
                        ptEnd1,
                        ptSwallow,
                        pt2,
                        ptSwallow1
                    }, p);
                else
                    gcGraphics.DrawLines(new PointF[3]
                    {
                        ptEnd1,
                        ptSwallow,
                        pt2
                    }, p);
            }
            else if (fWidth1 > 0.100000001490116)
                gcGraphics.DrawLines(new PointF[3]
                {
                    ptSwallow,
                    pt2,
                    ptSwallow1
                }, p);
            else
                gcGraphics.DrawLine(ptSwallow, pt2, p);

            // Heads are drawn at the untrimmed corners, using the elbow point for the direction of
            // each leg.
            if (ds.HasHeadEnd)
                ds.DrawEnd(gcGraphics, false, ptSwallow, ptEnd);
            if (!ds.HasTailEnd)
                return;
            ds.DrawEnd(gcGraphics, true, pt2, pt1);
        }

        /// <summary>
        /// Strokes two mirrored curly braces, one on each side of the box, built from
        /// quarter-circle arcs of a single radius. The right brace is the left one turned a half
        /// turn.
        /// </summary>
        private static void DrawBracePair(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            // The same guard as the other stroked shapes, written the other way round: draw only
            // with an outline and with no non-empty fill.
            if (ds != null && (!fill.HasValue || fill.Value.IsEmpty))
            {
                List<int> adjustmentValues = shape.PathIndices;
                // Radius fraction of the shorter side, 0.08333 by default.
                float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.08333f : adjustmentValues[0] / 100000f;
                var width = shape.Width;
                var height = shape.Height;
                // Corner radius r. A 40 by 100 box gives 40 × 0.08333 ≈ 3.33.
                float num2 = Math.Min(width, height) * num1;
                // The left brace's bottom and top ends sit at x = 2r, on the bottom and top edges.
                // num7 to num10 copy them so the solver can move them.
                var num3 = num2 * 2f;
                var num4 = height;
                var num5 = num2 * 2f;
                float num6 = 0.0f;
                var num7 = num3;
                var num8 = num4;
                var num9 = num5;
                float num10 = 0.0f;
                var ptEnd = PointF.Empty;
                var ptSwallow = PointF.Empty;
                bool flag1 = false;
                bool flag2 = false;
                // Arrowheads are solved only when the radius is at least 0.1. Below that the brace
                // is a straight line with no heads.
                if (num2 >= 0.100000001490116)
                {
                    if (ds.HasHeadEnd)
                    {
                        // Angle π/2 on the circle centred at (2r, height - r) is its lowest point,
                        // (2r, height), which is the brace's bottom end.
                        var angle1 = (float)Math.PI * 0.5f;
                        flag1 = ds.SolveEllipseIntersection(false, num3, height - num2, num2, num2, ref angle1, ref num7, ref num8, out ptEnd);
                        if (flag1)
                        {
                            // If the solved point reaches or passes the arc's centre row, the head
                            // would reach past the bottom arc, so the trim is undone and no head
                            // is drawn. If only the returned point is at or above that row, the
                            // trimmed end is used in its place.
                            if (num8 <= height - num2)
                            {
                                num7 = num3;
                                num8 = num4;
                                flag1 = false;
                            }
                            else if (ptEnd.Y <= height - num2)
                                ptEnd = new PointF(num7, num8);
                        }
                    }

                    if (ds.HasTailEnd)
                    {
                        // 4.712389 ≈ 3π/2, the top of the circle centred at (2r, r), which is the
                        // brace's top end (2r, 0). The checks below mirror the bottom ones with
                        // the comparisons reversed.
                        var angle1 = 4.712389f;
                        flag2 = ds.SolveEllipseIntersection(true, num5, num2, num2, num2, ref angle1, ref num9, ref num10, out ptSwallow);
                        if (flag2)
                        {
                            if (num10 >= num2)
                            {
                                num9 = num5;
                                num10 = num6;
                                flag2 = false;
                            }
                            else if (ptSwallow.Y >= num2)
                                ptSwallow = new PointF(num9, num10);
                        }
                    }
                }

                // num11 is the x of both straight strokes, and num12 and num13 are where they meet
                // the end arcs. num14 and num15 place the tip at the left edge and half the
                // height, and num16 and num17 are where the strokes meet the tip arcs.
                var num11 = num2;
                var num12 = height - num2;
                var num13 = num2;
                float num14 = 0.0f;
                var num15 = height * 0.5f;
                var num16 = num15 + num2;
                var num17 = num15 - num2;
                bool flag3 = true;
                // An odd number of flips mirrors the y coordinates and reverses the sweeps. Two
                // flips make a half turn, which maps the pair onto itself, so the pair is drawn as
                // is.
                if (shape.HorizontalFlip ^ shape.VerticalFlip)
                {
                    num4 = height - num4;
                    num8 = height - num8;
                    ptEnd.Y = height - ptEnd.Y;
                    num12 = height - num12;
                    num13 = height - num13;
                    num6 = height - num6;
                    num10 = height - num10;
                    ptSwallow.Y = height - ptSwallow.Y;
                    num16 = height - num16;
                    num17 = height - num17;
                    flag3 = false;
                }

                Pen p = ds.CreatePen();
                using (var path = gcGraphics.CreatePath())
                {
                    // With a degenerate radius the brace is a single vertical line at x = r from
                    // bottom to top.
                    if (num2 < 0.100000001490116)
                    {
                        path.BeginFigure(new PointF(num11, num4));
                        path.AddLine(new PointF(num11, num6));
                    }
                    else
                    {
                        // The path is the bottom end arc, a stroke up, two tip arcs turning the
                        // other way, another stroke up, and the top end arc.
                        path.BeginFigure(new PointF(num7, num8));
                        ArcSegment arcSegment = new ArcSegment
                        {
                            Size = new SizeF(num2, num2),
                            SweepDirection = flag3 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                            Point = new PointF(num11, num12)
                        };
                        path.AddArc(arcSegment);
                        path.AddLine(new PointF(num11, num16));
                        // The tip arcs bend opposite to the end arcs, which gives the brace its
                        // point.
                        arcSegment.SweepDirection = flag3 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                        arcSegment.Point = new PointF(num14, num15);
                        path.AddArc(arcSegment);
                        arcSegment.Point = new PointF(num11, num17);
                        path.AddArc(arcSegment);
                        path.AddLine(new PointF(num11, num13));
                        arcSegment.SweepDirection = flag3 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                        arcSegment.Point = new PointF(num9, num10);
                        path.AddArc(arcSegment);
                    }

                    path.EndFigure(FigureEnd.Open);
                    path.Close();
                    gcGraphics.DrawPath(path, p);
                }

                // Heads for the left brace, drawn from the solver's point to the untrimmed end.
                if (flag1)
                    ds.DrawEnd(gcGraphics, false, ptEnd, new PointF(num3, num4));
                if (flag2)
                    ds.DrawEnd(gcGraphics, true, ptSwallow, new PointF(num5, num6));
                // Every coordinate of the left brace is reflected through both axes to make the
                // right brace. A half turn keeps orientation, so flag3 and the arc sweeps are
                // reused unchanged.
                num11 = width - num11;
                num12 = height - num12;
                num13 = height - num13;
                num7 = width - num7;
                ptEnd.X = width - ptEnd.X;
                num3 = width - num3;
                num8 = height - num8;
                ptEnd.Y = height - ptEnd.Y;
                num4 = height - num4;
                num9 = width - num9;
                ptSwallow.X = width - ptSwallow.X;
                num5 = width - num5;
                num10 = height - num10;
                ptSwallow.Y = height - ptSwallow.Y;
                num6 = height - num6;
                num14 = width - num14;
                num15 = height - num15;
                num16 = height - num16;
                num17 = height - num17;
                // Same path recipe as above, applied to the reflected coordinates.
                using (var path = gcGraphics.CreatePath())
                {
                    if (num2 < 0.100000001490116)
                    {
                        path.BeginFigure(new PointF(num11, num4));
                        path.AddLine(new PointF(num11, num6));
                    }
                    else
                    {
                        path.BeginFigure(new PointF(num7, num8));
                        ArcSegment arcSegment = new ArcSegment
                        {
                            Size = new SizeF(num2, num2),
                            SweepDirection = flag3 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                            Point = new PointF(num11, num12)
                        };
                        path.AddArc(arcSegment);
                        path.AddLine(new PointF(num11, num16));
                        arcSegment.SweepDirection = flag3 ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                        arcSegment.Point = new PointF(num14, num15);
                        path.AddArc(arcSegment);
                        arcSegment.Point = new PointF(num11, num17);
                        path.AddArc(arcSegment);
                        path.AddLine(new PointF(num11, num13));
                        arcSegment.SweepDirection = flag3 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                        arcSegment.Point = new PointF(num9, num10);
                        path.AddArc(arcSegment);
                    }

                    path.EndFigure(FigureEnd.Open);
                    path.Close();
                    gcGraphics.DrawPath(path, p);
                }

                // The right brace gets its own heads at the reflected positions.
                if (flag1)
                    ds.DrawEnd(gcGraphics, false, ptEnd, new PointF(num3, num4));
                if (!flag2)
                    return;
                ds.DrawEnd(gcGraphics, true, ptSwallow, new PointF(num5, num6));
            }
        }

        /// <summary>
        /// Strokes two mirrored square brackets with rounded corners, one on the left edge and one
        /// on the right. The right bracket is the left one turned a half turn.
        /// </summary>
        private static void DrawBracketPair(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            if (ds != null && (!fill.HasValue || fill.Value.IsEmpty))
            {
                List<int> adjustmentValues = shape.PathIndices;
                // Corner radius fraction, 0.16667 of the shorter side by default.
                float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.16667f : adjustmentValues[0] / 100000f;
                var width = shape.Width;
                var height = shape.Height;
                // Corner radius r. A 60 by 120 box gives 60 × 0.16667 ≈ 10.
                float num2 = Math.Min(width, height) * num1;
                // The bracket ends sit at x = r on the bottom and top edges, and the corner arcs
                // are centred at (r, height - r) and (r, r).
                float num3 = num2;
                var num4 = height;
                var num5 = num2;
                float num6 = 0.0f;
                var num7 = num3;
                var num8 = num4;
                var num9 = num5;
                float num10 = 0.0f;
                var ptEnd = PointF.Empty;
                var ptSwallow = PointF.Empty;
                bool flag1 = false;
                bool flag2 = false;
                // As in DrawBracePair, a trim that reaches the arc's centre row is undone and its
                // head dropped, and a returned point past that row is replaced by the trimmed end.
                if (num2 >= 0.100000001490116)
                {
                    if (ds.HasHeadEnd)
                    {
                        var angle1 = (float)Math.PI * 0.5f;
                        flag1 = ds.SolveEllipseIntersection(false, num2, height - num2, num2, num2, ref angle1, ref num7, ref num8, out ptEnd);
                        if (flag1)
                        {
                            if (num8 <= height - num2)
                            {
                                num7 = num3;
                                num8 = num4;
                                flag1 = false;
                            }
                            else if (ptEnd.Y <= height - num2)
                                ptEnd = new PointF(num7, num8);
                        }
                    }

                    if (ds.HasTailEnd)
                    {
                        var angle1 = 4.712389f;
                        flag2 = ds.SolveEllipseIntersection(true, num2, num2, num2, num2, ref angle1, ref num9, ref num10, out ptSwallow);
                        if (flag2)
                        {
                            if (num10 >= num2)
                            {
                                num9 = num5;
                                num10 = num6;
                                flag2 = false;
                            }
                            else if (ptSwallow.Y >= num2)
                                ptSwallow = new PointF(num9, num10);
                        }
                    }
                }

                // The vertical stroke runs along the left edge, x = 0, between y = height - r and
                // y = r.
                var num11 = 0.0f;
                var num12 = height - num2;
                var num13 = num2;
                bool flag3 = true;
                // An odd number of flips mirrors y and reverses the sweep. Both flips together
                // leave the pair as drawn.
                if (shape.HorizontalFlip ^ shape.VerticalFlip)
                {
                    num4 = height - num4;
                    num8 = height - num8;
                    ptEnd.Y = height - ptEnd.Y;
                    num12 = height - num12;
                    num13 = height - num13;
                    num6 = height - num6;
                    num10 = height - num10;
                    ptSwallow.Y = height - ptSwallow.Y;
                    flag3 = false;
                }

                Pen p = ds.CreatePen();
                using (var path = gcGraphics.CreatePath())
                {
                    // With a radius below 0.1 the bracket is just the left edge.
                    if (num2 < 0.100000001490116)
                    {
                        path.BeginFigure(new PointF(num11, num4));
                        path.AddLine(new PointF(num11, num6));
                    }
                    else
                    {
                        // The path is the bottom corner arc, the edge stroke, and the top corner
                        // arc, all with the same sweep.
                        path.BeginFigure(new PointF(num7, num8));
                        ArcSegment arcSegment = new ArcSegment
                        {
                            Size = new SizeF(num2, num2),
                            SweepDirection = flag3 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                            Point = new PointF(num11, num12)
                        };
                        path.AddArc(arcSegment);
                        path.AddLine(new PointF(num11, num13));
                        arcSegment.Point = new PointF(num9, num10);
                        path.AddArc(arcSegment);
                    }

                    path.EndFigure(FigureEnd.Open);
                    path.Close();
                    gcGraphics.DrawPath(path, p);
                }

                if (flag1)
                    ds.DrawEnd(gcGraphics, false, ptEnd, new PointF(num3, num4));
                if (flag2)
                    ds.DrawEnd(gcGraphics, true, ptSwallow, new PointF(num5, num6));
                // Reflecting through both axes moves the bracket to the right edge and turns it.
                // The sweep stays the same.
                num11 = width - num11;
                num12 = height - num12;
                num13 = height - num13;
                num7 = width - num7;
                ptEnd.X = width - ptEnd.X;
                num3 = width - num3;
                num8 = height - num8;
                ptEnd.Y = height - ptEnd.Y;
                num4 = height - num4;
                num9 = width - num9;
                ptSwallow.X = width - ptSwallow.X;
                num5 = width - num5;
                num10 = height - num10;
                ptSwallow.Y = height - ptSwallow.Y;
                num6 = height - num6;
                using (var path = gcGraphics.CreatePath())
                {
                    if (num2 < 0.100000001490116)
                    {
                        path.BeginFigure(new PointF(num11, num4));
                        path.AddLine(new PointF(num11, num6));
                    }
                    else
                    {
                        path.BeginFigure(new PointF(num7, num8));
                        ArcSegment arcSegment = new ArcSegment
                        {
                            Size = new SizeF(num2, num2),
                            SweepDirection = flag3 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                            Point = new PointF(num11, num12)
                        };
                        path.AddArc(arcSegment);
                        path.AddLine(new PointF(num11, num13));
                        arcSegment.Point = new PointF(num9, num10);
                        path.AddArc(arcSegment);
                    }

                    path.EndFigure(FigureEnd.Open);
                    path.Close();
                    gcGraphics.DrawPath(path, p);
                }

                // Heads for the right bracket at the reflected positions.
                if (flag1)
                    ds.DrawEnd(gcGraphics, false, ptEnd, new PointF(num3, num4));
                if (!flag2)
                    return;
                ds.DrawEnd(gcGraphics, true, ptSwallow, new PointF(num5, num6));
            }
        }

        /// <summary>
        /// Strokes an S-shaped connector from the top-left to the bottom-right corner. It is made
        /// of two cubic Béziers meeting at the middle of a column set by the first PathIndices
        /// value.
        /// </summary>
        private static void DrawCurvedConnector(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            if (ds == null || (fill.HasValue && !fill.Value.IsEmpty))
                return;
            List<int> adjustmentValues = shape.PathIndices;
            // Column fraction of the width, 0.5 by default.
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.5f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            float num2 = width * num1;
            var num3 = height * 0.5f;
            // Example, width 200, height 100, fraction 0.5: (0,0), (50,0), (100,25), (100,50),
            // (100,75), (150,100), (200,100). Point 3 is shared by both curves.
            var ptsCorners = new PointF[7]
            {
                new PointF(0.0f, 0.0f),
                new PointF(num2 * 0.5f, 0.0f),
                new PointF(num2, num3 * 0.5f),
                new PointF(num2, num3),
                new PointF(num2, num3 * 1.5f),
                new PointF((width + num2) * 0.5f, height),
                new PointF(width, height)
            };
            // Flips are applied to the points before any trimming, so the solver works on the
            // final geometry.
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            // The ends are saved before trimming because DrawEnd needs the real tips.
            var pt1A = ptsCorners[0];
            var pt1B = ptsCorners[6];
            PointF ptAdjOnCurve1 = PointF.Empty;
            PointF ptAdjOnCurve2 = PointF.Empty;
            bool echo1Drawn = false;
            bool echo2Drawn = false;
            // SolveBezierIntersection receives the first curve's four points by reference, so it
            // can replace them with a shortened curve. The path below uses whatever it leaves.
            if (ds.HasHeadEnd)
                echo1Drawn = ds.SolveBezierIntersection(false, ref ptsCorners[0], ref ptsCorners[1], ref ptsCorners[2], ref ptsCorners[3], out ptAdjOnCurve1);
            // The tail trims the second curve from its far end. ptsCorners[3] is passed by
            // reference to both calls.
            if (ds.HasTailEnd)
                echo2Drawn = ds.SolveBezierIntersection(true, ref ptsCorners[3], ref ptsCorners[4], ref ptsCorners[5], ref ptsCorners[6], out ptAdjOnCurve2);
            using (var path = gcGraphics.CreatePath())
            {
                path.BeginFigure(ptsCorners[0]);
                path.AddBezier(ptsCorners[1], ptsCorners[2], ptsCorners[3]);
                path.AddBezier(ptsCorners[4], ptsCorners[5], ptsCorners[6]);
                path.EndFigure(FigureEnd.Open);
                path.Close();
                gcGraphics.DrawPath(path, ds.CreatePen());
            }

            // Heads go from the solver's point to the saved, untrimmed end.
            if (echo1Drawn)
                ds.DrawEnd(gcGraphics, false, ptAdjOnCurve1, pt1A);
            if (!echo2Drawn)
                return;
            ds.DrawEnd(gcGraphics, true, ptAdjOnCurve2, pt1B);
        }

        /// <summary>
        /// Strokes a single curly brace that opens to the right. Its tip is on the left edge at a
        /// height set by the second PathIndices value. It is drawn as four cubic Béziers joined by
        /// two straight strokes.
        /// </summary>
        private static void DrawLeftBrace(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            if (ds == null || (fill.HasValue && !fill.Value.IsEmpty))
                return;
            // Defaults are a radius fraction of 0.08333 and a tip at half the height. Both
            // PathIndices values are needed to override either one.
            float num1 = 0.08333f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            // num3 is the x of the straight strokes (half the width) and num4 is a quarter of the
            // width, used for control points.
            var num3 = width * 0.5f;
            var num4 = num3 * 0.5f;
            var height = shape.Height;
            // y of the tip.
            var num5 = height * num2;
            // Curve radius: the smaller of half the shorter section beside the tip and the usual
            // fraction of the shorter side. For a 20 by 100 box with defaults this is min(25,
            // 1.67) = 1.67; a tip at 0.1 of the height would cap it at 5.
            var num6 = Math.Min(Math.Min(num5, height - num5) * 0.5f, Math.Min(width, height) * num1);
            // Control points sit half a radius along, so each curve makes a rounded quarter turn.
            var num7 = num6 * 0.5f;
            // Starts at the bottom-right end, curves to the stroke, strokes up to the tip curve,
            // makes two curves meeting at the tip (0, num5), strokes up again, and curves to the
            // top-right end.
            var ptsCorners = new PointF[15]
            {
                new PointF(width, height),
                new PointF(width - num4, height),
                new PointF(num3, height - num7),
                new PointF(num3, height - num6),
                new PointF(num3, num5 + num6),
                new PointF(num3, num5 + num7),
                new PointF(num4, num5),
                new PointF(0.0f, num5),
                new PointF(num4, num5),
                new PointF(num3, num5 - num7),
                new PointF(num3, num5 - num6),
                new PointF(num3, num6),
                new PointF(num3, num7),
                new PointF(width - num4, 0.0f),
                new PointF(width, 0.0f)
            };
            // Flips act on the point array before trimming, so heads follow the mirrored ends.
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            // The true ends are saved for DrawEnd before the solver can move them.
            var pt1A = ptsCorners[0];
            var pt1B = ptsCorners[14];
            PointF ptAdjOnCurve1 = PointF.Empty;
            PointF ptAdjOnCurve2 = PointF.Empty;
            bool flag1 = false;
            bool flag2 = false;
            // The head trims the first curve (points 0 to 3) and the tail trims the last one
            // (points 11 to 14), both in place.
            if (ds.HasHeadEnd)
                flag1 = ds.SolveBezierIntersection(false, ref ptsCorners[0], ref ptsCorners[1], ref ptsCorners[2], ref ptsCorners[3], out ptAdjOnCurve1);
            if (ds.HasTailEnd)
                flag2 = ds.SolveBezierIntersection(true, ref ptsCorners[11], ref ptsCorners[12], ref ptsCorners[13], ref ptsCorners[14], out ptAdjOnCurve2);
            using (var path = gcGraphics.CreatePath())
            {
                path.BeginFigure(ptsCorners[0]);
                path.AddBezier(ptsCorners[1], ptsCorners[2], ptsCorners[3]);
                path.AddLine(ptsCorners[4]);
                path.AddBezier(ptsCorners[5], ptsCorners[6], ptsCorners[7]);
                path.AddBezier(ptsCorners[8], ptsCorners[9], ptsCorners[10]);
                path.AddLine(ptsCorners[11]);
                path.AddBezier(ptsCorners[12], ptsCorners[13], ptsCorners[14]);
                path.EndFigure(FigureEnd.Open);
                path.Close();
                gcGraphics.DrawPath(path, ds.CreatePen());
            }

            if (flag1)
                ds.DrawEnd(gcGraphics, false, ptAdjOnCurve1, pt1A);
            if (!flag2)
                return;
            ds.DrawEnd(gcGraphics, true, ptAdjOnCurve2, pt1B);
        }

        /// <summary>
        /// Strokes one square bracket that opens to the right: a curved bottom corner, a straight
        /// stroke along the left edge, and a curved top corner.
        /// </summary>
        private static void DrawLeftBracket(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            if (ds == null || (fill.HasValue && !fill.Value.IsEmpty))
                return;
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.08333f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            // Vertical extent of each corner curve, 0.08333 of the shorter side by default.
            float num2 = Math.Min(width, height) * num1;
            // Each corner curve starts at a right-hand end, pulls toward the middle of the width,
            // and meets the left edge r from the end. For a 100 by 60 box, r = 5, so the bottom
            // curve runs from (100,60) to (0,55).
            var ptsCorners = new PointF[8]
            {
                new PointF(width, height),
                new PointF(width * 0.5f, height),
                new PointF(0.0f, height - num2 * 0.5f),
                new PointF(0.0f, height - num2),
                new PointF(0.0f, num2),
                new PointF(0.0f, num2 * 0.5f),
                new PointF(width * 0.5f, 0.0f),
                new PointF(width, 0.0f)
            };
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            var pt1A = ptsCorners[0];
            var pt1B = ptsCorners[7];
            PointF ptAdjOnCurve1 = PointF.Empty;
            PointF ptAdjOnCurve2 = PointF.Empty;
            bool echo1Drawn = false;
            bool echo2Drawn = false;
            // The head trims the bottom curve and the tail the top curve, each through its four
            // points by reference.
            if (ds.HasHeadEnd)
                echo1Drawn = ds.SolveBezierIntersection(false, ref ptsCorners[0], ref ptsCorners[1], ref ptsCorners[2], ref ptsCorners[3], out ptAdjOnCurve1);
            if (ds.HasTailEnd)
                echo2Drawn = ds.SolveBezierIntersection(true, ref ptsCorners[4], ref ptsCorners[5], ref ptsCorners[6], ref ptsCorners[7], out ptAdjOnCurve2);
            using (var path = gcGraphics.CreatePath())
            {
                path.BeginFigure(ptsCorners[0]);
                path.AddBezier(ptsCorners[1], ptsCorners[2], ptsCorners[3]);
                path.AddLine(ptsCorners[4]);
                path.AddBezier(ptsCorners[5], ptsCorners[6], ptsCorners[7]);
                path.EndFigure(FigureEnd.Open);
                path.Close();
                gcGraphics.DrawPath(path, ds.CreatePen());
            }

            if (echo1Drawn)
                ds.DrawEnd(gcGraphics, false, ptAdjOnCurve1, pt1A);
            if (!echo2Drawn)
                return;
            ds.DrawEnd(gcGraphics, true, ptAdjOnCurve2, pt1B);
        }

        /// <summary>
        /// Strokes a straight line between opposite corners of the box, with the corners chosen by
        /// the flips, shortened for arrowheads.
        /// </summary>
        private static void DrawLine(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            if (ds == null || (fill.HasValue && !fill.Value.IsEmpty))
                return;
            var width = shape.Width;
            var height = shape.Height;
            // Unflipped, the line runs from top-left to bottom-right. A horizontal flip swaps the
            // x ends and a vertical flip swaps the y ends, giving the other diagonal or the
            // reversed one.
            float fromX;
            float toX;
            if (!shape.HorizontalFlip)
            {
                fromX = 0.0f;
                toX = width;
            }
            else
            {
                fromX = width;
                toX = 0.0f;
            }

            float fromY;
            float toY;
            if (!shape.VerticalFlip)
            {
                fromY = 0.0f;
                toY = height;
            }
            else
            {
                fromY = height;
                toY = 0.0f;
            }

            var ptEnd = new PointF(fromX, fromY);
            var ptSwallow = new PointF(toX, toY);
            var ptEnd1 = ptEnd;
            var ptSwallow1 = ptSwallow;
            // Line length, shared by both trims through ref so each can shorten what remains.
            var num1 = GeometryUtil.Distance(ptEnd, ptSwallow);
            // The head end moves toward the far end, while ptEnd keeps the true corner.
            if (ds.HasHeadEnd)
                ptEnd1 = ds.GetTrimmedPoint(false, ptSwallow, ptEnd, ref num1);
            if (ds.HasTailEnd)
                ptSwallow1 = ds.GetTrimmedPoint(true, ptEnd, ptSwallow, ref num1);
            // If 0.1 or less remains after both trims, only the heads are drawn.
            if (num1 > 0.100000001490116)
                gcGraphics.DrawLine(ptEnd1, ptSwallow1, ds.CreatePen());
            // Heads are placed at the untrimmed corners, each pointing along the line from the
            // other end.
            if (ds.HasHeadEnd)
                ds.DrawEnd(gcGraphics, false, ptSwallow, ptEnd);
            if (!ds.HasTailEnd)
                return;
            ds.DrawEnd(gcGraphics, true, ptEnd, ptSwallow);
        }

        /// <summary>
        /// Same construction as DrawLeftBrace with x mirrored. It starts at the top-left end and
        /// puts the tip on the right edge at the height from the second PathIndices value.
        /// </summary>
        private static void DrawRightBrace(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            if (ds == null || (fill.HasValue && !fill.Value.IsEmpty))
                return;
            float num1 = 0.08333f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var num3 = width * 0.5f;
            var num4 = num3 * 0.5f;
            var height = shape.Height;
            var num5 = height * num2;
            // Uses the same radius rule as DrawLeftBrace: capped by half the shorter section
            // beside the tip.
            var num6 = Math.Min(Math.Min(num5, height - num5) * 0.5f, Math.Min(width, height) * num1);
            var num7 = num6 * 0.5f;
            // Points run from the top-left end down to the bottom-left end, and the tip is at
            // (width, num5).
            var ptsCorners = new PointF[15]
            {
                new PointF(0.0f, 0.0f),
                new PointF(num4, 0.0f),
                new PointF(num3, num7),
                new PointF(num3, num6),
                new PointF(num3, num5 - num6),
                new PointF(num3, num5 - num7),
                new PointF(width - num4, num5),
                new PointF(width, num5),
                new PointF(width - num4, num5),
                new PointF(num3, num5 + num7),
                new PointF(num3, num5 + num6),
                new PointF(num3, height - num6),
                new PointF(num3, height - num7),
                new PointF(num4, height),
                new PointF(0.0f, height)
            };
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            var pt1A = ptsCorners[0];
            var pt1B = ptsCorners[14];
            PointF ptAdjOnCurve1 = PointF.Empty;
            PointF ptAdjOnCurve2 = PointF.Empty;
            bool echo1Drawn = false;
            bool echo2Drawn = false;
            if (ds.HasHeadEnd)
                echo1Drawn = ds.SolveBezierIntersection(false, ref ptsCorners[0], ref ptsCorners[1], ref ptsCorners[2], ref ptsCorners[3], out ptAdjOnCurve1);
            // The tail trims the last curve, points 11 to 14.
            if (ds.HasTailEnd)
                echo2Drawn = ds.SolveBezierIntersection(true, ref ptsCorners[11], ref ptsCorners[12], ref ptsCorners[13], ref ptsCorners[14], out ptAdjOnCurve2);
            using (var path = gcGraphics.CreatePath())
            {
                path.BeginFigure(ptsCorners[0]);
                path.AddBezier(ptsCorners[1], ptsCorners[2], ptsCorners[3]);
                path.AddLine(ptsCorners[4]);
                path.AddBezier(ptsCorners[5], ptsCorners[6], ptsCorners[7]);
                path.AddBezier(ptsCorners[8], ptsCorners[9], ptsCorners[10]);
                path.AddLine(ptsCorners[11]);
                path.AddBezier(ptsCorners[12], ptsCorners[13], ptsCorners[14]);
                path.EndFigure(FigureEnd.Open);
                path.Close();
                gcGraphics.DrawPath(path, ds.CreatePen());
            }

            if (echo1Drawn)
                ds.DrawEnd(gcGraphics, false, ptAdjOnCurve1, pt1A);
            if (!echo2Drawn)
                return;
            ds.DrawEnd(gcGraphics, true, ptAdjOnCurve2, pt1B);
        }

        /// <summary>
        /// Mirror of DrawLeftBracket: the corners are on the right edge and the ends on the left,
        /// drawn from the top end down.
        /// </summary>
        private static void DrawRightBracket(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var ds = shape.Outline4;
            if (ds == null || (fill.HasValue && !fill.Value.IsEmpty))
                return;
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.08333f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            float num2 = Math.Min(width, height) * num1;
            // The corner curves meet the right edge r below the top and r above the bottom.
            var ptsCorners = new PointF[8]
            {
                new PointF(0.0f, 0.0f),
                new PointF(width * 0.5f, 0.0f),
                new PointF(width, num2 * 0.5f),
                new PointF(width, num2),
                new PointF(width, height - num2),
                new PointF(width, height - num2 * 0.5f),
                new PointF(width * 0.5f, height),
                new PointF(0.0f, height)
            };
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            var pt1A = ptsCorners[0];
            var pt1B = ptsCorners[7];
            PointF ptAdjOnCurve1 = PointF.Empty;
            PointF ptAdjOnCurve2 = PointF.Empty;
            bool echo1Drawn = false;
            bool echo2Drawn = false;
            if (ds.HasHeadEnd)
                echo1Drawn = ds.SolveBezierIntersection(false, ref ptsCorners[0], ref ptsCorners[1], ref ptsCorners[2], ref ptsCorners[3], out ptAdjOnCurve1);
            if (ds.HasTailEnd)
                echo2Drawn = ds.SolveBezierIntersection(true, ref ptsCorners[4], ref ptsCorners[5], ref ptsCorners[6], ref ptsCorners[7], out ptAdjOnCurve2);
            using (var path = gcGraphics.CreatePath())
            {
                path.BeginFigure(ptsCorners[0]);
                path.AddBezier(ptsCorners[1], ptsCorners[2], ptsCorners[3]);
                path.AddLine(ptsCorners[4]);
                path.AddBezier(ptsCorners[5], ptsCorners[6], ptsCorners[7]);
                path.EndFigure(FigureEnd.Open);
                path.Close();
                gcGraphics.DrawPath(path, ds.CreatePen());
            }

            if (echo1Drawn)
                ds.DrawEnd(gcGraphics, false, ptAdjOnCurve1, pt1A);
            if (!echo2Drawn)
                return;
            ds.DrawEnd(gcGraphics, true, ptAdjOnCurve2, pt1B);
        }

        /// <summary>
        /// Fills a band between two concentric ellipses over an angle range. The path is the outer
        /// arc, a line inward, and the inner arc back, then closed.
        /// </summary>
        private static void DrawBlockArc(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // Defaults are angles 108 and 0 and a band thickness of 0.25 of the shorter side. All
            // three PathIndices values are needed to override.
            float angle1 = 108f;
            float angle2 = 0.0f;
            float distance = 0.25f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 3)
            {
                angle1 = adjustmentValues[0] / 100000f;
                angle2 = adjustmentValues[1] / 100000f;
                distance = adjustmentValues[2] / 100000f;
            }

            // Same angle handling as DrawArc. The defaults give a start of 108000 and an end of 0,
            // which wraps to 216000; the span of 108000 still counts as small.
            var num1 = angle1 * 1000f;
            var num2 = angle2 * 1000f;
            int num3 = num1 < 0.0f ? (int)(num1 - 0.5f) : (int)(num1 + 0.5f);
            int num4 = num2 < 0.0f ? (int)(num2 - 0.5f) : (int)(num2 + 0.5f);
            int num5 = num3 % 216000;
            int num6 = num4 % 216000;
            if (num6 < num5)
                num6 += 216000;
            ArcSize arcSize = num6 - num5 <= 108000 ? ArcSize.Small : ArcSize.Large;
            // 108000 × 2.908882E-05 ≈ π and 216000 ≈ 2π.
            var num7 = num5 * 2.908882E-05f;
            var num8 = num6 * 2.908882E-05f;
            var cosAng = (float)Math.Cos(num7);
            var sinAng = (float)Math.Sin(num7);
            var cosAng1 = (float)Math.Cos(num8);
            var sinAng1 = (float)Math.Sin(num8);
            var width = shape.Width;
            var height = shape.Height;
            var num9 = width * 0.5f;
            var num10 = height * 0.5f;
            var num11 = num9 * cosAng + num9;
            var num12 = num10 * sinAng + num10;
            var num13 = num9 * cosAng1 + num9;
            var num14 = num10 * sinAng1 + num10;
            // Band thickness. The inner ellipse shares the centre and has its radii reduced by
            // this amount.
            var num15 = Math.Min(width, height) * distance;
            // Inner radii. For a 100 by 100 box with defaults: thickness 25, inner radii 25, outer
            // endpoints (0,50) and (100,50), inner endpoints (25,50) and (75,50).
            var num16 = num9 - num15;
            var num17 = num10 - num15;
            var num18 = num16 * cosAng + num9;
            var num19 = num17 * sinAng + num10;
            var num20 = num16 * cosAng1 + num9;
            var num21 = num17 * sinAng1 + num10;
            // Sweep sense, reversed by each flip as in DrawArc.
            bool flag = true;
            if (shape.HorizontalFlip)
            {
                num11 = width - num11;
                num13 = width - num13;
                num18 = width - num18;
                num20 = width - num20;
                flag = false;
            }

            // A vertical flip mirrors all four y values.
            if (shape.VerticalFlip)
            {
                num12 = height - num12;
                num14 = height - num14;
                num19 = height - num19;
                num21 = height - num21;
                flag = !flag;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num11, num12));
                var l = new ArcSegment
                {
                    Size = new SizeF(num9, num10),
                    SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                    Point = new PointF(num13, num14),
                    ArcSize = arcSize
                };
                gpath.AddArc(l);
                // Straight edge from the outer end to the inner end at the same angle.
                gpath.AddLine(new PointF(num20, num21));
                // The same segment object is reused with new radii, the opposite sweep and the
                // inner start point as target, so the inner arc runs back. ArcSize stays as set
                // for the outer arc.
                l.Size = new SizeF(num16, num17);
                l.SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                l.Point = new PointF(num18, num19);
                gpath.AddArc(l);
                // Closing adds the edge from the inner start back to the outer start.
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                // Handed to the fragment to paint rather than stroked here.
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills the region cut from the box's ellipse by a straight chord between two angles: one
        /// arc, then the closing edge.
        /// </summary>
        private static void DrawChord(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // Defaults 27 and 162 become 27000 and 162000, a span of 135000, so the large arc is
            // taken; in radians they are about 0.785 and 4.712. For a 100 by 100 box that runs
            // from about (85.4, 85.4) to (50, 0).
            float angle1 = 27f;
            float angle2 = 162f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                angle1 = adjustmentValues[0] / 100000f;
                angle2 = adjustmentValues[1] / 100000f;
            }

            var num1 = angle1 * 1000f;
            var num2 = angle2 * 1000f;
            int num3 = num1 < 0.0f ? (int)(num1 - 0.5f) : (int)(num1 + 0.5f);
            int num4 = num2 < 0.0f ? (int)(num2 - 0.5f) : (int)(num2 + 0.5f);
            int num5 = num3 % 216000;
            int num6 = num4 % 216000;
            if (num6 < num5)
                num6 += 216000;
            ArcSize arcSize = num6 - num5 <= 108000 ? ArcSize.Small : ArcSize.Large;
            var num7 = num5 * 2.908882E-05f;
            var num8 = num6 * 2.908882E-05f;
            var cosAng = (float)Math.Cos(num7);
            var sinAng = (float)Math.Sin(num7);
            var cosAng1 = (float)Math.Cos(num8);
            var sinAng1 = (float)Math.Sin(num8);
            var width = shape.Width;
            var height = shape.Height;
            var num9 = width * 0.5f;
            var num10 = height * 0.5f;
            // Both ends lie on the ellipse that fills the box.
            var num11 = num9 * cosAng + num9;
            var num12 = num10 * sinAng + num10;
            var num13 = num9 * cosAng1 + num9;
            var num14 = num10 * sinAng1 + num10;
            // Flips mirror the ends and reverse the sweep, as in DrawArc.
            bool flag = true;
            if (shape.HorizontalFlip)
            {
                num11 = width - num11;
                num13 = width - num13;
                flag = false;
            }

            if (shape.VerticalFlip)
            {
                num12 = height - num12;
                num14 = height - num14;
                flag = !flag;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num11, num12));
                var l = new ArcSegment
                {
                    Size = new SizeF(num9, num10),
                    SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                    Point = new PointF(num13, num14),
                    ArcSize = arcSize
                };
                gpath.AddArc(l);
                // Closing the figure draws the chord.
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills the cloud outline from CloudPoints, scaled to the box and flipped. It then strokes
        /// the inner detail curves when the call carries no fill colour.
        /// </summary>
        private static void DrawCloud(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var width1 = shape.Width;
            var height = shape.Height;
            // Per-unit scale: each table x is multiplied by width/576 and each table y by
            // height/432.
            var width2 = width1 * 0.0017361111f;
            var height1 = height * 0.0023148148f;
            // ScalePoints returns a new array, so the flips below never touch CloudPoints.
            var ptsCorners = ScalePoints(CloudPoints, width2, height1);
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, shape.Width);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, shape.Height);
            using (var gpath = gcGraphics.CreatePath())
            {
                // The outline is 21 curves using points 1 to 63 in threes, ending at the start
                // coordinates.
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddBezier(ptsCorners[1], ptsCorners[2], ptsCorners[3]);
                gpath.AddBezier(ptsCorners[4], ptsCorners[5], ptsCorners[6]);
                gpath.AddBezier(ptsCorners[7], ptsCorners[8], ptsCorners[9]);
                gpath.AddBezier(ptsCorners[10], ptsCorners[11], ptsCorners[12]);
                gpath.AddBezier(ptsCorners[13], ptsCorners[14], ptsCorners[15]);
                gpath.AddBezier(ptsCorners[16], ptsCorners[17], ptsCorners[18]);
                gpath.AddBezier(ptsCorners[19], ptsCorners[20], ptsCorners[21]);
                gpath.AddBezier(ptsCorners[22], ptsCorners[23], ptsCorners[24]);
                gpath.AddBezier(ptsCorners[25], ptsCorners[26], ptsCorners[27]);
                gpath.AddBezier(ptsCorners[28], ptsCorners[29], ptsCorners[30]);
                gpath.AddBezier(ptsCorners[31], ptsCorners[32], ptsCorners[33]);
                gpath.AddBezier(ptsCorners[34], ptsCorners[35], ptsCorners[36]);
                gpath.AddBezier(ptsCorners[37], ptsCorners[38], ptsCorners[39]);
                gpath.AddBezier(ptsCorners[40], ptsCorners[41], ptsCorners[42]);
                gpath.AddBezier(ptsCorners[43], ptsCorners[44], ptsCorners[45]);
                gpath.AddBezier(ptsCorners[46], ptsCorners[47], ptsCorners[48]);
                gpath.AddBezier(ptsCorners[49], ptsCorners[50], ptsCorners[51]);
                gpath.AddBezier(ptsCorners[52], ptsCorners[53], ptsCorners[54]);
                gpath.AddBezier(ptsCorners[55], ptsCorners[56], ptsCorners[57]);
                gpath.AddBezier(ptsCorners[58], ptsCorners[59], ptsCorners[60]);
                gpath.AddBezier(ptsCorners[61], ptsCorners[62], ptsCorners[63]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                // The outline is painted through the fragment with the given fill.
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }

            // The detail curves are stroked only on a call whose fill is null or empty, and only
            // when there is an outline.
            if (fill.HasValue && !fill.Value.IsEmpty)
                return;
            var outline = shape.Outline4;
            if (outline == null)
                return;
            Pen p = outline.CreatePen();
            // Eleven open four-point curves start at 64, 68 and so on up to 104. Index 104 + 3 =
            // 107 is the last table entry.
            DrawBezierSegment(gcGraphics, ptsCorners, 64, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 68, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 72, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 76, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 80, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 84, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 88, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 92, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 96, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 100, p);
            DrawBezierSegment(gcGraphics, ptsCorners, 104, p);
        }

        /// <summary>
        /// Draws the cloud, then passes the same arguments to the shape's Content.Draw.
        /// </summary>
        private static void DrawCloudCallout(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            DrawCloud(gcGraphics, shape, fragment, fill);
            shape.Content.Draw(gcGraphics, shape, fragment, fill);
        }

        /// <summary>
        /// Fills an L shape: a vertical bar on the left and a horizontal bar along the bottom.
        /// </summary>
        private static void DrawCorner(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // num1 sets the bottom bar's thickness and num2 the left bar's width, both as
            // fractions of the shorter side, 0.5 by default.
            float num1 = 0.5f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num3 = Math.Min(width, height);
            var num4 = num3 * num1;
            var num5 = num3 * num2;
            // Walks from the top-left across the left bar's top, down its inner edge, across the
            // bottom bar's top to the right edge, down, and back along the bottom. For a 100 by
            // 100 box with defaults, both bars are 50.
            var ptsCorners = new PointF[6]
            {
                new PointF(0.0f, 0.0f),
                new PointF(num5, 0.0f),
                new PointF(num5, height - num4),
                new PointF(width, height - num4),
                new PointF(width, height),
                new PointF(0.0f, height)
            };
            // Flips move the L to another corner.
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a curved arrow that arcs over the box and points down at its right side, using two
        /// paths. A back band is shaded through PaintPath with ColorTint.d, then the arrow body
        /// with its head goes through PaintShape.
        /// </summary>
        private static void DrawCurvedDownArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // Three fractions of the shorter side: band thickness, head width and head length,
            // with defaults 0.25, 0.5 and 0.25.
            float num1 = 0.25f;
            float num2 = 0.5f;
            float num3 = 0.25f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 3)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
                num3 = adjustmentValues[2] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num4 = Math.Min(width, height);
            var num5 = num4 * num1;
            var num6 = num4 * num2;
            var num7 = num4 * num3;
            // How far the head sticks out on each side of the band: (head width - band) / 2.
            var num8 = (num6 - num5) * 0.5f;
            // The vertical radius of the arcs is the full height.
            var num9 = height;
            // Horizontal radius, chosen so two bands and one overhang fit the width: (width - band
            // - overhang) / 2.
            var num10 = (width - num5 - num8) * 0.5f;
            // Angle at which the outer arc is num7 above the bottom edge, where the head begins.
            // num7 / height must be within -1 to 1; a larger ratio gives NaN.
            double num11 = Math.Asin(num7 / num9);
            var num12 = height;
            var num13 = height - num7;
            var num14 = 0.0f;
            var num15 = 0.0f;
            // num16 and num18 are the lower and upper inner ends of the back band, num17 is the
            // top of the outer arc, and num19 is the tip's x.
            var num16 = num5;
            var num17 = num5 + num10;
            var num18 = num17 - num5;
            var num19 = width - num6 * 0.5f;
            // x where the outer arc reaches the head base: num17 + num10 × cos(num11). For 200 by
            // 100 with defaults: band 25, head 50 wide and 25 long, overhang 12.5, radius 81.25,
            // num17 = 106.25, num11 ≈ 0.253, num20 ≈ 184.9, num21 ≈ 159.9, num22 ≈ 147.4, num23 ≈
            // 197.4, tip x 175.
            var num20 = (float)Math.Cos(num11) * num10 + num17;
            var num21 = num20 - num5;
            var num22 = num21 - num8;
            var num23 = num20 + num8;
            // Sweep sense. A horizontal flip reverses it and mirrors every x; a vertical flip
            // reverses it again and mirrors the three y values.
            bool flag = true;
            if (shape.HorizontalFlip)
            {
                num15 = width - num15;
                num16 = width - num16;
                num18 = width - num18;
                num17 = width - num17;
                num22 = width - num22;
                num21 = width - num21;
                num19 = width - num19;
                num20 = width - num20;
                num23 = width - num23;
                flag = false;
            }

            if (shape.VerticalFlip)
            {
                num12 = height - num12;
                num13 = height - num13;
                num14 = height - num14;
                flag = !flag;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                // Back band: from the top of the outer arc down to (num5, bottom edge), along the
                // bottom to x = 0, then an arc back up to (num18, 0).
                gpath.BeginFigure(new PointF(num17, num14));
                var l = new ArcSegment
                {
                    Size = new SizeF(num10, num9),
                    SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise,
                    Point = new PointF(num16, num12),
                    ArcSize = ArcSize.Small
                };
                gpath.AddArc(l);
                gpath.AddLine(new PointF(num15, num12));
                l.SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                l.Point = new PointF(num18, num14);
                gpath.AddArc(l);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                // The band goes through PaintPath with ColorTint.d and true, not through
                // PaintShape.
                fragment.PaintPath(gcGraphics, shape, gpath, ColorTint.d, true, fill);
            }

            // Arrow body: the outer arc to the head base, out to one barb, the tip, the other
            // barb, the inner side of the base, then the inner arc back to the top.
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num17, num14));
                var l = new ArcSegment
                {
                    Size = new SizeF(num10, num9),
                    SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                    Point = new PointF(num20, num13),
                    ArcSize = ArcSize.Small
                };
                gpath.AddArc(l);
                gpath.AddLine(new PointF(num23, num13));
                gpath.AddLine(new PointF(num19, num12));
                gpath.AddLine(new PointF(num22, num13));
                gpath.AddLine(new PointF(num21, num13));
                l.SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                l.Point = new PointF(num18, num14);
                gpath.AddArc(l);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                // The body is painted after the band.
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// The curved down arrow turned to point left. The arcs span the width and the head sits on
        /// the left edge near the bottom. Here the arrow body is painted first and the back band
        /// after it.
        /// </summary>
        private static void DrawCurvedLeftArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.25f;
            float num2 = 0.5f;
            float num3 = 0.25f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 3)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
                num3 = adjustmentValues[2] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num4 = Math.Min(width, height);
            var num5 = num4 * num1;
            var num6 = num4 * num2;
            var num7 = num4 * num3;
            var num8 = (num6 - num5) * 0.5f;
            // The horizontal radius is the full width, and the vertical radius fits two bands and
            // one overhang into the height.
            var num9 = width;
            var num10 = (height - num5 - num8) * 0.5f;
            // Uses Acos where the down arrow uses Asin, because the roles of x and y are swapped.
            // num7 / width must be within -1 to 1.
            double num11 = Math.Acos(num7 / num9);
            var num12 = 0.0f;
            var num13 = num7;
            var num14 = width;
            var num15 = 0.0f;
            var num16 = num5;
            var num17 = num5 + num10;
            var num18 = num17 - num5;
            var num19 = height - num6 * 0.5f;
            // y where the outer arc reaches the head base at x = num7. For 100 wide by 200 high
            // with defaults: radius 81.25, num17 = 106.25, num11 ≈ 1.318, num20 ≈ 184.9.
            var num20 = (float)Math.Sin(num11) * num10 + num17;
            var num21 = num20 - num5;
            var num22 = num21 - num8;
            var num23 = num20 + num8;
            bool flag = true;
            // A horizontal flip mirrors the three x values and a vertical flip mirrors the y
            // values; each one reverses the sweep.
            if (shape.HorizontalFlip)
            {
                num12 = width - num12;
                num13 = width - num13;
                num14 = width - num14;
                flag = false;
            }

            if (shape.VerticalFlip)
            {
                num15 = height - num15;
                num16 = height - num16;
                num18 = height - num18;
                num17 = height - num17;
                num22 = height - num22;
                num21 = height - num21;
                num19 = height - num19;
                num20 = height - num20;
                num23 = height - num23;
                flag = !flag;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                // Body: the outer arc from the right edge to the head base, the barbs and tip on
                // the left, then the inner arc back to the right edge.
                gpath.BeginFigure(new PointF(num14, num17));
                var l = new ArcSegment
                {
                    Size = new SizeF(num9, num10),
                    SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                    Point = new PointF(num13, num20),
                    ArcSize = ArcSize.Small
                };
                gpath.AddArc(l);
                gpath.AddLine(new PointF(num13, num23));
                gpath.AddLine(new PointF(num12, num19));
                gpath.AddLine(new PointF(num13, num22));
                gpath.AddLine(new PointF(num13, num21));
                l.SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                l.Point = new PointF(num14, num18);
                gpath.AddArc(l);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num14, num17));
                var l = new ArcSegment
                {
                    Size = new SizeF(num9, num10),
                    SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise,
                    Point = new PointF(num12, num16),
                    ArcSize = ArcSize.Small
                };
                gpath.AddArc(l);
                gpath.AddLine(new PointF(num12, num15));
                l.SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                l.Point = new PointF(num14, num18);
                gpath.AddArc(l);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                // The band is painted after the body, through PaintPath.
                fragment.PaintPath(gcGraphics, shape, gpath, ColorTint.d, true, fill);
            }
        }

        /// <summary>
        /// Mirror of DrawCurvedLeftArrow with the head on the right edge. The band is painted
        /// first, then the body.
        /// </summary>
        private static void DrawCurvedRightArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.25f;
            float num2 = 0.5f;
            float num3 = 0.25f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 3)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
                num3 = adjustmentValues[2] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num4 = Math.Min(width, height);
            var num5 = num4 * num1;
            var num6 = num4 * num2;
            var num7 = num4 * num3;
            var num8 = (num6 - num5) * 0.5f;
            var num9 = width;
            var num10 = (height - num5 - num8) * 0.5f;
            double num11 = Math.Acos(num7 / num9);
            // The arcs start from the left edge, x = 0, and the head base is num7 in from the
            // right edge.
            var num12 = width;
            var num13 = width - num7;
            var num14 = 0.0f;
            var num15 = 0.0f;
            var num16 = num5;
            var num17 = num5 + num10;
            var num18 = num17 - num5;
            var num19 = height - num6 * 0.5f;
            var num20 = (float)Math.Sin(num11) * num10 + num17;
            var num21 = num20 - num5;
            var num22 = num21 - num8;
            var num23 = num20 + num8;
            // Starts with the opposite sense to the left arrow because the figure is mirrored. A
            // horizontal flip sets it back.
            bool flag = false;
            if (shape.HorizontalFlip)
            {
                num12 = width - num12;
                num13 = width - num13;
                num14 = width - num14;
                flag = true;
            }

            if (shape.VerticalFlip)
            {
                num15 = height - num15;
                num16 = height - num16;
                num18 = height - num18;
                num17 = height - num17;
                num22 = height - num22;
                num21 = height - num21;
                num19 = height - num19;
                num20 = height - num20;
                num23 = height - num23;
                flag = !flag;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num14, num17));
                var l = new ArcSegment
                {
                    Size = new SizeF(num9, num10),
                    SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise,
                    Point = new PointF(num12, num16),
                    ArcSize = ArcSize.Small
                };
                gpath.AddArc(l);
                gpath.AddLine(new PointF(num12, num15));
                l.SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                l.Point = new PointF(num14, num18);
                gpath.AddArc(l);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintPath(gcGraphics, shape, gpath, ColorTint.d, true, fill);
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num14, num17));
                var l = new ArcSegment
                {
                    Size = new SizeF(num9, num10),
                    SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                    Point = new PointF(num13, num20),
                    ArcSize = ArcSize.Small
                };
                gpath.AddArc(l);
                gpath.AddLine(new PointF(num13, num23));
                gpath.AddLine(new PointF(num12, num19));
                gpath.AddLine(new PointF(num13, num22));
                gpath.AddLine(new PointF(num13, num21));
                l.SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                l.Point = new PointF(num14, num18);
                gpath.AddArc(l);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// The curved down arrow mirrored vertically. The arcs rise from the bottom edge and the
        /// head points up at the top edge on the right. The body is painted first, then the band.
        /// </summary>
        private static void DrawCurvedUpArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.25f;
            float num2 = 0.5f;
            float num3 = 0.25f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 3)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
                num3 = adjustmentValues[2] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num4 = Math.Min(width, height);
            var num5 = num4 * num1;
            var num6 = num4 * num2;
            var num7 = num4 * num3;
            var num8 = (num6 - num5) * 0.5f;
            var num9 = height;
            var num10 = (width - num5 - num8) * 0.5f;
            // Uses Asin as in the down arrow; num7 / height must be within -1 to 1.
            double num11 = Math.Asin(num7 / num9);
            var num12 = 0.0f;
            var num13 = num7;
            var num14 = height;
            var num15 = 0.0f;
            var num16 = num5;
            var num17 = num5 + num10;
            var num18 = num17 - num5;
            var num19 = width - num6 * 0.5f;
            float num20 = (float)Math.Cos(num11) * num10 + num17;
            var num21 = num20 - num5;
            var num22 = num21 - num8;
            var num23 = num20 + num8;
            // Mirrored start sense; a horizontal flip makes it true.
            bool flag = false;
            if (shape.HorizontalFlip)
            {
                num15 = width - num15;
                num16 = width - num16;
                num18 = width - num18;
                num17 = width - num17;
                num22 = width - num22;
                num21 = width - num21;
                num19 = width - num19;
                num20 = width - num20;
                num23 = width - num23;
                flag = true;
            }

            if (shape.VerticalFlip)
            {
                num12 = height - num12;
                num13 = height - num13;
                num14 = height - num14;
                flag = !flag;
            }

            // The body runs from the bottom of the outer arc up to the head base at y = num7,
            // around the barbs and tip at the top, and back down the inner arc.
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num17, num14));
                var l = new ArcSegment
                {
                    Size = new SizeF(num10, num9),
                    SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                    Point = new PointF(num20, num13),
                    ArcSize = ArcSize.Small
                };
                gpath.AddArc(l);
                gpath.AddLine(new PointF(num23, num13));
                gpath.AddLine(new PointF(num19, num12));
                gpath.AddLine(new PointF(num22, num13));
                gpath.AddLine(new PointF(num21, num13));
                l.SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
                l.Point = new PointF(num18, num14);
                gpath.AddArc(l);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }

            // Back band, painted second through PaintPath with ColorTint.d.
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num17, num14));
                var l = new ArcSegment
                {
                    Size = new SizeF(num10, num9),
                    SweepDirection = flag ? SweepDirection.Counterclockwise : SweepDirection.Clockwise,
                    Point = new PointF(num16, num12),
                    ArcSize = ArcSize.Small
                };
                gpath.AddArc(l);
                gpath.AddLine(new PointF(num15, num12));
                l.SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                l.Point = new PointF(num18, num14);
                gpath.AddArc(l);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintPath(gcGraphics, shape, gpath, ColorTint.d, true, fill);
            }
        }

        /// <summary>
        /// Fills a four-sided stripe between the diagonal from top-right to bottom-left and a
        /// parallel edge cut at the fraction num of each side.
        /// </summary>
        private static void DrawDiagonalStripe(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.5f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            // Example, 100 by 100 with 0.5: (100,0), (0,100), (0,50), (50,0). Both long edges have
            // slope -height/width.
            var ptsCorners = new PointF[4]
            {
                new PointF(width, 0.0f),
                new PointF(0.0f, height),
                new PointF(0.0f, height * num),
                new PointF(width * num, 0.0f)
            };
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a diamond through the midpoints of the four sides. It is symmetric both ways, so
        /// flips are not applied.
        /// </summary>
        private static void DrawDiamond(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            var width1 = shape.Width;
            var height1 = shape.Height;
            // A scaled copy, leaving DiamondPoints unchanged.
            var ptsCorners = ScalePoints(DiamondPoints, width1, height1);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a ring between the box's ellipse and an inset ellipse.
        /// </summary>
        private static void DrawDonut(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.25f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            // Ring thickness, 0.25 of the shorter side. A 100 by 100 box gets an inner ellipse at
            // (25, 25) sized 50 by 50.
            var num2 = Math.Min(width, height) * num1;
            var num3 = num2 + num2;
            using (var gpath = gcGraphics.CreatePath())
            {
                // Alternate fill leaves the area inside both ellipses unfilled, which makes the
                // hole.
                gpath.SetFillMode(FillMode.Alternate);
                gpath.AddEllipse(new RectangleF(0.0f, 0.0f, width, height), FigureEnd.Closed);
                gpath.AddEllipse(new RectangleF(num2, num2, width - num3, height - num3), FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a downward arrow: a centred shaft and a triangular head that spans the full width.
        /// </summary>
        private static void DrawDownArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.5f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            // Gap on each side of the shaft; the shaft width is num1 of the width. For 100 by 200
            // with defaults, num3 = 25, so the shaft is 50 wide.
            var num3 = width * (1f - num1) * 0.5f;
            // y of the head base. The head length is num2 of the shorter side, giving 200 - 50 =
            // 150 in the example.
            var num4 = height - Math.Min(width, height) * num2;
            var ptsCorners = new PointF[7]
            {
                new PointF(num3, 0.0f),
                new PointF(width - num3, 0.0f),
                new PointF(width - num3, num4),
                new PointF(width, num4),
                new PointF(width * 0.5f, height),
                new PointF(0.0f, num4),
                new PointF(num3, num4)
            };
            // The outline is symmetric about the vertical centre line, so only a vertical flip
            // changes it.
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.AddLine(ptsCorners[6]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills the ellipse inscribed in the box.
        /// </summary>
        private static void DrawEllipse(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float width = shape.Width;
            float height = shape.Height;
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.AddEllipse(new RectangleF(0.0f, 0.0f, width, height), FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangular frame: the box minus a rectangle inset on all sides.
        /// </summary>
        private static void DrawFrame(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.125f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            // Border width, 0.125 of the shorter side by default. A 100 by 80 box gives a border
            // of 10, leaving an 80 by 60 hole.
            var num1 = Math.Min(width, height) * num;
            var num2 = num1 + num1;
            using (var gpath = gcGraphics.CreatePath())
            {
                // Alternate fill turns the inner rectangle into a hole.
                gpath.SetFillMode(FillMode.Alternate);
                gpath.AddRect(new RectangleF(0.0f, 0.0f, width, height), FigureEnd.Closed);
                gpath.AddRect(new RectangleF(num1, num1, width - num2, height - num2), FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills two bars along the top and left edges whose inner ends are cut along the diagonal
        /// from top-right to bottom-left.
        /// </summary>
        private static void DrawHalfFrame(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float angle = 0.33333f;
            float distance = 0.33333f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                angle = adjustmentValues[0] / 100000f;
                distance = adjustmentValues[1] / 100000f;
            }

            // Width and height are held at 0.1 or more so the ratio below never divides by zero.
            var num1 = Math.Max(0.1f, shape.Width);
            var num2 = Math.Max(0.1f, shape.Height);
            // Slope of the diagonal, used to cut the bars' inner ends along it.
            var num3 = num2 / num1;
            var num4 = Math.Min(num1, num2);
            var num5 = num4 * angle;
            var num6 = num4 * distance;
            // Example, 90 by 90 with defaults: bars 30 thick, giving (0,0), (90,0), (60,30),
            // (30,30), (30,60), (0,90). Both (60,30) and (30,60) lie on the diagonal.
            var ptsCorners = new PointF[6]
            {
                new PointF(0.0f, 0.0f),
                new PointF(num1, 0.0f),
                new PointF(num1 - num5 / num3, num5),
                new PointF(num6, num5),
                new PointF(num6, num2 - num6 * num3),
                new PointF(0.0f, num2)
            };
            // The flips use the clamped sizes.
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, num1);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, num2);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a hexagon with flat top and bottom edges and points at mid-height on the left and
        /// right.
        /// </summary>
        private static void DrawHexagon(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.25f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            // Horizontal inset of the top and bottom edges, 0.25 of the shorter side by default.
            var num2 = Math.Min(width, height) * num1;
            var ptsCorners = new PointF[6]
            {
                new PointF(num2, 0.0f),
                new PointF(width - num2, 0.0f),
                new PointF(width, height * 0.5f),
                new PointF(width - num2, height),
                new PointF(num2, height),
                new PointF(0.0f, height * 0.5f)
            };
            // The hexagon is symmetric both ways, so flips are not applied.
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a left-pointing arrow: a shaft from the right edge and a head spanning the full
        /// height.
        /// </summary>
        private static void DrawLeftArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.5f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            // Gap above and below the shaft; the shaft height is num1 of the height.
            var num3 = height * (1f - num1) * 0.5f;
            // x of the head base; the head length is num2 of the shorter side.
            var num4 = Math.Min(width, height) * num2;
            var ptsCorners = new PointF[7]
            {
                new PointF(width, num3),
                new PointF(width, height - num3),
                new PointF(num4, height - num3),
                new PointF(num4, height),
                new PointF(0.0f, height * 0.5f),
                new PointF(num4, 0.0f),
                new PointF(num4, num3)
            };
            // The outline is symmetric about the horizontal centre, so only a horizontal flip
            // changes it, turning it into a right arrow.
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.AddLine(ptsCorners[6]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a double-headed horizontal arrow. Both head lengths come from num2 of the shorter
        /// side.
        /// </summary>
        private static void DrawLeftRightArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.5f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num3 = height * (1f - num1) * 0.5f;
            var num4 = Math.Min(width, height) * num2;
            // Walks clockwise from the shaft's top-left. The outline is symmetric both ways, so
            // flips are not applied.
            var ptsCorners = new PointF[10]
            {
                new PointF(num4, num3),
                new PointF(width - num4, num3),
                new PointF(width - num4, 0.0f),
                new PointF(width, height * 0.5f),
                new PointF(width - num4, height),
                new PointF(width - num4, height - num3),
                new PointF(num4, height - num3),
                new PointF(num4, height),
                new PointF(0.0f, height * 0.5f),
                new PointF(num4, 0.0f)
            };
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.AddLine(ptsCorners[6]);
                gpath.AddLine(ptsCorners[7]);
                gpath.AddLine(ptsCorners[8]);
                gpath.AddLine(ptsCorners[9]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a division sign as three separately painted paths: the horizontal bar and two
        /// round dots.
        /// </summary>
        private static void DrawMathDivide(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // Defaults: bar thickness 0.2352 of the height, a gap of 0.0588 of the height between
            // the bar and each dot, and a dot radius of 0.1176 of the height. All three values are
            // needed to override.
            float num1 = 0.2352f;
            float num2 = 0.0588f;
            float num3 = 0.1176f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 3)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
                num3 = adjustmentValues[2] / 100000f;
            }

            var width = shape.Width;
            var height1 = shape.Height;
            var num4 = width * 0.5f;
            var num5 = height1 * 0.5f;
            // Half the bar thickness.
            var num6 = num5 * num1;
            // Side margin of the bar, a fixed 0.13255 of the width.
            var num7 = width * 0.13255f;
            float num8 = height1 * 0.5f;
            var num9 = height1 * num3;
            // Centre y of the top dot: above the bar by the half-thickness, the gap and the
            // radius. For 100 by 100 with defaults, 50 - 11.76 - 5.88 - 11.76 ≈ 20.6, so the dots
            // sit at y 20.6 and 79.4.
            var num10 = num8 - num6 - num9 - num2 * height1;
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num7, num8 - num6));
                gpath.AddLine(new PointF(width - num7, num8 - num6));
                gpath.AddLine(new PointF(width - num7, num8 + num6));
                gpath.AddLine(new PointF(num7, num8 + num6));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }

            // Top dot, centred on the vertical middle.
            using (var gpath = gcGraphics.CreatePath())
            {
                float width2 = num9 + num9;
                gpath.AddEllipse(new RectangleF(num4 - num9, num10 - num9, width2, width2), FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                float width2 = num9 + num9;
                // Bottom dot, reflected about the horizontal middle.
                gpath.AddEllipse(new RectangleF(num4 - num9, height1 - num10 - num9, width2, width2), FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills an equals sign as two separately painted bars, symmetric about the horizontal
        /// middle.
        /// </summary>
        private static void DrawMathEqual(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.2352f;
            float num2 = 0.1176f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            // Inner edge of the top bar: half the height less half the gap. For a height of 100
            // with defaults, 0.8824 × 50 ≈ 44.12.
            var num3 = (1f - num2) * height * 0.5f;
            // Outer edge: 44.12 - 23.52 = 20.6, so the bars span 20.6 to 44.12 and 55.88 to 79.4.
            var num4 = num3 - height * num1;
            // Side margin, 0.13255 of the width.
            var num5 = width * 0.13255f;
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num5, num4));
                gpath.AddLine(new PointF(width - num5, num4));
                gpath.AddLine(new PointF(width - num5, num3));
                gpath.AddLine(new PointF(num5, num3));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }

            // Bottom bar, reflected about the horizontal middle.
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num5, height - num3));
                gpath.AddLine(new PointF(width - num5, height - num3));
                gpath.AddLine(new PointF(width - num5, height - num4));
                gpath.AddLine(new PointF(num5, height - num4));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a horizontal bar centred in the box, with thickness num1 of the height and side
        /// margins of 0.13255 of the width.
        /// </summary>
        private static void DrawMathMinus(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.2352f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num2 = height * num1 * 0.5f;
            var num3 = width * 0.13255f;
            var num4 = height * 0.5f;
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num3, num4 - num2));
                gpath.AddLine(new PointF(width - num3, num4 - num2));
                gpath.AddLine(new PointF(width - num3, num4 + num2));
                gpath.AddLine(new PointF(num3, num4 + num2));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a multiplication sign as one 12-point outline: two bars along the box diagonals,
        /// crossing at the centre.
        /// </summary>
        private static void DrawMathMultiply(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.2352f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num1 = width * 0.5f;
            var num2 = height * 0.5f;
            // Half the bar thickness, taken as num of the smaller half-size.
            var num3 = Math.Min(num1, num2) * num;
            // Angle of the main diagonal. Its sine and cosine give the offsets perpendicular to
            // it.
            double num4 = Math.Atan(height / width);
            var num5 = (float)Math.Sin(num4);
            var num6 = (float)Math.Cos(num4);
            // Where the bar edges meet the centre lines: num7 on the horizontal middle and num8 on
            // the vertical middle. For 100 by 100 with defaults: half thickness 11.76, angle π/4,
            // and num7 = num8 ≈ 33.37.
            var num7 = num1 - num3 / num5;
            var num8 = num2 - num3 / num6;
            // Offsets from a bar's centre line to its edges, 8.32 in both directions in the
            // example.
            var num9 = num5 * num3;
            var num10 = num6 * num3;
            // Each arm ends around the point 0.24 of the way in from its corner, on the diagonal.
            var num11 = width * 0.24f;
            var num12 = height * 0.24f;
            using (var gpath = gcGraphics.CreatePath())
            {
                // Starts at the top-left arm's lower edge, (15.68, 32.32) in the example, then
                // goes around all four arms, touching each centre-line notch.
                gpath.BeginFigure(new PointF(num11 - num9, num12 + num10));
                gpath.AddLine(new PointF(num11 + num9, num12 - num10));
                gpath.AddLine(new PointF(num1, num8));
                gpath.AddLine(new PointF(width - num11 - num9, num12 - num10));
                gpath.AddLine(new PointF(width - num11 + num9, num12 + num10));
                gpath.AddLine(new PointF(width - num7, num2));
                gpath.AddLine(new PointF(width - num11 + num9, height - num12 - num10));
                gpath.AddLine(new PointF(width - num11 - num9, height - num12 + num10));
                gpath.AddLine(new PointF(num1, height - num8));
                gpath.AddLine(new PointF(num11 + num9, height - num12 + num10));
                gpath.AddLine(new PointF(num11 - num9, height - num12 - num10));
                gpath.AddLine(new PointF(num7, num2));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a not-equal sign: the two equals bars and a slanted slash merged into one 20-point
        /// outline.
        /// </summary>
        private static void DrawMathNotEqual(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // Defaults: bar thickness 0.2352, slash angle 66 and gap 0.1176. All three values are
            // needed to override.
            float num1 = 0.2352f;
            float num2 = 66f;
            float num3 = 0.1176f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 3)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
                num3 = adjustmentValues[2] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num4 = width * 0.5f;
            var num5 = height * 0.5f;
            // Inner and outer edges of the top bar, as in DrawMathEqual: 44.12 and 20.6 for a
            // height of 100.
            var num6 = (1f - num3) * num5;
            var num7 = num6 - height * num1;
            var num8 = width * 0.13255f;
            // Half the slash thickness.
            var num9 = num5 * num1;
            var px1 = num8;
            var px2 = width - num8;
            var num10 = num7;
            var num11 = num6;
            var num12 = height - num6;
            var num13 = height - num7;
            bool flag = false;
            // The angle is measured from 54. flag records when it lies below 54 and selects the
            // mirrored corner set.
            if (num2 >= 54f)
                num2 -= 54f;
            else
            {
                num2 = 54f - num2;
                flag = true;
            }

            // Converts to radians: the default 66 leaves 12, and 12 × 0.029088821 ≈ 0.349.
            num2 *= 0.029088821f;
            var num15 = (float)Math.Sin(num2);
            var num16 = (float)Math.Cos(num2);
            // Perpendicular offsets for the slash edges, about 4.02 vertically and 11.05
            // horizontally for a 100 by 100 box.
            var num17 = num15 * num9;
            var num18 = num16 * num9;
            // num19 is half the slash's centre-line height, chosen so the top corner lands at y =
            // 0; num20 is the matching horizontal run. They are about 45.98 and 16.73 in the
            // example.
            var num19 = num5 - num17;
            var num20 = num19 * num15 / num16;
            float x1, y1, x2, y2, x3, y3, x4, y4;
            // Slash corners 1 and 2 are at the top and 3 and 4 at the bottom; the example gives
            // (55.68, 0) and (77.78, 8.04) at the top. The other set is the same slash leaning the
            // other way.
            if (!flag)
            {
                x1 = num4 + num20 - num18;
                y1 = num5 - num19 - num17;
                x2 = num4 + num20 + num18;
                y2 = num5 - num19 + num17;
                x3 = num4 - num20 + num18;
                y3 = num5 + num19 + num17;
                x4 = num4 - num20 - num18;
                y4 = num5 + num19 - num17;
            }
            else
            {
                x1 = num4 - num20 - num18;
                y1 = num5 - num19 + num17;
                x2 = num4 - num20 + num18;
                y2 = num5 - num19 - num17;
                x3 = num4 + num20 + num18;
                y3 = num5 + num19 - num17;
                x4 = num4 + num20 - num18;
                y4 = num5 + num19 + num17;
            }

            // Direction and cross product of the left slash edge through corners 1 and 4, and of
            // the right edge through corners 2 and 3.
            var num24 = x1 - x4;
            var num25 = y1 - y4;
            var num26 = x2 - x3;
            var num27 = y2 - y3;
            // The x on an edge line at a given y is (y × dx - cross) / dy, which places each
            // corner where a bar edge meets the slash.
            var num28 = x1 * y4 - x4 * y1;
            var num29 = x2 * y3 - x3 * y2;
            // Walks along the top bar's upper edge to the slash, over the slash top, on to the
            // right end, down and back in to the slash, and so on around both bars.
            var ptsCorners = new PointF[20]
            {
                new PointF(px1, num10),
                new PointF((num10 * num24 - num28) / num25, num10),
                new PointF(x1, y1),
                new PointF(x2, y2),
                new PointF((num10 * num26 - num29) / num27, num10),
                new PointF(px2, num10),
                new PointF(px2, num11),
                new PointF((num11 * num26 - num29) / num27, num11),
                new PointF((num12 * num26 - num29) / num27, num12),
                new PointF(px2, num12),
                new PointF(px2, num13),
                new PointF((num13 * num26 - num29) / num27, num13),
                new PointF(x3, y3),
                new PointF(x4, y4),
                new PointF((num13 * num24 - num28) / num25, num13),
                new PointF(px1, num13),
                new PointF(px1, num12),
                new PointF((num12 * num24 - num28) / num25, num12),
                new PointF((num11 * num24 - num28) / num25, num11),
                new PointF(px1, num11)
            };
            // The figure is unchanged by a half turn, so a single flip of either kind looks the
            // same as a horizontal mirror, and two flips need nothing.
            if (shape.HorizontalFlip ^ shape.VerticalFlip)
                FlipHorizontal(ptsCorners, width);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                // Nineteen line segments follow the start point; closing the figure supplies the
                // twentieth.
                for (int index = 1; index < 20; ++index)
                    gpath.AddLine(ptsCorners[index]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a plus sign as one 12-point outline.
        /// </summary>
        private static void DrawMathPlus(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.2352f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            // Half the arm thickness.
            var num2 = Math.Min(width, height) * num1 * 0.5f;
            // Arm margins: 0.13255 of the width at the sides and of the height at the top and
            // bottom.
            var num3 = width * 0.13255f;
            var num4 = height * 0.13255f;
            var num5 = width * 0.5f;
            var num6 = height * 0.5f;
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num5 - num2, num6 - num2));
                gpath.AddLine(new PointF(num5 - num2, num4));
                gpath.AddLine(new PointF(num5 + num2, num4));
                gpath.AddLine(new PointF(num5 + num2, num6 - num2));
                gpath.AddLine(new PointF(width - num3, num6 - num2));
                gpath.AddLine(new PointF(width - num3, num6 + num2));
                gpath.AddLine(new PointF(num5 + num2, num6 + num2));
                gpath.AddLine(new PointF(num5 + num2, height - num4));
                gpath.AddLine(new PointF(num5 - num2, height - num4));
                gpath.AddLine(new PointF(num5 - num2, num6 + num2));
                gpath.AddLine(new PointF(num3, num6 + num2));
                gpath.AddLine(new PointF(num3, num6 - num2));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a crescent by blending one of two pairs of point tables by the first PathIndices
        /// value and scaling the result to the box.
        /// </summary>
        private static void DrawMoon(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.5f : adjustmentValues[0] / 100000f;
            // Scale from the 576 by 432 table space to the box.
            var num2 = shape.Width * 0.0017361111f;
            var num3 = shape.Height * 0.0023148148f;
            PointF[] ptsCorners;
            bool flag;
            // From 0.305 up the thick tables are used, and below it the thin ones; each pair
            // covers its own range of the value.
            if ((double)num1 >= 0.30499999225139622)
            {
                // InterpolatePoints maps the value from 0.3086..0.875 onto 0..1. The default 0.5
                // gives about 0.338, so inner point 7 moves from x ≈ 45.0 to about 192.0 before
                // scaling.
                ptsCorners = InterpolatePoints(MoonThickFrom, MoonThickTo, 0.3086f, 0.875f, num1, num2, num3);
                flag = true;
            }
            else
            {
                // Thin range 0.01172 to 0.30339; a value of 0.1 maps to about 0.303.
                ptsCorners = InterpolatePoints(MoonThinFrom, MoonThinTo, 0.01172f, 0.30339f, num1, num2, num3);
                flag = false;
            }

            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, shape.Width);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddBezier(ptsCorners[1], ptsCorners[2], ptsCorners[3]);
                gpath.AddBezier(ptsCorners[4], ptsCorners[5], ptsCorners[6]);
                gpath.AddBezier(ptsCorners[7], ptsCorners[8], ptsCorners[9]);
                // The thin tables carry a fourth curve, while the thick ones have only ten points.
                if (!flag)
                    gpath.AddBezier(ptsCorners[10], ptsCorners[11], ptsCorners[12]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a circle-with-bar sign: the box's ellipse with two holes, cut by the inner
        /// ellipse, on either side of a diagonal bar.
        /// </summary>
        private static void DrawNoSmoking(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float angle = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.1875f : adjustmentValues[0] / 100000f;
            // Sizes are held at 0.1 or more so the ratio below cannot divide by zero.
            var a1 = Math.Max(0.1f, shape.Width);
            var a2 = Math.Max(0.1f, shape.Height);
            // Ring thickness, 0.1875 of the shorter side; the bar has the same thickness.
            var num1 = Math.Min(a1, a2) * angle;
            var num2 = a1 * 0.5f;
            var num3 = a2 * 0.5f;
            // Inner radii. The holes are cut only when both exceed 0.1.
            var num4 = num2 - num1;
            var a3 = num3 - num1;
            var x1 = 0.0f;
            var x2 = 0.0f;
            var y1 = 0.0f;
            var y2 = 0.0f;
            var flag1 = false;
            var flag2 = true;
            if (num4 > 0.1f && a3 > 0.1f)
            {
                // Squared radii for the ellipse equation.
                num4 *= num4;
                a3 *= a3;
                // Slope of the bar's centre line, which is the box diagonal.
                var num8 = a2 / a1;
                double num9 = Math.Atan(num8);
                // A point half the thickness off the centre, perpendicular to the diagonal, on the
                // bar's edge. For 100 by 100 with defaults it is (56.63, 43.37).
                float num10 = num2 + (float)Math.Sin(num9) * num1 * 0.5f;
                float num11 = num3 - (float)Math.Cos(num9) * num1 * 0.5f;
                // The edge line is y = num8 × x + num12, and num13 is its intercept measured from
                // the centre row: -13.26 and -63.26 in the example.
                var num12 = num11 - num8 * num10;
                var num13 = num12 - num3;
                // Substituting the line into (x - cx)²/a² + (y - cy)²/b² = 1 gives num14 × x² -
                // num15 × x + num16 = 0.
                var num14 = 1f / num4 + num8 * num8 / a3;
                var num15 = (num2 / num4 - num8 * num13 / a3) * 2f;
                var num16 = num2 * num2 / num4 + num13 * num13 / a3 - 1f;
                // Discriminant. Zero or less means the edge line misses the inner ellipse, and no
                // holes are cut.
                var f = num15 * num15 - num14 * num16 * 4f;
                if (f > 0f)
                {
                    f = (float)Math.Sqrt(f);
                    // Both roots, put in order so that x1 ≤ x2.
                    x1 = (num15 + f) * 0.5f / num14;
                    x2 = (num15 - f) * 0.5f / num14;
                    if (x2 < x1)
                    {
                        f = x1;
                        x1 = x2;
                        x2 = f;
                    }

                    y1 = num8 * x1 + num12;
                    y2 = num8 * x2 + num12;
                    // A single flip mirrors the x values and reverses the sweep. The sign is
                    // unchanged by a half turn, so two flips need nothing.
                    if (shape.HorizontalFlip ^ shape.VerticalFlip)
                    {
                        x1 = a1 - x1;
                        x2 = a1 - x2;
                        flag2 = false;
                    }

                    flag1 = true;
                }
            }

            // The second chord's ends are the first chord's ends turned a half turn about the
            // centre.
            float val1 = a1 - x1;
            float val2 = a1 - x2;
            float val3 = a2 - y1;
            float val4 = a2 - y2;
            using (var gpath = gcGraphics.CreatePath())
            {
                // The outer ellipse is added first.
                gpath.AddEllipse(new RectangleF(0.0f, 0.0f, a1, a2), FigureEnd.Closed);
                if (flag1)
                {
                    // Alternate fill makes each enclosed chord-and-arc figure a hole in the
                    // ellipse.
                    gpath.SetFillMode(FillMode.Alternate);
                    // First hole: an inner-ellipse arc between the chord's ends, closed by the
                    // chord.
                    gpath.BeginFigure(new PointF(x1, y1));
                    var l = new ArcSegment
                    {
                        Size = new SizeF(num2 - num1, num3 - num1),
                        SweepDirection = flag2 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                        Point = new PointF(x2, y2)
                    };
                    gpath.AddArc(l);
                    gpath.EndFigure(FigureEnd.Closed);
                    // Second hole on the other side of the bar, reusing the arc settings.
                    gpath.BeginFigure(new PointF(val1, val3));
                    l.Point = new PointF(val2, val4);
                    gpath.AddArc(l);
                    gpath.EndFigure(FigureEnd.Closed);
                }

                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills an octagon by cutting each corner of the box by num2 in both directions.
        /// </summary>
        private static void DrawOctagon(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.29289f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            // Corner cut, 0.29289 of the shorter side by default. The octagon is symmetric, so
            // flips are not applied.
            var num2 = Math.Min(width, height) * num1;
            var ptsCorners = new PointF[8]
            {
                new PointF(0.0f, num2),
                new PointF(num2, 0.0f),
                new PointF(width - num2, 0.0f),
                new PointF(width, num2),
                new PointF(width, height - num2),
                new PointF(width - num2, height),
                new PointF(num2, height),
                new PointF(0.0f, height - num2)
            };
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.AddLine(ptsCorners[6]);
                gpath.AddLine(ptsCorners[7]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a parallelogram whose top edge is shifted right of the bottom edge by num2.
        /// </summary>
        private static void DrawParallelogram(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.25f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num2 = Math.Min(width, height) * num1;
            var num3 = 0.0f;
            // A single flip moves the offset to the bottom edge, leaning the shape the other way;
            // two flips make a half turn, which leaves it as drawn. For 200 by 100: top 25 to 200
            // and bottom 0 to 175, or top 0 to 175 and bottom 25 to 200 after one flip.
            if (shape.HorizontalFlip ^ shape.VerticalFlip)
            {
                num3 = num2;
                num2 = 0.0f;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num2, 0.0f));
                gpath.AddLine(new PointF(width - num3, 0.0f));
                gpath.AddLine(new PointF(width - num2, height));
                gpath.AddLine(new PointF(num3, height));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a pie slice: from the centre, a line to the start point on the ellipse, an arc to
        /// the end point, then closed back to the centre.
        /// </summary>
        private static void DrawPie(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // Defaults 0 and 162 become 0 and 162000, a span of 162000, so the large arc is used.
            // For a 100 by 100 box it runs from (100, 50) to (50, 0).
            float num1 = 0.0f;
            float num2 = 162f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var num3 = num1 * 1000f;
            var num4 = num2 * 1000f;
            int num5 = num3 < 0.0f ? (int)(num3 - 0.5f) : (int)(num3 + 0.5f);
            int num6 = num4 < 0.0f ? (int)(num4 - 0.5f) : (int)(num4 + 0.5f);
            int num7 = num5 % 216000;
            int num8 = num6 % 216000;
            if (num8 < num7)
                num8 += 216000;
            ArcSize arcSize = num8 - num7 <= 108000 ? ArcSize.Small : ArcSize.Large;
            var num9 = num7 * 2.908882E-05f;
            var num10 = num8 * 2.908882E-05f;
            var cosAng = (float)Math.Cos(num9);
            var sinAng = (float)Math.Sin(num9);
            var cosAng1 = (float)Math.Cos(num10);
            var sinAng1 = (float)Math.Sin(num10);
            var width = shape.Width;
            var height = shape.Height;
            var num11 = width * 0.5f;
            var num12 = height * 0.5f;
            var num13 = num11 * cosAng + num11;
            var num14 = num12 * sinAng + num12;
            var num15 = num11 * cosAng1 + num11;
            var num16 = num12 * sinAng1 + num12;
            // Flips mirror the ends and reverse the sweep; the centre does not move.
            bool flag = true;
            if (shape.HorizontalFlip)
            {
                num13 = width - num13;
                num15 = width - num15;
                flag = false;
            }

            if (shape.VerticalFlip)
            {
                num14 = height - num14;
                num16 = height - num16;
                flag = !flag;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num11, num12));
                gpath.AddLine(new PointF(num13, num14));
                var l = new ArcSegment
                {
                    Size = new SizeF(num11, num12),
                    SweepDirection = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise,
                    Point = new PointF(num15, num16),
                    ArcSize = arcSize
                };
                gpath.AddArc(l);
                // Closing adds the radius from the end point back to the centre.
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle whose corners are replaced by quarter-circle arcs of radius num2 that
        /// sweep counterclockwise.
        /// </summary>
        private static void DrawPlaque(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.16667f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num2 = Math.Min(width, height) * num1;
            using (var gpath = gcGraphics.CreatePath())
            {
                // A radius below 0.1 gives a plain rectangle.
                if (num2 < 0.100000001490116)
                {
                    gpath.AddRect(new RectangleF(0.0f, 0.0f, width, height), FigureEnd.Closed);
                }
                else
                {
                    // The arcs connect the same corner points as in DrawRoundRect but sweep the
                    // opposite way.
                    gpath.BeginFigure(new PointF(0.0f, num2));
                    ArcSegment l = new ArcSegment
                    {
                        Size = new SizeF(num2, num2),
                        Point = new PointF(num2, 0.0f),
                        SweepDirection = SweepDirection.Counterclockwise
                    };
                    gpath.AddArc(l);
                    gpath.AddLine(new PointF(width - num2, 0.0f));
                    l.Point = new PointF(width, num2);
                    gpath.AddArc(l);
                    gpath.AddLine(new PointF(width, height - num2));
                    l.Point = new PointF(width - num2, height);
                    gpath.AddArc(l);
                    gpath.AddLine(new PointF(num2, height));
                    l.Point = new PointF(0.0f, height - num2);
                    gpath.AddArc(l);
                }

                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a plus sign that reaches the box edges: each corner loses a num2 by num2 square.
        /// </summary>
        private static void DrawPlus(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.25f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num2 = Math.Min(width, height) * num1;
            using (var gpath = gcGraphics.CreatePath())
            {
                // Starts at the inner corner of the top-left notch and walks clockwise.
                gpath.BeginFigure(new PointF(num2, num2));
                gpath.AddLine(new PointF(num2, 0.0f));
                gpath.AddLine(new PointF(width - num2, 0.0f));
                gpath.AddLine(new PointF(width - num2, num2));
                gpath.AddLine(new PointF(width, num2));
                gpath.AddLine(new PointF(width, height - num2));
                gpath.AddLine(new PointF(width - num2, height - num2));
                gpath.AddLine(new PointF(width - num2, height));
                gpath.AddLine(new PointF(num2, height));
                gpath.AddLine(new PointF(num2, height - num2));
                gpath.AddLine(new PointF(0.0f, height - num2));
                gpath.AddLine(new PointF(0.0f, num2));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills the whole box.
        /// </summary>
        private static void DrawRectangle(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.AddRect(new RectangleF(0.0f, 0.0f, shape.Width, shape.Height), FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a right-pointing arrow, the mirror of DrawLeftArrow, with the head at the right
        /// edge.
        /// </summary>
        private static void DrawRightArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.5f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num3 = height * (1f - num1) * 0.5f;
            // x of the head base; the head length is num2 of the shorter side.
            var num4 = width - Math.Min(width, height) * num2;
            var ptsCorners = new PointF[7]
            {
                new PointF(0.0f, num3),
                new PointF(num4, num3),
                new PointF(num4, 0.0f),
                new PointF(width, height * 0.5f),
                new PointF(num4, height),
                new PointF(num4, height - num3),
                new PointF(0.0f, height - num3)
            };
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, width);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.AddLine(ptsCorners[6]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a right triangle with its right angle at the bottom-left corner; the flips move it
        /// to other corners.
        /// </summary>
        private static void DrawRightTriangle(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float px = shape.Width;
            float height = shape.Height;
            // A scaled copy, so the flips change only this copy.
            var ptsCorners = ScalePoints(RightTrianglePoints, px, height);
            if (shape.HorizontalFlip)
                FlipHorizontal(ptsCorners, px);
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle with one rounded corner, chosen by the flips.
        /// </summary>
        private static void DrawRound1Rect(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.16667f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num2 = Math.Min(width, height) * num1;
            // Corners are numbered 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left. No flip
            // gives 1, a horizontal flip 0, a vertical flip 2, and both flips 3.
            int num3 = !shape.HorizontalFlip ? 1 : 0;
            if (shape.VerticalFlip)
                num3 = num3 == 0 ? 3 : 2;
            using (var gpath = gcGraphics.CreatePath())
            {
                // A radius below 0.1 gives a plain rectangle.
                if (num2 < 0.100000001490116)
                {
                    gpath.AddRect(new RectangleF(0.0f, 0.0f, width, height), FigureEnd.Closed);
                }
                else
                {
                    // One segment object is reused; only the selected corner sets its Point.
                    ArcSegment l = new ArcSegment
                    {
                        Size = new SizeF(num2, num2),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    // At each corner the path either goes straight to the corner or stops r short
                    // of it and arcs round.
                    if (num3 != 0)
                        gpath.BeginFigure(new PointF(0.0f, 0.0f));
                    else
                    {
                        gpath.BeginFigure(new PointF(0.0f, num2));
                        l.Point = new PointF(num2, 0.0f);
                        gpath.AddArc(l);
                    }

                    if (num3 != 1)
                        gpath.AddLine(new PointF(width, 0.0f));
                    else
                    {
                        gpath.AddLine(new PointF(width - num2, 0.0f));
                        l.Point = new PointF(width, num2);
                        gpath.AddArc(l);
                    }

                    if (num3 != 2)
                        gpath.AddLine(new PointF(width, height));
                    else
                    {
                        gpath.AddLine(new PointF(width, height - num2));
                        l.Point = new PointF(width - num2, height);
                        gpath.AddArc(l);
                    }

                    if (num3 != 3)
                        gpath.AddLine(new PointF(0.0f, height));
                    else
                    {
                        gpath.AddLine(new PointF(num2, height));
                        l.Point = new PointF(0.0f, height - num2);
                        gpath.AddArc(l);
                    }

                    gpath.EndFigure(FigureEnd.Closed);
                }

                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle with diagonal corner pairs rounded: num4 for top-left and
        /// bottom-right, and num5 for top-right and bottom-left.
        /// </summary>
        private static void DrawRound2DiagRect(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            // The defaults round only the top-left and bottom-right corners, by 0.16667 of the
            // shorter side.
            float num1 = 0.16667f;
            float num2 = 0.0f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num3 = Math.Min(width, height);
            var num4 = num3 * num1;
            var num5 = num3 * num2;
            // A single flip moves the rounded pair to the other diagonal by swapping the radii.
            // Two flips make a half turn, which maps each pair onto itself.
            if (shape.HorizontalFlip ^ shape.VerticalFlip)
            {
                var num6 = num5;
                num5 = num4;
                num4 = num6;
            }

            ArcSegment l1 = new ArcSegment
            {
                Size = new SizeF(num4, num4),
                SweepDirection = SweepDirection.Clockwise
            };
            ArcSegment l2 = new ArcSegment
            {
                Size = new SizeF(num5, num5),
                SweepDirection = SweepDirection.Clockwise
            };
            using (var gpath = gcGraphics.CreatePath())
            {
                // A radius under 0.1 leaves that corner square.
                if (num4 < 0.100000001490116)
                {
                    gpath.BeginFigure(new PointF(0.0f, 0.0f));
                }
                else
                {
                    gpath.BeginFigure(new PointF(0.0f, num4));
                    l1.Point = new PointF(num4, 0.0f);
                    gpath.AddArc(l1);
                }

                if (num5 < 0.100000001490116)
                {
                    gpath.AddLine(new PointF(width, 0.0f));
                }
                else
                {
                    gpath.AddLine(new PointF(width - num5, 0.0f));
                    l2.Point = new PointF(width, num5);
                    gpath.AddArc(l2);
                }

                if (num4 < 0.100000001490116)
                {
                    gpath.AddLine(new PointF(width, height));
                }
                else
                {
                    gpath.AddLine(new PointF(width, height - num4));
                    l1.Point = new PointF(width - num4, height);
                    gpath.AddArc(l1);
                }

                if (num5 < 0.100000001490116)
                {
                    gpath.AddLine(new PointF(0.0f, height));
                }
                else
                {
                    gpath.AddLine(new PointF(num5, height));
                    l2.Point = new PointF(0.0f, height - num5);
                    gpath.AddArc(l2);
                }

                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle with the top corners rounded by num4 and the bottom corners by num5.
        /// </summary>
        private static void DrawRound2SameRect(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.16667f;
            float num2 = 0.0f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num3 = Math.Min(width, height);
            var num4 = num3 * num1;
            var num5 = num3 * num2;
            // A vertical flip swaps the top and bottom radii. The outline is symmetric left to
            // right, so a horizontal flip changes nothing.
            if (shape.VerticalFlip)
            {
                var num6 = num5;
                num5 = num4;
                num4 = num6;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                if (num4 < 0.100000001490116)
                {
                    gpath.BeginFigure(new PointF(0.0f, 0.0f));
                    gpath.AddLine(new PointF(width, 0.0f));
                }
                else
                {
                    gpath.BeginFigure(new PointF(0.0f, num4));
                    ArcSegment l = new ArcSegment
                    {
                        Size = new SizeF(num4, num4),
                        SweepDirection = SweepDirection.Clockwise,
                        Point = new PointF(num4, 0.0f)
                    };
                    gpath.AddArc(l);
                    gpath.AddLine(new PointF(width - num4, 0.0f));
                    l.Point = new PointF(width, num4);
                    gpath.AddArc(l);
                }

                if (num5 < 0.100000001490116)
                {
                    gpath.AddLine(new PointF(width, height));
                    gpath.AddLine(new PointF(0.0f, height));
                }
                else
                {
                    gpath.AddLine(new PointF(width, height - num5));
                    // A separate segment for the bottom corners, sized by num5.
                    ArcSegment l = new ArcSegment
                    {
                        Size = new SizeF(num5, num5),
                        SweepDirection = SweepDirection.Clockwise,
                        Point = new PointF(width - num5, height)
                    };
                    gpath.AddArc(l);
                    gpath.AddLine(new PointF(num5, height));
                    l.Point = new PointF(0.0f, height - num5);
                    gpath.AddArc(l);
                }

                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle with all four corners rounded by num2, 0.16667 of the shorter side by
        /// default.
        /// </summary>
        private static void DrawRoundRect(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.16667f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num2 = Math.Min(width, height) * num1;
            using (var gpath = gcGraphics.CreatePath())
            {
                if (num2 < 0.100000001490116)
                {
                    gpath.AddRect(new RectangleF(0.0f, 0.0f, width, height), FigureEnd.Closed);
                }
                else
                {
                    // Starts on the left edge below the top-left corner and goes clockwise, with
                    // one arc per corner.
                    gpath.BeginFigure(new PointF(0.0f, num2));
                    ArcSegment l = new ArcSegment
                    {
                        Size = new SizeF(num2, num2),
                        Point = new PointF(num2, 0.0f),
                        SweepDirection = SweepDirection.Clockwise
                    };
                    gpath.AddArc(l);
                    gpath.AddLine(new PointF(width - num2, 0.0f));
                    l.Point = new PointF(width, num2);
                    gpath.AddArc(l);
                    gpath.AddLine(new PointF(width, height - num2));
                    l.Point = new PointF(width - num2, height);
                    gpath.AddArc(l);
                    gpath.AddLine(new PointF(num2, height));
                    l.Point = new PointF(0.0f, height - num2);
                    gpath.AddArc(l);
                }

                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle with one corner cut off by a straight edge num2 along each side; the
        /// corner is chosen as in DrawRound1Rect.
        /// </summary>
        private static void DrawSnip1Rect(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.16667f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num2 = Math.Min(width, height) * num1;
            // Uses the same corner numbering and flip mapping as DrawRound1Rect.
            int num3 = !shape.HorizontalFlip ? 1 : 0;
            if (shape.VerticalFlip)
                num3 = num3 == 0 ? 3 : 2;
            using (var gpath = gcGraphics.CreatePath())
            {
                if (num2 < 0.100000001490116)
                {
                    gpath.AddRect(new RectangleF(0.0f, 0.0f, width, height), FigureEnd.Closed);
                }
                else
                {
                    // Each corner is either reached directly or replaced by two points num2 short
                    // of it on the two sides.
                    if (num3 != 0)
                    {
                        gpath.BeginFigure(new PointF(0.0f, 0.0f));
                    }
                    else
                    {
                        gpath.BeginFigure(new PointF(0.0f, num2));
                        gpath.AddLine(new PointF(num2, 0.0f));
                    }

                    if (num3 != 1)
                    {
                        gpath.AddLine(new PointF(width, 0.0f));
                    }
                    else
                    {
                        gpath.AddLine(new PointF(width - num2, 0.0f));
                        gpath.AddLine(new PointF(width, num2));
                    }

                    if (num3 != 2)
                    {
                        gpath.AddLine(new PointF(width, height));
                    }
                    else
                    {
                        gpath.AddLine(new PointF(width, height - num2));
                        gpath.AddLine(new PointF(width - num2, height));
                    }

                    if (num3 != 3)
                    {
                        gpath.AddLine(new PointF(0.0f, height));
                    }
                    else
                    {
                        gpath.AddLine(new PointF(num2, height));
                        gpath.AddLine(new PointF(0.0f, height - num2));
                    }

                    gpath.EndFigure(FigureEnd.Closed);
                }

                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle with diagonal corner pairs cut: num4 for top-left and bottom-right,
        /// num5 for top-right and bottom-left. The defaults cut only top-right and bottom-left.
        /// </summary>
        private static void DrawSnip2DiagRect(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.0f;
            float num2 = 0.16667f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num3 = Math.Min(width, height);
            var num4 = num3 * num1;
            var num5 = num3 * num2;
            // A single flip swaps the pairs; two flips leave them as they are.
            if (shape.HorizontalFlip ^ shape.VerticalFlip)
            {
                var num6 = num5;
                num5 = num4;
                num4 = num6;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                // A size under 0.1 leaves that corner square.
                if (num4 < 0.100000001490116)
                {
                    gpath.BeginFigure(new PointF(0.0f, 0.0f));
                }
                else
                {
                    gpath.BeginFigure(new PointF(0.0f, num4));
                    gpath.AddLine(new PointF(num4, 0.0f));
                }

                if (num5 < 0.100000001490116)
                {
                    gpath.AddLine(new PointF(width, 0.0f));
                }
                else
                {
                    gpath.AddLine(new PointF(width - num5, 0.0f));
                    gpath.AddLine(new PointF(width, num5));
                }

                if (num4 < 0.100000001490116)
                {
                    gpath.AddLine(new PointF(width, height));
                }
                else
                {
                    gpath.AddLine(new PointF(width, height - num4));
                    gpath.AddLine(new PointF(width - num4, height));
                }

                if (num5 < 0.100000001490116)
                {
                    gpath.AddLine(new PointF(0.0f, height));
                }
                else
                {
                    gpath.AddLine(new PointF(num5, height));
                    gpath.AddLine(new PointF(0.0f, height - num5));
                }

                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle with the top corners cut by num4 and the bottom corners by num5.
        /// </summary>
        private static void DrawSnip2SameRect(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.16667f;
            float num2 = 0.0f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num3 = Math.Min(width, height);
            var num4 = num3 * num1;
            var num5 = num3 * num2;
            // A vertical flip swaps the top and bottom sizes. The outline is symmetric left to
            // right, so a horizontal flip changes nothing.
            if (shape.VerticalFlip)
            {
                var num6 = num5;
                num5 = num4;
                num4 = num6;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                if (num4 < 0.100000001490116)
                {
                    gpath.BeginFigure(new PointF(0.0f, 0.0f));
                    gpath.AddLine(new PointF(width, 0.0f));
                }
                else
                {
                    gpath.BeginFigure(new PointF(0.0f, num4));
                    gpath.AddLine(new PointF(num4, 0.0f));
                    gpath.AddLine(new PointF(width - num4, 0.0f));
                    gpath.AddLine(new PointF(width, num4));
                }

                if (num5 < 0.100000001490116)
                {
                    gpath.AddLine(new PointF(width, height));
                    gpath.AddLine(new PointF(0.0f, height));
                }
                else
                {
                    gpath.AddLine(new PointF(width, height - num5));
                    gpath.AddLine(new PointF(width - num5, height));
                    gpath.AddLine(new PointF(num5, height));
                    gpath.AddLine(new PointF(0.0f, height - num5));
                }

                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a rectangle with one corner rounded by num4 and one corner cut by num5, both on
        /// the same edge.
        /// </summary>
        private static void DrawSnipRoundRect(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.16667f;
            float num2 = 0.16667f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            var num3 = Math.Min(width, height);
            var num4 = num3 * num1;
            var num5 = num3 * num2;
            // num6 is the rounded corner and num7 the cut one, numbered 0 top-left to 3
            // bottom-left. No flip gives 0 and 1, vertical gives 3 and 2, horizontal gives 1 and
            // 0, and both give 2 and 3.
            int num6;
            int num7;
            if (!shape.HorizontalFlip)
            {
                if (!shape.VerticalFlip)
                {
                    num6 = 0;
                    num7 = 1;
                }
                else
                {
                    num6 = 3;
                    num7 = 2;
                }
            }
            else if (!shape.VerticalFlip)
            {
                num6 = 1;
                num7 = 0;
            }
            else
            {
                num6 = 2;
                num7 = 3;
            }

            ArcSegment l = new ArcSegment
            {
                Size = new SizeF(num4, num4),
                SweepDirection = SweepDirection.Clockwise
            };
            // -1 matches no corner, so a size below 0.1 leaves that corner square.
            if (num4 < 0.100000001490116)
                num6 = -1;
            if (num5 < 0.100000001490116)
                num7 = -1;
            using (var gpath = gcGraphics.CreatePath())
            {
                // At each corner the rounded test comes first, then the cut, otherwise a square
                // corner. The table never assigns both to the same corner.
                if (num6 == 0)
                {
                    gpath.BeginFigure(new PointF(0.0f, num4));
                    l.Point = new PointF(num4, 0.0f);
                    gpath.AddArc(l);
                }
                else if (num7 == 0)
                {
                    gpath.BeginFigure(new PointF(0.0f, num5));
                    gpath.AddLine(new PointF(num5, 0.0f));
                }
                else
                    gpath.BeginFigure(new PointF(0.0f, 0.0f));

                if (num6 == 1)
                {
                    gpath.AddLine(new PointF(width - num4, 0.0f));
                    l.Point = new PointF(width, num4);
                    gpath.AddArc(l);
                }
                else if (num7 == 1)
                {
                    gpath.AddLine(new PointF(width - num5, 0.0f));
                    gpath.AddLine(new PointF(width, num5));
                }
                else
                    gpath.AddLine(new PointF(width, 0.0f));

                if (num6 == 2)
                {
                    gpath.AddLine(new PointF(width, height - num4));
                    l.Point = new PointF(width - num4, height);
                    gpath.AddArc(l);
                }
                else if (num7 == 2)
                {
                    gpath.AddLine(new PointF(width, height - num5));
                    gpath.AddLine(new PointF(width - num5, height));
                }
                else
                    gpath.AddLine(new PointF(width, height));

                if (num6 == 3)
                {
                    gpath.AddLine(new PointF(num4, height));
                    l.Point = new PointF(0.0f, height - num4);
                    gpath.AddArc(l);
                }
                else if (num7 == 3)
                {
                    gpath.AddLine(new PointF(num5, height));
                    gpath.AddLine(new PointF(0.0f, height - num5));
                }
                else
                    gpath.AddLine(new PointF(0.0f, height));

                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a trapezoid whose top edge is inset by num2 on each side.
        /// </summary>
        private static void DrawTrapezoid(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            List<int> adjustmentValues = shape.PathIndices;
            float num1 = adjustmentValues == null || adjustmentValues.Count < 1 ? 0.25f : adjustmentValues[0] / 100000f;
            var width = shape.Width;
            var height = shape.Height;
            var num2 = Math.Min(width, height) * num1;
            var num3 = 0.0f;
            // A vertical flip moves the inset to the bottom. For 200 by 100: top 25 to 175 and
            // bottom 0 to 200, or the reverse after the flip.
            if (shape.VerticalFlip)
            {
                num3 = num2;
                num2 = 0.0f;
            }

            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(new PointF(num2, 0.0f));
                gpath.AddLine(new PointF(width - num2, 0.0f));
                gpath.AddLine(new PointF(width - num3, height));
                gpath.AddLine(new PointF(num3, height));
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills an upward arrow: a centred shaft from the bottom edge and a head spanning the full
        /// width.
        /// </summary>
        private static void DrawUpArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.5f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            // Gap on each side of the shaft; the shaft width is num1 of the width.
            var num3 = width * (1f - num1) * 0.5f;
            // y of the head base, which is also the head length, num2 of the shorter side.
            var num4 = Math.Min(width, height) * num2;
            var ptsCorners = new PointF[7]
            {
                new PointF(num3, height),
                new PointF(num3, num4),
                new PointF(0.0f, num4),
                new PointF(width * 0.5f, 0.0f),
                new PointF(width, num4),
                new PointF(width - num3, num4),
                new PointF(width - num3, height)
            };
            // The outline is symmetric left to right, so only a vertical flip changes it.
            if (shape.VerticalFlip)
                FlipVertical(ptsCorners, height);
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.AddLine(ptsCorners[6]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Fills a double-headed vertical arrow. It is symmetric both ways, so flips are not
        /// applied.
        /// </summary>
        private static void DrawUpDownArrow(GcGraphics gcGraphics, SharedShape shape, ShapeFragment fragment, Color? fill)
        {
            float num1 = 0.5f;
            float num2 = 0.5f;
            List<int> adjustmentValues = shape.PathIndices;
            if (adjustmentValues != null && adjustmentValues.Count >= 2)
            {
                num1 = adjustmentValues[0] / 100000f;
                num2 = adjustmentValues[1] / 100000f;
            }

            var width = shape.Width;
            var height = shape.Height;
            // Gap on either side of the shaft and head length, as in DrawUpArrow.
            var num3 = width * (1f - num1) * 0.5f;
            var num4 = Math.Min(width, height) * num2;
            var ptsCorners = new PointF[10]
            {
                new PointF(num3, num4),
                new PointF(0.0f, num4),
                new PointF(width * 0.5f, 0.0f),
                new PointF(width, num4),
                new PointF(width - num3, num4),
                new PointF(width - num3, height - num4),
                new PointF(width, height - num4),
                new PointF(width * 0.5f, height),
                new PointF(0.0f, height - num4),
                new PointF(num3, height - num4)
            };
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[0]);
                gpath.AddLine(ptsCorners[1]);
                gpath.AddLine(ptsCorners[2]);
                gpath.AddLine(ptsCorners[3]);
                gpath.AddLine(ptsCorners[4]);
                gpath.AddLine(ptsCorners[5]);
                gpath.AddLine(ptsCorners[6]);
                gpath.AddLine(ptsCorners[7]);
                gpath.AddLine(ptsCorners[8]);
                gpath.AddLine(ptsCorners[9]);
                gpath.EndFigure(FigureEnd.Closed);
                gpath.Close();
                fragment.PaintShape(gcGraphics, shape, gpath, fill);
            }
        }

        /// <summary>
        /// Strokes one open cubic Bézier from the four points starting at begin; begin + 3 must be
        /// inside the array.
        /// </summary>
        private static void DrawBezierSegment(GcGraphics gcGraphics, PointF[] ptsCorners, int begin, Pen p)
        {
            using (var gpath = gcGraphics.CreatePath())
            {
                gpath.BeginFigure(ptsCorners[begin]);
                gpath.AddBezier(ptsCorners[begin + 1], ptsCorners[begin + 2], ptsCorners[begin + 3]);
                gpath.EndFigure(FigureEnd.Open);
                gpath.Close();
                gcGraphics.DrawPath(gpath, p);
            }
        }

        /// <summary>
        /// Returns a new array with each x multiplied by fWidth and each y by fHeight. The source
        /// array is left as it is, which keeps the static tables unchanged.
        /// </summary>
        private static PointF[] ScalePoints(PointF[] ptsSource, float fWidth, float fHeight)
        {
            int length = ptsSource.Length;
            PointF[] pointFs = new PointF[length];
            for (int index = 0; index < length; ++index)
            {
                PointF point = ptsSource[index];
                pointFs[index] = new PointF(point.X * fWidth, point.Y * fHeight);
            }

            return pointFs;
        }

        /// <summary>
        /// Returns a new array that blends two tables point by point and scales the result.
        /// ptsSource1 must have at least as many points as ptsSource0.
        /// </summary>
        private static PointF[] InterpolatePoints(PointF[] ptsSource0, PointF[] ptsSource1, float fMin, float fMax, float fValue, float xScale, float yScale)
        {
            int length = ptsSource0.Length;
            // Maps fValue from fMin..fMax onto 0..1. Values outside that range extrapolate beyond
            // the tables, and fMin must differ from fMax.
            fValue = (fValue - fMin) / (fMax - fMin);
            PointF[] pointFs = new PointF[length];
            for (int index = 0; index < length; ++index)
            {
                PointF point0 = ptsSource0[index];
                PointF point1 = ptsSource1[index];
                // Linear blend from point0 toward point1 by the mapped value, then scaled. Going
                // from 45 to 480 at 0.338 gives about 192 before xScale.
                pointFs[index] = new PointF(((point1.X - point0.X) * fValue + point0.X) * xScale, ((point1.Y - point0.Y) * fValue + point0.Y) * yScale);
            }

            return pointFs;
        }

        /// <summary>
        /// Mirrors each point about the vertical centre line by rewriting the array in place. Every
        /// caller in this file passes a local array, never a static table.
        /// </summary>
        private static void FlipHorizontal(PointF[] ptsSource, float shapeWidth)
        {
            int length = ptsSource.Length;
            for (int index = 0; index < length; ++index)
            {
                PointF pointF = ptsSource[index];
                ptsSource[index] = new PointF(shapeWidth - pointF.X, pointF.Y);
            }
        }

        /// <summary>
        /// Mirrors each point about the horizontal centre line in place, following the same rule as
        /// FlipHorizontal.
        /// </summary>
        private static void FlipVertical(PointF[] ptsSource, float shapeHeight)
        {
            int length = ptsSource.Length;
            for (int index = 0; index < length; ++index)
            {
                PointF pointF = ptsSource[index];
                ptsSource[index] = new PointF(pointF.X, shapeHeight - pointF.Y);
            }
        }
    }
}
