/*
 * Defines the common shape of page items that layout recognition orders and locates. Each item
 * reports an order number and a quadrilateral region, and can clone itself through an ObjectBag.
 * ImageItem wraps an ImageElement and takes its order from the element's Index and its region from
 * the element's Bounds. Cloning first asks the bag for an existing copy, so an item reached from
 * several parents becomes a single copy.
 */
using System;
using System.Drawing;
using L = GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Recognition.Core;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Fonts
{
    internal abstract class LayoutItem
    {
        /// <summary>
        /// 计算属性：层级
        /// </summary>
        public abstract int GetOrder();

        /// <summary>
        /// 计算属性：区域
        /// </summary>
        public abstract Quadrilateral GetQuad();

        public abstract LayoutItem Clone(RecognitionLayoutBuilder.ObjectBag bag);
    }

    internal class ImageItem : LayoutItem
    {
        public readonly ImageElement Image;

        public ImageItem(ImageElement image)
        {
            this.Image = image;
        }

        /// <summary>
        /// 计算属性：区域
        /// </summary>
        public override Quadrilateral GetQuad()
        {
            return this.Image.Bounds;
        }

        public RectangleF GetBounds()
        {
            return this.Image.Rect;
        }

        /// <summary>
        /// 计算属性：层级
        /// </summary>
        public override int GetOrder()
        {
            return this.Image.Index;
        }

        public override LayoutItem Clone(RecognitionLayoutBuilder.ObjectBag bag)
        {
            if (bag.GetAs(this, out LayoutItem clone))
            {
                return clone;
            }

            // Only the wrapper is new; the copy holds the same ImageElement, and registering it
            // right after lets later lookups for this item return it.
            clone = new ImageItem(this.Image);
            bag.Add(this, clone);

            return clone;
        }
    }
}
