using System.IO;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf
{
	/// <summary>
	/// Writes the operators of a content stream (a page's or a form XObject's): operands in PDF
	/// syntax followed by the operator name, each operator on a line of its own. Names in the
	/// operands refer to the resources of the content.
	/// </summary>
	internal class ContentWriter : PdfStreamWriterBase
	{
		/// <summary>The resources dictionary the names written refer to; null when not known.</summary>
		internal readonly IPdfDict Resources;

		private readonly bool m_OwnsStream;

		/// <summary>
		/// Initializes a new writer to a stream; when ownsStream is true, <see cref="Close"/> closes
		/// the stream too.
		/// </summary>
		public ContentWriter(EldeRaDocument doc, Stream stream, IPdfDict resources, bool ownsStream)
			: base(doc, stream)
		{
			Resources = resources;
			m_OwnsStream = ownsStream;
		}

		/// <summary>Writes a number with up to 4 decimals.</summary>
		public void WriteFloat(float value) => WriteFloat(value, 4);

		/// <summary>Writes an operator name given as text.</summary>
		public void WriteOperator(string name) => WriteKeyword(name);

		/// <summary>Flushes the output, and closes the stream when the writer owns it.</summary>
		public void Close()
		{
			Flush();
			if (m_OwnsStream)
				Stream.Dispose();
		}
	}
}
