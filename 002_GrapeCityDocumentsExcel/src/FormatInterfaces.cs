using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What a format accessor (a border edge, a font, an interior) reads and writes through: the
    /// cell format of its range, rule or filter (GetFormat), a partial format merged into it
    /// (ApplyFormat), the clearing of border edges, and the workbook's resolution of a theme colour.
    /// </summary>
    internal interface IFormatTarget
    {
        CellFormat4 GetFormat();

        void ApplyFormat(CellFormat4 format, bool update = true);

        void ClearEdges(BorderSides sides);

        ColorValue ToColor(ThemeColor2 color);
    }

    /// <summary>One border edge of a range, a style or a conditional format.</summary>
    public interface IBorder
    {
        Color Color { get; set; }

        int ColorIndex { get; set; }

        BorderLineStyle LineStyle { get; set; }

        ThemeColor ThemeColor { get; set; }

        double TintAndShade { get; set; }
    }

    /// <summary>The border edges of a range, a style or a conditional format, by index.</summary>
    public interface IBorders
    {
        IBorder this[BordersIndex index] { get; }

        int Count { get; }

        Color Color { get; set; }

        int ColorIndex { get; set; }

        BorderLineStyle LineStyle { get; set; }

        ThemeColor ThemeColor { get; set; }

        double TintAndShade { get; set; }
    }

    /// <summary>The interior (fill) of a range, a style or a conditional format.</summary>
    public interface IInterior
    {
        Color Color { get; set; }

        int ColorIndex { get; set; }

        Pattern Pattern { get; set; }

        Color PatternColor { get; set; }

        int PatternColorIndex { get; set; }

        ThemeColor ThemeColor { get; set; }

        double TintAndShade { get; set; }
    }

    /// <summary>One colour stop of a colour scale: its colour, position in the scale, and value.</summary>
    public interface IColorScaleCriterion
    {
        IFormatColor FormatColor { get; }

        int Index { get; }

        ConditionValueTypes Type { get; set; }

        object Value { get; set; }
    }

    /// <summary>The colour stops of a colour scale.</summary>
    public interface IColorScaleCriteria
    {
        int Count { get; }

        IColorScaleCriterion this[int index] { get; }
    }

    /// <summary>A threshold of a data bar: its kind and value.</summary>
    public interface IConditionValue
    {
        ConditionValueTypes Type { get; set; }

        object Value { get; set; }
    }

    /// <summary>The border of a data bar.</summary>
    public interface IDataBarBorder
    {
        IFormatColor Color { get; }

        DataBarBorderType Type { get; set; }
    }

    /// <summary>How a data bar draws negative values.</summary>
    public interface INegativeBarFormat
    {
        IFormatColor BorderColor { get; }

        DataBarNegativeColorType BorderColorType { get; set; }

        IFormatColor Color { get; }

        DataBarNegativeColorType ColorType { get; set; }
    }

    /// <summary>A range's data validation.</summary>
    public interface IValidation
    {
        void Add(ValidationType type, ValidationAlertStyle alertStyle = ValidationAlertStyle.Stop, ValidationOperator validationOperator = ValidationOperator.Between, object formula1 = null, object formula2 = null);

        void Delete();

        ValidationAlertStyle AlertStyle { get; set; }

        string ErrorMessage { get; set; }

        string ErrorTitle { get; set; }

        object Formula1 { get; set; }

        object Formula2 { get; set; }

        bool IgnoreBlank { get; set; }

        string InputMessage { get; set; }

        string InputTitle { get; set; }

        ValidationOperator Operator { get; set; }

        bool ShowError { get; set; }

        bool ShowInputMessage { get; set; }

        ValidationType Type { get; set; }

        bool Value { get; }

        IMEModeType IMEMode { get; set; }

        bool InCellDropdown { get; set; }
    }
}
