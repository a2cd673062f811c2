/*
 * Token for a defined name, optionally qualified by a workbook index or book name and by a sheet.
 * The constructor strips leading "_xlpm." and "_xlop." prefixes, and "_xlop." also marks the name
 * as an operator name. The two GetSheetPrefix overloads build the "book+sheet!" qualifier and
 * quote it when needed; the overload with a format also depends on the output mode. Write chooses
 * between the parameter/operator prefix, the "_xleta." prefix, a bare name and a qualified name.
 * RequiresQuotes tests whether a bare name has to be quoted.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal partial class NameToken : FormulaOperandBase
	{
		/// <summary>
		/// -1 means no workbook index; the shorter constructors pass it, and the prefix builders
		/// use the index only when it is &gt;= 0.
		/// </summary>
		private int workbookIndex;
		private string bookName;
		private string sheetName;
		private string name;
		private IFormulaResolver resolver;
		private bool isScoped;
		private bool isFutureName;
		private bool isOperatorName;
		public int WorkbookIndex
		{
			get
			{
				return this.workbookIndex;
			}
			set
			{
				this.workbookIndex = value;
			}
		}
		public string BookName
		{
			get
			{
				return this.bookName;
			}
			set
			{
				this.bookName = value;
			}
		}
		public string SheetName
		{
			get
			{
				return this.sheetName;
			}
			set
			{
				this.sheetName = value;
			}
		}
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public IFormulaResolver Resolver
		{
			get
			{
				return this.resolver;
			}
			set
			{
				this.resolver = value;
			}
		}
		public bool IsScoped
		{
			get
			{
				return this.isScoped;
			}
			set
			{
				this.isScoped = value;
			}
		}
		public bool IsFutureName
		{
			get
			{
				return this.isFutureName;
			}
			set
			{
				this.isFutureName = value;
			}
		}
		public bool IsOperatorName
		{
			get
			{
				return this.isOperatorName;
			}
			set
			{
				this.isOperatorName = value;
			}
		}
		public NameToken(string name, int start, int end) : this(name, -1, null, start, end)
		{
		}
		public NameToken(string name, string sheetName, int start, int end) : this(name, -1, sheetName, start, end)
		{
		}
		/// <summary>
		/// name must not be null. "_xlpm." is checked before "_xlop.", so "_xlpm._xlop.X" loses
		/// both prefixes and becomes an operator name, while "_xlop._xlpm.X" keeps "_xlpm.X".
		/// </summary>
		public NameToken(string name, int workbookIndex, string sheetName, int start, int end) : base(start, end)
		{
			bool flag = name.StartsWith("_xlpm.", StringComparison.Ordinal);
			if (flag)
			{
				name = name.Substring(6);
			}
			bool flag2 = name.StartsWith("_xlop.", StringComparison.Ordinal);
			if (flag2)
			{
				name = name.Substring(6);
				this.IsOperatorName = true;
			}
			this.Name = name;
			this.WorkbookIndex = workbookIndex;
			this.SheetName = sheetName;
			this.ValueType = ValueTypes.Value;
		}
		public override string ToString()
		{
			return this.GetSheetPrefix(null) + this.Name;
		}
		/// <summary>
		/// The book part is "[index]" or BookName; a book name always forces quoting. The sheet
		/// part falls back to defaultSheet only when SheetName is null. Book "B.xlsx" with sheet
		/// "Data" gives "'B.xlsxData'!", and embedded quotes are doubled.
		/// </summary>
		private string GetSheetPrefix(string defaultSheet)
		{
			string text = string.Empty;
			bool flag = false;
			bool flag2 = this.WorkbookIndex >= 0;
			if (flag2)
			{
				text = "[" + this.WorkbookIndex.ToString() + "]";
			}
			else
			{
				bool flag3 = !string.IsNullOrEmpty(this.BookName);
				if (flag3)
				{
					text = this.BookName;
					flag = true;
				}
			}
			string text2 = this.SheetName;
			bool flag4 = text2 == null;
			if (flag4)
			{
				text2 = defaultSheet;
			}
			bool flag5 = !string.IsNullOrEmpty(text2);
			if (flag5)
			{
				text += text2;
			}
			bool flag6 = !string.IsNullOrEmpty(text);
			if (flag6)
			{
				bool flag7 = flag || CellReference.NeedsQuotes(text2);
				if (flag7)
				{
					text = "'" + text.Replace("'", "''") + "'";
				}
				text += "!";
			}
			else
			{
				// An empty, non-null sheet with no book part gives a bare "!"; a null sheet gives
				// an empty prefix.
				bool flag8 = text2 == string.Empty;
				if (flag8)
				{
					text = "!";
				}
			}
			return text;
		}
		/// <summary>
		/// In the Invalid mode and with the format unlocked, the book part comes from FormatWith
		/// with index - 1 (index 1 passes 0), and a non-empty result forces quoting. Otherwise an
		/// index above format.Decimals drops the book part, and any other index is written as
		/// "[index]". The sheet name is appended in every case.
		/// </summary>
		private string GetSheetPrefix(string defaultSheet, IDisplayFormat2 format)
		{
			string text = string.Empty;
			bool flag = false;
			bool flag2 = this.WorkbookIndex >= 0;
			if (flag2)
			{
				bool flag3 = format != null && format.Alignment == OutputFormat.Invalid && !format.IsLocked;
				if (flag3)
				{
					text = format.FormatWith(this.WorkbookIndex - 1, this.SheetName);
					bool flag4 = !string.IsNullOrEmpty(text);
					if (flag4)
					{
						flag = true;
					}
				}
				else
				{
					bool flag5 = format != null && this.WorkbookIndex > format.Decimals;
					if (flag5)
					{
						text = string.Empty;
					}
					else
					{
						text = "[" + this.WorkbookIndex.ToString() + "]";
					}
				}
			}
			else
			{
				bool flag6 = !string.IsNullOrEmpty(this.BookName);
				if (flag6)
				{
					text = this.BookName;
					flag = true;
				}
			}
			string text2 = this.SheetName;
			bool flag7 = text2 == null;
			if (flag7)
			{
				text2 = defaultSheet;
			}
			bool flag8 = !string.IsNullOrEmpty(text2);
			if (flag8)
			{
				text += text2;
			}
			bool flag9 = !string.IsNullOrEmpty(text);
			if (flag9)
			{
				OutputFormat outputFormat = (format != null) ? format.Alignment : OutputFormat.Invalid;
				bool flag10 = flag || CellReference.NeedsQuotes(text2);
				if (flag10)
				{
					text = "'" + text.Replace("'", "''") + "'";
				}
				text += "!";
			}
			else
			{
				bool flag11 = text2 == string.Empty;
				if (flag11)
				{
					text = "!";
				}
			}
			return text;
		}
		/// <summary>
		/// Name has already been stripped, so the constructor no longer sees "_xlop.";
		/// IsOperatorName is therefore copied explicitly.
		/// </summary>
		public override FormulaToken Clone()
		{
			return new NameToken(this.Name, this.WorkbookIndex, this.SheetName, (int)this.StartPosition, (int)this.EndPosition)
			{
				NeedsPrefix = base.NeedsPrefix,
				BookName = this.BookName,
				Resolver = this.Resolver,
				IsScoped = this.IsScoped,
				IsFutureName = this.IsFutureName,
				IsOperatorName = this.IsOperatorName
			};
		}
		private static string EtaPrefix
		{
			get
			{
				return "_xleta.";
			}
		}
		/// <summary>
		/// text collects the prefix and text2 the body; the two are written back to back.
		/// </summary>
		public override void Write(FormulaWriter writer, ParsedFormula formula)
		{
			string text = string.Empty;
			string text2 = string.Empty;
			bool flag = formula.Alignment != OutputFormat.Invalid && base.NeedsPrefix && !this.Name.StartsWith("_xlpm.") && !this.Name.StartsWith("_xlop.");
			// In a non-Invalid mode with NeedsPrefix, the qualified name is placed after "_xlop."
			// or "_xlpm.".
			if (flag)
			{
				text2 = this.GetSheetPrefix(null, formula) + this.Name;
				text = this.IsOperatorName ? "_xlop." : "_xlpm.";
			}
			else
			{
				bool flag2 = this.IsScoped && this.IsFutureName;
				if (flag2)
				{
					text2 = this.Name;
				}
				else
				{
					// A scoped name in the Invalid mode gets "_xleta." only when Span.ex finds it
					// or some worksheet's dl.ex finds it. When Span is null it stays bare.
					bool flag3 = this.IsScoped && formula.Alignment == OutputFormat.Invalid;
					if (flag3)
					{
						bool flag4 = false;
						if (formula.Span != null)
						{
							bool flag5 = formula.Span.ex(this.Name) != null;
							if (flag5)
							{
								flag4 = true;
							}
							else
							{
								foreach (IWorksheet3 current in formula.Span.ei.cy)
								{
									bool flag6 = current.dl.ex(this.Name) != null;
									if (flag6)
									{
										flag4 = true;
										break;
									}
								}
							}
						}
						bool flag7 = flag4;
						if (flag7)
						{
							text = NameToken.EtaPrefix;
						}
						text2 = this.Name;
					}
					else
					{
						// In any non-Invalid mode, scoped names always get "_xleta.".
						bool flag8 = this.IsScoped && formula.Alignment != OutputFormat.Invalid;
						if (flag8)
						{
							text = NameToken.EtaPrefix;
							text2 = this.Name;
						}
						else
						{
							text = this.GetSheetPrefix(null, formula);
							text2 = this.Name;
						}
					}
				}
			}
			// Only the body is quoted, so "_xleta." with "a b" writes "_xleta.'a b'"; in the
			// NeedsPrefix branch the quotes also enclose the sheet qualifier.
			bool flag9 = text2.Contains(" ") && formula.IsOptional;
			if (flag9)
			{
				text2 = "'" + text2 + "'";
			}
			// Operator names in the Invalid mode are shown in brackets, as "[name]".
			bool flag10 = this.IsOperatorName && formula.Alignment == OutputFormat.Invalid;
			if (flag10)
			{
				writer.Append("[");
			}
			writer.Append(text + text2);
			bool flag11 = this.IsOperatorName && formula.Alignment == OutputFormat.Invalid;
			if (flag11)
			{
				writer.Append("]");
			}
			this.WriteArrayRows(writer, formula);
		}
		/// <summary>
		/// Null, empty and "#REF" need no quotes. The first character must be a letter or '_', or a
		/// '[' that opens a bracket. Later characters must be ASCII letters, digits or '_', and the
		/// only other character allowed is one ']' after index 1 that closes that bracket.
		/// "[1]Name" passes, while "A-B" and "[]x" need quotes.
		/// </summary>
		internal static bool RequiresQuotes(string name)
		{
			bool flag = string.IsNullOrEmpty(name);
			if (flag)
			{
				return false;
			}
			bool inBracket = false;
			bool flag2 = name == "#REF";
			if (flag2)
			{
				return false;
			}
			bool flag3 = !char.IsLetter(name[0]) && name[0] != '_';
			if (flag3)
			{
				bool flag4 = name[0] == '[';
				if (flag4)
				{
					inBracket = true;
				}
				else
				{
					return true;
				}
			}
			for (int i = 1; i < name.Length; i++)
			{
				char ch = name[i];
				bool flag5 = (ch >= 'A' && ch <= 'Z') || (ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9') || ch == '_';
				if (!flag5)
				{
					bool flag6 = i > 1 && inBracket && ch == ']';
					if (flag6)
					{
						inBracket = false;
					}
					else
					{
						return true;
					}
				}
			}
			bool parsed;
			// A name that parses as a boolean, such as "TRUE" or "false", still needs quotes.
			return bool.TryParse(name, out parsed);
		}
	}
}
