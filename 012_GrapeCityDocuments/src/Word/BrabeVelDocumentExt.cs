/*
 * Two obsolete extension shortcuts render a BrabeVelDocument to PDF, one to a stream and one to a
 * file path. Each builds a temporary BrabeVelLayout with the given layout settings, saves through
 * it and disposes it.
 */
using System;
using System.IO;

using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Word
{
	public static class BrabeVelDocumentExt
	{
		[Obsolete("Create BrabeVelLayout and use its methods instead.")]
		public static void SaveAsPdf(
			this BrabeVelDocument source,
			Stream stream,
			WordLayoutSettings layoutSettings = null,
			PdfOutputSettings pdfSettings = null)
		{
			using (BrabeVelLayout layout = new BrabeVelLayout(source, layoutSettings))
			{
				// A null page range makes the layout save all of its pages.
				layout.SaveAsPdf(stream, null, pdfSettings);
			}
		}

		[Obsolete("Create BrabeVelLayout and use its methods instead.")]
		public static void SaveAsPdf(
			this BrabeVelDocument source,
			string filePath,
			WordLayoutSettings layoutSettings = null,
			PdfOutputSettings pdfSettings = null)
		{
			using (BrabeVelLayout layout = new BrabeVelLayout(source, layoutSettings))
			{
				layout.SaveAsPdf(filePath, null, pdfSettings);
			}
		}
	}
}
