/*
 * Records where images are drawn. A keyed collection keeps one PdfImageInfo per image, and each
 * drawing of that image adds a PdfImageLocation holding the page, annotation, form object and two
 * quadrilaterals. Locations come either from a content processor run over an appearance stream,
 * which reports images through OnImage, or from a scan of an already parsed operator list. The
 * file also decodes CCITT fax streams into rows of one bit per pixel.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Pdf.Spec;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Numerics;

namespace GrapeCity.Documents.Fonts
{
	internal class PdfImageInfoCollection : System.Collections.ObjectModel.KeyedCollection<PdfImageBase, PdfImageInfo>
	{
		protected override PdfImageBase GetKeyForItem(PdfImageInfo item)
		{
			return item.Image;
		}

		/// <summary>
		/// KeyedCollection creates its lookup Dictionary only when the first item is added, so a
		/// null Dictionary means the collection is still empty and the image is added.
		/// </summary>
		public PdfImageInfo GetOrAdd(PdfImageBase image)
		{
			PdfImageInfo pdfImageInfo;
			if (this.Dictionary == null || !this.Dictionary.TryGetValue(image, out pdfImageInfo))
			{
				pdfImageInfo = new PdfImageInfo(image);
				base.Add(pdfImageInfo);
			}
			return pdfImageInfo;
		}
	}

	internal class AnnotationImageLocator : ContentProcessor
	{
		public readonly Page ContentPage;

		public readonly AnnotationBase Annotation;

		public readonly FormXObject FormObject;

		public readonly PdfImageInfoCollection ImageInfos;

		private AnnotationImageLocator(ContentSource source, Page page, AnnotationBase annotation, FormXObject formObject, Matrix3x2 transform, PageResources resources, PdfImageInfoCollection imageInfos, RenderOptions options) : base(source, transform, resources, options, (GrapeCity.Documents.Pdf.Layers.ViewState)null)
		{
			this.ContentPage = page;
			this.Annotation = annotation;
			this.FormObject = formObject;
			this.ImageInfos = imageInfos;
		}

		protected override void OnImage(PdfName name, PdfImageBase image)
		{
			PdfImageInfo pdfImageInfo = this.ImageInfos.GetOrAdd(image);
			bool noInfo = pdfImageInfo == null;
			if (!noInfo)
			{
				// Both quadrilaterals map the unit square, where PDF places an image in its own
				// space, through ContentProcessor.r multiplied by a matrix of the processor state:
				// u.an for the first and StartMatrix for the second.
				Quadrilateral transformedBounds = Matrix3x2.Multiply(ContentProcessor.r, this.u.an).Transform(new RectangleF(0f, 0f, 1f, 1f));
				Quadrilateral contentStreamBounds = Matrix3x2.Multiply(ContentProcessor.r, this.u.StartMatrix).Transform(new RectangleF(0f, 0f, 1f, 1f));
				PdfImageLocation item = new PdfImageLocation(this.ContentPage, this.Annotation, this.FormObject, transformedBounds, contentStreamBounds);
				pdfImageInfo.Locations.Add(item);
			}
		}

		public static void ProcessAnnotation(Stream stream, Page page, AnnotationBase annotation, FormXObject formObject, PageResources resources, Matrix3x2 transform, PdfImageInfoCollection imageInfos, RenderOptions options)
		{
			new AnnotationImageLocator(new ContentStream2(page.Doc, stream, true, resources), page, annotation, formObject, transform, resources, imageInfos, options).dd();
		}

		/// <summary>
		/// No content processor runs here. Bounds come from each DoImage operator, and every other
		/// operator is skipped.
		/// </summary>
		public static void CollectImageLocations(Page page, AnnotationBase annotation, FormXObject formObject, IList<OperatorBase> operators, PdfImageInfoCollection imageInfos)
		{
			foreach (OperatorBase operatorBase in operators)
			{
				DoImage doImage = operatorBase as DoImage;
				bool isImage = doImage != null;
				if (isImage)
				{
					PdfImageInfo imageData = imageInfos.GetOrAdd(doImage.i);
					bool hasImageData = imageData != null;
					if (hasImageData)
					{
						Quadrilateral quadrilateralTransformed;
						doImage.GetBoundsEx(out quadrilateralTransformed);
						PdfImageLocation item = new PdfImageLocation(page, annotation, formObject, quadrilateralTransformed, doImage.GetContentStreamBoundsEx());
						imageData.Locations.Add(item);
					}
				}
			}
		}
	}

	internal class CcittFaxFilter : BitPackedDecoder
	{
		protected override void DecodeStream(EldeRaDocument doc, PdfStreamInfo streamInfo, int width, int height, bool invert, out byte[] result)
		{
			// Without DecodeParms these defaults hold: K 0, no byte alignment, BlackIs1 false, and
			// the image size for Columns and Rows.
			int k = 0;
			bool blackIs1 = false;
			bool encodedByteAlign = false;
			int columns = width;
			int rows = height;
			IPdfDict imageFilterDecodeParams = streamInfo.ImageFilterDecodeParams;
			bool hasDecodeParams = imageFilterDecodeParams != null;
			if (hasDecodeParams)
			{
				k = imageFilterDecodeParams.GetInt(PdfName.Std.K, 0);
				encodedByteAlign = imageFilterDecodeParams.GetBool(PdfName.Std.EncodedByteAlign, false);
				columns = imageFilterDecodeParams.GetInt(PdfName.Std.Columns, width);
				// A non-positive Columns falls back to width, and Rows always ends up equal to
				// height.
				bool invalidColumns = columns <= 0;
				if (invalidColumns)
				{
					columns = width;
				}
				rows = imageFilterDecodeParams.GetInt(PdfName.Std.Rows, height);
				bool rowsMismatch = rows != height;
				if (rowsMismatch)
				{
					rows = height;
				}
				blackIs1 = imageFilterDecodeParams.GetBool(PdfName.Std.BlackIs1, false);
			}
			// Rows are padded to whole bytes. Columns 10 and 3 rows give (10 + 7) >> 3 = 2 bytes
			// per row, 6 bytes in all; checked throws OverflowException instead of wrapping.
			int size = checked(rows * (columns + 7 >> 3));
			result = new byte[size];
			byte[] data = new byte[streamInfo.Stream.Length];
			streamInfo.Stream.Read(data, 0, data.Length);
			// K >= 0 takes the mixed decoder below; a negative K takes the Group 4 decoder.
			bool useMixedDecoder = k == 0 || k > 0;
			if (useMixedDecoder)
			{
				FaxMixedDecoder decoder = new FaxMixedDecoder();
				// Bit 1 is set for K > 0 and bit 4 for EncodedByteAlign.
				int options = (k > 0) ? 1 : 0;
				options |= (encodedByteAlign ? 4 : 0);
				decoder.SetCoding(true, 3, options, 0);
				decoder.DecodeImage(result, data, width, height);
				// When rows fail, the data is decoded again into a separate buffer with 2 instead
				// of 3 as the second SetCoding argument. That result is kept only if it has
				// strictly fewer failed rows.
				bool retry = decoder.FailedRows > 0;
				if (retry)
				{
					byte[] alternative = new byte[(width + 7) / 8 * height];
					int previousCount = decoder.FailedRows;
					decoder.SetCoding(true, 2, options, 0);
					decoder.DecodeImage(alternative, data, width, height);
					bool better = decoder.FailedRows < previousCount;
					if (better)
					{
						result = alternative;
					}
				}
			}
			else
			{
				FaxGroup4Decoder decoder = new FaxGroup4Decoder(1, columns);
				decoder.SetByteAlign(encodedByteAlign);
				decoder.DecodeRows(result, data, 0, height);
			}
			// XOR with 255 flips every bit of a byte. BlackIs1 false with invert false gives true,
			// so the bits are flipped; BlackIs1 true with invert false leaves them; both true
			// flips them.
			bool invertOutput = !blackIs1 ^ invert;
			if (invertOutput)
			{
				int length = result.Length;
				for (int i = 0; i < length; i++)
				{
					result[i] ^= 255;
				}
			}
		}

		public static readonly CcittFaxFilter Instance = new CcittFaxFilter();
	}
}
