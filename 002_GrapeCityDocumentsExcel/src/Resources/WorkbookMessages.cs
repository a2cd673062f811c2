/*
 * Supplies localized messages for workbook operations: a password length limit, refusals to delete
 * or insert cells inside tables, pivot tables, merged or formula ranges and filter ranges, and a
 * refusal to change part of an array. A single ResourceStore built by the static constructor holds
 * them. Each message is a property that looks up its key with no culture and a Get method that
 * forwards a CultureInfo, and LookupString reaches any key. Two entries have ko text and the eight
 * delete and insert entries do not.
 */
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Resources
{
    /// <summary>
    /// All state is the one store below, shared by every caller in the process.
    /// </summary>
    internal static class WorkbookMessages
    {
        /// <summary>
        /// Filled by the static constructor, which the runtime runs before the first access to any
        /// member, so getters never read it unassigned.
        /// </summary>
        static ResourceStore strings;

        /// <summary>
        /// The text states a 255-character limit as part of the message only, and nothing here
        /// enforces it, so a changed limit has to be copied into all four language variants.
        /// </summary>
        public static string WorkbookPasswordLimit => strings.GetString("WorkBook_Password_Limitation_Exception");

        /// <summary>
        /// Delete and insert messages come in four matching pairs, for table, pivot table,
        /// merged-or-formula range and filter range, with English wording that differs only in the
        /// verb.
        /// </summary>
        public static string DeleteInTable => strings.GetString("DeleteCellsInTableException");

        /// <summary>
        /// Has en, zh and ja text but no ko entry, like the other seven delete and insert messages.
        /// </summary>
        public static string DeleteInPivotTable => strings.GetString("DeleteCellsInPivotTableException");

        /// <summary>
        /// Covers both merged cells and formula ranges in one message; no separate key exists for
        /// either case.
        /// </summary>
        public static string DeleteInMergedOrFormulaRange => strings.GetString("DeleteCellsInMergeCellOrFormulaRangeException");

        /// <summary>
        /// Delete twin of InsertInFilterRange; both refer to cells in a filter range.
        /// </summary>
        public static string DeleteInFilterRange => strings.GetString("DeleteCellsInFilterRangeException");

        /// <summary>
        /// Mirror of DeleteInTable; the English text differs only in insert cells in versus delete
        /// cells in.
        /// </summary>
        public static string InsertInTable => strings.GetString("InsertCellsInTableException");

        /// <summary>
        /// Insert twin of DeleteInPivotTable, again without a ko entry.
        /// </summary>
        public static string InsertInPivotTable => strings.GetString("InsertCellsInPivotTableException");

        /// <summary>
        /// The key names MergeCell and FormulaRange together, matching its delete twin except for
        /// the first word.
        /// </summary>
        public static string InsertInMergedOrFormulaRange => strings.GetString("InsertCellsInMergeCellOrFormulaRangeException");

        public static string InsertInFilterRange => strings.GetString("InsertCellsInFilterRangeException");

        /// <summary>
        /// Returns the text about not changing part of an array; its ko variant ends with a
        /// trailing space, unlike the other three.
        /// </summary>
        public static string InvalidSortReference => strings.GetString("Exception_InvalidSortReference");

        /// <summary>
        /// Each Get method uses the same key as its property but passes the caller's CultureInfo to
        /// the store rather than leaving the culture unspecified.
        /// </summary>
        public static string GetWorkbookPasswordLimit(CultureInfo culture)
        {
            return strings.GetString("WorkBook_Password_Limitation_Exception", culture);
        }

        /// <summary>
        /// For a ko culture there is no Korean text under this key, so the outcome depends on how
        /// ResourceStore treats a missing language.
        /// </summary>
        public static string GetDeleteInTable(CultureInfo culture)
        {
            return strings.GetString("DeleteCellsInTableException", culture);
        }

        /// <summary>
        /// Same language coverage as GetDeleteInTable: en, zh and ja.
        /// </summary>
        public static string GetDeleteInPivotTable(CultureInfo culture)
        {
            return strings.GetString("DeleteCellsInPivotTableException", culture);
        }

        /// <summary>
        /// One message for both merged-cell and formula-range conflicts, in every language present.
        /// </summary>
        public static string GetDeleteInMergedOrFormulaRange(CultureInfo culture)
        {
            return strings.GetString("DeleteCellsInMergeCellOrFormulaRangeException", culture);
        }

        /// <summary>
        /// Returns the filter-range refusal for the given culture; the key differs from its insert
        /// counterpart only in its first word.
        /// </summary>
        public static string GetDeleteInFilterRange(CultureInfo culture)
        {
            return strings.GetString("DeleteCellsInFilterRangeException", culture);
        }

        /// <summary>
        /// Insert counterpart of GetDeleteInTable, with the same three languages.
        /// </summary>
        public static string GetInsertInTable(CultureInfo culture)
        {
            return strings.GetString("InsertCellsInTableException", culture);
        }

        /// <summary>
        /// Culture-explicit form of InsertInPivotTable; only en, zh and ja exist.
        /// </summary>
        public static string GetInsertInPivotTable(CultureInfo culture)
        {
            return strings.GetString("InsertCellsInPivotTableException", culture);
        }

        /// <summary>
        /// Insert counterpart of GetDeleteInMergedOrFormulaRange; like it, no ko entry exists.
        /// </summary>
        public static string GetInsertInMergedOrFormulaRange(CultureInfo culture)
        {
            return strings.GetString("InsertCellsInMergeCellOrFormulaRangeException", culture);
        }

        /// <summary>
        /// Culture-explicit form of InsertInFilterRange with the same three languages.
        /// </summary>
        public static string GetInsertInFilterRange(CultureInfo culture)
        {
            return strings.GetString("InsertCellsInFilterRangeException", culture);
        }

        /// <summary>
        /// One of two entries here with ko text; the other is the password limit.
        /// </summary>
        public static string GetInvalidSortReference(CultureInfo culture)
        {
            return strings.GetString("Exception_InvalidSortReference", culture);
        }

        /// <summary>
        /// Any key from the constructor can be passed, including the ten wrapped above; keys absent
        /// from the store are handled by ResourceStore, not here.
        /// </summary>
        public static string LookupString(string key)
        {
            return strings.GetString(key);
        }

        /// <summary>
        /// Culture-explicit form of the lookup above.
        /// </summary>
        public static string LookupString(string key, CultureInfo culture)
        {
            return strings.GetString(key, culture);
        }


        /// <summary>
        /// Runs once before first use; each key literal must match those in the properties and Get
        /// methods character for character, as nothing else connects them.
        /// </summary>
        static WorkbookMessages()
        {
            // Entries map two-letter language codes to text. Eight of the ten have no ko code, so
            // their language sets differ from those of the other two entries.
            strings = new ResourceStore(
                new ResourceEntry[]
                            {
                              new ResourceEntry(
                                  "WorkBook_Password_Limitation_Exception",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "The maximum password length is 255 characters."
                                                  },
                                                  {
                                                    "zh",
                                                    "密码最大长度为255个字符。"
                                                  },
                                                  {
                                                    "ja",
                                                    "最大のパスワード長は255文字です。"
                                                  },
                                                  {
                                                    "ko",
                                                    "최대 비밀번호 길이는 255자입니다."
                                                  }
                                                }),
                              new ResourceEntry(
                                  "DeleteCellsInTableException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "This is an illegal operation because it would delete cells in a table."
                                                  },
                                                  {
                                                    "zh",
                                                    "该操作不合法因为该操作会删除表格中的单元格。"
                                                  },
                                                  {
                                                    "ja",
                                                    "これはテーブル内のセルを削除しようとする不正な操作です。"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "DeleteCellsInPivotTableException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "This is an illegal operation because it would delete cells in a pivot table."
                                                  },
                                                  {
                                                    "zh",
                                                    "该操作不合法因为该操作会删除数据透视表中的单元格。"
                                                  },
                                                  {
                                                    "ja",
                                                    "これはピボットテーブル内のセルを削除しようとする不正な操作です。"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "DeleteCellsInMergeCellOrFormulaRangeException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "This is an illegal operation because it would delete cells within merged cells or a formula range."
                                                  },
                                                  {
                                                    "zh",
                                                    "该操作不合法因为该操作会删除合并单元格或公式区域中的部分单元格。"
                                                  },
                                                  {
                                                    "ja",
                                                    "これは結合されたセルや数式の範囲を含むセルを削除しようとする不正な操作です。"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "DeleteCellsInFilterRangeException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "This is an illegal operation because it would delete cells in a filter range."
                                                  },
                                                  {
                                                    "zh",
                                                    "该操作不合法因为该操作会删除中的筛选器区域的单元格。"
                                                  },
                                                  {
                                                    "ja",
                                                    "これはフィルタの範囲内のセルを削除しようとする不正な操作です。"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "InsertCellsInTableException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "This is an illegal operation because it would insert cells in a table."
                                                  },
                                                  {
                                                    "zh",
                                                    "该操作不合法因为该操作会在表格中插入单元格。"
                                                  },
                                                  {
                                                    "ja",
                                                    "これはテーブルにセルを挿入しようとする不正な操作です。"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "InsertCellsInPivotTableException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "This is an illegal operation because it would insert cells in a pivot table."
                                                  },
                                                  {
                                                    "zh",
                                                    "该操作不合法因为该操作会在数据透视表中插入单元格。"
                                                  },
                                                  {
                                                    "ja",
                                                    "これはピボットテーブルにセルを挿入しようとする不正な操作です。"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "InsertCellsInMergeCellOrFormulaRangeException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "This is an illegal operation because it would insert cells within merged cells or a formula range."
                                                  },
                                                  {
                                                    "zh",
                                                    "该操作不合法因为该操作会在合并单元格或公式区域中插入单元格。"
                                                  },
                                                  {
                                                    "ja",
                                                    "これは結合されたセル内や数式の範囲内にセルを挿入しようとする不正な操作です。"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "InsertCellsInFilterRangeException",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "This is an illegal operation because it would insert cells in a filter range."
                                                  },
                                                  {
                                                    "zh",
                                                    "该操作不合法因为该操作会在筛选器区域插入单元格。"
                                                  },
                                                  {
                                                    "ja",
                                                    "これはフィルタの範囲内にセルを挿入しようとする不正な操作です。"
                                                  }
                                                }),
                              new ResourceEntry(
                                  "Exception_InvalidSortReference",
                                  new Dictionary<string, string>()
                                                {
                                                  {
                                                    "en",
                                                    "You can't change part of an array."
                                                  },
                                                  {
                                                    "zh",
                                                    "你无法修改数组的部分内容。"
                                                  },
                                                  {
                                                    "ja",
                                                    "配列の一部を変更することはできません。"
                                                  },
                                                  {
                                                    "ko",
                                                    "배열의 일부만 변경할 수는 없습니다. "
                                                  }
                                                })
                            });
        }

    }
}
