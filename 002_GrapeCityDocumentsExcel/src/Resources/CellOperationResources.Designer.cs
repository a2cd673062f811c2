using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Resources
{
    internal static class CellOperationResources
    {
        static ResourceStore resources;
        public static string WorkbookPasswordLimitationMessage
        {
            get { return resources.GetString("WorkBook_Password_Limitation_Exception"); }
        }

        public static string DeleteCellsInTableMessage
        {
            get { return resources.GetString("DeleteCellsInTableException"); }
        }

        public static string DeleteCellsInPivotTableMessage
        {
            get { return resources.GetString("DeleteCellsInPivotTableException"); }
        }

        public static string DeleteCellsInMergedOrFormulaMessage
        {
            get { return resources.GetString("DeleteCellsInMergeCellOrFormulaRangeException"); }
        }

        public static string DeleteCellsInFilterRangeMessage
        {
            get { return resources.GetString("DeleteCellsInFilterRangeException"); }
        }

        public static string InsertCellsInTableMessage
        {
            get { return resources.GetString("InsertCellsInTableException"); }
        }

        public static string InsertCellsInPivotTableMessage
        {
            get { return resources.GetString("InsertCellsInPivotTableException"); }
        }

        public static string InsertCellsInMergedOrFormulaMessage
        {
            get { return resources.GetString("InsertCellsInMergeCellOrFormulaRangeException"); }
        }

        public static string InsertCellsInFilterRangeMessage
        {
            get { return resources.GetString("InsertCellsInFilterRangeException"); }
        }

        public static string InvalidSortReferenceMessage
        {
            get { return resources.GetString("Exception_InvalidSortReference"); }
        }

        public static string GetWorkbookPasswordLimitationMessage(CultureInfo culture)
        {
            return resources.GetString("WorkBook_Password_Limitation_Exception", culture);
        }

        public static string GetDeleteCellsInTableMessage(CultureInfo culture)
        {
            return resources.GetString("DeleteCellsInTableException", culture);
        }

        public static string GetDeleteCellsInPivotTableMessage(CultureInfo culture)
        {
            return resources.GetString("DeleteCellsInPivotTableException", culture);
        }

        public static string GetDeleteCellsInMergedOrFormulaMessage(CultureInfo culture)
        {
            return resources.GetString("DeleteCellsInMergeCellOrFormulaRangeException", culture);
        }

        public static string GetDeleteCellsInFilterRangeMessage(CultureInfo culture)
        {
            return resources.GetString("DeleteCellsInFilterRangeException", culture);
        }

        public static string GetInsertCellsInTableMessage(CultureInfo culture)
        {
            return resources.GetString("InsertCellsInTableException", culture);
        }

        public static string GetInsertCellsInPivotTableMessage(CultureInfo culture)
        {
            return resources.GetString("InsertCellsInPivotTableException", culture);
        }

        public static string GetInsertCellsInMergedOrFormulaMessage(CultureInfo culture)
        {
            return resources.GetString("InsertCellsInMergeCellOrFormulaRangeException", culture);
        }

        public static string GetInsertCellsInFilterRangeMessage(CultureInfo culture)
        {
            return resources.GetString("InsertCellsInFilterRangeException", culture);
        }

        public static string GetInvalidSortReferenceMessage(CultureInfo culture)
        {
            return resources.GetString("Exception_InvalidSortReference", culture);
        }

        public static string GetByKey(string key)
        {
            return resources.GetString(key);
        }

        public static string GetByKeyForCulture(string key, CultureInfo culture)
        {
            return resources.GetString(key, culture);
        }

        static CellOperationResources()
        {
            resources = new ResourceStore(new ResourceEntry[]
            {
                new ResourceEntry
                (
                    "WorkBook_Password_Limitation_Exception", new Dictionary<string, string>
                    {
                        {"en", "The maximum password length is 255 characters."},
                        {"zh", "密码最大长度为255个字符。"},
                        {"ja", "最大のパスワード長は255文字です。"},
                        {"ko", "최대 비밀번호 길이는 255자입니다."},
                    }
                ),
                new ResourceEntry
                (
                    "DeleteCellsInTableException", new Dictionary<string, string>
                    {
                        {"en", "This is an illegal operation because it would delete cells in a table."},
                        {"zh", "该操作不合法因为该操作会删除表格中的单元格。"},
                        {"ja", "これはテーブル内のセルを削除しようとする不正な操作です。"}
                    }
                ),
                new ResourceEntry
                (
                    "DeleteCellsInPivotTableException", new Dictionary<string, string>
                    {
                        {"en", "This is an illegal operation because it would delete cells in a pivot table."},
                        {"zh", "该操作不合法因为该操作会删除数据透视表中的单元格。"},
                        {"ja", "これはピボットテーブル内のセルを削除しようとする不正な操作です。"}
                    }
                ),
                new ResourceEntry
                (
                    "DeleteCellsInMergeCellOrFormulaRangeException", new Dictionary<string, string>
                    {
                        {
                            "en",
                            "This is an illegal operation because it would delete cells within merged cells or a formula range."
                        },
                        {"zh", "该操作不合法因为该操作会删除合并单元格或公式区域中的部分单元格。"},
                        {"ja", "これは結合されたセルや数式の範囲を含むセルを削除しようとする不正な操作です。"}
                    }
                ),
                new ResourceEntry
                (
                    "DeleteCellsInFilterRangeException", new Dictionary<string, string>
                    {
                        {"en", "This is an illegal operation because it would delete cells in a filter range."},
                        {"zh", "该操作不合法因为该操作会删除中的筛选器区域的单元格。"},
                        {"ja", "これはフィルタの範囲内のセルを削除しようとする不正な操作です。"}
                    }
                ),
                new ResourceEntry
                (
                    "InsertCellsInTableException", new Dictionary<string, string>
                    {
                        {"en", "This is an illegal operation because it would insert cells in a table."},
                        {"zh", "该操作不合法因为该操作会在表格中插入单元格。"},
                        {"ja", "これはテーブルにセルを挿入しようとする不正な操作です。"}
                    }
                ),
                new ResourceEntry
                (
                    "InsertCellsInPivotTableException", new Dictionary<string, string>
                    {
                        {"en", "This is an illegal operation because it would insert cells in a pivot table."},
                        {"zh", "该操作不合法因为该操作会在数据透视表中插入单元格。"},
                        {"ja", "これはピボットテーブルにセルを挿入しようとする不正な操作です。"}
                    }
                ),
                new ResourceEntry
                (
                    "InsertCellsInMergeCellOrFormulaRangeException", new Dictionary<string, string>
                    {
                        {
                            "en",
                            "This is an illegal operation because it would insert cells within merged cells or a formula range."
                        },
                        {"zh", "该操作不合法因为该操作会在合并单元格或公式区域中插入单元格。"},
                        {"ja", "これは結合されたセル内や数式の範囲内にセルを挿入しようとする不正な操作です。"}
                    }
                ),
                new ResourceEntry
                (
                    "InsertCellsInFilterRangeException", new Dictionary<string, string>
                    {
                        {"en", "This is an illegal operation because it would insert cells in a filter range."},
                        {"zh", "该操作不合法因为该操作会在筛选器区域插入单元格。"},
                        {"ja", "これはフィルタの範囲内にセルを挿入しようとする不正な操作です。"}
                    }
                ),
                new ResourceEntry
                (
                    "Exception_InvalidSortReference", new Dictionary<string, string>
                    {
                        { "en", "You can't change part of an array." },
                        { "zh", "你无法修改数组的部分内容。" },
                        { "ja", "配列の一部を変更することはできません。" },
                        { "ko", "배열의 일부만 변경할 수는 없습니다. " },
                    }
                )
            });
        }
    }
}
