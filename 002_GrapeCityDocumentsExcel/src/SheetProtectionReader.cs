/*
 * Reads "sheetProtection" attributes into sheet.PageBreakInfo. The constructor presets f and g to
 * true, so they stay true when objects or scenarios are absent. Most permission attributes are
 * stored inverted, so a true in the data becomes false. Any attribute that does not appear leaves
 * its field at its prior value.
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
	internal class SheetProtectionReader : SheetPartBase
	{
		private readonly Worksheet sheet;
		public SheetProtectionReader(Worksheet sheet)
		{
			this.sheet = sheet;
			this.a("sheetProtection", 2);
			this.sheet.PageBreakInfo.f = true;
			this.sheet.PageBreakInfo.g = true;
		}

		public override void ReadAttribute(JsonReader reader)
		{
			switch (reader.aap())
			{
				// Either password or hashValue sets ab, so ab becomes true whenever either one
				// appears.
				case "password":
					this.sheet.PageBreakInfo.oai = reader.aam();
					this.sheet.PageBreakInfo.ab = true;
					break;
				case "algorithmName":
					this.sheet.PageBreakInfo.ac = reader.aam();
					break;
				case "hashValue":
					this.sheet.PageBreakInfo.z = reader.aam();
					this.sheet.PageBreakInfo.ab = true;
					break;
				case "saltValue":
					this.sheet.PageBreakInfo.aa = reader.aam();
					break;
				case "spinCount":
					// spinCount advances to its value token itself and accepts only an Integer
					// token. A value of any other type leaves y unchanged.
					reader.aai();
					if (reader.aaq() != JsonTokenType.Integer)
					{
						break;
					}

					this.sheet.PageBreakInfo.y = Convert.ToInt32(reader.aao(), CultureInfo.InvariantCulture);
					break;
				case "sheet":
					this.sheet.PageBreakInfo.e = reader.aaj();
					// sheet sets e and copies the same value into oaj.
					this.sheet.PageBreakInfo.oaj = this.sheet.PageBreakInfo.e;
					break;
				case "objects":
					// The value is inverted. For example, "objects": true stores false in f,
					// replacing the constructor's true.
					this.sheet.PageBreakInfo.f = !reader.aaj();
					break;
				case "scenarios":
					this.sheet.PageBreakInfo.g = !reader.aaj();
					break;
				case "formatCells":
					this.sheet.PageBreakInfo.h = !reader.aaj();
					break;
				case "formatColumns":
					this.sheet.PageBreakInfo.i = !reader.aaj();
					break;
				case "formatRows":
					this.sheet.PageBreakInfo.j = !reader.aaj();
					break;
				case "insertColumns":
					this.sheet.PageBreakInfo.k = !reader.aaj();
					break;
				case "insertRows":
					this.sheet.PageBreakInfo.l = !reader.aaj();
					break;
				case "insertHyperlinks":
					this.sheet.PageBreakInfo.m = !reader.aaj();
					break;
				case "deleteColumns":
					this.sheet.PageBreakInfo.n = !reader.aaj();
					break;
				case "deleteRows":
					this.sheet.PageBreakInfo.o = !reader.aaj();
					break;
				case "selectLockedCells":
					this.sheet.PageBreakInfo.p = !reader.aaj();
					break;
				case "sort":
					this.sheet.PageBreakInfo.q = !reader.aaj();
					break;
				case "autoFilter":
					this.sheet.PageBreakInfo.r = !reader.aaj();
					break;
				case "pivotTables":
					this.sheet.PageBreakInfo.s = !reader.aaj();
					break;
				case "selectUnlockedCells":
					this.sheet.PageBreakInfo.t = !reader.aaj();
					break;
				case "allowResizeRows":
					this.sheet.PageBreakInfo.ad = !reader.aaj();
					break;
				case "allowResizeColumns":
					this.sheet.PageBreakInfo.ae = !reader.aaj();
					break;
				case "allowDragInsertColumns":
					this.sheet.PageBreakInfo.v = !reader.aaj();
					break;
				case "allowDragInsertRows":
					this.sheet.PageBreakInfo.u = !reader.aaj();
					break;
				case "allowOutlineRows":
					this.sheet.PageBreakInfo.w = !reader.aaj();
					break;
				case "allowOutlineColumns":
					this.sheet.PageBreakInfo.x = !reader.aaj();
					break;
			}
		}
	}
}
