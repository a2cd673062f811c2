/*
 * Lays out and draws a group of child shapes. BuildChildren turns each entry of the shared group's
 * child list into a fragment of the matching kind, places it on this fragment's page from the
 * shared child's size and offsets, and recurses into it; ReleaseLayout undoes this. DrawContent
 * picks one of two drawing paths by eo.j. When info.b is null, each path draws straight to the
 * target under the group transform. Otherwise it measures with FallbackGraphics, renders into a
 * GcBitmap layer, applies the effects found on info.b and draws the bitmap onto the target.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Fields;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Word.Layout 
{ 
    public class GroupShapeFragment: ObjectFragment 
    { 
        /// <summary>
        /// Null until BuildChildren finds a child list, and null again after ReleaseLayout.
        /// </summary>
        private List<ObjectFragment> shapes; 
 
        internal GroupShapeFragment(SharedGroupShape d)
            : base(d)
        {
        } 

        internal List<ObjectFragment> ChildFragments => shapes; 

        /// <summary>
        /// Children give up their rects before the list is dropped, and only then does the group
        /// release its own rect.
        /// </summary>
        internal override void ReleaseLayout()
        {
            if (shapes is object)
            {
                var list = shapes; 
                int j = list.Count; 
                for (int i = 0; i < j; i++)
                {
                    list[i].ReleaseLayout();
                }

                list.Clear(); 
                shapes = null; 
            }
 
            base.ReleaseLayout();
        }

        internal override void BuildChildren(FlowLayouter d)
        {
            // Each child rect is allocated on this fragment's page, and AllocateRect throws when
            // that page is null, so the group needs its own rect first.
            SharedGroupShape info = (SharedGroupShape)SharedObject;
            Word.Layout.Page page = Page;
            var children = info.g;
            if (children is object)
            {
                int n = children.Count; 
                shapes = new List<ObjectFragment>(n);
                for (int i = 0; i < n; i++)
                {
                    ObjectFragment f = null;

                    var shape = children[i].SharedLayout;
                    // An entry whose kind matches none of these cases gets no fragment and is
                    // skipped.
                    switch (shape.hn_)
                    {
                        case ShapeKind.b:
                            f = new GroupShapeFragment((SharedGroupShape)shape);
                            break;
                        case ShapeKind.c:
                            f = new PictureFragment((SharedPicture)shape);
                            break;
                        case ShapeKind.a:
                            f = new ShapeFragment((SharedShape)shape);
                            break;
                    }

                    if(f is object)
                    {
                        var r = f.AllocateRect(page);
                        r.SetWidth(shape.Width); 
                        r.SetHeight(shape.Height); 
                        // The left and top offsets shape.ar and shape.@as are given without an
                        // anchor rect.
                        r.SetLeft((GrapeCity.Documents.Layout.LayoutRect)null, GrapeCity.Documents.Layout.AnchorParam.Left, shape.ar); 
                        r.SetTop((GrapeCity.Documents.Layout.LayoutRect)null, GrapeCity.Documents.Layout.AnchorParam.Top, shape.@as);
                        shapes.Add(f); 
                        // Nested groups build their own children here, so one call creates the
                        // whole tree.
                        f.BuildChildren(d); 
                    }
                }

                // Page.n receives the list only when it holds at least two fragments.
                if (shapes.Count >= 2)
                {
                    Page.n(shapes, shapes.Count); 
                }
            }
        }

        internal override void DrawContent(GcGraphics g)
        {
            SharedGroupShape eo = (SharedGroupShape)SharedObject;
            // Bounds start at the origin with the group's size; the position comes from the
            // transform.
            RectangleF ap = new RectangleF(0, 0, eo.Width, eo.Height);

            if (eo.j)
            {
                DrawWhenRotated(g, eo, ap);
            }
            else
            {
                DrawWhenNotRotated(g, eo, ap);
            }
        }

        private void DrawWhenNotRotated(
                GcGraphics g,
                SharedGroupShape info,
                RectangleF bounds)
        {
            Matrix3x2 transformSave = g.Transform;
            // b(info) applies before the caller's transform, since System.Numerics multiplies row
            // vectors left to right.
            Matrix3x2 shapeMatrix = b(info) * transformSave;
            if (info.b == null)
            {
                g.Transform = shapeMatrix;
                DrawShape(g, info, bounds, shapeMatrix);
            }
            else
            {
                var graphicsMatrix = a(transformSave);
                // Resolution falls back to 384 when the surface reports none. k is passed to each
                // effect call: if a(transformSave) gives M11 = M22 = 2 and res is 384, then k = 2
                // × 384 / 96 = 8.
                float res = g.SurfaceResolution ?? 384;
                float k = (float)Math.Sqrt(graphicsMatrix.M11 * graphicsMatrix.M22) * res / 96;

                // The first pass draws into FallbackGraphics; m.a() and m.b() then give the layer
                // rectangle that sizes the bitmap.
                FallbackGraphics m = new FallbackGraphics(graphicsMatrix, res);
                m.Transform = shapeMatrix;
                DrawShape(m, info, bounds, shapeMatrix);
                m.a();

                var layerRect = m.b();

                // An empty layer rectangle means nothing is drawn, though m is still disposed.
                if (layerRect.Width > 0 && layerRect.Height > 0)
                {
                    // The bitmap is sized to the layer at res in both directions, and the second
                    // pass redraws the children into it with the same shapeMatrix as the first
                    // pass.
                    GcBitmap image = new GcBitmap(
                        layerRect.Width, layerRect.Height, false, res, res, false);
                    image.Clear(0x00FFFFFFu);
                    using (var tmp = image.b(-layerRect.X, -layerRect.Y))
                    {
                        tmp.Transform = shapeMatrix;
                        DrawShape(tmp, info, bounds, shapeMatrix);
                    }

                    // Glow, outer shadow and reflection run in that order on the previous result;
                    // each may replace the image and change newLayerRect, while layerRect keeps
                    // the first bounds, whose top and bottom the reflection receives.
                    var newLayerRect = layerRect;
                    var glow = info.b.Glow;
                    if (glow != null)
                    {
                        image = ObjectFragment.g(image, glow, ref newLayerRect, k, res);
                    }

                    var outerShadowInfo = info.b.OuterShadow;
                    if (outerShadowInfo != null)
                    {
                        image = ObjectFragment.h(
                            image, outerShadowInfo, m, ref newLayerRect, graphicsMatrix, k, res);
                    }

                    var reflectionInfo = info.b.Reflection;
                    if (reflectionInfo != null)
                    {
                        image = ObjectFragment.i(
                            image, reflectionInfo, layerRect.Y, layerRect.Bottom,
                            ref newLayerRect, k, res);
                    }

                    ObjectFragment.c(
                        image, g,
                        newLayerRect.X, newLayerRect.Y, newLayerRect.Width,
                        newLayerRect.Height, res);

                    // When g still needs the image after drawing, the image goes to
                    // Page.WordLayout.t instead of being disposed.
                    if (!g.ImageCanBeDisposedAfterDrawing)
                    {
                        this.Page?.WordLayout.t(image);
                    }
                    else
                    {
                        image.Dispose();
                    }
                }

                m.Dispose();
            }

            // The caller's transform is restored on every path.
            g.Transform = transformSave;
        }

        /// <summary>
        /// Draws only the children, not the group's own fill or outline. When info.c is set, the
        /// value handed down in hq_ is passed on; otherwise a new FillPaint is built from info.h
        /// with the current matrix and bounds, or null is passed when info.h is null. Each drawn
        /// child gets this value in hq_ before its DrawContent, so nested groups can pass it
        /// further.
        /// </summary>
        private void DrawShape(
            GcGraphics g,
            SharedGroupShape info,
            RectangleF bounds,
            Matrix3x2 m)
        {
            var fillSource = info.h;

            FillPaint shapeHighlightFillSource = null;
            if (info.c)
            {
                shapeHighlightFillSource = hq_;
            }
            else if (fillSource != null)
            {
                shapeHighlightFillSource = new FillPaint(fillSource, m, bounds);
            }

            var children = shapes;
            int dh = children == null ? 0 : children.Count;
            for (int i = 0; i < dh; i++)
            {
                var child = children[i];
                // Children whose rect lacks dimension are skipped and keep their old hq_.
                if (child.Rect.HasDimension)
                {
                    child.hq_ = shapeHighlightFillSource;
                    child.DrawContent(g);
                }
            }
        }

        /// <summary>
        /// Uses the same layering scheme as DrawWhenNotRotated, but the group also draws its own
        /// fill and outline, and more effects are applied.
        /// </summary>
        private void DrawWhenRotated(
                GcGraphics g,
                SharedGroupShape info,
                RectangleF bounds)
        {
            Matrix3x2 transformSave = g.Transform;
            Matrix3x2 shapeMatrix = b(info) * transformSave;
            if (info.b == null)
            {
                g.Transform = shapeMatrix;

                // When g is itself a FallbackGraphics, as in a parent group's measuring pass, the
                // bounds get a solid fill and the outline, and children are not drawn.
                if (g is FallbackGraphics _og)
                {
                    _og.FillRectangle(bounds, Color.Red);

                    DrawOutline(_og, info, bounds);
                }
                else
                {

                    // The direct drawing order is fill, then outline, then children on top.
                    DrawFill(g, info, bounds, null);

                    DrawOutline(g, info, bounds);

                    DrawChildren(g);
                }
            }
            else
            {
                var graphicsMatrix = a(transformSave);
                float res = g.SurfaceResolution ?? 384;
                float k = (float)Math.Sqrt(graphicsMatrix.M11 * graphicsMatrix.M22) * res / 96;

                FallbackGraphics m = new FallbackGraphics(graphicsMatrix, res);
                m.Transform = shapeMatrix;
                // The measuring pass always fills the bounds and draws the outline, so the layer
                // rectangle covers both even when the group has no visible fill.
                m.FillRectangle(bounds, Color.Red);
                DrawOutline(m, info, bounds);

                m.a();

                var layerRect = m.b();

                if (layerRect.Width > 0 && layerRect.Height > 0)
                {
                    GcBitmap image = new GcBitmap(
                        layerRect.Width, layerRect.Height, false, res, res, false);
                    image.Clear(0x00FFFFFFu);
                    using (var tmp = image.b(-layerRect.X, -layerRect.Y))
                    {
                        tmp.Transform = shapeMatrix;

                        DrawFill(tmp, info, bounds, null);

                        // A second fill is blended over the first by swapping info.h and the blend
                        // mode. Both are put back because info is the shared group object that
                        // later draws read.
                        FillBlend layerInfo = info.b.j;
                        if (layerInfo != null)
                        {
                            var shapeHighlightFillSource = info.h;

                            info.h = layerInfo.Fill;
                            BlendMode bmSave = tmp.BlendMode;
                            tmp.BlendMode = layerInfo.BlendMode;
                            DrawFill(tmp, info, bounds, null);
                            info.h = shapeHighlightFillSource;
                            tmp.BlendMode = bmSave;
                        }

                        // The shadow is rasterized from the local function's solid fill,
                        // alpha-blended into the layer at the returned offsets and then disposed.
                        var shadowInfo = info.b.k;
                        if (shadowInfo != null)
                        {
                            int shadowX, shadowY;

                            using (var shadowImage = ObjectFragment.d(
                                        shadowInfo, DrawShapeGeometryForRasterization,
                                        layerRect, out shadowX, out shadowY, k, res))
                            {
                                image.AlphaBlend(
                                    shadowImage, shadowX, shadowY);
                            }
                        }
                    }

                    // Soft edge changes the image in place; blur, glow and outer shadow follow in
                    // that order, and each may replace the image and change newLayerRect.
                    var newLayerRect = layerRect;
                    var softEdgeInfo = info.b.m;
                    if (softEdgeInfo != null)
                    {
                        ObjectFragment.e(image, softEdgeInfo, k);
                    }

                    var blurInfo = info.b.i;
                    if (blurInfo != null)
                    {
                        image = ObjectFragment.f(image, blurInfo, ref newLayerRect, k, res);
                    }

                    var glow = info.b.Glow;
                    if (glow != null)
                    {
                        image = ObjectFragment.g(image, glow, ref newLayerRect, k, res);
                    }

                    var outerShadowInfo = info.b.OuterShadow;
                    if (outerShadowInfo != null)
                    {
                        image = ObjectFragment.h(
                            image, outerShadowInfo, m, ref newLayerRect, graphicsMatrix, k, res);
                    }

                    // Outline and children are drawn after those effects, so the effects act on
                    // the fill and shadow only; the graphics uses newLayerRect's origin because
                    // the effects may have changed it.
                    using (var tmp = image.b(-newLayerRect.X, -newLayerRect.Y))
                    {
                        tmp.Transform = shapeMatrix;

                        DrawOutline(tmp, info, bounds);

                        DrawChildren(tmp);
                    }

                    // Reflection comes last, so it receives an image that already holds the
                    // outline and children, along with the first layer's top and bottom.
                    var reflectionInfo = info.b.Reflection;
                    if (reflectionInfo != null)
                    {
                        image = ObjectFragment.i(
                            image, reflectionInfo, layerRect.Y, layerRect.Bottom,
                            ref newLayerRect, k, res);
                    }

                    ObjectFragment.c(
                        image, g,
                        newLayerRect.X, newLayerRect.Y, newLayerRect.Width,
                        newLayerRect.Height, res);

                    if (!g.ImageCanBeDisposedAfterDrawing)
                    {
                        this.Page?.WordLayout.t(image);
                    }
                    else
                    {
                        image.Dispose();
                    }
                }

                m.Dispose();

                // Sets the target transform itself before filling the bounds with a fixed color,
                // so the shadow raster gets the group's geometry under shapeMatrix.
                void DrawShapeGeometryForRasterization(GcGraphics target)
                {
                    target.Transform = shapeMatrix;
                    DrawFill(target, info, bounds, Color.Green);
                }
            }

            g.Transform = transformSave;
        }

        /// <summary>
        /// Draws nothing unless info.h exists and HasVisibleColor is true. A FallbackGraphics
        /// target gets a solid fill, and a given fillColor gives a solid fill in that color.
        /// Otherwise the bounds rectangle is painted through info.h with FillMode.b.
        /// </summary>
        private void DrawFill(
                GcGraphics g,
                SharedGroupShape info,
                RectangleF bounds,
                Color? fillColor)
        {
            var fillSource = info.h;
            if (fillSource != null && fillSource.HasVisibleColor)
            {
                if (g is FallbackGraphics _og)
                {
                    _og.FillRectangle(bounds, Color.Yellow);
                    return;
                }

                if (fillColor != null)
                {
                    g.FillRectangle(bounds, fillColor.Value);
                    return;
                }

                var path = g.CreatePath();
                path.AddRect(bounds, FigureEnd.Closed);
                path.Close();
                fillSource.Paint(g, path, bounds, this, FillMode.b);
                path.Dispose();
            }
        }

        /// <summary>
        /// Strokes the bounds rectangle with the pen from info.i, using round joins; without info.i
        /// nothing is drawn.
        /// </summary>
        private void DrawOutline(
                GcGraphics g,
                SharedGroupShape info,
                RectangleF bounds)
        {
            var stroke = info.i;
            if (stroke != null)
            {
                var path = g.CreatePath();
                path.AddRect(bounds, FigureEnd.Closed);
                path.Close();
                Pen strokePen = stroke.CreatePen();
                strokePen.LineJoin = PenLineJoin.Round;
                g.DrawPath(path, strokePen);
                path.Dispose();
            }
        }

        /// <summary>
        /// Unlike DrawShape, this leaves the children's hq_ untouched, so they keep whatever value
        /// was set last.
        /// </summary>
        private void DrawChildren(GcGraphics g)
        {
            var children = shapes;
            int n = children == null ? 0 : children.Count;
            for (int i = 0; i < n; i++)
            {
                var child = children[i];

                if (child.Rect.HasDimension)
                {
                    child.DrawContent(g);
                }
            }
        }
    } 
}
