/*
 * Converts one form control's state into a control-properties document and writes it to a stream.
 * The constructor stores the state. WriteToStream maps it to the native properties shape, wraps
 * that in a document root and saves it. The caller supplies the stream.
 */
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.ControlProperties;
using GrapeCity.Documents.Excel.Forms;
using System.IO;

namespace GrapeCity.Documents.Excel
{
	internal class FormControlPart: ExcelPartBase
	{
		/// <summary>
		/// Set once in the constructor and read only when the part is written.
		/// </summary>
		private readonly FormControlState state;

		public FormControlPart(string filename, FormControlState state)
			: base(filename)
		{
			this.state = state;
		}

		public override bool SupportsWriteStream => true;

		public override void WriteToStream(Stream stream)
		{
			var root = new ControlPropertiesDocument { Content = new ControlPropertiesContent { Properties = ToNativeControlProperties(state) } };
			root.Save(stream);
		}

		private FormControlProperties ToNativeControlProperties(FormControlState row)
		{
			// A null state gives a null Properties value rather than an exception.
			if (row == null) return null;
			// Column, Opacity, Row and Span fall back to "0" through ToStringOrDefault. An empty
			// Values collection becomes null. Anchor is lowercased, so text "Left" becomes "left".
			return new FormControlProperties
			{
				LayoutOptions = row.LayoutOptions.ToString(),
				Frame = row.Frame.ToString(),
				Order = ValueWrapper.Wrap(row.Order),
				Title = row.Title?.ToString(),
				Index = ValueWrapper.Wrap(row.Index),
				Column = ValueConverter.ToStringOrDefault(row.Column, "0"),
				Label = row.Label,
				Tag = row.Tag,
				Opacity = ValueConverter.ToStringOrDefault(row.Opacity, "0"),
				Scale = ValueWrapper.Wrap(row.Scale),
				Row = ValueConverter.ToStringOrDefault(row.Row, "0"),
				Color = ValueWrapper.Wrap(row.Color),
				Weight = ValueWrapper.Wrap(row.Weight),
				Values = row.Values.Count == 0 ? null : row.Values,
				Span = ValueConverter.ToStringOrDefault(row.Span, "0"),
				Offset = ValueWrapper.Wrap(row.Offset),
				Priority = ValueWrapper.Wrap(row.Priority),
				Anchor = row.Anchor.ToString().ToLowerInvariant(),
				Angle = ValueWrapper.Wrap(row.Angle),
			};
		}
	}
}
