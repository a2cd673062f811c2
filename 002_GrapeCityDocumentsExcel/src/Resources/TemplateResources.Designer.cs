using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Resources
{
    internal static class TemplateResources
    {
        static ResourceStore resources;
        public static string WorksheetNameNullMessage
        {
            get { return resources.GetString("Exception_Template_WorksheetNameCanNotBeNull"); }
        }

        public static string InvalidFunctionNameMessage
        {
            get { return resources.GetString("Template_InvalidFunctionName"); }
        }

        public static string CircularReferenceMessage
        {
            get { return resources.GetString("TemplateHasCircularReferenceException"); }
        }

        public static string InvalidTemplateSyntaxMessage
        {
            get { return resources.GetString("Template_InvalidTemplateSyntax"); }
        }

        public static string InvalidFilterDataSourceMessage
        {
            get { return resources.GetString("Template_InvalidFilterDataSource"); }
        }

        public static string GetWorksheetNameNullMessage(CultureInfo culture) { return resources.GetString("Exception_Template_WorksheetNameCanNotBeNull", culture); }
        public static string GetInvalidFunctionNameMessage(CultureInfo culture) { return resources.GetString("Template_InvalidFunctionName", culture); }
        public static string GetCircularReferenceMessage(CultureInfo culture) { return resources.GetString("TemplateHasCircularReferenceException", culture); }
        public static string GetInvalidTemplateSyntaxMessage(CultureInfo culture) { return resources.GetString("Template_InvalidTemplateSyntax", culture); }
        public static string GetInvalidFilterDataSourceMessage(CultureInfo culture) { return resources.GetString("Template_InvalidFilterDataSource", culture); }
        public static string GetByKey(string key) { return resources.GetString(key); }
        public static string GetByKeyForCulture(string key, CultureInfo culture) { return resources.GetString(key, culture); }

        static TemplateResources()
        {
            resources = new ResourceStore(new ResourceEntry[]
            {
                new ResourceEntry
                (
                    "Exception_Template_WorksheetNameCanNotBeNull", new Dictionary<string, string>
                    {  {"en", "Worksheet name can't be null or empty string."}}
                ),
                new ResourceEntry
                (
                    "Template_InvalidFunctionName", new Dictionary<string, string>
                    {
                        {"en", " cell contains unsupported functions."},
                        {"zh", " 单元格中包含不支持的函数。"},
                        {"ja", " セルにサポートされていない関数が含まれています。"},
                        {"ko", " 셀에 지원되지 않는 함수가 포함되어 있습니다."},

                    }
                ),
                new ResourceEntry
                (
                    "TemplateHasCircularReferenceException", new Dictionary<string, string>
                    {
                        {"en", "There is a circular reference in the template"},
                        {"zh", "存在一个循环引用在模板中，"},
                        {"ja", "There is a circular reference in the template"},
                        {"ko", "There is a circular reference in the template"},
                    }
                ),
                new ResourceEntry
                (
                    "Template_InvalidTemplateSyntax", new Dictionary<string, string>
                    {
                        {"en", "The template syntax \"{0}\" in cell {1}{2} is invalid. Please check it."},
                        {"zh", "单元格 {1}{2} 中的模板语法 \"{0}\" 非法。请检查。"},
                        {"ja", "セル {1}{2} 内のテンプレート構文「{0}」は無効です。"},
                        {"ko", "셀 {1}{2}의 템플릿 구문 \"{0}\"이(가) 잘못되었습니다. 확인해 주세요."},
                    }
                ),
                new ResourceEntry
                (
                    "Template_InvalidFilterDataSource", new Dictionary<string, string>
                    {
                        {"en", "The filter must be used with one or more table data sources."},
                        {"zh", "过滤器必须与一个或多个表数据源一起使用。"},
                        {"ja", "フィルターは、1つ以上のテーブルデータソースと組み合わせて使用する必要があります。"},
                        {"ko", "필터는 단일 또는 다중 테이블 데이터 소스와 함께 사용해야 합니다."},
                        {"de", "Der Filter muss mit einer oder mehreren Tabellendatenquellen verwendet werden."},
                    }
                )
            });
        }
    }
}
