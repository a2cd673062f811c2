/*
 * Helper types for rendering Word layout. One draws a vertical border segment between table grid
 * rows. One turns a shape's effect settings into immutable, drawing-ready values. One holds the
 * four edges of a grid cell and picks a junction-drawing routine from which edges are visible. The
 * last two are plain holders: one for a text run's format, decoration and run, one for a
 * left/width/top/height box. ShapeEffectSet builds an effect's data object only when that effect
 * is set and its required parts are present; any other effect property stays null, so callers must
 * null-check each one. Both border types store grid indices, which must be in range for the row
 * and column lists given at draw time.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
    /// <summary>
    /// Pairs one border edge with an inclusive range of grid-row indices so it can be drawn as a
    /// single vertical segment across those rows.
    /// </summary>
    internal class TableBorderSpan
    {
        internal BorderEdge painter;
        /// <summary>
        /// Indices into the GridRows list of the TableFragment passed to DrawBorder, not into the
        /// document's table rows.
        /// </summary>
        internal int firstRow,lastRow;

        internal TableBorderSpan( BorderEdge painter, int firstRow, int lastRow)
        {
            this.painter = painter;
            this.firstRow = firstRow;
            this.lastRow = lastRow;
        }

        /// <summary>
        /// Copy constructor that takes each field from info, which must not be null.
        /// </summary>
        internal TableBorderSpan( TableBorderSpan info )
        {
            this.painter = info.painter;
            this.firstRow = info.firstRow;
            this.lastRow = info.lastRow;
        }

        /// <summary>
        /// The segment runs from the P2Y edge of the first row to the P0Y edge of the last row, at
        /// the horizontal midpoint of the cell's content-with-margin rectangle. For example, P0X =
        /// 10 and P1X = 30 give x = 20. When firstRow equals lastRow, both y values come from
        /// opposite edges of the same row.
        /// </summary>
        internal void DrawBorder( GcGraphics g, TableFragment fragment, LayoutRect cellContentWithMargin)
        {
            List<TableGridRow> gridRows = fragment.GridRows;
            float y1 = gridRows[firstRow].Rect.P2Y;
            float y2 = gridRows[lastRow].Rect.P0Y;
            float x = (cellContentWithMargin.P0X + cellContentWithMargin.P1X)*0.5f;
            painter.DrawVerticalEnd(g, x, y1, y2);
        }
    }

    /// <summary>
    /// Immutable snapshot of a shape's effects, resolved once at construction. Each property is
    /// either a ready data object or null when that effect is absent or incomplete.
    /// </summary>
    internal class ShapeEffectSet
    {
        private readonly BlurEffectData blur;
        private readonly FillOverlayData fillOverlay;
        private readonly GlowData glow;
        private readonly InnerShadowData innerShadow;
        private readonly OuterShadowData outerShadow;
        private readonly PresetShadowData presetShadow;
        private readonly ReflectionData reflection;
        private readonly SoftEdgeData softEdge;

        /// <summary>
        /// Each effect is checked on its own, so a failed check drops only that effect. The fill
        /// overlay is the only effect that needs the shared object and the shape model, because
        /// they are used to resolve its fill.
        /// </summary>
        internal ShapeEffectSet(ShapeEffects e, SharedObject s, ShapeLayout model)
        {
            var blur = e.Blur;
            if (blur.IsSet)
                this.blur = new BlurEffectData(blur);
            var fo = e.FillOverlay;
            // A fill overlay needs the overlay set, its Fill set, and Fill.GetFill to return a
            // non-null fill. If any of these fails, FillOverlay stays null.
            if (fo.IsSet)
            {
               if (fo.Fill.IsSet)
               {
                   var fill = Fill.GetFill(fo.Fill, s, model);
                   if (fill != null)
                       fillOverlay = new FillOverlayData(fill, fo.BlendMode);
               }
            }

            var glow = e.Glow;
            // Glow and inner shadow also need their color set, because their data classes convert
            // that color in their constructors.
            if (glow.IsSet && glow.Color.IsSet)
                this.glow = new GlowData(glow);

            var inner = e.InnerShadow;
            if (inner.IsSet && inner.Color.IsSet)
                this.innerShadow = new InnerShadowData(inner);

            var outer = e.Shadow;
            if (outer.IsSet)
            {
               // Alignment is checked for null because OuterShadowData reads Alignment.Value,
               // which would throw on an empty nullable.
               if (outer.Alignment != null && outer.Color.IsSet)
                   this.outerShadow = new OuterShadowData(outer);
            }

            var preset = e.PresetShadow;
            // A preset whose Type has the integer value -1 is skipped, as is one without a set
            // color.
            if (preset.IsSet && (int)preset.Type != -1 && preset.Color.IsSet)
                this.presetShadow = new PresetShadowData(preset);

            var reflection = e.Reflection;
            if (reflection.IsSet)
            {
               // Same null check as the outer shadow, because ReflectionData also reads
               // Alignment.Value.
               if (reflection.Alignment != null)
                   this.reflection = new ReflectionData(reflection);
            }

            var soft = e.SoftEdge;
            if (soft.IsSet)
                this.softEdge = new SoftEdgeData(soft);
        }

        internal BlurEffectData Blur => blur;
        internal FillOverlayData FillOverlay => fillOverlay;
        internal GlowData Glow => glow;
        internal InnerShadowData InnerShadow => innerShadow;
        internal OuterShadowData OuterShadow => outerShadow;
        internal PresetShadowData PresetShadow => presetShadow;
        internal ReflectionData Reflection => reflection;
        internal SoftEdgeData SoftEdge => softEdge;
    }

    /// <summary>
    /// Copies the blur radius and the grow-bounds flag from the model blur.
    /// </summary>
    internal class BlurEffectData
    {
        private readonly float radius;
        private readonly bool grow;

        internal BlurEffectData(Blur  blur)
        {
            this.radius = blur.Radius;
            this.grow = blur.GrowBounds;
        }

        internal float Radius => radius;
        internal bool GrowBounds => grow;
    }

    /// <summary>
    /// Holds an already resolved fill together with the drawing-library blend mode to composite it
    /// with.
    /// </summary>
    internal class FillOverlayData
    {
        private readonly Fill fill;
        private readonly Drawing.BlendMode blend;

        /// <summary>
        /// Multiply, Screen, Darken and Lighten map one-to-one by name. Every other Word blend mode
        /// becomes Drawing Overlay, so a new Word value needs its own case here to avoid that
        /// fallback.
        /// </summary>
        internal FillOverlayData(Fill fill, Word.BlendMode blend)
        {
            this.fill = fill;
            switch (blend)
            {
                case Word.BlendMode.Multiply: this.blend = Drawing.BlendMode.Multiply; break;
                case Word.BlendMode.Screen: this.blend = Drawing.BlendMode.Screen; break;
                case Word.BlendMode.Darken: this.blend = Drawing.BlendMode.Darken; break;
                case Word.BlendMode.Lighten: this.blend = Drawing.BlendMode.Lighten; break;
                default: this.blend = Drawing.BlendMode.Overlay; break;
            }
        }

        internal Drawing.BlendMode BlendMode => blend;
        internal Fill Fill => fill;
    }

    internal class GlowData
    {
        private readonly System.Drawing.Color color;
        private readonly float radius;

        internal GlowData(Glow glow)
        {
            // The model color is converted through ModelConverter, so later drawing code works
            // only with System.Drawing.Color.
            this.color = ModelConverter.ToDrawingColor(glow.Color);
            this.radius = glow.Radius;
        }

        internal System.Drawing.Color Color => color;
        internal float Radius => radius;
    }

    /// <summary>
    /// Copies color, blur, angle and distance for an inner shadow. The caller must ensure the color
    /// is set first.
    /// </summary>
    internal class InnerShadowData
    {
        private readonly System.Drawing.Color color;
        private readonly float blur;
        private readonly float angle;
        private readonly float distance;

        internal InnerShadowData(InnerShadow shadow)
        {
            this.color = ModelConverter.ToDrawingColor(shadow.Color);
            this.blur = shadow.Blur;
            this.angle = shadow.Angle;
            this.distance = shadow.Distance;
        }

        internal System.Drawing.Color Color => color;
        internal float Blur => blur;
        internal float Angle => angle;
        internal float Distance => distance;
    }

    /// <summary>
    /// Copies every outer-shadow parameter, including scale, skew and the rotate-with-object flag.
    /// The caller must have checked that Alignment has a value.
    /// </summary>
    internal class OuterShadowData
    {
        private readonly System.Drawing.Color color;
        private readonly RectangleAlignment alignment;
        private readonly float blur;
        private readonly float angle;
        private readonly float distance;
        private readonly float scaleX;
        private readonly float scaleY;
        private readonly float skewX;
        private readonly float skewY;
        private readonly bool rotateWithObject;

        internal OuterShadowData(OuterShadow shadow)
        {
            this.color = ModelConverter.ToDrawingColor(shadow.Color);
            // Unwraps the nullable alignment; this throws if the caller's Alignment check was
            // skipped.
            this.alignment = shadow.Alignment.Value;
            this.blur = shadow.Blur;
            this.angle = shadow.Angle;
            this.distance = shadow.Distance;
            this.scaleX = shadow.ScaleX;
            this.scaleY = shadow.ScaleY;
            this.skewX = shadow.SkewX;
            this.skewY = shadow.SkewY;
            this.rotateWithObject = shadow.RotateWithObject;
        }

        internal System.Drawing.Color Color => color;
        internal RectangleAlignment Alignment => alignment;
        internal float Blur => blur;
        internal float Angle => angle;
        internal float Distance => distance;
        internal float ScaleX => scaleX;
        internal float ScaleY => scaleY;
        internal float SkewX => skewX;
        internal float SkewY => skewY;
        internal bool RotateWithObject => rotateWithObject;
    }

    /// <summary>
    /// Copies the preset type with its color, angle and distance. ShapeEffectSet filters out the -1
    /// type before construction.
    /// </summary>
    internal class PresetShadowData
    {
        private readonly System.Drawing.Color color;
        private readonly PresetShadowType type;
        private readonly float angle;
        private readonly float distance;

        internal PresetShadowData(PresetShadow shadow)
        {
            this.color = ModelConverter.ToDrawingColor(shadow.Color);
            this.type = shadow.Type;
            this.angle = shadow.Angle;
            this.distance = shadow.Distance;
        }

        internal System.Drawing.Color Color => color;
        internal PresetShadowType Type => type;
        internal float Angle => angle;
        internal float Distance => distance;
    }

    /// <summary>
    /// Copies every reflection parameter, including the start and end opacity and their positions
    /// along the opacity gradient.
    /// </summary>
    internal class ReflectionData
    {
        private readonly RectangleAlignment alignment;
        private readonly float blur;
        private readonly float angle;
        private readonly float distance;
        private readonly float scaleX;
        private readonly float scaleY;
        private readonly float skewX;
        private readonly float skewY;
        private readonly float startOpacity;
        private readonly float endOpacity;
        private readonly float startOpacityFraction;
        private readonly float endOpacityFraction;
        private readonly float opacityAngle;
        private readonly bool rotateWithObject;

        internal ReflectionData(Reflection reflection)
        {
            this.alignment = reflection.Alignment.Value;
            this.blur = reflection.Blur;
            this.angle = reflection.Angle;
            this.distance = reflection.Distance;
            this.scaleX = reflection.ScaleX;
            this.scaleY = reflection.ScaleY;
            this.skewX = reflection.SkewX;
            this.skewY = reflection.SkewY;
            this.startOpacity = reflection.StartOpacity;
            this.endOpacity = reflection.EndOpacity;
            // The model's StartOpacityPosition and EndOpacityPosition are stored in fraction
            // fields and exposed again under the Position names.
            this.startOpacityFraction = reflection.StartOpacityPosition;
            this.endOpacityFraction = reflection.EndOpacityPosition;
            this.opacityAngle = reflection.OpacityAngle;
            this.rotateWithObject = reflection.RotateWithObject;
        }

        internal RectangleAlignment Alignment => alignment;
        internal float Blur => blur;
        internal float Angle => angle;
        internal float Distance => distance;
        internal float ScaleX => scaleX;
        internal float ScaleY => scaleY;
        internal float SkewX => skewX;
        internal float SkewY => skewY;
        internal float StartOpacity => startOpacity;
        internal float EndOpacity => endOpacity;
        internal float StartOpacityPosition => startOpacityFraction;
        internal float EndOpacityPosition => endOpacityFraction;
        internal float OpacityAngle => opacityAngle;
        internal bool RotateWithObject => rotateWithObject;
    }

    /// <summary>
    /// Copies only the soft-edge radius.
    /// </summary>
    internal class SoftEdgeData
    {
        private readonly float radius;

        internal SoftEdgeData(SoftEdge edge)
        {
            this.radius = edge.Radius;
        }

        internal float Radius => radius;
    }

    /// <summary>
    /// Border edges for one grid cell, addressed by column and row index into the grid lists given
    /// to DrawCell. A new instance starts with BorderEdge.Default on all four sides.
    /// </summary>
    internal class CellBorders2
    {
        internal int columnIndex;
        internal int rowIndex;
        internal BorderEdge topBorder;
        internal BorderEdge leftBorder;
        internal BorderEdge bottomBorder;
        internal BorderEdge rightBorder;

        internal CellBorders2(int columnIndex, int rowIndex)
        {
            this.columnIndex = columnIndex;
            this.rowIndex = rowIndex;
            this.topBorder = BorderEdge.Default;
            this.leftBorder = BorderEdge.Default;
            this.bottomBorder = BorderEdge.Default;
            this.rightBorder = BorderEdge.Default;
        }

        /// <summary>
        /// Copy constructor that takes the indices and all four edges from info.
        /// </summary>
        internal CellBorders2( CellBorders2 info)
        {
            this.columnIndex = info.columnIndex;
            this.rowIndex = info.rowIndex;
            this.topBorder = info.topBorder;
            this.leftBorder = info.leftBorder;
            this.bottomBorder = info.bottomBorder;
            this.rightBorder = info.rightBorder;
        }

        /// <summary>
        /// The cell rectangle spans x from the column's P0X to P1X and y from the row's P0Y to P2Y.
        /// The visibility of the four edges selects exactly one BorderEdge routine, and each of the
        /// sixteen combinations either returns after one call or draws nothing.
        /// </summary>
        internal void DrawCell( GcGraphics g, List<TableGridColumn> columns, List<TableGridRow> rows)
        {
            LayoutRect column = columns[this.columnIndex].Rect;
            LayoutRect row = rows[this.rowIndex].Rect;
            float x0 = column.P0X, x1 = column.P1X;
            float y0 = row.P0Y, y1 = row.P2Y;
            // Skips degenerate cells: a column from x = 50 to 50.05 is 0.05 wide, below 0.1, so
            // nothing is drawn for it.
            if(x1 - x0 < 0.1f || y1 - y0 < 0.1f)
                return;
            bool top = this.topBorder.IsVisible;
            bool left = this.leftBorder.IsVisible;
            bool bottom = this.bottomBorder.IsVisible;
            bool right = this.rightBorder.IsVisible;
            // Top and left both visible: the four cases cover all four edges, only top and left,
            // top-left-bottom, and top-left-right. For example, top, left and bottom visible with
            // right hidden reaches DrawRightJoint.
            if (top && left)
            {
                if (bottom && right)
                {
                    BorderEdge.DrawCrossJunction( g, this.topBorder, this.leftBorder, this.bottomBorder, this.rightBorder, x0, y0, x1, y1 );
                    return;
                }
                else if (!bottom && !right)
                {
                    BorderEdge.DrawHorizontalPair( g, this.topBorder, this.leftBorder, x0, y0, x1, y1 );
                    return;
                }
                else if (bottom)
                {
                    BorderEdge.DrawRightJoint( g, this.topBorder, this.leftBorder, this.bottomBorder, x0, y0, x1, y1 );
                    return;
                }
                else
                {
                    BorderEdge.DrawLeftJoint( g, this.topBorder, this.leftBorder, this.rightBorder, x0, y0, x1, y1 );
                    return;
                }
            }
            else if (bottom && right)
            {
                if (!top && !left)
                {
                    BorderEdge.DrawVerticalPair( g, this.bottomBorder, this.rightBorder, x0, y0, x1, y1 );
                    return;
                }
                else if (top)
                {
                    BorderEdge.DrawBottomJoint( g, this.topBorder, this.bottomBorder, this.rightBorder, x0, y0, x1, y1 );
                    return;
                }
                else
                {
                    BorderEdge.DrawTopJoint( g, this.leftBorder, this.bottomBorder, this.rightBorder, x0, y0, x1, y1 );
                    return;
                }
            }
            else
            {
                // At most one of each opposite pair is visible beyond this point. Two-edge cases
                // go to the corner routines, and a lone visible edge is passed as both edge
                // arguments of a pair routine.
                if (top)
                {
                    if (bottom)
                    {
                        BorderEdge.DrawBottomRightCorner( g, this.topBorder, this.bottomBorder, x0, y0, x1, y1 );
                        return;
                    }
                    else if (right)
                    {
                        BorderEdge.DrawTopRightCorner( g, this.topBorder, this.rightBorder, x0, y0, x1, y1 );
                        return;
                    }
                    else
                    {
                        BorderEdge.DrawHorizontalPair( g, this.topBorder, this.topBorder, x0, y0, x1, y1 );
                        return;
                    }
                }
                else if (left)
                {
                    if (bottom)
                    {
                        BorderEdge.DrawBottomLeftCorner( g, this.leftBorder, this.bottomBorder, x0, y0, x1, y1 );
                        return;
                    }
                    else if (right)
                    {
                        BorderEdge.DrawTopLeftCorner( g, this.leftBorder, this.rightBorder, x0, y0, x1, y1 );
                        return;
                    }
                    else
                    {
                        BorderEdge.DrawHorizontalPair( g, this.leftBorder, this.leftBorder, x0, y0, x1, y1 );
                        return;
                    }
                }
                else
                {
                    // With top and left hidden here, only one of bottom or right can be visible.
                    // If neither is visible, the method falls through and draws nothing.
                    if (bottom)
                    {
                        BorderEdge.DrawVerticalPair( g, this.bottomBorder, this.bottomBorder, x0, y0, x1, y1 );
                        return;
                    }
                    else if (right)
                    {
                        BorderEdge.DrawVerticalPair( g, this.rightBorder, this.rightBorder, x0, y0, x1, y1 );
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Mutable holder that keeps a run's format data, its decoration layout item and the run
    /// together. All three are null until assigned.
    /// </summary>
    internal class TextRunContext
    {
        private FormatData format;
        private ParagraphLayoutItem decoration;
        private TextRun run;

        internal FormatData Format
        {
            get { return this.format; }
            set { this.format = value; }
        }

        internal ParagraphLayoutItem Decoration
        {
            get { return this.decoration; }
            set { this.decoration = value; }
        }

        internal TextRun Run
        {
            get { return this.run; }
            set { this.run = value; }
        }

        public TextRunContext()
        {
        }
    }

    /// <summary>
    /// Box stored as left, width, top and height, with Right and Bottom computed on each read.
    /// </summary>
    internal class RectBox
    {
        private float left, width, top, height;

        /// <summary>
        /// Leaves all four values at zero.
        /// </summary>
        internal RectBox() { }

        /// <summary>
        /// Arguments are in left, width, top, height order, not x, y, width, height.
        /// </summary>
        internal RectBox(float left, float width, float top, float height)
        {
            this.left = left;
            this.width = width;
            this.top = top;
            this.height = height;
        }

        /// <summary>
        /// Computed, not stored: left = 10 and width = 5 give Right = 15. Changing Left or Width
        /// changes Right.
        /// </summary>
        internal float Right
        {
            get { return this.left + this.width; }
        }

        /// <summary>
        /// Computed in the same way from top and height, so it follows any change to either value.
        /// </summary>
        internal float Bottom
        {
            get { return this.top + this.height; }
        }

        internal float Left
        {
            get { return left; }
            set { left= value; }
        }

        internal float Width
        {
            get { return width; }
            set {width = value;}
        }

        internal float Top
        {
            get { return top; }
            set { top= value; }
        }

        internal float Height
        {
            get { return height; }
            set { height= value; }
        }

        /// <summary>
        /// Replaces all four values in one call, using the same argument order as the constructor.
        /// </summary>
        internal void SetBounds(float left, float width, float top, float height )
        {
            this.left = left;
            this.width = width;
            this.top = top;
            this.height = height;
        }
    }
}
