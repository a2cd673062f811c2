/*
 * Builds the layout for a picture shape. The constructor picks where the image comes from
 * (embedded bytes, a local file, a downloaded copy of a public web address, or nothing) and stores
 * a SharedPicture as SharedLayout. It then calls ApplyWrapLayout, which copies size, fill, line,
 * effects, opacity and crop onto that SharedPicture.
 */
using System.IO;
using System.Net;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields;

internal class PictureLayout : ShapeLayoutInfo
{
	internal PictureLayout(Picture picture, RunLayout run, FillStyle fillStyle)
		: base(picture, run)
	{
		ImageData id_ = picture.ImageData;
		byte[] imageBytes = id_.ImageBytes;
		// Embedded bytes win, and Source is read only when ImageBytes is null.
		if (imageBytes != null)
		{
			SharedLayout = new SharedPicture(picture, imageBytes, id_.ContentType);
		}
		else
		{
			System.Uri source = id_.Source;
			if (source == null)
			{
				// With no source, or a source that is neither a loopback file nor a public web
				// address, the SharedPicture gets no image content.
				SharedLayout = new SharedPicture(picture);
			}
			else if (source.IsFile && source.IsLoopback)
			{
				SharedLayout = new SharedPicture(picture, source.LocalPath, id_.ContentType);
			}
			else if (!GrapeCity.Documents.Word.ImageData.IsPublicWebAddress(source))
			{
				SharedLayout = new SharedPicture(picture);
			}
			else
			{
				using WebClient webClient = new WebClient();
				// A public web image is downloaded into a new temporary file, and the
				// SharedPicture is built from that path.
				string text = Path.GetTempFileName();
				Options.am.s(text);
				webClient.DownloadFile(source, text);
				SharedLayout = new SharedPicture(picture, text, id_.ContentType);
			}
		}
		// This call must come after SharedLayout is assigned, because the override casts
		// SharedLayout to SharedPicture.
		ApplyWrapLayout(fillStyle);
	}

	internal override void ApplyWrapLayout(FillStyle fillStyle)
	{
		base.ApplyWrapLayout(fillStyle);
		Picture picture = (Picture)Shape;
		SharedPicture sharedPicture = (SharedPicture)SharedLayout;
		ShapeSize size = picture.Size;
		LayoutContext context = Options;
		ShapeWidth width = size.Width;
		ShapeHeight height = size.Height;
		// Width keeps its absolute Value unless RelativeTo is set and the percentage is positive.
		// For example, Relative 50 gives a factor of 0.5, which multiplies the context value
		// chosen by the case.
		float num = width.Value;
		SizeRelativeHorizontally relativeTo = width.RelativeTo;
		if (relativeTo != SizeRelativeHorizontally.None)
		{
			float num2 = width.Relative * 0.01f;
			if (num2 > 0f)
			{
				switch (relativeTo)
				{
				case SizeRelativeHorizontally.Margin:
					num = context.bk * num2;
					break;
				case SizeRelativeHorizontally.Page:
					num = context.be * num2;
					break;
				case SizeRelativeHorizontally.LeftMargin:
					num = context.bg * num2;
					break;
				case SizeRelativeHorizontally.RightMargin:
					num = context.bh * num2;
					break;
				case SizeRelativeHorizontally.InsideMargin:
				case SizeRelativeHorizontally.OutsideMargin:
					// Inside and outside both use the smaller of the values that the LeftMargin
					// and RightMargin cases use.
					num = System.Math.Min(context.bg, context.bh) * num2;
					break;
				}
			}
		}
		// Height follows the same rule as width, using the vertical context values.
		float num3 = height.Value;
		SizeRelativeVertically relativeTo2 = height.RelativeTo;
		if (relativeTo2 != SizeRelativeVertically.None)
		{
			float num4 = height.Relative * 0.01f;
			if (num4 > 0f)
			{
				switch (relativeTo2)
				{
				case SizeRelativeVertically.Margin:
					num3 = context.bl * num4;
					break;
				case SizeRelativeVertically.Page:
					num3 = context.bf * num4;
					break;
				case SizeRelativeVertically.TopMargin:
					num3 = context.bi * num4;
					break;
				case SizeRelativeVertically.BottomMargin:
					num3 = context.bj * num4;
					break;
				case SizeRelativeVertically.InsideMargin:
				case SizeRelativeVertically.OutsideMargin:
					num3 = System.Math.Min(context.bi, context.bj) * num4;
					break;
				}
			}
		}
		sharedPicture.a(num, num3);
		FillFormat fill = picture.Fill;
		if (fill.co_ == ToggleKind.On)
		{
			sharedPicture.c = true;
		}
		else
		{
			sharedPicture.e = FillStyle.Create(fill, sharedPicture, this);
		}
		sharedPicture.f = LineRenderer.Create(picture.Line);
		if (picture.Effects.e)
		{
			sharedPicture.b = new ShapeEffectSet(picture.Effects, sharedPicture, this);
		}
		ImageData imageData = picture.ImageData;
		if (imageData == null)
		{
			// Without ImageData, opacity and crop keep their existing values.
			return;
		}
		// Opacity is the complement of Transparency, so a transparency of 0.25 gives 0.75.
		sharedPicture.Opacity = 1f - imageData.Transparency;
		if (imageData.cy_)
		{
			EdgeExtent crop = imageData.Crop;
			// Each crop edge is scaled by 0.01, so an edge of 1000 becomes 10.
			sharedPicture.a((float)crop.LeftEdge * 0.01f, (float)crop.TopEdge * 0.01f, (float)crop.RightEdge * 0.01f, (float)crop.BottomEdge * 0.01f);
		}
	}
}
