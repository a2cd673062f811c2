/*
 * Handles the "sheetPr" part. It owns a SheetViewReader child that shares the workbook writer.
 * ReadArray reads an array of objects: color keys build a ColorValue stored in SheetSettings.k,
 * and boolean keys set flags in SheetSettings.l and SheetSettings.m.
 */
using System;
using System.Globalization;
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class SheetPrReader : SheetPartBase
	{
		private readonly Worksheet sheet;
		public SheetPrReader(Worksheet sheet, DxfXmlWriter workbook)
		{
			this.sheet = sheet;
			this.b = "sheetPr";
			f.Add(new SheetViewReader(sheet)
				{
					a = workbook
				});

			this.c = 2;
		}

		public override void ReadArray(JsonReader reader)
		{
			int depth = reader.aah();
			while (reader.aai())
			{
				if (reader.aaq() == JsonTokenType.EndArray && depth == reader.aah())
				{
					break;
				}

				if (reader.aaq() == JsonTokenType.StartObject)
				{
					// One ColorValue is created per object, so rgb, indexed, theme and tint keys
					// in the same object build up a single color. That color is stored in
					// SheetSettings.k again after each such key.
					ColorValue color = new ColorValue();
					while (reader.aai())
					{
						// The object's EndObject sits one level below the depth captured for the
						// array.
						if (reader.aaq() == JsonTokenType.EndObject && reader.aah() == depth + 1)
						{
							break;
						}

						if (reader.aaq() == JsonTokenType.PropertyName)
						{
							string key = reader.aao() as string;
							switch (key)
							{
								case "rgb":
									// Each color key sets noz, so the last of rgb, indexed, theme
									// or tint to appear decides the mode. For example, rgb
									// followed by tint ends as Theme.
									color.noz = ColorMode.RGB;
									color.npa = ColorValue.b(reader.aam());
									color.npc |= ColorFlags.ColorType | ColorFlags.Value;
									this.sheet.SheetSettings.k = color;
									break;
								case "indexed":
									color.noz = ColorMode.Index;
									color.npa = reader.aak();
									color.npc |= ColorFlags.ColorType | ColorFlags.Value;
									this.sheet.SheetSettings.k = color;
									break;
								case "theme":
									color.noz = ColorMode.Theme;
									color.npa = reader.aak();
									color.npc |= ColorFlags.ColorType | ColorFlags.Value;
									this.sheet.SheetSettings.k = color;
									break;
								case "tint":
									color.noz = ColorMode.Theme;
									// The tint arrives as text and is parsed with the invariant
									// culture, so "-0.25" reads the same under every locale. It
									// sets npb and leaves npa as an earlier key set it.
									color.npb = Convert.ToDouble(reader.aam(), CultureInfo.InvariantCulture);
									color.npc |= ColorFlags.ColorType | ColorFlags.Value;
									this.sheet.SheetSettings.k = color;
									break;
								case "fitToPage":
									this.sheet.SheetSettings.m.b = reader.aaj();
									break;
								case "summaryRight":
									this.sheet.SheetSettings.l.e = reader.aaj();
									break;
								case "summaryBelow":
									this.sheet.SheetSettings.l.d = reader.aaj();
									break;
								case "applyStyles":
									this.sheet.SheetSettings.l.b = reader.aaj();
									break;
								case "showOutlineSymbols":
									this.sheet.SheetSettings.l.c = reader.aaj();
									break;
							}
						}
					}
				}
			}
		}
	}
}
