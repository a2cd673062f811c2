/*
 * Supplies the localized text of template-processing messages from one ResourceStore that the
 * static constructor fills. Each message has a property that asks the store by key with no culture
 * and a Get method that passes a CultureInfo. The two LookupString overloads do the same for any
 * key string. Entries map language codes to text: three carry en, zh, ja and ko, one carries only
 * en, and one adds de.
 */
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Resources
{
    internal static class TemplateMessages
    {
        /// <summary>
        /// Assigned once by the static constructor, which the runtime runs before the first access
        /// to any member, so no getter reads it unassigned.
        /// </summary>
        static ResourceStore strings;

        /// <summary>
        /// Only an en text exists for this key, so what a request for another language returns
        /// depends on how ResourceStore handles a missing language.
        /// </summary>
        public static string WorksheetNameNull => strings.GetString("Exception_Template_WorksheetNameCanNotBeNull");

        /// <summary>
        /// Every language variant starts with a space, so text concatenated in front of it stays
        /// separated from the message.
        /// </summary>
        public static string InvalidFunctionName => strings.GetString("Template_InvalidFunctionName");

        /// <summary>
        /// The ja and ko entries hold the same English sentence as en, and the zh entry ends in a
        /// full-width comma rather than a period.
        /// </summary>
        public static string CircularReference => strings.GetString("TemplateHasCircularReferenceException");

        /// <summary>
        /// Composite format string with three slots, and {1}{2} sit side by side with no separator,
        /// so string.Format(text, "x.y", "B", 3) under en gives: The template syntax "x.y" in cell
        /// B3 is invalid. Please check it.
        /// </summary>
        public static string InvalidTemplateSyntax => strings.GetString("Template_InvalidTemplateSyntax");
        /// <summary>
        /// Five languages are present here, including de, which no other entry in this class has.
        /// </summary>
        public static string InvalidFilterDataSource => strings.GetString("Template_InvalidFilterDataSource");

        /// <summary>
        /// Each Get method reuses its property's key but forwards the caller's CultureInfo, so a
        /// message can be produced for a culture the store would not pick on its own.
        /// </summary>
        public static string GetWorksheetNameNull(CultureInfo culture)
        {
            return strings.GetString("Exception_Template_WorksheetNameCanNotBeNull", culture);
        }

        public static string GetInvalidFunctionName(CultureInfo culture)
        {
            return strings.GetString("Template_InvalidFunctionName", culture);
        }

        /// <summary>
        /// Asking for ja or ko still returns the English sentence, because those entries store it
        /// unchanged.
        /// </summary>
        public static string GetCircularReference(CultureInfo culture)
        {
            return strings.GetString("TemplateHasCircularReferenceException", culture);
        }

        /// <summary>
        /// The zh variant puts the cell before the expression and the ja variant drops the closing
        /// request to check, but both keep the same placeholder numbers, so the argument order is
        /// identical for every language.
        /// </summary>
        public static string GetInvalidTemplateSyntax(CultureInfo culture)
        {
            return strings.GetString("Template_InvalidTemplateSyntax", culture);
        }
        public static string GetInvalidFilterDataSource(CultureInfo culture)
        {
            return strings.GetString("Template_InvalidFilterDataSource", culture);
        }

        /// <summary>
        /// Reaches any key spelled exactly as in the constructor, not only the five wrapped above;
        /// what happens for an unknown key is decided by ResourceStore.
        /// </summary>
        public static string LookupString(string key)
        {
            return strings.GetString(key);
        }

        /// <summary>
        /// Culture-explicit form of the lookup above, forwarding the CultureInfo unchanged.
        /// </summary>
        public static string LookupString(string key, CultureInfo culture)
        {
            return strings.GetString(key, culture);
        }

        /// <summary>
        /// All entries are built here in one array. A new message needs a ResourceEntry here plus,
        /// if wanted, a property and Get method using the same key literal, since nothing but that
        /// string links them.
        /// </summary>
        static TemplateMessages()
        {
            // Each ResourceEntry pairs a key with a dictionary from language code to text; the
            // codes used are two-letter ones such as en and zh, not region-specific culture names.
            strings = new ResourceStore(
                new ResourceEntry[]
                            {
                              new ResourceEntry(
                                  "Exception_Template_WorksheetNameCanNotBeNull",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "Worksheet name can't be null or empty string."
                                                  }
                                                }),
                              new ResourceEntry(
                                  "Template_InvalidFunctionName",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    " cell contains unsupported functions."
                                                  },
                                                  {
                                                    "zh",
                                                    " 单元格中包含不支持的函数。"
                                                  },
                                                  {
                                                    "ja",
                                                    " セルにサポートされていない関数が含まれています。"
                                                  },
                                                  {
                                                    "ko",
                                                    " 셀에 지원되지 않는 함수가 포함되어 있습니다."
                                                  }
                                                }),
                              new ResourceEntry(
                                  "TemplateHasCircularReferenceException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "There is a circular reference in the template"
                                                  },
                                                  {
                                                    "zh",
                                                    "存在一个循环引用在模板中，"
                                                  },
                                                  {
                                                    "ja",
                                                    "There is a circular reference in the template"
                                                  },
                                                  {
                                                    "ko",
                                                    "There is a circular reference in the template"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "Template_InvalidTemplateSyntax",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "The template syntax \"{0}\" in cell {1}{2} is invalid. Please check it."
                                                  },
                                                  {
                                                    "zh",
                                                    "单元格 {1}{2} 中的模板语法 \"{0}\" 非法。请检查。"
                                                  },
                                                  {
                                                    "ja",
                                                    "セル {1}{2} 内のテンプレート構文「{0}」は無効です。"
                                                  },
                                                  {
                                                    "ko",
                                                    "셀 {1}{2}의 템플릿 구문 \"{0}\"이(가) 잘못되었습니다. 확인해 주세요."
                                                  }
                                                }),
                              new ResourceEntry(
                                  "Template_InvalidFilterDataSource",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "The filter must be used with one or more table data sources."
                                                  },
                                                  {
                                                    "zh",
                                                    "过滤器必须与一个或多个表数据源一起使用。"
                                                  },
                                                  {
                                                    "ja",
                                                    "フィルターは、1つ以上のテーブルデータソースと組み合わせて使用する必要があります。"
                                                  },
                                                  {
                                                    "ko",
                                                    "필터는 단일 또는 다중 테이블 데이터 소스와 함께 사용해야 합니다."
                                                  },
                                                  {
                                                    "de",
                                                    "Der Filter muss mit einer oder mehreren Tabellendatenquellen verwendet werden."
                                                  }
                                                })
                            });
        }
    }
}
