/*
 * Builds the table of user-facing texts, which are exception messages, pivot, outline and table
 * labels, formula error literals and watermark texts, that the rest of the library looks up by a
 * string key. Each entry pairs one key with a dictionary from a culture code to the text for that
 * culture. Most entries carry "en", "zh", "ja" and "ko". Pivot and table-item entries also add
 * "de", "de-DE", "de-CH", "it-CH" and "fr-CH", and a few carry only some of these. The whole table
 * is created once, inside the static constructor of this partial class, and stored in the
 * resourceLookup field declared elsewhere in the class.
 */
namespace GrapeCity.Documents.Excel.Resources
{
    internal static partial class LocalizedMessages
    {
        /// <summary>
        /// The runtime runs a static constructor at most once per application domain, before the
        /// first access to any static member of LocalizedMessages. So resourceLookup is filled
        /// before any lookup through this class can read it. If anything in this body throws, the
        /// type fails to initialise and every later use of LocalizedMessages throws
        /// TypeInitializationException. One example is a culture code written twice in the same
        /// dictionary initializer, which makes Dictionary.Add throw ArgumentException.
        /// </summary>
        static LocalizedMessages()
        {
            // Texts are stored exactly as written here, and the code does no substitution. Some
            // contain numbered slots such as {0}, {1} or {2}, and these only mean something when a
            // caller passes the text to a composite-format call with the same number of arguments.
            // For example, "Pivot_FunOfFieldName" with "Sum" and "Sales" formats to "Sum of Sales"
            // in "en" and to "Sum von Sales" in "de". Other texts end in ": " or ":" with nothing
            // after it, so the caller appends the value itself. Entries that lack a culture, such
            // as "ShowValueAs_NotSupportSetBaseField" with no "ja", depend on whatever fallback
            // ResourceStore applies.
            resourceLookup = new ResourceStore(new ResourceEntry[]
            {
                new ResourceEntry(
                    "CannotInsertCell",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Cannot insert new cells because it would push non-empty cells off the end of the worksheet. These non-empty cells might appear empty but have blank values, some formatting, or a formula. Delete enough rows or columns to make room for what you want to insert and then try again."},
                        {"zh", "无法插入新单元格，因为这会将非空单元格推出工作表的末尾。非空单元格可能表现为空，但包含空白值、样式或公式。删除足够的行或列以腾出空间，然后再尝试插入。"},
                        {"ja", "新しいセルを挿入できません。なぜなら、それにより、ワークシートの末尾から空でないセルが押し出されます。これらの空でないセルは空のように見えるかもしれませんが、空白の値、いくつかのフォーマット、または数式を持っています。挿入したいもののためのスペースを作るために十分な行や列を削除してから、再試行してください。"},
                        {"ko", "새로운 셀을 삽입할 수 없습니다. 왜냐하면, 그렇게하면 비어 있지 않은 셀들이 워크시트의 끝에서 밀려나게 되기 때문입니다. 이러한 비어 있지 않은 셀들은 빈 것처럼 보이지만, 빈 값, 일부 포맷팅 또는 공식을 가지고 있을 수 있습니다. 삽입하려는 내용을 위한 공간을 만들기 위해 충분한 행이나 열을 삭제한 다음 다시 시도하십시오."}
                    }
                ),
                new ResourceEntry(
                    "CalculatedItem_GroupedField",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This PivotTable report field is grouped. You can't add a calculated item to a grouped field."},
                        {"zh", "此数据透视表字段已分组，无法向分组字段中添加计算项。"},
                        {"ja", "このピボットテーブルのレポートのフィールドはグループ化されています。グループ化されたフィールドに集計アイテムを追加することはできません。"},
                        {"ko", "이 피벗 테이블 보고서 필드는 그룹화됩니다. 계산된 항목을 그룹화된 필드에 추가할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "CalculatedItem_InvalidItemName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "An item name cannot be found. Check that you've typed the name correctly and the item is present in the PivotTable report."},
                        {"zh", "找不到字段名称，请检查您是否输入了正确的名称且该字段存在于数据透视表中。"},
                        {"ja", "アイテム名が見つかりません。アイテム名が正しく入力されているか、ピボットテーブルのレポートにアイテムが存在するかを確認してください。"},
                        {"ko", "항목 이름을 찾을 수 없습니다. 이름을 올바르게 입력했으며 항목이 피벗 테이블 보고서에 있는지 확인합니다."}
                    }
                ),
                new ResourceEntry(
                    "CalculatedItem_OtherField",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Pivottable formulas can only refer to items in the same field as the calculated item."},
                        {"zh", "数据透视表公式只能引用与计算项相同字段的项。"},
                        {"ja", "ピボットテーブルの数式は、集計アイテムと同じフィールドのアイテムしか参照できません。"},
                        {"ko", "피벗 테이블 공식은 계산된 항목과 동일한 필드의 항목만 참조할 수 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "CurrentRangeAndRange2MustInSameSheet",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The range in the parameter must be on the same worksheet as the current range!"},
                        {"zh", "参数中的区域必须与当前区域位于同一工作表！"},
                        {"ja", "引数で指定する範囲は、現在の範囲と同じワークシート上に存在する必要があります。"},
                        {"ko", "매개 변수의 범위는 현재 범위와 동일한 워크시트에 있어야 합니다!"}
                    }
                ),
                new ResourceEntry(
                    "Exception_ArrayEmpty",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The array can't be empty."},
                        {"zh", "数组不能为空"},
                        {"ja", "配列を空にすることはできません。"},
                        {"ko", "배열은 비워둘 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Axis_NotEntireLine",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The selection must be entire row or column."},
                        {"zh", "选中范围必须是整行或整列。"},
                        {"ja", "行全体または列全体を選択する必要があります。"},
                        {"ko", "선택 범위는 전체 행 또는 열이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_BindingFailure_Prefix",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Binding failure:"},
                        {"zh", "绑定失败："},
                        {"ja", "バインディングに失敗しました："},
                        {"ko", "바인딩 실패:"}
                    }
                ),
                new ResourceEntry(
                    "Exception_CalcItemExist",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The item already exist."},
                        {"zh", "该项已存在。"},
                        {"ja", "既に存在するアイテムです。"},
                        {"ko", "항목이 이미 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_CalculatedFieldOrientation",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The field you are moving cannot be placed in that area of the report."},
                        {"zh", "当前字段不能放置在该区域。"},
                        {"ja", "移動しようとしているフィールドはレポートのその領域には配置できません。"},
                        {"ko", "이동 중인 필드를 보고서의 해당 영역에 배치할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ChartDataTable_NotSupportedChartType",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "There is no data table for this chart type. Only the following chart types have data table: Column, Line, Bar, Area."},
                        {"zh", "该图表类型没有数据表，只有以下几种类型有数据表：柱形图，折线图，条形图，面积图。"},
                        {"ja", "このチャートタイプにはデータテーブルがありません。データテーブルがあるチャートタイプは、縦棒／横棒／折れ線／面チャートのみです。"},
                        {"ko", "이 차트 유형에 대한 데이터 테이블이 없습니다. 다음 차트 유형에만 데이터 테이블이 있습니다. : Column, Line, Bar, Area."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ChartDataType_HasDataTableIsFalse",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Please set IChart.HasDataTable to true before using it."},
                        {"zh", "请在使用它之前先将IChart.HasDataTable设置为true。"},
                        {"ja", "IChart.HasDataTable を true に設定してからご使用ください。"},
                        {"ko", "사용하기 전에 IChart.HasDataTable를 true로 설정하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ChartSheet_HasNoChart",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "A chart sheet must contain a chart."},
                        {"zh", "一个chart sheet 必须有一个chart。"},
                        {"ja", "チャートシートには、必ずチャートが含まれていなければなりません。"},
                        {"ko", "차트 시트에는 차트가 들어 있어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Comment_AddFail",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Add comment failed."},
                        {"zh", "添加注释失败。"},
                        {"ja", "コメントの追加に失敗しました。"},
                        {"ko", "메모 추가에 실패했습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_CommentThreaded_AlreadyExistWhenAdding",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "There is already a comment or threaded comment exists in the current cell."},
                        {"zh", "CommentThread添加失败！"},
                        {"ja", "スレッド形式のコメントの追加に失敗しました。"},
                        {"ko", "주석 추가스레드가 실패했습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_CommentThreaded_ModifyWhenResolved",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Threaded comment can not be modified when it is resolved."},
                        {"zh", "当IsResolved为true时不能修改CommentThread"},
                        {"ja", "スレッド形式のコメントは、解決されると変更できなくなります。"},
                        {"ko", "스레드 주석이 확인되면 수정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ConditionalFormat_NoOperator",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The operator can't be None."},
                        {"zh", "运算符不能为空。"},
                        {"ja", "演算子は None にできません。"},
                        {"ko", "연산자가 없음일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_CopySheetError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Error occurred while copying sheet '{0}'."},
                        {"zh", "复制表 '{0}' 时出现错误。"},
                        {"ja", "シート '{0}' のコピー中にエラーが発生しました。"},
                        {"ko", "'{0}' 시트를 복사하는 동안 오류가 발생했습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Core_InvalidDateTime",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "DateTime exceeds the max value."},
                        {"zh", "DateTime超过最大值。"},
                        {"ja", "DateTime が最大値を超えています。"},
                        {"ko", "DateTime이 최댓값을 초과합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Core_InvalidDefaultValue",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't change the default value when count is greater than zero."},
                        {"zh", "当数量大于0时不可修改默认值。"},
                        {"ja", "数が 0 より大きい場合、デフォルト値は変更できません。"},
                        {"ko", "개수가 0보다 크면 기본값을 변경할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Core_KeyExist",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The key has already exist."},
                        {"zh", "该键已存在。"},
                        {"ja", "このキーは既に存在しています。"},
                        {"ko", "키가 이미 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Criteria1_Invalid",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "When op is AutoFilterOperator.Values, criterion1 must be an array."},
                        {"zh", "当op为AutoFilterOperator.Values时， criterion1必须是数组。"},
                        {"ja", "op が AutoFilterOperator.Values の場合、criterion1 は配列でなければなりません。"},
                        {"ko", "op가 AutoFilterOperator.Values인 경우, 조건 1은 배열이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_CustomView_InvalidOperation",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This workbook has table or pivottable, adding custom view is not allowed."},
                        {"zh", "该工作薄含有表格或者透视表格，则不允许添加自定义视图。"},
                        {"ja", "このワークブックにはテーブルまたはピボットテーブルが存在するため、カスタムビューを追加することはできません。"},
                        {"ko", "이 통합 문서에는 테이블 또는 피벗 테이블이 있으므로 사용자 정의 보기를 추가할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Data_ArrayFormulaWithMergeCell",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not set array formula in merged cells."},
                        {"zh", "不可在合并单元格中设置数组公式。"},
                        {"ja", "結合されたセルには配列式を設定できません。"},
                        {"ko", "병합된 셀에서 배열 수식을 설정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Data_CanNotCharacters",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't characters on cell whose value is not string."},
                        {"zh", "不可在值为非文本的单元格上进行字符操作。"},
                        {"ja", "値が文字列ではないセルの文字は使用できません。"},
                        {"ko", "값이 문자열이 아닌 셀에 문자를 입력할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Data_CanNotOperateOnMultipleRuns",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't change states of multiple runs."},
                        {"zh", "不可更改多个文本片段的状态。"},
                        {"ja", "複数実行の状態を変更することはできません。"},
                        {"ko", "다중 실행 상태를 변경할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Data_PartOfArrayIsChanged",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Cannot change part of an array."},
                        {"zh", "不可以修改一个数组的部分。"},
                        {"ja", "配列の一部を変更することはできません。"},
                        {"ko", "배열의 일부를 변경할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Data_Validation_No_Formula",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "You must enter a Formula."},
                        {"zh", "你必须输入一个公式。"},
                        {"ja", "式を設定する必要があります。"},
                        {"ko", "공식을 설정해야합니다"}
                    }
                ),
                new ResourceEntry(
                    "Exception_Data_WrongRankOfArray",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't set array whose rank is greater than 2."},
                        {"zh", "当Rank大于2时不可以设置数组。"},
                        {"ja", "ランクが 2 より大きい配列を設定することはできません。"},
                        {"ko", "순위가 2보다 큰 배열을 설정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_DataValidation_AlreadHasValidation",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The selection contains some cells that already have Data Validation settings."},
                        {"zh", "被选中的单元格已经含有数据验证设置。"},
                        {"ja", "選択範囲に、既にデータ検証設定があるセルが含まれています。"},
                        {"ko", "이미 데이터 유효성 검사 설정이 있는 셀이 선택 범위에 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_DataValidation_HasNoValidationCell",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The selection contains some cells without Data Validation settings."},
                        {"zh", "被选中的单元格未含有数据验证设置。"},
                        {"ja", "選択範囲に、データ検証設定がないセルが含まれています。"},
                        {"ko", "데이터 유효성 설정이 없는 셀이 선택 범위에 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_DataValidation_MultipleValidation",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The selection contains multiple Data Validation settings."},
                        {"zh", "选中范围包含多个数据验证设置。"},
                        {"ja", "選択範囲に、複数のデータ検証設定が含まれています。"},
                        {"ko", "선택 범위에 데이터 유효성 검사 설정이 여러 개 들어 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_DataValidation_NoValidation",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The selection doesn't contain Data Validation settings."},
                        {"zh", "选中范围不包含数据验证设置。"},
                        {"ja", "選択範囲に、データ検証設定が含まれていません。"},
                        {"ko", "선택 범위에 데이터 유효성 검사 설정이 들어 있지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_DefinedName_TableName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't do the action for the defined name that is auto generated by table."},
                        {"zh", "不可操作表格自动生成的定义名称。"},
                        {"ja", "テーブルによって自動生成される定義された名前に対してアクションを実行することはできません。"},
                        {"ko", "표에 의해 자동 생성된 정의된 이름에 대해 작업을 실행할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_DocumentProperty_DulicateName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The name already exists."},
                        {"zh", "该命名已经存在了。"},
                        {"ja", "すでに存在する名前です。"},
                        {"ko", "이름이 이미 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_CanNotSetChartTypeForStockChart",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not set chart type for stock chart."},
                        {"zh", "不可设置股价图的图表类型。"},
                        {"ja", "株価チャートのチャートタイプは設定できません。"},
                        {"ko", "주식형 차트의 차트 유형을 설정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_Change3DOfAxisGroup",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not change axis group of 3D series."},
                        {"zh", "不可更改3D系列的轴分组。"},
                        {"ja", "3D 系列の軸グループは変更できません。"},
                        {"ko", "3D 계열의 축 그룹을 변경할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_Change3DOfSeries",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not change chart type of 3D series."},
                        {"zh", "不可更改3D系列的图表类型。"},
                        {"ja", "3D 系列のチャートタイプは変更できません。"},
                        {"ko", "3D 계열의 차트 유형을 변경할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_Combo",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not set chart type of combo chart."},
                        {"zh", "不可设置组合图表的图表类型。"},
                        {"ja", "複合グラフのチャートタイプは設定できません。"},
                        {"ko", "콤보 차트의 차트 유형을 설정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_EmptyArray",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Array of values can't be null or empty."},
                        {"zh", "值数组不可为null或空。"},
                        {"ja", "値の配列を null または空にすることはできません。"},
                        {"ko", "값의 배열은 null이거나 비워둘 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_EnsureAxisCategoryType",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The axis category type must be {0}."},
                        {"zh", "轴类别类型必须是{0}。"},
                        {"ja", "軸カテゴリタイプは {0} にする必要があります。"},
                        {"ko", "축 범주 유형이 {0}이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_EnsureAxisType",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The axis type must be {0}."},
                        {"zh", "轴类型必须是{0}。"},
                        {"ja", "軸タイプは {0} にする必要があります。"},
                        {"ko", "축 유형이 {0}이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_EnsureNotAxisCategoryType",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The axis category type must not be {0}."},
                        {"zh", "轴类别类型必须是{0}。"},
                        {"ja", "軸カテゴリタイプは {0} にすることはできません。"},
                        {"ko", "축 범주 유형이 {0}이(가) 아니어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_EnsureNotAxisType",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The axis type must not be {0}."},
                        {"zh", "轴类型必须是{0}。"},
                        {"ja", "軸タイプは {0} にすることはできません。"},
                        {"ko", "축 유형이 {0}이(가) 아니어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_InvalidArrayElement",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid array element."},
                        {"zh", "无效的数组元素。"},
                        {"ja", "無効な配列要素です。"},
                        {"ko", "배열 요소가 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_InvalidChartType",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid chart type."},
                        {"zh", "无效的图表类型。"},
                        {"ja", "無効なチャートタイプです。"},
                        {"ko", "차트 유형이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_InvalidPosition",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not set position to {0}."},
                        {"zh", "不可设置位置为{0}。"},
                        {"ja", "位置を {0} に設定することはできません。"},
                        {"ko", "위치를 {0}(으)로 설정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_InvalidReference",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The reference is not valid. References for titles, values, sizes or data lables must be a single cell, row or column."},
                        {"zh", "引用无效。对标题、值、大小或数据标签必须为单个单元格、行或列"},
                        {"ja", "参照が無効です。タイトル、値、サイズ、またはデータラベルへの参照は、単一のセル、行、または列である必要があります。"},
                        {"ko", "참조가 잘못되었습니다. 제목, 값, 크기 또는 데이터 레이블의 참조는 단일 셀, 행 또는 열이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_InvalidValue",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The value is invalid for current chart type."},
                        {"zh", "对当前图表类型该值无效。"},
                        {"ja", "この値は、現在のチャートタイプには無効です。"},
                        {"ko", "현재 차트 유형에 유효하지 않은 값입니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_LogBase",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The value must be in range of 2 and 1000."},
                        {"zh", "值必须在2到1000的范围。"},
                        {"ja", "値は 2 ～ 1000 の範囲にする必要があります。"},
                        {"ko", "값은 2~1,000 범위 내에 있어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_NonUnionFormula",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid formula string, only supports formulas with union operator."},
                        {"zh", "非法的公式，只支持具有合并运算符的公式。"},
                        {"ja", "無効な式文字列です。和演算子を持つ式のみがサポートされます。"},
                        {"ko", "잘못된 수식 문자열. 공용 구조체 연산자가 있는 수식만 지원됩니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_NoRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Must provide at least one range or values."},
                        {"zh", "必须至少提供一片区域或一个值。"},
                        {"ja", "1 つ以上の範囲または値を指定する必要があります。"},
                        {"ko", "범위 또는 값을 하나 이상 제공해야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_NoReferenceNode",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid formula reference."},
                        {"zh", "无效的公式引用。"},
                        {"ja", "無効な式参照です。"},
                        {"ko", "수식 참조가 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_NoSingleRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The Range must contain single row or column."},
                        {"zh", "区域必须包含单行或单列。"},
                        {"ja", "範囲には、1 つの行または列が含まれている必要があります。"},
                        {"ko", "범위에 단일 행 또는 열을 포함해야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_NotInteger",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The given integer is invalid."},
                        {"zh", "给定的整数无效。"},
                        {"ja", "指定された整数は無効です。"},
                        {"ko", "지정된 정수가 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_NotSupportErrorBar",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The current series can not have error bars. Only series in area, bar, column, line, and scatter groups on a 2D chart can have error bars."},
                        {"zh", "当前系列不能有误差线。只有二维图表中的区域、柱状、柱形、折线和散点组中的系列才能具有误差线。"},
                        {"ja", "現在の系列にエラーバーを含めることはできません。 2Dチャートの面、縦棒、横棒、折れ線、および散布図グループの系列のみがエラーバーを持つことができます。"},
                        {"ko", "현재 계열에 오차 막대를 포함할 수 없습니다. 2D 차트의 영역형, 가로 막대형, 세로 막대형, 꺾은선형 및 분산형 그룹의 계열만 오차 막대를 포함할 수 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_NotSupportXErrorBar",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The current series can not have x direction error bar. Only series in scatter groups can have both x and y error bars."},
                        {"zh", "当前系列不能具有X方向的误差线。只有散点组中的系列才能同时具有X和Y方向的误差线。"},
                        {"ja", "現在の系列にx方向のエラーバーを含めることはできません。 散布図グループの系列のみがxとyの両方のエラーバーを持つことができます。"},
                        {"ko", "현재 계열에 x 방향 오차 막대를 포함할 수 없습니다. 분산형 그룹의 계열만 x 및 y 오차 막대를 모두 포함할 수 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_NotTheSameSheet",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "All references must be in the same worksheet."},
                        {"zh", "所有引用必须在相同的工作表。"},
                        {"ja", "すべての参照が同じワークシートに存在する必要があります。"},
                        {"ko", "모든 참조가 동일한 워크시트에 있어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_SameAxis",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not add same type of axis many times."},
                        {"zh", "不可多次添加相同的轴类型。"},
                        {"ja", "同じタイプの軸を何度も追加することはできません。"},
                        {"ko", "동일한 유형의 축을 여러 번 추가할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_SeriesName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Series name must be a single reference."},
                        {"zh", "系列必须为单个引用。"},
                        {"ja", "系列名は、単一の参照である必要があります。"},
                        {"ko", "계열 이름은 단일 참조여야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Drawing_TickLabelSpacing",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The value must be equal to or greater than 1."},
                        {"zh", "值必须大于等于1。"},
                        {"ja", "この値は 1 以上にする必要があります。"},
                        {"ko", "값은 1 이상이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ElementNull",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Array element can't be null."},
                        {"zh", "数组元素不能为空"},
                        {"ja", "配列要素を null にすることはできません。"},
                        {"ko", "배열 요소는 null일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ElementTypeError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The value of a array element is not supported. Type: '{0}' is not supported."},
                        {"zh", "数组元素类型不受支持。不支持类型 '{0}' 。"},
                        {"ja", "配列要素の値をサポートしていません。タイプ： '{0}' はサポートされていません。"},
                        {"ko", "배열 요소의 값이 지원되지 않습니다. 유형: '{0}'은(는) 지원되지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Encrypt_Fail",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Encrypt failed."},
                        {"zh", "加密失败。"},
                        {"ja", "暗号化に失敗しました。"},
                        {"ko", "암호화에 실패했습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Encrypt_InvalidPassword",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid password."},
                        {"zh", "无效的密码。"},
                        {"ja", "無効なパスワードです。"},
                        {"ko", "암호가 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Encrypt_NoPassword",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This is an encrypted file, please provide the password."},
                        {"zh", "这是一个加密文件，请提供密码。"},
                        {"ja", "このファイルは暗号化されています。パスワードを入力してください。"},
                        {"ko", "암호화된 파일입니다. 암호를 입력하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ErrorMessage",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "One or more shapes have been grouped."},
                        {"zh", "一个或多个形状已被分组。"},
                        {"ja", "1つまたは複数の図形がグループ化されています。"},
                        {"ko", "하나 이상의 셰이프가 분류되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Fill_WrongPosition",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Position must between 0 to 1."},
                        {"zh", "位置必须在0到1之间。"},
                        {"ja", "位置は 0 ～ 1 の値にする必要があります。"},
                        {"ko", "위치는 0과 1 사이여야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Filter_ColumnIsOutOfRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The given column is out of the filter range."},
                        {"zh", "指定列在筛选范围外。"},
                        {"ja", "指定された列はフィルタ範囲外です。"},
                        {"ko", "지정된 열이 필터 범위를 벗어났습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Filter_IntersectWithTable",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The selection is intersected with a table."},
                        {"zh", "所选区域与表格相交。"},
                        {"ja", "選択範囲がテーブルと重なっています。"},
                        {"ko", "선택 범위가 표와 교차합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Filter_InvalidTrue",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't set the value to true."},
                        {"zh", "不可设置值为true。"},
                        {"ja", "この値は true に設定できません。"},
                        {"ko", "값을 true로 설정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Filter_NoFilter",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "No filter found."},
                        {"zh", "找不到筛选器。"},
                        {"ja", "フィルタが見つかりません。"},
                        {"ko", "필터를 찾을 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Format_EmptyString",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The format string can't be null or empty."},
                        {"zh", "格式字符串不可为null或空。"},
                        {"ja", "書式文字列を null または空にすることはできません。"},
                        {"ko", "서식 문자열은 null이거나 비워둘 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Format_InvalidChar",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid char."},
                        {"zh", "无效的字符。"},
                        {"ja", "無効な char です。"},
                        {"ko", "문자가 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Formula_CanNotEvaluateFormula",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The calc engine is not enable, so can not evaluate the formula!"},
                        {"zh", "计算引擎没有启用，不可计算公式！"},
                        {"ja", "計算エンジンが無効になっているため、式を評価できません。"},
                        {"ko", "calc 엔진이 활성화되지 않아 수식을 평가할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Formula_CanNotGetRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This is a external referece, can't get its range object."},
                        {"zh", "这是个外部引用，无法获取其范围对象。"},
                        {"ja", "これは外部参照です。範囲オブジェクトを取得できません。"},
                        {"ko", "외부 참조입니다. 범위 개체를 가져올 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Formula_DuplicateName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Item with same key has already been added."},
                        {"zh", "相同键的项已经被添加过。"},
                        {"ja", "同じキーを持つ項目が既に追加されています。"},
                        {"ko", "동일한 키의 항목이 이미 추가되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Formula_Invalid",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid formula."},
                        {"zh", "无效的公式。"},
                        {"ja", "無効な式です。"},
                        {"ko", "수식이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Formula_InvalidArrayFormulas",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Multi-cell array formulas are not allowed in tables."},
                        {"zh", "在表格中不允许使用多单元格的数组公式。"},
                        {"ja", "テーブルで複数セル配列式は使用できません。"},
                        {"ko", "다중 셀 배열 수식은 표에서 사용할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Formula_InvalidParameters",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The ObjectArray type should be the last one of the parameters."},
                        {"zh", "ObjectArray类型应该作为最后一个参数。"},
                        {"ja", "ObjectArray タイプは最後のパラメータにする必要があります。"},
                        {"ko", "ObjectArray 유형은 매개 변수의 마지막이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Formula_NameExists",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The name has exists in the functions!"},
                        {"zh", "该名称的函数已存在！"},
                        {"ja", "この名前は関数に既に存在しています。"},
                        {"ko", "함수에 이름이 있습니다!"}
                    }
                ),
                new ResourceEntry(
                    "Exception_HorizontalPageBreaks_Limits",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "You can't add more than 1023 horizontal page breaks to a worksheet."},
                        {"zh", "您向工作表添加的横向分页符不能超过1023个。"},
                        {"ja", "1つのワークシートに水平方向の改ページを1023個以上追加することはできません。"},
                        {"ko", "워크시트에 1023개 이상의 가로 페이지 구분을 추가할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_IdLessThan0",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The id can't be < 0"},
                        {"zh", "Id 不能小于 0"},
                        {"ja", "id は < 0 にすることはできません。"},
                        {"ko", "id는 < 0가 될 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_IndexContainsDuplicates",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Index contains duplicate values."},
                        {"zh", "索引包含重复值。"},
                        {"ja", "インデックスに重複した値が含まれています。"},
                        {"ko", "인덱스에 중복 값이 들어 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_IndexContainsNullItemAtIndex",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Null index element detected at {0}."},
                        {"zh", "{0}检测到null索引元素。"},
                        {"ja", "{0} にて null のインデックス要素が検出されました。"},
                        {"ko", "{0}에서 null 인덱스 요소가 발견되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Invalid_IJsonSerializer_Serialize",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "IJsonSerializer.Serialize' returned an invalid value. Allowed values: Object, array or null."},
                        {"zh", "IJsonSerializer.Serialize' 的返回值无效。允许: 对象，数组或者空。"},
                        {"ja", "IJsonSerializer.Serialize' が無効な値を返しました。許可された値: オブジェクト、配列、またはnull"},
                        {"ko", "IJsonSerializer.Serialize'가 잘못된 값을 반환했습니다. 허용되는 값: 개체, 배열 또는 null"}
                    }
                ),
                new ResourceEntry(
                    "Exception_Invalid_Zip_File_Format",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid zip file format."},
                        {"zh", "非法的zip文件格式"},
                        {"ja", "無効な zip ファイル形式です。"},
                        {"ko", "잘못된 압축 파일 형식입니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidArgument",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid argument: " },
                        {"zh", "非法参数: " },
                        {"ja", "無効な引数：" },
                        {"ko", "잘못된 인수: " }
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidArgument_Duplicate",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The {0} \"{1}\" already exists."},
                        {"zh", "{0} \"{1}\"已经存在。"},
                        {"ja", "The {0} \"{1}\" already exists."},
                        {"ko", "{0} \"{1}\" 이미 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidArgument_DuplicateName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The name of {0} \"{1}\" in worksheet \"{2}\" already exists."},
                        {"zh", "工作表\"{2}\"中{0} \"{1}\"的名称已经存在。"},
                        {"ja", "The name of {0} \"{1}\" in worksheet \"{2}\" already exists."},
                        {"ko", "워크시트 \"{2}\"의 {0} \"{1}\" 이름이 이미 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidCalcError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid calculation error value detected."},
                        {"zh", "计算错误的值无效"},
                        {"ja", "無効な計算エラー値が検出されました。"},
                        {"ko", "잘못된 계산 오류 값이 탐지되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidCast_Int",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't cast to int: "},
                        {"zh", "不可转为int: "},
                        {"ja", "int 型にキャストできません："},
                        {"ko", "정수로 캐스팅할 수 없습니다. "}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidCast_Number",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't cast to number: "},
                        {"zh", "不可转为数字: "},
                        {"ja", "数値型にキャストできません："},
                        {"ko", "숫자로 캐스팅할 수 없습니다. "}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidCellName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid cell name."},
                        {"zh", "非法的单元格名称"},
                        {"ja", "無効なセル名です。"},
                        {"ko", "셀 이름이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidChartType_PivotChart",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't create this chart type with data inside a PivotTable. Please select a different chart type, or copy the data outside the PivotTable."},
                        {"zh", "无法使用透视表数据创建当前类型的图表，请选择其他图表类型或选择非透视表数据区域。"},
                        {"ja", "ピボットテーブル内のデータでは、このチャートタイプは作成できません。別のチャートタイプを選択するか、ピボットテーブル外のデータをコピーしてください。"},
                        {"ko", "피벗 테이블 내의 데이터로 이 차트 유형을 만들 수 없습니다. 다른 차트 유형을 선택하거나 피벗 테이블 외부에 데이터를 복사하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidColumnName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid column name."},
                        {"zh", "非法的列名称"},
                        {"ja", "無効な列名です。"},
                        {"ko", "열 이름이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidForMultipleSelection",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This action won't work on multiple selections."},
                        {"zh", "此操作不适用于多个选择区。"},
                        {"ja", "このアクションは、複数選択では機能しません。"},
                        {"ko", "이 작업은 여러 선택 범위에서 작동하지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidLinkedPictureFormula",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The result of the formula must be a single reference."},
                        {"zh", "公式计算的结果必须是一个区域的引用。"},
                        {"ja", "数式の結果は単一の参照でなければなりません。"},
                        {"ko", "수식의 결과는 단일 참조여야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidOperation",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid operation."},
                        {"zh", "无效操作。"},
                        {"ja", "無効な操作です。"},
                        {"ko", "작업이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidOperation_Selection_Mixed",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This method can't be used with selections that contain entire rows or columns, and also other cells. Try selecting only entire rows, entire columns, or just groups of cells."},
                        {"zh", "该方法无法用于同时含有整行整列和其他单元格的选中范围。请尝试只选中整行或整列或多组单元格。"},
                        {"ja", "このメソッドは、行または列全体に加えて他のセルも含まれる選択範囲では使用できません。行全体、列全体、セルグループのいずれかのみを選択してください。"},
                        {"ko", "전체 행이나 열 또는 다른 셀을 포함하는 선택 범위에서는 실행할 수 없는 메서드입니다. 전체 행 또는 열만 선택하거나 셀 그룹을 선택하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidOperation_Selection_Overlapping",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't use this method on overlapping selections."},
                        {"zh", "该方法无法用于重叠的选中范围。"},
                        {"ja", "このメソッドは、重なり合う複数の選択範囲に対しては使用できません。"},
                        {"ko", "겹치는 선택 범위에는 이 메서드를 사용할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidOperation_TableDamaged",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This won't work because it would move cells in a table on your worksheet."},
                        {"zh", "非法操作，因为它将移动表格中的单元格。"},
                        {"ja", "ワークシート上のテーブルのセルを移動するため、この操作は機能しません。"},
                        {"ko", "워크시트의 표에 있는 셀이 이동될 수 있으므로 이 작업은 수행되지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidOperation_TableDamagedWhenBinding",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Binding won't work because it would move cells in a table on your worksheet."},
                        {"zh", "绑定数据无法工作因为该操作将移动您工作表中表格的单元格。"},
                        {"ja", "ワークシート上のテーブルのセルを移動するため、バインディングは機能しません。"},
                        {"ko", "워크시트의 표에 있는 셀이 이동될 수 있으므로 바인딩이 수행되지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidPageNumberOrPageCountFunction",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The PageNumber and PageCount functions cannot be used with other functions.[={0}]"},
                        {"zh", "PageNumber和PageCount函数无法用于其他函数。[={0}]"},
                        {"ja", "PageNumber 関数および PageCount 関数は、他の関数と併用できません。[={0}]"},
                        {"ko", "PageNumber 및 PageCount 기능은 다른 기능과 함께 사용할 수 없습니다.[={0}]"}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidPasteOperation",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid Paste Operation: can't paste partially on an array formula, merge cell or pivot table."},
                        {"zh", "非法的粘贴操作: 不允许部分粘贴在数组公式、合并单元格或数据透视表上。"},
                        {"ja", "無効な貼り付け操作：配列数式、結合セル、またはピボットテーブルへの部分的な貼り付けはできません。"},
                        {"ko", "잘못된 붙여넣기 작업: 배열 수식, 셀 병합 또는 피벗 테이블에 부분적으로 붙여넣을 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidRowName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid row name."},
                        {"zh", "非法的行名称"},
                        {"ja", "無効な行名です。"},
                        {"ko", "행 이름이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidShapeFormula",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The formula is missing a range reference or a defined name."},
                        {"zh", "此公式缺少区域引用或定义的名称。"},
                        {"ja", "数式に範囲参照または定義された名前がありません。"},
                        {"ko", "수식에 범위 참조 또는 정의된 이름이 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidSheetName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "You typed an invalid name for a sheet or chart. Make sure that:\r\n\r\n The name that you type does not exceed 31 characters.\r\n The name does not contain any of the following characters:  :  \\  /  ?  *  [  or  ]\r\n You did not leave the name blank."},
                        {"zh", "您为工作表或图表输入的名称无效。请确保:\r\n\r\n· 名称不多于 31 个字符。\r\n· 名称不包含下列任一字符:  :  \\  /  ?  *  [  或  ]。\r\n· 名称不为空。"},
                        {"ja", "入力されたシートまたはグラフの名前が正しくありません。次の点を確認して修正 してください。\r\n\r\n· 入力文字が 31 文字以内であること\r\n· 次の使用できない文字が含まれていないこと: コロン (:)、円記号 (\\)、スラッシュ (/)、疑問符 (?)、アスタリスク (*)、左角かっこ ([)、右角かっこ (])\r\n· 名前が空白でないこと"},
                        {"ko", "입력한 시트 또는 차트의 이름이 잘못되었습니다. 다음을 수행하십시오.\r\n\r\n· 입력한 이름이 31자를 초과하지 않는지 확인합니다.\r\n· 이름에 : \\ / ? * [ ] 등의 문자가 사용되지 않았는지 확인합니다.\r\n· 이름을 비워두지 않았는지 확인합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidValue",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid value."},
                        {"zh", "无效值。"},
                        {"ja", "無効な値です。"},
                        {"ko", "잘못된 값입니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ItemMissing",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The item doesn't exist."},
                        {"zh", "该项不存在。"},
                        {"ja", "この項目は存在しません。"},
                        {"ko", "항목이 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Json_InvalidColorString",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid color string: "},
                        {"zh", "无效的颜色字符串："},
                        {"ja", "無効な色文字列："},
                        {"ko", "잘못된 색 문자열: "}
                    }
                ),
                new ResourceEntry(
                    "Exception_Json_InvalidImageFormat",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid image format: "},
                        {"zh", "无效的图片格式："},
                        {"ja", "無効な画像形式："},
                        {"ko", "잘못된 이미지 형식: "}
                    }
                ),
                new ResourceEntry(
                    "Exception_Json_InvalidState",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid state: "},
                        {"zh", "无效状态："},
                        {"ja", "無効な状態："},
                        {"ko", "잘못된 상태: "}
                    }
                ),
                new ResourceEntry(
                    "Exception_Json_WrongColorScaleCount",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Wrong count of ColorScaleRule: "},
                        {"zh", "ColorScaleRule含有错误的数量："},
                        {"ja", "ColorScaleRule の数が間違っています："},
                        {"ko", "ColorScaleRule의 개수가 잘못됨: "}
                    }
                ),
                new ResourceEntry(
                    "Exception_LBound1",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "LBound of the array must be 0."},
                        {"zh", "数组下界只能是 0"},
                        {"ja", "配列の LBound は0でなければなりません。"},
                        {"ko", "배열의 LBound는 0이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_license_CreateWorkbook_EvaluationLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Expired Evaluation copy of {ProductFullName}, .NET Edition.  Contact {Mail} to purchase license."},
                        {"zh", "{Company} {ProductFullName} 授权已过期。如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "これは {ProductFullName} のトライアル版です。評価の有効期限が切れました。ライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "{ProductShortName} .NET 평가판이 만료 되었습니다. 라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail} 으로 연락 주시기 바랍니다. 친절하게 안내해 드리겠습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_license_CreateWorkbook_NoLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unlicensed copy of {ProductFullName}, .NET Edition. Contact {Mail} to get your 30-day evaluation key to remove this text and other limitations."},
                        {"zh", "本版本为{Company} {ProductFullName}未授权版。\r\n如需获得30天试用授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "これは {ProductFullName} のライセンスなしトライアル版です。使用期限を超過しました。ライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "{ProductShortName} .NET의 정식 라이선스가 존재하지 않습니다. 이 텍스트와 제한 사항을 제거할 수 있는 30일 무료 평가 라이선스 또는 정식 라이선스를 구매하시려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_license_CreateWorkbook_ProductLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Your license has expired. Visit {PurchaseLink} or email {Mail} to purchase your license for distribution."},
                        {"zh", "{Company} {ProductFullName} 授权已过期。如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "ライセンスの有効期限が切れました。ライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "라이선스가 만료되었습니다. 정식 라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail} 으로 연락 주시기 바랍니다. 친절하게 안내해 드리겠습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_License_InvalidKey",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid license key"},
                        {"zh", "Invalid license key"},
                        {"ja", "無効なライセンスキー"},
                        {"ko", "잘못된 라이선스 키"}
                    }
                ),
                new ResourceEntry(
                    "Exception_License_InvalidVersion",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The license key is not valid for this version. Please email {Mail} to receive a valid license key for this version"},
                        {"zh", "授权与版本不匹配，请致电 {PhoneNumber} 或发送邮件至{Mail}取得帮助"},
                        {"ja", "ライセンスキーはこのバージョンでは無効です。 このバージョンの有効なライセンスキーを受け取るには、営業担当者にお問い合わせください"},
                        {"ko", "라이선스 키가 이 버전에 맞지 않습니다. 이 버전에 맞는 라이선스 키를 받으려면 전화 : {PhoneNumber} 또는 이메일 : {Mail} 으로 연락 주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_license_Open_EvaluationLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Expired Evaluation copy of {ProductFullName}, .NET Edition. Contact {Mail} to purchase license."},
                        {"zh", "{Company} {ProductFullName} 授权已过期。如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "これは {ProductFullName} のトライアル版です。評価の有効期限が切れました。ライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "{ProductShortName} .NET 평가판이 만료 되었습니다. 라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail} 으로 연락 주시기 바랍니다. 친절하게 안내해 드리겠습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_license_Open_NoLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This is an unlicensed copy of {ProductFullName}, .NET Edition. You have exceeded the number of files you can open. Contact {Mail} to get your 30-day evaluation key to remove this text and other limitations."},
                        {"zh", "文件保存数量超过限制，本版本为{Company} {ProductFullName}未授权版。\r\n如需获得30天试用授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "これは {ProductFullName} のライセンスなしトライアル版です。このライセンスを使用して開くことができるファイル数を超えました。ライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "정식 라이선스가 존재하지 않습니다. 열수 있는 파일 수를 초과했습니다. 이 텍스트와 제한 사항이 없는 30일 무료 테스트 라이선스 또는 정식 라이선스를 구매하시려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_license_Open_ProductLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Your license has expired. Visit {PurchaseLink} or email {Mail} to purchase your license for distribution."},
                        {"zh", "{Company} {ProductFullName} 授权已过期。如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "ライセンスの有効期限が切れました。ライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "라이선스가 만료되었습니다. 정식 라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail} 으로 연락 주시기 바랍니다. 친절하게 안내해 드리겠습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NameSyntaxError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The syntax of this name isn't correct. Verify that the name:\r\n- Starts with a letter or underscore(_)\r\n- Doesn't include a space or character that isn't allowed\r\n- Doesn't conflict with a reference."},
                        {"zh", "此名称的语法不正确。\r\n请验证该名称:\r\n-开头为字母或下划线(_)\r\n-不包括空格或不允许的字符\r\n-不与引用冲突。"},
                        {"ja", "構文の名前が正しくありません。名前が以下の通りであることを確認してください：\r\n- 文字またはアンダースコア（ _ ）で始まる\r\n- スペースや許可されていない文字が含まれていない\r\n- 参照と競合しない"},
                        {"ko", "이 이름의 구문이 올바르지 않습니다. 이름이 다음과 같은지 확인하십시오.\r\n    - 문자 또는 밑줄(_)로 시작합니다.\r\n    - 공백이나 허용되지 않는 문자를 포함하지 않습니다.\r\n    - 참조와 충돌하지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NegativeArgument",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Argument cannot be negative."},
                        {"zh", "参数不可为负数。"},
                        {"ja", "引数を負の値にすることはできません。"},
                        {"ko", "인수는 음수일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NotAllowed_Delete_Pareto",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The line of pareto is not allowed to be deleted."},
                        {"zh", "不允许删除帕累托图表的线。"},
                        {"ja", "パレート線を削除することはできません。"},
                        {"ko", "파레토의 선을 삭제할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NotImplemented",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Not implemented."},
                        {"zh", "未实现。"},
                        {"ja", "実装されていません。"},
                        {"ko", "구현되지 않음"}
                    }
                ),
                new ResourceEntry(
                    "Exception_NotSupport_Decrypt",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The encryption algorithm is not supported."},
                        {"zh", "不支持的加密算法。"},
                        {"ja", "暗号化アルゴリズムがサポートされていません。"},
                        {"ko", "알고리즘의 설명이 지원되지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NotSupportCalculatedItem",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Multiply data field of the same field are not supported when a pivot table report has calculated items."},
                        {"zh", "当数据透视表报告中含有计算项时，不支持相同字段的数据字段相乘。"},
                        {"ja", "ピボットテーブルのレポートに集計アイテムが存在する場合、同じフィールドのデータフィールドへの重複追加はサポートしていません。"},
                        {"ko", "피벗 테이블 보고서에 계산된 항목이 있는 경우 동일한 필드의 다중 데이터 필드는 지원되지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NotSupported",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Not supported."},
                        {"zh", "不支持。"},
                        {"ja", "サポートされていません。"},
                        {"ko", "지원되지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NotSupported_Sort_Merge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not sort when merge cells do not have same size."},
                        {"zh", "当合并单元格不是相同大小时不可排序。"},
                        {"ja", "結合セルのサイズが異なる場合、ソートできません。"},
                        {"ko", "셀 병합의 크기가 같지 않은 경우 정렬할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NotSupported_Value",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The value is not supported: "},
                        {"zh", "该值不支持："},
                        {"ja", "次の値はサポートされていません："},
                        {"ko", "지원되지 않는 값입니다. "}
                    }
                ),
                new ResourceEntry(
                    "Exception_NoVisibleSheet",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "A workbook must contain at least one visible worksheet."},
                        {"zh", "一个工作簿至少包含一个可见的工作表。"},
                        {"ja", "ワークブックには、表示されるワークシートが 1 つ以上含まれている必要があります。"},
                        {"ko", "통합 문서에는 표시되는 워크시트가 하나 이상 있어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NullArgument",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The argument is null or empty."},
                        {"zh", "该参数是null或空。"},
                        {"ja", "引数が null または空です。"},
                        {"ko", "인수가 null이거나 비어 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_NullViewName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This view name is null or white space."},
                        {"zh", "该视图名称为空或者空格。"},
                        {"ja", "このビューの名前が null または空白です。"},
                        {"ko", "이 보기 이름은 null이거나 공백입니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Open_NotSupportedFormat",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The specified file format is not supported. File:" },
                        {"zh", "不支持指定的文件格式。文件:" },
                        {"ja", "指定されたファイル形式はサポートされていません。ファイル：" },
                        {"ko", "지정된 파일 형식이 지원되지 않습니다. 파일:" }
                    }
                ),
                new ResourceEntry(
                    "Exception_Open_UseFromJson",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Use Workbook.FromJson instead. File:" },
                        {"zh", "应改用 FromJson 。文件:" },
                        {"ja", "代わりに Workbook.FromJson を使用してください。ファイル：" },
                        {"ko", "대신 Workbook.FromJson을 사용하십시오. 파일:" }
                    }
                ),
                new ResourceEntry(
                    "Exception_OperatorNodeChildrenCount",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Children count doesn't fall in expected value. Operator Kind={0}, Expected Count={1}, Actual Count={2}"},
                        {"zh", "子元素数量不在预期范围内。运算符类型={0}, 预期数量={1}, 实际数量={2}"},
                        {"ja", "子の数が期待値に達していません。演算子の種類={0}、期待数={1}、実際の数={2}"},
                        {"ko", "자식 개수가 예상한 값이 아닙니다. 연산자 종류={0}, 예상한 개수={1}, 실제 개수={2}"}
                    }
                ),
                new ResourceEntry(
                    "Exception_OperatorNodeChildType",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Children type mismatch. EmptyNode is not allowed here."},
                        {"zh", "子元素类型不匹配。此处不允许空节点。"},
                        {"ja", "子のタイプが不一致です。 EmptyNodeはここでは使用できません。"},
                        {"ko", "자식 형식이 일치하지 않습니다. 여기서는 EmptyNode가 허용되지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_OutOfRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The argument is out of range: " },
                        {"zh", "参数超出有效范围: " },
                        {"ja", "次の引数は範囲外です：" },
                        {"ko", "인수가 범위를 벗어났습니다. " }
                    }
                ),
                new ResourceEntry(
                    "Exception_OutOfRange_ColumnWidth",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Column width must be between 0 and 255 characters."},
                        {"zh", "列宽必须介于0到255个字符之间。"},
                        {"ja", "列の幅は 0 ～ 255 文字である必要があります。"},
                        {"ko", "열 너비는 0~255자 사이여야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_OutOfRange_ColumnWidthPixels",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Column width must be between 0 and {0} pixels."},
                        {"zh", "列宽必须在 0 到 {0} 像素之间。"},
                        {"ja", "列の幅は 0 ～ {0} ピクセルである必要があります。"},
                        {"ko", "열 너비는 0에서 {0} 픽셀 사이여야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_OutOfRange_Index",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The index is out of range."},
                        {"zh", "索引超出范围。"},
                        {"ja", "インデックスは範囲外です。"},
                        {"ko", "인덱스가 범위를 벗어났습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PageSetup_ImageType_NotSupport",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This image type is not support in HeaderFooter."},
                        {"zh", "此图片类型不在HeaderFooter中支持。"},
                        {"ja", "この画像タイプは HeaderFooter ではサポートされません。"},
                        {"ko", "HeaderFooter에서 지원되지 않는 이미지 유형입니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PathNoDir",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The path doesn't contain directory."},
                        {"zh", "此路径不含目录"},
                        {"ja", "パスにディレクトリが含まれていません。"},
                        {"ko", "경로에 디렉터리가 포함되어 있지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PathNoFile",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The path doesn't contain file name."},
                        {"zh", "此路径不含文件名"},
                        {"ja", "パスにファイル名が含まれていません。"},
                        {"ko", "경로에 파일 이름이 포함되어 있지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_FontsFolderPathNotExist",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The font folder path is not exist."},
                        {"zh", "字体文件夹路径不存在。"},
                        {"ja", "フォントフォルダのパスが存在しません。"},
                        {"ko", "글꼴 폴더 경로가 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_KeepTogetherAndRepeatHeightTooLarge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The sum height of the keep together and repeat is greater than the height of the page."},
                        {"zh", "KeepTogether和重复的总高度超过页面的高度。"},
                        {"ja", "KeepTogether プロパティを設定して繰り返したセルの高さの合計がページの高さよりも大きくなっています。"},
                        {"ko", "함께 유지 및 반복의 합계 높이가 페이지 높이보다 큽니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_KeepTogetherAndRepeatWidthTooLarge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The sum width of the keep together and repeat is greater than the width of the page."},
                        {"zh", "KeepTogether和重复的总宽度超过页面的宽度。"},
                        {"ja", "KeepTogether プロパティを設定して繰り返したセルの幅の合計がページの幅よりも大きくなっています。"},
                        {"ko", "함께 유지 및 반복의 합계 너비가 페이지 너비보다 큽니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_KeepTogetherHeightTooLarge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The height of the keep together is greater than the height of the page."},
                        {"zh", "KeepTogether的高度超过页面的高度。"},
                        {"ja", "まとめて表示する範囲の高さがページの高さよりも大きくなっています。"},
                        {"ko", "‘같은 페이지에’의 높이가 페이지의 높이보다 큽니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_KeepTogetherWidthTooLarge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The width of the keep together is greater than the width of the page."},
                        {"zh", "KeepTogether的宽度超过页面的宽度。"},
                        {"ja", "まとめて表示する範囲の幅がページの幅よりも大きくなっています。"},
                        {"ko", "‘같은 페이지에’의 너비가 페이지의 너비보다 큽니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_NoContentToPrint",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "There is no content to print."},
                        {"zh", "没有可打印的内容。"},
                        {"ja", "印刷するコンテンツがありません。"},
                        {"ko", "인쇄할 내용이 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_RepeatHeightTooLarge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The height of the repeat range is greater than the height of the page."},
                        {"zh", "重复范围的总高度超过页面的高度。"},
                        {"ja", "繰り返し範囲の高さがページの高さよりも大きくなっています。"},
                        {"ko", "범위 반복의 높이가 페이지의 높이보다 큽니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_RepeatWidthTooLarge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The width of the repeat range is greater than the width of the page."},
                        {"zh", "重复范围的总宽度超过页面的宽度。"},
                        {"ja", "繰り返し範囲の幅がページの幅よりも大きくなっています。"},
                        {"ko", "범위 반복의 너비가 페이지의 너비보다 큽니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_SetFontsFolderPath",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "There is no available fonts, please set a valid path to the FontFolderPath property of Workbook!"},
                        {"zh", "没有可用的字体，请设置工作簿FontFolderPath为有效的路径。"},
                        {"ja", "使用可能なフォントがありません。Workbook.FontFolderPath プロパティに有効なパスを設定してください。"},
                        {"ko", "사용 가능한 폰트가 없습니다. 통합 문서의 FontFolderPath 속성에 올바른 경로를 설정하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_TitleAndTailColumnsWidthTooLarge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The sum width of the title columns and tail columns is greater than the width of the page."},
                        {"zh", "标题列和尾列的宽度之和大于页面的宽度。"},
                        {"ja", "タイトル列と最終列の幅の合計が、ページの幅を超えています。"},
                        {"ko", "제목 열과 마지막 열의 너비 합계가 페이지의 너비를 초과합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_PDF_TitleAndTailRowsHeightTooLarge",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The sum height of the title rows and tail rows is greater than the height of the page."},
                        {"zh", "标题行和尾行的高度之和大于页面的高度。"},
                        {"ja", "タイトル行と最終行の高さの合計が、ページの高さを超えています。"},
                        {"ko", "제목 행과 마지막 행의 높이 합계가 페이지의 높이를 초과합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_AxisForbidden",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The field can't be set to this axis."},
                        {"zh", "该字段无法设置到轴上。"},
                        {"ja", "この軸にフィールドを設定することはできません。"},
                        {"ko", "필드를 이 축으로 설정할 수 없습니다."},
                        {"de", "Das Feld kann nicht auf diese Achse gesetzt werden."},
                        {"de-DE", "Das Feld kann nicht auf diese Achse gesetzt werden."},
                        {"de-CH", "Das Feld kann nicht auf diese Achse gesetzt werden."},
                        {"it-CH", "Il campo non può essere impostato su questo asse."},
                        {"fr-CH", "Le champ ne peut pas être défini sur cet axe."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_CannotClear",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "We can't make this change for the selected cells because it will affect a PivotTable. Use the field list to change the report. If you are trying to insert or delete cells, move the PivotTable and try again."},
                        {"zh", "无法对所选单元格进行该变动因为会影响数据透视表。请使用字段列表来改变当前报告。如果在尝试插入或删除行，请在移动数据透视表之后再次尝试。"},
                        {"ja", "ピボットテーブルに影響するため、選択したセルに対してこの変更を行うことはできません。フィールドリストを使用してレポートを変更してください。セルの挿入または削除を行おうとしている場合は、ピボットテーブルを移動してから再試行してください。"},
                        {"ko", "피벗 테이블에 영향을 미치기 때문에 선택한 셀을 변경할 수 없습니다. 보고서를 변경하려면 필드 목록을 사용하십시오. 셀을 삽입하거나 삭제하려면 피벗 테이블을 이동하고 다시 시도하십시오."},
                        {"de", "Diese Änderung kann nicht für die ausgewählten Zellen vorgenommen werden, da sie sich auf eine Pivot-Tabelle auswirken würde. Verwenden Sie die Feldliste, um den Bericht zu ändern. Wenn Sie versuchen, Zellen einzufügen oder zu löschen, verschieben Sie die Pivot-Tabelle und versuchen es erneut."},
                        {"de-DE", "Diese Änderung kann nicht für die ausgewählten Zellen vorgenommen werden, da sie sich auf eine Pivot-Tabelle auswirken würde. Verwenden Sie die Feldliste, um den Bericht zu ändern. Wenn Sie versuchen, Zellen einzufügen oder zu löschen, verschieben Sie die Pivot-Tabelle und versuchen es erneut."},
                        {"de-CH", "Diese Änderung kann nicht für die ausgewählten Zellen vorgenommen werden, da sie sich auf eine Pivot-Tabelle auswirken würde. Verwenden Sie die Feldliste, um den Bericht zu ändern. Wenn Sie versuchen, Zellen einzufügen oder zu löschen, verschieben Sie die Pivot-Tabelle und versuchen es erneut."},
                        {"it-CH", "Non possiamo apportare questa modifica alle celle selezionate perché influenzerà una tabella pivot. Utilizzare l'elenco dei campi per modificare il report. Se stai cercando di inserire o eliminare celle, sposta la tabella pivot e riprova."},
                        {"fr-CH", "Nous ne pouvons pas apporter cette modification aux cellules sélectionnées car cela affectera un tableau croisé dynamique. Utilisez la liste des champs pour modifier le rapport. Si vous essayez d'insérer ou de supprimer des cellules, déplacez le tableau croisé dynamique et réessayez."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_DataOnly",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The property is valid only for data field."},
                        {"zh", "该属性仅对数据字段有效。"},
                        {"ja", "このプロパティは、データフィールドに対してのみ有効です。"},
                        {"ko", "데이터 필드에 대해서만 속성이 유효합니다."},
                        {"de", "Die Eigenschaft ist nur für Datenfelder gültig."},
                        {"de-DE", "Die Eigenschaft ist nur für Datenfelder gültig."},
                        {"de-CH", "Die Eigenschaft ist nur für Datenfelder gültig."},
                        {"it-CH", "La proprietà è valida solo per il campo dati."},
                        {"fr-CH", "La propriété est valable uniquement pour le champ de données."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_InvalidPivotItemPosition",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The current position index is invalid for the field."},
                        {"zh", "当前位置索引在字段中无效。"},
                        {"ja", "現在の位置インデックスは、フィールドに対して無効です。"},
                        {"ko", "필드의 현재 위치 색인이 잘못되었습니다."},
                        {"de", "Der aktuelle Positionsindex ist ungültig für das Feld."},
                        {"de-DE", "Der aktuelle Positionsindex ist ungültig für das Feld."},
                        {"de-CH", "Der aktuelle Positionsindex ist ungültig für das Feld."},
                        {"it-CH", "L'indice di posizione corrente non è valido per il campo."},
                        {"fr-CH", "L'index de position actuel n'est pas valide pour le champ."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_InvalidRangeWhenAdd",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't create pivot table with less than 2 rows."},
                        {"zh", "无法创建少于两行的数据透视表。"},
                        {"ja", "2 行未満のピボットテーブルを作成することはできません。"},
                        {"ko", "2개 미만의 행으로 피벗 테이블을 만들 수 없습니다."},
                        {"de", "Es kann keine Pivot-Tabelle mit weniger als 2 Zeilen erstellt werden."},
                        {"de-DE", "Es kann keine Pivot-Tabelle mit weniger als 2 Zeilen erstellt werden."},
                        {"de-CH", "Es kann keine Pivot-Tabelle mit weniger als 2 Zeilen erstellt werden."},
                        {"it-CH", "Non è possibile creare una tabella pivot con meno di 2 righe."},
                        {"fr-CH", "Impossible de créer un tableau croisé dynamique avec moins de 2 lignes."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_SourceSheet_NotFound",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't find PivotTable Cache source sheet '{0}'"},
                        {"zh", "找不到数据透视表缓存源工作表“{0}”"},
                        {"ja", "ピボットテーブルキャッシュのソースシート「{0}」が見つかりません"},
                        {"ko", "피벗 테이블 캐시의 원본 시트 '{0}'을(를) 찾을 수 없습니다"},
                        {"de", "Quelldatenblatt '{0}' für PivotTableCache wurde nicht gefunden"},
                        {"de-DE", "Quelldatenblatt '{0}' für PivotTableCache wurde nicht gefunden"},
                        {"de-CH", "Quelldatenblatt '{0}' für PivotTableCache wurde nicht gefunden"},
                        {"it-CH", "Impossibile trovare il foglio di origine PivotTableCache '{0}'"},
                        {"fr-CH", "Impossible de trouver la feuille source du cache de tableau croisé dynamique « {0} »"}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_InvalidSource",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Not supported data source."},
                        {"zh", "不支持的数据源。"},
                        {"ja", "サポートされていないデータソースです。"},
                        {"ko", "지원되지 않는 데이터 소스입니다."},
                        {"de", "Nicht unterstützte Datenquelle."},
                        {"de-DE", "Nicht unterstützte Datenquelle."},
                        {"de-CH", "Nicht unterstützte Datenquelle."},
                        {"it-CH", "Origine dati non supportata."},
                        {"fr-CH", "Source de données non prise en charge."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_NonDataOnly",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The property is valid only for non data field."},
                        {"zh", "该属性仅对非数据字段有效。"},
                        {"ja", "このプロパティは、データ以外のフィールドに対してのみ有効です。"},
                        {"ko", "비데이터 필드에 대해서만 속성이 유효합니다."},
                        {"de", "Die Eigenschaft ist nur für Nicht-Datenfelder gültig."},
                        {"de-DE", "Die Eigenschaft ist nur für Nicht-Datenfelder gültig."},
                        {"de-CH", "Die Eigenschaft ist nur für Nicht-Datenfelder gültig."},
                        {"it-CH", "La proprietà è valida solo per i campi non di dati."},
                        {"fr-CH", "La propriété est valable uniquement pour les champs non de données."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_NullFieldName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The PivotTable's field name can't be null."},
                        {"zh", "数据透视表的字段名称不可为null。"},
                        {"ja", "ピボットテーブルのフィールド名は null にできません。"},
                        {"ko", "피벗 테이블의 필드 이름은 null일 수 없습니다."},
                        {"de", "Der Feldname der Pivot-Tabelle kann nicht null sein."},
                        {"de-DE", "Der Feldname der Pivot-Tabelle kann nicht null sein."},
                        {"de-CH", "Der Feldname der Pivot-Tabelle kann nicht null sein."},
                        {"it-CH", "Il nome del campo della tabella pivot non può essere nullo."},
                        {"fr-CH", "Le nom du champ du tableau croisé dynamique ne peut pas être nul."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_PageOnly",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The property is valid only for page field."},
                        {"zh", "该属性仅对页面字段有效。"},
                        {"ja", "このプロパティは、ページフィールドに対してのみ有効です。"},
                        {"ko", "페이지 필드에 대해서만 속성이 유효합니다."},
                        {"de", "Die Eigenschaft ist nur für Seitenfelder gültig."},
                        {"de-DE", "Die Eigenschaft ist nur für Seitenfelder gültig."},
                        {"de-CH", "Die Eigenschaft ist nur für Seitenfelder gültig."},
                        {"it-CH", "La proprietà è valida solo per i campi di pagina."},
                        {"fr-CH", "La propriété est valable uniquement pour les champs de page."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_RefreshIsDisabled",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Refresh is disabled now."},
                        {"zh", "当前刷新被禁止。"},
                        {"ja", "リフレッシュは、現在無効です。"},
                        {"ko", "이제 새로 고침이 비활성화되었습니다."},
                        {"de", "Die Aktualisierung ist derzeit deaktiviert."},
                        {"de-DE", "Die Aktualisierung ist derzeit deaktiviert."},
                        {"de-CH", "Die Aktualisierung ist derzeit deaktiviert."},
                        {"it-CH", "L'aggiornamento è attualmente disabilitato."},
                        {"fr-CH", "L'actualisation est actuellement désactivée."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_StyleNotAvailable",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Please make sure pivot table style is available with showAsAvailable."},
                        {"zh", "请通过showAsAvailable属性确保数据透视表样式可用。"},
                        {"ja", "ITableStyle.ShowAsAvailablePivotStyle にて、ピボットテーブルのスタイルが利用可能であることを確認してください。"},
                        {"ko", "피벗 테이블 스타일을 showAsAvailable에서 사용할 수 있는지 확인하십시오."},
                        {"de", "Stellen Sie sicher, dass der Pivot-Tabellenstil mit showAsAvailable verfügbar ist."},
                        {"de-DE", "Stellen Sie sicher, dass der Pivot-Tabellenstil mit showAsAvailable verfügbar ist."},
                        {"de-CH", "Stellen Sie sicher, dass der Pivot-Tabellenstil mit showAsAvailable verfügbar ist."},
                        {"it-CH", "Assicurati che lo stile della tabella pivot sia disponibile con showAsAvailable."},
                        {"fr-CH", "Assurez-vous que le style du tableau croisé dynamique est disponible avec showAsAvailable."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_SubtotalLocationInvalidArg",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "You can only set location to \"Bottom\" if LayoutRowDefault is \"TabularRow\"."},
                        {"zh", "当 LayoutRowDefault 是 \"TabularRow\" 时只可将 SubtotalLocation 设置为 \"Bottom\"."},
                        {"ja", "LayoutRowDefault プロパティに \"TabularRow\" が設定されている場合、小計の位置として設定できるのは \"Bottom\" のみとなります。"},
                        {"ko", "LayoutRowDefault가 \"TabularRow\"인 경우 위치를 \"아래쪽\"으로만 설정할 수 있습니다."},
                        {"de", "Sie können den Standort nur auf \"Unten\" setzen, wenn LayoutRowDefault auf \"TabularRow\" festgelegt ist."},
                        {"de-DE", "Sie können den Standort nur auf \"Unten\" setzen, wenn LayoutRowDefault auf \"TabularRow\" festgelegt ist."},
                        {"de-CH", "Sie können den Standort nur auf \"Unten\" setzen, wenn LayoutRowDefault auf \"TabularRow\" festgelegt ist."},
                        {"it-CH", "È possibile impostare la posizione su \"In basso\" solo se LayoutRowDefault è \"TabularRow\"."},
                        {"fr-CH", "Vous ne pouvez définir l'emplacement sur \"Bas\" que si LayoutRowDefault est \"TabularRow\"."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Printer_InvalidValue",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This value must be greater than or equal to 1."},
                        {"zh", "该值必须要大于或者等于1。"},
                        {"ja", "この値は1以上でなければなりません。"},
                        {"ko", "이 값은 1보다 크거나 같아야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Range_Empty",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The selected range is empty."},
                        {"zh", "所选范围为空。"},
                        {"ja", "選択された範囲は空です。"},
                        {"ko", "선택한 범위가 비어 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Range_Invalid",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid range."},
                        {"zh", "无效范围。"},
                        {"ja", "無効な範囲です。"},
                        {"ko", "범위가 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Range_MultiSelection",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Don't support multiple selections."},
                        {"zh", "不支持选中多个范围。"},
                        {"ja", "複数の選択範囲はサポートされていません。"},
                        {"ko", "여러 선택 범위를 지원하지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Range_NumberFormatInvalid",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to set the NumberFormat property of the Range class"},
                        {"zh", "不能设置 Range 类的 NumberFormat 属性。"},
                        {"ja", "Range クラスの NumberFormat プロパティを設定できません。"},
                        {"ko", "범위 클래스의 NumberFormat 속성을 설정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Range_SingleRowOrColumn",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The selection must be a single row or column."},
                        {"zh", "选中范围必须为单行或单列。"},
                        {"ja", "単一の行または列を選択する必要があります。"},
                        {"ko", "선택 범위는 단일 행 또는 열이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_RangeJson_Multi_Rects",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can not call from json when range contains more than one areas. "},
                        {"zh", "Range包含的区域个数大于一时，不支持调用FromJson"},
                        {"ja", "範囲に複数の領域が含まれる場合、jsonから呼び出すことはできません。"},
                        {"ko", "범위에 영역이 두 개 이상 포함된 경우 json에서 호출할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ReferenceHasError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The reference contains error. Set 'IsError' to False and then try again."},
                        {"zh", "此引用包含错误。将 IsError 设置为假，然后重试。"},
                        {"ja", "参照にエラーが含まれています。'IsError'をFalseにしてから再試行してください。"},
                        {"ko", "참조에 오류가 포함되어 있습니다. ‘IsError’를 False로 설정하고 다시 시도하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ReferenceNoColumn",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The reference doesn't have column."},
                        {"zh", "此引用不含列"},
                        {"ja", "参照に列がありません。"},
                        {"ko", "참조에 열이 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ReferenceNoRow",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The reference doesn't have row."},
                        {"zh", "此引用不含行"},
                        {"ja", "参照に行がありません。"},
                        {"ko", "참조에 행이 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ResizeTable_NotAlign",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This range won't work because it doesn't align with the existing table. The table requires headers to remain in the same row and include at least one row of data, and the new range should overlap the existing table."},
                        {"zh", "此范围不起作用，因为它与现有表未对齐。 该表要求表头保留在同一行中，并至少包含一行数据，并且新范围应与现有表重叠。"},
                        {"ja", "この範囲は、既存のテーブルと一致しないため機能しません。 テーブルでは、ヘッダーが同じ行に残り、少なくとも1行のデータが含まれている必要があり、新しい範囲は既存のテーブルと重なる必要があります。"},
                        {"ko", "기존 표와 일치하지 않으므로 이 범위는 무효합니다. 표의 헤더는 같은 행에 있어야 하고, 적어도 한 개 데이터 행을 포함해야 하며, 새로운 범위는 기존 표와 겹쳐야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ResizeTable_NotIntersect",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The specified range is invalid. The top of the table must remain in the same row, and the resulting table must overlap the original table."},
                        {"zh", "指定的范围无效。 该表的顶部必须保留在同一行中，并且结果表必须与原始表重叠。"},
                        {"ja", "指定された範囲は無効です。 テーブルの上部は同じ行に残る必要があり、結果のテーブルは元のテーブルと重なる必要があります。"},
                        {"ko", "지정된 범위가 잘못되었습니다. 표 상단은 동일한 행에 유지되고 결과 표는 원래 표와 겹쳐져야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SelectedItem_NotFound",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Could not find the new selected item in the 'Items' collection."},
                        {"zh", "在 Items 集合中未找到选定的项目"},
                        {"ja", "Items' コレクションで新しく選択されたアイテムが見つかりませんでした。"},
                        {"ko", "Items' 컬렉션에서 새로 선택한 항목을 찾을 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SequenceEmpty",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Sequence contains no elements."},
                        {"zh", "序列不包含任何元素。"},
                        {"ja", "シーケンスに要素が含まれていません。"},
                        {"ko", "시퀀스에 요소가 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Shape_GetGroupItem",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This member can only be accessed for a group."},
                        {"zh", "此成员只能在分组中访问。"},
                        {"ja", "このメンバへのアクセスはグループに対してのみ行うことができます。"},
                        {"ko", "그룹의 경우에만 이 멤버에 액세스할 수 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Shape_InvalidConnectionSite",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid connectionSite."},
                        {"zh", "无效的连接点。"},
                        {"ja", "無効な connectionSite です。"},
                        {"ko", "connectionSite가 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Shape_Size",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The width or height is less than zero."},
                        {"zh", "宽度或者高度小于0。"},
                        {"ja", "幅または高さが0未満です。"},
                        {"ko", "너비 또는 높이가 0보다 작습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ShapeRange_RequireMoreThan1Item",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The ShapeRange object must contain at least one item."},
                        {"zh", "ShapeRange对象必须至少包含一项。"},
                        {"ja", "ShapeRange オブジェクトには、少なくとも1つのアイテムが含まれている必要があります。"},
                        {"ko", "ShapeRange 개체에는 항목이 하나 이상 들어 있어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ShapeRange_RequireMoreThan2Items",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The ShapeRange object must contain at least two items."},
                        {"zh", "ShapeRange对象必须至少包含两项。"},
                        {"ja", "ShapeRange オブジェクトには、少なくとも2つのアイテムが含まれている必要があります。"},
                        {"ko", "ShapeRange 개체에는 항목이 두 개 이상 들어 있어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SheetNotFoundInTargetWorkbook",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The target workbook doesn't contain one or more referenced sheets:"},
                        {"zh", "目标工作簿不包含一个或多个引用的表："},
                        {"ja", "対象のワークブックには、参照されているシートが1つまたは複数含まれていません："},
                        {"ko", "대상 통합 문서에는 참조 시트가 하나 이상 포함될 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Shell_FindAfterOutOfRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The specified range is out of the current range."},
                        {"zh", "起始位置超出了搜索范围"},
                        {"ja", "指定した範囲が現在の範囲から外れています。"},
                        {"ko", "지정된 범위가 현재 범위를 벗어났습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Shell_RangeShouldBeCell",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The specified range is not single cell."},
                        {"zh", "指定的 Range 必须是一个单元格"},
                        {"ja", "指定した範囲が単一のセルではありません。"},
                        {"ko", "지정된 범위가 단일 셀이 아닙니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Shell_WildcardNotSupported",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Wildcard is not supported in the current version."},
                        {"zh", "不支持通配符"},
                        {"ja", "現在のバージョンでは、ワイルドカードはサポートされていません。"},
                        {"ko", "와일드카드는 현재 버전에서 지원되지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ShowDetail",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to set the ShowDetail property."},
                        {"zh", "不能设置ShowDetail属性。"},
                        {"ja", "ShowDetail プロパティを設定できません。"},
                        {"ko", "ShowDetail 속성을 설정할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SignatureLine_CountersignNotSignedFile",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to countersign a not signed signature."},
                        {"zh", "无法重新签署未签署的签名。"},
                        {"ja", "署名されていない署名欄への副署はできません。"},
                        {"ko", "서명되지 않는 서명에 연대 서명할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SignatureLine_InternalError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Signature line has encountered an internal error."},
                        {"zh", "签名行发生内部错误。"},
                        {"ja", "署名欄に内部エラーが発生しました。"},
                        {"ko", "서명란에 내부 오류가 발생했습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SignatureLine_MissingSigOnVisibleSigLine",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to sign a visible signature line without specifying text or image. Use the 3 parameters overload instead."},
                        {"zh", "无法在不指定文字或图片签名时签名可见的签名行。应使用三个参数的重载。"},
                        {"ja", "テキストまたは画像を指定せずに、表示される署名欄に署名することはできません。代わりに、3つのパラメータを持つオーバーロードを使用してください。"},
                        {"ko", "텍스트나 이미지를 지정하지 않고 표시된 서명란에 서명할 수 없습니다. 3 매개 변수 오버로드를 대신 사용하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SignatureLine_SigImageOnInvisibleSigLine",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to attach signature image to a non-visible signature line. Use the 2 parameters overload instead."},
                        {"zh", "无法将图片签名附加到不可见的签名行。应使用两个参数的重载。"},
                        {"ja", "非表示の署名欄には署名画像を添付することはできません。代わりに、2つのパラメータを持つオーバーロードを使用してください。"},
                        {"ko", "표시되지 않은 서명란에 서명 이미지를 첨부할 수 없습니다. 2 매개 변수 오버로드를 대신 사용하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SignatureLine_SigTextOnInvisibleSigLine",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to attach signature text to a non-visible signature line. Use the 2 parameters overload instead."},
                        {"zh", "无法将文字签名附加到不可见的签名行。应使用两个参数的重载。"},
                        {"ja", "非表示の署名欄には署名テキストを添付することはできません。代わりに、2つのパラメータを持つオーバーロードを使用してください。"},
                        {"ko", "표시되지 않은 서명란에 시그니처 텍스트를 첨부할 수 없습니다. 2 매개 변수 오버로드를 대신 사용하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_DulicateName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Even if slicers based on the same slicercache and performance same,they must have different name."},
                        {"zh", "即使多个切片器是基于相同的切片器缓存以及有相同的表现，也必须有不同的名称。"},
                        {"ja", "同じスライサーキャッシュを基にした同じ性能のスライサーであっても、異なる名前を設定する必要があります。"},
                        {"ko", "슬라이서가 동일한 슬라이서 캐시 및 성능을 기반으로 하더라도 이름이 달라야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_DuplicateName_Cache",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Cache has exists in caches, cache name could not be same: " },
                        {"zh", "缓存已经存在，缓存的名字不可重复: " },
                        {"ja", "次のキャッシュは既にキャッシュ内に存在しています。キャッシュ名は同じにすることができません：" },
                        {"ko", "캐시 이름으로 캐시가 있습니다. 캐시 이름이 달라야 합니다. " }
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_InvalidCache",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The cache name of the slicer in json must be the same as the original slicer"},
                        {"zh", "json中切片器的缓存名称必须与原始切片器相同。"},
                        {"ja", "JSONでのスライサーのキャッシュ名は、元のスライサーと同じである必要があります。"},
                        {"ko", "json에 있는 슬라이서의 캐시 이름은 원래 슬라이서와 동일해야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_InvalidName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The name can't be null or empty."},
                        {"zh", "名称不可为null或空。"},
                        {"ja", "名前を null または空にすることはできません。"},
                        {"ko", "이름은 null이거나 비워둘 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_InvalidSize",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Size of slicer is invalid."},
                        {"zh", "切片器的大小是无效的。"},
                        {"ja", "スライサーのサイズが無効です。"},
                        {"ko", "슬라이서의 크기가 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_InvalidSource",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Source type is wrong, it should be ITable or IPivotTable."},
                        {"zh", "源类型错误，应该为ITable或IPivotTable类型。"},
                        {"ja", "ソースタイプが間違っています。ITable または IPivotTable にする必要があります。"},
                        {"ko", "소스 형식이 잘못되었습니다. ITable 또는 IPivotTable이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_NoWorksheet",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Worksheet can't be null."},
                        {"zh", "工作表不可为null。"},
                        {"ja", "ワークシートは null にできません。"},
                        {"ko", "워크시트는 null일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_NullSource",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Source can't be null."},
                        {"zh", "源不可为null。"},
                        {"ja", "ソースは null にできません。"},
                        {"ko", "소스는 null일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_NullSourceName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Source name can't be null."},
                        {"zh", "源名称不可为null。"},
                        {"ja", "ソース名は null にできません。"},
                        {"ko", "소스 이름은 null일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_PivotFieldMissing",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Please ensure if pivot table has field: " },
                        {"zh", "请确保数据透视表含有字段："},
                        {"ja", "ピボットテーブルにフィールドがあるか確認してください："},
                        {"ko", "피벗 테이블에 다음 필드가 있는지 확인하십시오. " }
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_SourceNameMissing",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Source name is not existed in source, source name must be column that in source: " },
                        {"zh", "源名称在源中不存在，源名称必须为源的列名：" },
                        {"ja", "ソース名がソースに存在しません。ソース名はソース内の列でなければなりません：" },
                        {"ko", "소스 이름이 소스에 없습니다. 소스 이름은 소스의 열이어야 합니다. " }
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_StyleNotAvailable",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Please make sure table style is available with showAsAvailable."},
                        {"zh", "请确保含有showAsAvailable的表格样式可用。"},
                        {"ja", "ITableStyle.ShowAsAvailableSlicerStyle にて、テーブルスタイルが利用可能であることを確認してください。"},
                        {"ko", "표 스타일을 showAsAvailable에서 사용할 수 있는지 확인하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_TableColumnMissing",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Please ensure if table has column: " },
                        {"zh", "请确保表格含有列："},
                        {"ja", "テーブルに列があるか確認してください："},
                        {"ko", "표에 다음 열이 있는지 확인하십시오. " }
                    }
                ),
                new ResourceEntry(
                    "Exception_Sparkline_InvalidLocalRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid local range."},
                        {"zh", "无效的范围。"},
                        {"ja", "無効なローカル範囲です。"},
                        {"ko", "잘못된 로컬 범위입니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Style_ApplyNameStyle",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't get or create name style."},
                        {"zh", "不可获取或创建命名样式。"},
                        {"ja", "名前のスタイルを取得または作成できません。"},
                        {"ko", "이름 스타일을 가져오거나 만들 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Style_CannotRemove",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't remove this style."},
                        {"zh", "无法移除此样式。"},
                        {"ja", "このスタイルは削除できません。"},
                        {"ko", "이 스타일을 제거할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Style_InvalidFormat",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid format."},
                        {"zh", "无效格式。"},
                        {"ja", "無効な形式です。"},
                        {"ko", "형식이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_SyntaxErrorFormula",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Syntax error detected in the formula text."},
                        {"zh", "公式包含语法错误"},
                        {"ja", "式のテキストに構文エラーが検出されました。"},
                        {"ko", "수식 테스트에서 구문 오류를 찾았습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_Add",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The range already has a table."},
                        {"zh", "此范围已有表格。"},
                        {"ja", "この範囲には既にテーブルがあります。"},
                        {"ko", "범위에 이미 표가 있습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_ChangeRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The headers must remain in the same row and resulting table must overlap the original table."},
                        {"zh", "表头必须在相同行且生成表格必须覆盖原始表格。"},
                        {"ja", "ヘッダーが同じ行に残り、生成されるテーブルが元のテーブルに重なる必要があります。"},
                        {"ko", "머리글은 동일한 행에 유지되고 결과 표는 원래 표와 겹쳐져야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_DeleteRow",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't delete header row."},
                        {"zh", "无法删除表头行。"},
                        {"ja", "ヘッダー行は削除できません。"},
                        {"ko", "머리글 행을 삭제할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_DeleteStyle",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't delete buildin style."},
                        {"zh", "无法删除内置样式。"},
                        {"ja", "組み込みスタイルは削除できません。"},
                        {"ko", "기본 제공 스타일은 삭제할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_InvalidStyleName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The table style's name is invalid."},
                        {"zh", "无效的表格样式名称。"},
                        {"ja", "テーブルスタイルの名前が無効です。"},
                        {"ko", "표 스타일의 이름이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Slicer_InvalidStyleName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The slicer style's name is invalid."},
                        {"zh", "无效的切片器样式名称。"},
                        {"ja", "スライサースタイルの名前が無効です。"},
                        {"ko", "슬라이서 스타일의 이름이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Pivot_InvalidStyleName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The pivot table style's name is invalid."},
                        {"zh", "无效的数据透视表样式名称。"},
                        {"ja", "ピボットテーブルスタイルの名前が無効です。"},
                        {"ko", "피벗 테이블 스타일의 이름이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_RemoveBuildinStyle",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Can't remove buildin style."},
                        {"zh", "无法删除内置样式"},
                        {"ja", "組み込みスタイルは削除できません。"},
                        {"ko", "기본 제공 스타일은 제거할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_ShowHeader_OutOfRange",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The table will be out of the sheet."},
                        {"zh", "表格将在工作表外。"},
                        {"ja", "テーブルがシートの範囲外です。"},
                        {"ko", "표가 시트를 벗어납니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_TableStyleNameIsNull",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The table style's name can't be null."},
                        {"zh", "表格样式名称不可为null。"},
                        {"ja", "テーブルスタイルの名前は null にできません。"},
                        {"ko", "표 스타일의 이름은 null일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_WrongColumn",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The column name doesn't exist."},
                        {"zh", "列名称不存在。"},
                        {"ja", "列名が存在しません。"},
                        {"ko", "열 이름이 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Table_WrongStyleName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The table style's name is wrong."},
                        {"zh", "表格样式名字错误。"},
                        {"ja", "テーブルスタイルの名前が間違っています。"},
                        {"ko", "표 스타일의 이름이 잘못되었습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Theme_InvalidName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid theme name."},
                        {"zh", "无效的主题名称。"},
                        {"ja", "無効なテーマ名です。"},
                        {"ko", "잘못된 테마 이름입니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_Unsupported_ImageType",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This image type is not support to create."},
                        {"zh", "不支持创建此类型的图片"},
                        {"ja", "この画像タイプは、作成をサポートしていません。"},
                        {"ko", "이 이미지 유형을 만들 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ValueInfinite",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Value can't be ∞."},
                        {"zh", "值不能为无穷大"},
                        {"ja", "値を ∞ にすることはできません。"},
                        {"ko", "값은 ∞일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_ValueNaN",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Value can't be NaN."},
                        {"zh", "值不能为非数字"},
                        {"ja", "値を NaN にすることはできません。"},
                        {"ko", "값은 NaN일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_VerticalPageBreaks_Limits",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "You can't add more than 1023 vertical page breaks to a worksheet."},
                        {"zh", "您向工作表添加的垂直分页符不能超过1023个。"},
                        {"ja", "1つのワークシートに垂直方向の改ページを1023個以上追加することはできません。"},
                        {"ko", "워크시트에 1023개 이상의 세로 페이지 구분을 추가할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_WorksheetCollectionTooSmall",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "At least 2 worksheets should be included. Use the string overload instead."},
                        {"zh", "至少应包含2个工作簿。此时应选用字符串参数的重载。"},
                        {"ja", "少なくとも2つのワークシートを含める必要があります。代わりにパラメータが文字列のオーバーロードを使用してください。"},
                        {"ko", "워크시트를 2개 이상 포함해야 합니다. 대신 문자열 오버로드를 사용하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_WorksheetNotExists",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The worksheet doesn't exist!"},
                        {"zh", "指定的工作表不存在！"},
                        {"ja", "ワークシートが存在しません。"},
                        {"ko", "워크시트가 없습니다!"}
                    }
                ),
                new ResourceEntry(
                    "Exception_WorksheetNotFound",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Worksheet was not found:"},
                        {"zh", "未找到工作簿: "},
                        {"ja", "ワークシートが見つかりません："},
                        {"ko", "워크시트를 찾을 수 없습니다:"}
                    }
                ),
                new ResourceEntry(
                    "Exception_WritePassword_TooLong",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The password is too long, please enter a password with less than 15 characters."},
                        {"zh", "该密码太长了，请输入少于15个字符的密码。"},
                        {"ja", "パスワードが長すぎます。15文字未満のパスワードを入力してください。"},
                        {"ko", "암호가 너무 깁니다. 15자 미만의 암호를 입력하십시오."}
                    }
                ),
                new ResourceEntry(
                    "Exception_WriteReservedBy_Invalid",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The value cannot be an empty string or NULL."},
                        {"zh", "该值不能为空串或者NULL。"},
                        {"ja", "値は空文字または NULL にはできません。"},
                        {"ko", "값은 빈 문자열 또는 NULL일 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Exception_WrongType_CF_FromJson",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The new conditional format must be {0} type."},
                        {"zh", "新的条件格式类型必须为 {0} 类型."},
                        {"ja", "新しい条件付き書式は {0} タイプである必要があります。"},
                        {"ko", "새 조건부 서식은 {0} 형식이어야 합니다."}
                    }
                ),
                new ResourceEntry(
                    "ImageWatermark_EvaluationLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Powered by {ProductShortName} EVALUATION VERSION. © {Company} All rights reserved."},
                        {"zh", "本版本为{Company} {ProductFullName}试用版，未授权用于生产环境。"},
                        {"ja", "評価ライセンスの {ProductFullName} で生成されました。© {Company} All rights reserved."},
                        {"ko", "{ProductShortName} 평가판. © {Company} All rights reserved."}
                    }
                ),
                new ResourceEntry(
                    "ImageWatermark_EvaluationLicenseExpired",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Expired Evaluation copy of {ProductShortName} for .NET. © {Company} All rights reserved."},
                        {"zh", "本版本为{Company} {ProductFullName}试用版。\r\n临时授权已过期，请致电 {PhoneNumber} 或发送邮件至 {Mail} 获取帮助。"},
                        {"ja", "評価ライセンス期限切れの {ProductFullName} で生成されました。© {Company} All rights reserved."},
                        {"ko", "{ProductShortName} .NET 평가판 만료. © {Company} All rights reserved."}
                    }
                ),
                new ResourceEntry(
                    "ImageWatermark_NoLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unlicensed copy of {ProductShortName} for .NET. © {Company} All rights reserved."},
                        {"zh", "本版本为{Company} {ProductFullName}未授权版，未取得再分发授权。"},
                        {"ja", "未ライセンスの {ProductFullName} で生成されました。© {Company} All rights reserved."},
                        {"ko", "{ProductShortName} .NET의 라이선스가 존재하지 않음. © {Company} All rights reserved."}
                    }
                ),
                new ResourceEntry(
                    "ImageWatermark_ProductLicenseExpired",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Expired Production copy of {ProductShortName} for .NET. © {Company} All rights reserved."},
                        {"zh", "{Company} {ProductFullName} 授权已过期。如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "ライセンス期限切れの {ProductFullName} で生成されました。© {Company} All rights reserved."},
                        {"ko", "{ProductShortName} .NET 제품 라이선스 만료. © {Company} All rights reserved."}
                    }
                ),
                new ResourceEntry(
                    "License_NoLicenseOpenSaveCountError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unlicensed copy of {ProductFullName}, .NET Edition. You have exceeded the number of files you can open or save. Contact {Mail} to get your 30-day evaluation key to remove limitations."},
                        {"zh", "文件保存或打开数量超过限制，本版本为{Company} {ProductFullName}未授权版。\r\n如需获得30天试用授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "{ProductFullName}（ライセンスなし）が使用されています。開くまたは保存できるファイル数の制限を超えました。制限を解除するには、{Mail} まで電子メールでご連絡いただき、30日間有効なトライアル版ライセンスを取得してください。"},
                        {"ko", "라이센스가 없는 {ProductShortName} .NET 버전입니다. 열거나 저장할 수 있는 파일 수를 초과했습니다. {Mail} 에 문의하여 제한 사항을 제거하기 위한 30일 평가판 라이선스를 받으십시오."}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_Average",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Average"},
                        {"zh", "总计平均值"},
                        {"ja", "全体の平均"},
                        {"ko", "전체 평균"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_Count",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Count"},
                        {"zh", "总计数"},
                        {"ja", "総合計"},
                        {"ko", "전체 개수"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_CountNums",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Count"},
                        {"zh", "总计数"},
                        {"ja", "総合計"},
                        {"ko", "전체 개수"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_Max",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Max"},
                        {"zh", "总计最大值"},
                        {"ja", "全体の最大値"},
                        {"ko", "전체 최댓값"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_Min",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Min"},
                        {"zh", "总计最小值"},
                        {"ja", "全体の最小値"},
                        {"ko", "전체 최솟값"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_Product",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Product"},
                        {"zh", "总计乘积"},
                        {"ja", "全体の積"},
                        {"ko", "전체 곱"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_StdDev",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand StdDev"},
                        {"zh", "总计标准偏差"},
                        {"ja", "全体の標本標準偏差"},
                        {"ko", "전체 표본 표준 편차"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_StdDevp",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand StdDevp"},
                        {"zh", "总计总体标准偏差"},
                        {"ja", "全体の標準偏差"},
                        {"ko", "전체 표준 편차"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_Sum",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Total"},
                        {"zh", "总计"},
                        {"ja", "総計"},
                        {"ko", "총합계"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_Var",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Var"},
                        {"zh", "总计方差"},
                        {"ja", "全体の標本分散"},
                        {"ko", "전체 표본 분산"}
                    }
                ),
                new ResourceEntry(
                    "Outline_GrandTotal_Varp",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Varp"},
                        {"zh", "总计总体方差"},
                        {"ja", "全体の分散"},
                        {"ko", "전체 분산"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_Average",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Average"},
                        {"zh", "平均值"},
                        {"ja", "平均"},
                        {"ko", "평균"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_Count",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Count"},
                        {"zh", "计数"},
                        {"ja", "個数"},
                        {"ko", "개수"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_CountNums",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Count"},
                        {"zh", "计数"},
                        {"ja", "数値の個数"},
                        {"ko", "개수"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_Max",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Max"},
                        {"zh", "最大值"},
                        {"ja", "最大"},
                        {"ko", "최댓값"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_Min",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Min"},
                        {"zh", "最小值"},
                        {"ja", "最小"},
                        {"ko", "최솟값"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_Product",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Product"},
                        {"zh", "乘积"},
                        {"ja", "積"},
                        {"ko", "곱"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_StdDev",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "StdDev"},
                        {"zh", "标准偏差"},
                        {"ja", "標本標準偏差"},
                        {"ko", "표본 표준 편차"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_StdDevp",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "StdDevp"},
                        {"zh", "总体标准偏差"},
                        {"ja", "標準偏差"},
                        {"ko", "표준 편차"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_Sum",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Total"},
                        {"zh", "汇总"},
                        {"ja", "集計"},
                        {"ko", "합계"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_Var",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Var"},
                        {"zh", "方差"},
                        {"ja", "標本分散"},
                        {"ko", "Var"}
                    }
                ),
                new ResourceEntry(
                    "Outline_Subtotal_Varp",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Varp"},
                        {"zh", "总体方差"},
                        {"ja", "分散"},
                        {"ko", "Varp"}
                    }
                ),
                new ResourceEntry(
                    "PDFWatermark_EvaluationLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Powered by {ProductFullName} EVALUATION VERSION.\r\nVisit {PurchaseLink} or email {Mail} to purchase your license for distribution."},
                        {"zh", "本版本为{Company} {ProductFullName}试用版，未取得生产环境部署授权。\r\n如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "{ProductFullName} トライアル版にて作成されています。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "{ProductShortName} .NET 평가판. 이 버전은 배포할 수 있도록 라이선스가 허용되지 않았습니다.\r\n라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "PDFWatermark_EvaluationLicenseExpired",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Expired Evaluation copy of {ProductFullName}, .NET Edition.  Contact {Mail} to purchase license."},
                        {"zh", "本版本为{Company} {ProductFullName}试用版。\r\n临时授权已过期，请致电 {PhoneNumber} 或发送邮件至 {Mail} 获取帮助。"},
                        {"ja", "{ProductFullName} トライアル版にて作成されています。評価の有効期限が切れました。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "만료된 {ProductShortName} .NET 평가판입니다. 라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "PDFWatermark_NoLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unlicensed copy of {ProductFullName}, .NET Edition. Contact {Mail} to get your 30-day evaluation key to remove this text and other limitations."},
                        {"zh", "本版本为{Company} {ProductFullName}未授权版。\r\n如需获得30天试用授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "{ProductFullName} ライセンスなしトライアル版にて作成されています。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "정식 라이선스가 존재하지 않습니다. 저장할 수 있는 파일 수를 초과했습니다. 이 텍스트와 제한 사항이 없는 30일 무료 테스트 라이선스 또는 정식 라이선스를 구매하시려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "PDFWatermark_ProductLicenseExpired",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Expired Production copy of {ProductFullName}, .NET Edition.  Contact {Mail} to purchase license."},
                        {"zh", "{Company} {ProductFullName} 授权已过期。如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "{ProductFullName} にて作成されています。ライセンスの有効期限が切れました。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "만료된 {ProductShortName} .NET 평가판입니다. 라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Blank",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "(blank)"},
                        {"zh", "(空白)"},
                        {"ja", "(空白)"},
                        {"ko", "(비어 있음)"},
                        {"de", "(leer)"},
                        {"de-DE", "(leer)"},
                        {"de-CH", "(leer)"},
                        {"it-CH", "(vuoto)"},
                        {"fr-CH", "(vide)"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_CircularReference",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Your formula cannot be entered because calculated fields cannot contain circular references. Change the formula to make sure that it doesn't refer to its own cells."},
                        {"zh", "无法输入您的公式，因为计算字段不能包含循环引用。 更改公式以确保它不引用自己。"},
                        {"ja", "集計フィールドには循環参照を含めることができないため数式を入力できません。数式が自分自身のセルを参照しないように変更してください。"},
                        {"ko", "계산된 필드는 순환 참조를 포함할 수 없으므로 수식을 입력할 수 없습니다. 수식을 변경하여 자체 셀을 참조하지 않도록 합니다."},
                        {"de", "Ihre Formel kann nicht eingegeben werden, da berechnete Felder keine zirkulären Verweise enthalten dürfen. Ändern Sie die Formel so, dass sie nicht auf ihre eigenen Zellen verweist."},
                        {"de-DE", "Ihre Formel kann nicht eingegeben werden, da berechnete Felder keine zirkulären Verweise enthalten dürfen. Ändern Sie die Formel so, dass sie nicht auf ihre eigenen Zellen verweist."},
                        {"de-CH", "Ihre Formel kann nicht eingegeben werden, da berechnete Felder keine zirkulären Verweise enthalten dürfen. Ändern Sie die Formel so, dass sie nicht auf ihre eigenen Zellen verweist."},
                        {"it-CH", "La formula non può essere inserita perché i campi calcolati non possono contenere riferimenti circolari. Modifica la formula per assicurarti che non faccia riferimento alle proprie celle."},
                        {"fr-CH", "Votre formule ne peut pas être entrée car les champs calculés ne peuvent pas contenir de références circulaires. Modifiez la formule pour vous assurer qu'elle ne se réfère pas à ses propres cellules."}
                    }
                ),
                new ResourceEntry(
                    "Pivot_ColumnLabels",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Column Labels"},
                        {"zh", "列标签"},
                        {"ja", "列ラベル"},
                        {"ko", "열 레이블"},
                        {"de", "Spaltenbeschriftungen"},
                        {"de-DE", "Spaltenbeschriftungen"},
                        {"de-CH", "Spaltenbeschriftungen"},
                        {"it-CH", "Etichette di colonna"},
                        {"fr-CH", "Étiquettes de colonnes"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_FieldNameExist",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The field already exists:"},
                        {"zh", "字段已存在："},
                        {"ja", "既に存在するフィールドです："},
                        {"ko", "필드가 이미 있습니다:"},
                        {"de", "Das Feld existiert bereits:"},
                        {"de-DE", "Das Feld existiert bereits:"},
                        {"de-CH", "Das Feld existiert bereits:"},
                        {"it-CH", "Il campo esiste già:"},
                        {"fr-CH", "Le champ existe déjà:"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_FormulaNotSupport",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "References, names and array are not supported in PivotTable formula."},
                        {"zh", "PivotTable 函数不支持引用，名称和数组。"},
                        {"ja", "ピボットテーブルの数式では、参照、名前、および配列はサポートしていません。"},
                        {"ko", "피벗 테이블 공식에서는 참조, 이름 및 배열을 지원하지 않습니다."},
                        {"de", "Verweise, Namen und Arrays werden in PivotTable-Formeln nicht unterstützt."},
                        {"de-DE", "Verweise, Namen und Arrays werden in PivotTable-Formeln nicht unterstützt."},
                        {"de-CH", "Verweise, Namen und Arrays werden in PivotTable-Formeln nicht unterstützt."},
                        {"it-CH", "Riferimenti, nomi e array non sono supportati nelle formule della tabella pivot."},
                        {"fr-CH", "Les références, les noms et les tableaux ne sont pas pris en charge dans les formules de tableau croisé dynamique."}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_Average",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Average"},
                        {"zh", "平均值"},
                        {"ja", "平均"},
                        {"ko", "평균"},
                        {"de", "Mittelwerte"},
                        {"de-DE", "Mittelwerte"},
                        {"de-CH", "Mittelwerte"},
                        {"it-CH", "Media"},
                        {"fr-CH", "Moyenne"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_Count",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Count"},
                        {"zh", "计数"},
                        {"ja", "個数"},
                        {"ko", "개수"},
                        {"de", "Anzahl"},
                        {"de-DE", "Anzahl"},
                        {"de-CH", "Anzahl"},
                        {"it-CH", "Conteggio"},
                        {"fr-CH", "Nombre"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_CountNumbers",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Count"},
                        {"zh", "计数"},
                        {"ja", "数値の個数"},
                        {"ko", "개수"},
                        {"de", "Anzahl"},
                        {"de-DE", "Anzahl"},
                        {"de-CH", "Anzahl"},
                        {"it-CH", "Conteggio"},
                        {"fr-CH", "Nombre"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_Max",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Max"},
                        {"zh", "最大值"},
                        {"ja", "最大"},
                        {"ko", "최대"},
                        {"de", "Max"},
                        {"de-DE", "Max"},
                        {"de-CH", "Max"},
                        {"it-CH", "Massimo"},
                        {"fr-CH", "Max"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_Min",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Min"},
                        {"zh", "最小值"},
                        {"ja", "最小"},
                        {"ko", "최소"},
                        {"de", "Min"},
                        {"de-DE", "Min"},
                        {"de-CH", "Min"},
                        {"it-CH", "Minimo"},
                        {"fr-CH", "Min"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_Product",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Product"},
                        {"zh", "乘积"},
                        {"ja", "積"},
                        {"ko", "곱"},
                        {"de", "Produkt"},
                        {"de-DE", "Produkt"},
                        {"de-CH", "Produkt"},
                        {"it-CH", "Prodotto"},
                        {"fr-CH", "Produit"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_StdDev",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "StdDev"},
                        {"zh", "标准偏差"},
                        {"ja", "標本標準偏差"},
                        {"ko", "표본 표준 편차"},
                        {"de", "STABW"},
                        {"de-DE", "STABW"},
                        {"de-CH", "STABW"},
                        {"it-CH", "Dev. standard"},
                        {"fr-CH", "ÉcartType"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_StdDevp",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "StdDevp"},
                        {"zh", "总体标准偏差"},
                        {"ja", "標準偏差"},
                        {"ko", "표준 편차"},
                        {"de", "Standardabweichung (Grundgesamtheit)"},
                        {"de-DE", "Standardabweichung (Grundgesamtheit)"},
                        {"de-CH", "Standardabweichung (Grundgesamtheit)"},
                        {"it-CH", "Dev, standard pop."},
                        {"fr-CH", "ÉcartTypeP"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_Sum",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Sum"},
                        {"zh", "求和"},
                        {"ja", "合計"},
                        {"ko", "합계"},
                        {"de", "Summe"},
                        {"de-DE", "Summe"},
                        {"de-CH", "Summe"},
                        {"it-CH", "Somma"},
                        {"fr-CH", "Somme"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_Var",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Var"},
                        {"zh", "方差"},
                        {"ja", "標本分散"},
                        {"ko", "표본 분산"},
                        {"de", "Var"},
                        {"de-DE", "Var"},
                        {"de-CH", "Var"},
                        {"it-CH", "Varianza"},
                        {"fr-CH", "Var"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Fun_Varp",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Varp"},
                        {"zh", "总体方差"},
                        {"ja", "分散"},
                        {"ko", "분산"},
                        {"de", "Varianz (Grundgesamtheit)"},
                        {"de-DE", "Varianz (Grundgesamtheit)"},
                        {"de-CH", "Varianz (Grundgesamtheit)"},
                        {"it-CH", "Varianza pop."},
                        {"fr-CH", "Varp"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_FunOfFieldName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "{0} of {1}"},
                        {"zh", "{0}项:{1}"},
                        {"ja", "{0} / {1}"},
                        {"ko", "{0} : {1}"},
                        {"de", "{0} von {1}"},
                        {"de-DE", "{0} von {1}"},
                        {"de-CH", "{0} von {1}"},
                        {"it-CH", "{0} di {1}"},
                        {"fr-CH", "{0} de {1}"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_GrandTotal",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Grand Total"},
                        {"zh", "总计"},
                        {"ja", "総計"},
                        {"ko", "총합계"},
                        {"de", "Gesamtergebnis"},
                        {"de-DE", "Gesamtergebnis"},
                        {"de-CH", "Gesamtergebnis"},
                        {"it-CH", "Totale Generale"},
                        {"fr-CH", "Total Général"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_ItemDataFieldName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "{0} {1}"},
                        {"zh", "{0} {1}"},
                        {"ja", "{0} {1}"},
                        {"ko", "{0} {1}"},
                        {"de", "{0} {1}"},
                        {"de-DE", "{0} {1}"},
                        {"de-CH", "{0} {1}"},
                        {"it-CH", "{0} {1}"},
                        {"fr-CH", "{0} {1}"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_ItemFun",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "{0} {1}"},
                        {"zh", "{0} {1}"},
                        {"ja", "{0} {1}"},
                        {"ko", "{0} {1}"},
                        {"de", "{0} {1}"},
                        {"de-DE", "{0} {1}"},
                        {"de-CH", "{0} {1}"},
                        {"it-CH", "{0} {1}"},
                        {"fr-CH", "{0} {1}"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_ItemFunOfFieldName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "{0} {1} of {2}"},
                        {"zh", "{0} {1}项:{2}"},
                        {"ja", "{0} {1} / {2}"},
                        {"ko", "{0} {1} : {2}"},
                        {"de", "{0} {1} von {2}"},
                        {"de-DE", "{0} {1} von {2}"},
                        {"de-CH", "{0} {1} von {2}"},
                        {"it-CH", "{0} {1} di {2}"},
                        {"fr-CH", "{0} {1} de {2}"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_ItemTotal",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "{0} Total"},
                        {"zh", "{0} 汇总"},
                        {"ja", "{0} 集計"},
                        {"ko", "{0} 요약"},
                        {"de", "{0} Ergebnis"},
                        {"de-DE", "{0} Ergebnis"},
                        {"de-CH", "{0} Ergebnis"},
                        {"it-CH", "{0} Totale"},
                        {"fr-CH", "{0} Total"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_RowLabels",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Row Labels"},
                        {"zh", "行标签"},
                        {"ja", "行ラベル"},
                        {"ko", "행 레이블"},
                        {"de", "Zeilenbeschriftungen"},
                        {"de-DE", "Zeilenbeschriftungen"},
                        {"de-CH", "Zeilenbeschriftungen"},
                        {"it-CH", "Etichette di Riga"},
                        {"fr-CH", "Étiquettes de lignes"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_TotalDataFieldName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Total {0}"},
                        {"zh", "{0} 汇总"},
                        {"ja", "{0} 集計"},
                        {"ko", "{0} 요약"},
                        {"de", "Gesamt {0}"},
                        {"de-DE", "Gesamt {0}"},
                        {"de-CH", "Gesamt {0}"},
                        {"it-CH", "Totale {0}"},
                        {"fr-CH", "Total {0}"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_Values",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Values"},
                        {"zh", "值"},
                        {"ja", "値"},
                        {"ko", "값"},
                        {"de", "Werte"},
                        {"de-DE", "Werte"},
                        {"de-CH", "Werte"},
                        {"it-CH", "Valori"},
                        {"fr-CH", "Valeurs"}
                    }
                ),
                new ResourceEntry(
                    "Shape_RangeNotInSameSheet",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The target range must be on the same worksheet as the current shape!"},
                        {"zh", "目标区域必须与当前形状位于同一个工作表！"},
                        {"ja", "対象範囲は現在の図形と同じワークシート上に存在する必要があります。"},
                        {"ko", "목표 범위는 현재 모양과 동일한 워크시트에 있어야 합니다!"}
                    }
                ),
                new ResourceEntry(
                    "ShowValueAs_NotSupportSetBaseField",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", " doesn't support setting the Base Field."},
                        {"zh", "不支持设置Base Field"},
                        {"ko", " 기본 필드 설정을 지원하지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "ShowValueAs_NotSupportSetBaseItem",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "doesn't support setting the Base Item."},
                        {"zh", "不支持设置Base Item."},
                        {"ja", " 基準アイテムの設定はサポートしていません。"},
                        {"ko", "기본 항목 설정을 지원하지 않습니다."}
                    }
                ),
                new ResourceEntry(
                    "Signature_AttemptsToDeleteNotSigned",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to delete a not signed signature line in digital signature only mode."},
                        {"zh", "在仅数字签名模式下不能删除未签名的签名行"},
                        {"ja", "DigitalSignatureOnlyモードでは、署名されていない署名欄は削除できません。"},
                        {"ko", "디지털 서명 전용 모드에서는 서명되지 않은 서명란을 삭제할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Signature_CannotCountersignInDigitalSignatureOnlyMode",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to countersign in digital signature only mode."},
                        {"zh", "在仅数字签名模式下无法复签"},
                        {"ja", "DigitalSignatureOnlyモードでは、副署できません。"},
                        {"ko", "디지털 서명 전용 모드에서는 연대 서명을 추가할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "Signature_UnableToAddSignatureLine",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unable to add signature line in digital signature only mode."},
                        {"zh", "在仅数字签名模式下无法创建签名行"},
                        {"ja", "DigitalSignatureOnlyモードでは、署名欄は追加できません。"},
                        {"ko", "디지털 서명 전용 모드에서는 서명란을 추가할 수 없습니다."}
                    }
                ),
                new ResourceEntry(
                    "SignatureLine_InvalidSignature",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Invalid signature"},
                        {"zh", "无效签名"},
                        {"ja", "無効な署名"},
                        {"ko", "잘못된 서명"}
                    }
                ),
                new ResourceEntry(
                    "SignatureLine_RecoverableSignature",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Recoverable signature"},
                        {"zh", "可恢复的签名"},
                        {"ja", "修復可能な署名"},
                        {"ko", "복구할 수 있는 서명"}
                    }
                ),
                new ResourceEntry(
                    "SignatureLine_Signer",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Signer: "},
                        {"zh", "签署者："},
                        {"ja", "署名者："},
                        {"ko", "서명자: "}
                    }
                ),
                new ResourceEntry(
                    "Slicer_EmptyItem",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "(blank)"},
                        {"zh", "(空白)"},
                        {"ja", "(空白)"},
                        {"ko", "(공백)"}
                    }
                ),
                new ResourceEntry(
                    "TheOffsetedRangeExceedOutOfTheWorksheetBoundary",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The offseted range exceed out of the worksheet boundary."},
                        {"zh", "偏移后的区域超出了工作表的边界。"},
                        {"ja", "オフセットされた範囲がワークシートの最大範囲を超えています。"},
                        {"ko", "간격띄우기 범위가 워크시트 경계를 초과합니다."}
                    }
                ),
                new ResourceEntry(
                    "Watermark_EvaluationLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Powered by {ProductFullName} EVALUATION VERSION. This version is not licensed to be used in a production environment. \r\nVisit {PurchaseLink} or email {Mail} to purchase your license for distribution."},
                        {"zh", "本版本为{Company} {ProductFullName}试用版，未取得生产环境部署授权。\r\n如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "{ProductFullName} トライアル版にて作成されています。このバージョンには、運用環境で使用するためのライセンスは付与されていません。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", " {ProductShortName} .NET 평가판. 이 버전은 배포할 수 있도록 라이선스가 허용되지 않았습니다.\r\n라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Watermark_EvaluationLicenseExpired",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Expired Evaluation copy of {ProductFullName}, .NET Edition.  Contact {Mail} to purchase license."},
                        {"zh", "本版本为{Company} {ProductFullName}试用版。\r\n临时授权已过期，请致电 {PhoneNumber} 或发送邮件至 {Mail} 获取帮助。"},
                        {"ja", "{ProductFullName} トライアル版にて作成されています。このバージョンには、運用環境で使用するためのライセンスは付与されていません。\r\n評価の有効期限が切れました。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "만료된 {ProductShortName} .NET 평가판입니다. 라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Watermark_NoLicense",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Unlicensed copy of {ProductFullName}, .NET Edition. Contact {Mail} to get your 30-day evaluation key to remove this text and other limitations."},
                        {"zh", "本版本为{Company} {ProductFullName}未授权版。\r\n如需获得30天试用授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "{ProductFullName} ライセンスなしトライアル版にて作成されています。このバージョンには、運用環境で使用するためのライセンスは付与されていません。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "{ProductShortName} .NET의 라이선스가 없습니다. 이 텍스트와 제한 사항이 없는 30일 무료 테스트 라이선스 또는 정식 라이선스를 구매하시려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Watermark_NoLicense_ExceedSaveNumber",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "You have exceeded the number of files you can save with this unlicensed copy. Contact {Mail} to get your 30-day evaluation key to remove this text and other limitations."},
                        {"zh", "文件保存数量超过限制，本版本为{Company} {ProductFullName}未授权版。\r\n如需获得30天试用授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "{ProductFullName} ライセンスなしトライアル版にて作成されています。このバージョンには、運用環境で使用するためのライセンスは付与されていません。\r\nこのライセンスを使用して保存できるファイル数を超えました。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "정식 라이선스가 존재하지 않습니다. 저장할 수 있는 파일 수를 초과했습니다. 이 텍스트와 제한 사항이 없는 30일 무료 테스트 라이선스 또는 정식 라이선스를 구매하시려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Watermark_ProductLicenseExpired",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Expired Production copy of {ProductFullName}, .NET Edition.  Contact {Mail} to purchase license."},
                        {"zh", "{Company} {ProductFullName} 授权已过期。如需获得正式授权，请致电 {PhoneNumber} 或发送邮件至{Mail}。"},
                        {"ja", "{ProductFullName} にて作成されています。\r\nライセンスの有効期限が切れました。\r\nライセンスの購入については、{PurchaseLink} にアクセスするか、{Mail} まで電子メールでお問い合わせください。"},
                        {"ko", "만료된 {ProductShortName} .NET 평가판입니다. 라이선스를 구입하려면 전화 : {PhoneNumber} 또는 이메일 : {Mail}로 문의주시기 바랍니다."}
                    }
                ),
                new ResourceEntry(
                    "Watermark_WorksheetName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Evaluation Warning"},
                        {"zh", "试用版警告"},
                        {"ja", "トライアル版 警告"},
                        {"ko", "평가판 경고"}
                    }
                ),
                new ResourceEntry(
                    "Word_At",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "at"},
                        {"zh", "在"},
                        {"ja", "場所"},
                        {"ko", "at"}
                    }
                ),
                new ResourceEntry(
                    "WorkbookReference_FileUriNotSupported",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "File uri is not supported. Use `FromFilePath` instead. Uri:" },
                        {"zh", "不支持文件 URI。改用 `FromFilePath` 。 Uri:" },
                        {"ja", "ファイル URI はサポートしていません。代わりに `FromFilePath` を使用してください。URI：" },
                        {"ko", "파일 uri가 지원되지 않습니다. 대신 'FromFilePath'를 사용하십시오. Uri:" }
                    }
                ),
                new ResourceEntry(
                    "WorkbookReference_UriNoFileName",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The specified uri doesn't contain file name. Uri:" },
                        {"zh", "URI 不含文件名。 Uri:" },
                        {"ja", "指定された URI にはファイル名が含まれていません。URI：" },
                        {"ko", "지정한 uri에 파일 이름이 없습니다. Uri:" }
                    }
                ),
                new ResourceEntry(
                    "WorkbookReference_UriNoHost",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The specified uri doesn't contain host. Uri:" },
                        {"zh", "URI 不含主机名。 Uri:" },
                        {"ja", "指定された URI にはホストが含まれていません。URI：" },
                        {"ko", "지정한 uri에 호스트가 없습니다. Uri:" }
                    }
                ),
                new ResourceEntry(
                    "Exception_InvalidDataField",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "When using a value filter, the dependent data field must be specified in the options parameter." },
                        {"zh", "使用value filter必须在options参数中显示指定依赖的data field" },
                        {"ja", "値フィルターを使用する場合は、オプション パラメータで依存データ フィールドを指定する必要があります。" },
                        {"ko", "값 필터를 사용하는 경우 종속 데이터 필드를 옵션 매개변수에 지정해야 합니다." }
                    }
                ),
                new ResourceEntry(
                    "Pivot_PageFieldAll",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "(All)"},
                        {"zh", "(全部)"},
                        {"ja", "(すべて)"},
                        {"ko", "모두"},
                        {"de", "(Alle)"},
                        {"de-DE", "(Alle)"},
                        {"de-CH", "(Alle)"},
                        {"it-CH", "(Tutto)"},
                        {"fr-CH", "(Tous)"}
                    }
                ),
                new ResourceEntry(
                    "Pivot_PageFieldMultipleItems",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "(Multiple Items)"},
                        {"zh", "(多项)"},
                        {"ja", "(複数のアイテム)"},
                        {"ko", "여러 항목"},
                        {"de", "(Mehrere Elemente)"},
                        {"de-DE", "(Mehrere Elemente)"},
                        {"de-CH", "(Mehrere Elemente)"},
                        {"it-CH", "(Più elementi)"},
                        {"fr-CH", "(Plusieurs éléments)"}
                    }
                ),
                new ResourceEntry(
                    "Worksheet_InvalidRowColCount",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The row/column count exceed the maximum supported limits!"},
                        {"zh", "设置的行列数超过了支持的最大行列数！"},
                        {"ja", "行と列の数がサポートされている最大数を超えています！"},
                        {"ko", "행과 열의 수가 지원되는 최대 수를 초과했습니다!"}
                    }
                ),
                new ResourceEntry(
                    "Worksheet_NullRowColCount",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Row/column count cannot be null!"},
                        {"zh", "行列数不能为空！"},
                        {"ja", "行/列の数は空にできません！"},
                        {"ko", "행/열 수는 비워둘 수 없습니다!"}
                    }
                ),
                new ResourceEntry(
                    "Worksheet_NegativeRowColCount",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Row/column count cannot be less than 1!"},
                        {"zh", "行列数不能小于1！"},
                        {"ja", "行と列の数は1未満にはできません！"},
                        {"ko", "행과 열의 수는 1보다 작을 수 없습니다!"}
                    }
                ),
                new ResourceEntry(
                    "Worksheet_RangeOutOfRowColCount",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "The currently selected range is partially or entirely outside the specified maximum row and column limits, and the current operation cannot be performed!"},
                        {"zh", "当前选择的区域有一部分或者全部在规定的最大行列数之外，无法进行当前操作！"},
                        {"ja", "現在選択されている領域の一部または全部が指定された最大行数および列数を超えているため、現在の操作を実行できません！"},
                        {"ko", "현재 선택된 영역의 일부 또는 전체가 지정된 최대 행과 열 수를 초과하여 현재 작업을 수행할 수 없습니다!"}
                    }
                ),
                new ResourceEntry(
                    "Worksheet_InvalidArea",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "You can't paste this here because the copy area and paste area aren't the same size."},
                        {"zh", "无法在此处粘贴，因为复制区域和粘贴区域的大小不同。"},
                        {"ja", "ここに貼り付けることはできません。コピー領域と貼り付け領域のサイズが異なるためです。"},
                        {"ko", "여기에 붙여넣을 수 없습니다. 복사 영역과 붙여넣기 영역의 크기가 다릅니다."}
                    }
                ),
                new ResourceEntry(
                    "Func_GroupPivotBy_RowField",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Row Field"},
                        {"zh", "行字段"},
                        {"ja", "行フィールド"},
                        {"ko", "행 필드"}
                    }
                ),
                new ResourceEntry(
                    "Func_GroupPivotBy_ColumnField",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Column Field"},
                        {"zh", "列字段"},
                        {"ja", "列フィールド"},
                        {"ko", "열 필드"}
                    }
                ),
                new ResourceEntry(
                    "Func_GroupPivotBy_Value",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Value"},
                        {"zh", "值"},
                        {"ja", "値"},
                        {"ko", "값"}
                    }
                ),
                new ResourceEntry(
                    "Func_GroupPivotBy_Total",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Total"},
                        {"zh", "总计"},
                        {"ja", "合計"},
                        {"ko", "합계"}
                    }
                ),
                new ResourceEntry(
                    "Func_Lambda_Name_As_Custom",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "CUSTOM"},
                        {"zh", "自定义"},
                        {"ja", "カスタム"},
                        {"ko", "사용자 지정"}
                    }
                ),
                new ResourceEntry(
                    "Formula_UserDefined_ImageFunctionAsArgument",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Picture"},
                        {"zh", "图片"},
                        {"ja", "画像"},
                        {"ko", "그림"},
                        {"de-DE", "Bild"},
                        {"de-CH", "Bild"}
                    }
                ),
                new ResourceEntry(
                    "DefaultPictureDisplayText",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Picture"},
                        {"zh", "图片"},
                        {"ja", "画像"},
                        {"ko", "그림"},
                        {"de-DE", "Bild"},
                        {"de-CH", "Bild"}
                    }
                ),
                new ResourceEntry(
                    "Formula_CalculationResult_VALUEError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "#VALUE!"},
                        {"zh", "#VALUE!"},
                        {"ja", "#VALUE!"},
                        {"ko", "#VALUE!"},
                        {"de-DE", "#WERT!"},
                        {"de-CH", "#WERT!"}
                    }
                ),
                new ResourceEntry(
                    "Formula_CalculationResult_REFError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "#REF!"},
                        {"zh", "#REF!"},
                        {"ja", "#REF!"},
                        {"ko", "#REF!"},
                        {"de-DE", "#BEZUG!"},
                        {"de-CH", "#BEZUG!"}
                    }
                ),
                new ResourceEntry(
                    "Formula_CalculationResult_NUMError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "#NUM!"},
                        {"zh", "#NUM!"},
                        {"ja", "#NUM!"},
                        {"ko", "#NUM!"},
                        {"de-DE", "#ZAHL!"},
                        {"de-CH", "#ZAHL!"}
                    }
                ),
                new ResourceEntry(
                    "Formula_CalculationResult_SPILLError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "#SPILL!"},
                        {"zh", "#溢出!"},
                        {"ja", "#スピル!"},
                        {"ko", "#분산!"},
                        {"de-DE", "#ÜBERLAUF!"},
                        {"de-CH", "#ÜBERLAUF!"}
                    }
                ),
                new ResourceEntry(
                    "Formula_CalculationResult_BUSYError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "#BUSY!"},
                        {"zh", "#BUSY!"},
                        {"ja", "#BUSY!"},
                        {"ko", "#BUSY!"},
                        {"de-DE", "#BELEGT!"},
                        {"de-CH", "#BELEGT!"}
                    }
                ),
                new ResourceEntry(
                    "Formula_CalculationResult_CONNECTError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "#CONNECT!"},
                        {"zh", "#CONNECT!"},
                        {"ja", "#CONNECT!"},
                        {"ko", "#CONNECT!"},
                        {"de-DE", "#VERBINDEN!"},
                        {"de-CH", "#VERBINDEN!"}
                    }
                ),
                new ResourceEntry(
                    "Formula_CalculationResult_BLOCKEDError",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "#BLOCKED!"},
                        {"zh", "#BLOCKED!"},
                        {"ja", "#BLOCKED!"},
                        {"ko", "#BLOCKED!"},
                        {"de-DE", "#BLOCKIERT!"},
                        {"de-CH", "#BLOCKIERT!"}
                    }
                ),
                new ResourceEntry(
                    "TableItem_ALL",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "All"},
                        {"zh", "全部"},
                        {"ja", "すべて"},
                        {"ko", "모두"},
                        {"de", "Alle"},
                        {"de-DE", "Alle"},
                        {"de-CH", "Alle"},
                        {"it-CH", "Tutti"},
                        {"fr-CH", "Tout"}
                    }
                ),
                new ResourceEntry(
                    "TableItem_DATA",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Data"},
                        {"zh", "数据"},
                        {"ja", "データ"},
                        {"ko", "데이터"},
                        {"de", "Daten"},
                        {"de-DE", "Daten"},
                        {"de-CH", "Daten"},
                        {"it-CH", "Dati"},
                        {"fr-CH", "Données"}
                    }
                ),
                new ResourceEntry(
                    "TableItem_HEADERS",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Headers"},
                        {"zh", "标题"},
                        {"ja", "見出し"},
                        {"ko", "머리글"},
                        {"de", "Kopfzeilen"},
                        {"de-DE", "Kopfzeilen"},
                        {"de-CH", "Kopfzeilen"},
                        {"it-CH", "Intestazioni"},
                        {"fr-CH", "En-têtes"}
                    }
                ),
                new ResourceEntry(
                    "TableItem_TOTALS",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "Totals"},
                        {"zh", "汇总"},
                        {"ja", "集計"},
                        {"ko", "요약"},
                        {"de", "Ergebnisse"},
                        {"de-DE", "Ergebnisse"},
                        {"de-CH", "Ergebnisse"},
                        {"it-CH", "Totali"},
                        {"fr-CH", "Totaux"}
                    }
                ),
                new ResourceEntry(
                    "TableItem_THIS_ROW",
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {"en", "This Row"},
                        {"zh", "此行"},
                        {"ja", "この行"},
                        {"ko", "이 행"},
                        {"de", "Diese Zeile"},
                        {"de-DE", "Diese Zeile"},
                        {"de-CH", "Diese Zeile"},
                        {"it-CH", "Questa riga"},
                        {"fr-CH", "Cette ligne"}
                    }
                )
            });
        }
    }
}
