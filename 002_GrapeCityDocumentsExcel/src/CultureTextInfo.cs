/*
 * Wraps a TextInfo to give culture-aware case conversion, list separator and code page access,
 * plus a per-character width class used for double-byte text handling. Create returns one cached
 * instance per TextInfo and picks the subclass by culture. Single-byte cultures get a fixed Single
 * width. zh-CN and ja-JP get bitmap tables. Other multi-byte cultures measure the bytes a
 * character needs in their ANSI code page.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// 文字列の中の全角文字や半角文字、その他各地域固有の文字を考慮して文字列の幅を計算する機能のベースとなるabstractクラス。
	/// </summary>
	internal abstract class CultureTextInfo
	{
		protected static readonly ILogger Logger = AppLogger.CreateLogger<CultureTextInfo>();

		private readonly TextInfo textInfo;
		/// <summary>
		/// Null until IsDbcs is first read; after that it holds the cached result.
		/// </summary>
		private bool? isDbcs;

		protected CultureTextInfo(TextInfo textInfo)
		{
			this.textInfo = textInfo;
		}

		/// <summary>
		/// 文字の識別子
		/// </summary>
		public abstract CharWidth GetCharWidth(char wch);

		public string ListSeparator
		{
			get { return textInfo.ListSeparator; }
			// The setter writes into the wrapped TextInfo, which is shared through the cache. A
			// read-only TextInfo makes it throw InvalidOperationException.
			set { textInfo.ListSeparator = value; }
		}

		public string ToLowerString(string text)
		{
			return textInfo.ToLower(text);
		}

		public char ToLowerChar(char ch)
		{
			return textInfo.ToLower(ch);
		}

		public string ToUpperString(string text)
		{
			return textInfo.ToUpper(text);
		}

		public char ToUpperChar(char ch)
		{
			return textInfo.ToUpper(ch);
		}

		public static CultureTextInfo Create(TextInfo textInfo)
		{
			return CultureTextInfoFactory.GetOrCreate(textInfo);
		}

		/// <summary>
		/// Returns the IsSingleByteCode result for this culture, computed on first access and
		/// reused after that.
		/// </summary>
		public bool IsDbcs
		{
			get
			{
				if (!isDbcs.HasValue)
				{
					isDbcs = IsSingleByteCode(textInfo);
				}
				return isDbcs.Value;
			}
		}

		public int AnsiCodePage
		{
			get { return textInfo.ANSICodePage; }
		}

		public static bool IsSingleByteCode(TextInfo textInfo)
		{
			// The LCID is cast straight to the language-id enum. The listed CJK cultures answer
			// false and the listed English and invariant cultures answer true, without consulting
			// any encoding.
			FormatContext.LanguageCodeId languageId = (FormatContext.LanguageCodeId)textInfo.LCID;
			switch (languageId)
			{
				case FormatContext.LanguageCodeId.zh_TW:
				case FormatContext.LanguageCodeId.ja_JP:
				case FormatContext.LanguageCodeId.ko_KR:
				case FormatContext.LanguageCodeId.zh_CN:
				case FormatContext.LanguageCodeId.zh_HK:
				case FormatContext.LanguageCodeId.zh_MO:
					return false;
				case FormatContext.LanguageCodeId.Invariant:
				case FormatContext.LanguageCodeId.en_US:
				case FormatContext.LanguageCodeId.en_GB:
				case FormatContext.LanguageCodeId.en_AU:
					return true;
				default:
					bool isSingleByte;
					try
					{
						// Any other culture asks the encoding system. On .NET Core most ANSI code
						// pages need a registered CodePagesEncodingProvider. If the lookup fails,
						// the failure is logged and the culture is treated as single-byte.
						isSingleByte = Encoding.GetEncoding(textInfo.ANSICodePage).IsSingleByte;
					}
					catch (Exception ex)
					{
						Logger.LogWarning(ex, "To make multi-byte functions more accurate, you need to register code page encoding for '{CultureName}' before using this product. See https://docs.microsoft.com/en-us/dotnet/api/system.text.codepagesencodingprovider for instructions.", textInfo.CultureName);
						isSingleByte = true;
					}
					return isSingleByte;
			}
		}

		private static class CultureTextInfoFactory
		{
			/// <summary>
			/// Cache shared by all callers. The Synchronized attribute makes GetOrCreate lock on
			/// the type, so that method never touches the dictionary concurrently.
			/// </summary>
			private static readonly Dictionary<TextInfo, CultureTextInfo> Instances = new Dictionary<TextInfo, CultureTextInfo>();

			[MethodImpl(MethodImplOptions.Synchronized)]
			public static CultureTextInfo GetOrCreate(TextInfo textInfo)
			{
				CultureTextInfo result;
				if (!Instances.TryGetValue(textInfo, out result))
				{
					if (IsSingleByteCode(textInfo))
					{
						result = new SingleByteCultureText(textInfo);
					}
					else
					{
						// Among multi-byte cultures, only zh-CN and ja-JP get bitmap tables.
						// Others, such as ko-KR, fall to the encoding-based class, whose
						// constructor throws if the code page is unavailable; in that case nothing
						// is cached and the exception propagates.
						switch (textInfo.CultureName)
						{
							case "zh-CN":
								result = new ChineseSimplifiedText(textInfo);
								break;
							case "ja-JP":
								result = new JapaneseText(textInfo);
								break;
							default:
								result = new EncodingCultureText(textInfo);
								break;
						}
					}
					Instances.Add(textInfo, result);
				}
				return result;
			}
		}

		/// <summary>
		/// 文字の種類
		/// <para>漢字・日本語・中国語の場合はDouble</para>
		/// <para>ヨーロッパの文字・数字・記号の場合はSingle</para>
		/// </summary>
		internal enum CharWidth
		{
			/// <summary>
			/// 1バイトを必要とする文字
			/// </summary>
			Single = 0,

			/// <summary>
			/// 2バイトを必要とする文字
			/// </summary>
			Double = 1,

			/// <summary>
			/// 無なる文字の為、空白文字とみなす
			/// </summary>
			None = 2
		}
	}
}
